/*
 * Keeps hero spawning and treasure spawning for the heroes game in MonoBehaviours that their owner
 * drives through Init, Run, DeltaUpdate and Clean, and Init has to come before Run. The hero
 * spawner keeps a list of hero type numbers, the hero set, that subclasses read and change through
 * PickHero, PickHeroAtPosition and PopHeroWithIndex. The treasure base holds the live loots,
 * updates them each frame and removes the ones flagged for deletion after calling the WillRemove
 * hook. The constant subclass spawns one treasure per track for each side at Run, and when an
 * enemy loot is removed it starts a timer that respawns one after respawnTime.
 */
using System.Collections.Generic;
using UnityEngine;
using Galtenor.Tools;
using Galtenor.Engine.Audio;
using Galtenor.Engine.CogTasks;

namespace Galtenor.Metagames.Heroes {
  public class HeroesBaseHeroesSpawner : MonoBehaviour {
    [Header("Heroes Set")]
    public int heroesSetSize = 3;

    [Header("Prefabs")]
    public PrefabsPool heroesPool;
    public PrefabsPool effectsPool;

    RandomDistributor distributor = new RandomDistributor(16);
    FastList<int> heroesSet = new FastList<int>();

    /// <summary>
    /// False until Run has filled the set, and again once PopHeroWithIndex has removed every entry.
    /// </summary>
    public bool CanSpawn {
      get {
        return (heroesSet.Count > 0);
      }
    }

    /// <summary>
    /// Largest HeroesHero.Radius among the pool prefabs, worked out in Init; it stays 0 if the pool
    /// has no prefabs.
    /// </summary>
    float maxRadius;
    protected float MaxRadius {
      get {
        return maxRadius;
      }
    }

    HeroesController controller;
    protected HeroesController Controller {
      get {
        return controller;
      }
    }

    /// <summary>
    /// Gives subclasses the list itself, not a copy, so changes made through it change what
    /// CanSpawn and the pick methods see.
    /// </summary>
    protected FastList<int> HeroesSet {
      get {
        return this.heroesSet;
      }
    }

    public virtual void Init(HeroesController controller) {
      this.controller = controller;

      maxRadius = 0f;
      foreach (Transform prefab in heroesPool.prefabs) {
        float radius = prefab.GetComponent<HeroesHero>().Radius;
        if (radius > maxRadius) {
          maxRadius = radius;
        }
      }
    }

    //change inner index and return new prefab index
    protected int PickHero(int typeIndex) {
      // IndexOf finds the first slot that holds typeIndex; without a match the method returns -1
      // and leaves the set alone. Example: with set [2,0,1], PickHero(0) puts a random value from
      // 0 to PrefabsCount-1 into slot 1, and that value may repeat one already in the set.
      int targetIndex = heroesSet.IndexOf(typeIndex);
      if (targetIndex < 0) {
        return -1;
      }

      int prefabsIndex = UnityEngine.Random.Range(0, heroesPool.PrefabsCount);
      heroesSet[targetIndex] = prefabsIndex;
      return prefabsIndex;
    }

    protected int PickHeroAtPosition(int positionIndex) {
      // No bounds check is made, so positionIndex must already lie inside the set.
      int prefabsIndex = UnityEngine.Random.Range(0, heroesPool.PrefabsCount);
      heroesSet[positionIndex] = prefabsIndex;
      return prefabsIndex;
    }

    //return poped hero
    protected HeroesHero PopHeroWithIndex(int typeIndex) {
      // Removes the first slot holding typeIndex, then spawns the pool prefab at that same number,
      // so a type number is used directly as a prefab index here, and typeIndex must be in the
      // set.
      int targetIndex = heroesSet.IndexOf(typeIndex);
      heroesSet.RemoveAt(targetIndex);
      return heroesPool.Spawn<HeroesHero>(typeIndex);
    }

