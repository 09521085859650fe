/*
 * Pooled enemy projectile that flies from the firing position to a target over incomingTime
 * seconds, eased by a curve, then deals its damage and recycles itself. Fire arms it and sets
 * enabled, which lets Update drive the flight.
 */
using System;
using UnityEngine;

namespace Galtenor.Metagames.Spaceship {
	
	
	public class RocketWeapon : EnemyWeapon {
		public float incomingTime = 3;
		
		public AnimationCurve curve = AnimationCurve.EaseInOut(0, 0, 1, 1);
		
		private Vector3 sourcePosition;
		
		private IFireTarget target;
		private Int32 damage;
		
		private Transform targetTransform;
		
		private float timer = 0;
		
		public override void Fire(Transform source, IFireTarget target, Int32 damage) {
			sourcePosition = source.position;
			
			this.target = target;
			this.targetTransform = target.GetTarget();
			this.damage = damage;
			
			timer = 0;
			// Enabling the component is what starts Update, and resetting the timer here makes a
			// reused rocket fly its full course again.
			enabled = true;
			
			transform.position = sourcePosition;
			transform.LookAt(targetTransform);
		}
		
		private void Update() {
			timer += Time.deltaTime;
			float progress = timer / incomingTime;
			
			if ( progress < 1 ) {
				float value = curve.Evaluate(progress);
				
				// It aims at the target's current position every frame, so the rocket follows a
				// moving target. For example, 1.5 of 3 seconds with the default curve gives 0.5,
				// which is halfway.
				Vector3 position = Vector3.Lerp(sourcePosition, targetTransform.position, value);
				transform.position = position;
				transform.LookAt(targetTransform);
			} else {
				KaBoom();
			}
		}
		
		private void KaBoom() {
			target.DealDamage(damage);
			SelfRecycle();
		}
	}
}
