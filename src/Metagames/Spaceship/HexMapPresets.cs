/*
 * Stores fixed arrangements of integer pairs, grouped by how many pairs an arrangement holds, in
 * one table for enemies and one for drones, and hands out one arrangement for a requested count.
 * GetRandomPreset turns the count into a group index and asks GetPresetsForType for the table of
 * the chosen type. It then picks one arrangement from that group with Unity's random generator.
 * Each arrangement is an int[n,2] whose rows each hold one pair in columns 0 and 1, and group i
 * holds only arrangements of exactly i+1 rows. The tables are static fields, so every caller
 * shares the same arrays.
 */
using System;
using UnityEngine;

namespace Galtenor.Metagames.Spaceship
{
public static class HexMapPresets
{
	/// <summary>
	/// Selects which of the two tables GetPresetsForType returns.
	/// </summary>
	public enum PresetType
	{
		Enemy,
		Drone
	}

	/// <summary>
	/// Ten groups, for counts 1 to 10. The count-1 group has one arrangement made by new int[1, 2],
	/// a single row left at the default zeros, and every other group has four arrangements to
	/// choose between.
	/// </summary>
	private static readonly int[][][,] EnemyPresets = new int[][][,]
	{
		new int[][,]
		{
			new int[1, 2]
		},
		new int[][,]
		{
			new int[,]
			{
				{0, 1},
				{-1, 1}
			},
			new int[,]
			{
				{1, 0},
				{-1, 0}
			},
			new int[,]
			{
				{0, 0},
				{-1, 2}
			},
			new int[,]
			{
				{-2, 1},
				{1, 1}
			}
		},
		new int[][,]
		{
				new int[,]
				{
					{0, 0},
					{1, 0},
					{-1, 0}
				},
				new int[,]
				{
					{0, 0},
					{0, -1},
					{1, -1}
				},
				new int[,]
				{
					{0, 0},
					{-2, 1},
					{1, 1}
				},
				new int[,]
				{
					{0, 0},
					{-1, -1},
					{2, -1}
				}
		},
		new int[][,]
		{
			new int[,]
			{
				{-1, 0},
				{1, 0},
				{-1, 1},
				{0, 1}
			},
			new int[,]
			{
				{-1, 0},
				{1, 0},
				{0, -1},
				{1, -1}
			},
			new int[,]
			{
				{-2, 0},
				{2, 0},
				{-2, 1},
				{1, 1}
			},
			new int[,]
			{
				{-2, 0},
				{-1, 0},
				{1, 0},
				{2, 0}
			}
		},
		new int[][,]
		{
			new int[,]
			{
				{0, 0},
				{1, 0},
				{-1, 0},
				{-1, 1},
				{0, 1}
			},
			new int[,]
			{
				{0, 0},
				{1, 0},
				{2, 0},
				{-1, 0},
				{-2, 0}
			},
			new int[,]
			{
				{0, 0},
				{-2, 1},
				{1, 1},
				{-2, 2},
				{0, 2}
			},
			new int[,]
			{
				{-2, 0},
				{2, 0},
				{-1, 1},
				{0, 1},
				{-1, 2}
			}
		},
		new int[][,]
		{
			new int[,]
			{
				{0, 0},
				{1, 0},
				{-1, 0},
				{-1, 1},
				{0, 1},
				{-1, 2}
			},
			new int[,]
			{
				{0, 0},
				{1, 0},
				{-1, 0},
				{1, 1},
				{-2, 1},
				{-1, 2}
			},
			new int[,]
			{
				{-1, -1},
				{0, -1},
				{1, -1},
				{2, -1},
				{-2, 0},
				{2, 0}
			},
			new int[,]
			{
				{-3, 1},
				{-2, 1},
				{-1, 1},
				{0, 1},
				{1, 1},
				{2, 1}
			}
		},
		new int[][,]
		{
			new int[,]
			{
				{0, 0},
				{1, 0},
				{2, 0},
				{-1, 0},
				{-2, 0},
				{-1, 1},
				{0, 1}
			},
			new int[,]
			{
				{0, 0},
				{1, 0},
				{-1, 0},
				{0, -1},
				{1, -1},
				{-2, 1},
				{1, 1}
			},
			new int[,]
			{
				{1, 1},
				{-2, 0},
				{-1, 0},
				{1, 0},
				{2, 0},
				{-2, 1},
				{-1, 2}
			},
			new int[,]
			{
				{0, 0},
				{-2, 0},
				{2, 0},
				{-1, 1},
				{0, 1},
				{-1, -1},
				{2, -1}
			}
		},
		new int[][,]
		{
			new int[,]
			{
				{0, 0},
				{1, 0},
				{2, 0},
				{-1, 0},
				{-2, 0},
				{-1, 1},
				{0, 1},
				{-1, 2}
			},
			new int[,]
			{
				{-1, 1},
				{1, 0},
				{2, 0},
				{-1, 0},
				{-2, 0},
				{0, -1},
				{1, -1},
				{0, 1}
			},
			new int[,]
			{
				{0, 0},
				{1, 0},
				{2, 0},
				{-1, 0},
				{-2, 0},
				{-2, 2},
				{-1, 2},
				{0, 2}
			},
			new int[,]
			{
				{-1, 0},
				{-2, 0},
				{2, 0},
				{1, 0},
				{0, -1},
				{-1, -1},
				{2, -1},
				{1, -1}
			}
		},
		new int[][,]
		{
			new int[,]
			{
				{0, 0},
				{1, 0},
				{2, 0},
				{-1, 0},
				{-2, 0},
				{-1, 1},
				{0, 1},
				{0, -1},
				{1, -1}
			},
			new int[,]
			{
				{0, 0},
				{-2, 0},
				{2, 0},
				{0, -1},
				{1, -1},
				{-1, 1},
				{0, 1},
				{-2, 1},
				{1, 1}
			},
			new int[,]
			{
				{0, 0},
				{-1, -1},
				{0, -1},
				{1, -1},
				{2, -1},
				{-2, 1},
				{-1, 1},
				{0, 1},
				{1, 1}
			},
			new int[,]
			{
				{0, 0},
				{-1, -1},
				{-2, 0},
				{2, 0},
				{2, -1},
				{-1, 0},
				{-2, 1},
				{1, 1},
				{1, 0}
			}
		},
		new int[][,]
		{
			new int[,]
			{
				{-1, 0},
				{1, 0},
				{-1, -1},
				{0, -1},
				{1, -1},
				{2, -1},
				{-2, 1},
				{-1, 1},
				{0, 1},
				{1, 1}
			},
			new int[,]
			{
				{-2, 0},
				{-1, 0},
				{1, 0},
				{2, 0},
				{-1, -1},
				{0, -1},
				{1, -1},
				{2, -1},
				{-2, 1},
				{1, 1}
			},
			new int[,]
			{
				{1, 1},
				{0, 1},
				{2, 0},
				{1, 0},
				{2, -1},
				{-2, 1},
				{-1, 0},
				{-2, 0},
				{0, -1},
				{-1, -1}
			},
			new int[,]
			{
				{1, 1},
				{0, 1},
				{-1, 1},
				{-2, 1},
				{2, 0},
				{-2, 0},
				{2, -1},
				{1, -1},
				{0, -1},
				{-1, -1}
			}
		}
	};

