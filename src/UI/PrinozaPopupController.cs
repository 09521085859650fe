/*
 * Runs the bottom popup that offers a return to the PRINOZA: its button or the back input opens
 * it, and exit or cancel act on it. Its buttons and the controller itself are registered as filter
 * exceptions, so they keep receiving input while other popups filter it. Opening adds input
 * filters for exit and cancel and enables them when the show animation ends; closing disables them
 * at once and removes the same filter instances when the hide animation ends. The state field
 * tracks the animation phase for the back input.
 */
using System.Collections.Generic;
using UnityEngine;
using Galtenor.Animations;
using Galtenor.Engine.Audio;
using Galtenor.Engine.Input;
using Galtenor.UI.Tools;

namespace Galtenor.UI
{
	/**
	 * Controls the popup that show up in the bottom of the application to return to the PRINOZA.
	 */
	public class PrinozaPopupController : PrinozaLoader, IFilteredListener, IInputBackListener
	{
		private enum State
		{
			Hidden,
			Showing,
			Shown,
			Hiding
		}

		/**
		 * Reference to the popup PopupAnimator.
		 */
		[Header("References")]
		public PopupAnimator popupAnimator;

		/**
		 * Whether to enable ESC shortcut for this popup.
		 */
		[Header("Options")]
		public bool supportEscapeButton = true;

		/* -- button references -- */
		[Header("Buttons")]
		public SimpleButton prinozaButton;
		public SimpleButton exitButton;
		public SimpleButton cancelButton;

		private State state;
		/// <summary>
		/// Holds the filter instances so HidePopup removes the exact objects that ShowPopup added.
		/// </summary>
		private List<InputFilter> myFilters = new List<InputFilter>();

		private void Start()
		{
			// register buttons
			prinozaButton.Click += ShowPopup;
			exitButton.Click += LoadPrinoza;
			cancelButton.Click += HidePopup;

			// config inputs
			InputController.Instance.AddListener(this);
			InputController.Instance.AddFiltersException(prinozaButton);
			InputController.Instance.AddFiltersException(exitButton);
			InputController.Instance.AddFiltersException(cancelButton);
			InputController.Instance.AddFiltersException(this);

			IAudioProvider audioProv = GetAudioProvider();

			// configure buttons
			prinozaButton.SetAudioProvider(audioProv);
			exitButton.SetAudioProvider(audioProv);
			cancelButton.SetAudioProvider(audioProv);

			// disable input until the popup shows
			SetPopupInteractable(false);
		}

		private void SetPopupInteractable(bool interactable)
		{
			exitButton.IsInteractable = interactable;
			cancelButton.IsInteractable = interactable;
		}

		private void ShowPopup(SimpleButton btn)
		{
			// block button pressed events
			myFilters.Clear();
			myFilters.Add(new InputFilter { Listener = exitButton, Type = InputType.Any });
			myFilters.Add(new InputFilter { Listener = cancelButton, Type = InputType.Any });



			foreach (InputFilter input in myFilters)
				InputController.Instance.AddFilter(input);
			


			state = State.Showing;
			popupAnimator.Show(() =>
			{
				state = State.Shown;
				SetPopupInteractable(true);
			});
		}

		private void LoadPrinoza(SimpleButton btn)
		{
			LoadPrinoza();
		}

		private void HidePopup(SimpleButton btn)
		{
			SetPopupInteractable(false);
			state = State.Hiding;

			popupAnimator.Hide(() => 
			   {
					state = State.Hidden;
					// Runs only after the hide animation, so exit and cancel keep their filters
					// until the popup is gone.
					foreach (InputFilter input in myFilters)
						InputController.Instance.RemoveFilter(input);
			   });
		}

		/** Hides the popup. */
		public void Hide()
		{
			// HidePopup never reads its argument, so null is fine.
			HidePopup(null);
		}

		#region IInputBackListener Members
		public void OnBackClick()
		{
			// The game over popup clears this flag while it is up and sets it again when it hides.
			if (supportEscapeButton)
			{
				// Showing and Hiding are ignored, so the back input never interrupts an animation.
				switch (state)
				{
					case State.Hidden: 
						ShowPopup(null);
						break;

					case State.Shown: 
						HidePopup(null);
						break;
				}
			}
		}
		#endregion	
	}
}
