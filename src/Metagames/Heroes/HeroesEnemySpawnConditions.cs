/*
 * Holds enemy spawn conditions, each of which suggests a lane and sometimes a hero for the next
 * enemy spawn, or returns null to decline. The constructors pass a probability on to the base
 * class. The help conditions look at the front unit of each permitted lane through the
 * controller's tracks, while the treasure conditions use only the keys of the precalculated loot
 * dictionary. Ties and multiple matches are settled with UnityEngine.Random.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Galtenor.Metagames.Heroes {
  #region Send help fighting condition classes

  public class HeroesSendHelpToSmallerHealthFightingUnitCondition : HeroesEnemySpawnCondition {
    public HeroesSendHelpToSmallerHealthFightingUnitCondition(int probability) : base(probability) { }

    /// <summary>
    /// Looks only at the first enemy hero on each permitted lane, and only when that hero is in
    /// melee.
    /// </summary>
    public override HeroesEnemySpawnInfo CalculateCondition(HeroesController controller, HeroesEnemySpawner spawner, int[] permittedIndexes, SpawnConditionPrecalculatedInfo precalculatedInfo) {
      int numToCheck = permittedIndexes.Length;

      HeroesTrackController track;
      FastList<int> weakestPaths = new FastList<int>();
      int smallerHealth = -1;
      int enemyIdx = -1;

      for (int i = 0; i < numToCheck; i++) {
        enemyIdx = permittedIndexes[i];
        track = controller[enemyIdx];
        ReadOnlyCollection<HeroesHero> collection = track.EnemyHeroes;
        
        //skip if empty
        if (collection.Count > 0) {
          //skip unless fighting
          if (collection.First().MeleeFighting) {
            HeroesHero hero = collection.First();
            // The int cast truncates the percentage toward zero.
            int healthPercent = (int)(100.0f * (hero.HealthPoints / hero.InitHealthPowered));
            // The first fighting unit is always taken because smallerHealth starts at -1; equal
            // health adds the lane and lower health starts the list again. Example: percentages
            // 40, 25, 25 leave the last two lanes, and one of them is picked at random.
            if (smallerHealth < 0 || healthPercent <= smallerHealth) {//add to set if same health
              if (healthPercent < smallerHealth) { //reset if smaller
                weakestPaths.Clear();
              }
              weakestPaths.Add(enemyIdx);
              smallerHealth = healthPercent;
            }
          }
        }

      }

      // Null only when no permitted lane has a fighting front unit.
      if (weakestPaths.Count > 0) {
        // The integer Range excludes its upper bound, so any index from 0 to Count-1 can come up.
        enemyIdx = weakestPaths[UnityEngine.Random.Range(0, weakestPaths.Count)];
        return new HeroesEnemySpawnInfo(enemyIdx);
      }
      return null;
    }

  } //HeroesSendHelpToSmallerHealthFightingUnitCondition

  public class HeroesSendNotWeakUnitCondition : HeroesEnemySpawnCondition {
    public HeroesSendNotWeakUnitCondition(int probability) : base(probability) { }

    /// <summary>
    /// For each permitted lane whose front Player hero is not in melee, pairs the lane with an
    /// allowed hero whose weakerType is different, then picks one pair at random.
    /// </summary>
    public override HeroesEnemySpawnInfo CalculateCondition(HeroesController controller, HeroesEnemySpawner spawner, int[] permittedIndexes, SpawnConditionPrecalculatedInfo precalculatedInfo) {
      int numToCheck = permittedIndexes.Length;

      HeroesTrackController track = null;
      FastList<int> paths = new FastList<int>();
      FastList<int> units = new FastList<int>();
      int victimIndex = -1;

      for (int i = 0; i < numToCheck; i++) {
        victimIndex = permittedIndexes[i];
        track = controller[victimIndex];
        ReadOnlyCollection<HeroesHero> collection = track.PlayerHeroes;
        if (collection.Count > 0) {
          if (!collection.First().MeleeFighting) {
            //find compatible hero
            int notWeakIndex = FindNotWeakUnit(collection.First().weakerType, precalculatedInfo.allowedHeroesSet, spawner);
            if (notWeakIndex > -1) {
              // paths and units grow together, so the same index i later selects a matching lane
              // and hero.
              units.Add(notWeakIndex);
              paths.Add(victimIndex);
            }
          }
        }
      }

      if (paths.Count > 0) {
        int i = UnityEngine.Random.Range(0, paths.Count);
        return new HeroesEnemySpawnInfo(paths[i], units[i]);
      }
      return null;
    }

    private int FindNotWeakUnit(int weakerType, FastList<int> heroesSet, HeroesEnemySpawner spawner) {
      // Each value in heroesSet is used as a pool prefab index; the result is -1 when the set is
      // empty or every hero shares the given weakerType.
      FastList<int> candidates = new FastList<int>();
      foreach (int idx in heroesSet) {
        Transform prefab = spawner.heroesPool.GetPrefab(idx);
        HeroesHero hero = prefab.GetComponent<HeroesHero>();
        if (hero.weakerType != weakerType) {
          candidates.Add(idx);
        }
      }
      if (candidates.Count == 0) {
        return -1;
      }
      return candidates[UnityEngine.Random.Range(0, candidates.Count)];
    }
  } //HeroesSendNotWeakUnitCondition

  public class HeroesSendRandomUnitCondition : HeroesEnemySpawnCondition {
    public HeroesSendRandomUnitCondition(int probability) : base(probability) { }

    public override HeroesEnemySpawnInfo CalculateCondition(HeroesController controller, HeroesEnemySpawner spawner, int[] permittedIndexes, SpawnConditionPrecalculatedInfo precalculatedInfo) {
      // Uses the same lane scan as the not-weak condition but returns only the lane, leaving the
      // hero choice to the spawn info.
      int numToCheck = permittedIndexes.Length;

      HeroesTrackController track = null;
      FastList<int> paths = new FastList<int>();
      int enemyIdx = -1;

      for (int i = 0; i < numToCheck; i++) {
        enemyIdx = permittedIndexes[i];
        track = controller[enemyIdx];
        ReadOnlyCollection<HeroesHero> collection = track.PlayerHeroes;
        if (collection.Count > 0) {
          if (!collection.First().MeleeFighting) {
            paths.Add(enemyIdx);
          }
        }
      }

      if (paths.Count > 0) {
        enemyIdx = paths[UnityEngine.Random.Range(0, paths.Count)];
        return new HeroesEnemySpawnInfo(enemyIdx);
      }
      return null;
    }
  } //HeroesSendRandomUnitCondition
  #endregion

  #region Treasure & counter condition classes

  public class HeroesSingleTreasurePathCondition : HeroesEnemySpawnCondition {
    public HeroesSingleTreasurePathCondition(int probability) : base(probability) { }

    public override HeroesEnemySpawnInfo CalculateCondition(HeroesController controller, HeroesEnemySpawner spawner, int[] permittedIndexes, SpawnConditionPrecalculatedInfo precalculatedInfo) {
      Dictionary<int, LootKind> dict = precalculatedInfo.lootDictionary;
      // Applies only when exactly one lane has an entry; that key, a lane index, becomes the
      // target.
      if (dict.Count == 1) {
        int[] keys = dict.Keys.ToArray<int>();
        return new HeroesEnemySpawnInfo(keys[0]);
      }
      return null;
    }
  } //HeroesSingleTreasurePathCondition

  public class HeroesTreasuresCondition : HeroesEnemySpawnCondition {
    public HeroesTreasuresCondition(int probability) : base(probability) { }

    public override HeroesEnemySpawnInfo CalculateCondition(HeroesController controller, HeroesEnemySpawner spawner, int[] permittedIndexes, SpawnConditionPrecalculatedInfo precalculatedInfo) {
      Dictionary<int, LootKind> dict = precalculatedInfo.lootDictionary;
      // Needs at least two entries, then picks one key at random; with none, both treasure
      // conditions return null.
      if (dict.Count > 1) {
        int[] keys = dict.Keys.ToArray<int>();
        return new HeroesEnemySpawnInfo(keys[UnityEngine.Random.Range(0, keys.Length)]);
      }
      return null;
    }
  } //HeroesTreasuresCondition
  #endregion

}
