/*
 * Runs one recyclable hero unit that walks along a track path, holds a path cell, fights in melee
 * and at range, collects loot and takes damage. Init must run before any per-frame call: it binds
 * the track, puts the hero at its side's start coordinate, resets all combat state and claims the
 * start cell. The caller then drives each frame. Move shifts the coordinate by a signed step and
 * repositions the hero. Figth and NoFight run a melee state machine whose damage the caller
 * collects through PopDamageToDeal. ProcessRangeAttack and CancelRangeAttack cycle warm-up and
 * cool-down and fire through the track. Stats are scaled by powerFactor, interpolated by
 * ScoreFactor, and multiplied by the track's ability-provider factors.
 */
using Galtenor.Engine.Audio;
using Galtenor.Extensions;
using Galtenor.Tools;
using UnityEngine;

namespace Galtenor.Metagames.Heroes {
  public class HeroesHero : Recyclable {

    [Header("References")]
    public Transform heroRoot;
    public Transform rangeFireSource, rangeFireDest;
    public HeroesHeroAnimator animator;
    public AudioSpeaker speaker;
    public HeroSelectionButton heroButton;

    [Header("Body")]
    public float baseRadius = 0.6f;
    /// <summary>
    /// Init sets Weight between these two by ScoreFactor, so a ScoreFactor of 0.5 gives 150.
    /// </summary>
    public float minWeight = 100f, maxWeight = 200f;

    [Header("Runtime options")]
    public HeroSide side;
    [Header("Speed")]
    [Tooltip("Speed on friendly cell")]
    public float speedFriendlyCell = 1f;
    [Tooltip("Speed on enemy or neutral cell")]
    public float speedEnemyCell = 1f;
    [Header("Health")]
    public float initialHealth = 100f;
    public float armor = 0f;
    [Header("Melee Attack")]
    public float damageMeleeMin = 10f;
    public float damageMeleeMax = 10f;
    public float damageMeleeScatter = 2f;
    public float damageMeleeCooldown = 2f;
    /// <summary>
    /// Hit points within one melee cycle. animProgress is the fraction of damageMeleeCooldown at
    /// which a hit lands. damageWeight is that hit's share of the cycle's damage, relative to the
    /// sum of all weights.
    /// </summary>
    public MeleeAttackTiming[] meleeTimings = new[]{MeleeAttackTiming.Default};
    /// <summary>
    /// Seconds before each hit that its sound starts. Awake turns this into each timing's
    /// soundProgress.
    /// </summary>
    public float meleeAttackSoundPredelay = 0.1f;
    [Header("Melee Attack Warmup")]
    public float meleeWarmupRandomTimeMax = 0.2f;
    public float meleeWarmupEnemyBase = 0.35f;
    public float meleeWarmupPlayerBase = 0.1f;
    [Header("Range Attack")]
    public float damageRangeMin = 0f;
    public float damageRangeMax = 0f;
    /// <summary>
    /// When this is zero or less, CanDoRangeAttach always returns false.
    /// </summary>
    public float damageRangeDistance = 2f;
    public float damageRangeScatter = 2f;
    /// <summary>
    /// A full range cycle is rangeWeaponWarmup followed by damageRangeCooldown minus that warm-up.
    /// With 2 and 0.5, the shot fires 0.5s in and the next warm-up starts 1.5s later.
    /// </summary>
    public float damageRangeCooldown = 2f;
    public int rangeWeaponIndex = 0;
    [Header("Range Attack Props")]
    public float rangeWeaponWarmup = 0.5f;
    [Header("Loot")]
    public float lootPowerMin = 1f;
    public float lootPowerMax = 1f;
    public float lootTime = 2f;
    [Header("Crystals")]
    public int crystalDamage=1;

    [Header("Rewards")]
    public float killReward = 10f;


    [Header("Debug")]
    public bool movingFriendlyCell;
    public float movingSpeedFactor;

    // ------------------------ //

    public bool HasJustBreakBarrier { get { return hasJustBreakBarrier; } }

