/*
 * Decides where, and with which hero type, the enemy AI spawns next. The manager first builds a
 * per-call snapshot: the best treasure kind on each permitted track, and the hero types the enemy
 * can currently afford. It then walks its conditions in the order they were added. Each condition
 * must pass its own random probability roll, then inspects the tracks, and the first non-null
 * result wins. Conditions that choose only a path leave EnemyType at -1, and the manager fills it
 * with a random affordable type. If nothing is affordable, no condition is tried and the result is
 * null.
 */
using System;
using System.Collections.Generic;
using Galtenor.Tools;
using UnityEngine;
using System.Linq;

namespace Galtenor.Metagames.Heroes
{
    /// <summary>
    /// Built once per Start call and shared by every condition tried in it. lootDictionary maps
    /// track index to the largest treasure kind on that track. Tracks without treasure have no key.
    /// </summary>
    public class SpawnConditionPrecalculatedInfo
    {
        public Dictionary<int, LootKind> lootDictionary;
        public FastList<int> allowedHeroesSet;
    }

    public class HeroesEnemySpawnInfo
    {
        /// <summary>
        /// -1 means no type chosen yet. The manager replaces any negative value before returning
        /// the info.
        /// </summary>
        private int enemyType = -1;
        private int pathIndex = -1;

        public HeroesEnemySpawnInfo(int pathIndex) : this(pathIndex, -1) { }

        public HeroesEnemySpawnInfo(int pathIndex, int enemyType)
        {
            this.pathIndex = pathIndex;
            this.enemyType = enemyType;
        }

        public int PathIndex { get { return pathIndex; } }
        public int EnemyType { get { return enemyType; } set { enemyType = value; } }
    }

    public abstract class HeroesEnemySpawnCondition
    {
        /// <summary>
        /// A 100-slot table. CheckProbability reads one slot at random, so the chance of true is
        /// probability percent.
        /// </summary>
        private bool[] probabilityArray;

        public abstract HeroesEnemySpawnInfo CalculateCondition(HeroesController controller, HeroesEnemySpawner spawner, int[] permittedIndexes, SpawnConditionPrecalculatedInfo precalculatedInfo);

        protected int enemyType = -1;
        protected int pathIndex = -1;
        private int probability = 100;

        public HeroesEnemySpawnCondition() : this(100) { }
        public HeroesEnemySpawnCondition(int probability)
        {
            Init(probability);
        }

        public int Probability { get { return probability; } }

        /// <summary>
        /// Rebuilds the table, so a later Init call fully replaces the previous probability.
        /// </summary>
        public void Init(int probability)
        {
            this.probability = probability;
            CreateProbabilityArray(probability);
        }

        public bool CheckProbability()
        {
            // The integer Range excludes its maximum, so the index is 0 to 99.
            return probabilityArray[UnityEngine.Random.Range(0, probabilityArray.Length)];
        }

        private void CreateProbabilityArray(int probability)
        {
            List<int> freeSlots = new List<int>(Enumerable.Range(0, 100));
            // Only the minority value is scattered. For 30, the table starts all false and 30
            // distinct slots become true. For 80, it starts all true and 20 slots become false.
            // Either way exactly probability slots are true: 0 gives all false and 100 gives all
            // true.
            bool markValue = probability > 50 ? false : true;

            if (!markValue)
            {
                probability = 100 - probability;
            }

            probabilityArray = Enumerable.Repeat(!markValue, 100).ToArray();

            // Each pick is removed from freeSlots and count shrinks with it, so no slot is marked
            // twice.
            int count = freeSlots.Count;
            while(probability > 0)
            {
                int pick = UnityEngine.Random.Range(0, count);
                int index = freeSlots[pick];
                freeSlots.RemoveAt(pick);
                probabilityArray[index] = markValue;
                probability--;
                count--;
            }
        }
    }

    public class HeroesEnemySpawnManager
    {
        private HeroesController controller;
        private List<HeroesEnemySpawnCondition> conditions;
        private HeroesEnemySpawner spawner;

        public HeroesEnemySpawnManager(HeroesController controller, HeroesEnemySpawner spawner)
        {
            Init(controller, spawner);
        }

