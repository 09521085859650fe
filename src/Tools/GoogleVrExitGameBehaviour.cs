using Galtenor.Engine.Input;
using UnityEngine;

namespace Galtenor.Tools
{
	/// <summary>
	/// Persistent handler of the Daydream app button that exits the game. Creating it allows the
	/// exit in the current scene's input; a press then quits while the input still allows it, so
	/// screens that push a "not allowed" state (store, about) keep the button for going back.
	/// </summary>
	public class GoogleVrExitGameBehaviour : MonoBehaviour
	{
		private static GoogleVrExitGameBehaviour s_Instance = null;

		public static GoogleVrExitGameBehaviour Create()
		{
			if (s_Instance == null)
			{
				var go = new GameObject(typeof(GoogleVrExitGameBehaviour).Name);
				DontDestroyOnLoad(go);
				s_Instance = go.AddComponent<GoogleVrExitGameBehaviour>();
			}
			InputController.Instance.PushAllowExitGamePopupState(true);
			return s_Instance;
		}

		void Update()
		{
			if (UnityEngine.Input.GetKeyDown(KeyCode.Escape) && InputController.Instance.AllowExitGamePopup)
			{
				Application.Quit();
			}
		}
	}
}
