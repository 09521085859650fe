/*
 * Animates one loot item on a path cell with a small state machine: spawning, removing, blinking
 * while collectable, and being owned. Animate advances a shared timer and runs the current state.
 * An upgrade overlay then runs on its own track, growing a new item while the old one shrinks.
 * Init must come before any animation call. Spawning, removing and owning end by notifying the
 * delegate and calling ResetParams. Collecting never ends by itself; it only stops when another
 * state is started.
 */
using Galtenor.Engine.Audio;
using UnityEngine;

namespace Galtenor.Metagames.Heroes
{
	public class HeroesLootAnimator : MonoBehaviour
	{
		// Basic

		private enum State
		{
			Idle, Spawning, Removing, CollectingFadeIn, CollectingFadeOut, Owning
		}

		/// <summary>
		/// Receives completion notices and takes back finished particle effects.
		/// </summary>
		private HeroesLootAnimatorDelegate animDelegate;

		/// <summary>
		/// The item being animated. Spawn, Remove, Own and Collect change its local scale; Own also
		/// changes its position.
		/// </summary>
		private Transform lootItem;


		// Spawn

		[Header("Spawn")]
		public float spawnTime = 1f;
		public float spawnScaleFactor = 0.1f;
		public AnimationCurve spawnCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

		/// <summary>
		/// timer is shared by all states, so each entry method resets it.
		/// </summary>
		private State state;
		private float timer;
		/// <summary>
		/// The scale that Remove and Own start shrinking from. It is the current scale if an
		/// upgrade is rising, and one otherwise.
		/// </summary>
		private Vector3 startingScale;
		/// <summary>
		/// The small end of the current scale animation. Each entry method and Upgrade sets it from
		/// its own factor.
		/// </summary>
		private Vector3 minScale;


		// Remove

		[Header("Remove")]
		public float removeTime = 0.6f;
		public float removeScaleFactor = 0.1f;
		public AnimationCurve removeCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);


		// Own

		[Header("Own")]
		public float ownTime = 1.5f;
		public float ownSoundDelay = 0.5f;
		public float ownScaleFactor = 0.1f;
		public float ownRaiseOffset = 5f;
		public AnimationCurve ownCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

		/// <summary>
		/// The item's rest position, taken at Init. Own rises from it and ResetParams returns to
		/// it.
		/// </summary>
		private Vector3 initialPos;
		private Vector3 targetPos;
		

		// Collect

		private static int s_MaterialBlinkPropId = -1;

		/// <summary>
		/// The blink colour property ID is shared by all instances and looked up once; -1 means not
		/// yet looked up.
		/// </summary>
		[Header("Collect")]
		public float collectBlinkHalfPeriod = 0.25f;
		public Color collectBlinkColor = Color.white;

		private MaterialPropertyBlock matPropBlock;
		private Renderer lootRenderer;

		/// <summary>
		/// The material's own colour, read once from the shared material. The blink goes back and
		/// forth between it and collectBlinkColor.
		/// </summary>
		private Color initialBlinkColor;
		private Color lastBlinkColor;

		private bool collectingScale;
		private bool shouldBeCollected;


		// Upgrade

		[Header("Upgrade")]
		public float upgradeDuration = 1f;
		public float upgradeCancelDuration = 0.3f;
		public AnimationCurve upgradeOldCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
		public AnimationCurve upgradeNewCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

		private enum UpgradeState
		{
			Idle,
			Rise
		}

		/// <summary>
		/// The upgrade runs alongside the main state. Animate advances it after whichever main
		/// state is active.
		/// </summary>
		private UpgradeState upgradeState;
		private Transform upgradeItem;
		private Renderer upgradeLootRenderer;
		private Vector3 upgradeSourceScale;
		private Vector3 upgradeDestScale;
		private float upgradeTimer;
		private ParticleSystem effect;

		private IAudioProvider audioProvider;
		private AudioSpeaker audioSpeaker;
		private string ownAudioTrack;
		private bool ownSoundPlaying;
		private bool ownageFlyComplete;

