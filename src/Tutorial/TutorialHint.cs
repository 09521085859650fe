/*
 * A recyclable text hint that fades in when shown under a parent, and fades out before returning
 * itself to its pool. Awake caches the prefab's canvas scale, so each Show rescales from that
 * value rather than from a scale left by an earlier use.
 */
using UnityEngine;
using System.Collections;
using Galtenor.Tools;
using UnityEngine.UI;

namespace Galtenor.Tutorial
{
    public class TutorialHint : Recyclable
    {
        [Header("References")]
        public Text messageTF;
        public CanvasGroup canvasGroup;
        public RectTransform canvasTransform;

        [Header("Timings")]
        public float fadeTime = 0.3f;

        float initScale;
        WaitForEndOfFrame waitEndFrame;

        #region Initialization and self-recycling

        void Awake()
        {
            initScale = canvasTransform.localScale.x;       
            waitEndFrame = new WaitForEndOfFrame();
        }
        #endregion

        #region Public API

        /// <summary>
        /// Scale is relative to the cached initial scale, e.g. an initial 0.01 and a factor of 2
        /// give 0.02. Any running fade is stopped so that a fade-out in progress cannot recycle the
        /// hint after it is shown again.
        /// </summary>
        public void Show(Transform parent, string message, float scaleFactor)
        {
            transform.SetParent(parent, false);
            messageTF.text = message.ToUpper();
            canvasTransform.localScale = (Vector3.one * initScale) *  scaleFactor;
            canvasGroup.alpha = 0f;
            StopAllCoroutines();
            StartCoroutine(FadeAnimation());
        }

        /// <summary>
        /// Starts from full opacity however far a fade-in had got.
        /// </summary>
        public void Hide()
        {
            canvasGroup.alpha = 1f;
            StopAllCoroutines();
            StartCoroutine(FadeAnimation(true));
        }

        /// <summary>
        /// Alpha follows elapsed time over fadeTime, clamped to 0..1; only a fade-out that runs to
        /// the end recycles the hint.
        /// </summary>
        IEnumerator FadeAnimation(bool fadeOut = false)
        {
            float elapsed = 0f;

            while (elapsed < fadeTime)
            {
                elapsed += Time.deltaTime;
                float t = Mathf.Clamp01(elapsed / fadeTime);
                canvasGroup.alpha = fadeOut ? (1f - t) : t;
                yield return waitEndFrame;
            }

            if (fadeOut) SelfRecycle();
        }
        #endregion
    }
}