        public void Init(HeroesController controller, HeroesEnemySpawner spawner)
        {
            this.spawner = spawner;
            this.controller = controller;
            this.conditions = new List<HeroesEnemySpawnCondition>();
        }

        public void AddCondition(HeroesEnemySpawnCondition condition)
        {
            conditions.Add(condition);
        }

        public HeroesEnemySpawnInfo Start(int[] permittedIndexes, FastList<int> heroesSet)
        {
            SpawnConditionPrecalculatedInfo precalculatedInfo = GeneratePrecalculatedInfo(permittedIndexes, heroesSet);

            // With no affordable hero type, every condition is skipped and null is returned.
            if (precalculatedInfo.allowedHeroesSet.Count > 0)
            {
                // The order of AddCondition calls is the priority order, and the first condition
                // that passes both its roll and its check ends the loop.
                for (int i = 0, count = conditions.Count; i < count; ++i)
                {
                    HeroesEnemySpawnCondition condition = conditions[i];
                    if (condition.CheckProbability())
                    {
                        HeroesEnemySpawnInfo info = condition.CalculateCondition(controller, spawner, permittedIndexes, precalculatedInfo);
                        if (info != null)
                        {
                            Debug.Log("Condition worked " + condition.ToString());
                            // Conditions that picked only a path get a random affordable type
                            // here.
                            if(info.EnemyType < 0)
                            {
                                info.EnemyType = precalculatedInfo.allowedHeroesSet[UnityEngine.Random.Range(0, precalculatedInfo.allowedHeroesSet.Count)];
                            }
                            return info;
                        }
                    }
                }
            }

            return null;
        }

        private SpawnConditionPrecalculatedInfo GeneratePrecalculatedInfo(int[] permittedIndexes, FastList<int> heroesSet)
        {
            return new SpawnConditionPrecalculatedInfo
            {
                lootDictionary = GenerateLootDictionary(permittedIndexes),
                allowedHeroesSet = GenerateAllowedHeroesSet(heroesSet)
            };
        }

        private FastList<int> GenerateAllowedHeroesSet(FastList<int> heroesSet)
        {
            FastList<int> allowed = new FastList<int>();
            // Keeps the incoming order, which FindCounterUnit later relies on when it takes the
            // first match.
            foreach (var hero in heroesSet)
            {
                if (controller.HasEnoughEnergyToSpawn(HeroSide.Enemy, hero))
                {
                    allowed.Add(hero);
                }
            }
            return allowed;
        }

        private Dictionary<int, LootKind> GenerateLootDictionary(int[] permittedIndexes)
        {
            Dictionary<int, LootKind> maxKindForTrack = new Dictionary<int, LootKind>();
            int pathIndex = -1;
            for (int i = 0, count = permittedIndexes.Length; i < count; ++i)
            {
                pathIndex = permittedIndexes[i];

                var controllerTrack = controller[pathIndex];
                var path = controllerTrack.path;

                // Every cell of each permitted track is scanned. Empty cells are skipped, and only
                // the treasure kind ranking is kept.
                for (int j = 0, numCells = path.NumCells; j < numCells; ++j)
                {
                    if(path.loots[j] != null)
                    {
                        LootKind kind = path.loots[j].Kind;

                        CheckMaxKind(maxKindForTrack, pathIndex, kind);
                    }
                }
            }

            return maxKindForTrack;
        }

        private void CheckMaxKind(Dictionary<int, LootKind> maxKindForTrack, int pathIndex, LootKind kind)
        {
            // Non-treasure loot is ignored, so a track holding only other loot gets no key.
            if (kind == LootKind.TreasureLarge || kind == LootKind.TreasureMedium || kind == LootKind.TreasureSmall)
            {
                if (maxKindForTrack.ContainsKey(pathIndex))
                {
                    // Ranking is Large > Medium > Small. Large always overwrites, Medium
                    // overwrites unless Large is stored, and Small is only stored for a new key.
                    // For example, cells Small, Medium, Small on one track leave Medium.
                    if (kind == LootKind.TreasureLarge || (kind == LootKind.TreasureMedium && maxKindForTrack[pathIndex] != LootKind.TreasureLarge))
                    {
                        maxKindForTrack[pathIndex] = kind;
                    }
                }
                else
                {
                    maxKindForTrack.Add(pathIndex, kind);
                }
            }
        }
    }