    public Transform MyTransform { get { return myTransform; } }
    public float ScoreFactor { get; private set; }
    public float PowerFactor { get { return powerFactor; } }
    public float Coordinate { get { return coordinate; } }
    public float CurrentSpeed { get; set; }
    public float Speed { get { return GetActualSpeed(); } }
    public int CellIndex { get { return cellIndex; } }
    public PathCellOwner CellOwner { get; set; }
    /// <summary>
    /// Hero weight for collide push force calc.
    /// </summary>
    public float PushForce { get { return Weight; } }
    /// <summary>
    /// Hero weight.
    /// </summary>
    public float Weight { get; private set; }
    /// <summary>
    /// Collision radius.
    /// </summary>
    public float Radius { get; private set; }
    public bool MeleeFighting { get; private set; }
    public bool RangeFighting { get; private set; }
    public bool HasDied { get; private set; }
    public HeroesHero WhoKilledMe { get; private set; }
    public float HealthPoints { get { return healthPoints; } }

    public enum HeroTypeName{Zipsy, Anu, Shedu}
    [Header("Type")]
    public HeroTypeName heroType = HeroTypeName.Anu;
    public int selfType = 1;            // 1,2,4 degrees
    public int weakerType = 1;           // 0,1,2,4... 2^N degrees
    public float weakerDamageFactor = 1f;

    // ------------------------ //
    // Cost Balance Params
    [Header("Cost")]
    public float costEnergy = 50;

    /// <summary>
    /// Base stats times powerFactor. For example, damageMeleeMin 10 with powerFactor 1.5 gives 15.
    /// </summary>
    public float MeleeMinPowered { get { return damageMeleeMin * powerFactor; } }
    public float MeleeMaxPowered { get { return damageMeleeMax * powerFactor; } }
    public float MeleeScatterPowered { get { return damageMeleeScatter * powerFactor; } }
    public float RangeMinPowered { get { return damageRangeMin * powerFactor; } }
    public float RangeMaxPowered { get { return damageRangeMax * powerFactor; } }
    public float RangeScatterPowered { get { return damageRangeScatter * powerFactor; } }
    public float InitHealthPowered { get { return initialHealth * powerFactor; } }
    public float ArmorPowered { get { return armor * powerFactor; } }

    // Select Params
    [Header("Select params")]
    public float meleeAttackPercent = 1f;
    public float rangeAttackPercent = 1f;
    public float landSpeedPercent = 1f;

    public int KillCount { get; set; }

    #region Private Definitions

    [System.Serializable]
    public struct MeleeAttackTiming{
      public float animProgress;
      public float damageWeight;

      /// <summary>
      /// Not serialized, so Awake recomputes it from animProgress on every instance.
      /// </summary>
      [System.NonSerialized]
      public float soundProgress;

      /// <summary>
      /// A single hit at 30% of the cycle carrying all of the cycle's damage.
      /// </summary>
      public static MeleeAttackTiming Default{
        get { return new MeleeAttackTiming(){
            animProgress = 0.3f,
            damageWeight = 1
          };
        }
      }
    }

    enum MeleeFightState{
      Idle,
      Warmup,
      Attacking
    }

    private enum RangeAttackState{
      Idle,
      WarmUp,
      CoolDown
    }

    #endregion

    #region Private Fields
    private Transform myTransform;
    private HeroesTrackController track;
    private float coordinate;
    private int cellIndex;

    private MeleeFightState meleeFightState;
    /// <summary>
    /// meleeFightSlowPokeTime is the warm-up length, rolled each time the state leaves Idle.
    /// </summary>
    private float meleeFightTimer, meleeFightSlowPokeTime;
    /// <summary>
    /// Sum of all damageWeight values from Awake. DealDamage divides by it so the hits of one cycle
    /// add up to meleeCurrentDamage.
    /// </summary>
    private float meleeWeightSum;

    /// <summary>
    /// Next meleeTimings entry to process in the current cycle. -1 before the first swing.
    /// </summary>
    private int meleeTimingIndex;
    private float meleeCurrentDamage;
    /// <summary>
    /// Set once a timing's sound has started, so each hit triggers its sound and effect only once.
    /// </summary>
    private bool meleeSoundPlaying;

    private RangeAttackState rangeAttackState;
    private float rangeAttackTimer;

    /// <summary>
    /// Melee damage piles up here until PopDamageToDeal drains it.
    /// </summary>
    private float damageToDeal;
    private float healthPoints;

    /// <summary>
    /// The sign of the previous step lets Move spot a change of direction and switch walk
    /// animations.
    /// </summary>
    private float prevStep;
    private float prevSpeed;