		/// <summary>
		/// Stores the collaborators and the rest position, then clears the state to Idle with no
		/// upgrade, effect or sound. If shouldBeCollected is set, it also prepares the blink
		/// material data.
		/// </summary>
		public void Init(Transform lootItem, HeroesLootAnimatorDelegate animDelegate, IAudioProvider audioProvider, AudioSpeaker audioSpeaker, string ownAudioTrack, bool shouldBeCollected)
		{
			if (s_MaterialBlinkPropId < 0)
			{
				s_MaterialBlinkPropId = Shader.PropertyToID("_Color_00");
			}

			this.audioProvider = audioProvider;
			this.audioSpeaker = audioSpeaker;
			this.ownAudioTrack = ownAudioTrack;

			this.lootItem = lootItem;
			this.animDelegate = animDelegate;

			initialPos = lootItem.localPosition;

			this.shouldBeCollected = shouldBeCollected;

			state = State.Idle;
			collectingScale = false;

			upgradeState = UpgradeState.Idle;
			effect = null;
			ownSoundPlaying = false;

			InitMaterialProps();
        }

		/// <summary>
		/// lootRenderer and matPropBlock are set only when shouldBeCollected is true, and the blink
		/// in Collect depends on both. The property block is reused across Reinit calls.
		/// </summary>
		private void InitMaterialProps()
		{
			if (shouldBeCollected)
			{
				lootRenderer = lootItem.GetComponentInChildren<Renderer>();
				initialBlinkColor = lootRenderer.sharedMaterial.GetColor(s_MaterialBlinkPropId);

				if (matPropBlock == null)
				{
					matPropBlock = new MaterialPropertyBlock();
				}
			}
		}

		/// <summary>
		/// Swaps in a new item without touching the main state or timer, and drops any pending
		/// upgrade overlay.
		/// </summary>
		public void Reinit(Transform lootItem)
		{
			this.lootItem = lootItem;

			InitMaterialProps();

			upgradeState = UpgradeState.Idle;
			upgradeItem = null;
		}

		/// <summary>
		/// Restores position and scale, then stops the effect and hands it back through the
		/// delegate so it is not played again.
		/// </summary>
		public void ResetParams()
		{
			lootItem.localPosition = initialPos;
			lootItem.localScale = Vector3.one;

			if (effect != null)
			{
				effect.Stop();
				animDelegate.OnShouldRecycleEffect(effect);
				effect = null;
			}
		}

		/// <summary>
		/// The new item starts at spawnScaleFactor and grows to one. The old item is reset to one
		/// and shrinks toward ownScaleFactor over upgradeDuration.
		/// </summary>
		public void Upgrade(Transform newItem)
		{
			upgradeItem = newItem;
			upgradeLootRenderer = newItem.GetComponentInChildren<Renderer>();

			upgradeSourceScale = Vector3.one * spawnScaleFactor;
			upgradeDestScale = Vector3.one;
			upgradeItem.localScale = upgradeSourceScale;

			lootItem.localScale = Vector3.one;

			minScale = Vector3.one * ownScaleFactor;

			upgradeTimer = 0f;
			upgradeState = UpgradeState.Rise;
		}

		/// <summary>
		/// Does nothing unless an upgrade is rising. It freezes the new item's current scale as the
		/// source and points it toward ownScaleFactor. No update runs in Idle, so that new target
		/// is used only if a later Remove or Own moves the overlay.
		/// </summary>
		public void CancelUpgrade()
		{
			if (upgradeState != UpgradeState.Rise)
			{
				return;
			}

			upgradeSourceScale = upgradeItem.localScale;
			upgradeDestScale = Vector3.one * ownScaleFactor;
			upgradeState = UpgradeState.Idle;
		}

		private void UpdateUpgrading(float deltaTime)
		{
			switch (upgradeState)
			{
				case UpgradeState.Rise:
					upgradeTimer += deltaTime;
					UpdateUpgradeRising();
					break;
			}
		}

