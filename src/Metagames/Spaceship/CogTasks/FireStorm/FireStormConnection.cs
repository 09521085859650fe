/*
 * Fades a renderer's shader "_Opacity" value through a per-object MaterialPropertyBlock, so the
 * shared material is never modified. The Opacity setter writes the block only when the value
 * differs noticeably from the material's own default. Otherwise it clears the block and lets the
 * shared value show. Show and Hide animate through the ChangeOpacity coroutine over
 * OpacityChangeTime, and FireStormRing builds its own fades on the same coroutine.
 */
using System;
using System.Collections;
using Galtenor.Tools;
using UnityEngine;

namespace Galtenor.Metagames.Spaceship.CogTasks.FireStorm
{
    public class FireStormConnection : Recyclable
    {
        public Renderer Renderer;
        public float OpacityChangeTime = 0.25f;
        public float OpacityMax = 5.0f;

        private MaterialPropertyBlock mpb;
        private int idOpacity;
        private float opacityValue;
        private WaitForEndOfFrame WaitEndFrame;
        private float defaultOpacity;

        private float Opacity
        {
            get { return opacityValue; }
            set
            {
                opacityValue = value;

                // Example: with a default of 1, a value of 1.03 clears the block, so the
                // material's 1 is used. A value of 0 writes 0 into the block.
                if (Mathf.Abs(defaultOpacity - opacityValue) > 0.05f)
                {
                    mpb.SetFloat(idOpacity, value);
                    Renderer.SetPropertyBlock(mpb);
                }
                else
                {
                    Renderer.SetPropertyBlock(null);
                }
            }
        }

        protected virtual void Awake()
        {
            idOpacity = Shader.PropertyToID("_Opacity");
            // The default must be read before the first Opacity assignment, because the setter
            // compares against it.
            defaultOpacity = Renderer.sharedMaterial.GetFloat(idOpacity);
            mpb = new MaterialPropertyBlock();
            WaitEndFrame = new WaitForEndOfFrame();
            Opacity = 0f;
        }

        void OnDestroy()
        {
            // When the material default lies within 0.05 of 1, this clears the property block.
            Opacity = 1f;
        }

        public virtual void Show()
        {
            // Stopping coroutines also cancels a pending fade-out, so that fade's onComplete never
            // runs.
            StopAllCoroutines();
            StartCoroutine(ChangeOpacity(Opacity, OpacityMax));
        }

        public virtual void Hide(Action onComplete = null, bool instant = false)
        {
            if (instant)
            {
                StopAllCoroutines();
                Opacity = 0f;

                if (onComplete != null)
                {
                    onComplete();
                }
            }
            else
            {
                // onComplete runs only after the fade reaches 0.
                StartCoroutine(ChangeOpacity(Opacity, 0f, onComplete));
            }
        }

        /// <summary>
        /// Interpolates by elapsed/OpacityChangeTime. With 0.25 s going from 0 to 5, after 0.1 s
        /// the opacity is 2. Mathf.Lerp clamps, so the last frame lands on the target. Disabling a
        /// MonoBehaviour does not stop its coroutines, so the inner loop waits instead and elapsed
        /// does not advance while disabled. With OpacityChangeTime at or below 0, the loop is
        /// skipped and the value jumps to the target.
        /// </summary>
        protected IEnumerator ChangeOpacity(float from, float to, Action onComplete = null, bool ignorePause = false)
        {
            var elapsed = 0f;

            while (elapsed < OpacityChangeTime)
            {
                if (!ignorePause)
                {
                    while (!enabled)
                    {
                        yield return null;
                    }
                }

                elapsed += Time.deltaTime;

                Opacity = Mathf.Lerp(from, to, elapsed / OpacityChangeTime);

                yield return WaitEndFrame;
            }

            Opacity = to;

            if (onComplete != null)
            {
                onComplete();
            }
        }
    }
}
