/*
 * Mirrors the player's shield and armor on two HealthHitAnimator bars plus shield-sphere and
 * particle effects. Reset takes starting values from the ship. TakeDamage plays hit effects, or
 * destroy effects when a value falls from positive to zero or below. SetHP animates only
 * increases. prevShield and prevArmor hold the last values seen so these transitions can be
 * detected.
 */
using UnityEngine;
using UnityEngine.UI;
using Galtenor.Animations;

namespace Galtenor.Metagames.Spaceship
{
	public class PlayerDamageAnimations : MonoBehaviour
	{
		[Header("Shield")]
		public HealthHitAnimator   	shieldHealthAnimator;
		public MaterialFloatAnimator shieldSphereAnimator;
		public ParticleSystem		shieldHitParticles;
		public ParticleSystem		shieldDestroyParticles;
		public Text					shieldAmountText;
		
		[Header("Armor")]
		public HealthHitAnimator   	armorHealthAnimator;
		public ParticleSystem		armorHitParticles;
		public ParticleSystem		armorDestroyParticles;
		public Text					armorAmountText;
		
		
		//to handle a sudden change of hp
		SpaceshipController 	spaceship;
		int						prevShield;
		int						prevArmor;

		public void Reset(SpaceshipController spaceship)
		{
			this.spaceship		= spaceship;
			this.prevShield		= spaceship.InitialShields;
			this.prevArmor		= spaceship.InitialArmor;
			
			shieldHealthAnimator.Reset(spaceship.InitialShields);
			armorHealthAnimator.Reset(spaceship.InitialArmor);
			
			shieldSphereAnimator.SetRenderersEnabled(true);
		}
		
		public void ResetShields(int shields)
		{
			prevShield = shields;
			shieldHealthAnimator.AnimateToValue(shields);
			
			shieldSphereAnimator.SetRenderersEnabled(true);
		}
		
		public void SetHP(int shields, int armor)
		{
			// Drops are ignored here. Only a rise, such as 0 to 50, refills the bar and shows the
			// sphere again after OnShieldsLost hid it.
			if (prevShield < shields)
			{
				shieldHealthAnimator.AnimateToValue(shields);
				shieldSphereAnimator.SetRenderersEnabled(true);
			}
			
			if (prevArmor < armor)
				armorHealthAnimator.AnimateToValue(armor);
			
			prevShield = shields;
			prevArmor = armor;
		}
		
		
		void OnShieldsLost()
		{
			shieldDestroyParticles.Play();
			shieldSphereAnimator.SetRenderersEnabled(false);
		}
		
		public void TakeDamage(int shield, int armor)
		{
			if (shield > 0)
			{
				shieldHealthAnimator.AnimateToValue(shield);
				shieldSphereAnimator.Play(null);
				shieldHitParticles.Play();
			}
			else if (prevShield > 0 && shield <= 0)
			{
				// The sphere is hidden only once its animation completes, through the
				// OnShieldsLost callback.
				shieldSphereAnimator.Play(OnShieldsLost);
				shieldHealthAnimator.AnimateToValue(0);
			}
			
			// Updated before the armor checks, which read only the passed values and prevArmor.
			prevShield = shield;
			
			//armor damage is being taken only when shields are down
			if (shield <= 0 && armor > 0)
			{
				armorHealthAnimator.AnimateToValue(armor);
				armorHitParticles.Play();
			}
			else if (prevArmor > 0 && armor <= 0)
			{
				armorDestroyParticles.Play();
				armorHealthAnimator.AnimateToValue(0);
			}
			
			prevArmor = armor;
		}
	}
}
