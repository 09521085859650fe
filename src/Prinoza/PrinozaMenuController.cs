/*
 * In-game menu with a faded CanvasGroup. Its buttons reset the game through a confirmation panel,
 * switch tutorials between skipped and reset, open the about screen and close the menu. Init must
 * run first, because it stores the PrinozaController that every handler uses and subscribes to
 * every button. Show and Hide each stop all coroutines before starting their fade, so the latest
 * call wins. isShown changes only when a fade completes. The switch button stays off while the
 * menu is open and comes back on through Close.
 */
using UnityEngine;
using System.Collections;
using Galtenor.UI;
using UnityEngine.UI;
using Galtenor.Analytics;
using Galtenor.Tools;

namespace Galtenor.Prinoza {
	public class PrinozaMenuController : MonoBehaviour {
		[Header("Main")]
		public CanvasGroup menuGroup;
		public SimpleButton btnSwitchMenu;

		[Header("References")]
		public PrinozaAboutScreen aboutScreen;

		private PrinozaController prinozaController;
		private bool isShown;

		[Header("Buttons")]
		public SimpleButton btnReset;
		public SimpleButton btnTutors;
		public Text btnTutorsText;
		public SimpleButton btnClose;
		public SimpleButton btnAbout;

		[Header("Texts")]
		public string textTutorsDisable = "SKIP TUTORIALS";
		public string textTutorsEnable = "RESET TUTORIALS";

		[Header("Reset Confirmation")]
		public GameObject panelResetConfirmation;
		public SimpleButton btnResetConfirm;
		public SimpleButton btnResetReject;

		[Header("Reporting")]
		public EventDesc analyticsSkipTutors;
		public EventDesc analyticsResetTutors;

		public float timeShowHide = 0.3f;

		void Start() {
			menuGroup.gameObject.SetActive(false);
		}

		public void Init(PrinozaController prinozaController) {
			this.prinozaController = prinozaController;
			menuGroup.gameObject.SetActive(false);
			// Buttons remain off until a fade-in completes.
			SetButtonsEnabled(false);

			btnReset.Click += HandleResetClick;
			btnResetConfirm.Click += HandleResetConfirmClick;
			btnResetReject.Click += HandleResetRejectClick;
			panelResetConfirmation.SetActive(false);

			btnTutors.Click += HandleTutorSwitchClick;
			btnClose.Click += HandleCloseClick;
			btnAbout.Click += HandleAboutClick;

			//Set mouse filter at buttons
			Galtenor.Engine.Input.InputController.Instance.AddFiltersException(btnReset);
			Galtenor.Engine.Input.InputController.Instance.AddFiltersException(btnResetConfirm);
			Galtenor.Engine.Input.InputController.Instance.AddFiltersException(btnResetReject);
			Galtenor.Engine.Input.InputController.Instance.AddFiltersException(btnTutors);
			Galtenor.Engine.Input.InputController.Instance.AddFiltersException(btnClose);

			btnSwitchMenu.Click += HandleMenuShowClick;

			btnSwitchMenu.SetAudioProvider(prinozaController);
			btnReset.SetAudioProvider(prinozaController);
			btnTutors.SetAudioProvider(prinozaController);
			btnClose.SetAudioProvider(prinozaController);
			btnResetConfirm.SetAudioProvider(prinozaController);
			btnResetReject.SetAudioProvider(prinozaController);
			btnAbout.SetAudioProvider(prinozaController);

			(btnAbout as SimpleUiButton).SetEnabled(!prinozaController.IsTutorialActive);

			// The title screen's first-launch request is kept until the about screen is reachable,
			// i.e. when its button is enabled.
			if (!prinozaController.IsTutorialActive && SmartLevelLoader.TakeShowAboutScreen()) {
				StartCoroutine(ShowAboutScreenNextFrame());
			}
		}

		// The screen fades through the hub's SceneTransition, which is ready only after its own Start.
		IEnumerator ShowAboutScreenNextFrame() {
			yield return null;
			aboutScreen.Show();
		}

		void HandleAboutClick(SimpleButton btn) {
			aboutScreen.Show();
		}