		private void UpdateUpgradeRising()
		{
			var progress = Mathf.Clamp01(upgradeTimer / upgradeDuration);
			var forceNew = upgradeNewCurve.Evaluate(progress);
			upgradeItem.localScale = Vector3.Lerp(upgradeSourceScale, upgradeDestScale, forceNew);

			var forceOld = upgradeOldCurve.Evaluate(progress);
			lootItem.localScale = Vector3.Lerp(Vector3.one, minScale, forceOld);

			// When the rise ends, the delegate is notified and the overlay references are cleared,
			// so later states stop moving the new item.
			if (upgradeTimer >= upgradeDuration)
			{
				animDelegate.OnLootUpgradeComplete();

				upgradeState = UpgradeState.Idle;
				upgradeItem = null;
				upgradeLootRenderer = null;
			}
		}

		public void Spawn()
		{
			state = State.Spawning;
			timer = 0;
			minScale = Vector3.one * spawnScaleFactor;
			lootItem.localScale = minScale;
        }

		/// <summary>
		/// Plays the given effect and shrinks the item toward removeScaleFactor. If an upgrade is
		/// mid-rise, the shrink starts from the current scale so there is no jump back to full
		/// size.
		/// </summary>
		public void Remove(ParticleSystem effect)
		{
			this.effect = effect;
			effect.Play();

			state = State.Removing;
			timer = 0f;

			if (upgradeState == UpgradeState.Rise)
			{
				startingScale = lootItem.localScale;
			}
			else
			{
				lootItem.localScale = startingScale = Vector3.one;
			}

			minScale = Vector3.one * removeScaleFactor;
		}
		
		/// <summary>
		/// Starts an endless blink. Each half period goes one way between the two colours, and then
		/// the state flips.
		/// </summary>
		public void Collect()
		{
			state = State.CollectingFadeIn;

			lastBlinkColor = initialBlinkColor;
			timer = 0;

			// A partly grown item, for example one still spawning, regrows to full scale during
			// the first half period only.
			if (lootItem.localScale.sqrMagnitude < Vector3.one.sqrMagnitude)
			{
				collectingScale = true;
				minScale = lootItem.localScale;
			}
        }

		/// <summary>
		/// Plays the effect, then raises the item by ownRaiseOffset while shrinking it to
		/// ownScaleFactor. The sound starts after ownSoundDelay.
		/// </summary>
		public void Own(ParticleSystem effect)
		{
			this.effect = effect;
			effect.Play();
			ownageFlyComplete = false;
			ownSoundPlaying = false;

			state = State.Owning;
			timer = 0f;

			if (upgradeState == UpgradeState.Rise)
			{
				startingScale = lootItem.localScale;
			}
			else
			{
				lootItem.localScale = startingScale = Vector3.one;
			}

			targetPos = initialPos + Vector3.up * ownRaiseOffset;
			minScale = Vector3.one * ownScaleFactor;
		}

		public void Animate(float deltaTime)
		{
			timer += deltaTime;

			switch (state)
			{
				case State.Spawning:
					UpdateSpawning(deltaTime);
					break;
				case State.Removing:
					UpdateRemoving(deltaTime);
					break;
				case State.CollectingFadeIn:
				case State.CollectingFadeOut:
					UpdateCollecting(deltaTime);
					break;
				case State.Owning:
					UpdateOwning(deltaTime);
					break;
			}

			// Runs after the main state, so the old item's scale set by the upgrade wins in this
			// frame.
			UpdateUpgrading(deltaTime);
		}
		
		private void UpdateCollecting(float deltaTime)
		{
			var progress = Mathf.Clamp01(timer / collectBlinkHalfPeriod);
			if (state == State.CollectingFadeIn)
			{
				lastBlinkColor = Color.Lerp(initialBlinkColor, collectBlinkColor, progress);
			}
			else
			{
				lastBlinkColor = Color.Lerp(collectBlinkColor, initialBlinkColor, progress);
			}

			if (collectingScale)
			{
				var scaleForce = spawnCurve.Evaluate(progress);
				lootItem.localScale = Vector3.Lerp(minScale, Vector3.one, scaleForce);
			}

			matPropBlock.SetColor(s_MaterialBlinkPropId, lastBlinkColor);
            lootRenderer.SetPropertyBlock(matPropBlock);

			// The blink colour is also applied to the rising upgrade item, so both items flash
			// together.
			if (upgradeLootRenderer != null)
			{
                upgradeLootRenderer.SetPropertyBlock(matPropBlock);
            }

			if (timer >= collectBlinkHalfPeriod)
			{
				collectingScale = false;
				// The leftover time is kept, not reset. For example, with a half period of 0.25
				// and a timer of 0.3, the state flips and the next half starts at 0.05.
				timer -= collectBlinkHalfPeriod;

				if (state == State.CollectingFadeIn)
				{
					state = State.CollectingFadeOut;
				}
				else
				{
					state = State.CollectingFadeIn;
				}
			}
		}

