/*
 * Weapon button that wraps a SimpleButton and raises its click, hover and leave events again as
 * WeaponBtn events, so listeners receive the weapon button instead of the raw button. Subclasses
 * can override the protected handlers or the empty cooldown, interactable and selected hooks.
 */
using Galtenor.UI;
using UnityEngine;
using Galtenor.Engine.CogTasks;

namespace Galtenor.Metagames.Spaceship {
	public class WeaponBtn : MonoBehaviour {
		public delegate void WeaponBtnHandler(WeaponBtn weaponBtn);
			
		public event WeaponBtnHandler Click;
		public event WeaponBtnHandler Over;
		public event WeaponBtnHandler Out;
			
		[Header("WeaponBtn")]
		public CogTaskKind cogTaskKind;
		
		public BaseWeapon weapon;
		
		public SimpleButton button;
		public CanvasGroup hintPopupGroup;
		
		protected virtual void Awake() {
			// The handlers below recover the WeaponBtn from Context, so this assignment must come
			// first; button has to be set before Awake runs.
			button.Context = this;
			
			button.Click += HandleClick_int;
			button.Over += HandleOver_int;
			button.Out += HandleOut_int;
		}
		
		protected virtual void HandleClick(WeaponBtn weaponBtn) {
			if ( Click != null ) {
				Click(weaponBtn);
			}
		}
		
		protected virtual void HandleOver(WeaponBtn weaponBtn) {
			if ( Over != null ) {
				Over(weaponBtn);
			}
		}
		
		protected virtual void HandleOut(WeaponBtn weaponBtn) {
			if ( Out != null ) {
				Out(weaponBtn);
			}
		}
		
		private void HandleClick_int(SimpleButton simpleBtn) {
			// The as cast gives null if Context has since been set to something else, and that
			// null is passed on to listeners.
			WeaponBtn weaponBtn = simpleBtn.Context as WeaponBtn;
			HandleClick(weaponBtn);
		}
		
		private void HandleOver_int(SimpleButton simpleBtn) {
			WeaponBtn weaponBtn = simpleBtn.Context as WeaponBtn;
			HandleOver(weaponBtn);
		}
		
		private void HandleOut_int(SimpleButton simpleBtn) {
			WeaponBtn weaponBtn = simpleBtn.Context as WeaponBtn;
			HandleOut(weaponBtn);
		}
		
		public virtual void SetCooldown(float cooldown) {}
		
		public virtual void SetInteractable(bool interactible) {}
		
		public virtual void SetSelected(bool selected) {}
	}
	
}
