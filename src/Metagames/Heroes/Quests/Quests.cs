/*
 * Lists the Heroes achievements and the event names that advance them. Each quest is built from
 * one or more tasks, and each task is tied to an event string from QuestEvent and a target count.
 * The provider returns this fixed array to the quest system under the Heroes tag. Most quests need
 * one occurrence of a matching event. A few count up to larger totals, and one is built as a
 * DailyQuest.
 */
using Galtenor.Engine.Quests;
using System.Collections.Generic;
using Galtenor.CommonQuests;

namespace Galtenor.Metagames.Heroes.Quests
{
    /// <summary>
    /// Event names, each Heroes. followed by the member name; every one of the twenty is used by at
    /// least one task below.
    /// </summary>
    public static class QuestEvent
    {
        public static readonly string Roadmaster    = "Heroes.Roadmaster";
        public static readonly string Versatile     = "Heroes.Versatile";
        public static readonly string ZipsyUpgrade  = "Heroes.ZipsyUpgrade";
        public static readonly string AnuUpgrade    = "Heroes.AnuUpgrade";
        public static readonly string SheduUpgrade  = "Heroes.SheduUpgrade";
        public static readonly string LivesUpgrade  = "Heroes.LivesUpgrade";
        public static readonly string EnergyUpgrade = "Heroes.EnergyUpgrade";
        public static readonly string PowerHunger   = "Heroes.PowerHunger";
        public static readonly string CollectCogbit = "Heroes.CollectCogbit";
        public static readonly string RoadOrder     = "Heroes.RoadOrder";
        public static readonly string Overlord      = "Heroes.Overlord";
        public static readonly string KillEnemy     = "Heroes.KillEnemy";
        public static readonly string TimeSpend     = "Heroes.TimeSpend";
        public static readonly string Twins         = "Heroes.Twins";
        public static readonly string Train         = "Heroes.Train";
        public static readonly string OneThree      = "Heroes.OneThree";
        public static readonly string SheduDozen    = "Heroes.SheduDozen";
        public static readonly string Warlord       = "Heroes.Warlord";
        public static readonly string SwiftDeath    = "Heroes.SwiftDeath";
        public static readonly string Landlord      = "Heroes.Landlord";
    }

    /// <summary>
    /// The achievement set is built once as static data and shared by all instances.
    /// </summary>
    public class HeroesQuestsProvider : IQuestsProvider
    {
        public HeroesQuestsProvider()
        {
        }


