/*
 * Runs the wave-start sequence. PlaySpawning stores the ship, shows the wave number one-based
 * (wave 0 reads "1"), hides every enemy, then plays the sequence with the ship's
 * OnSpawningComplete as the finish callback. When the sequence reaches an EnemySpawningAnimator,
 * enemies are re-enabled with the appear sound and that animator drives the spawn.
 */
using Galtenor.Animations;
using UnityEngine;
using UnityEngine.UI;

namespace Galtenor.Metagames.Spaceship
{
	public class EnemySpawningSequence : SimpleSequence
	{
		[Space(10)]
		public Text		WaveTitleText;
		SpaceshipController Spaceship;
		
		public void PlaySpawning(SpaceshipController spaceship, int wave)
		{
			Spaceship = spaceship;
			
			WaveTitleText.text = string.Format("{0}", wave + 1);
			
			EnemiesSetActive(false);
			
			Play(spaceship.OnSpawningComplete);
		}

		protected override void PlayAnimation(SimpleAnimator animation)
		{
			var enemyAnimation = animation as EnemySpawningAnimator;
			if (enemyAnimation != null)
			{
				Spaceship.PlayEnemyAppearsAudio();
				EnemiesSetActive(true);
				enemyAnimation.PlaySpawning(Spaceship, OnAnimationComplete);
				return;
			}
			
			base.PlayAnimation(animation);
		}

		void EnemiesSetActive(bool val)
		{
			foreach(var enemy in Spaceship.enemySpawner.Enemies)
				enemy.GameObject.SetActive(val);
		}
	}
}
