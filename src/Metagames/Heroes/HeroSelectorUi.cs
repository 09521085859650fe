/*
 * Runs a hero selection screen. Init spawns one pooled hero per spot, each with a clickable
 * HeroSelectionButton turned toward a shared point. ShowSpot, HideSpot and HideExcept drive a
 * four-state machine whose hero animations are stepped from Update until no animator reports
 * animating, and then the stored completion callback runs. Clicks made while Visible or Showing go
 * out through the selection delegate with the button's slot, and hovering moves a highlight
 * particle system and targets an info panel. ReplaceButton swaps one slot's hero and can let the
 * old one animate out while the new one waits inactive. Init must run before the other public
 * calls, since it supplies the audio provider, the panels controller and the buttons.
 */
using System;
using System.Collections.Generic;
using Galtenor.Engine.Audio;
using Galtenor.Engine.CogTasks;
using Galtenor.Tools;
using Galtenor.UI;
using UnityEngine;

namespace Galtenor.Metagames.Heroes
{
    public class HeroSelectorUi : MonoBehaviour
    {
        /// <summary>
        /// Receives the clicked button's task kind, its hero prefab index and its slot in Buttons,
        /// which is found by reference.
        /// </summary>
        public delegate void HeroSelectedDelegate(
            CogTaskKind cogTaskKind,
            int heroPrefabIndex,
            int buttonIndex
        );

        /// <summary>
        /// Update advances only Showing and Hiding; HandleClick accepts clicks only in Showing and
        /// Visible.
        /// </summary>
        private enum State
        {
            /// <summary>
            /// Invisible, no animation.
            /// </summary>
            Hidden,

            /// <summary>
            /// Animation from invisible state to visible.
            /// </summary>
            Showing,

            /// <summary>
            /// Visible, no animation.
            /// </summary>
            Visible,

            /// <summary>
            /// Animation from visible state to invisible.
            /// </summary>
            Hiding
        }

        [Header("References")]
        public PrefabsPool effectsPool;

        public PrefabsPool heroesPool;

        public ParticleSystem highlightPartSystem;

        [Header("Types")]
        public CogTaskKind[] heroesToCogtasks;

        [Header("Tutorial Highlights")]
        public PrefabsPool highlightsPool;

        [Header("Spots for Heroes")]
        public Transform[] spotPositions;

        public Transform lootAtPosition;

        public Vector3[] highlightPositions = new Vector3[]
        {
            new Vector3(0, 1, 0.7f),
            new Vector3(0, 1, 0.7f),
            new Vector3(0, 1, 0.7f)
        };

        [Header("Timings")]
        public float hideDuration = 0.2f;

        private HeroSelectedDelegate onHeroSelected;

        private State state;

        private float timer;

        private IAudioProvider audioProvider;

        // hideExceptBtn defaults to -1 in HideSpot() ergo "hide all"

        private HeroInfoPanelsController infoPanelsController;
        /// <summary>
        /// A single shared slot for the pending completion. Each public call that starts work
        /// overwrites it, so an earlier callback is dropped if a later call replaces it before it
        /// fires.
        /// </summary>
        private Action onComplete;
        /// <summary>
        /// Holds the slot kept visible by the latest hide. -1 matches no index, so every hero
        /// hides.
        /// </summary>
        private int hideExceptBtn = -1;
        HeroSelectionButton[] buttons;
        /// <summary>
        /// Holds the old button from an animated ReplaceButton. Update keeps animating it and
        /// recycles it once its animator stops.
        /// </summary>
        private HeroSelectionButton buttonHiding;

        public HeroSelectionButton[] Buttons { get { return buttons; } }

        public bool IsVisible { get { return state == State.Visible; } }

        void Start()
        {
            // The selector stays inactive until Init switches it on.
            gameObject.SetActive(false);
        }

        /// <summary>
        /// typeIndex picks the prefab from heroesPool and buttonIndex picks the spot. Hover and
        /// click events are routed back to this selector, and RecycleButton removes the same three
        /// handlers.
        /// </summary>
        HeroSelectionButton SpawnButton(int typeIndex, int buttonIndex)
        {
            var hero = heroesPool.Spawn<HeroesHero>(typeIndex);
            var btn = hero.heroButton;
            btn.Init(highlightsPool);
            hero.transform.position = spotPositions[buttonIndex].position;
            var lookAt = lootAtPosition.position;
            hero.transform.LookAt(lookAt);

            btn.Click += HandleClick;
            btn.Over += HandleOver;
            btn.Out += HandleOut;

            return btn;
        }

