/*
 * Declares the FireStorm difficulty parameters as shared static definitions. They are exposed by
 * name through instance properties and as a sequence in array order. Every instance returns the
 * same objects.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Galtenor.Engine.CogTasks;

namespace Galtenor.Engine.CogTasks.Params
{
	/// <summary>
	/// NumColors - сколько разных цветов в комбинации
	/// </summary>

    public class FireStormParams : IEnumerable<ParamDefinition>
    {
        /// <summary>
        /// Each range must keep max above min or the static initializer throws; here 5 normalizes
        /// to (5 - 3) / 5 = 0.4.
        /// </summary>
        private static readonly ParamDefinition c_NumLines = new ParamDefinition(CogTaskKind.FireStorm,
            "num_lines", 3, 8,
            "Number of lines");

        private static readonly ParamDefinition c_NumColors = new ParamDefinition(CogTaskKind.FireStorm,
            "num_colors", 3, 9,
            "Number of colors");

        /// <summary>
        /// Weight 1 with a step of 0.1 over 0 to 1, so the range spans ten steps.
        /// </summary>
        private static readonly ParamDefinition c_ChangeChance = new ParamDefinition(CogTaskKind.FireStorm,
            "change_chance", 0, 1,
            "Chance of changing orbs' color",
            1, 0.1);

        /// <summary>
        /// Starts at 0.1, so normalizing 0.1 gives 0 and 0.55 gives 0.5.
        /// </summary>
        private static readonly ParamDefinition c_ChangeCheckFrequency = new ParamDefinition(CogTaskKind.FireStorm,
            "change_check_freq", 0.1, 1,
            "Frequency of checking the chance of changing color",
            1, 0.1);

        private static readonly ParamDefinition c_NumOrbsChangesColor = new ParamDefinition(CogTaskKind.FireStorm, 
            "num_orbs_changes_color", 1, 5,
            "Number of orbs changing their colors");

        /// <summary>
        /// Sets the order for both GetEnumerator overloads.
        /// </summary>
        private static readonly ParamDefinition[] c_All = new ParamDefinition[]{
            c_NumLines,
            c_NumColors,
            c_ChangeChance,
            c_ChangeCheckFrequency,
            c_NumOrbsChangesColor
        };

        IEnumerator IEnumerable.GetEnumerator()
        {
            return c_All.GetEnumerator();
        }

        public ParamDefinition NumLines
        {
            get { return c_NumLines; }
        }

        public ParamDefinition NumColors
        {
            get { return c_NumColors; }
        }

        public ParamDefinition ChangeChance
        {
            get { return c_ChangeChance; }
        }

        public ParamDefinition ChangeCheckFrequency
        {
            get { return c_ChangeCheckFrequency; }
        }

        public ParamDefinition NumOrbsChangesColor
        {
            get { return c_NumOrbsChangesColor; }
        }

        public IEnumerator<ParamDefinition> GetEnumerator()
        {
            return ((IEnumerable<ParamDefinition>)c_All).GetEnumerator();
        }
    }

}
