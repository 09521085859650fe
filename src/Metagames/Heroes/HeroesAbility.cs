/*
 * Tracks timed hero abilities and shows them on screen. HeroesAbilityProvider indexes its
 * configured HeroesAbilityDesc entries by LootKind. CaptureAbility either starts a continuous
 * ability's countdown or fires a one-shot, and reports each to a HeroesAbilityDelegate. The
 * provider's DeltaUpdate counts continuous timers down, reports expiry and drives each player-side
 * HeroesAbilityIconAnimator, whose icon slides and fades through a four-state machine while its
 * hint popup runs on Unity's own Update. Init must run before DeltaUpdate or CaptureAbility, since
 * it builds the lookup tables they read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Galtenor.Tools;
using Galtenor.UI;

namespace Galtenor.Metagames.Heroes
{
    // views

    public class HeroesAbilityIconAnimator : MonoBehaviour
    {
        [Header("Icon")]
        public RectTransform iconTransform;
        /// <summary>
        /// Added to the resting position while the icon is hidden; the show animation slides from
        /// here back to rest.
        /// </summary>
        public Vector3 iconHiddenOffset = new Vector3(0, 90, 0);
        public CanvasGroup iconGroup;
        public AnimationCurve iconCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
        public UnityEngine.UI.Image barTimer;
        /// <summary>
        /// Hidden and Visible are resting states; Showing and Hiding advance timer through
        /// DeltaUpdate until it reaches iconAppearTime.
        /// </summary>
        enum State
        {
            Hidden,
            Showing,
            Visible,
            Hiding
        }
        State state;
        /// <summary>
        /// Seconds elapsed in the current Showing or Hiding animation.
        /// </summary>
        float timer;

        [Header("Hint")]
        public RectTransform hintTransform;
        public CanvasGroup hintGroup;
        public SimpleButton hintButton;
        public float hintMinScale = 0.1f;
        public AnimationCurve hintCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
        /// <summary>
        /// Hint progress in seconds: below zero means the hint is off, and above hintAppearTime
        /// means it is fully shown.
        /// </summary>
        float hintTimer;
        /// <summary>
        /// +1 grows the hint, -1 shrinks it and 0 leaves it still.
        /// </summary>
        float hintDirection;

        [Header("Timings")]
        public float iconAppearTime = 0.75f;
        public float hintAppearTime = 0.5f;

        Vector3 initialPosition;

        // instantiated

        void Awake()
        {
            // Captured once so that every slide is measured from the layout position.
            initialPosition = iconTransform.localPosition;

            hintButton.Over += HandleHintBtnOver;
            hintButton.Out += HandleHintBtnOut;
        }

        // RESET

        public void Init()
        {
            // Hint starts inactive at -1, so the next hover rebuilds it from its smallest pose.
            iconTransform.gameObject.SetActive(false);
            hintTransform.gameObject.SetActive(false);
            state = State.Hidden;
            hintDirection = 0;
            hintTimer = -1;
        }

        public void UpdateTimer(float fill)
        {
            // Clamped to 0..1, so a timer that overshoots below zero shows an empty bar.
            barTimer.SetFillAmount(Mathf.Clamp01(fill));
        }

        // external API

        public void Show()
        {
            // From Hidden the icon starts transparent at the offset; Showing and Visible make this
            // a no-op; Hiding is reversed mid-way.
            switch (state)
            {
                case State.Hidden:
                    timer = 0;
                    iconTransform.gameObject.SetActive(true);
                    iconGroup.alpha = 0;
                    iconTransform.localPosition = initialPosition + iconHiddenOffset;
                    hintTransform.gameObject.SetActive(false);
                    break;

                case State.Showing:
                case State.Visible:
                    return;

                case State.Hiding:
                    // Mirrors elapsed time so the reversal picks up at the current point: with
                    // iconAppearTime 0.75 and 0.25 s of hiding done, showing resumes at 0.5, and
                    // alpha is 2/3 on both sides.
                    timer = iconAppearTime - timer;
                    break;

                default:
                    break;
            }
            state = State.Showing;
        }

        public void Hide()
        {
            // Visible restarts the hide from zero and Showing is reversed as in Show; in both
            // cases the hint is sent shrinking.
            switch (state)
            {
                case State.Visible:
                    timer = 0;
                    // Null is accepted because the handler never reads its button argument.
                    HandleHintBtnOut(null);
                    break;

                case State.Hidden:
                case State.Hiding:
                    return;

                case State.Showing:
                    timer = iconAppearTime - timer;
                    HandleHintBtnOut(null);
                    break;

                default:
                    break;
            }
            state = State.Hiding;
        }

        // update

        public void DeltaUpdate(float deltaTime)
        {
            // Only the two transitional states need per-frame work; resting states keep their last
            // pose.
            switch (state)
            {
                case State.Showing:
                    UpdateShowing(deltaTime);
                    break;

                case State.Hiding:
                    UpdateHiding(deltaTime);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Runs on Unity's frame clock, unlike the icon, which moves only when the provider calls
        /// DeltaUpdate.
        /// </summary>
        void Update()
        {
            // hint can be during visible

            UpdateHint(Time.deltaTime);
        }

        // hint callbacks

        void HandleHintBtnOver(SimpleButton btn)
        {
            // Hover is ignored while the icon is gone or leaving.
            if (state == State.Hidden || state == State.Hiding)
            {
                return;
            }
            // A negative timer means the hint fully retracted, so it is reset to its smallest,
            // transparent pose before growing.
            if(hintTimer < 0)
            {
                hintGroup.alpha = 0;
                hintTransform.localScale = Vector3.one * hintMinScale;
                hintTransform.gameObject.SetActive(true);
                hintTimer = 0;
            }
            hintDirection = 1;
        }

        void HandleHintBtnOut(SimpleButton btn)
        {
            if (state == State.Hidden)
            {
                return;
            }
            // Growth ends with the timer past hintAppearTime; pulling it back makes shrinking
            // start at once instead of idling through the excess.
            if (hintTimer > hintAppearTime)
            {
                hintGroup.alpha = 1;
                hintTransform.localScale = Vector3.one;
                hintTimer = hintAppearTime;
            }
            hintDirection = -1;
        }

        // update hint view

        void UpdateHint(float deltaTime)
        {
            if (hintDirection == 0)
            {
                return;
            }
            hintTimer += hintDirection * deltaTime;
            // Alpha follows linear progress while scale follows the curve, e.g. hintMinScale 0.1
            // and a curved value of 0.5 give scale 0.55.
            float t = Mathf.Clamp01(hintTimer / hintAppearTime);
            float curved = hintCurve.Evaluate(t);
            hintTransform.localScale = Vector3.one * Mathf.Lerp(hintMinScale, 1f, curved);
            hintGroup.alpha = t;
            // Motion stops past either end and leaves hintTimer outside 0..hintAppearTime, which
            // the hover handlers test.
            if (hintTimer < 0)
            {
                hintTransform.gameObject.SetActive(false);
                hintDirection = 0;
            }
            else if (hintTimer > hintAppearTime)
            {
                hintDirection = 0;
            }
        }

        // update show/hide states

        void UpdateShowing(float deltaTime)
        {
            timer += deltaTime;
            float t = Mathf.Clamp01(timer / iconAppearTime);
            float curved = iconCurve.Evaluate(t);
            // Offset shrinks as the curve rises: with offset (0,90,0) and a curved value of 0.5,
            // the icon sits 45 units above rest.
            iconTransform.localPosition = initialPosition + iconHiddenOffset * (1 - curved);
            iconGroup.alpha = t;
            if (timer >= iconAppearTime)
            {
                state = State.Visible;
            }
        }

        void UpdateHiding(float deltaTime)
        {
            timer += deltaTime;
            float t = Mathf.Clamp01(timer / iconAppearTime);
            float curved = iconCurve.Evaluate(t);
            // Mirror of UpdateShowing: the offset grows with the curve and alpha falls linearly.
            iconTransform.localPosition = initialPosition + iconHiddenOffset * (curved);
            iconGroup.alpha = 1 - t;
            if (timer >= iconAppearTime)
            {
                // The hint is turned off here as well, because Hide only starts it shrinking.
                iconTransform.gameObject.SetActive(false);
                hintTransform.gameObject.SetActive(false);
                state = State.Hidden;
            }
        }
    }

    // desc

    [Serializable]
    public class HeroesAbilityDesc
    {
        public string description;
        public HeroesAbilityIconAnimator iconAnimator;

        /// <summary>
        /// Defaults to the cast value -1; Init's Dictionary.Add throws ArgumentException if two
        /// entries share a kind, including two left at this default.
        /// </summary>
        public LootKind lootKind = (LootKind)(-1);
        public AbilityKind abilityKind = AbilityKind.Continuous;
        public HeroesAbilityValues values = HeroesAbilityValues.Buffed;
        public float duration = 15;

        [NonSerialized]
        public float timer = -1;
    }

    // values

    [Serializable]
    public struct HeroesAbilityValues
    {
        public float factor;
        public float value;

        /// <summary>
        /// Factor 1.5 and value 1; the starting values of every HeroesAbilityDesc.
        /// </summary>
        public static HeroesAbilityValues Buffed
        {
            get
            {
                return new HeroesAbilityValues
                {
                    factor = 1.5f,
                    value = 1,
                };
            }
        }

        /// <summary>
        /// Factor 1 and value 0; what GetValues returns when an ability is inactive or not
        /// continuous, and what expiry reports.
        /// </summary>
        public static HeroesAbilityValues Default
        {
            get
            {
                return new HeroesAbilityValues()
                {
                    factor = 1,
                    value = 0,
                };
            }
        }
    }

    // provider

    public class HeroesAbilityProvider : MonoBehaviour, IEqualityComparer<LootKind>
    {
        public HeroSide side;
        public HeroesAbilityDesc[] abilities;

        int abilityCaptured;

        HeroesAbilityDelegate abilityDelegate;
        Dictionary<LootKind, HeroesAbilityDesc> dict;
        HeroesAbilityDesc[] continuousAbilities;

        /// <summary>
        /// The provider serves as its own dictionary key comparer: kinds match by value and hash to
        /// their integer value.
        /// </summary>
        bool IEqualityComparer<LootKind>.Equals(LootKind x, LootKind y)
        {
            return x == y;
        }

        int IEqualityComparer<LootKind>.GetHashCode(LootKind obj)
        {
            return (int)obj;
        }

        public void Init(HeroesAbilityDelegate abilityDelegate)
        {
            abilityCaptured = 0;

            this.abilityDelegate = abilityDelegate;
            // Tables are built only on the first Init, so icon animators are initialised only
            // then; later calls just reset the counter and timers.
            if (dict == null)
            {
                dict = new Dictionary<LootKind, HeroesAbilityDesc>(abilities.Length, this);
                // The first pass counts so that continuousAbilities is sized exactly; the second
                // fills it in declaration order.
                int count = 0;
                foreach (var item in abilities)
                {
                    dict.Add(item.lootKind, item);
                    if (HeroExtensions.IsContinuous(item.abilityKind))
                    {
                        count++;
                    }
                }
                continuousAbilities = new HeroesAbilityDesc[count];
                count = 0;
                foreach (var item in abilities)
                {
                    if (HeroExtensions.IsContinuous(item.abilityKind))
                    {
                        continuousAbilities[count] = item;
                        if (HasAbilityIcon(item))
                        {
                            item.iconAnimator.Init();
                        }
                        count++;
                    }
                }
            }
            foreach (var item in continuousAbilities)
            {
                item.timer = -1;
            }
        }

        public void Run()
        {

        }

        public void Clean()
        {
            // Only timers are cleared: no expiry is reported and icons keep their current state.
            foreach (var abi in continuousAbilities)
            {
                abi.timer = -1;
            }
        }

        public void DeltaUpdate(float deltaTime)
        {
            foreach (var abi in continuousAbilities)
            {
                bool hasIcon = HasAbilityIcon(abi);
                // A timer at zero or above counts as running here, while GetValues needs it
                // strictly above zero.
                if (abi.timer >= 0)
                {
                    abi.timer -= deltaTime;
                    if (hasIcon)
                    {
                        // Bar fill is remaining over total: 6 s left of 15 gives 0.4.
                        abi.iconAnimator.UpdateTimer(abi.timer / abi.duration);
                    }
                    // On expiry the delegate receives Default values, the timer goes inactive and
                    // the icon starts hiding.
                    if (abi.timer <= 0)
                    {
                        abilityDelegate.OnContinuousAbilityExpired(side, abi.lootKind, HeroesAbilityValues.Default);
                        abi.timer = -1;
                        if (hasIcon)
                        {
                            abi.iconAnimator.Hide();
                        }
                    }
                }
                // Icons advance even for inactive abilities, so a hide animation that has started
                // runs to its end.
                if (hasIcon)
                {
                    abi.iconAnimator.DeltaUpdate(deltaTime);
                }
            }
        }

        public HeroesAbilityDesc GetAbility(LootKind lootKind)
        {
            // The dictionary indexer throws KeyNotFoundException for a kind that is not
            // configured.
            return dict[lootKind];
        }

        public HeroesAbilityValues GetValues(LootKind lookKind)
        {
            HeroesAbilityDesc abi = dict[lookKind];
            // Only a continuous ability with time left returns its values; every other case gets
            // Default.
            switch (abi.abilityKind)
            {
                case AbilityKind.Continuous:
                    if (abi.timer > 0)
                    {
                        return abi.values;
                    }
                    else
                    {
                        return HeroesAbilityValues.Default;
                    }

                default:
                    break;
            }
            return HeroesAbilityValues.Default;
        }

        public HeroesAbilityValues DefaultAbility(LootKind lootKind)
        {
            return HeroesAbilityValues.Default;
        }

        public HeroesAbilityValues CaptureAbility(HeroesLoot loot, int pathIndex, float additionalFactor = 1f)
        {
            HeroesAbilityDesc abi = dict[loot.Kind];
            // A copy keeps the extra factor off the shared desc: factor 1.5 with additionalFactor
            // 2 passes 3 to the delegate.
            var values = new HeroesAbilityValues
            {
                value = abi.values.value,
                factor = abi.values.factor
            };
            values.factor *= additionalFactor;
            switch (abi.abilityKind)
            {
                case AbilityKind.Continuous:
                    // Capturing again restarts the full duration; Show does nothing on an icon
                    // that is already showing.
                    abi.timer = abi.duration;
                    if (HasAbilityIcon(abi))
                    {
                        abi.iconAnimator.Show();
                    }
                    abilityDelegate.OnContinuousAbilityCaptured(side, loot, abi.duration, values);
                    break;

                case AbilityKind.OneShot:
                    abilityDelegate.OnOneShotAbilityCaptured(side, loot, pathIndex, values);
                    break;
            }
            // Every 15th player capture reports one PowerHunger quest event and restarts the
            // count.
            if (side == HeroSide.Player)
            {
                abilityCaptured++;
                if(abilityCaptured >= 15)
                {
                    abilityCaptured = 0;
                    QuestReporter.ReportEvent(Quests.QuestEvent.PowerHunger, 1, 1);
                }
            }
            // Returns the configured values, without additionalFactor applied.
            return abi.values;
        }

        bool HasAbilityIcon(HeroesAbilityDesc abi)
        {
            // Only the player side has icons.
            return side == HeroSide.Player && abi.iconAnimator != null;
        }
    }
}
