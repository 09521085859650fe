/*
 * Declares the LaserDrones difficulty parameters as shared static definitions, reachable by
 * property or by enumeration in array order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Galtenor.Engine.CogTasks;


namespace Galtenor.Engine.CogTasks.Params
{
    public class LaserDronesParams : IEnumerable<ParamDefinition>
    {
        /// <summary>
        /// The three weights, 0.5, 0.25 and 0.25, add up to 1; each increment stays at the default
        /// 1.
        /// </summary>
        private static readonly ParamDefinition c_NumOrbs = new ParamDefinition(CogTaskKind.LaserDrones,
            "num_orbs", 2, 10,
            "Number of orbs",
            0.5f);

        private static readonly ParamDefinition c_NumColors = new ParamDefinition(CogTaskKind.LaserDrones,
            "num_colors", 2, 10,
            "Number of colors",
            0.25f);

        private static readonly ParamDefinition c_OrbsSpeed = new ParamDefinition(CogTaskKind.LaserDrones,
            "orbs_speed", 1, 5,
            "Speed of orbs",
            0.25f);

        /// <summary>
        /// Both GetEnumerator overloads walk this array in this order.
        /// </summary>
        private static readonly ParamDefinition[] c_All = new ParamDefinition[]{
            c_NumOrbs,
            c_NumColors,
            c_OrbsSpeed
        };

        IEnumerator IEnumerable.GetEnumerator()
        {
            return c_All.GetEnumerator();
        }

        public ParamDefinition NumOrbs
        {
            get { return c_NumOrbs; }
        }

        public ParamDefinition NumColors
        {
            get { return c_NumColors; }
        }

        public ParamDefinition OrbsSpeed
        {
            get { return c_OrbsSpeed; }
        }

        public IEnumerator<ParamDefinition> GetEnumerator()
        {
            return ((IEnumerable<ParamDefinition>)c_All).GetEnumerator();
        }
    }

}
