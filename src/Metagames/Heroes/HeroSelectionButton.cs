/*
 * A SimpleButton on a hero that works in one of two modes, chosen by the Init overload called
 * last. The pool-based Init enables a smoothed hit-highlight on the hero animator and clears the
 * panel controller. The controller-based Init disables highlighting, clears the pool and makes
 * pointer over and out ask the controller to show or drop battle info. The button also spawns a
 * tutorial highlight from the pool the first time it is read, parented under the hero, and hands
 * it back in Clean.
 */
using Galtenor.Engine.CogTasks;
using Galtenor.Tools;
using Galtenor.Tutorial;
using Galtenor.UI;
using UnityEngine;

namespace Galtenor.Metagames.Heroes
{
    public class HeroSelectionButton : SimpleButton
    {
        [Header("Hero Selection Button")]
        public HeroesHero hero;
        public HeroesHeroAnimator heroAnimator;
        public CogTaskKind cogTaskKind;
        public int heroPrefabIndex = -1;

        [Tooltip("For tutorials")]
        public Vector3 highlightOffset;

        private HeroInfoPanelsController infoPanelsController;

        [Header("Highlight")]
        public float highlightSpeed = 0.5f;
        [Range(0f, 1f)]
        public float highlightAmount = 0.5f;

        private PrefabsPool highlightsPool;
        private TutorialHighlight tutorialHighlight;
        public string heroHighlightId = "hero";

        /// <summary>
        /// Set only by the pool-based Init. It gates both the highlight easing in Update and the
        /// target changes in the pointer handlers.
        /// </summary>
        private bool allowHightlight = false;
        private float highlightValue = 0;
        private float highlightTarget = 0;
        private float highlightVelocity = 0;

        /// <summary>
        /// The first read spawns the highlight from highlightsPool, so reading this needs the
        /// pool-based Init to have run.
        /// </summary>
        public TutorialHighlight TutorialHighlight { get { return GetTutorialHighlight(); } }
        public IHeroInfo InfoPanel { get; set; }

        private void Awake()
        {
            // The handlers are subscribed once per component lifetime. Init only switches modes,
            // so calling it again never adds duplicates.
            Over += new SimpleButtonDelegate(HandleOver);
            Out += new SimpleButtonDelegate(HandleOut);
        }

        private void ResetHighlight()
        {
            highlightValue = 0;
            highlightTarget = 0;
            highlightVelocity = 0;
        }

        public void Init(PrefabsPool highlightsPool)
        {
            this.highlightsPool = highlightsPool;
            infoPanelsController = null;
            allowHightlight = true;
            // A reused button starts with no glow and zero SmoothDamp velocity.
            ResetHighlight();
        }

        public void Init(HeroInfoPanelsController infoPanelsController)
        {
            highlightsPool = null;
            this.infoPanelsController = infoPanelsController;
            // Highlight values are not reset here. With allowHightlight false, Update ignores
            // them.
            allowHightlight = false;
        }

        public void Clean()
        {
            if(tutorialHighlight != null)
            {
                // Hands the highlight back to highlightsPool and clears the field, so the next
                // TutorialHighlight read spawns a fresh one.
                highlightsPool.Recycle(tutorialHighlight);
                tutorialHighlight = null;
            }
        }

        public void HandleRecycled()
        {
            // Drops this button as the panel target so no info panel stays on a hero that has been
            // recycled.
            if (infoPanelsController != null)
            {
                infoPanelsController.DropTarget(this);
            }
        }

        public void HideHighlight()
        {
            highlightTarget = 0;
        }

        private void Update()
        {
            if (allowHightlight)
            {
                // SmoothDamp eases the value toward the target over roughly highlightSpeed
                // seconds, carrying highlightVelocity between frames.
                highlightValue = Mathf.SmoothDamp(highlightValue, highlightTarget, ref highlightVelocity, highlightSpeed);

                // The animator is only touched while the eased value is positive.
                if (highlightValue > 0)
                {
                    heroAnimator.SetHitHighlight(highlightValue);
                }
            }
        }

        private void HandleOver(SimpleButton btn)
        {
            // The highlight reacts even when the panel request below is skipped.
            if (allowHightlight)
            {
                highlightTarget = highlightAmount;
            }

            // No panel is requested for a recycled hero or while its animator is playing a state
            // animation.
            if (infoPanelsController == null || hero.GetIsRecycled() || hero.animator.IsStateAnimating)
            {
                return;
            }

            infoPanelsController.SetTarget(this, HeroInfoType.BattleInfo);
        }

        private void HandleOut(SimpleButton btn)
        {
            if (allowHightlight)
            {
                highlightTarget = 0;
            }

            // Only the recycled check applies here, so a panel requested earlier is still dropped
            // while the hero is animating.
            if (infoPanelsController == null || hero.GetIsRecycled())
            {
                return;
            }

            infoPanelsController.DropTarget(this);
        }

        private TutorialHighlight GetTutorialHighlight()
        {
            if(tutorialHighlight == null)
            {
                // Created on first use and reused afterwards until Clean.
                tutorialHighlight = highlightsPool.SpawnRandomOne<TutorialHighlight>();
                tutorialHighlight.transform.SetParent(hero.transform, false);
                // The offset is local to the hero because the highlight was just parented under
                // the hero's transform.
                tutorialHighlight.transform.localPosition = highlightOffset;
                tutorialHighlight.highlightId = heroHighlightId;
            }

            return tutorialHighlight;
        }
    }
}
