/*
 * Declares the PewPew difficulty parameters as shared static definitions, reachable by property or
 * by enumeration in array order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Galtenor.Engine.CogTasks;

namespace Galtenor.Engine.CogTasks.Params
{
    public class PewPewParams : IEnumerable<ParamDefinition>
    {
        private static readonly ParamDefinition c_NumStimuli = new ParamDefinition(CogTaskKind.PewPew,
            "num_stimuli", 4, 9,
            "Number of stimuli in barrel");

        private static readonly ParamDefinition c_NumStimuliChanges = new ParamDefinition(CogTaskKind.PewPew,
        	"num_stimuli_changes", 1, 5,
            "Number of stimuli may be changed at once");

        /// <summary>
        /// Shares its name with a FireStorm parameter but not its kind, so the two are not equal
        /// and have different "Kind/name" strings.
        /// </summary>
        private static readonly ParamDefinition c_ChangeChance = new ParamDefinition(CogTaskKind.PewPew,
            "change_chance", 0, 1,
            "Chance of changing stimuli", 1, 0.1);

        /// <summary>
        /// Both GetEnumerator overloads walk this array in this order.
        /// </summary>
        private static readonly ParamDefinition[] c_All = new ParamDefinition[]{
            c_NumStimuli,
            c_NumStimuliChanges, 
            c_ChangeChance
        };

        IEnumerator IEnumerable.GetEnumerator()
        {
            return c_All.GetEnumerator();
        }

        public ParamDefinition NumStimuli
        {
            get { return c_NumStimuli; }
        }

        public ParamDefinition NumStimuliChanges
        {
        	get { return c_NumStimuliChanges; }
        }

        public ParamDefinition ChangeChance
        {
            get { return c_ChangeChance; }
        }

        public IEnumerator<ParamDefinition> GetEnumerator()
        {
            return ((IEnumerable<ParamDefinition>)c_All).GetEnumerator();
        }
    }

}
