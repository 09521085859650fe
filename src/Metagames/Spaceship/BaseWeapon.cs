/*
 * A weapon component that looks up its shield and armor damage for its kind when shown, applies an
 * upgrade level and runs its appear animators. Update drives a small Idle/Show/Hide state machine:
 * once more than duration seconds have passed, the stored callback runs, and after a hide the
 * object is deactivated. Pause and Resume switch the component and its animators together. Init
 * runs once from Awake and leaves the component disabled until Show or Hide re-enables it.
 */
using Galtenor.Engine;
using Galtenor.Engine.Audio;
using Galtenor.Metagames.Spaceship.Purchases;
using UnityEngine;
using Galtenor.Analytics;
using Galtenor.Engine.CogTasks;
using Galtenor.Metagames.Spaceship.Purchases.UpgradesImpl;
using System;

namespace Galtenor.Metagames.Spaceship
{
    public class BaseWeapon : MonoBehaviour
    {
        [Header("Damage")]
        [Tooltip("The damage is calculated according to weapon kind and it's upgrades described in SpaceshipPurchasesProvider")]
        public CogTaskKind weaponKind = default(CogTaskKind);
        [Tooltip("Armor factor still here")]
        public float armorFactor = 1f;

        [Header("Audio")]
        public AudioSpeaker Speaker;

        [Header("Appearance")]
        public float duration = 0.75f;
        public WeaponAppearAnimator[] appearAnimators;

        [Header("Analytics")]
        public EventDesc analyticsFireEvent = default(EventDesc);
        public EventDesc analyticsMistakeEvent = EventDesc.Disabled;

        public int ShieldDamage { get; private set; }
        public int ArmorDamage { get; private set; }

        /// <summary>
        /// Makes Init run at most once, even if Awake is called again.
        /// </summary>
        private bool awaken = false;
        protected void Awake()
        {
            if (this.awaken)
                return;
            awaken = true;
            Init();
        }

        protected virtual void Init()
        {
            // Keeps Update from running until Show or Hide sets a state and re-enables the
            // component.
            this.enabled = false;
        }

        /// <summary>
        /// Each Show or Hide call replaces this, so only the latest pending callback is ever
        /// invoked.
        /// </summary>
        private System.Action onComplete;
        private float timer;
        private State state;

        public virtual void Show(Action onComplete = null)
        {
            this.gameObject.SetActive(true);
            this.onComplete = onComplete;
            this.enabled = true;
            this.timer = 0;
            this.state = State.Show;
            var damage = SpaceshipPurchasesProvider.GetWeaponDamage(GaltenorEnvironment.Current, this.weaponKind);
            this.ShieldDamage = damage.VersusShields;
            this.ArmorDamage = damage.VersusArmor;
            var tag = damage.GetGroupTag();
            var groupIndex = damage.GetGroupIndex();
            // Upgrade index is 0 when the damage has no group tag. Otherwise it is groupIndex / 3
            // + 1 with integer division, so indices 0–2 give 1 and 4 gives 2.
            this.ApplyUpgrade(index: tag != null ? groupIndex / 3 + 1 : 0);

            foreach (var animator in appearAnimators)
            {
                animator.Show();
            }
        }

        public virtual void Hide(System.Action onComplete = null)
        {
            this.onComplete = onComplete;
            this.enabled = true;
            this.timer = 0;
            this.state = State.Hide;

            foreach (var animator in appearAnimators)
            {
                animator.Hide();
            }
        }

        protected virtual void ApplyUpgrade(int index)
        {
        }

        protected virtual void Update()
        {
            switch (state)
            {
                case State.Idle:
                    break;

                case State.Show:
                    UpdateShowHide(false);
                    break;
                case State.Hide:
                    UpdateShowHide(true);
                    break;
            }
        }

        void UpdateShowHide(bool hiding)
        {
            timer += UnityEngine.Time.deltaTime;
            // Strict comparison: completion happens on the first frame where the accumulated time
            // exceeds duration, not when it equals it.
            if (timer > duration)
            {
                if(onComplete != null)
                    onComplete.Invoke();

                if (hiding)
                    this.gameObject.SetActive(false);

                // The component stays enabled in Idle, so Update keeps running but does nothing.
                state = State.Idle;
            }
        }

        /// <summary>
        /// Deactivates immediately, with no animation, state change or callback.
        /// </summary>
        public virtual void Disable()
        {
            this.gameObject.SetActive(false);
        }

        /// <summary>
        /// Disabling the component stops Update, so the show/hide timer does not advance while
        /// paused.
        /// </summary>
        void SetEnabled(bool enabled)
        {
            this.enabled = enabled;

            foreach (var animator in appearAnimators)
            {
                animator.enabled = enabled;
            }
        }

        public virtual void Pause()
        {
            SetEnabled(false);
        }

        public virtual void Resume()
        {
            SetEnabled(true);
        }

        void OnValidate()
        {
            if (appearAnimators == null)
                return;

            foreach (var animator in appearAnimators)
            {
                // Runs in the editor. It copies this weapon's duration onto each animator, which
                // is the same value UpdateShowHide waits for.
                if (animator.duration != this.duration)
                    animator.duration = this.duration;
            }
        }

        private enum State
        {
            Idle,
            Show,
            Hide,
        }
    }
}
