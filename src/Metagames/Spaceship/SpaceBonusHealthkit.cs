/*
 * Health kit bonus. On activation it stops the idle particles, plays the activate effect, starts
 * the normal fade-out and adds the configured shields and armor to the spaceship.
 */
using UnityEngine;

namespace Galtenor.Metagames.Spaceship {
  public class SpaceBonusHealthkit : SpaceBonus {
    [Header("Kind: HealthKit")]
    public int healthkitShieldsIncrease = 500;
    public int healthkitArmorIncrease;

    public override SpaceBonusKind Kind { get { return SpaceBonusKind.HealthKit; } }

    protected override void ActivateBonus(Vector3 nearEnemiesPosition) {
      base.ActivateBonus(nearEnemiesPosition);
      particlesIdle.Stop();
      particlesActivate.Play();
      BonusActivityFinished(false);
      Apply();

      audioProvider.PlayAudio("BonusHealth");
    }

    private void Apply() {
      this.Spaceship.AddHealth(healthkitShieldsIncrease, healthkitArmorIncrease);
    }
  }
}