    private HeroesLoot lootBeingCollected;
    /// <summary>
    /// -1 when idle, 0 when BeginCollectLoot starts a collection.
    /// </summary>
    private float lootCollectionTimer = -1;
    private float powerFactor=1;

    /// <summary>
    /// Set when fence loot finishes collecting. Only Init clears it.
    /// </summary>
    private bool hasJustBreakBarrier;

    private IAudioProvider audioProvider;

    #endregion

    /// <summary>
    /// For each timing, converts hit time to sound time in the cycle's fractional units. With
    /// animProgress 0.3, cooldown 2 and predelay 0.1: 0.6s minus 0.1s is 0.5s, which gives
    /// soundProgress 0.25. A predelay longer than the hit time gives a negative value, so the sound
    /// starts at the cycle's beginning.
    /// </summary>
    void Awake() {
      meleeWeightSum = 0;
      for(var i=0; i<meleeTimings.Length; ++i) {
        var timing = meleeTimings[i];
        meleeWeightSum += timing.damageWeight;
        var timeFromCooldown = timing.animProgress * damageMeleeCooldown;
        var soundTimeFromCooldown = timeFromCooldown - meleeAttackSoundPredelay;
        timing.soundProgress = soundTimeFromCooldown / damageMeleeCooldown;
        // timing is a copy of the struct, so it must be written back to the array.
        meleeTimings[i] = timing;
      }
    }

    public void Init(HeroesTrackController track,
      PrefabsPool effectsPool,
      HeroInfoPanelsController infoPanelsController,
      HeroSide side,
      float scoreFactor,
      float powerFactor,
      float scale,
      IAudioProvider audioProvider){

      KillCount = 0;
      this.audioProvider = audioProvider;
      ScoreFactor = scoreFactor;
      this.powerFactor = powerFactor;
      this.side = side;
      myTransform = transform;
      this.track = track;
      // Start coordinate and cell come from the side, so player and enemy begin at opposite ends.
      coordinate = this.side.InitialCoordinate(track.path);
      cellIndex = this.side.InitialCellIndex(track.path);
      CellOwner = track.path.ownage[cellIndex];
      Weight = CalcScoreFactor(minWeight, maxWeight);
      Radius = baseRadius * scale;

      // -1 marks that no melee timing is in progress yet.
      meleeTimingIndex = -1;
      meleeSoundPlaying = false;
      meleeFightState = MeleeFightState.Idle;
      damageToDeal = 0;
      healthPoints = InitHealthPowered;
      prevStep = 0;
      prevSpeed = 0;

      MeleeFighting = false;
      RangeFighting = false;
      HasDied = false;
      WhoKilledMe = null;
      lootCollectionTimer = -1;
      lootBeingCollected = null;

      hasJustBreakBarrier = false;

      heroButton.Init(infoPanelsController);
      animator.Init(this, effectsPool, scale, audioProvider);
      // -1 as the old cell claims the start cell without releasing any, the reverse of
      // ReleaseCell.
      track.path.ReOccupy(-1, cellIndex);
      // Places the transform and may move occupancy if the coordinate maps to a different cell.
      UpdateTransform();
    }

    public void Pause() {
      animator.Pause();
    }

    public void Resume() {
      animator.Resume();
    }

    /// <summary>
    /// Calculates field value based on min, max and score factor.
    /// </summary>
    public float CalcScoreFactor(float min, float max){
      // Linear interpolation that is not clamped. ScoreFactor 0 gives min, 1 gives max, and values
      // outside that range extrapolate.
      return min + (max - min) * ScoreFactor;
    }

    public void Recycle(){
      heroButton.HandleRecycled();
      SelfRecycle();
    }

    /// <summary>
    /// Call each frame while collecting. Once the timer reaches lootTime, the loot is handed to
    /// OnLootCollected.
    /// </summary>
    public void CollectLoot(float deltaTime) {
      // count loot timer and wait loot time
      lootCollectionTimer += deltaTime;
      if(lootCollectionTimer >= lootTime) {
        // Collection state is cleared before the loot is handled.
        var loot = lootBeingCollected;
        lootBeingCollected = null;
        lootCollectionTimer = -1;
        OnLootCollected(loot);
      }
    }

