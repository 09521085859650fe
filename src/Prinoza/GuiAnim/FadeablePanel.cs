/*
 * Fades a panel's CanvasGroup in or out over timeShowHide seconds, with the subclass's buttons
 * switched off while the fade runs. A subclass must call Init before Show or Hide, so that the
 * canvas group and the reusable end-of-frame wait exist. The isFading flag blocks new Show or Hide
 * calls until the fade ends. OnShow and OnHide run before the fade starts.
 */
using UnityEngine;
using System.Collections;
using Galtenor.UI;

namespace Galtenor.Prinoza.GuiAnim{
	public abstract class FadeablePanel : MonoBehaviour {
		private bool isFading = false;
		private CanvasGroup canvasGroup;
		private WaitForEndOfFrame waitEndFrame;
		public float timeShowHide = 0.3f;

		protected void Init() {
			waitEndFrame = new WaitForEndOfFrame();
			canvasGroup = GetComponent<CanvasGroup>();
		}

		private void OnDisable() {
			// Coroutines stop when the object is deactivated, so a running fade never clears the flag.
			isFading = false;
		}

		/// <summary>
		/// Returns null and does nothing while a fade is running; otherwise it activates the object
		/// first, since a coroutine can't start on an inactive object.
		/// </summary>
		public Coroutine Show() {
			if (isFading) return null;
			
			OnShow();
			gameObject.SetActive(true);
			StopAllCoroutines();
			return StartCoroutine(FadeRoutine(1));
		}

		public Coroutine Hide() {
			if (isFading) return null;
			
			OnHide();
			StopAllCoroutines();
			return StartCoroutine(FadeRoutine(-1));
		}
		
		IEnumerator FadeRoutine(int dir) {
			isFading = true;
			if (dir > 0) {
				canvasGroup.alpha = 0;
			}

			SetButtonsEnabled(false);
			
			float timer = 0;
			// Alpha is clamped, so the last pass lands exactly on 1 or 0 even when timer
			// overshoots timeShowHide.
			while(timer <= timeShowHide) {
				timer += Time.deltaTime;
				float t = Mathf.Clamp01(timer / timeShowHide);
				canvasGroup.alpha = dir > 0 ? t : 1 - t;

				yield return waitEndFrame;
			}
			// Only a fade-in turns the buttons back on; after a hide they stay off until the next
			// Show finishes.
			if (dir < 0) {
				gameObject.SetActive(false);
			} else {
				SetButtonsEnabled(true);
			}
			isFading = false;
		}

		protected abstract void OnShow();
		protected abstract void OnHide();

		protected abstract void SetButtonsEnabled(bool value);
	}


}
