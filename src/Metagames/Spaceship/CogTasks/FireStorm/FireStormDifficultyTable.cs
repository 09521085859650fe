/*
 * Maps each of 14 level indices to a FireStorm parameter vector. Only the line and color counts
 * vary between levels. The line count never decreases from one level to the next, while the color
 * count rises and falls. Change chance 0, check frequency 0.5 and one orb changing color are the
 * same at every level.
 */
using Galtenor.Engine.CogTasks;
using System.Collections.Generic;

namespace Galtenor.Metagames.Spaceship.CogTasks.FireStorm
{
    public class FireStormDifficultyTable : ICogTaskDifficultyTable
    {
        private struct DiffParams
        {
            public double numLines;
            public double numColors;

            /// <summary>
            /// Every level emits all five parameters, so consumers always find each key.
            /// </summary>
            public Dictionary<ParamDefinition, double> ToDict()
            {
                return new Dictionary<ParamDefinition, double>
                {
                    { KnownParams.FireStorm.NumLines, numLines },
                    { KnownParams.FireStorm.NumColors, numColors },
                    { KnownParams.FireStorm.ChangeChance, 0.0 },
                    { KnownParams.FireStorm.ChangeCheckFrequency, 0.5 },
                    { KnownParams.FireStorm.NumOrbsChangesColor, 1 }
                };
            }
        }
        
        private static readonly DiffParams[] table = new DiffParams[]
        {
            new DiffParams { numLines = 3, numColors = 4 }, //0
            new DiffParams { numLines = 4, numColors = 4 }, //1
            new DiffParams { numLines = 4, numColors = 5 }, //2
            new DiffParams { numLines = 4, numColors = 6 }, //3
            new DiffParams { numLines = 5, numColors = 4 }, //4
            new DiffParams { numLines = 5, numColors = 5 }, //5
            new DiffParams { numLines = 5, numColors = 6 }, //6
            new DiffParams { numLines = 6, numColors = 5 }, //7
            new DiffParams { numLines = 6, numColors = 6 }, //8
            new DiffParams { numLines = 7, numColors = 6 }, //9
            new DiffParams { numLines = 7, numColors = 7 }, //10
            new DiffParams { numLines = 7, numColors = 8 }, //11
            new DiffParams { numLines = 8, numColors = 7 }, //12
            new DiffParams { numLines = 8, numColors = 8 }  //13
        };

        public int GetNumLevels()
        {
            return table.Length;
        }

        /// <summary>
        /// level must lie in 0..13; other values throw IndexOutOfRangeException. Example: level 2
        /// yields NumLines 4 and NumColors 5.
        /// </summary>
        public ParamsVector GetParamsForLevel(int level)
        {
            return new ParamsVector(table[level].ToDict());
        }
    }
}