    public void BeginCollectLoot(HeroesLoot loot) {
      lootCollectionTimer = 0;
      lootBeingCollected = loot;
      loot.Collect();
      animator.Loot();
    }

    private void OnLootCollected(HeroesLoot loot) {
      bool heroWalkForward = true;
      if (loot.IsFence)
      {
        // When DowngradeTreasure returns true, the hero does not own or take the fence loot.
        heroWalkForward = !loot.DowngradeTreasure(crystalDamage);
        loot.HeroCollector = null;
        hasJustBreakBarrier = true;
      }

      if(heroWalkForward) {
        loot.Own();
        TakeLoot(loot);
      }
    }

    /// <summary>
    /// Treasure capture factor is the power-up factor times the interpolated loot power times the
    /// health fraction. For example, 1.2 × 1 × (50/100) gives 0.6. Other loot keeps a factor of 1.
    /// </summary>
    public void TakeLoot(HeroesLoot loot){
      float captureFactor = 1;
      if (loot.Kind.IsTreasure()) { // Loot symbols
        var power = track.GetAbilityProvider(side).GetValues(LootKind.PowerupLootPower).factor;
        captureFactor *= power;
        captureFactor *= CalcScoreFactor(lootPowerMin, lootPowerMax);
        captureFactor *= healthPoints / InitHealthPowered;

        audioProvider.PlayAudio("crystal_harvest", loot.speaker);
      } else {
        audioProvider.PlayAudio("bonus_harvest", loot.speaker);
      }

      track.GetAbilityProvider(side).CaptureAbility(loot, loot.Path.PathIndex, captureFactor);
    }

    private void ReleaseCell(){
      // Moving from cellIndex to -1 frees the hero's cell.
      track.path.ReOccupy(cellIndex,-1);
    }

    public void DoInvade() {
      ReleaseCell();
      animator.Hide();
      DetachInfoPanel();
    }

    /// <summary>
    /// Has the same effects as DoInvade.
    /// </summary>
    public void DoDisrupt() {
      ReleaseCell();
      animator.Hide();
      DetachInfoPanel();
    }

    private void DetachInfoPanel() {
      if(heroButton.InfoPanel != null) {
        heroButton.InfoPanel.Detach();
      }
    }

    /// <summary>
    /// Returns true only when the hero survives the hit. Returns false if the hero was already dead
    /// or this hit killed it.
    /// </summary>
    public bool TakeDamage(HeroesHero damageDealerHero, float damage, bool fromBullet = false){
      if (HasDied) return false;
      healthPoints -= damage;

      if(heroButton.InfoPanel != null) {
        heroButton.InfoPanel.UpdateStats();
      }


      if(fromBullet) {
        animator.PlayHitRangeEffect(damageDealerHero.heroType);
      }

      if(healthPoints <= 0) {
        //died
        HasDied = true;
        animator.Die();
        ReleaseCell();
        // Records the killer after the cell is freed, so later code can read WhoKilledMe.
        WhoKilledMe = damageDealerHero;
        DetachInfoPanel();
        return false;
      } else {

        animator.TakeDamage();
        return true;
      }
    }

    /// <summary>
    /// Returns the accumulated melee damage and zeroes it, so each hit is delivered exactly once.
    /// </summary>
    public float PopDamageToDeal(){
      var result = damageToDeal;
      damageToDeal = 0;
      return result;
    }

    public void Animate(float deltaTime){
      animator.Animate(deltaTime);
    }

    public bool CanDoRangeAttach(){
      if (damageRangeDistance <= 0 || animator.IsStateAnimating) return false;

      return true;
    }

    /// <summary>
    /// The timer advances before the switch. Idle goes straight into warm-up, which resets the
    /// timer.
    /// </summary>
    public void ProcessRangeAttack(HeroesHero victim, float deltaTime) {
      RangeFighting = true;
      rangeAttackTimer += deltaTime;
      switch (rangeAttackState){
        case RangeAttackState.Idle:
          WarmUpRangeAttack();
        break;
        case RangeAttackState.WarmUp:
          if (rangeAttackTimer >= rangeWeaponWarmup){
            CastRangeAttack(victim);
          }
        break;
        case RangeAttackState.CoolDown:
          if (rangeAttackTimer >= (damageRangeCooldown - rangeWeaponWarmup)){
            WarmUpRangeAttack();
          }
        break;
      }
    }