	/// <summary>
	/// Same layout as EnemyPresets, with ten groups for counts 1 to 10, but each group has a single
	/// arrangement, so the random pick in GetRandomPreset returns the same array every time for a
	/// given count.
	/// </summary>
	private static readonly int[][][,] DronePresets = new int[][][,]
	{
		new int[][,]
		{
			new int[1, 2]
		},
		new int[][,]
		{
			new int[,]
			{
				{ 1, 0 },
				{ -1, 0 }
			}
		},
		new int[][,]
		{
			new int[,]
			{
				{ -1, 2 },
				{ -2, 1 },
				{ 1, 1 }
			}
		},
		new int[][,]
		{
			new int[,]
			{
				{ -1, 0 },
				{ 1, 0 },
				{ -1, 1 },
				{ 0, 1 }
			}
		},
		new int[][,]
		{
			new int[,]
			{
				{ -1, 2 },
				{ -2, 1 },
				{ 1, 1 },
				{ -2, 2 },
				{ 0, 2 }
			}
		},
		new int[][,]
		{
			new int[,]
			{
				{ -2, 3 },
				{ -2, 2 },
				{ 0, 2 },
				{ 1, 1 },
				{ -2, 1 },
				{ -1, 3 }
			}
		},
		new int[][,]
		{
			new int[,]
			{
				{ -3, 1 },
				{ -2, 0 },
				{ -1, 0 },
				{ 1, 0 },
				{ 2, 0 },
				{ 2, 1 },
				{ -1, 2 }
			}
		},
		new int[][,]
		{
			new int[,]
			{
				{ -3, 0 },
				{ -2, 0 },
				{ 2, 0 },
				{ 3, 0 },
				{ -2, -1 },
				{ -1, -1 },
				{ 2, -1 },
				{ 3, -1 }
			}
		},
		new int[][,]
		{
			new int[,]
			{
				{ -1, 2 },
				{ -3, 1 },
				{ -2, 1 },
				{ 1, 1 },
				{ 2, 1 },
				{ -3, 2 },
				{ -2, 0 },
				{ 2, 0 },
				{ 1, 2 }
			}
		},
		new int[][,]
		{
			new int[,]
			{
				{ -2, 0 },
				{ -1, 0 },
				{ 1, 0 },
				{ 2, 0 },
				{ -1, -1 },
				{ -2, 1 },
				{ 1, 1 },
				{ 2, -1 },
				{ -2, 2 },
				{ 0, 2 }
			}
		}
	};

	/// <summary>
	/// Returns the table for a type; the final return runs only for enum values other than Enemy
	/// and Drone, such as an int cast to PresetType, and falls back to the enemy table.
	/// </summary>
	private static int[][][,] GetPresetsForType(PresetType type)
	{
		switch (type)
		{
			case PresetType.Enemy:
				return EnemyPresets;
			case PresetType.Drone:
				return DronePresets;
		}

		return EnemyPresets;
	}


  /// <summary>
  /// Returns one arrangement with count rows, or null when count is below 1 or above the number of
  /// groups (10 in both tables). For example, count 3 gives index 2, the enemy group of four
  /// three-row arrays, and one of those four is returned.
  /// </summary>
  public static int[,] GetRandomPreset(int count, PresetType type)
  {
    var index = count - 1;

		var presets = GetPresetsForType(type);

		if (index < 0 || index >= presets.Length)
      return null;

    var presetCountPlaces = presets[index];
    // The int overload of Random.Range excludes its upper bound, so the pick is 0 to Length-1; the
    // array returned is the table's own instance, so any change a caller makes to it persists for
    // later calls.
    return presetCountPlaces[UnityEngine.Random.Range(0, presetCountPlaces.Length)];
  }
}
}
