/*
 * Shows who owns each path cell through its material and animates a shared blink over all cells.
 * Init hooks the track button's hover events only once, creates the shared property block and two
 * harvest animators, fills the owner-to-material table and makes every cell neutral. It then
 * follows ownership changes through OnCellOwned. A small state machine moves a timer within one
 * blinkAllPeriod: it loops while hovered, runs to whichever end is nearer after hover ends, and
 * settles at the half-period peak while the path is selected. Update drives both this state
 * machine and the harvest animators.
 */
using System;
using UnityEngine;
using Galtenor.UI;

namespace Galtenor.Metagames.Heroes {
    public class HeroesPathHighlighter : MonoBehaviour {

		[Header("Cells")]
		public Renderer[] cells;

		[Header("Materials")]
		public Material matNeutral;
		public Material matEnemy;
		public Material matPlayer;

        [Header("Blink Animations")]
        public float blinkAllPeriod = 1f;
        /// <summary>
        /// The curve goes 0, 1, 0 over one period, so its peak at half a period is the brightest
        /// point.
        /// </summary>
        public AnimationCurve blinkAllCurve = new AnimationCurve(
            new Keyframe(0, 0), new Keyframe(0.5f, 1f), new Keyframe(1f, 0)
        );
        public float blinkAllFactor = 0.4f;
		
        [Header("Harvest Animators")]
        public float harvestDuration = 1.5f;
        public float harvestBlinkFactor = 0.4f;
        public AnimationCurve harvestCurve = new AnimationCurve(
            new Keyframe(0, 0), new Keyframe(0.5f, 1f), new Keyframe(1f, 0)
        );

        [Header("Editor Tools")]
		public bool reverseOrderNow;
		public bool assignNamesNow;

		private HeroesPath path;
        private SimpleButton trackButton;
		private Material[] materials;
        private int idBlink;
        private HeroesPathHarvestingAnimator[] harvestAnimators;
        private float blinkAllTimer = -1f;
        private MaterialPropertyBlock blinkMpb;

        private BlinkState blinkState = BlinkState.Idle;

        /// <summary>
        /// Blinking loops the timer; Ending runs it forward to the period and Rollback runs it back
        /// to 0, both then going Idle. RollMiddle and RollbackMiddle move the timer toward half a
        /// period and then switch to Selected.
        /// </summary>
        private enum BlinkState {
            Idle,
            Blinking,
            Ending,
            Rollback,

            RollMiddle,
            RollbackMiddle,

            Selected
        }

        private bool cursorOver;

		private void Awake() {
            // Resolved in Awake because Init passes this id to the property blocks and to the
            // harvest animators.
            idBlink = Shader.PropertyToID("_Blink");
		}

		private void OnValidate() {
			// These inspector flags act as one-shot buttons: each is cleared as soon as its action
			// runs.
			if (reverseOrderNow) {
				reverseOrderNow = false;
                Array.Reverse(cells);
			}
			
			if (assignNamesNow) {
				assignNamesNow = false;
				for (int i = 0; i < cells.Length; i++) {
					cells[i].name = string.Format("Cell_{0}", i + 1);
				}
			}
		}

		public void Init(HeroesPath path, SimpleButton trackButton) {
			this.path = path;

            // Only the first Init subscribes to the hover events, so calling Init again does not
            // add handlers twice.
            if (this.trackButton == null) {
                this.trackButton = trackButton;
                trackButton.Over += HandleTrackOver;
                trackButton.Out += HandleTrackOut;
            }

		    if (blinkMpb == null) {
		        blinkMpb = new MaterialPropertyBlock();
		        blinkMpb.SetFloat(idBlink, 0f);
		    }

		    if (harvestAnimators == null) {
		        // Harvest indexes these two animators by (int)side, so each side has its own wave.
		        harvestAnimators = new[] {
                    gameObject.AddComponent<HeroesPathHarvestingAnimator>(), 
                    gameObject.AddComponent<HeroesPathHarvestingAnimator>()
                };
		    }

            foreach (var harvestAnimator in harvestAnimators) {
                harvestAnimator.Init(this, harvestDuration, harvestBlinkFactor, harvestCurve, idBlink);
            }

			// The table is indexed by (int)PathCellOwner, and the loop expects values 0 to 2 to be
			// the three listed owners; any other value throws.
			materials = new Material[3];
			for (int i = 0; i < 3; i++) {
				var cellType = (PathCellOwner)i;
				switch (cellType) {
					case PathCellOwner.Neutral:
						materials[i] = matNeutral;
						break;
					case PathCellOwner.Player:
						materials[i] = matPlayer;
						break;
					case PathCellOwner.Enemy:
						materials[i] = matEnemy;
						break;
					default:
						throw new Exception();
				}
			}

			for (int i = 0; i < cells.Length; i++) {
				SetOwner(i, PathCellOwner.Neutral);
			}

			path.ownage.OnCellOwned += SetOwner;

            blinkAllTimer = -1f;
            blinkState = BlinkState.Idle;
		}

