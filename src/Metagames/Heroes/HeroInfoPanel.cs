/*
 * Shows a floating name-and-stats label above one hero. The label always faces the camera captured
 * in Awake and is scaled by its distance to that camera, so its on-screen size stays steady.
 * Attach and Detach drive a four-state fade that Update advances with one shared timer: Hidden,
 * Appearing, Visible, then Disappearing back to Hidden. On reaching Hidden the panel recycles
 * itself and clears the hero button's link to it. Reversing midway mirrors the timer, so scale and
 * alpha carry on from the current point instead of jumping. Stats text is rewritten only when
 * floored HP or damage change.
 */
using Galtenor.Tools;
using UnityEngine;
using UnityEngine.UI;

namespace Galtenor.Metagames.Heroes
{
    public class HeroInfoPanel : Recyclable, IHeroInfo
    {
        /// <summary>
        /// Update does no work in Hidden; only Attach leaves it, and it activates the GameObject
        /// when it does.
        /// </summary>
        private enum State
        {
            Hidden,
            Appearing,
            Visible,
            Disappearing
        }

        [Header("Params")]
        public float appearDuration = 0.3f;
        /// <summary>
        /// Added in world space to the hero root every frame, 3 units straight up by default, and
        /// not rotated with the hero.
        /// </summary>
        public Vector3 attachOffset = new Vector3(0f, 3f, 0f);
        /// <summary>
        /// Maps progress 0..1 to a scale multiplier; alpha ignores the curve and follows progress
        /// linearly.
        /// </summary>
        public AnimationCurve scaleCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

        [Header("References")]
        public Text textName;
        public Text textStats;
        public CanvasGroup canvasGroup;

        private Transform myTransform;
        private Transform lookAtTransform;
        private HeroesHero hero;
        private string statsFormat;
        /// <summary>
        /// Scale per unit of camera distance, set by each Attach and used by GetScale.
        /// </summary>
        private float scaleDistanceFactor;

        private float timer = -1f;
        /// <summary>
        /// -1 can never equal a floored HP clamped at 0, so the first UpdateStats after a reset
        /// always writes the text.
        /// </summary>
        private int lastHp = -1;
        private int lastDmg = -1;
        /// <summary>
        /// Counts UpdateVisibleBase calls since the last stats refresh.
        /// </summary>
        private int frameUpdateStats;

        private State state;

        private void Awake()
        {
            myTransform = transform;
            // Captured once, so the panel keeps facing this transform even if Camera.main changes
            // later.
            lookAtTransform = Camera.main.transform;

            state = State.Hidden;
        }

        public void UpdateStats()
        {
            // HP is floored and clamped at 0, so overkill shows 0; damage is floored but not
            // clamped.
            var hp = Mathf.Max(0, Mathf.FloorToInt(hero.HealthPoints));
            var dmg = Mathf.FloorToInt(hero.GetCurrentDamage());
            // Formatting is skipped when both shown numbers are unchanged.
            if (hp != lastHp || dmg != lastDmg)
            {
                textStats.text = string.Format(statsFormat, hp, dmg);
                lastHp = hp;
                lastDmg = dmg;
            }

            // Resetting here means a refresh from Attach also restarts the 30-frame countdown.
            frameUpdateStats = 0;
        }

        public void Attach(string heroName, string statsFormat, HeroesHero hero, float scaleDistanceFactor)
        {
            this.hero = hero;
            this.statsFormat = statsFormat;
            this.scaleDistanceFactor = scaleDistanceFactor;

            textName.text = heroName;
            UpdateStats();

            // Re-attaching while already appearing or visible only refreshes the hero, texts and
            // scale factor.
            switch (state)
            {
                case State.Appearing:
                case State.Visible:
                    return;
                case State.Disappearing:
                    // Mirroring keeps the progress: with appearDuration 0.3 and 0.1 s into
                    // disappearing, progress shown is 1 - 0.1/0.3 = 0.67, and the new timer 0.2
                    // gives 0.2/0.3 = 0.67 as well.
                    timer = appearDuration - timer;
                    state = State.Appearing;
                    return;
                case State.Hidden:
                    // Position, facing and zero scale and alpha are applied before activation, so
                    // the first visible frame is neither at a stale spot nor a stale size.
                    UpdateVisibleBase();
                    UpdateAnimating(0);

                    gameObject.SetActive(true);

                    timer = 0f;
                    state = State.Appearing;
                    return;
            }
        }

        public void Detach()
        {
            switch (state)
            {
                case State.Visible:
                    state = State.Disappearing;
                    timer = 0f;
                    break;
                case State.Appearing:
                    // Same mirroring as in Attach, run the other way, so a half-grown panel
                    // shrinks from its current size.
                    timer = appearDuration - timer;
                    state = State.Disappearing;
                    break;
                case State.Hidden:
                case State.Disappearing:
                    break;
            }
        }

        private Vector3 GetScale()
        {
            // With the default factor 0.01 from the controller, a panel 20 units from the camera
            // gets scale 0.2.
            var dist = Vector3.Distance(lookAtTransform.position, myTransform.position);
            var s = dist * scaleDistanceFactor;
            return new Vector3(s, s, s);
        }

        private void Update()
        {
            var deltaTime = Time.deltaTime;
            switch (state)
            {
                case State.Appearing:
                    UpdateAppear(deltaTime);
                    break;
                case State.Visible:
                    UpdateVisible(deltaTime);
                    break;
                case State.Disappearing:
                    UpdateDisappearing(deltaTime);
                    break;
            }
        }

        private void UpdateVisible(float deltaTime)
        {
            UpdateVisibleBase();
            myTransform.localScale = GetScale();
        }

        private void UpdateAppear(float deltaTime)
        {
            UpdateVisibleBase();

            timer += deltaTime;
            // The clamp holds progress at 1 on the frame that overshoots appearDuration.
            var prog = Mathf.Clamp01(timer / appearDuration);
            UpdateAnimating(prog);

            if (timer >= appearDuration)
            {
                state = State.Visible;
            }
        }

        private void UpdateDisappearing(float deltaTime)
        {
            UpdateVisibleBase();

            timer += deltaTime;
            var prog = Mathf.Clamp01(timer / appearDuration);
            UpdateAnimating(1 - prog);

            if (timer >= appearDuration)
            {
                // Once the button no longer points here, the next SetTarget spawns a fresh panel.
                // The stats cache is cleared because this pooled instance may next show another
                // hero.
                state = State.Hidden;
                SelfRecycle();
                hero.heroButton.InfoPanel = null;
                lastHp = lastDmg = -1;
            }
        }

        private void UpdateAnimating(float prog)
        {
            // Scale is still distance-based during the fade, so a moving camera does not cause a
            // jump at the end of the animation.
            myTransform.localScale = GetScale() * scaleCurve.Evaluate(prog);
            canvasGroup.alpha = prog;
        }

        private void UpdateVisibleBase()
        {
            myTransform.LookAt(lookAtTransform);
            myTransform.position = hero.heroRoot.position + attachOffset;

            ++frameUpdateStats;
            // Refreshes stats about every 30 animated or visible frames between explicit
            // UpdateStats calls.
            if (frameUpdateStats >= 30)
            {
                UpdateStats();
            }
        }
    }
}
