/*
 * Base behaviour for a collectible space bonus, driven by a per-frame state machine. The
 * controller takes it from a pool and calls Init, which binds a GUI slot and starts Appearing: the
 * bonus grows and flies along a curve to the slot. Floating then shows the slot button. A click
 * calls Activate, which hands control to the subclass's ActivateBonus and UpdateActivated until
 * that code calls BonusActivityFinished. A bonus left unused times out into Disappearing. Both
 * exits free the controller's slot through BonusDisappear, and the bonus ends up recycled and
 * Idle, which disables Update.
 */
using Galtenor.Analytics;
using UnityEngine;

namespace Galtenor.Metagames.Spaceship {
  public abstract class SpaceBonus : MonoBehaviour {
    [Header("Naming")]
    public string bonusHintName;
    public float affectDuration;
    [Header("Params")]
    public float presenceDuration = 10;
    public float disappearParticlesStopTiming = 1.0f;
    [Header("Particles")]
    public ParticleSystem particlesIdle;
    public ParticleSystem particlesActivate;
    [Header("Renderer")]
    public Renderer renderer;

    [Header("Analytics")]
    public EventDesc analyticsSpawnEvent;
    public EventDesc analyticsActivateEvent;

    protected enum BonusState {
      Idle,
      Appearing,
      Floating,
      Disappearing,
      Activated
    }

    private BonusState baseState;
    private Galtenor.Tools.PrefabsPool effectsPool;
    private SpaceshipController spaceship;
    private AnimationCurve spawnCurve;
    private float spawnTime;
    private float baseTimer;
    private Vector3 spawnPosition;
    private Vector3 walkthroughPosition;
    private Vector3 targetPosition;
    /// <summary>
    /// Start and end scale for spawning and despawning.
    /// </summary>
    private Vector3 minScale = Vec3.UniformScale(0.01f);    
    /// <summary>
    /// Set once disappearParticlesStopTiming has passed in Disappearing; recycling waits for it.
    /// </summary>
    private bool particlesDisappearStopped;
    private int idHit;
    private MaterialPropertyBlock mpb;
    private ParticleSystem[] particlesIdleAll;
    private SpaceBonusSlot bonusSlot;

    protected BonusState BaseState { get { return baseState; } }
    protected Galtenor.Tools.PrefabsPool EffectsPool { get { return effectsPool; } }
    protected SpaceshipController Spaceship { get { return spaceship; } }
    protected Vector3 SpawnPosition { get { return spawnPosition; } }
    protected Vector3 WalkthroughPosition { get { return walkthroughPosition; } }
    protected Vector3 TargetPosition { get { return targetPosition; } }
    protected AnimationCurve SpawnCurve { get { return spawnCurve; } }

    public int SlotIndex { get; private set; }
    public abstract SpaceBonusKind Kind { get; }

    protected Galtenor.Engine.Audio.IAudioProvider audioProvider { get { return spaceship; } }

    /// <summary>
    /// Sets _Hit through a property block, so the value belongs to this renderer and is not written
    /// into the shared material. GetComponentsInChildren also returns particlesIdle itself.
    /// </summary>
    protected virtual void Awake() {
      idHit = Shader.PropertyToID("_Hit");
      mpb = new MaterialPropertyBlock();
      mpb.SetFloat(this.idHit, 0f);
      this.renderer.SetPropertyBlock(this.mpb);
      particlesIdleAll = particlesIdle.GetComponentsInChildren<ParticleSystem>();
    }

    /// <summary>
    /// Resets every per-spawn value, because pooled instances are reused. The flight curve's
    /// control point lies between the spawn point and the slot position.
    /// </summary>
    public virtual void Init(SpaceshipController spaceship, Galtenor.Tools.PrefabsPool effectsPool, SpaceBonusSlot bonusSlot, Vector3 spawnPosition, AnimationCurve spawnCurve, float spawnTime, int slotIndex) {
      SlotIndex = slotIndex;
      this.spaceship = spaceship;
      this.effectsPool = effectsPool;
      this.bonusSlot = bonusSlot;
      this.spawnCurve = spawnCurve;
      this.spawnTime = spawnTime;
      this.spawnPosition = spawnPosition;
      targetPosition = bonusSlot.GetSlotPosition();
      walkthroughPosition = MathExtensions.RandomPointBetween(spawnPosition, targetPosition, 0.5f, 0.5f);
      transform.position = spawnPosition;
      transform.localScale = minScale;
      baseTimer = 0.0f;
      baseState = BonusState.Appearing;
      enabled = true;

      particlesActivate.Clear();
      particlesActivate.Stop();
      particlesIdle.Clear();
      particlesIdle.Play();

      SetHit(0);

      renderer.enabled = true;

      bonusSlot.Init(this);
    }

