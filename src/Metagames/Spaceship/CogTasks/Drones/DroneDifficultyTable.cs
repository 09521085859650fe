/*
 * Maps a difficulty level to three task parameters: orb count, color count and orb speed, one
 * table row per level. GetNumLevels returns the row count, and GetParamsForLevel indexes the table
 * directly, so a valid level runs from 0 to GetNumLevels() - 1 and any other value throws
 * IndexOutOfRangeException. Difficulty rises row by row: the orb count climbs, speed cycles within
 * each orb count, and colors follow orbs until they stop at 8.
 */
using System.Collections.Generic;

using Galtenor.Engine.CogTasks;

namespace Galtenor.Metagames.Spaceship.CogTasks.Drones
{
public class DroneDifficultyTable : ICogTaskDifficultyTable
{
	private struct DiffParams
	{
		public double numOrbs;
		public double numColors;
		public double orbsSpeed;

		/// <summary>
		/// A fresh dictionary is built on each call, so callers cannot change the shared static
		/// table through it.
		/// </summary>
		public Dictionary<ParamDefinition, double> ToDict()
		{
			return new Dictionary<ParamDefinition, double>
			{
				{ KnownParams.LaserDrones.NumOrbs, numOrbs },
				{ KnownParams.LaserDrones.NumColors, numColors },
				{ KnownParams.LaserDrones.OrbsSpeed, orbsSpeed }
			};
		}
	}

	/// <summary>
	/// numColors equals numOrbs up to 8, then stays at 8 while numOrbs goes on to 10; the last row
	/// alone uses speed 4.
	/// </summary>
	private static readonly DiffParams[] table = new DiffParams[]
	{
			new DiffParams {numOrbs = 2,  numColors = 2, orbsSpeed = 1},
			new DiffParams {numOrbs = 2,  numColors = 2, orbsSpeed = 2},
			new DiffParams {numOrbs = 3,  numColors = 3, orbsSpeed = 1},
			new DiffParams {numOrbs = 3,  numColors = 3, orbsSpeed = 2},
			new DiffParams {numOrbs = 3,  numColors = 3, orbsSpeed = 3},
			new DiffParams {numOrbs = 4,  numColors = 4, orbsSpeed = 1},
			new DiffParams {numOrbs = 4,  numColors = 4, orbsSpeed = 2},
			new DiffParams {numOrbs = 4,  numColors = 4, orbsSpeed = 3},
			new DiffParams {numOrbs = 5,  numColors = 5, orbsSpeed = 1},
			new DiffParams {numOrbs = 5,  numColors = 5, orbsSpeed = 2},
			new DiffParams {numOrbs = 5,  numColors = 5, orbsSpeed = 3},
			new DiffParams {numOrbs = 6,  numColors = 6, orbsSpeed = 1},
			new DiffParams {numOrbs = 6,  numColors = 6, orbsSpeed = 2},
			new DiffParams {numOrbs = 6,  numColors = 6, orbsSpeed = 3},
			new DiffParams {numOrbs = 7,  numColors = 7, orbsSpeed = 1},
			new DiffParams {numOrbs = 7,  numColors = 7, orbsSpeed = 2},
			new DiffParams {numOrbs = 7,  numColors = 7, orbsSpeed = 3},
			new DiffParams {numOrbs = 8,  numColors = 8, orbsSpeed = 1},
			new DiffParams {numOrbs = 8,  numColors = 8, orbsSpeed = 2},
			new DiffParams {numOrbs = 8,  numColors = 8, orbsSpeed = 3},
			new DiffParams {numOrbs = 9,  numColors = 8, orbsSpeed = 1},
			new DiffParams {numOrbs = 9,  numColors = 8, orbsSpeed = 2},
			new DiffParams {numOrbs = 9,  numColors = 8, orbsSpeed = 3},
			new DiffParams {numOrbs = 10, numColors = 8, orbsSpeed = 1},
			new DiffParams {numOrbs = 10, numColors = 8, orbsSpeed = 2},
			new DiffParams {numOrbs = 10, numColors = 8, orbsSpeed = 3},
			new DiffParams {numOrbs = 10, numColors = 8, orbsSpeed = 4}
	};

	public int GetNumLevels ()
	{
		return table.Length;
	}

	public ParamsVector GetParamsForLevel (int level)
	{
		// For example, level 5 reads the sixth row and returns 4 orbs, 4 colors and speed 1.
		return new ParamsVector(table[level].ToDict());
	}
}
}
