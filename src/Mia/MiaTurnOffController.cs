/*
 * Shows a turn-off button while the cursor is over Mia and a caption while it is over that button,
 * and a click switches tutorials off. Each element has a show value from 0 to 1 and a direction of
 * -1, 0 or 1; Update advances the value and maps it through animCurve into the cutters' cutAmount.
 * Init must run first, and ProvideTutorialExecMgr must run before Mia is hovered, because the
 * hover and click handlers query the tutorial manager.
 */
using Galtenor.Engine.Tutorials;
using Galtenor.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Galtenor.Mia {

	public class MiaTurnOffController : MonoBehaviour {

		#region button

		[Header("Button")]

		// Cursor button
		public SimpleButton button;
		public UiGraphicCutter buttonCutter;

		public GameObject buttonGameObject;

		public Image buttonImage;
		public Sprite buttonSpriteNormal;
		public Sprite buttonSpriteOver;
		
		#endregion

		#region text

		[Header("Text")]

		public GameObject textGameObject;
		
		public UiGraphicCutter[] textCutters;

		#endregion

		#region timing

		[Header("Timing")]

		public float showHideSpeed = 2.0f;
		public AnimationCurve animCurve = AnimationCurve.EaseInOut(0.0f, 0.0f, 1.0f, 1.0f);

		#endregion


		private float buttonDir;

		private float buttonShow;
		
		private float textDir;
		
		private float textShow;

		private bool miaOver;

		private bool hiding;

		private MiaBehaviour miaBehaviour;

		private TutorialExecutionManager tutorialManager;


		/// <summary>
		/// Starts both elements hidden: inactive, show 0, direction 0 and cutAmount 1.
		/// </summary>
		public void Init(MiaBehaviour miaBehaviour) {
			this.miaBehaviour = miaBehaviour;

			miaBehaviour.Over += HandleMiaOver;
			miaBehaviour.Out += HandleMiaOut;

			button.Over += HandleButtonOver;
			button.Out += HandleButtonOut;
			button.Click += HandleTurnOffClick;

			buttonGameObject.SetActive(false);
			buttonShow = 0.0f;
			buttonDir = 0.0f;

			textGameObject.SetActive(false);
			textShow = 0.0f;
			textDir = 0.0f;
			
			buttonCutter.cutAmount = 1.0f;

			foreach (var cutter in textCutters)
			{
				cutter.cutAmount = 1.0f;
			}

			buttonImage.sprite = buttonSpriteNormal;
		}


		public void EnableTurnOff(bool value = true)
		{
			gameObject.SetActive(value);
			if (value)
			{
				miaBehaviour.Over += HandleMiaOver;
				miaBehaviour.Out += HandleMiaOut;
			}
			else
			{
				miaBehaviour.Over -= HandleMiaOver;
				miaBehaviour.Out -= HandleMiaOut;
			}
		}

		private void HandleTurnOffClick(SimpleButton btn)
		{
			if (tutorialManager.GetIsTutorialsEnabled())
			{
				tutorialManager.SetTutorialsEnabled(false);
				hiding = true;
				textDir = -1.0f;
				// After the click both elements retract, and the hiding flag makes UpdateButton
				// deactivate the whole object once the button reaches 0. The handlers are removed
				// so hovering cannot show it again.
				buttonDir = -1.0f;

				miaBehaviour.Over -= HandleMiaOver;
				miaBehaviour.Out -= HandleMiaOut;

				button.Over -= HandleButtonOver;
				button.Out -= HandleButtonOut;
				button.Click -= HandleTurnOffClick;
			}
		}

		public void ProvideTutorialExecMgr(TutorialExecutionManager tutorialManager) {
			this.tutorialManager = tutorialManager;

			// With tutorials already off there is nothing to turn off, so the control is hidden at
			// once.
			if (!tutorialManager.GetIsTutorialsEnabled()) {
				gameObject.SetActive(false);
			}
		}


		private void Update() {
			UpdateButton();
			UpdateText();
		}
		
		private void UpdateButton() {
			if (buttonDir != 0) {
				// With showHideSpeed 2, a full show or hide takes 0.5 s; the show value is clamped
				// to 0..1 and the direction reset at either end.
				buttonShow += buttonDir * showHideSpeed * Time.deltaTime;
				if (buttonShow <= 0) {
					buttonGameObject.SetActive(false);
					buttonDir = 0;
					buttonShow = 0;

					if (hiding) {
						gameObject.SetActive(false);
					}
				}
				if (buttonShow >= 1) {
					buttonDir = 0;
					buttonShow = 1;
				}
			    // Show 1 gives cutAmount animCurve(0) and show 0 gives animCurve(1); with the
			    // default ease curve those are 0 and 1.
			    buttonCutter.cutAmount = animCurve.Evaluate(1.0f - Mathf.Clamp01(buttonShow));
			}
		}
		
		private void UpdateText() {
			if (textDir != 0) {
				textShow += textDir * showHideSpeed * Time.deltaTime;
				if (textShow <= 0) {
					textGameObject.SetActive(false);
					textDir = 0;
					textShow = 0;

					// Once the caption is gone and the cursor is no longer on Mia, the button
					// starts hiding too, so the two retract one after the other.
					if (!miaOver) {
						buttonDir = -1;
					}
				}
				if (textShow >= 1) {
					textDir = 0;
					textShow = 1;
				}
			    float curveValue = animCurve.Evaluate(1.0f - Mathf.Clamp01(textShow));

                foreach (var cutter in textCutters)
			    {
			        cutter.cutAmount = curveValue;
			    }
			}
		}



		private void HandleButtonOver(SimpleButton btn) {
			textGameObject.SetActive(true);
			textDir = 1;

			// Setting the direction to 1 undoes any hide started by HandleMiaOut, so the button
			// stays while the cursor is on it.
			buttonDir = 1;

            buttonImage.sprite = buttonSpriteOver;
		}
		
		private void HandleButtonOut(SimpleButton btn) {
			textDir = -1;

            buttonImage.sprite = buttonSpriteNormal;
        }



		private void HandleMiaOut() {
			buttonDir = -1;
			miaOver = false;
		}

		private void HandleMiaOver() {
			if (!tutorialManager.GetIsTutorialsEnabled()) {
				return;
			}
			buttonGameObject.SetActive(true);
			buttonDir = 1;
			miaOver = true;
		}
	}
}
