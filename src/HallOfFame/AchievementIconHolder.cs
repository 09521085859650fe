/*
 * Holds one Hall of Fame achievement icon's id and UI references. The group controller matches
 * achievementId against quest ids, stores the matching QuestDesc here and restyles the images. The
 * button carries this holder back as its Context on click.
 */
using Galtenor.Engine.Quests;
using Galtenor.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Galtenor.HallOfFame
{
    public class AchievementIconHolder : MonoBehaviour
    {
        /// <summary>
        /// providerTag is not read by the group controller, which filters by its own providerTag.
        /// </summary>
        [Header("Achievement Id")]
        public string providerTag;
        public string achievementId;

        [Header("References")]
        public Image backgroundImage;
        public Image iconImage;
        public Image newAchiImage;
        public SimpleButton button;

        [Header("Debug")]
        public bool doAutoSetup;

        [Header("Icon kind")]
        public AchievementIconKind kind = AchievementIconKind.Small;

        public QuestDesc QuestDesc
        {
            get;
            set;
        }

        /// <summary>
        /// Setting Context in Awake lets a shared click handler recover the clicked holder by
        /// casting btn.Context. It needs button assigned before Awake, because it dereferences
        /// button without a null check.
        /// </summary>
        void Awake()
        {
            button.Context = this;
        }

        #region Editor utils

        void OnValidate()
        {
            // Works as an editor-only one-shot: ticking doAutoSetup in the Inspector runs the
            // wiring once and clears the flag.
            if (doAutoSetup)
            {
                doAutoSetup = false;
                DoAutoSetup();
            }
        }

        void DoAutoSetup()
        {
            backgroundImage = GetComponent<Image>();
            // Children are found by exact name; a missing child leaves the matching image field
            // null.
            var iconTr = transform.FindChild("Panel_Achievement_Icon");
            iconImage = iconTr != null ? iconTr.GetComponent<Image>() : null;

            var newWarningTr = transform.FindChild("Panel_Achievement_Warning_New");
            newAchiImage = newWarningTr != null ? newWarningTr.GetComponent<Image>() : null;

            button = GetComponentInChildren<SimpleButton>();
        }

        #endregion
    }
}
