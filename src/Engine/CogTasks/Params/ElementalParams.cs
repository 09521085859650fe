/*
 * Elemental has one parameter, its difficulty level from 1 to 100. Like the other sets it is
 * enumerable, yielding that single shared static definition, which is how KnownParams finds it and
 * how stored params get it added at its Min of 1.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Galtenor.Engine.CogTasks;

namespace Galtenor.Engine.CogTasks.Params
{
    /// <summary>
    /// Parameter set for Elemental; DiffLevel picks row DiffLevel - 1 of the 100-row
    /// Difficulties.DefaultTable.
    /// </summary>
    public class ElementalParams : IEnumerable<ParamDefinition>
    {
        private static readonly ParamDefinition c_DiffLevel = new ParamDefinition(CogTaskKind.Elemental,
            "diff_level", 1, 100,
            "Level of difficulty");

        private static readonly ParamDefinition[] c_All = new ParamDefinition[]{
            c_DiffLevel
        };

        IEnumerator IEnumerable.GetEnumerator()
        {
            return c_All.GetEnumerator();
        }

        public ParamDefinition DiffLevel
        {
            get { return c_DiffLevel; }
        }

        /// <summary>
        /// Yields just the one definition.
        /// </summary>
        public IEnumerator<ParamDefinition> GetEnumerator()
        {
            return ((IEnumerable<ParamDefinition>)c_All).GetEnumerator();
        }
    }

}
