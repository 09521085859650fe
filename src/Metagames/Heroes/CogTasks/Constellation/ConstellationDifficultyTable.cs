/*
 * Fixed difficulty ladder for the Constellation task: each level index maps to a colour count and
 * a branch count, handed out as a ParamsVector keyed by the Constellation parameter definitions.
 */
using System.Collections.Generic;

using Galtenor.Engine.CogTasks;

namespace Galtenor.Metagames.Heroes.CogTasks.Constellation {
	public class ConstellationDifficultyTable : ICogTaskDifficultyTable {
		private struct DiffParams {
			public double numColors;
			public double numBranches;

			public Dictionary<ParamDefinition, double> ToDict() {
				return new Dictionary<ParamDefinition, double> {
					{ KnownParams.Constellation.NumColors, numColors },
					{ KnownParams.Constellation.NumBranches, numBranches }
				};
			}
		}

		/// <summary>
		/// The level index is the array position, 0 to 12; colours never fall from one level to the
		/// next but branches may, e.g. level 7 is 4 colours and 5 branches while level 8 is 5 and
		/// 2.
		/// </summary>
		private static readonly DiffParams[] table = new[] {
			new DiffParams { numColors = 2, numBranches = 2 },
			new DiffParams { numColors = 2, numBranches = 3 },
			new DiffParams { numColors = 3, numBranches = 2 },
			new DiffParams { numColors = 3, numBranches = 3 },
			new DiffParams { numColors = 3, numBranches = 4 },
			new DiffParams { numColors = 4, numBranches = 3 },
			new DiffParams { numColors = 4, numBranches = 4 },
			new DiffParams { numColors = 4, numBranches = 5 },
			new DiffParams { numColors = 5, numBranches = 2 },
			new DiffParams { numColors = 5, numBranches = 3 },
			new DiffParams { numColors = 5, numBranches = 4 },
			new DiffParams { numColors = 6, numBranches = 2 },
			new DiffParams { numColors = 6, numBranches = 3 }
		};

		public int GetNumLevels() {
			return table.Length;
		}

		/// <summary>
		/// A level outside 0 to 12 throws IndexOutOfRangeException; each call builds a new
		/// dictionary.
		/// </summary>
		public ParamsVector GetParamsForLevel(int level) {
		    return new ParamsVector(table[level].ToDict());
		}
	}
}
