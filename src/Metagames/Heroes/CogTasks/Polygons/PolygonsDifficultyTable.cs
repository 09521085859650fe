/*
 * Defines the Polygons difficulty ladder as 25 fixed steps, each setting a difficulty level, a
 * rotation range and a direction-change flag. GetNumLevels gives the step count. GetParamsForLevel
 * copies one row into a new ParamsVector keyed by the Polygons parameter definitions.
 */
using System.Collections.Generic;
using Galtenor.Engine.CogTasks;

namespace Galtenor.Metagames.Heroes.CogTasks.Polygons
{
    public class PolygonsDifficultyTable : ICogTaskDifficultyTable
    {
        /// <summary>
        /// The step index is the row position. diffLevel runs from 1 to 7, and within each level
        /// rotationRange climbs from 0. changeDirection is 0 in the first four rows and 1 in every
        /// later row. Reordering the rows changes which parameters each step index yields.
        /// </summary>
        private static readonly DiffParams[] table = new[] {
            new DiffParams() { diffLevel = 1, rotationRange = 0, changeDirection = 0 },

            new DiffParams() { diffLevel = 1, rotationRange = 1, changeDirection = 0 },
            new DiffParams() { diffLevel = 1, rotationRange = 2, changeDirection = 0 },

            new DiffParams() { diffLevel = 2, rotationRange = 0, changeDirection = 0 },

            new DiffParams() { diffLevel = 2, rotationRange = 0, changeDirection = 1 },
            new DiffParams() { diffLevel = 2, rotationRange = 1, changeDirection = 1 },
            new DiffParams() { diffLevel = 2, rotationRange = 2, changeDirection = 1 },

            new DiffParams() { diffLevel = 3, rotationRange = 0, changeDirection = 1 },

            new DiffParams() { diffLevel = 3, rotationRange = 1, changeDirection = 1 },
            new DiffParams() { diffLevel = 3, rotationRange = 2, changeDirection = 1 },

            new DiffParams() { diffLevel = 4, rotationRange = 0, changeDirection = 1 },

            new DiffParams() { diffLevel = 4, rotationRange = 1, changeDirection = 1 },
            new DiffParams() { diffLevel = 4, rotationRange = 2, changeDirection = 1 },

            new DiffParams() { diffLevel = 5, rotationRange = 0, changeDirection = 1 },

            new DiffParams() { diffLevel = 5, rotationRange = 1, changeDirection = 1 },
            new DiffParams() { diffLevel = 5, rotationRange = 2, changeDirection = 1 },
            new DiffParams() { diffLevel = 5, rotationRange = 3, changeDirection = 1 },

            new DiffParams() { diffLevel = 6, rotationRange = 0, changeDirection = 1 },

            new DiffParams() { diffLevel = 6, rotationRange = 1, changeDirection = 1 },
            new DiffParams() { diffLevel = 6, rotationRange = 2, changeDirection = 1 },
            new DiffParams() { diffLevel = 6, rotationRange = 3, changeDirection = 1 },

            new DiffParams() { diffLevel = 7, rotationRange = 0, changeDirection = 1 },

            new DiffParams() { diffLevel = 7, rotationRange = 1, changeDirection = 1 },
            new DiffParams() { diffLevel = 7, rotationRange = 2, changeDirection = 1 },
            new DiffParams() { diffLevel = 7, rotationRange = 3, changeDirection = 1 }
        };

        public int GetNumLevels()
        {
            return table.Length;
        }

        /// <summary>
        /// level is a zero-based row index, valid from 0 to 24; any other value throws
        /// IndexOutOfRangeException. Example: level 4 gives diffLevel 2, rotationRange 0 and
        /// changeDirection 1.
        /// </summary>
        public ParamsVector GetParamsForLevel(int level)
        {
            return new ParamsVector(table[level].ToDict());
        }

        /// <summary>
        /// The fields are doubles because they go straight into the ParamDefinition-to-double
        /// dictionary that ParamsVector is built from.
        /// </summary>
        private struct DiffParams
        {
            public double diffLevel;
            public double rotationRange;
            public double changeDirection;

            /// <summary>
            /// A new dictionary is built on every call, so no caller shares or changes the table's
            /// stored values.
            /// </summary>
            public Dictionary<ParamDefinition, double> ToDict()
            {
                return new Dictionary<ParamDefinition, double>{
                    {KnownParams.Polygons.DiffLevel, diffLevel},
                    {KnownParams.Polygons.RotationRange, rotationRange},
                    {KnownParams.Polygons.ChangeDirection, changeDirection}
                };
            }
        }
    }
}
