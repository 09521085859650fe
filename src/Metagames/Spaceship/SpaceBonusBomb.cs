/*
 * Bomb bonus. On activation it flies from its slot to a point near the enemies, then draws a line
 * to each enemy while its hit effect ramps up. Finally it recycles itself and damages every enemy
 * by a random share of that enemy's armor. Its own three-state machine runs inside the base
 * class's Activated state.
 */
using Galtenor.Engine.CogTasks;
using System.Collections.Generic;
using UnityEngine;

namespace Galtenor.Metagames.Spaceship {
  public class SpaceBonusBomb : SpaceBonus {
    [Header("Kind: Bomb")]
    [Tooltip("Damage of bomb is calculated as % of enemy total armor")]
    public Vector2 bombDamageFactor = new Vector2(0.25f, 0.5f);
    [Tooltip("Armor factor (see HealthPointsValue)")]
    public float bombArmorFactor = 1.0f;
    public float moveToPositionDuration = 1.5f;
    public float blowDuration = 1.5f;

    public ParticleSystem particlesExplosion;

    [Header("Damage")]
    public int damagePercentsMin = 25;
    public int damagePercentsMax = 50;

    private enum State {
      Idle,
      FlyingToPosition,
      BlowingUp
    }

    private State state;
    private Vector3 startPoint;
    private Vector3 controlPoint;
    private Vector3 targetPoint;
    private FastList<LineRenderer> lineRenderers = new FastList<LineRenderer>();
    private float timer;
    private FastList<EnemyDesc> tempEnemiesList = new FastList<EnemyDesc>();

    /// <summary>
    /// The flight follows a quadratic curve from the current position to the chosen point, with a
    /// random control point between them.
    /// </summary>
    protected override void ActivateBonus(Vector3 nearEnemiesPosition) {
      base.ActivateBonus(nearEnemiesPosition);

      startPoint = transform.position;
      targetPoint = nearEnemiesPosition;
      controlPoint = MathExtensions.RandomPointBetween(startPoint, targetPoint, 0.5f, 0.5f);

      particlesActivate.Play();

      timer = 0;
      state = State.FlyingToPosition;

      audioProvider.PlayAudio("BonusBomb");
    }

    protected override void UpdateActivated() {
      // Idle means no bomb sequence is running, either before activation or after BlowUpFinished.
      if (state == State.Idle)
        return;

      timer += Time.deltaTime;

      switch (state) {
        case State.FlyingToPosition:
          float t = Mathf.Clamp01(timer / moveToPositionDuration);
          float tt = SpawnCurve.Evaluate(t);
          this.transform.position = MathExtensions.BiSpline(startPoint, controlPoint, targetPoint, tt);
          // Arrival starts the blast phase with a fresh timer and line renderers.
          if (timer >= moveToPositionDuration) {
            timer = 0;
            state = State.BlowingUp;

            PrepareBlowing();

            particlesExplosion.Play();
          }
          break; // switch

        case State.BlowingUp:
          UpdateLineRenderers();
          // _Hit rises linearly from 0 to 1 over blowDuration.
          t = Mathf.Clamp01(timer / blowDuration);
          SetHit(t);
          if (timer >= blowDuration) {
            state = State.Idle;
            BlowUpFinished();
          }
          break; // switch
      }
    }    

    /// <summary>
    /// Returns the line renderers to the effects pool and recycles the bomb before dealing damage.
    /// </summary>
    private void BlowUpFinished() {
      foreach (var r in this.lineRenderers)
        this.EffectsPool.Recycle(r);
      this.lineRenderers.Clear();

      BonusActivityFinished(true);

      // Integer Random.Range excludes its maximum, so 25 and 50 give a share from 0.25 to 0.49. At
      // 0.30, an enemy with armor 200 takes 60.
      float damagePercents = 0.01f * Random.Range(damagePercentsMin, damagePercentsMax);

      // Loops over a snapshot taken before any damage is dealt, sending each enemy its own
      // DamageEvent tagged with the Bomb kind.
      tempEnemiesList.AddRange(Spaceship.enemySpawner.Enemies);
      foreach (var enemyDesc in tempEnemiesList) {
        EnemyShip ship = enemyDesc.Ship;
        int damage = Mathf.RoundToInt(damagePercents * ship.armor);
        DamageEvent de = new DamageEvent(new EnemyId[] { enemyDesc.Id }, damage, damage, 1.0f, CogTaskKind.Unknown, SpaceBonusKind.Bomb);
        Spaceship.DealDamageToEnemies(de);
      }
      tempEnemiesList.Clear();
    }

    private void PrepareBlowing() {
      // Takes one renderer per enemy present when the blast starts, from effects pool prefab 0.
      this.EffectsPool.Spawn(0, this.Spaceship.enemySpawner.Enemies.Count, lineRenderers);

      foreach (var r in this.lineRenderers)
        r.enabled = true;

      UpdateLineRenderers();
    }

    private void UpdateLineRenderers() {
      var enemies = Spaceship.enemySpawner.Enemies;
      int index = 0;
      foreach (var r in this.lineRenderers) {
        // If the enemy list gets shorter than the renderer list, surplus renderers are hidden.
        // Each remaining renderer runs from the blast point to its enemy.
        if (index >= enemies.Count) {
          r.enabled = false;
          continue;
        }

        var enemy = enemies[index];
        r.SetPosition(0, this.targetPoint);
        r.SetPosition(1, enemy.Transform.position);
        index++;
      }
    }

    public override SpaceBonusKind Kind { get { return SpaceBonusKind.Bomb; } }
  }

}
