/*
 * Holds one instance of each task's parameter set in static fields and lists all seven in All in a
 * fixed order. ByKind flattens All and keeps the definitions whose task kind matches, so callers
 * get every param of one task without knowing which set holds it.
 */
using System.Collections.Generic;
using System.Linq;

using Galtenor.Engine.CogTasks.Params;

namespace Galtenor.Engine.CogTasks
{
    /// <summary>
    /// The parameter sets of all tasks; ParamFinder registers every set listed in All.
    /// </summary>
    public static class KnownParams
    {
        public static readonly PewPewParams PewPew = new PewPewParams();
        public static readonly FireStormParams FireStorm = new FireStormParams();
        public static readonly LaserDronesParams LaserDrones = new LaserDronesParams();
        public static readonly ConstellationParams Constellation = new ConstellationParams();
        public static readonly ElementalParams Elemental = new ElementalParams();
        public static readonly GolemSoulParams GolemSoul = new GolemSoulParams();
        public static readonly PolygonsParams Polygons = new PolygonsParams();

        /// <summary>
        /// A set defined above but not listed here is invisible to ByKind.
        /// </summary>
        public static readonly IEnumerable<IEnumerable<ParamDefinition>> All = new IEnumerable<ParamDefinition>[] {
            PewPew, FireStorm, LaserDrones, Constellation, Elemental, GolemSoul, Polygons
        };

        public static IEnumerable<ParamDefinition> ByKind(CogTaskKind kind)
        {
            // Order follows All and then each set's own order; a kind with no definitions yields
            // an empty sequence.
            return All.SelectMany(paramSet => paramSet).Where(pdef => pdef.TaskKind == kind);
        }
    }
}
