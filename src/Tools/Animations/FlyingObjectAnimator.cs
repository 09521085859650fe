/*
 * Base class for recyclable objects that, once fired, drift from a start position along
 * flyDirection for flyTime seconds. Each frame they pass a 0..1 progress value to the overridable
 * Animate, and at the end they disable and recycle themselves through SelfRecycle.
 */
using UnityEngine;

namespace Galtenor.Tools.Animations
{
    // "Flying Object" generic class for animator and recycle
    public class FlyingObjectAnimator : Recyclable
    {
        [Header("Flying Object Animator")]
        public Vector3 flyDirection = Vector3.up;
        public float flyTime = 2f;
        public float flySpeed = 0.5f;

        //------ [Private] ------
        private Transform myTransform;
        private float timer;


        private void Awake()
        {
            myTransform = transform;
            // Stays disabled until Fire, so Update does not move an idle object; subclasses put
            // their setup in OnAwake instead of overriding Awake.
            enabled = false;
            OnAwake();
        }

        protected virtual void OnAwake() {}

        public virtual Vector3 GetSize()
        {
            return Vector3.zero;
        }


        //======================== [Start animation] ========================

        public void Fire(Vector3 sourcePosition)
        {
            myTransform.position = sourcePosition;
            timer = 0f;
            enabled = true;
            // Applies the progress-0 state immediately, before the first Update.
            Animate(0f);
        }

        protected virtual void Animate(float progress) {}


        private void Update()
        {
            // The same deltaTime drives both the timer and the move, so the distance is about
            // flySpeed * flyTime. With the defaults that is 1 unit, in local space because
            // Translate defaults to Space.Self.
            var deltaTime = Time.deltaTime;
            timer += deltaTime;
            // With flyTime 2, progress is 0.5 after 1 s.
            var progress = Mathf.Clamp01(timer / flyTime);


            //------ Animate color -----
            Animate(progress);


            //------ Move forward one frame ------
            myTransform.Translate(flyDirection * deltaTime * flySpeed);


            //------ Stop when it's reaching theit duration limit ------
            if (progress >= 1f)
            {
                // The last Animate call received exactly 1, and disabling here stops further
                // Update calls.
                enabled = false;
                SelfRecycle();
            }
        }
    }   // End class
}   // End namespace
