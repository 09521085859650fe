/*
 * Holds the fixed set of quest providers, one each for the spaceship, Prinoza and heroes
 * metagames. They are created once when the type initialises and are exposed in that order through
 * AllProviders.
 */
using System.Collections.Generic;

using Galtenor.Metagames.Spaceship.Quests;
using Galtenor.Prinoza.Quests;
using Galtenor.Metagames.Heroes.Quests;

namespace Galtenor.Engine.Quests
{
    public static class QuestsList
    {
        private static readonly IQuestsProvider[] s_QuestsProviders =
            new IQuestsProvider[]
            {
                new SpaceshipQuestsProvider(),
                new PrinozaQuestsProvider(),
                new HeroesQuestsProvider(),
            };

        public static IEnumerable<IQuestsProvider> AllProviders
        {
            get { return s_QuestsProviders; }
        }
    }
}
