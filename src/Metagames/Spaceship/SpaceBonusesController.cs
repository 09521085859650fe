/*
 * Decides when and which bonuses spawn, and tracks the GUI slots they occupy. Call order: Init
 * sizes the probability table to the pool's prefabs, WaveChanged fills it for each wave, and Run
 * clears the slot state. ProbablySpawnBonus rolls for a bonus when the on-screen limit and a free
 * slot allow it, and SpawnBonus takes it from the pool and initialises it. SpaceBonus calls
 * BonusDisappear when it leaves, which frees its slot and its count.
 */
using Galtenor.Tools;
using System;
using System.Diagnostics;
using UnityEngine;

namespace Galtenor.Metagames.Spaceship {

  public class SpaceBonusesController : MonoBehaviour {
    [Header("Prefabs")]
    public PrefabsPool bonusesPool;
    public PrefabsPool bonusesEffectsPool;

    [Header("Params")]
    public AnimationCurve bonusesSpawnCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    public float bonusesSpawnTime = 2f;
    public int bonusesMaxAtOnce = 2;

    [Header("Slots")]
    public SpaceBonusSlot[] bonusesSlots;
    public Transform[] nearEnemiesPositions;
    public bool allowSameBonuses;

    private SpaceshipController spaceship;
    private float[] bonusesProbabilities;
    /// <summary>
    /// Holds the kind in each slot, indexed like bonusesSlots; Unknown marks a free slot.
    /// </summary>
    private SpaceBonusKind[] bonusesSlotsBusy;
    private int bonusesNumSpawned;

    public void Init(SpaceshipController spaceship) {
      this.spaceship = spaceship;
      bonusesProbabilities = new float[this.bonusesPool.PrefabsCount];
    }

    /// <summary>
    /// Builds a cumulative table in prefab order from the wave's percent chances, and kinds the
    /// wave omits add 0. Example: chances of 30 and 20 give [0.3, 0.5].
    /// </summary>
    public void WaveChanged(SpaceWave waveDesc) {
      float cumulative = 0;
      for (int index = 0; index < bonusesProbabilities.Length; index++) {
        var prefab = bonusesPool.GetPrefab<SpaceBonus>(index);
        var kind = prefab.Kind;
        var bonusParams = Array.Find(waveDesc.bonusesParams, (entry) => { return entry.bonusKind == kind; });
        float chance = bonusParams != null ? bonusParams.spawnProbability * 0.01f : 0f;
        bonusesProbabilities[index] = cumulative + chance;
        cumulative += chance;
      }
    }

    public void Run() {
      bonusesSlotsBusy = bonusesSlotsBusy.EnsureLength(this.bonusesSlots.Length, true);
      bonusesSlotsBusy.Fill(SpaceBonusKind.Unknown);
      bonusesNumSpawned = 0;
    }

    public void Terminate() {
      bonusesPool.RecycleAll();
    }

    public void ProbablySpawnBonus(Vector3 position) {
      if (bonusesNumSpawned >= bonusesMaxAtOnce)
        return;

      // Takes the first free slot; if there is none, nothing spawns.
      int slotIndex = Array.FindIndex(this.bonusesSlotsBusy, new Predicate<SpaceBonusKind>((bsb)=> { return bsb == SpaceBonusKind.Unknown; }));
      if (slotIndex < 0)
        return;

      float v = UnityEngine.Random.value;

      // A single roll picks the first prefab whose cumulative bound exceeds it. With [0.3, 0.5],
      // 0.42 picks index 1, while 0.7 picks nothing, so totals under 100 leave room for no bonus.
      int bonus = -1;
      for (int index = 0; index < bonusesProbabilities.Length; index++) {
        float p = bonusesProbabilities[index];
        if (v < p) {
          bonus = index;
          break;
        }
      }

      if (bonus >= 0) {
        // Unless allowSameBonuses is set, a roll for a kind already in a slot spawns nothing.
        if (allowSameBonuses) {
          SpawnBonus(position, bonus, slotIndex);
        }
        else {
          SpaceBonusKind bonusKind = bonusesPool.GetPrefab<SpaceBonus>(bonus).Kind;
          int n = Array.FindIndex(this.bonusesSlotsBusy, (bsb) => { return bsb == bonusKind; });
          bool bonusOfThatKindExists = n >= 0;
          if (!bonusOfThatKindExists) {
            SpawnBonus(position, bonus, slotIndex);
          }
        }
      }
    }

    public void SpawnBonus(Vector3 position, int bonusIndex, int slotIndex) {
      var slot = bonusesSlots[slotIndex];
      var bonus = bonusesPool.Spawn<SpaceBonus>(bonusIndex);
      if (bonus.analyticsSpawnEvent != null)
        bonus.analyticsSpawnEvent.Report();
      // The slot and counter are claimed before Init places the bonus and binds the slot.
      bonusesSlotsBusy[slotIndex] = bonus.Kind;
      bonusesNumSpawned++;
      bonus.Init(spaceship, bonusesEffectsPool, slot, position, bonusesSpawnCurve, bonusesSpawnTime, slotIndex);
    }

    public void BonusDisappear(SpaceBonus bonus) {
      // Reverses the slot and counter bookkeeping done by SpawnBonus.
      bonusesSlotsBusy[bonus.SlotIndex] = SpaceBonusKind.Unknown;
      bonusesNumSpawned--;
    }

    void Update() {
    }

    [Conditional("UNITY_EDITOR")]
    private void CheckDebugSpawnBonus() {
      switch (spaceship.GetState()) {
        case SpaceshipController.State.Idle:
        case SpaceshipController.State.GameOver:
          break; // no bonus spawn

        default:
          if (Input.GetKeyDown(KeyCode.F1))
            DebugSpawnBonus(0);
          if (Input.GetKeyDown(KeyCode.F2))
            DebugSpawnBonus(1);          
          break; // switch
      }
    } // CheckDebugSpawnBonus

    /// <summary>
    /// Editor-only. Spawns the given prefab at a random enemy into the first free slot, skipping
    /// both the on-screen limit and the roll.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    private void DebugSpawnBonus(int bonusIndex) {
      var enemies = spaceship.enemySpawner.Enemies;
      if (enemies.Count <= 0)
        return;
      var enemyDesc = enemies[UnityEngine.Random.Range(0, enemies.Count)];

      int slotIndex = Array.FindIndex(this.bonusesSlotsBusy, new Predicate<SpaceBonusKind>((bsb) => { return bsb == SpaceBonusKind.Unknown; }));
      if (slotIndex >= 0)
        SpawnBonus(enemyDesc.Transform.position, bonusIndex, slotIndex);
    } // DebugSpawnBonus
  }

}
