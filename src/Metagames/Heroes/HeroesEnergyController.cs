/*
 * Tracks an energy pool that DeltaUpdate refills in fixed steps up to energyLimit. Callers spend
 * it with TakeEnergy and top it up with AddEnergy, and each change is pushed to the meter
 * animator. Run must be called first to set the starting energy, which by default lies above the
 * limit.
 */
using UnityEngine;

namespace Galtenor.Metagames.Heroes
{
  public class HeroesEnergyController : MonoBehaviour
  {
    [Header("Values")]
    public float energyLimit = 50f;
    public float energyAtStart = 150f;

    [Header("Recover")]
    public float energyRecoverAmount = 10f;
    public float energyRecoverDuration = 1f;

    [Header("Overcharge")]
    public bool bonusCanOvercharge;
    public bool bonusOverchargeLimitAtStart = true;

    [Header("References")]
    public HeroesEnergyMeterAnimator animator;

    private float currentEnergy;

    private float recoverTimer;

    public float CurrentEnergy
    {
      get{ return currentEnergy; }
    }

    public void Init()
    {
    }

    public void Run()
    {
      currentEnergy = energyAtStart;

      recoverTimer = 0f;

      animator.Init(currentEnergy, energyLimit, energyAtStart);
    }

    public void Run(float energyLimit, float energyAtStart)
    {
      this.energyLimit = energyLimit;
      this.energyAtStart = energyAtStart;

      Run();
    }

    public void Clean()
    {
      // Clean does not update the meter.
      currentEnergy = 0;

      recoverTimer = 0;
    }

    private void UpdateVisuals()
    {
      animator.EnergyChanged(currentEnergy);
    }

    public bool HasEnoughEnergy(float amount)
    {
      return currentEnergy >= amount;
    }

    public bool TakeEnergy(float amount)
    {
      // Never spends partially: if the amount exceeds the current energy, nothing changes and
      // false is returned.
      if (currentEnergy >= amount)
      {
        currentEnergy -= amount;
        UpdateVisuals();
        return true;
      }

      return false;
    }

    public void AddEnergy(float amount)
    {
      currentEnergy += amount;

      // Without overcharge, the cap is energyLimit, which also cuts energy already above it. With
      // overcharge, the cap is energyAtStart, or there is none when bonusOverchargeLimitAtStart is
      // off. With limit 50, start 150 and energy 40, adding 20 gives 50 or 60.
      if (!bonusCanOvercharge)
      {
        if (currentEnergy > energyLimit)
        {
          currentEnergy = energyLimit;
        }
      }
      else if (bonusOverchargeLimitAtStart && currentEnergy > energyAtStart)
      {
        currentEnergy = energyAtStart;
      }

      UpdateVisuals();
    }

    private void RecoverEnergy()
    {
      // Only energy below the limit recovers, so a starting value above the limit must be spent
      // down before any refill.
      if (currentEnergy < energyLimit)
      {
        currentEnergy += energyRecoverAmount;

        if (currentEnergy > energyLimit)
        {
          currentEnergy = energyLimit;
        }

        UpdateVisuals();
      }
    }

    public void DeltaUpdate(float deltaTime)
    {
      recoverTimer += deltaTime;

      if (recoverTimer >= energyRecoverDuration)
      {
        // Subtracting keeps the leftover time, but only one step is recovered per call: a
        // deltaTime of 2.5 with duration 1 recovers once now and leaves 1.5.
        recoverTimer -= energyRecoverDuration;

        RecoverEnergy();
      }

      animator.DeltaUpdate(deltaTime);
    }
  }
}