    public void Activate() {
      if (!CanActivate())
        return;

      // Only a Floating bonus reacts, so clicks while it is appearing, disappearing or already
      // activated do nothing. The target is a random entry of nearEnemiesPositions; the integer
      // Random.Range excludes its upper bound, so the index is always valid.
      switch (baseState) {
        case BonusState.Floating:
          int index = Random.Range(0, spaceship.bonusesController.nearEnemiesPositions.Length);
          Vector3 p = spaceship.bonusesController.nearEnemiesPositions[index].position;
          ActivateBonus(p);
          analyticsActivateEvent.Report();
          break; // switch
      }
    }

    protected void SetHit(float hit) {
      mpb.SetFloat(this.idHit, hit);
      this.renderer.SetPropertyBlock(this.mpb);
    }

    /// <summary>
    /// Subclasses call this first. It hides and disables the slot button so the bonus cannot be
    /// clicked twice, and they must later call BonusActivityFinished.
    /// </summary>
    protected virtual void ActivateBonus(Vector3 nearEnemiesPosition) {
      baseState = BonusState.Activated;
      bonusSlot.Hide();
      bonusSlot.SetButtonEnabled(false);
    }

    /// <summary>
    /// Throws unless the bonus is Activated. With disappearImmediate it is recycled at once;
    /// otherwise it plays the shrinking Disappearing phase. In both cases the controller frees the
    /// slot and the counter.
    /// </summary>
    protected void BonusActivityFinished(bool disappearImmediate) {
      if (baseState != BonusState.Activated)
        throw new System.InvalidOperationException();

      if (disappearImmediate) {
        baseState = BonusState.Idle;
        spaceship.bonusesController.bonusesPool.Recycle(this);
      }
      else {
        baseState = BonusState.Disappearing;
        baseTimer = 0;
      }

      spaceship.bonusesController.BonusDisappear(this);
    }    

    protected virtual void UpdateActivated() {
    }

    /// <summary>
    /// Activation is blocked while the spaceship is Idle, in SpawnPredelay, Spawning or GameOver.
    /// </summary>
    protected virtual bool CanActivate() {
      switch (spaceship.GetState()) {
        case SpaceshipController.State.Idle:
        case SpaceshipController.State.SpawnPredelay:
        case SpaceshipController.State.Spawning:
        case SpaceshipController.State.GameOver:
          return false;
      }

      return true;
    }

    /// <summary>
    /// Scale and position use the same curve value, so growth and flight stay in step. Example:
    /// spawnTime 2 and baseTimer 1 give t 0.5, and the default EaseInOut curve maps that to 0.5,
    /// halfway along the path.
    /// </summary>
    private void UpdateAppearing() {
      float t = Mathf.Clamp01(baseTimer / this.spawnTime);
      float tt = this.spawnCurve.Evaluate(t);
      transform.localScale = Vector3.Lerp(this.minScale, Vector3.one, tt);
      transform.position = MathExtensions.BiSpline(this.spawnPosition, this.walkthroughPosition, this.targetPosition, tt);

      if (baseTimer >= this.spawnTime) {
        baseState = BonusState.Floating;
        baseTimer = 0;

        bonusSlot.Show();
        bonusSlot.SetButtonEnabled(true);
      }
    }

    /// <summary>
    /// The controller frees the slot now, not when the shrinking finishes.
    /// </summary>
    private void UpdateFloating() {
      if (baseTimer > presenceDuration) {
        particlesDisappearStopped = false;
        foreach (var p in particlesIdleAll) {
          p.Stop();
        }
        baseState = BonusState.Disappearing;
        baseTimer = 0;
        spaceship.bonusesController.BonusDisappear(this);

        bonusSlot.SetButtonEnabled(false);
        bonusSlot.Hide();
      }
    }

    private void UpdateDisappearing() {
      if (baseTimer >= disappearParticlesStopTiming)
        particlesDisappearStopped = true;

      // Runs the appear curve backwards: with spawnTime 2, baseTimer 0.5 gives t 0.75, so the
      // bonus shrinks as time passes.
      float t = 1 - Mathf.Clamp01(baseTimer / this.spawnTime);
      float tt = this.spawnCurve.Evaluate(t);
      transform.localScale = Vector3.Lerp(this.minScale, Vector3.one, tt);
      // Recycles only once both disappearParticlesStopTiming and spawnTime have passed.
      if (particlesDisappearStopped) {
        if (baseTimer > spawnTime) {
          baseState = BonusState.Idle;
          spaceship.bonusesController.bonusesPool.Recycle(this);
        }
      }
    }

    protected virtual void Update() {
      baseTimer += Time.deltaTime;

      switch (baseState) {
        case BonusState.Idle:
          this.enabled = false;
          return;

        case BonusState.Appearing:
          UpdateAppearing();
          break; // switch

        case BonusState.Floating:
          UpdateFloating();
          break; // switch

        case BonusState.Disappearing:
          UpdateDisappearing();
          break; // switch

        case BonusState.Activated:
          UpdateActivated();
          break; // switch
      }
    }
  } // SpaceBonus

}
