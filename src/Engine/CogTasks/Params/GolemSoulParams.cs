/*
 * Declares the GolemSoul difficulty parameters as shared static definitions, available by property
 * and, in array order, by enumeration. Each uses the default weight and step of 1.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Galtenor.Engine.CogTasks;

namespace Galtenor.Engine.CogTasks.Params
{
    public class GolemSoulParams : IEnumerable<ParamDefinition>
    {
        /// <summary>
        /// Wide range: normalizing 173 gives (173 - 3) / 340 = 0.5.
        /// </summary>
        private static readonly ParamDefinition c_NumCubes = new ParamDefinition(
            CogTaskKind.GolemSoul,
            "num_cubes",
            3,
            343,
            "Number of initial cubes");

        private static readonly ParamDefinition c_NumCubesAdd = new ParamDefinition(
            CogTaskKind.GolemSoul,
            "num_cubes_add",
            1,
            10,
            "Number of added cubes");

        private static readonly ParamDefinition c_RememberTime = new ParamDefinition(
            CogTaskKind.GolemSoul,
            "remember_time",
            2,
            10,
            "How long player can observe sample group");
            

        /// <summary>
        /// Both GetEnumerator overloads walk this array in this order.
        /// </summary>
        private static readonly ParamDefinition[] c_All = new ParamDefinition[]{
            c_NumCubes,
            c_NumCubesAdd,
            c_RememberTime
        };

        IEnumerator IEnumerable.GetEnumerator()
        {
            return c_All.GetEnumerator();
        }

        public ParamDefinition NumCubes
        {
            get { return c_NumCubes; }
        }

        public ParamDefinition NumCubesAdd
        {
            get { return c_NumCubesAdd; }
        }
             
        public ParamDefinition RememberTime
        {
            get { return c_RememberTime; }
        }

        public IEnumerator<ParamDefinition> GetEnumerator()
        {
            return ((IEnumerable<ParamDefinition>)c_All).GetEnumerator();
        }
    }

}
