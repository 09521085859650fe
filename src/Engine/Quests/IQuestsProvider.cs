using System.Collections.Generic;

namespace Galtenor.Engine.Quests
{
    /// <summary>
    /// Provides a set of achievements a game can work with.
    /// </summary>
    public interface IQuestsProvider
    {
        // must differ for all providers, usually equals to metagameKind
        string GetTag();

        /// <summary>
        /// Achievements and micro missions come as separate lists, matching the two QuestKind
        /// values.
        /// </summary>
        IEnumerable<IQuest> GetAchievements();

        IEnumerable<IQuest> GetMicroMissions();
    }
}
