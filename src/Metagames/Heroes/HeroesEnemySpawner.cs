/*
 * Runs the enemy side's spawning. Init registers the spawn conditions in priority order, or only
 * the random-path fallback when onlyRandomPathCondition is set. It also rejects a
 * numSpawnedAtStart larger than the track count. Each DeltaUpdate picks one remembered unit at
 * random and waits until the enemy can afford it. It then waits a random delay from
 * spawnDelayRange and asks the spawn manager for a path and type among the tracks that accept an
 * enemy. A successful spawn clears the remembered unit, so the next cycle picks again.
 */
using System.Collections.Generic;
using Galtenor.Tools;
using UnityEngine;

namespace Galtenor.Metagames.Heroes {
  public class HeroesEnemySpawner : HeroesBaseHeroesSpawner {
    [Header("Params")]
    public float startSpawnDelay = 2f;
    public int numSpawnedAtStart = 2;
    public Vector2 spawnDelayRange = new Vector2(10f, 15f);

    public bool onlyRandomPathCondition;

    [Header("Score Factor (CT)")]
    public float scoreFactorScatter = 0.1f;
    [Header("Score Factor (CT) Progression")]
    public float startingPlateauFactor = 0f;
    public float startingPlateauEndTime = 10f;
    public float endingPlateauFactor = 1f;
    /// <summary>
    /// GetScoreFactorByTime is flat at the start, then linear, then flat at the end. With the
    /// defaults it returns 0 before 10 s and 1 after 360 s. At 185 s it returns Lerp(0, 1, 175 /
    /// 350) = 0.5.
    /// </summary>
    public float endingPlateauStartTime = 360f;

    HeroesEnemySpawnManager spawnManager;

    float startSpawnTimer;
    float globalTimer;
    float timer;
    float nextSpawnTime;
    /// <summary>
    /// False means no delay is running. The next affordable frame starts one.
    /// </summary>
    bool waitSpawn;

    FastList<int> trackIndices = new FastList<int>(10);
    /// <summary>
    /// -1 means no unit is remembered, so DeltaUpdate picks a new one.
    /// </summary>
    int nextHeroIndex = -1;

    #region Overrides

    public override void Init(HeroesController controller) {
      base.Init(controller);

      spawnManager = new HeroesEnemySpawnManager(controller, this);

      if (!this.onlyRandomPathCondition) {
        spawnManager.AddCondition(new HeroesAllPathsEmptyCondition(100));
        spawnManager.AddCondition(new HeroesBiggerTreasureCondition(80));
        spawnManager.AddCondition(new HeroesTreasuresCondition(80));
        spawnManager.AddCondition(new HeroesSingleTreasurePathCondition(70));
        spawnManager.AddCondition(new HeroesSendCounterUnitCondition(70));

        spawnManager.AddCondition(new HeroesSendNotWeakUnitCondition(70));
        spawnManager.AddCondition(new HeroesSendRandomUnitCondition(20));

        spawnManager.AddCondition(new HeroesSendHelpToSmallerHealthFightingUnitCondition(60));
        spawnManager.AddCondition(new HeroesSendHelpToRandomFightCondition(70));
        spawnManager.AddCondition(new HeroesSendHelpToSingleFightCondition(70));
      }

      // Registered last with probability 100, so it always passes its roll and returns a path.
      // Start therefore yields a result whenever some type is affordable and at least one path is
      // allowed.
      spawnManager.AddCondition(new HeroesRandomPathCondition(100));

      // This check runs after the conditions are registered and stops SpawnStartingHeroes from
      // needing more distinct tracks than exist.
      if (numSpawnedAtStart > controller.TracksCount) {
        throw new System.Exception();
      }
    }

    public override void Run(FastList<int> heroesSet = null) {
      base.Run(heroesSet);

      startSpawnTimer = 0f;

      nextHeroIndex = -1;

      ResetTimer();
    }

    void SpawnStartingHeroes() {
      trackIndices.Clear();
      for (int i = 0; i < numSpawnedAtStart; i++) {
        // Redraws until it finds a track not chosen yet, so every starting hero gets its own
        // track.
        int idx = RandomIndexPicker.PickRandomIndex(Controller.TracksCount, track => { return !trackIndices.Contains(track); });
        trackIndices.Add(idx);
      }

      foreach (int idx in trackIndices) {
        int prefabIndex = GetRandomHeroIndex();

        if (Controller.CanSpawnHero(HeroSide.Enemy, prefabIndex)) {
          HeroesHero prefab = PopHeroWithIndex(prefabIndex);

          float enemyPowerFactor = Controller.GetEnemyPowerFactor(prefab.heroType);

          Controller[idx].AssignHero(prefab, effectsPool, HeroSide.Enemy, 1.0f, enemyPowerFactor);
        }
      }

      ResetTimer();
    }

    public void SpawnForTutorial() {
      // The middle track: 5 tracks give index 2, and 4 tracks also give 2.
      int idx = Controller.TracksCount / 2;
      int prefabIndex = GetRandomHeroIndex();
      if (Controller.CanSpawnHero(HeroSide.Enemy, prefabIndex)) {
        HeroesHero prefab = PopHeroWithIndex(prefabIndex);
        
        float enemyPowerFactor = Controller.GetEnemyPowerFactor(prefab.heroType);

        Controller[idx].AssignHero(prefab, effectsPool, HeroSide.Enemy, 1.0f, enemyPowerFactor);
      }
    }