        /// <summary>
        /// Most quest and task ids repeat their event string. KingCrystalls, Crusher and TimeHero
        /// instead count CollectCogbit to 100000, KillEnemy to 200 and TimeSpend to 5. MyChampion
        /// and BestTeam both reuse the three hero upgrade tasks at a target of 9. MyChampion uses
        /// AnyTaskCompletesQuest, while BestTeam adds lives and energy under NotImportant. Nine is
        /// also the number of levels each upgrade group defines in HeroesPurchasesProvider.
        /// </summary>
        static readonly IQuest[] s_AchievementsLists =
        {
            new SimpleQuest("Heroes.Roadmaster", QuestSequencing.NotImportant,
                new SimpleQuestTask("Heroes.Roadmaster", QuestEvent.Roadmaster, 1)
                ),
            new SimpleQuest("Heroes.Versatile", QuestSequencing.NotImportant,
                    new SimpleQuestTask("Heroes.Versatile", QuestEvent.Versatile, 1)
                    ),
            new SimpleQuest("Heroes.MyChampion", 
                QuestSequencing.AnyTaskCompletesQuest,
                new SimpleQuestTask("Heroes.ZipsyUpgrade", QuestEvent.ZipsyUpgrade, 9),
                new SimpleQuestTask("Heroes.AnuUpgrade", QuestEvent.AnuUpgrade, 9),
                new SimpleQuestTask("Heroes.SheduUpgrade", QuestEvent.SheduUpgrade, 9)
                ),
           new SimpleQuest("Heroes.BestTeam", 
                QuestSequencing.NotImportant,
                new SimpleQuestTask("Heroes.ZipsyUpgrade", QuestEvent.ZipsyUpgrade, 9),
                new SimpleQuestTask("Heroes.AnuUpgrade", QuestEvent.AnuUpgrade, 9),
                new SimpleQuestTask("Heroes.SheduUpgrade", QuestEvent.SheduUpgrade, 9),
                new SimpleQuestTask("Heroes.LivesUpgrade", QuestEvent.LivesUpgrade, 9),
                new SimpleQuestTask("Heroes.EnergyUpgrade", QuestEvent.EnergyUpgrade, 9)
                ),
           new SimpleQuest("Heroes.PowerHunger", 
                QuestSequencing.NotImportant,
                new SimpleQuestTask("Heroes.PowerHunger", QuestEvent.PowerHunger, 1)
                ),
           new SimpleQuest("Heroes.KingCrystalls", 
                QuestSequencing.NotImportant,
                new SimpleQuestTask("Heroes.CollectCogbit", QuestEvent.CollectCogbit, 100000)
                ),
           new SimpleQuest("Heroes.RoadOrder", 
                QuestSequencing.NotImportant,
                new SimpleQuestTask("Heroes.RoadOrder", QuestEvent.RoadOrder, 1)
                ),
           new SimpleQuest("Heroes.Overlord", 
                QuestSequencing.NotImportant,
                new SimpleQuestTask("Heroes.Overlord", QuestEvent.Overlord, 1)
                ),
           new SimpleQuest("Heroes.Crusher", 
                QuestSequencing.NotImportant,
                new SimpleQuestTask("Heroes.KillEnemy", QuestEvent.KillEnemy, 200)
                ),
            new DailyQuest("Heroes.TimeHero", 
                QuestSequencing.NotImportant,
                new SimpleQuestTask("Heroes.TimeSpend", QuestEvent.TimeSpend, 5)
                ),
           new SimpleQuest("Heroes.Twins", 
                QuestSequencing.NotImportant,
                new SimpleQuestTask("Heroes.Twins", QuestEvent.Twins, 1)
                ),
            new SimpleQuest("Heroes.Train", 
                QuestSequencing.NotImportant,
                new SimpleQuestTask("Heroes.Train", QuestEvent.Train, 1)
                ),
            new SimpleQuest("Heroes.OneThree", 
                QuestSequencing.NotImportant,
                new SimpleQuestTask("Heroes.OneThree", QuestEvent.OneThree, 1)
                ),
            new SimpleQuest("Heroes.SheduDozen", 
                QuestSequencing.NotImportant,
                new SimpleQuestTask("Heroes.SheduDozen", QuestEvent.SheduDozen, 1)
                ),
            new SimpleQuest("Heroes.Warlord", 
                QuestSequencing.NotImportant,
                new SimpleQuestTask("Heroes.Warlord", QuestEvent.Warlord, 1)
                ),
            new SimpleQuest("Heroes.SwiftDeath", 
                QuestSequencing.NotImportant,
                new SimpleQuestTask("Heroes.SwiftDeath", QuestEvent.SwiftDeath, 1)
                ),
            new SimpleQuest("Heroes.Landlord", 
                QuestSequencing.NotImportant,
                new SimpleQuestTask("Heroes.Landlord", QuestEvent.Landlord, 1)
                )
        };

        /// <summary>
        /// Same text as the prefix on every quest id and as HeroesPurchasesProvider.Tag.
        /// </summary>
        public string GetTag()
        {
            return "Heroes";
        }

        public IEnumerable<IQuest> GetAchievements()
        {
            // The same static array instance is returned on every call.
            return s_AchievementsLists;
        }

        public IEnumerable<IQuest> GetMicroMissions()
        {
            throw new System.NotImplementedException();
        }
    }
}
