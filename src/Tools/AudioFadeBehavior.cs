/*
 * Base class that gives subclasses AudioFade. It starts a coroutine that ramps an AudioSource's
 * volume between two values over a given time, optionally shaped by a curve, and stops the source
 * when the fade ends near silence.
 */
using System.Collections;
using UnityEngine;

namespace Galtenor.Tools
{
    public class AudioFadeBehavior : MonoBehaviour
    {
        #region Fields

        private WaitForEndOfFrame waitEndFrame;

        #endregion


        protected void AudioFade(AudioSource aus, float from, float to, float time, AnimationCurve curve = null)
        {
            if (waitEndFrame == null)
            {
                waitEndFrame = new WaitForEndOfFrame();
            }

            // Each call starts its own coroutine, and nothing here stops an earlier fade on the
            // same source.
            StartCoroutine(FadeCoroutine(aus, from, to, time, curve));
        }

        private IEnumerator FadeCoroutine(AudioSource aus, float from, float to, float time, AnimationCurve curve)
        {
            var timer = 0f;
            // A time of 0 or less skips the loop, leaving the volume and play state unchanged.
            while (timer < time)
            {
                float prog;
                if (curve != null)
                {
                    // Mathf.Lerp clamps prog to 0..1, so curve values outside that range hold the
                    // end volumes.
                    prog = curve.Evaluate(Mathf.Clamp01(timer / time));
                }
                else
                {
                    prog = timer / time;
                }

                aus.volume = Mathf.Lerp(from, to, prog);

                yield return waitEndFrame;

                timer += Time.deltaTime; 

                // The loop would otherwise stop just short of the target, so the last step sets
                // the exact target volume; a target of 0.001 or less also stops playback.
                if (timer >= time)
                {
                    aus.volume = to;
                    if (to <= 0.001f)
                    {
                        aus.Stop();
                    }

                    break;
                }
            }
        }
    }
}
