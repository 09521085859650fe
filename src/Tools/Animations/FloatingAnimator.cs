/*
 * Moves the object endlessly up and back relative to its starting local position. Each up leg uses
 * a height drawn from FloatingRange by MathExtensions.RandomRange, and each down leg starts from
 * wherever the object currently is.
 */
using System.Collections;
using UnityEngine;

namespace Galtenor.Tools.Animations
{
    public class FloatingAnimator : MonoBehaviour
    {
        public float FloatingTime = 5;
        public Vector2 FloatingRange = new Vector2(0.15f, 0.25f);

        private Vector3 InitPosition;

        private WaitForEndOfFrame WaitEndFrame;
        
        private void Awake()
        {
            InitPosition = transform.localPosition;
 
            WaitEndFrame = new WaitForEndOfFrame();
        }

        void Start()
        {
            StartCoroutine(Floating());
        }

        private IEnumerator Floating(bool revers = false)
        {
            while (true)
            {
                var elapsed = 0f;

                var from = transform.localPosition;
                var y = revers ? (from - InitPosition).y : MathExtensions.RandomRange(FloatingRange);
                // Duration scales with height. With FloatingTime 5 and FloatingRange.y 0.25, a
                // height of 0.2 takes 5 * 0.2 / 0.25 = 4 s, and the return leg uses the current
                // offset the same way.
                var time = FloatingTime * (y / FloatingRange.y);
                var to = revers ? InitPosition : InitPosition + Vector3.up * y;
                var mid = from + (to - from) / 2;
                // The midpoint passed to BiSpline shifts by half the height, toward -x on the way
                // up and +x on the way back, so the two legs get opposite sideways offsets.
                mid.x += (y / 2) * (revers ? 1f : -1f);

                while (elapsed < time)
                {
                    elapsed += Time.deltaTime;

                    transform.localPosition = MathExtensions.BiSpline(from, mid, to, Mathf.Clamp01(elapsed / time));

                    // Every step reuses the WaitForEndOfFrame cached in Awake.
                    yield return WaitEndFrame;
                }

                revers = !revers;
            }
        }
    }
}
