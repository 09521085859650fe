/*
 * Animates a button between its rest pose and a moved pose: hover drives it toward the moved pose,
 * leaving drives it back, and a click can return it and disable it or hold it moved while
 * disabled. Progress runs from 0 at rest to 1 fully moved, is shaped by moveCurve, and sets both
 * the offset along moveDirection and the scale. Update runs only while an animation is under way
 * and switches itself off at either end; when the direction flips mid-way, the timer is mirrored
 * so the pose carries on from the same point.
 */
using Galtenor.Engine.Input;
using Galtenor.Engine.Input.Cursor;
using UnityEngine;

namespace Galtenor.UI
{
    public class MovingButton : SimpleButton
    {
        /// <summary>
        /// What a click does after firing: KeepCalm changes nothing, MoveOutAndDisable returns to
        /// rest and disables, StayInAndDisable moves to the moved pose and holds it while disabled.
        /// </summary>
        public enum PostClickBehavior
        {
            KeepCalm,
            MoveOutAndDisable,
            StayInAndDisable
        }

        private enum State
        {
            Idle,
            MoveIn,
            MoveOut
        }

        // Move
        [Header("Duration")]
        public float duration = 0.75f;

        [Header("Move")]
        public Vector3 moveDirection = Vector3.back;
        /// <summary>
        /// Distance at full progress; OnValidate normalizes moveDirection so this value alone sets
        /// it.
        /// </summary>
        public float moveAmount = 0.2f;
        public AnimationCurve moveCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

        // Scale
        [Header("Scale")]
        public float scaleAmount = 0.1f;

        // Post Click Behavior
        public PostClickBehavior postClickBehavior = PostClickBehavior.StayInAndDisable;

        // Internal vars
        private State state = State.Idle;
        private Vector3 initialPos;
        private Vector3 initialScale;
        private Vector3 localDir;
        /// <summary>
        /// Time into the current MoveIn or MoveOut, counted from that phase's own start point,
        /// which is why it is rewritten on every change of direction.
        /// </summary>
        private float timer;
        private float lastProg;

        /// <summary>
        /// Overridden so every write, including one made through a SimpleButton reference, passes
        /// through SetInteractable.
        /// </summary>
        public override bool IsInteractable
        {
            get
            {
                return base.IsInteractable;
            }
            set
            {
                SetInteractable(value);
            }
        }

        protected void Start()
        {
            initialPos = transform.localPosition;
            initialScale = transform.localScale;
            // moveDirection is given in world space; converting it once here into the parent's
            // space, that of localPosition, keeps moveAmount a world distance. Changing
            // moveDirection after Start has no effect.
            localDir = transform.parent != null ? transform.parent.InverseTransformVector(moveDirection) : moveDirection;
            state = State.Idle;
            enabled = false;
        }

        private void SetInteractable(bool value)
        {
            // Fading in (not currently visible)
            if (!IsInteractable && value && postClickBehavior == PostClickBehavior.StayInAndDisable)
            {
                state = State.MoveOut;
                // Resumes from the current pose: with lastProg 0.4 and duration 0.75, timer
                // becomes 0.45 and MoveOut's 1 − 0.45/0.75 gives 0.4.
                timer = (1 - lastProg) * duration;
                enabled = true;
            }

            // Fading out (not visible on scene)
            if (IsInteractable && !value && postClickBehavior == PostClickBehavior.StayInAndDisable)
            {
                state = State.MoveIn;
                // Likewise MoveIn's timer/duration starts at lastProg and runs on to 1.
                timer = lastProg * duration;
                enabled = true;
            }

            base.IsInteractable = value;
        }

        void Update()
        {
            // While disabled in MoveOutAndDisable mode, a MoveIn is turned into a MoveOut at the
            // same progress, so the button keeps heading to rest.
            if (!IsInteractable && postClickBehavior == PostClickBehavior.MoveOutAndDisable && state == State.MoveIn)
            {
                timer = duration - timer;
                state = State.MoveOut;
            }

            timer += Time.deltaTime;

            float prog = 0;

            switch (state)
            {
                case State.Idle:
                    enabled = false;
                    timer = 0;
                    return;

                case State.MoveIn:
                    prog = timer / duration;
                    if (prog >= 1)
                    {
                        state = State.Idle;
                        enabled = false;
                    }
                    break;

                case State.MoveOut:
                    prog = 1 - timer / duration;
                    if (prog <= 0)
                    {
                        state = State.Idle;
                        enabled = false;
                    }
                    break;
            }

            // Clamping lets an overshooting timer land exactly on the end pose: a timer of 0.8
            // with duration 0.75 gives 1.07, clamped to 1.
            lastProg = Mathf.Clamp01(prog);
            float val = moveCurve.Evaluate(lastProg);

            transform.localPosition = initialPos + localDir * moveAmount * val;
            transform.localScale = initialScale * (1 + scaleAmount * val);
        }

        public override void OnCursorOver()
        {
            base.OnCursorOver();

            if (!IsInteractable)
            {
                return;
            }

            switch (state)
            {
                case State.Idle:
                    timer = 0;
                    enabled = true;
                    break;

                // Mirrors the timer: 0.3 s into a 0.75 s MoveOut is progress 0.6, and 0.45 s into
                // MoveIn is also 0.6.
                case State.MoveOut:
                    timer = duration - timer;
                    break;
            }

            state = State.MoveIn;
        }

        public override void OnCursorOut()
        {
            base.OnCursorOut();

            if (!IsInteractable)
            {
                return;
            }

            switch (state)
            {
                case State.Idle:
                    timer = 0;
                    enabled = true;
                    break;

                case State.MoveIn:
                    timer = duration - timer;
                    break;
            }

            state = State.MoveOut;
        }

        public override void OnCursorClick()
        {
            if (IsInteractable)
            {
                // The click fires first: the base ignores it once the button is disabled below.
                base.OnCursorClick();

                // KeepCalm matches neither branch, so the button stays interactable and its pose
                // is left to the hover calls.
                if (postClickBehavior == PostClickBehavior.MoveOutAndDisable)
                {
                    IsInteractable = false;

                    switch (state)
                    {
                        case State.Idle:
                            enabled = true;
                            timer = 0;
                            break;

                        case State.MoveIn:
                            timer = duration - timer;
                            break;
                    }

                    state = State.MoveOut;
                }
                else if (postClickBehavior == PostClickBehavior.StayInAndDisable)
                {
                    IsInteractable = false;

                    // Both cases keep the current pose: from Idle the timer is set from lastProg
                    // and from MoveOut it is mirrored; a MoveIn already running just continues.
                    switch (state)
                    {
                        case State.Idle:
                            timer = lastProg * duration;
                            enabled = true;
                            break;

                        case State.MoveOut:
                            timer = duration - timer;
                            enabled = true;
                            break;
                    }

                    state = State.MoveIn;
                }
            }
        }

        void OnDrawGizmosSelected()
        {
            Vector3 pos = transform.position;
            Gizmos.color = Color.blue;
            Gizmos.DrawLine(pos, pos + moveDirection);
        }

        void OnValidate()
        {
            // A length under 0.1 counts as unset and falls back to Vector3.back.
            if (moveDirection.sqrMagnitude < 0.01f)
            {
                moveDirection = Vector3.back;
            }
            else
            {
                moveDirection = moveDirection.normalized;
            }
        }
    }
}