    /// <summary>
    /// With null the set is rebuilt from every pool prefab; otherwise the caller's list is kept by
    /// reference, so later picks and pops change the caller's list as well.
    /// </summary>
    public virtual void Run(FastList<int> heroesSet = null) {
      if (heroesSet == null) {
        this.heroesSet.Clear();
        List<HeroesHero> tmp = new List<HeroesHero>();
        foreach (Transform prefab in heroesPool.prefabs) {
          tmp.Add(prefab.GetComponent<HeroesHero>());
        }
        // Sorts by costEnergy, cheapest first; List.Sort is not stable, so heroes with equal cost
        // can come out in either order.
        tmp.Sort((x, y) => {
          return x.costEnergy.CompareTo(y.costEnergy);
        });

        foreach (HeroesHero hero in tmp) {
          // Stores the hero's heroType as an int, not its position in the pool.
          this.heroesSet.Add((int)hero.heroType);
        }
      }
      else {
        this.heroesSet = heroesSet;
      }
    }

    public virtual void Clean() { }
    public virtual void DeltaUpdate(float deltaTime) { }
    public virtual void Pause() { }
    public virtual void Resume() { }
    public virtual void OnCogTaskFinished(CogTaskKind kind, double score, System.Action onCanReleasePause) { }
  }

  public class HeroesBaseTreasuresSpawner : MonoBehaviour {
    /// <summary>
    /// Initial capacity of 30 loots.
    /// </summary>
    protected FastList<HeroesLoot> lootsList = new FastList<HeroesLoot>(30);
    protected HeroesTrackController[] tracks;
    protected HeroesLootPrefabs lootPrefabs;
    protected IHeroesCallbacks callbacks;
    protected IAudioProvider audioProvider;

    public virtual void Init(HeroesTrackController[] tracks, HeroesLootPrefabs lootPrefabs, IHeroesCallbacks callbacks, IAudioProvider audioProvider) {
      this.tracks = tracks;
      this.lootPrefabs = lootPrefabs;
      this.callbacks = callbacks;
      this.audioProvider = audioProvider;
    }

    public virtual void Run() {

    }

    /// <summary>
    /// Each live loot is recycled back to its pool before the list is emptied.
    /// </summary>
    public virtual void Clean() {
      foreach (HeroesLoot loot in lootsList) {
        loot.Recycle();
      }
      lootsList.Clear();
    }

    public struct LootAtPath {
      public LootKind kind;
      public int pathIndex;
      public int sectionIndex;
    }

    /// <summary>
    /// The base returns null; only subclasses build a list.
    /// </summary>
    public virtual FastList<LootAtPath> GetLootsNowOwned(HeroSide side) {
      return null;
    }

    public virtual void DeltaUpdate(float deltaTime) {
      UpdateExisting(deltaTime);
    }

    public void UpdateExisting(float deltaTime) {
      //update existing
      bool needsCleanUp = false;
      // Removal waits until after this loop, so the list is never changed while it is being
      // enumerated.
      foreach (HeroesLoot loot in lootsList) {
        if (!loot.ToDelete) {
          loot.DeltaUpdate(deltaTime);
        }
        // Checked again after the update so that a loot flagged by its own DeltaUpdate gets
        // WillRemove in the same frame.
        if (loot.ToDelete) {
          needsCleanUp = true;
          WillRemove(loot);
        }
      }
      if (needsCleanUp) {
        lootsList.RemoveAll(loot => loot.ToDelete);
      }
    }

    protected virtual void WillRemove(HeroesLoot loot) {

    }
  }

  public class HeroesConstantTreasuresSpawner : HeroesBaseTreasuresSpawner {
    [Header("Timings")]
    public float respawnTime = 5f;

    [Header("Content")]
    public LootKind lootKind = LootKind.TreasureLarge;

    const int c_NumSides = 2;
    /// <summary>
    /// One timer per track and side; -1 means idle, and a value of 0 or more counts up toward
    /// respawnTime.
    /// </summary>
    float[,] timers;

    FastList<LootAtPath> lootsOwnedList;