    /// <summary>
    /// Acts only if a range cycle is running, stopping its animation and returning to Idle.
    /// </summary>
    public void CancelRangeAttack(){
      if (rangeAttackState != RangeAttackState.Idle){
        RangeFighting = false;
        rangeAttackState = RangeAttackState.Idle;
        rangeAttackTimer = 0;
        animator.StopRangeAttack();
      }
    }

    private void WarmUpRangeAttack(){
      rangeAttackTimer = 0;
      rangeAttackState = RangeAttackState.WarmUp;
      animator.AttackRange(rangeWeaponWarmup);
      animator.PlayAttackRangeEffect();
    }

    private void CastRangeAttack(HeroesHero victim){
      rangeAttackTimer = 0;
      rangeAttackState = RangeAttackState.CoolDown;
      animator.CooldownRange(damageRangeCooldown - rangeWeaponWarmup);
      // Damage is interpolated by ScoreFactor, randomly scattered, scaled by the damage power-up,
      // then fired through the track.
      var baseDamage = CalcScoreFactor(RangeMinPowered, RangeMaxPowered);
      var dmg = MathExtensions.RandomScattered(baseDamage, RangeScatterPowered);
      dmg *= track.GetAbilityProvider(side).GetValues(LootKind.PowerupDamage).factor;
      track.RangeFire(rangeWeaponIndex, dmg, this, victim);
    }

    /// <summary>
    /// Same base as CalcDamage but without random scatter, giving a steady value.
    /// </summary>
    public float GetCurrentDamage() {
      var baseDamage = CalcScoreFactor(MeleeMinPowered, MeleeMaxPowered);
      baseDamage *= track.GetAbilityProvider(side).GetValues(LootKind.PowerupDamage).factor;
      return baseDamage;
    }

    /// <summary>
    /// Skipped entirely while the animator is busy. Otherwise the frame is cut into 0.01s steps so
    /// several state changes within one frame happen in order. A deltaTime of 0.035 runs three
    /// steps of 0.01 and one of about 0.005.
    /// </summary>
    public void Figth(float deltaTime){
      if (animator.IsStateAnimating){
        return;
      }

      MeleeFighting = true;

      var dt = deltaTime;
      // sub-stepping
      for(;dt >= 0.01f; dt -= 0.01f) {
        FightStep(0.01f);
      }
      // remainder
      if(dt >  0) {
        FightStep(dt);
      }
    }

    private void FightStep(float deltaTime){
      meleeFightTimer += deltaTime;
      switch(meleeFightState) {
        case MeleeFightState.Idle:
          meleeCurrentDamage = 0;
          meleeFightTimer = 0;
          // Enemies and players use different base warm-ups before the first swing.
          meleeFightSlowPokeTime = side == HeroSide.Enemy ? meleeWarmupEnemyBase : meleeWarmupPlayerBase;
          meleeFightSlowPokeTime += UnityEngine.Random.Range(0, meleeWarmupRandomTimeMax);
          meleeFightState = MeleeFightState.Warmup;
        break;
        case MeleeFightState.Warmup:
          if(meleeFightTimer >= meleeFightSlowPokeTime) {
            // The first swing starts its animation from offset 0 and rolls this cycle's damage.
            animator.AttackMelee(0, damageMeleeCooldown);
            meleeTimingIndex = 0;
            meleeFightTimer = 0;
            meleeFightState = MeleeFightState.Attacking;
            CalcDamage();
          }
        break;
        case MeleeFightState.Attacking:
          UpdateMeleeAttacking();
        break;
      }
    }

    private void CalcDamage(){
      var baseDamage = CalcScoreFactor(MeleeMinPowered, MeleeMaxPowered);
      var dmg = MathExtensions.RandomScattered(baseDamage, MeleeScatterPowered);
      meleeCurrentDamage = dmg * track.GetAbilityProvider(side).GetValues(LootKind.PowerupDamage).factor;
    }