        private void HandleTrackOver(SimpleButton btn) {
            cursorOver = true;
            BlinkStart();
        }

        private void HandleTrackOut(SimpleButton btn) {
            cursorOver = false;
            BlinkStop();
        }

		public void Harvest(HeroSide side) {
			PathCellOwner owner = side.ToCellOwner();
			int cellStart, cellEnd;
			// Player ranges run from the last player cell down to 0, and enemy ranges run from the
			// first enemy cell up to the last cell.
			if (path.ownage.GetOwnedRange(owner, out cellStart, out cellEnd)) {
				harvestAnimators[(int)side].Harvest(cellStart, cellEnd); 
			}
		}

        public void BlinkStart() {
            if (IsSelected()) return;

            // Hovering again during Ending or Rollback continues from the current timer instead of
            // restarting at 0.
            if (blinkState == BlinkState.Idle) {
                blinkAllTimer = 0f;
            }

            blinkState = BlinkState.Blinking;
        }

        public void BlinkStop() {
            if (blinkState == BlinkState.Blinking) {
                // Before the peak, rolling back to 0 is shorter than finishing the curve. With a
                // period of 1, a timer of 0.3 rolls back, while 0.7 runs on to the end.
                if (blinkAllTimer < blinkAllPeriod * 0.5f) {
                    blinkState = BlinkState.Rollback;
                }
                else {
                    blinkState = BlinkState.Ending;
                }
            }
        }

        public void SelectPath() {
            if (IsSelected()) return;

            // The timer moves toward half a period from whichever side it is on.
            if (blinkAllTimer > blinkAllPeriod * 0.5f) {
                blinkState = BlinkState.RollbackMiddle;
            }
            else {
                blinkState = BlinkState.RollMiddle;
            }
        }

        public void DeselectPath() {
            if (IsSelected()) {
                blinkState = BlinkState.Blinking;

                // Blinking resumes from the peak and fades at once if the cursor has already left
                // the track.
                if (cursorOver == false) {
                    BlinkStop();
                }
            }
        }

	    private bool IsSelected() {
	        return (
                blinkState == BlinkState.Selected || 
                blinkState == BlinkState.RollMiddle || 
                blinkState == BlinkState.RollbackMiddle
            );
	    }

		private void DeltaUpdate(float deltaTime) {
            // Rollback states run the timer backward; all other active states run it forward.
            if (blinkState != BlinkState.Idle && blinkState != BlinkState.Selected) {
                if (blinkState == BlinkState.Rollback || blinkState == BlinkState.RollbackMiddle) {
                    blinkAllTimer -= deltaTime;
                }
                else {
                    blinkAllTimer += deltaTime;
                }

                if (blinkState == BlinkState.RollbackMiddle || blinkState == BlinkState.RollMiddle) {
                    if (
                        (blinkState == BlinkState.RollMiddle && blinkAllTimer > blinkAllPeriod * 0.5f) ||
                        (blinkState == BlinkState.RollbackMiddle && blinkAllTimer < blinkAllPeriod * 0.5f)
                    ) {
                        // The timer is clamped to exactly half a period when it crosses that
                        // point, then the state switches to Selected and stays there.
                        blinkAllTimer = blinkAllPeriod * 0.5f;
                        blinkMpb.SetFloat(idBlink, blinkAllTimer);
                        blinkState = BlinkState.Selected;
                        return;
                    }
                }
                else if (blinkAllTimer >= blinkAllPeriod || blinkAllTimer <= 0f) {
                    if (blinkState == BlinkState.Ending || blinkState == BlinkState.Rollback) {
                        blinkMpb.SetFloat(idBlink, 0f);
                        blinkState = BlinkState.Idle;
                        return;
                    }
                    // While Blinking, the timer wraps around: with a period of 1, a timer of 1.05
                    // becomes 0.05.
                    blinkAllTimer -= blinkAllPeriod;
                }

                setBlicnkValue();
            }

            foreach (var harvestAnimator in harvestAnimators) {
			    harvestAnimator.DeltaUpdate(deltaTime);
		    }
		}

        private void setBlicnkValue() {
            // With a factor of 0.4 and the timer at half a period, the curve gives 1 and f is 0.4.
            float f = blinkAllFactor * blinkAllCurve.Evaluate(blinkAllTimer / blinkAllPeriod);
            blinkMpb.SetFloat(idBlink, f);

            for (int i = 0; i < cells.Length; i++) {
                cells[i].SetPropertyBlock(blinkMpb);
            }
        }

		private void Update() {
			DeltaUpdate(Time.deltaTime);
		}

		/// <summary>
		/// Handles OnCellOwned by giving the cell the shared material for its new owner.
		/// </summary>
		private void SetOwner(int index, PathCellOwner value) {
			var mat = materials[(int)value];
			cells[index].sharedMaterial = mat;
			cells[index].sharedMaterials[0] = mat;
		}
    }
}
