/*
 * A clickable progress indicator built from border, background and fill meshes whose "_TintColor"
 * alpha is animated. Show fades in and only then sets IsShown; until that point hovering and
 * clicking are ignored and the cursor stays default. SetProgress scales the fill toward progress
 * times FillScaleMax, and adds a blink once progress reaches BlinkThreshold. Hovering blinks the
 * background and raises ProgressBtnOver. Hide clears IsShown at once and stops every running
 * animation.
 */
using System;
using System.Collections;
using Galtenor.Engine.Input.Cursor;
using Galtenor.UI;
using UnityEngine;

namespace Galtenor.Metagames.Spaceship.CogTasks.FireStorm
{
    public class FireStormProgress : SimpleButton
    {
        public MeshRenderer BorderRenderer;
        public MeshRenderer BackRenderer;
        public MeshRenderer FillRenderer;

        public float BlinkThreshold = 0.5f;

        public float BackgroundAlpha = 0.5f;

        public float FillScaleMax = 0.9f;

        public float AlphaChangeTime = 0.25f;
        public float ProgressChangeTime = 0.25f;
        public float BlinkTime = 0.25f;

        /// <summary>
        /// Cached yield instructions reused by every coroutine here.
        /// </summary>
        private WaitForSeconds WaitBlink;
        private WaitForEndOfFrame WaitEndFrame;

        public event Action ProgressBtnOver;

        private bool IsShown;

        public void Awake()
        {
            WaitEndFrame = new WaitForEndOfFrame();
            // Built once, so changing BlinkTime after Awake has no effect.
            WaitBlink = new WaitForSeconds(BlinkTime);
            SetAlpha(0f);
        }

        private void OnDestroy()
        {
            // Accessing renderer.material gives each renderer its own material instance, and this
            // puts its alpha back to 1.
            SetAlpha(1f);
        }

        /// <summary>
        /// The base hover behavior runs even while hidden; the blink and the event need IsShown.
        /// </summary>
        public override void OnCursorOver()
        {
            base.OnCursorOver();
            if (!IsShown)
            {
                return;
            }

            // Blinks the background between 0.4 and BackgroundAlpha twice, since repeat 1 gives
            // two cycles.
            StartCoroutine(Blinking(BackRenderer.material, 0.4f, BackgroundAlpha, 1));

            if (ProgressBtnOver != null)
            {
                ProgressBtnOver();
            }
        }

        /// <summary>
        /// Base click handling is skipped until the fade-in has finished.
        /// </summary>
        public override void OnCursorClick()
        {
            if (!IsShown)
            {
                return;
            }

            base.OnCursorClick();
        }

        public override CursorState GetCursorState()
        {
            return IsShown ? CursorState.Active : CursorState.Default;
        }

        /// <summary>
        /// Fill starts at zero scale. IsShown is set only when the fade completes, so input during
        /// the fade is ignored.
        /// </summary>
        public void Show()
        {
            FillRenderer.transform.localScale = Vector3.zero;

            StartCoroutine(ChangeAlpha(0f, 1f, () =>
            {
                IsShown = true;
            }));
        }

        /// <summary>
        /// IsShown is cleared first, and StopAllCoroutines cancels a Show fade so that fade's
        /// callback can no longer set it back.
        /// </summary>
        public void Hide(bool instant = false)
        {
            IsShown = false;

            StopAllCoroutines();

            if (instant)
            {
                SetAlpha(0f);
            }
            else
            {
                StartCoroutine(ChangeAlpha(1f, 0f));
            }
        }

        public void SetProgress(float progress)
        {
            // Example: with threshold 0.5, progress 0.6 blinks the fill between 0.3 and 1, then
            // starts the scale change.
            if (progress >= BlinkThreshold)
            {
                StartCoroutine(Blinking(FillRenderer.material, 0.3f, 1f, 1));
            }

            StartCoroutine(ChangeProgress(progress));
        }

        /// <summary>
        /// repeat n yields n+1 dim/bright cycles; --repeat passes the decremented count to the new
        /// coroutine.
        /// </summary>
        private IEnumerator Blinking(Material material, float min, float max, int repeat = 0)
        {
            SetMaterialAlpha(material, min);

            yield return WaitBlink;

            SetMaterialAlpha(material, max);

            yield return WaitBlink;

            if (repeat > 0)
            {
                StartCoroutine(Blinking(material, min, max, --repeat));
            }
        }
        
        /// <summary>
        /// Starts from the current scale. With FillScaleMax 0.9, progress 0.5 targets 0.45 on each
        /// axis. Vector3.Lerp clamps, so progress above 1 stops at 0.9 and the last frame lands on
        /// the target.
        /// </summary>
        private IEnumerator ChangeProgress(float progress)
        {
            var elapsed = 0f;
            var from = FillRenderer.transform.localScale;
            var to = Vector3.Lerp(Vector3.zero, Vector3.one * FillScaleMax, progress);

            while (elapsed < ProgressChangeTime)
            {
                elapsed += Time.deltaTime;

                FillRenderer.transform.localScale = Vector3.Lerp(from, to, elapsed / ProgressChangeTime);

                yield return WaitEndFrame;
            }
        }
        
        /// <summary>
        /// Waits while the component is disabled, which keeps the fade from advancing; onComplete
        /// runs after the final frame.
        /// </summary>
        private IEnumerator ChangeAlpha(float from, float to, Action onComplete = null)
        {
            var elapsed = 0f;

            while (elapsed < AlphaChangeTime)
            {
                while (!enabled)
                {
                    yield return null;
                }

                elapsed += Time.deltaTime;

                SetAlpha(Mathf.Lerp(from, to, elapsed / AlphaChangeTime));

                yield return WaitEndFrame;
            }

            if (onComplete != null)
            {
                onComplete();
            }
        }

        private void SetAlpha(float alpha)
        {
            SetMaterialAlpha(FillRenderer.material, alpha);
            SetMaterialAlpha(BorderRenderer.material, alpha);
            // Background alpha is capped at BackgroundAlpha, so SetAlpha(1) with 0.5 gives 0.5.
            // Blinking writes the material directly and bypasses this cap.
            SetMaterialAlpha(BackRenderer.material, Mathf.Clamp(alpha, 0f, BackgroundAlpha));
        }

        private void SetMaterialAlpha(Material material, float alpha)
        {
            // Keeps the tint's RGB and replaces only alpha.
            var color = material.GetColor("_TintColor");
            color.a = alpha;
            material.SetColor("_TintColor", color);
        }
    }
}