        void HandleOver(SimpleButton btn)
        {
            highlightPartSystem.transform.position = btn.transform.position;
            highlightPartSystem.Play();
            // The cast gives null for a SimpleButton that is not a HeroSelectionButton; only
            // HeroSelectionButtons subscribe to this handler.
            infoPanelsController.SetTarget(btn as HeroSelectionButton, HeroInfoType.SelectInfo);
        }
        void HandleOut(SimpleButton btn)
        {
            StopHighlight();
            infoPanelsController.DropTarget(btn as HeroSelectionButton);
        }
        void StopHighlight()
        {
            highlightPartSystem.Stop();
            // Clear removes live particles, so the highlight vanishes at once instead of fading.
            highlightPartSystem.Clear();
        }

        /// <summary>
        /// Handlers are removed before the hero goes back to its pool, so a reused instance never
        /// reports to this selector twice.
        /// </summary>
        private void RecycleButton(HeroSelectionButton hsb)
        {
            var hero = hsb.hero;
            hsb.Click -= HandleClick;
            hsb.Over -= HandleOver;
            hsb.Out -= HandleOut;
            hsb.Clean();
            hero.Recycle();
        }

        public void Init(HeroSelectedDelegate onHeroSelected, IEnumerable<int> initialHeroesSet, IAudioProvider audioProvider, HeroInfoPanelsController infoPanelsController)
        {
            this.infoPanelsController = infoPanelsController;

            // Re-initialising first returns the previous heroes to their pools.
            if (buttons != null)
            {
                foreach (var btn in buttons)
                {
                    if (btn != null)
                    {
                        RecycleButton(btn);
                    }
                }
            }

            buttons = buttons.EnsureLength(spotPositions.Length, true);

            if (buttonHiding != null)
            {
                RecycleButton(buttonHiding);
                buttonHiding = null;
            }

            // The i-th hero of the set takes spot i. Heroes start inactive and appear only on
            // ShowSpot.
            int i = 0;
            foreach (var heroType in initialHeroesSet)
            {
                var btn = SpawnButton(heroType, i);
                buttons[i] = btn;
                ++i;
                btn.gameObject.SetActive(false);
            }

            this.onHeroSelected = onHeroSelected;
            this.audioProvider = audioProvider;
            gameObject.SetActive(true);
            StopHighlight();
            // The state is forced to Hidden whatever it was before, so any running show or hide is
            // abandoned.
            state = State.Hidden;
            onComplete = null;
        }

        /// <summary>
        /// A newHeroIndex below zero keeps the slot's current prefab. When animated is set, a fresh
        /// hero is spawned even for the same prefab so the old one can play its hide. Example:
        /// ReplaceButton(1, -1, true) spawns a new copy of slot 1's hero, hides the old one, and
        /// fires onComplete only when that animation ends.
        /// </summary>
        public void ReplaceButton(int buttonIndex, int newHeroIndex, bool animated = false, Action onComplete = null)
        {
            // A replacement still animating out is finished at once: its hero is recycled and its
            // completion called before the new one is stored.
            if (buttonHiding != null)
            {
                RecycleButton(buttonHiding);
                buttonHiding = null;
                CallCompletion();
            }
            this.onComplete = onComplete;
            var btn = buttons[buttonIndex];

            var oldButton = btn;
            oldButton.IsInteractable = true;
            if (animated || btn.heroPrefabIndex != newHeroIndex)
            {
                // destroy old one
                if (!animated)
                {
                    // Without animation the old hero is recycled at once; with animation,
                    // recycling waits for Update.
                    RecycleButton(btn);
                }

                // instantiate new one
                if (newHeroIndex < 0)
                {
                    newHeroIndex = btn.heroPrefabIndex;
                }
                buttons[buttonIndex] = btn = SpawnButton(newHeroIndex, buttonIndex);
                btn.gameObject.SetActive(false);
            }

            // animate
            if (animated)
            {
                oldButton.heroAnimator.Hide();
                buttonHiding = oldButton;
            }
            else
            {
                // If the prefab is unchanged and no animation was asked for, nothing is spawned
                // and completion fires immediately.
                CallCompletion();
            }
        }

        /// <summary>
        /// Returns false, with no callback, when the selector is already Hidden or Hiding.
        /// </summary>
        public bool HideExcept(int buttonIndex, Action onComplete = null)
        {
            this.onComplete = onComplete;
            return StartHiding(buttonIndex);
        }

        /// <summary>
        /// Returns false and never calls back unless the state is Hidden.
        /// </summary>
        public bool ShowSpot(Action onComplete)
        {
            this.onComplete = onComplete;
            return StartShowing();
        }

        public bool HideSpot(Action onComplete)
        {
            this.onComplete = onComplete;
            return StartHiding();
        }