    public override void Clean() {
      base.Clean();
      ResetTimer();
    }

    #endregion

    float GetScoreFactorByTime() {
      if (globalTimer < startingPlateauEndTime) {
        return startingPlateauFactor;
      }
      if (globalTimer > endingPlateauStartTime) {
        return endingPlateauFactor;
      }
      float endTimeDiff = endingPlateauStartTime - startingPlateauEndTime;
      float value = globalTimer - startingPlateauEndTime;
      return Mathf.Lerp(startingPlateauFactor, endingPlateauFactor, value / endTimeDiff);
    }

    void ResetTimer() {
      timer = 0f;
      nextSpawnTime = MathExtensions.RandomRange(spawnDelayRange);
    }

    public override void DeltaUpdate(float deltaTime) {
      // Advances even while spawning is blocked, so the score factor keeps progressing.
      globalTimer += deltaTime;

      if (!CanSpawn) {
        return;
      }

      if (nextHeroIndex < 0) {
        // The energy wait is for a unit chosen once here; the spawn manager picks the type that is sent.
        nextHeroIndex = HeroesSet[UnityEngine.Random.Range(0, HeroesSet.Count)];
      }

      // While the unit is unaffordable, neither the delay timer nor waitSpawn changes.
      if (!CheckEnergyToSpawn(nextHeroIndex)) {
        return;
      }

      if (!waitSpawn) {
        // Only starts a fresh delay on the first affordable frame. Counting begins on the next
        // frame.
        waitSpawn = true;
        ResetTimer();
      }
      else {
        timer += deltaTime;

        if (timer >= nextSpawnTime) {
          // Cleared whether or not a spawn follows, so a failed attempt waits for energy and a new
          // delay again. nextHeroIndex stays set unless the spawn succeeds.
          waitSpawn = false;

          //select allowed paths
          List<int> allowedPaths = new List<int>();
          for (int i = 0; i < Controller.TracksCount; i++) {
            // Only tracks that accept an enemy within MaxRadius are offered to the conditions.
            if (Controller[i].CanSpawn(HeroSide.Enemy, MaxRadius)) {
              allowedPaths.Add(i);
            }
          }

          if (allowedPaths.Count > 0) {
            HeroesEnemySpawnInfo info = spawnManager.Start(allowedPaths.ToArray(), HeroesSet);
            if (info != null) {
              // Format slot {1} is the type and {0} is the path.
              Debug.Log(string.Format("spawn enemy with type {1} on path {0}", info.PathIndex, info.EnemyType));
              SpawnHeroWithPrefabId(info.PathIndex, info.EnemyType);
            }
            else {
              Debug.Log("not enough energy or neither condition is not satisfied");
            }
          }
          else {
            Debug.LogWarning("Nowhere to spawn enemy, all tracks are busy");
          }
        }
      }
    }

    bool CheckEnergyToSpawn() {
      FastList<int> allowedSet = new FastList<int>();
      foreach (int heroIndex in HeroesSet) {
        if (Controller.HasEnoughEnergyToSpawn(HeroSide.Enemy, heroIndex)) {
          return true;
        }
      }
      return false;
    }
    /// <summary>
    /// Checks a single unit, the one DeltaUpdate is waiting to afford.
    /// </summary>
    bool CheckEnergyToSpawn(int heroIndex) {
      return Controller.HasEnoughEnergyToSpawn(HeroSide.Enemy, heroIndex);
    }

    FastList<int> GenerateAllowedHeroesSet(FastList<int> heroesSet) {
      FastList<int> allowedSet = new FastList<int>();
      foreach (int heroIndex in heroesSet) {
        if (Controller.HasEnoughEnergyToSpawn(HeroSide.Enemy, heroIndex)) {
          allowedSet.Add(heroIndex);
        }
      }
      return allowedSet;
    }

    int GetRandomHeroIndex() {
      FastList<int> allowedSet = GenerateAllowedHeroesSet(HeroesSet);
      // Chooses uniformly among the types the enemy can afford right now.
      return allowedSet[Random.Range(0, allowedSet.Count)];
    }

    void SpawnRandomHero(int idx) {
      int prefabIndex = GetRandomHeroIndex();
      SpawnHeroWithPrefabId(idx, prefabIndex);
    }

    void SpawnHeroWithPrefabId(int idx, int enemyId) {
      if (Controller.CanSpawnHero(HeroSide.Enemy, enemyId)) {
        // The remembered unit is cleared only when the spawn is actually allowed, which starts a
        // new choice in DeltaUpdate.
        nextHeroIndex = -1;
        HeroesHero prefab = PopHeroWithIndex(enemyId);

        float enemyPowerFactor = Controller.GetEnemyPowerFactor(prefab.heroType);
        Controller[idx].AssignHero(prefab, effectsPool, HeroSide.Enemy, 1.0f, enemyPowerFactor);

      }
    }
  }
}