    public class HeroesAllPathsEmptyCondition : HeroesEnemySpawnCondition
    {
        public HeroesAllPathsEmptyCondition(int probability) : base(probability) { }
        public override HeroesEnemySpawnInfo CalculateCondition(HeroesController controller, HeroesEnemySpawner spawner, int[] permittedIndexes, SpawnConditionPrecalculatedInfo precalculatedInfo)
        {
            int count = permittedIndexes.Length;
            Dictionary<int, LootKind> dict = precalculatedInfo.lootDictionary;
            // Fires only when no permitted track has any treasure and every permitted track
            // reports zero heroes. It then picks a random permitted path.
            if (dict.Count > 0)
            {
                return null;
            }

            for (int i = 0; i < count; ++i)
            {
                var track = controller[permittedIndexes[i]];
                if (track.HeroesCount() > 0)
                {
                    return null;
                }
            }

            return new HeroesEnemySpawnInfo(permittedIndexes[UnityEngine.Random.Range(0, permittedIndexes.Length)]);
        }
    }

    public class HeroesBiggerTreasureCondition : HeroesEnemySpawnCondition
    {
        public HeroesBiggerTreasureCondition(int probability) : base(probability) { }
        public override HeroesEnemySpawnInfo CalculateCondition(HeroesController controller, HeroesEnemySpawner spawner, int[] permittedIndexes, SpawnConditionPrecalculatedInfo precalculatedInfo)
        {
            Dictionary<int, LootKind> dict = precalculatedInfo.lootDictionary;

            // Needs at least two tracks with treasure to compare.
            if (dict.Count > 1)
            {
                List<int> largeTreasure = new List<int>();
                List<int> mediumTreasure = new List<int>();
                List<int> smallTreasure = new List<int>();

                foreach (var kv in dict)
                {
                    if (kv.Value == LootKind.TreasureLarge)
                    {
                        largeTreasure.Add(kv.Key);
                    }
                    if (kv.Value == LootKind.TreasureMedium)
                    {
                        mediumTreasure.Add(kv.Key);
                    }
                    if(kv.Value == LootKind.TreasureSmall)
                    {
                        smallTreasure.Add(kv.Key);
                    }
                }

                // Targets the Large tracks if any exist, otherwise the Medium ones.
                List<int> values = largeTreasure.Count > 0 ? largeTreasure : mediumTreasure;
                int counter = 0;

                // counter counts the treasure sizes that are absent, so counter < 2 means at least
                // two different sizes are present. Tracks {0: Large, 1: Small} give counter 1 and
                // track 0 is chosen. Tracks {0: Small, 1: Small} give counter 2 and null. With
                // only Medium and Small present, a Medium track is chosen.
                if(largeTreasure.Count == 0)
                {
                    counter++;
                }
                if(mediumTreasure.Count == 0)
                {
                    counter++;
                }
                if(smallTreasure.Count == 0)
                {
                    counter++;
                }

                if (counter < 2)
                {
                    return new HeroesEnemySpawnInfo(values[UnityEngine.Random.Range(0, values.Count)]);
                }
            }

            return null;
        }
    }

    public class HeroesRandomPathCondition : HeroesEnemySpawnCondition
    {
        public HeroesRandomPathCondition(int probability) : base(probability) { }
        public override HeroesEnemySpawnInfo CalculateCondition(HeroesController controller, HeroesEnemySpawner spawner, int[] permittedIndexes, SpawnConditionPrecalculatedInfo precalculatedInfo)
        {
            // Picks any permitted path without looking at the board. The enemy type is filled in
            // by the manager.
            int index = permittedIndexes[UnityEngine.Random.Range(0, permittedIndexes.Length)];
            return new HeroesEnemySpawnInfo(index);
        }
    }

