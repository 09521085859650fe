/*
 * A button that starts invisible and non-interactive. When shown, it fades in and then blinks by
 * fading out and in over and over until hidden. Hide stops the blinking and fades out once from
 * the current alpha.
 */
using UnityEngine;
using System.Collections;

namespace Galtenor.UI
{
    public class BlinkUiButton: SimpleUiButton
    {
        public CanvasGroup canvasGroup;

        public float fadeTime = 0.5f;
        public float blinkTime = 0.3f;

        WaitForEndOfFrame waitEndFrame;

        protected override void Awake()
        {
            waitEndFrame = new WaitForEndOfFrame();

            // Starts fully transparent and disabled until Show is called.
            canvasGroup.alpha = 0f;
            IsInteractable = false;
            base.Awake();
        }

        public void Show()
        {
            StopAllCoroutines();
            IsInteractable = true;
            StartCoroutine(FadeAnimation());
        }

        public void Hide()
        {
            StopAllCoroutines();
            IsInteractable = false;
            StartCoroutine(FadeAnimation(false,true));
        }

        /// <summary>
        /// Each fade lerps from the current alpha, so even a fade that starts part-way takes the
        /// full fadeTime. With blink set, the end of each fade starts the opposite one (in, out,
        /// in...) until Show or Hide stops all coroutines.
        /// </summary>
        IEnumerator FadeAnimation(bool blink = true, bool fadeOut = false)
        {
            float from = canvasGroup.alpha;
            float to = fadeOut ? 0f : 1f;

            float elapsed = 0f;
            while (elapsed < fadeTime)
            {
                elapsed += Time.deltaTime;
                canvasGroup.alpha = Mathf.Lerp(from, to, elapsed / fadeTime);
                yield return waitEndFrame;
            }

            if (blink)
                StartCoroutine(FadeAnimation(true, !fadeOut));             
        }
    }
}
