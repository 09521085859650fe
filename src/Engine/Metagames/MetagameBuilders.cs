/*
 * Keeps one shared static array of metagame builders, a Spaceship builder and a Heroes builder.
 * All exposes this array, and MetagamesManager registers each entry by its kind.
 */
using System.Collections.Generic;

using Galtenor.Metagames.Spaceship;
using Galtenor.Metagames.Heroes;

namespace Galtenor.Engine.Metagames
{
    public static class MetagameBuilders
    {
        private static readonly IMetagameBuilder[] c_Builders =
        {
            new Galtenor.Metagames.Spaceship.Builder(),
            new Galtenor.Metagames.Heroes.Builder()
        };

        public static IEnumerable<IMetagameBuilder> All { get { return c_Builders; } }
    }
}