    public override void Init(HeroesTrackController[] tracks, HeroesLootPrefabs lootPrefabs, IHeroesCallbacks callbacks, IAudioProvider audioProvider) {
      // Allocated before base.Init, while ResetTimers needs the tracks field that base.Init sets,
      // so this order must stay.
      timers = new float[tracks.Length, c_NumSides];
      base.Init(tracks, lootPrefabs, callbacks, audioProvider);

      // Created only once, sized by the track count of the first Init.
      if (lootsOwnedList == null) {
        lootsOwnedList = new FastList<LootAtPath>(tracks.Length);
      }

      ResetTimers();
    }

    int treasureMax;
    public int TreasureMax {
      get { return treasureMax; }
    }

    public override void Run() {
      base.Run();

      // Example: crystalsLevelMax 3 gives 2, while 0 gives -1, which stops Player treasures in
      // Spawn.
      treasureMax = callbacks.GetCurrentLevel().crystalsLevelMax - 1;

      InitialSpawn();
    }
    public override FastList<LootAtPath> GetLootsNowOwned(HeroSide side) {
      // The same list is reused, so a returned result is overwritten by the next call.
      lootsOwnedList.Clear();
      foreach (HeroesLoot loot in lootsList) {
        if (loot.Side == side) {
          if (loot.Kind.IsTreasure()) {
            lootsOwnedList.Add(new LootAtPath() { kind = loot.Kind, pathIndex = loot.Path.PathIndex, sectionIndex = loot.SectionIndex });
          }
        }
      }
      return lootsOwnedList;
    }

    void InitialSpawn() {
      foreach (HeroesTrackController track in tracks) {
        Spawn(track.path, HeroSide.Player, true);
        Spawn(track.path, HeroSide.Enemy, true);
      }
    }

    public override void Clean() {
      base.Clean();
      ResetTimers();
    }

    void ResetTimers() {
      for (int i = 0; i < tracks.Length; i++) {
        for (int j = 0; j < c_NumSides; j++) {
          timers[i, j] = -1f;
        }
      }
    }

    public void Spawn(HeroesPath path, HeroSide side, bool instant) {
      // Only Player spawns are blocked by a negative treasureMax; Enemy treasures still spawn.
      if ((side == HeroSide.Player) && (treasureMax < 0)) {
        return;
      }
      // Always takes prefab 0 of rootsPool; lootKind then sets what it becomes.
      HeroesLoot loot = lootPrefabs.rootsPool.Spawn<HeroesLoot>(0);
      loot.SpawnAtCave(this.lootKind, side, path, lootPrefabs, this.audioProvider, treasureMax, instant);

      lootsList.Add(loot);
    }

    public override void DeltaUpdate(float deltaTime) {
      for (int i = 0; i < tracks.Length; i++) {
        for (int j = 0; j < c_NumSides; j++) {
          float timer = timers[i, j];
          // Example: respawnTime 5, timer 4.9 plus 0.2 gives 5.1, so one treasure spawns and the
          // timer goes back to idle at -1.
          if (timer >= 0f) {
            timer += deltaTime;
            if (timer >= respawnTime) {
              HeroesPath path = tracks[i].path;
              // The column number is cast to HeroSide, so column j belongs to the side whose value
              // is j.
              HeroSide side = (HeroSide)j;
              Spawn(path, side, false);
              timer = -1f;
            }
            timers[i, j] = timer;
          }
        }
      }

      // Runs after the timers, so a timer that WillRemove starts during this call begins counting
      // on the next frame.
      base.DeltaUpdate(deltaTime);
    }

    protected override void WillRemove(HeroesLoot loot) {
      base.WillRemove(loot);

      // Only Enemy loots start a timer; its row is the loot's path index and its column is the
      // loot's SectionIndex.
      if (loot.Side == HeroSide.Enemy) {
        timers[loot.Path.PathIndex, loot.SectionIndex] = 0f;
      }
    }
  }

}
