/*
 * Draws a two-point laser line from one position to another. When a particle effect is assigned,
 * it plays that effect and slides it from the start point to the end point over FXTime seconds.
 * StopShooting clears the line and stops the effect and its movement.
 */
using System.Collections;
using UnityEngine;

namespace Galtenor.Metagames.Spaceship {
	
	
	
	public class AnimatedLaser : MonoBehaviour {
		public LineRenderer Renderer;
	
		public ParticleSystem ShootFX;
		
		public float FXTime = 0.2f;
	
		private IEnumerator FXRoutine;
	
		private WaitForEndOfFrame waitEndOfFrame;
		
		private void Awake() {
			waitEndOfFrame = new WaitForEndOfFrame();
		}
		
		public void StartShooting(Vector3 from, Vector3 to) {
			Renderer.SetVertexCount(2);
			Renderer.SetPosition(0, from);
			Renderer.SetPosition(1, to);
			
			if ( ShootFX == null ) {
				return;
			}
			
			FXRoutine = MoveFX(from, to);
			StartCoroutine(FXRoutine);
			
			ShootFX.Play();
		}
		
		public void StopShooting() {
			Renderer.SetVertexCount(0);
			
			if ( ShootFX == null ) {
				return;
			}
			
			ShootFX.Stop();
			
			if ( FXRoutine != null ) {
				StopCoroutine(FXRoutine);
			}
		}
		
		/// <summary>
		/// Lerp clamps its factor, so the last frame puts the effect exactly on the end point. An
		/// FXTime of zero or less skips the loop entirely.
		/// </summary>
		private IEnumerator MoveFX(Vector3 from, Vector3 to) {
			float elapsed = 0;
			while ( elapsed < FXTime ) {
				elapsed += Time.deltaTime;
				
				ShootFX.transform.position = Vector3.Lerp(from, to, elapsed / FXTime);
	
				yield return waitEndOfFrame;
			}
		}
	}
}
