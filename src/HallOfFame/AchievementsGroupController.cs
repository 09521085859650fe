/*
 * Drives the achievement icons under one object for a single provider tag. Init indexes child icon
 * holders by achievementId, pairs them with the quest manager's achievements for that tag, styles
 * each by completed and read state, and subscribes to QuestComplete for live updates. A click
 * disables every icon collider, asks the GUI controller to close other groups' popups and opens
 * this group's popup. When the fade-in ends the quest is marked read and restyled, and when the
 * popup hides the colliders come back. Init must be called before any quest event or click, since
 * dict and the collaborators are set there.
 */
using Galtenor.Engine;
using Galtenor.Engine.Audio;
using Galtenor.Engine.Quests;
using Galtenor.UI;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Galtenor.HallOfFame
{
    public class AchievementsGroupController : MonoBehaviour
    {
        [Header("Achievements Provider")]
        public string providerTag;

        [Header("References")]
        public AchievementPopupController popup;

        /// <summary>
        /// Typed as MonoBehaviour so it can be assigned in the Inspector; OnValidate and
        /// GetAudioProvider require it to implement IAudioProvider.
        /// </summary>
        public MonoBehaviour audioProvider;

        private AchievementsGuiController guiController;
        private QuestsManager questsManager;
        private Dictionary<string, AchievementIconHolder> dict;
        private FastList<Collider> allAchiColliders;
        /// <summary>
        /// Remembers which icon opened the popup, so OnPopupShown can mark that quest read after
        /// the fade-in.
        /// </summary>
        private AchievementIconHolder clickedIconHolder;

        public void Init(GaltenorEnvironment env, AchievementsGuiController achievementsGuiController)
        {
            guiController = achievementsGuiController;

            questsManager = env.QuestsManager;

            InitChildren();

            // Subscribes only after InitChildren has built dict, which the handler reads;
            // OnDestroy removes the subscription.
            questsManager.QuestComplete += HandleQuestComplete;

            // OnHidden is what re-enables the icon colliders that a click disables.
            popup.OnHidden = HandlePopupHidden;
            popup.Init(env, achievementsGuiController, this);
        }

        public void HidePopup()
        {
            popup.Hide();
        }

        private void OnDestroy()
        {
            if (questsManager != null)
            {
                questsManager.QuestComplete -= HandleQuestComplete;
            }
        }

        /// <summary>
        /// Ignores completions from other providers and quests with no icon in this group;
        /// otherwise restyles the icon from the descriptor passed with the event.
        /// </summary>
        private void HandleQuestComplete(QuestKind kind, IQuest quest, QuestDesc desc)
        {
            if (desc.providerTag != providerTag)
            {
                return;
            }

            AchievementIconHolder aih;
            if (!dict.TryGetValue(desc.questId, out aih))
            {
                return;
            }

            FillIconHolder(aih, desc);
        }

        private void InitChildren()
        {
            // Throws ArgumentException when no valid audio provider is assigned, which stops Init
            // before the QuestComplete subscription.
            var audioProvider = GetAudioProvider();

            popup.btnClose.SetAudioProvider(audioProvider);

            var iconHolders = GetComponentsInChildren<AchievementIconHolder>();

            dict = new Dictionary<string, AchievementIconHolder>(iconHolders.Length);
            foreach(var icon in iconHolders)
            {
                icon.button.SetAudioProvider(audioProvider);
                // Dictionary.Add throws on a duplicate key, so each child icon needs a distinct
                // achievementId.
                dict.Add(icon.achievementId, icon);
            }

            allAchiColliders = new FastList<Collider>(iconHolders.Length);

            // Only quests with a matching child icon get a QuestDesc, a click handler, styling and
            // a collider entry. A null result leaves every icon unwired.
            var achievements = questsManager.GetQuests(QuestKind.Achievement, providerTag);
            if (achievements != null)
	        {
                foreach(var achiDesc in achievements)
                {
                    if(!dict.ContainsKey(achiDesc.questId))
                    {
                        continue;
                    }

                    var aih = dict[achiDesc.questId];
                    aih.QuestDesc = achiDesc;
                    aih.button.Click += HandleAchievementClick;

                    FillIconHolder(aih, achiDesc);
                    allAchiColliders.Add(aih.button.Collider);
                }
            }
        }

        private void FillIconHolder(AchievementIconHolder aih, QuestDesc achiDesc)
        {
            // GetSprites returns null when no entry matches the icon's kind, so every kind used by
            // an icon needs a sprite set on the GUI controller.
            var spr = guiController.GetSprites(aih.kind);

            // Sets one of three looks: completed and read, completed but unread (the "new" badge
            // shown), and not completed.
            if (achiDesc.isCompleted && achiDesc.isRead)
            {
                aih.newAchiImage.enabled = false;
                aih.backgroundImage.sprite = spr.backgroundRead;
                aih.iconImage.color = guiController.iconColorComplete;
            }
            else if (achiDesc.isCompleted && !achiDesc.isRead)
            {
                aih.newAchiImage.enabled = true;
                aih.backgroundImage.sprite = spr.backgroundUnread;
                aih.iconImage.color = guiController.iconColorComplete;
            }
            else
            {
                aih.newAchiImage.enabled = false;
                aih.backgroundImage.sprite = spr.backgroundPending;
                aih.iconImage.color = guiController.iconColorIncomplete;
            }
        }

        private void HandleAchievementClick(SimpleButton btn)
        {
            // Disabling all icon colliders blocks further icon clicks while the popup is open;
            // HandlePopupHidden turns them back on.
            foreach (var col in allAchiColliders)
            {
                col.enabled = false;
            }

            var aih = btn.Context as AchievementIconHolder;
            clickedIconHolder = aih;

            // Other groups close their popups before this one opens, which keeps a single popup
            // open across groups.
            guiController.WillShowPopup(this);
            popup.Show(questsManager, aih, guiController.quitButton, OnPopupShown);
        }

        private void OnPopupShown()
        {
            if (clickedIconHolder != null)
            {
                // Runs only once the fade-in has finished; the icon is then restyled from its
                // QuestDesc.
                questsManager.MarkQuestRead(QuestKind.Achievement, clickedIconHolder.QuestDesc);
                FillIconHolder(clickedIconHolder, clickedIconHolder.QuestDesc);
            }
        }

        private void HandlePopupHidden()
        {
            foreach(var col in allAchiColliders)
            {
                col.enabled = true;
            }
        }

        #region Editor utils

        protected virtual void OnValidate()
        {
            // Rejects an Inspector assignment that does not implement IAudioProvider by logging an
            // error and clearing the field.
            if(audioProvider != null && !(audioProvider is IAudioProvider))
            {
                Debug.LogError("the defined audioProvider does not implement IAudioProvider interface", this);
                audioProvider = null;
            }
        }

        protected IAudioProvider GetAudioProvider()
        {
            var provider = audioProvider as IAudioProvider;
            if (provider == null)
            {
                throw new ArgumentException("the audioProvider is not defined or does not implement IAudioProvider interface");
            }

            return provider;
        }

        #endregion
    }
}
