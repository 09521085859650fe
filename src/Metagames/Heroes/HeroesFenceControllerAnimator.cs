/*
 * Plays short particle effects next to the fence: a heal effect that stays where it starts and a
 * fly effect that travels along an arc to an end point. Init must be called before anything else,
 * because it stores the prefab pool, the parent controller and the fly callback, and it creates
 * both lists. The Start methods spawn a particle system from the pool and add an Animation record.
 * DeltaUpdate then moves each record forward in time, finishes it once its time runs out and fires
 * its callback. Particles of finished records are put back in the pool at the start of the next
 * DeltaUpdate, or by Clean.
 */
using UnityEngine;
using System;
using Galtenor.Tools;
using System.Collections.Generic;

namespace Galtenor.Metagames.Heroes {
	/// <summary>
	/// This class is used for hero fence controller animations and particle assigning.
	/// 
	/// All stuff is predefined in 'effectsPool' variable of prefab object that was Init'ed
	/// in editor mode.
	/// 
	/// So it's all just copypase with supplying some params.
	/// </summary>
	public class HeroesFenceControllerAnimator : MonoBehaviour {
		/// <summary>
		/// These values are cast straight to pool indices by GetEffectIndex, so Heal spawns pool
		/// entry 1 and Fly spawns entry 2.
		/// </summary>
		public enum HeroesFenceEffect {
			None = -1,
			Heal = 1,
			Fly = 2
		}
		
		[Header("Heal Animation")]
		public float healDuration = 2f;

		[Header("Fly Animation")]
		public float flyDuration = 3f;

		private PrefabsPool effectsPool;
		private HeroesFenceController fenceController;

		/// <summary>
		/// Holds the state of one running effect. Only fly records get a track and a completion
		/// callback; heal records keep track -1 and a null callback.
		/// </summary>
		private class Animation {
			public HeroesFenceEffect Effect = HeroesFenceEffect.None;
			public int track = -1;
			public Vector3 startPos;
			public Vector3 endPos;
			public Vector3 centerPos;
			public ParticleSystem particles;
			public float currentTime;
			public float maxTime;
			public Action<int> animationComplete;
		}

		private FastList<Animation> animations;
		/// <summary>
		/// Holds finished records whose particles stay visible for one more frame. They are
		/// recycled at the start of the next DeltaUpdate.
		/// </summary>
		private FastList<Animation> toRemove;

		private Action<int> flyAnimationComplete;

		public void Init(HeroesFenceController fenceController, PrefabsPool effectsPool, Action<int> flyAnimationComplete) {
			this.effectsPool = effectsPool;
			this.fenceController = fenceController;

			animations = new FastList<Animation>();
			toRemove = new FastList<Animation>();

			this.flyAnimationComplete = flyAnimationComplete;
		}

		public void StartFlyAnimation(Vector3 startpos, Vector3 endPos, int track) {
			Animation animation = new Animation();
			animation.startPos = startpos;
			animation.endPos = endPos;
			// The arc's control point is the midpoint raised 8 units. For example, start (0,0,0)
			// and end (10,0,0) give a center of (5,8,0), which BiSpline uses as the peak of the
			// path.
			Vector3 centerPos = Vector3.Lerp(startpos, endPos, 0.5f);
			centerPos.y += 8f;
			animation.centerPos = centerPos;
			animation.currentTime = 0f;
			animation.Effect = HeroesFenceEffect.Fly;
			animation.particles = AssignEffect(HeroesFenceEffect.Fly);
			// The particle is already parented by AssignEffect; this sets its world position to
			// the start point.
			animation.particles.transform.position = startpos;
			animation.maxTime = flyDuration;
			animation.track = track;
			animation.animationComplete = flyAnimationComplete;

			animations.Add(animation);
		}

		public void StartHealAnimation(Vector3 startpos) {
			Animation animation = new Animation();
			animation.startPos = startpos;
			// Heal never moves, so its end equals its start. It gets no track and no callback.
			animation.endPos = startpos;
			animation.currentTime = 0f;
			animation.Effect = HeroesFenceEffect.Heal;
			animation.particles = AssignEffect(HeroesFenceEffect.Heal);
			animation.particles.transform.position = startpos;
			animation.maxTime = healDuration;

			animations.Add(animation);
		}

		/// <summary>
		/// Recycles particles in both the pending and the active lists, then empties both.
		/// Animations still running are dropped without their callbacks.
		/// </summary>
		public void Clean() {
			foreach (Animation animation in toRemove) {
				RecycleEffectParticles(animation.particles);
			}

			foreach (Animation animation in animations) {
				RecycleEffectParticles(animation.particles);
			}

			toRemove.Clear();
			animations.Clear();
		}

		public void DeltaUpdate(float deltaTime) {
			if (toRemove.Count > 0) {
				foreach (Animation animation in toRemove) {
					RecycleEffectParticles(animation.particles);
				}

				toRemove.Clear();
			}

			int maxIndex = animations.Count;
			// Walks the list from the back, so RemoveAt(i) only shifts entries that were already
			// visited this frame.
			for (int i = maxIndex - 1; i >= 0; i--) {
				Animation animation = animations[i];
				animation.currentTime += deltaTime;
				// For example, a flyDuration of 3 and a currentTime of 1.5 give a progress of 0.5,
				// the top of the arc.
				float progress = Mathf.Clamp01(animation.currentTime / animation.maxTime);

				if (animation.Effect == HeroesFenceEffect.Fly) {
					animation.particles.transform.position = MathExtensions.BiSpline(animation.startPos, animation.centerPos, animation.endPos, progress);
				}

				// The callback runs while the loop is still going. An animation it starts is
				// appended past index i, so it is not updated until the next frame.
				if (animation.currentTime >= animation.maxTime) {
					animations.RemoveAt(i);

					if (animation.animationComplete != null) {
						animation.animationComplete(animation.track);
					}

					toRemove.Add(animation);
				}
			}
		}

		private ParticleSystem AssignEffect(HeroesFenceEffect effect) {
			ParticleSystem ps = effectsPool.Spawn<ParticleSystem>(GetEffectIndex(effect));
			// With worldPositionStays false the particle takes the controller's transform as its
			// local frame. The callers then set its world position.
			ps.transform.SetParent(fenceController.transform, false);
			ps.Play();
			return ps;
		}

		private int GetEffectIndex(HeroesFenceEffect effect) {
			return (int)effect;
		}

		private void RecycleEffectParticles(ParticleSystem ps) {
			// Records with no particle are skipped.
			if (ps == null) {
				return;
			}

			ps.Stop();
			ps.Clear();

			effectsPool.Recycle(ps);
		}

	}
}
