/*
 * Runs the end-of-game popup that shows score, wave and money and offers exit, restart and an
 * optional upgrades store. ShowPopup fills the texts, hides the PRINOZA popup and disables its
 * button, narrows input to this popup's buttons and enables them when the show animation ends.
 * HidePopup undoes each of these steps once the hide animation ends. Subclasses extend Start,
 * SetPopupInteractable and ShowPopup and call the base versions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Galtenor.Animations;
using Galtenor.Engine.Input;
using Galtenor.Engine.Metagames;
using Galtenor.Engine.Purchases;
using Galtenor.UI.Store;
using Galtenor.UI.Tools;
using UnityEngine;
using UnityEngine.UI;

namespace Galtenor.UI
{
	/**
	 * Controls the GameOver popup.
	 */
	public class GameoverPopupController : PrinozaLoader
	{

		/* -- references -- */
		[Header("References")]
		public PopupAnimator popupAnimator;
		/// <summary>
		/// Optional: Start only wires it when set, but ShowUpgradesStore uses it unchecked, so an
		/// assigned upgrades button needs a store too.
		/// </summary>
		public StoreView store;

		/* -- controls -- */
		[Header("Controls")]
		public SimpleButton exitButton;
		public SimpleButton restartButton;
		public SimpleButton upgradesButton;

		/* -- texts -- */
		[Header("Texts")]
		public Text textScore;
		public Text textWaveNumber;
		public Text textMoney;

		/* -- Other controls -- */
		[Header("Other Controls")]
		public PrinozaPopupController prinozaPopup;
		public SimpleButton prinozaButton;
		public SimpleButton.SimpleButtonDelegate OnRestartClicked;

		/* -- settings -- */
		[Header("Settings")]
		public float buttonBlinkTime = 0.3f;

		/// <summary>
		/// DisableOthers saves the PRINOZA button's interactable state here and EnabledOthers puts
		/// it back, so the value is whatever the latest DisableOthers saw.
		/// </summary>
		private bool lastPrinozaBtnState;
		private MetagameKind metagameKind;

		private WaitForSeconds waitForBlink;

		protected virtual void Start()
		{
			waitForBlink = new WaitForSeconds(buttonBlinkTime);
			exitButton.Click += LoadPrinoza;

			restartButton.Click += RestartGame;

			// GetAudioProvider throws an ArgumentException when no provider is set, which ends
			// Start before the buttons get audio or are disabled.
			var audioProv = GetAudioProvider();
			exitButton.SetAudioProvider(audioProv);
			restartButton.SetAudioProvider(audioProv);

			if (upgradesButton != null)
			{
				upgradesButton.Click += ShowUpgradesStore;
                upgradesButton.SetAudioProvider(audioProv);
			}

			if (store != null)
			{
				store.SetAudioProvider(audioProv);
				// The store's closing is what turns the popup's buttons back on after
				// ShowUpgradesStore disabled them; the bought-item count is ignored.
				store.HideComplete += (numItemsBought) => SetPopupInteractable (true);
			}

			SetPopupInteractable(false);
		}

		protected virtual void SetPopupInteractable(bool interactable)
		{
			exitButton.IsInteractable = interactable;
			restartButton.IsInteractable = interactable;

			if (upgradesButton != null)
				upgradesButton.IsInteractable = interactable;
		}

		private void DisableOthers()
		{
			if (prinozaPopup != null)
				prinozaPopup.Hide();

			if (prinozaButton != null)
			{
				lastPrinozaBtnState = prinozaButton.IsInteractable;
				prinozaButton.IsInteractable = false;
			}
		}

		private void EnabledOthers()
		{
			if (prinozaButton != null)
				prinozaButton.IsInteractable = lastPrinozaBtnState;
		}

		/** Shows the popup. */
		public virtual void ShowPopup(int score, int money, int waveNumber, MetagameKind kind = MetagameKind.Spaceship)
		{
			// Turns off the PRINOZA popup's escape shortcut while this popup is up; HidePopup turns
			// it back on. prinozaPopup must be assigned, because it is used here without a null
			// check.
			prinozaPopup.supportEscapeButton = false;
			metagameKind = kind;

			DisableOthers();

			if (textScore != null)
				textScore.text = score.ToString();

			if (textWaveNumber != null)
				textWaveNumber.text = waveNumber.ToString();

			if (textMoney != null)
				textMoney.text = money.ToString();

			var controller = InputController.Instance;
			// All input is shut off, then each popup button gets an InputFilter of any type;
			// ClearFilters in HidePopup drops them all.
			controller.DisableAllInput();
			controller.AddFilter(new InputFilter { Listener = exitButton, Type = InputType.Any });
			controller.AddFilter(new InputFilter { Listener = restartButton, Type = InputType.Any });

			if (upgradesButton != null)
				controller.AddFilter(new InputFilter { Listener = upgradesButton, Type = InputType.Any });

			popupAnimator.Show(() => SetPopupInteractable(true));
		}

		/** Hides the popup. */
		protected void HidePopup()
		{
			// Disabled at once so no further click lands during the hide animation; filters, the
			// escape shortcut and the PRINOZA button return only in the completion callback.
			SetPopupInteractable(false);

			popupAnimator.Hide(() => 
			   {
			   		InputController.Instance.ClearFilters();
					prinozaPopup.supportEscapeButton = true;
                    EnabledOthers();
				});
		}

		private void RestartGame(SimpleButton btn)
		{
			// Listeners run before HidePopup, while the popup's input filters are still in place.
			if (OnRestartClicked != null)
				OnRestartClicked(btn);

			HidePopup();
		}

		private void LoadPrinoza(SimpleButton btn)
		{
			LoadPrinoza();
		}

		private void ShowUpgradesStore(SimpleButton btn)
		{
			SetPopupInteractable(false);
			store.Show(metagameKind);
		}

		/* --------------- Upgrades Blink Anim ---------------- */
		protected IEnumerator AnimateButtonBlink(SimpleButton button)
		{
			button.OnCursorOver();
			yield return waitForBlink;

			button.OnCursorOut();
			yield return waitForBlink;

			// Each cycle starts a fresh copy of itself and then ends, so the blink repeats until
			// StopAllCoroutines runs on this object; with buttonBlinkTime 0.3 the button is
			// hovered 0.3 s and released 0.3 s, a 0.6 s period.
			StartCoroutine(AnimateButtonBlink(button));
		}
	}
}
