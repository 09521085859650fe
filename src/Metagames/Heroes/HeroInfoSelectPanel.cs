/*
 * Shows a world-space info panel above a hero that turns to face the main camera. A four-state
 * machine drives it, timed against the popup animation's duration. Attach fills in the name and
 * stats and starts the show animation, unless the panel is already appearing or visible. Detach
 * starts the hide animation. Update moves the panel only while it is appearing or visible. When
 * the hide time runs out, the panel recycles itself and clears the hero button's InfoPanel
 * reference. Attach must run before Update reaches a moving state, because positioning reads the
 * hero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Galtenor.Metagames.Heroes
{
    public class HeroInfoSelectPanel : Tools.Recyclable, IHeroInfo
    {
        private enum State
        {
            Hidden = 0,
            Appearing = 1,
            Visible = 2,
            Disappearing = 3
        }

        [Header("Params")]
        public Vector3 attachOffset = new Vector3(0, 3, 0);

        [Header("References")]
        public Text textName;
        public Text textEnergy;
        public Image fillMeleeAttack;
        public Image fillRangeAttack;
        public Image fillLandSpeed;
        public CanvasGroup canvasGroup;

        [Header("Animation")]
        public PopupBuy popupAnimation;

        /// <summary>
        /// Seconds since the last Attach or Detach transition. Both reset it to 0 before Update
        /// compares it against popupAnimation.Duration.
        /// </summary>
        private float timer = -1;
        private HeroesHero hero;
        private Transform myTransform;
        private Transform lookAtTransform;
        private WaitForEndOfFrame waitEndFrame;
        private State state = State.Hidden;

        private void Awake()
        {
            myTransform = transform;
            // The main camera is read once here, so the panel keeps facing whichever camera was
            // main at Awake.
            lookAtTransform = Camera.main.transform;
            waitEndFrame = new WaitForEndOfFrame();
        }

        /// <summary>
        /// Hidden does nothing. Disappearing no longer follows the hero, so the panel stays where
        /// it was while it hides.
        /// </summary>
        private void Update()
        {
            switch (state)
            {
                case State.Appearing:
                    UpdatePosition();
                    UpdateAppearing();
                    break;
                case State.Visible:
                    UpdatePosition();
                    break;
                case State.Disappearing:
                    UpdateDisappearing();
                    break;
            }
        }

        private void UpdateAppearing()
        {
            timer += Time.deltaTime;

            if (timer >= popupAnimation.Duration)
            {
                state = State.Visible;
            }
        }

        private void UpdateDisappearing()
        {
            timer += Time.deltaTime;

            if (timer >= popupAnimation.Duration)
            {
                state = State.Hidden;
                // The button's InfoPanel is cleared so the button stops referring to this panel
                // once it is back in the pool.
                SelfRecycle();

                hero.heroButton.InfoPanel = null;
            }
        }

        private void UpdatePosition()
        {
            // LookAt points the panel's forward axis at the camera every moving frame.
            myTransform.LookAt(lookAtTransform);
            // The offset is added in world space, so the default (0, 3, 0) keeps the panel three
            // units above heroRoot whatever the hero's rotation.
            myTransform.position = hero.heroRoot.position + attachOffset;
        }

        public void UpdateStats()
        {
            textEnergy.text = hero.costEnergy.ToString();
            fillMeleeAttack.SetFillAmount(hero.meleeAttackPercent);
            fillRangeAttack.SetFillAmount(hero.rangeAttackPercent);
            fillLandSpeed.SetFillAmount(hero.landSpeedPercent);
        }

        public void Attach(string heroName, string statsFormat, HeroesHero hero, float scaleDistanceFactor)
        {
            this.hero = hero;
            this.textName.text = heroName;
            UpdateStats();

            // Re-attaching while Appearing or Visible only swaps the hero and texts and leaves the
            // running animation alone. From Disappearing the timer restarts and the show animation
            // plays again.
            switch (state)
            {
                case State.Appearing:
                case State.Visible:
                    return;
                case State.Disappearing:
                case State.Hidden:
                    timer = 0;
                    state = State.Appearing;
                    StartCoroutine(StartAnimation());
                    return;
            }
        }

        /// <summary>
        /// Waits for the end of the current frame before calling ShowAnim, so a Detach in the same
        /// frame can still cancel it.
        /// </summary>
        IEnumerator StartAnimation()
        {
            yield return waitEndFrame;

            popupAnimation.ShowAnim();
        }

        public void Detach()
        {
            switch (state)
            {
                case State.Appearing:
                case State.Visible:
                    timer = 0;
                    state = State.Disappearing;
                    // Cancels a pending StartAnimation, so ShowAnim cannot fire after HideAnim has
                    // started.
                    StopAllCoroutines();

                    popupAnimation.HideAnim();
                    return;
                case State.Disappearing:
                case State.Hidden:
                    return;
            }
        }
    }
}
