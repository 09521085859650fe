/*
 * Holds inspector-authored level data, where levels contain waves and waves contain enemy entries,
 * and answers per-wave queries from it. OnValidate relabels every entry so inspector lists read as
 * Level n, Wave n and Enemy type. GetWaveHeroesSet expands the entries into a shuffled list of
 * type ids for spawning. GetPowerFactor and GetEnergyCost look up the first entry of a type and
 * otherwise fall back to the same defaults as the field initializers.
 */
using UnityEngine;

namespace Galtenor.Metagames.Heroes
{
	[System.Serializable]
	public class HeroesLevelDefinition
	{
		[HideInInspector]
		public string name;
		public HeroesWaveDefinition[] waves;
		public int crystalsLevelMax;
        public Vector2 firstCrystalTimeRange;
        public Vector2 nextCrystalTimeRange;
    }

	[System.Serializable]
	public class HeroesWaveDefinition
	{
		[HideInInspector]
		public string name;
		public int enemyEnergyRecoverAmount;
		public HeroesWaveEnemyDefinition[] enemies;
	}

	[System.Serializable]
	public class HeroesWaveEnemyDefinition
	{
		[HideInInspector]
		public string name;
		public HeroesHero.HeroTypeName type;
		public int count;
		public float powerFactor = 1f;
		public float energyCost = 50f;
	}

	public class HeroesLevelManager : MonoBehaviour
	{
		public HeroesLevelDefinition[] levels;
		
		/// <summary>
		/// Unity editor callback; the names are hidden fields but serve as the array element labels
		/// in the inspector.
		/// </summary>
		void OnValidate()
		{
			for (int i = 0; i < levels.Length; i++)
			{
				var level = levels[i];
				level.name = string.Format("Level {0}", i);
				for (int j = 0; j < level.waves.Length; j++)
				{
					var wave = level.waves[j];
					wave.name = string.Format("Wave {0}", j);

					for (int k = 0; k < wave.enemies.Length; k++)
					{
						wave.enemies[k].name = string.Format("Enemy {0}", wave.enemies[k].type);
					}
				}
			}
		}

		/// <summary>
		/// Entries {A count 2, B count 1} give [A, A, B] before Shuffle. The result length is the
		/// sum of counts, and a zero count adds nothing.
		/// </summary>
		public System.Collections.Generic.FastList<int> GetWaveHeroesSet(int level, int wave)
		{
			var enemies = levels[level].waves[wave].enemies;
			var set = new System.Collections.Generic.FastList<int>();
			
			foreach (var enemy in enemies)
			{
				for (int i = 0; i < enemy.count; i++)
				{
					set.Add((int)enemy.type);
				}
			}

			set.Shuffle();

			return set;
		}

		/// <summary>
		/// When a type appears in several entries of one wave, only the first entry's factor is
		/// used; a type absent from the wave gets 1.
		/// </summary>
		public float GetPowerFactor(HeroesHero.HeroTypeName heroType, int level, int wave)
		{
			var enemies = levels[level].waves[wave].enemies;
			
			foreach (var enemy in enemies)
			{
				if (enemy.type == heroType)
				{
					return enemy.powerFactor;
				}
			}

			return 1f;
		}

		/// <summary>
		/// The first matching entry wins, as in GetPowerFactor; 50 matches the energyCost field
		/// default.
		/// </summary>
		public float GetEnergyCost(HeroesHero.HeroTypeName heroType, int level, int wave)
		{
			var enemies = levels[level].waves[wave].enemies;
			
			foreach (var enemy in enemies)
			{
				if (enemy.type == heroType)
				{
					return enemy.energyCost;
				}
			}

			return 50f;
		}
	}
}
