/*
 * Animates enemies coming out of a wormhole. On enter, each enemy from the spaceship controller's
 * spawner is moved to the wormhole and shrunk to initialScale, and its start and end local
 * positions are stored. TimingDistributor splits Duration into overlapping per-enemy windows. Each
 * update lerps an enemy's position and scale along the curve within its window, and snaps it to
 * the end once the window finishes. PlaySpawning must supply the controller before playing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galtenor.Tools;
using UnityEngine;

namespace Galtenor.Metagames.Spaceship
{
	public class EnemySpawningAnimator : Galtenor.Animations.SimpleAnimator
	{
		[Header("EnemySpawningAnimator")]
		public Transform wormhole;
		public ParticleSystem spawnFlareParticles;
		public Vector3 initialScale = new Vector3(0.05f, 0.05f, 0.05f);
		/// <summary>
		/// Overlap between neighbouring enemies' windows, passed to DistributeOverlapped; the
		/// inspector caps it at 0.9.
		/// </summary>
		[Range(0,0.9f)]public float overlapFactor = 0.75f;
		public AnimationCurve curve = AnimationCurve.EaseInOut(0, 0, 1, 1);

		private SpaceshipController spaceshipController;
		
		private List<Transform> enemies = new List<Transform>(32);
		private List<KeyValuePair<Vector3, Vector3>> positions = new List<KeyValuePair<Vector3, Vector3>>(32);
		private TimingDistributor timings = new TimingDistributor(16);

		public void PlaySpawning(SpaceshipController spaceshipController, Action onComplete)
		{
			this.spaceshipController = spaceshipController;
			Play(onComplete);
		}

		protected override void OnEnter()
		{
			enemies.Clear();
			foreach (EnemyDesc desc in spaceshipController.enemySpawner.Enemies)
			{
				enemies.Add(desc.Transform);
			}

			Vector3 wormholePosition = wormhole.position;
			
			positions.Clear();
			foreach (var enemy in enemies)
			{
				Vector3 localPosition = enemy.localPosition;
				enemy.position = wormholePosition;
				// Read after the move, this is the wormhole point in the parent's local space, so
				// the lerp runs in local space.
				Vector3 initialPosition = enemy.localPosition;
				positions.Add(new KeyValuePair<Vector3, Vector3>(initialPosition, localPosition));
				enemy.localScale = initialScale;
			}
			
			timings.DistributeOverlapped(enemies.Count, overlapFactor, Duration);
			spawnFlareParticles.Play();
		}

		public override void Pause()
		{
			base.Pause();
			if (spawnFlareParticles.isPlaying)
				spawnFlareParticles.Pause();
		}

		public override void Resume()
		{
			base.Resume();
			// Particles resume only if they are paused, so a stopped system stays stopped.
			if (spawnFlareParticles.isPaused)
				spawnFlareParticles.Play();
		}

		protected override void OnExit()
		{
		}

		protected override void OnUpdate(float progress)
		{
			for (int i = 0; i < enemies.Count; ++i)
			{
				var enemy = enemies[i];
				if (enemy == null)
					continue;

				TimingDistributor.State state;
				float segment = timings.ProgressFor(i, Timer, out state);
				
				var path = this.positions[i];
				
				switch (state)
				{
				case TimingDistributor.State.Running:
					float alpha = curve.Evaluate(segment);
					enemy.localPosition = Vector3.Lerp(path.Key, path.Value, alpha);
					enemy.localScale = Vector3.Lerp(initialScale, Vector3.one, alpha);
					break;
				case TimingDistributor.State.Finished:
					enemy.localPosition = path.Value;
					enemy.localScale = Vector3.one;
					// Nulling the slot marks the enemy done so later updates skip it, while
					// positions keeps its indices aligned.
					enemies[i] = null;
					break;
				}
			}
		}
	}
}
