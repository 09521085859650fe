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

	}

}
