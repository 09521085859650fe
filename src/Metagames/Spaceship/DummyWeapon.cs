/*
 * Placeholder weapon that shows or hides instantly and runs the completion callback right away.
 */
using System;
using Galtenor.Tools;
using UnityEngine;

namespace Galtenor.Metagames.Spaceship {
	
	
	
	public class DummyWeapon : BaseWeapon {
		public override void Show(Action onComplete) {
			gameObject.SetActive(true);
			if ( onComplete != null ) {
				onComplete();
			}
		}
			
		public override void Hide(Action onComplete) {
			gameObject.SetActive(false);
			
			if ( onComplete != null ) {
				onComplete();
			}
		}
	}
}