		/// <summary>
		/// Reset only opens the confirmation. The Reset button stays off until Reject re-enables
		/// it.
		/// </summary>
		void HandleResetClick(SimpleButton btn) {
			panelResetConfirmation.SetActive(true);
			btnReset.IsInteractable = false;
		}
		void HandleResetConfirmClick(SimpleButton btn) {
			// Confirming hides the menu and resets the game, but leaves btnSwitchMenu off.
			Hide();
			prinozaController.ResetGame();
		}
		void HandleResetRejectClick(SimpleButton btn) {
			panelResetConfirmation.SetActive(false);
			btnReset.IsInteractable = true;
		}
		/// <summary>
		/// The label names the opposite action: with tutorials on it offers textTutorsDisable, and
		/// with them off it offers textTutorsEnable.
		/// </summary>
		void AssignTutorBtnText(bool isTutorsEnabled) {
			if (btnTutorsText != null) {
				btnTutorsText.text = isTutorsEnabled ? textTutorsDisable : textTutorsEnable;
			}
		}
		/// <summary>
		/// Toggles the current tutorial setting. Turning them on resets the tutorials, hides the
		/// menu and reloads. Turning them off notifies the controller, stores the setting and
		/// enables the about button, which Init disabled while a tutorial was active.
		/// </summary>
		void HandleTutorSwitchClick(SimpleButton btn) {
			bool enableTutorials = prinozaController.TutorialManager.GetIsTutorialsEnabled();
			enableTutorials = !enableTutorials;
			AssignTutorBtnText(enableTutorials);

			if (enableTutorials) {
				analyticsResetTutors.Report();
				prinozaController.TutorialManager.ResetTutorials();
				Hide();
				prinozaController.ReloadPrinoza();
			} else {
				analyticsSkipTutors.Report();
				prinozaController.OnTutorialDisabled();
				prinozaController.TutorialManager.SetTutorialsEnabled(false);
				(btnAbout as SimpleUiButton).SetEnabled(true);
			}
		}

		void HandleCloseClick(SimpleButton btn) {
			// isShown becomes true only after the fade-in ends, so a Close click during the
			// fade-in is ignored.
			if (isShown) {
				btnSwitchMenu.IsInteractable = true;
				Hide();
				panelResetConfirmation.SetActive(false);
			}
		}

		void HandleMenuShowClick(SimpleButton btn) {
			if (!isShown) {
				btnSwitchMenu.IsInteractable = false;
				Show();
			}
		}

		void SetButtonsEnabled(bool enabled) {
			btnReset.IsInteractable = enabled;
			btnTutors.IsInteractable = enabled;
			btnClose.IsInteractable = enabled;
			// Includes btnAbout, so the interactable state it gets here follows the menu's show
			// and hide.
			btnAbout.IsInteractable = enabled;
		}
		
		public void Show() {
			// Also cancels a pending ShowAboutScreenNextFrame and any running fade.
			StopAllCoroutines();
			AssignTutorBtnText(prinozaController.TutorialManager.GetIsTutorialsEnabled());
			SetButtonsEnabled(false);
			menuGroup.alpha = 0;
			menuGroup.gameObject.SetActive(true);

			StartCoroutine(CoShow());
		}

		IEnumerator CoShow() {
			float timer = 0;
			// With timeShowHide 0.3 and 0.1s frames, alpha goes about 0.33, 0.67, then 1. It is
			// set to 1 afterwards in case the last step fell short.
			while(timer < timeShowHide) {
				timer += Time.deltaTime;
				menuGroup.alpha = Mathf.Clamp01(timer / timeShowHide);

				yield return null;
			}
			menuGroup.alpha = 1;
			SetButtonsEnabled(true);

			isShown = true;
		}
		
		public void Hide() {
			StopAllCoroutines();
			SetButtonsEnabled(false);
			StartCoroutine(CoHide());
		}

		IEnumerator CoHide() {
			float timer = 0;
			while(timer < timeShowHide) {
				timer += Time.deltaTime;
				menuGroup.alpha = 1 - Mathf.Clamp01(timer / timeShowHide);

				yield return null;
			}
			// The menu is deactivated only after alpha reaches 0, and isShown clears at the same
			// time.
			menuGroup.gameObject.SetActive(false);
			isShown = false;
		}
	}
}
