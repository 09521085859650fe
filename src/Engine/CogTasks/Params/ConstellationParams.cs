/*
 * Constellation's two parameters: how many colors to remember, 2 to 6, and how many branches, 2 to
 * 5. The definitions are static, so every instance exposes and enumerates the same two objects,
 * always colors first. Both enumerators walk the one shared array, which is what KnownParams sees
 * when it flattens this set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Galtenor.Engine.CogTasks;

namespace Galtenor.Engine.CogTasks.Params
{
    /// <summary>
    /// Parameter set for Constellation; the ranges are those of ConstellationDifficultyTable.
    /// </summary>
    public class ConstellationParams : IEnumerable<ParamDefinition>
    {
        private static readonly ParamDefinition c_NumColors = new ParamDefinition(CogTaskKind.Constellation,
            "num_colors", 2, 6,
            "Number of colors to remember");

        private static readonly ParamDefinition c_NumBranches = new ParamDefinition(CogTaskKind.Constellation,
            "num_branches", 2, 5,
            "Number of branches");

        private static readonly ParamDefinition[] c_All = new ParamDefinition[]{
            c_NumColors,
            c_NumBranches
        };

        /// <summary>
        /// The untyped enumerator walks the same array as the typed one below.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return c_All.GetEnumerator();
        }

        public ParamDefinition NumColors
        {
            get { return c_NumColors; }
        }

        public ParamDefinition NumBranches
        {
            get { return c_NumBranches; }
        }

        public IEnumerator<ParamDefinition> GetEnumerator()
        {
            return ((IEnumerable<ParamDefinition>)c_All).GetEnumerator();
        }
    }

}
