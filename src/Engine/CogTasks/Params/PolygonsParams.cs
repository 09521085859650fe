/*
 * Declares the Polygons difficulty parameters as shared static definitions, reachable by property
 * or by enumeration in array order, each with the default weight and step of 1.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Galtenor.Engine.CogTasks;

namespace Galtenor.Engine.CogTasks.Params
{
    public class PolygonsParams : IEnumerable<ParamDefinition>
    {

        private static readonly ParamDefinition c_DiffLevel = new ParamDefinition(CogTaskKind.Polygons,
            "diff_level", 1, 7,
            "Level of difficulty");
        
        /// <summary>
        /// Normalizing 2 gives (2 - 0) / 4 = 0.5.
        /// </summary>
        private static readonly ParamDefinition c_RotationRange = new ParamDefinition(CogTaskKind.Polygons,
            "rotation_range", 0, 4,
            "Rotation range index");

        /// <summary>
        /// With min 0 and max 1, Normalize and Unnormalize return their input unchanged.
        /// </summary>
        private static readonly ParamDefinition c_ChangeDirection = new ParamDefinition(CogTaskKind.Polygons,
            "change_direction", 0, 1,
            "Change direction of rotation");

           private static readonly ParamDefinition[] c_All = new ParamDefinition[]{
            c_DiffLevel,
            c_RotationRange,
            c_ChangeDirection
        };
     
        IEnumerator IEnumerable.GetEnumerator()
        {
            return c_All.GetEnumerator();
        }

        public ParamDefinition DiffLevel
        {
            get { return c_DiffLevel; }
        }

        public ParamDefinition RotationRange
        {
            get { return c_RotationRange; }
        }

        public ParamDefinition ChangeDirection
        {
            get { return c_ChangeDirection; }
        }

        public IEnumerator<ParamDefinition> GetEnumerator()
        {
            return ((IEnumerable<ParamDefinition>)c_All).GetEnumerator();
        }
    }

}