		private void UpdateOwning(float deltaTime)
		{
			var progress = Mathf.Clamp01(timer / ownTime);
			var force = ownCurve.Evaluate(progress);
			lootItem.localScale = Vector3.Lerp(startingScale, minScale, force);
			var pos = Vector3.Lerp(initialPos, targetPos, force);
			lootItem.localPosition = pos;

			if (shouldBeCollected)
			{
				// The colour fades from wherever the blink stopped back to the material colour.
				var color = Color.Lerp(lastBlinkColor, initialBlinkColor, progress);

				matPropBlock.SetColor(s_MaterialBlinkPropId, color);
				lootRenderer.SetPropertyBlock(matPropBlock);

				if (upgradeItem != null)
				{
					// A still-present upgrade item follows the owned item up and scales from its
					// own source toward its own target.
					upgradeItem.localScale = Vector3.Lerp(upgradeSourceScale, upgradeDestScale, force);
					upgradeItem.localPosition = pos;
					upgradeLootRenderer.SetPropertyBlock(matPropBlock);
				}
			}

			// The sound starts once only, and only when a track name was given.
			if (!ownSoundPlaying && ownAudioTrack != null && timer >= ownSoundDelay)
			{
				ownSoundPlaying = true;
				audioProvider.PlayAudio(ownAudioTrack, audioSpeaker);
			}

			var isPlaying = false;
			if (ownSoundPlaying)
			{
				isPlaying = audioSpeaker.GetIsPlaying();
			}

			// Completion waits for ownTime and for the own sound to finish; the item is hidden
			// while the sound still plays, then shown again before the reset.
			if (timer >= ownTime)
			{
				if (!ownageFlyComplete && isPlaying)
				{
					ownageFlyComplete = true;
					lootRenderer.enabled = false;
					if (upgradeLootRenderer != null)
					{
						upgradeLootRenderer.enabled = false;
					}
				}

				if (!isPlaying)
				{
					if (ownageFlyComplete)
					{
						lootRenderer.enabled = true;
						if (upgradeLootRenderer != null)
						{
							upgradeLootRenderer.enabled = true;
						}
					}

					timer = 0;
					state = State.Idle;
					animDelegate.OnLootOwningComplete();
					ResetParams();
				}
			}
		}

		/// <summary>
		/// Shrinks the old item by removeCurve, and moves any remaining upgrade item toward its
		/// stored target at the same time.
		/// </summary>
		private void UpdateRemoving(float deltaTime)
		{
			var progress = Mathf.Clamp01(timer / removeTime);
			var scaleForce = removeCurve.Evaluate(progress);
			lootItem.localScale = Vector3.Lerp(startingScale, minScale, scaleForce);

			if (upgradeItem != null)
			{
				upgradeItem.localScale = Vector3.Lerp(upgradeSourceScale, upgradeDestScale, scaleForce);
			}

			if (timer >= spawnTime)
			{
				timer = 0;
				state = State.Idle;
				animDelegate.OnLootRemovingComplete();
				ResetParams();
			}
		}

		/// <summary>
		/// Grows the item from spawnScaleFactor to full scale, then notifies the delegate.
		/// </summary>
		private void UpdateSpawning(float deltaTime)
		{
			var progress = Mathf.Clamp01(timer / spawnTime);
			var scaleForce = spawnCurve.Evaluate(progress);
			lootItem.localScale = Vector3.Lerp(minScale, Vector3.one, scaleForce);

			if (timer >= spawnTime)
			{
				timer = 0;
				state = State.Idle;
				animDelegate.OnLootSpawningComplete();
				ResetParams();
			}
		}
	}
}
