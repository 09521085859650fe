using UnityEngine;

namespace Galtenor.Tools {
	public static class ParticlesExtensions {

		public static void TryPause(this ParticleSystem particles) {
			if(particles.isPlaying) {
				particles.Pause();
			}
		}

		/// <summary>
		/// Only a paused system resumes. A stopped one is not restarted.
		/// </summary>
		public static void TryResume(this ParticleSystem particles) {
			if(particles.isPaused) {
				particles.Play();
			}
		}

		public static void Play(this ParticleSystem[] particles) {
			foreach (var ps in particles) {
				ps.Play();
			}
		}

		/// <summary>
		/// With clear, the particles already emitted are removed too.
		/// </summary>
		public static void Stop(this ParticleSystem[] particles, bool clear = false) {
			foreach (var ps in particles) {
				ps.Stop();
				if (clear) {
					ps.Clear();
				}
			}
		}

		public static void SetColor(this ParticleSystem[] particles, Color color) {
			foreach (var ps in particles) {
				ps.startColor = color;
			}
		}

		/// <summary>
		/// Keeps each system's start size, for SetScale.
		/// </summary>
		public static void StoreSizes(this ParticleSystem[] particles, ref float[] sizes) {
			sizes = new float[particles.Length];
			for (int i = 0; i < particles.Length; i++) {
				sizes[i] = particles[i].startSize;
			}
		}

		/// <summary>
		/// Sets each start size to the stored one times scale.
		/// </summary>
		public static void SetScale(this ParticleSystem[] particles, float scale, float[] sizes) {
			for (int i = 0; i < particles.Length; i++) {
				particles[i].startSize = sizes[i] * scale;
			}
		}

	}

}
