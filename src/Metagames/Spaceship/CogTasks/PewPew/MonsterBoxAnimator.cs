using UnityEngine;

namespace Galtenor.Metagames.Spaceship.CogTasks.PewPew
{
    /// Script to animate monster box.
    /// Attach it to the parent of monster and cap.
    public class MonsterBoxAnimator : MonoBehaviour
    {
        public Transform monsterParent;

        public Vector3 monsterHiddenOffset = Vector3.down; // offset relative to initial monster parent's position when hidden

        public Transform cap;

        public Vector3 capRotatedAngles = new Vector3(180f, 0f, 0f); // angles to rotate cap on (in local space)

        public float duration = 0.5f; // time to perform animations

        public AnimationCurve curve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f); // normalized animation curve 0f..1f

        Vector3 monsterParentLocalPos;

        Quaternion capLocalRot, capLocalRotDest;

        enum State { Idle, Show, Hide };
        State state;

        float timer;

        void Awake()
        {
            monsterParentLocalPos = monsterParent.localPosition;
            capLocalRot = cap.localRotation;
            // Target is relative to the starting rotation, so capRotatedAngles is applied in the
            // cap's local space.
            capLocalRotDest = capLocalRot * Quaternion.Euler(capRotatedAngles);
        }

        // Parents the monster to the monster parent, keeping its localPosition.
        public void PutMonster(Transform monster)
        {
            // worldPositionStays is false, so the monster keeps its local coordinates under the
            // new parent.
            monster.SetParent(monsterParent, false);
        }

        /// <summary>
        /// Drives the hidden pose directly from external progress; values outside 0..1 are clamped
        /// first.
        /// </summary>
        public void AnimateHide(float progress)
        {
            float t = curve.Evaluate(Mathf.Clamp01(progress));
            Anim(t);
        }

        /// <summary>
        /// Moves only the cap; the monster parent stays where it is.
        /// </summary>
        public void AnimateCapClose(float prog)
        {
            var t = curve.Evaluate(Mathf.Clamp01(prog));

            cap.localRotation = Quaternion.Lerp(capLocalRot, capLocalRotDest, t);
        }

        public void Show()
        {
            enabled = true;
            // Restarts from the beginning even if an animation is mid-way, so the pose can jump.
            state = State.Show;

            timer = 0f;
        }

        public void Hide()
        {
            enabled = true;
            state = State.Hide;

            timer = 0f;
        }

        // t in [0,1]
        void Anim(float t)
        {
            // forward
            monsterParent.localPosition = monsterParentLocalPos + monsterHiddenOffset * t;
            cap.localRotation = Quaternion.Lerp(capLocalRot, capLocalRotDest, t);
        }

        // Update is called once per frame
        void Update()
        {
            if (state == State.Idle)
            {
                // Avoids per-frame cost until Show or Hide re-enables the script.
                enabled = false; // idle - disable script
                return;
            }

            // time passed since start animation
            timer += Time.deltaTime;

            // get t in range [0..1]
            float t = Mathf.Clamp01(timer / duration);
            // t 1 is fully hidden; Show runs the curve backwards from hidden to initial.
            t = curve.Evaluate(t);

            // With duration 0.5 and 0.25 s elapsed, a Show gives 1 - curve(0.5), halfway for the
            // default ease curve.
            if (state == State.Show)
                t = 1f - t; // reverse

            // perform animations
            Anim(t);

            // finish animation
            if (timer >= duration)
            {
                // Checked on raw elapsed time, so the final frame always reaches the end pose;
                // duration 0 finishes on the first frame.
                state = State.Idle;
                enabled = false; // end animation - disable script.
            }
        }
    }
}
