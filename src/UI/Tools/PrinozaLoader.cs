using System;
using UnityEngine;

using Galtenor.Engine;
using Galtenor.Engine.Audio;
using Galtenor.Engine.Input;

namespace Galtenor.UI.Tools
{
	/**
	 * Controls a simple command to return to the PRINOZA. To be used as a base class.
	 */
	public class PrinozaLoader : MonoBehaviour
	{
		/**
		 * The AudioProvider to be used by buttons.
		 */
		[Header("Prinoza Loader")]
		public MonoBehaviour audioProvider;

		/**
		 * The SceneTransition for fade animations.
		 */
		public SceneTransition sceneTransition;

		/** Checks references consistency on the inspector. */
		protected virtual void OnValidate()
		{
			// The field is typed as MonoBehaviour so the inspector can hold it; this keeps only
			// components that implement IAudioProvider.
			if (audioProvider != null && !(audioProvider is IAudioProvider))
			{
				Debug.LogError("the defined audioProvider does not implement IAudioProvider interface", this);
				audioProvider = null;
			}
		}

		/** Returns the AudioProvider instance. */
		protected IAudioProvider GetAudioProvider()
		{
			IAudioProvider provider = audioProvider as IAudioProvider;

			if (provider == null)
			{
				// Throws when nothing valid is assigned, so a subclass calling this in Start fails
				// at once instead of later in playback.
				throw new ArgumentException("the audioProvider is not defined or does not implement IAudioProvider interface");
			}
			else
			{
				return provider;
			}
		}

		/** Loads the PRINOZA and stops any ongoing gameplay. */
		public void LoadPrinoza()
		{
			GaltenorEnvironment env = GaltenorEnvironment.Current;

			if (env != null)
			{
				// Gameplay is ended first and loading continues in the callback.
				env.MetagamesManager.TerminateSafe(LoadPrinozaLevel);
			}
			else
			{
				LoadPrinozaLevel();
			}
		}

		private void LoadPrinozaLevel()
		{
			var controller = InputController.Instance;
			// Input stays off for the fade so no button fires while the scene is leaving.
			controller.DisableAllInput();

			sceneTransition.FadeIn(LoadLevel);
		}

		private void LoadLevel()
		{
			var firstLevel = GaltenorApplication.FirstLevel;
			// A configured first level takes priority over the PRINOZA level.
			if (firstLevel != GaltenorLevel.Unidentified)
			{
				GaltenorApplication.LoadLevel(firstLevel);
				return;
			}

			GaltenorApplication.LoadLevel(GaltenorLevel.Prinoza);
		}
	}
}
