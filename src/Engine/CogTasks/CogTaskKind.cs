/*
 * Gives each cog task kind a fixed code; Unknown is 0, the value a default-initialised field
 * holds.
 */
using Galtenor.Engine.Database;
using Galtenor.Engine.Loader;

namespace Galtenor.Engine.CogTasks
{
    public enum CogTaskKind
    {
        Unknown = 0,
        PewPew = 1,
        FireStorm = 2,
        LaserDrones = 3,
        Constellation = 4,
        Elemental = 5,
        GolemSoul = 6,
        Polygons = 7
    }
}
