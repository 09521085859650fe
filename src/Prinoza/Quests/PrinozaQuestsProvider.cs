/*
 * Declares Prinoza's achievements for the quest system. QuestEvent holds the event name strings.
 * Each achievement is a quest with exactly one task, which ties an event name to a count, and
 * every quest uses NotImportant sequencing. Most counts are 1; EnterPrinoza feeds two quests, with
 * counts 3 and 500. Micro missions are not provided and throw NotImplementedException.
 */
using Galtenor.CommonQuests;
using Galtenor.Engine;
using Galtenor.Engine.Quests;
using System;
using System.Collections.Generic;

namespace Galtenor.Prinoza.Quests
{
    public static class QuestEvent
    {
        public static readonly string MiaClick = "Prinoza.MiaClick";
        public static readonly string Replay5Times = "Prinoza.Replay5Times";
        public static readonly string GameOver = "Prinoza.GameOver";
        public static readonly string MiaOver73Sec = "Prinoza.MiaOver73Sec";
        public static readonly string EnterPrinoza = "Prinoza.EnterPrinoza";
        public static readonly string FullSpin = "Prinoza.FullSpin";
        public static readonly string UpgradeBought = "Prinoza.UpgradeBought";
    }

    public class PrinozaQuestsProvider : IQuestsProvider
    {
        /// <summary>
        /// In every entry the quest id and its task id are the same string.
        /// </summary>
        static readonly IQuest[] s_AchievementsLists = new IQuest[] 
        {            
            new SimpleQuest("Tap_Mia", QuestSequencing.NotImportant, new IQuestTask[] {
                new SimpleQuestTask("Tap_Mia", QuestEvent.MiaClick, 1), 
            }),

            new SimpleQuest("Replay_Metagame_5_Times_InARow", QuestSequencing.NotImportant, new IQuestTask[] {
                new SimpleQuestTask("Replay_Metagame_5_Times_InARow", QuestEvent.Replay5Times, 1), 
            }),

            new SimpleQuest("Die_First_Time", QuestSequencing.NotImportant, new IQuestTask[] {
                new SimpleQuestTask("Die_First_Time", QuestEvent.GameOver, 1), 
            }),

            new SimpleQuest("Look_At_Mia_73_Sec", QuestSequencing.NotImportant, new IQuestTask[] {
                new SimpleQuestTask("Look_At_Mia_73_Sec", QuestEvent.MiaOver73Sec, 1), 
            }),

            new DailyQuest("Play_Galtenor_3_Days_InARow", QuestSequencing.NotImportant, 
                new IQuestTask[] {
                    new SimpleQuestTask("Play_Galtenor_3_Days_InARow", QuestEvent.EnterPrinoza, 3), 
            }),

            new SimpleQuest("Buy_First_Upgrade", QuestSequencing.NotImportant, new IQuestTask[] {
                new SimpleQuestTask("Buy_First_Upgrade", QuestEvent.UpgradeBought, 1), 
            }),

            new OncePerSessionQuest("Play_Galtenor_500_Times", QuestSequencing.NotImportant, new IQuestTask[] {
                new SimpleQuestTask("Play_Galtenor_500_Times", QuestEvent.EnterPrinoza, 500), 
            }),

            new SimpleQuest("Full_Spin", QuestSequencing.NotImportant, new IQuestTask[] {
                new SimpleQuestTask("Full_Spin", QuestEvent.FullSpin, 1), 
            }),
            
        };

        public string GetTag()
        {
            // Same string as PrinozaPurchaseProvider.Tag, written out separately here.
            return "Prinoza";
        }

        public IEnumerable<IQuest> GetAchievements()
        {
            return s_AchievementsLists;
        }

        public IEnumerable<IQuest> GetMicroMissions()
        {
            throw new NotImplementedException();
        }
    }
}
