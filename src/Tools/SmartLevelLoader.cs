using UnityEngine;

namespace Galtenor.Tools
{
	/// <summary>
	/// Loads levels by scene name and carries the title screen's request to show the about screen
	/// into the hub.
	/// </summary>
	public static class SmartLevelLoader
	{
		private static bool s_ShowAboutScreen = false;

		public static void LoadLevel(string sceneName)
		{
			Application.LoadLevel(sceneName);
		}

		public static void SetShowAboutScreen()
		{
			s_ShowAboutScreen = true;
		}

		/// <summary>
		/// True once after SetShowAboutScreen: reading it clears the request.
		/// </summary>
		public static bool TakeShowAboutScreen()
		{
			bool show = s_ShowAboutScreen;
			s_ShowAboutScreen = false;
			return show;
		}
	}
}
