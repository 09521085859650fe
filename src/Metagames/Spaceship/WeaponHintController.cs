/*
 * A timed state machine drives the hint popup for weapon buttons. Hovering waits appearPredelay
 * seconds, then fades the popup in over appearDuration. Leaving fades it out over hideDuration.
 * Hovering another button during a fade stores it in btnNext, and it shows once the current popup
 * is hidden. Forced hints skip the delay and ignore hover events. Init must set the WeaponSelector
 * first.
 */
using Galtenor.Engine.CogTasks;
using UnityEngine;

namespace Galtenor.Metagames.Spaceship {
	public class WeaponHintController : MonoBehaviour {
		private WeaponSelector weaponSelector;
		
		private State state;
		
		private float timer;
		
		private WeaponBtn btnCurrent;
		private WeaponBtn btnNext;
		
		public float appearPredelay = 1.5f;
		public float appearDuration = 0.5f;
		public float hideDuration = 0.35f;
		
		private enum State {
			Hidden,
			Waiting,
			Showing,
			Visible,
			Hiding,
			ShowingForced,
			VisibleForced
		}
		
		/// <summary>
		/// An optional starting timer lets a reversed fade begin part-way through, so the popup
		/// keeps its current alpha.
		/// </summary>
		private void SetState(State state, float timer = 0) {
			this.state = state;
			this.timer = timer;
		}
		
		public void Init(WeaponSelector weaponSelector) {
			this.weaponSelector = weaponSelector;
			state = State.Hidden;
		}
		
		public bool ForceHint(CogTaskKind weaponKind) {
			WeaponBtn btn = weaponSelector.FindWeaponBtn(weaponKind);
			switch ( state ) {
				// A hint can only be forced while nothing is showing; in any other state the call
				// returns false and changes nothing.
				case State.Hidden: {
						btnNext = null;
						btnCurrent = btn;
						btnCurrent.hintPopupGroup.gameObject.SetActive(true);
						btnCurrent.hintPopupGroup.alpha = 0;
						SetState(State.ShowingForced);
						
						return true;
					}
				default: {
						return false;
					}
			}
		}
		
		public void RemoveForcedHint(CogTaskKind weaponKind) {
			WeaponBtn btn = weaponSelector.FindWeaponBtn(weaponKind);
			switch ( state ) {
				case State.VisibleForced: {
						// Acts only once the forced popup is fully visible and the same button is
						// named. The popup then fades out through the normal Hiding path.
						if ( object.ReferenceEquals(btnCurrent, btn) ) {
							btnNext = null;
							SetState(State.Hiding);
						}
						break;
					}
				default: {
						
						break;
					}
			}
		}
		
		public void OnWeaponBtnOver(WeaponBtn btn) {
			switch ( state ) {
				case State.ShowingForced:
				case State.VisibleForced: {

						break;
					}
				case State.Hidden: {
						btnCurrent = btn;
						SetState(State.Waiting);
						break;
					}
				case State.Showing: {
						if ( !object.ReferenceEquals(btnCurrent, btn) ) {
							// Reverses the fade at the same alpha. With the defaults, 0.25 s into
							// the 0.5 s appear gives progress 0.5, so hiding starts at 0.175 of
							// 0.35 s with alpha 0.5.
							float progress = timer / appearDuration;
							SetState(State.Hiding, (1 - progress) * hideDuration);
							btnNext = btn;
						}
						break;
					}
				case State.Hiding: {
						if ( object.ReferenceEquals(btnCurrent, btn) ) {
							float progress = timer / hideDuration;
							// Mirrors the other way: 0.1 s into the 0.35 s hide (alpha about 0.71)
							// resumes showing at about 0.36 of 0.5 s, which is the same alpha.
							SetState(State.Showing, (1 - progress) * appearDuration);
							btnNext = null;
						} else {
							btnNext = btn;
						}
						break;
					}
				case State.Waiting: {
						// Switching buttons while waiting keeps the predelay time already elapsed
						// instead of restarting it.
						btnCurrent = btn;
						break;
					}
			}
		}
		
		public void OnWeaponBtnOut(WeaponBtn btn) {
			switch ( state ) {
				case State.ShowingForced:
				case State.VisibleForced: {

						break;
					}
				case State.Visible: {
						if ( object.ReferenceEquals(btnCurrent, btn) ) {
							SetState(State.Hiding);
						}
						break;
					}
				case State.Showing: {
						if ( object.ReferenceEquals(btnCurrent, btn) ) {
							float progress = timer / appearDuration;
							SetState(State.Hiding, (1 - progress) * hideDuration);
						}
						if ( object.ReferenceEquals(btnNext, btn) ) {
							btnNext = null;
						}
						break;
					}
				case State.Hiding: {
						if ( object.ReferenceEquals(btnNext, btn) ) {
							btnNext = null;
						}
						break;
					}
				case State.Waiting: {
						// With no button left, Update returns to Hidden when the predelay ends.
						btnCurrent = null;
						break;
					}
			}
		}
		
		private void Update() {
			// The timer advances in every state, which is why each transition resets it through
			// SetState.
			timer += Time.deltaTime;
			
			switch ( state ) {
				case State.Waiting: {
						if ( timer >= appearPredelay ) {
							if ( btnCurrent == null ) {
								SetState(State.Hidden);
							} else {
								btnCurrent.hintPopupGroup.gameObject.SetActive(true);
								btnCurrent.hintPopupGroup.alpha = 0;
								SetState(State.Showing);
							}
						}
							
						break;
					}
				case State.Showing:
				case State.ShowingForced: {
						// Clamp01 stops the alpha from going past 1 on the frame that overshoots
						// the duration.
						btnCurrent.hintPopupGroup.alpha = Mathf.Clamp01(timer / appearDuration);
						if ( timer >= appearDuration ) {
							SetState(state == State.Showing ? State.Visible : State.VisibleForced);
						}
						break;
					}
				case State.Hiding: {
						btnCurrent.hintPopupGroup.alpha = 1 - Mathf.Clamp01(timer / hideDuration);
						if ( timer >= hideDuration ) {
							btnCurrent.hintPopupGroup.gameObject.SetActive(false);
								
							if ( btnNext != null ) {
								btnCurrent = btnNext;
								btnNext = null;
								btnCurrent.hintPopupGroup.gameObject.SetActive(true);
								btnCurrent.hintPopupGroup.alpha = 0;
								SetState(State.Showing);
							} else {
								btnCurrent = null;
								btnNext = null;
								SetState(State.Hidden);
							}
						}
						break;
					}
			}
		}
	}
	
}