    /// <summary>
    /// When the timer passes the cooldown, the cycle wraps and carries over the excess time,
    /// restarts the timings, resumes the animation at that offset and rolls new damage. The loop
    /// then handles every timing passed in this step, firing sound at soundProgress and damage at
    /// animProgress. It stops at the first timing not yet reached.
    /// </summary>
    private void UpdateMeleeAttacking() {
      if(meleeFightTimer >= damageMeleeCooldown) {
        meleeFightTimer -= damageMeleeCooldown;
        meleeTimingIndex = 0;

        animator.AttackMelee(meleeFightTimer, damageMeleeCooldown);

        CalcDamage();
      }
      var progress = meleeFightTimer / damageMeleeCooldown;

      // damage/sound
      while(meleeTimingIndex < meleeTimings.Length) {
        var timing = meleeTimings[meleeTimingIndex];
        if(!meleeSoundPlaying && progress >= timing.soundProgress) {
          meleeSoundPlaying = true;
          animator.PlayAttackMeleeSound();
          animator.PlayAttackMeleeEffect(meleeTimingIndex);
        }

        if(progress >= timing.animProgress) {
          var weight = meleeTimings[meleeTimingIndex].damageWeight;
          DealDamage(weight);
          meleeTimingIndex++;
          meleeSoundPlaying = false;
        } else {
          break;
        }
      }
    }

    private void DealDamage(float weight) {
      // Each hit gets its weight's share of the cycle's damage. Weights 1 and 3 with 20 damage
      // deal 5 and 15.
      var factor = weight / meleeWeightSum;
      damageToDeal += meleeCurrentDamage * factor;
    }

    /// <summary>
    /// Resets only when fighting, so the next Figth starts a fresh warm-up.
    /// </summary>
    public void NoFight(float deltaTime){
      if (meleeFightState != MeleeFightState.Idle){
        MeleeFighting = false;
        meleeFightState = MeleeFightState.Idle;

        animator.StopFightingMelee();
      }
    }

    /// <summary>
    /// Speed is zero while the animator is busy. The friendly speed applies only when the cell
    /// owner matches the side, so neutral cells use speedEnemyCell. The result is then multiplied
    /// by the move-speed power-up.
    /// </summary>
    private float GetActualSpeed() {
      // cannot walk while animate
      if(animator.IsStateAnimating) {
        return 0;
      }

      float result;
      if ((side == HeroSide.Player && CellOwner == PathCellOwner.Player) ||
        (side == HeroSide.Enemy && CellOwner == PathCellOwner.Enemy)){
        result = speedFriendlyCell;
        movingFriendlyCell = true;
      } else {
        result = speedEnemyCell;
        movingFriendlyCell = false;
      }
      // apply speed player power buff
      var speedTalent = track.GetAbilityProvider(side).GetValues(LootKind.PowerupMoveSpeed).factor;
      result *= speedTalent;
      movingSpeedFactor = speedTalent;
      return result;
    }

    public bool Move(float step){

      // Walk animations switch only out of melee and only when the step's sign changes.
      if(meleeFightState == MeleeFightState.Idle) {
        if(prevStep <= 0 && step > 0) {
          //forward anim end play
          animator.WalkForward(CurrentSpeed);
        } else if(prevStep >= 0 && step < 0) {
          animator.WalkBack(CurrentSpeed);
        }
      }

      prevStep = step;

      if(prevSpeed != CurrentSpeed) {
        animator.SetWalkSpeed(CurrentSpeed);
        prevSpeed = CurrentSpeed;
      }

      // Player coordinates rise and enemy coordinates fall, so both sides advance toward each
      // other.
      switch (side){
        case HeroSide.Enemy: coordinate -= step; break;
        case HeroSide.Player: coordinate += step; break;
      }

      return UpdateTransform();
    }

    /// <summary>
    /// Occupancy moves when the path reports a new cell index. The returned flag is the path's own
    /// cellChanged result, not that index comparison.
    /// </summary>
    private bool UpdateTransform(){
      Vector3 pos;
      Quaternion rot;
      int newCellIndex;
      bool cellChanged =  track.path.GetTransform(coordinate, side, out pos, out rot, out newCellIndex);
      if (cellIndex != newCellIndex){
        track.path.ReOccupy(cellIndex, newCellIndex);
        cellIndex = newCellIndex;
      }

      myTransform.position = pos;
      myTransform.rotation = rot;

      return cellChanged;
    }

    void OnDrawGizmosSelected() {
      // Editor-only outline of the collision radius.
      GizmosExtensions.DrawWiredCircleXZ(transform.position, Radius);
    }
  }
}