    public class HeroesSendCounterUnitCondition : HeroesEnemySpawnCondition
    {
        public HeroesSendCounterUnitCondition(int probability) : base(probability) { }
        public override HeroesEnemySpawnInfo CalculateCondition(HeroesController controller, HeroesEnemySpawner spawner, int[] permittedIndexes, SpawnConditionPrecalculatedInfo precalculatedInfo)
        {
            int count = permittedIndexes.Length;
            HeroesTrackController track = null;
            FastList<int> paths = new FastList<int>();
            FastList<int> counterUnits = new FastList<int>();

            int path = -1;
            for (int i = 0; i < count; ++i)
            {
                path = permittedIndexes[i];
                track = controller[path];
                var playerHeroes = track.PlayerHeroes;

                // Only the front player hero on each track is checked, and only when it is not in
                // melee.
                if (playerHeroes.Count > 0 && !playerHeroes.First().MeleeFighting)
                {
                    HeroesHero hero = playerHeroes.First();
                    // Returns the first affordable type whose prefab's weakerType equals this
                    // hero's selfType, or -1 if there is none.
                    int counterUnit = FindCounterUnit(hero.selfType, precalculatedInfo.allowedHeroesSet, spawner);

                    if (counterUnit > -1)
                    {
                        paths.Add(path);
                        counterUnits.Add(counterUnit);
                    }
                }
            }

            // paths and counterUnits are filled in step, so one pick index keeps each path paired
            // with its counter type.
            if (paths.Count > 0)
            {
                int pick = UnityEngine.Random.Range(0, paths.Count);
                return new HeroesEnemySpawnInfo(paths[pick], counterUnits[pick]);
            }

            return null;
        }

        private int FindCounterUnit(int selfType, FastList<int> heroesSet, HeroesEnemySpawner spawner)
        {
            foreach (var index in heroesSet)
            {
                // Reads components from the pool's prefabs, not from live heroes on the board.
                Transform prefab = spawner.heroesPool.GetPrefab(index);
                HeroesHero checkHero = prefab.GetComponent<HeroesHero>();

                if (checkHero.weakerType == selfType)
                {
                    return index;
                }
            }

            return -1;
        }
    }

    public class HeroesSendHelpToRandomFightCondition : HeroesEnemySpawnCondition
    {
        public HeroesSendHelpToRandomFightCondition(int probability) : base(probability) { }
        public override HeroesEnemySpawnInfo CalculateCondition(HeroesController controller, HeroesEnemySpawner spawner, int[] permittedIndexes, SpawnConditionPrecalculatedInfo precalculatedInfo)
        {
            int count = permittedIndexes.Length;
            HeroesTrackController track = null;
            FastList<int> paths = new FastList<int>();

            int path = -1;
            for (int i = 0; i < count; ++i)
            {
                path = permittedIndexes[i];
                track = controller[path];

                var enemyHeroes = track.EnemyHeroes;
                // A track counts as a fight when its front enemy hero is in melee.
                if (enemyHeroes.Count > 0 && enemyHeroes.First().MeleeFighting)
                {
                    paths.Add(path);
                }
            }

            // Needs at least two fighting tracks. The exactly-one case is handled by
            // HeroesSendHelpToSingleFightCondition.
            if (paths.Count > 1)
            {
                path = paths[UnityEngine.Random.Range(0, paths.Count)];
                return new HeroesEnemySpawnInfo(path);
            }

            return null;
        }
    }

    public class HeroesSendHelpToSingleFightCondition : HeroesEnemySpawnCondition
    {
        public HeroesSendHelpToSingleFightCondition(int probability) : base(probability) { }
        public override HeroesEnemySpawnInfo CalculateCondition(HeroesController controller, HeroesEnemySpawner spawner, 
            int[] permittedIndexes, SpawnConditionPrecalculatedInfo precalculatedInfo)
        {
            int count = permittedIndexes.Length;
            HeroesTrackController track = null;
            int path = -1;
            int resultPath = -1;
            bool pathFound = false;

            for (int i = 0; i < count; ++i)
            {
                path = permittedIndexes[i];
                track = controller[path];

                var enemyHeroes = track.EnemyHeroes;
                if (enemyHeroes.Count > 0 && enemyHeroes.First().MeleeFighting)
                {
                    // A second fighting track makes this return null, so it succeeds only when
                    // exactly one track is fighting.
                    if (pathFound)
                    {
                        return null;
                    }

                    resultPath = path;
                    pathFound = true;
                }
            }

            if (pathFound)
            {
                return new HeroesEnemySpawnInfo(resultPath);
            }

            return null;
        }
    }
}
