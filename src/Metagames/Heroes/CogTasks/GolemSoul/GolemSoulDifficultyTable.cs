/*
 * Expands a small table of cube-count ranges into a flat list of difficulty levels for the Golem
 * Soul cog task. Each level is one pair of cube count and added-cube count, plus a fixed remember
 * time. The constructor walks every range, every cube count in it and every added count in it, so
 * levels are ordered by cube count first and added count second. GetParamsForLevel then turns the
 * pair at an index into a ParamsVector.
 */
using Galtenor.Engine.CogTasks;
using System.Collections.Generic;

namespace Galtenor.Metagames.Heroes.CogTasks.GolemSoul
{
    public class GolemSoulDifficultyTable : ICogTaskDifficultyTable
    {
        /// <summary>
        /// Passed unchanged as the RememberTime parameter at every level.
        /// </summary>
        public const double c_RememberTime = 10.0;
        /// <summary>
        /// Bounds are inclusive on both ends, so the six ranges give 3·1 + 4·2 + 6·3 + 15·2 + 30·2
        /// + 90·3 = 389 levels in total.
        /// </summary>
        private static readonly TableRange[] ranges = new TableRange[] {
            new TableRange() {
                cubesMin = 3, cubesMax = 5,
                cubesAddMin = 2, cubesAddMax = 2,
            },
            new TableRange() {
                cubesMin = 6, cubesMax = 9,
                cubesAddMin = 3, cubesAddMax = 4,
            },
            new TableRange() {
                cubesMin = 10, cubesMax = 15,
                cubesAddMin = 3, cubesAddMax = 5,
            },
            new TableRange() {
                cubesMin = 16, cubesMax = 30,
                cubesAddMin = 4, cubesAddMax = 5,
            },
            new TableRange() {
                cubesMin = 31, cubesMax = 60,
                cubesAddMin = 5, cubesAddMax = 6,
            },
            new TableRange() {
                cubesMin = 61, cubesMax = 150,
                cubesAddMin = 5, cubesAddMax = 7,
            }
        };

        private DiffParams[] table = null;

        public GolemSoulDifficultyTable()
        {
            List<DiffParams> list = new List<DiffParams>();
            foreach (TableRange range in ranges)
            {
                for (int num = range.cubesMin; num <= range.cubesMax; num++)
                {
                    // The inner loop varies the added count fastest. Level 0 is (3, 2), levels 1
                    // and 2 are (4, 2) and (5, 2), and levels 3 and 4 are (6, 3) and (6, 4).
                    for (int numAdd = range.cubesAddMin; numAdd <= range.cubesAddMax; numAdd++)
                    {
                        list.Add(new DiffParams() {
                            numCubes = num,
                            numCubesAdd = numAdd
                        });
                    }
                }
            }
            table = list.ToArray();
        }

        public int GetNumLevels()
        {
            return table.Length;
        }

        public ParamsVector GetParamsForLevel(int level)
        {
            // There is no bounds check here, so a level outside 0 to GetNumLevels() - 1 throws
            // from the array index. Each call builds a new dictionary.
            return new ParamsVector(table[level].ToDict());
        }

        private struct DiffParams
        {
            public double numCubes;
            public double numCubesAdd;

            public Dictionary<ParamDefinition, double> ToDict()
            {
                return new Dictionary<ParamDefinition, double>()
                {
                    {KnownParams.GolemSoul.NumCubes, numCubes},
                    {KnownParams.GolemSoul.NumCubesAdd, numCubesAdd},
                    {KnownParams.GolemSoul.RememberTime, c_RememberTime},
                };
            }
        }

        private struct TableRange
        {
            public int cubesMin;
            public int cubesMax;
            public int cubesAddMin;
            public int cubesAddMax;
        }
    }
}
