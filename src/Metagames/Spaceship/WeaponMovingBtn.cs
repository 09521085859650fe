/*
 * Passes interactability on only when the button is a MovingButton; other button types ignore the
 * call.
 */
using Galtenor.UI;
using UnityEngine;

namespace Galtenor.Metagames.Spaceship {
	public class WeaponMovingBtn : WeaponBtn {
	
		public override void SetInteractable(bool interactible) {
			MovingButton mButton = button as MovingButton;
			if ( mButton != null ) {
				mButton.IsInteractable = interactible;
			}
		}
	}
	
}