        /// <summary>
        /// Each animator is re-initialised before its hero is revealed. The state becomes Visible
        /// in AnimateShowing once no animator is still animating.
        /// </summary>
        bool StartShowing()
        {
            switch (state)
            {
                case State.Visible:
                case State.Showing:
                case State.Hiding:
                    return false;
            }

            state = State.Showing;
            timer = 0;
            foreach (var btn in buttons)
            {
                btn.gameObject.SetActive(true);
                btn.heroAnimator.Init(btn.hero, effectsPool, 1f, audioProvider);
            }
            audioProvider.PlayAudio("hero_selection_mode");
            return true;
        }

        bool StartHiding(int hideExcept = -1)
        {
            switch (state)
            {
                case State.Hidden:
                case State.Hiding:
                    return false;
            }

            StopHighlight();
            state = State.Hiding;
            timer = 0;
            hideExceptBtn = hideExcept;
            // The kept button gets no Hide call, and AnimateHiding also leaves it active, so it
            // stays on screen after Hidden is reached.
            for (var ii = 0; ii < buttons.Length; ++ii)
            {
                if (ii != hideExceptBtn)
                {
                    buttons[ii].heroAnimator.Hide();
                }
            }
            return true;
        }


        public void DeltaUpdate(float deltaTime)
        {
        }

        /// <summary>
        /// buttonHiding is stepped apart from the state machine, so a replacement can finish its
        /// animation during showing, hiding or while visible.
        /// </summary>
        void Update()
        {
            float deltaTime = Time.deltaTime;

            switch (state)
            {
                case State.Showing:
                    AnimateShowing(deltaTime);
                    break;

                case State.Hiding:
                    AnimateHiding(deltaTime);
                    break;
            }

            if (buttonHiding != null)
            {
                buttonHiding.heroAnimator.Animate(deltaTime);
                if (!buttonHiding.heroAnimator.IsStateAnimating)
                {
                    RecycleButton(buttonHiding);
                    buttonHiding = null;
                    // This fires whichever callback is stored at that moment.
                    CallCompletion();
                }
            }
        }

        /// <summary>
        /// Pause and Resume only switch interactivity; Update keeps running the animations.
        /// </summary>
        public void Pause()
        {
            foreach (var btn in buttons)
            {
                btn.IsInteractable = false;
            }
        }

        public void Resume()
        {
            foreach (var btn in buttons)
            {
                btn.IsInteractable = true;
            }
        }

        private void AnimateShowing(float deltaTime)
        {
            // One hero still animating keeps the state in Showing; when the last one finishes, the
            // state moves to Visible.
            bool anyAnimating = false;
            foreach (var btn in buttons)
            {
                btn.heroAnimator.Animate(deltaTime);
                if (btn.heroAnimator.IsStateAnimating)
                {
                    anyAnimating = true;
                }
            }

            timer += deltaTime;
            if (!anyAnimating)
            {
                state = State.Visible;
                CallCompletion();
            }
        }

        private void AnimateHiding(float deltaTime)
        {
            // The kept button is stepped here too, so its animator must also stop animating before
            // Hidden is reached.
            bool allFinished = true;
            foreach (var btn in buttons)
            {
                btn.heroAnimator.Animate(deltaTime);
                if (btn.heroAnimator.IsStateAnimating)
                {
                    allFinished = false;
                }
            }

            timer += deltaTime;
            if (allFinished)
            {
                state = State.Hidden;
                for(var ii = 0; ii < buttons.Length; ++ii)
                {
                    var btn = buttons[ii];
                    if(ii != hideExceptBtn)
                    {
                        btn.gameObject.SetActive(false);
                    }
                }
                CallCompletion();
            }
        }

        void HandleClick(SimpleButton btn)
        {
            // Clicks are also accepted while the show animation runs, but ignored in Hidden and
            // once hiding starts.
            if (state != State.Visible && state != State.Showing)
            {
                return;
            }

            StopHighlight();
            audioProvider.PlayAudio("hero_selection");

            var hsb = btn as HeroSelectionButton;
            if (onHeroSelected != null)
            {
                // A button no longer in the array, such as one still hiding after a replacement,
                // gives -1 here.
                var buttonIndex = Array.IndexOf(buttons, hsb);
                onHeroSelected(hsb.cogTaskKind, hsb.heroPrefabIndex, buttonIndex);
            }
        }

        /// <summary>
        /// The callback is left in place after it runs; a later public call replaces it.
        /// </summary>
        private void CallCompletion()
        {
            if (onComplete != null)
            {
                onComplete();
            }
        }
    }
}
