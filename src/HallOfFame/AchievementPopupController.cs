/*
 * Shows one achievement's title, description, progress and icon in a popup that fades in and out
 * through its CanvasGroup. Show and Hide are guarded by isShown, so a repeated call does nothing
 * until the opposite call has run. Show's onComplete runs when the fade-in ends, and OnHidden runs
 * after the fade-out, once the object is deactivated. Init must run first to hook the close button
 * and start transparent.
 */
using Galtenor.Engine;
using Galtenor.Engine.Quests;
using Galtenor.UI;
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Galtenor.HallOfFame
{
    public class AchievementPopupController : MonoBehaviour
    {
        [Header("References")]
        public Text textTitle;
        public Text textDescription;
        public Text textProgress;
        public Image imageIcon;
        public SimpleButton btnClose;

        [Header("Animation")]
        public CanvasGroup canvasGroup;
        public float appearDuration = 0.4f;

        private bool isShown;

        public Action OnHidden { get; set; }

        /// <summary>
        /// Hooks the close button to Hide and sets alpha to 0, so the first Show fades in from
        /// fully transparent.
        /// </summary>
        public void Init(GaltenorEnvironment env, AchievementsGuiController achievementsGuiController, AchievementsGroupController groupController)
        {
            btnClose.Click += (btn) => { Hide(); };

            canvasGroup.alpha = 0f;
        }

        private void Apply(QuestsManager questsManager, QuestDesc qd, Sprite iconSprite)
        {
            textTitle.text = qd.title;
            textDescription.text = questsManager.GetQuestDescription(qd);
            if (textProgress != null)
            {
                // Example: 2 of 5 done shows "2 / 5". textProgress is optional and is skipped when
                // it is not assigned.
                textProgress.text = string.Format("{0} / {1}", qd.numComplete, qd.numTotal);
            }
            imageIcon.sprite = iconSprite;
        }

        public void Show(QuestsManager questsManager, AchievementIconHolder iconHolder, SimpleButton quitButton, Action onComplete)
        {
            if (isShown)
            {
                return;
            }

            isShown = true;

            Apply(questsManager, iconHolder.QuestDesc, iconHolder.iconImage.sprite);

            // Killing the group's tweens first stops a fade-out still in flight from finishing
            // later and deactivating the popup that is now being shown.
            canvasGroup.DOKill();
            gameObject.SetActive(true);
            var tween = canvasGroup.DOFade(1, appearDuration);

            if (onComplete != null)
            {
                tween.OnComplete(() => { onComplete(); });
            }
        }

        public void Hide()
        {
            if (!isShown)
            {
                return;
            }

            // isShown drops at the start of the fade, so a Show during the fade-out is accepted
            // and its DOKill cancels this fade.
            isShown = false;
            canvasGroup.DOFade(0, appearDuration).OnComplete(OnHideComplete);
        }

        private void OnHideComplete()
        {
            gameObject.SetActive(false);

            if (OnHidden != null)
            {
                OnHidden();
            }
        }
    }
}
