/*
 * Drives a hero's look on screen: clips on a legacy Animation component, particle effects taken
 * from a PrefabsPool, a shader hit flash, a shader disappear effect and a scale tween on spawn.
 * Awake caches shader ids, the renderer's normal material and the clip names, so it must run
 * before Init. Init resets renderer, scale and effect bookkeeping, then starts the spawn sequence.
 * After that the owner calls Animate each frame to advance the hit flash and the spawn, hide and
 * die state machine, while the public attack, walk, loot and damage methods switch clips, play
 * cached effects or start timers.
 */
using UnityEngine;
using System.Collections.Generic;

using Galtenor.Engine.Audio;
using Galtenor.Tools;

namespace Galtenor.Metagames.Heroes
{
	public class HeroesHeroAnimator : MonoBehaviour
	{
		[Header("Character")]
		public Renderer characterRenderer;

		[Header("Animations")]
		public Animation animBody;

		/// <summary>
		/// These indices point into charAnimNames, so they follow the order in which Awake
		/// enumerated the clips of animBody; by default melee, loot and spawn all use index 2.
		/// </summary>
		public int animIdleIndex;

		public int animWalkIndex = 1;
		public int animMeleeIndex = 2;
		public int animRangeIndex = 3;
		public int animLootIndex = 2;
		public int animSpawnIndex = 2;



		[Header("Materials")]
		public Material disappearMaterial;

		[Header("Melee Attack Effects Roots")]
		public Transform[] meleeAttackEffectRoots;
		/// <summary>
		/// Cast to int to pick the pool prefab; SpawnMeleeEffects spawns one instance of this kind
		/// under each root.
		/// </summary>
		public HeroesEffect meleeAttackEffectKind;

		[Header("Range Effects Roots")]
		public Transform rangeEffectRoot;
		/// <summary>
		/// HeroesEffect.None makes PlayAttackRangeEffect return without spawning anything.
		/// </summary>
		public HeroesEffect rangeAttackEffectKind;


		/// <summary>
		/// Seconds for the hit highlight to fade from 1 to 0 in AnimateHit.
		/// </summary>
		[Header("Hit")]
		public float hitTime = 0.25f;

		[Header("Melee Attack")]
		public float meleeAttackTime = 0.7f;
		public float meleeAttackMaxAngle = 15f;
		/// <summary>
		/// Maps normalized swing progress to a factor of meleeAttackMaxAngle applied as X rotation:
		/// 0, then -0.3 at 0.3 (a 4.5 degree lean back at 15 degrees), then the full 15 degrees at
		/// 0.9, and back to 0 at the end.
		/// </summary>
		public AnimationCurve meleeAttackCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.3f, -0.3f), new Keyframe(0.9f, 1), new Keyframe(1, 0f));

		[Header("Speed")]
		public float walkSpeedFactor = 1f;

		/// <summary>
		/// The hero stays at 5% scale until animTimer reaches spawnActivateHeroTiming. The grow
		/// phase then uses the same timer against spawnDuration. With 1.5 and 3, the lerp is
		/// already at 0.5 when growing starts, so the scale jumps to 52.5% and reaches full size at
		/// 3 seconds.
		/// </summary>
		[Header("Spawn Animation")]
		public float spawnDuration = 3;
		public float spawnActivateHeroTiming = 1.5f;

		[Header("Hide Animation")]
		public float hideParticlesDuration = 2;
		/// <summary>
		/// hideParticlesDuration is measured from the start of the hide, not from the end of the
		/// shader phase, because animTimer is never reset between phases.
		/// </summary>
		public float hideShaderDuration = 1;

		[Header("Die Animation")]
		public float dieParticlesDuration = 2;
		public float dieShaderDuration = 2;
		
		private HeroesHero hero;		
		private Transform heroRootTransform;

		/// <summary>
		/// Captured in Awake and put back by Init after Hide or Die has swapped in the disappear
		/// material.
		/// </summary>
		private Material normalMaterial;
		/// <summary>
		/// Carries the _Hit value for this renderer alone, so the flash does not touch the material
		/// asset.
		/// </summary>
		private MaterialPropertyBlock matPropBlock;
		private int idHit;
		private int idDisappearProg;

		private MeleeAttackState meleeAttackState;
		private float meleeAttackTimer;

		private string[] charAnimNames;
		/// <summary>
		/// The last clip requested through PlayAnim or PlayAnimDuration. Pause and Resume use it to
		/// find the state whose speed they freeze and restore.
		/// </summary>
		private string playingClipName;

		// effects setup
		private PrefabsPool effectsPool;


		/// <summary>
		/// Set by WalkBack and WalkForward and read by SetWalkSpeed, so one of them must have run
		/// first.
		/// </summary>
		private string walkClipName;
		private AnimState animState;
		/// <summary>
		/// The single lifecycle effect (spawn, hide or destroy), parented to the hero and kept
		/// apart from the attack effects.
		/// </summary>
		private ParticleSystem particles;
		/// <summary>
		/// Seconds since the current AnimState sequence began; Hide, Die and MakeSpawnParticles
		/// reset it to 0.
		/// </summary>
		private float animTimer;
		private Vector3 animInitialScale;
		private Vector3 animTargetScale;
		private IAudioProvider audioProvider;
		/// <summary>
		/// Base scale is captured only on the first Init, so re-initialising a reused hero does not
		/// multiply an already scaled transform.
		/// </summary>
		private bool scaleInited;
		private Vector3 heroBaseScale;
		private float heroCurrentScale;
		private ParticleSystem[] meleeAttackEffects;
		private bool meleeEffectsSpawned = false;
		private ParticleSystem rangeAttackEffect;
		/// <summary>
		/// One particle system per hit effect kind, reused on repeated hits until
		/// RecycleRangeEffects empties it.
		/// </summary>
		private Dictionary<HeroesEffect, ParticleSystem> rangeHitEffects;
		/// <summary>
		/// -1 means no flash is running; otherwise it holds seconds since TakeDamage.
		/// </summary>
		private float hitTimer = -1;



		/// <summary>
		/// True while a spawn, hide or die sequence is still running.
		/// </summary>
		public bool IsStateAnimating
		{
			get { return animState != AnimState.Idle;}
		}

		void Awake()
		{
			idHit = Shader.PropertyToID("_Hit");
			idDisappearProg = Shader.PropertyToID("_Progress");
			this.matPropBlock = new MaterialPropertyBlock();

			this.normalMaterial = this.characterRenderer.material;
			// Copied so that setting _Progress changes only this hero's instance and not the
			// shared asset.
			this.disappearMaterial = new Material(this.disappearMaterial);

			// cache clip names for faster play
			this.charAnimNames = new string[this.animBody.GetClipCount()];
			int i = 0;
			foreach (AnimationState clip in this.animBody)
			{
				this.charAnimNames[i] = clip.name;
				i++;
			}
		}


		/// <summary>
		/// Can run again on a reused animator. Melee effects go back to the previous pool before
		/// the new pool replaces it, and the method ends by starting the spawn sequence.
		/// </summary>
		public void Init(HeroesHero hero, PrefabsPool effectsPool, float scale, IAudioProvider provider)
		{
			if(!this.scaleInited) {
				this.scaleInited = true;
				this.heroBaseScale = hero.heroRoot.localScale;
			}
			if (this.meleeAttackEffects != null && this.effectsPool != null) {
				this.RecycleMeleeEffects();
			}
			this.effectsPool = effectsPool;

			this.hero = hero;
			this.heroRootTransform = this.hero.heroRoot.transform;
			this.heroCurrentScale = scale;
			this.heroRootTransform.localScale = heroBaseScale * heroCurrentScale;
			this.hitTimer = -1;
			
			this.characterRenderer.material = this.normalMaterial;
			this.matPropBlock.SetFloat(this.idHit, 0);
			this.characterRenderer.SetPropertyBlock(this.matPropBlock);
			this.characterRenderer.enabled = true;
			this.heroRootTransform.localRotation = Quaternion.identity;

			this.meleeAttackState = MeleeAttackState.Idle;

			this.audioProvider = provider;
			// Sized to match meleeAttackEffectRoots so SpawnMeleeEffects can fill one slot per
			// root.
			this.meleeAttackEffects = CollectionsExtensions.EnsureLength(this.meleeAttackEffects, this.meleeAttackEffectRoots.Length, true);
			this.meleeEffectsSpawned = false;
			if (this.rangeHitEffects == null) {
				this.rangeHitEffects = new Dictionary<HeroesEffect, ParticleSystem>();
			}

			this.MakeSpawnParticles();
		}


		/// <summary>
		/// The pool's prefab indices line up with the HeroesEffect enum values.
		/// </summary>
		int GetEffectIndex(HeroesEffect effect)
		{
			return (int)effect;
		}
		

		/// <summary>
		/// Recycles any current lifecycle effect first, so only one stays attached to the hero.
		/// </summary>
		void AssignEffect(HeroesEffect effect)
		{
			if (this.particles != null) {
				this.RecycleEffect();
			}
			this.particles = this.effectsPool.Spawn<ParticleSystem>(GetEffectIndex(effect));
			this.particles.transform.SetParent(this.hero.transform, false);
			this.particles.Play();
		}


		void RecycleMeleeEffects()
		{
			foreach (var effect in this.meleeAttackEffects) {
				RecycleEffectParticles(effect);
			}
			// Nulling the slots lets a later recycle pass skip them through the null check in
			// RecycleEffectParticles.
			System.Array.Clear(this.meleeAttackEffects, 0, this.meleeAttackEffects.Length);
			this.meleeEffectsSpawned = false;
		}


		void RecycleRangeEffects()
		{
			foreach (var kv in this.rangeHitEffects) {
				RecycleEffectParticles(kv.Value);
			}
			this.rangeHitEffects.Clear();
			
			RecycleEffectParticles(this.rangeAttackEffect);
			this.rangeAttackEffect = null;
		}


		/// <summary>
		/// Stops and clears the system before pooling so a reused instance starts with no leftover
		/// particles.
		/// </summary>
		void RecycleEffectParticles(ParticleSystem ps)
		{
			if (ps == null) return;
			ps.Stop();
			ps.Clear();
			this.effectsPool.Recycle(ps);
		}


		/// <summary>
		/// Spawns once per cycle; later calls only replay the cached systems until
		/// RecycleMeleeEffects resets the flag.
		/// </summary>
		void SpawnMeleeEffects()
		{
			if (this.meleeEffectsSpawned) return;
			for (int i = 0; i < this.meleeAttackEffectRoots.Length; i++) {
				meleeAttackEffects[i] = SpawnEffectParticles(meleeAttackEffectRoots[i], meleeAttackEffectKind);
			}
			this.meleeEffectsSpawned = true;
		}
		
		ParticleSystem SpawnEffectParticles(Transform parentTransform, HeroesEffect kind)
		{
			var ps = this.effectsPool.Spawn<ParticleSystem>((int)kind);
			var transf = ps.transform;
			transf.SetParent(parentTransform, false);
			transf.localPosition = Vector3.zero;
			transf.localRotation = Quaternion.identity;
			return ps;
		}
		

		/// <summary>
		/// Requires particles to be set; the state machine reaches it only after AssignEffect has
		/// assigned one.
		/// </summary>
		void RecycleEffect()
		{
			this.particles.Stop();
			this.particles.Clear();
			this.effectsPool.Recycle(this.particles);
			this.particles = null;
		}


		/// <summary>
		/// Swaps in the disappear material with progress 0 and enters HidingFirst; AnimateStates
		/// does the rest.
		/// </summary>
		public void Hide()
		{
			this.AssignEffect(HeroesEffect.Hide);
			
			this.animInitialScale = heroBaseScale * heroCurrentScale;
			this.animTargetScale = this.animTargetScale * 0.05f;

			this.heroRootTransform.localScale = animInitialScale;			

			// active animation
			this.PlayAnim(this.animIdleIndex);
			
			this.animTimer = 0;
			this.animState = AnimState.HidingFirst;
			
			this.characterRenderer.material = this.disappearMaterial;
			this.disappearMaterial.SetFloat(idDisappearProg, 0);
		}


		/// <summary>
		/// Starts at 5% of the target scale: with base 1 and scale 2, the target is 2 and the start
		/// is 0.1.
		/// </summary>
		void MakeSpawnParticles()
		{
			this.AssignEffect(HeroesEffect.Spawn);
			
			this.animTargetScale = heroBaseScale * heroCurrentScale;
			this.animInitialScale = animTargetScale * 0.05f;

			this.heroRootTransform.localScale = animInitialScale;		
			
			this.PlayAnim(this.animIdleIndex);

			this.animTimer = 0;
			this.animState = AnimState.SpawnParticles;
		}

		/// <summary>
		/// Every phase is judged against one animTimer, so later thresholds are absolute times from
		/// the start of the sequence.
		/// </summary>
		void AnimateStates(float deltaTime)
		{
			if (this.animState == AnimState.Idle) return;

			this.animTimer += deltaTime;

			switch (this.animState)
			{
				case AnimState.SpawnParticles:
				{
					if (this.animTimer >= spawnActivateHeroTiming)
					{
						this.animState = AnimState.Appeared;
					}
					break;
				}
				
				case AnimState.Appeared:
				{
					// Divides by the full spawnDuration, not by the time left after activation,
					// which is why growth starts partway along.
					this.heroRootTransform.localScale = Vector3.Lerp(this.animInitialScale, this.animTargetScale, Mathf.Clamp01(this.animTimer / spawnDuration));
					
					if (this.animTimer >= spawnDuration)
					{
						this.heroRootTransform.localScale = this.animTargetScale;
						
						this.animState = AnimState.Idle;

						this.RecycleEffect();
					}
					break;
				}
				
				case AnimState.HidingFirst:
				{
					if (this.animTimer < this.hideShaderDuration)
					{
						this.disappearMaterial.SetFloat(idDisappearProg, Mathf.Clamp01(this.animTimer / this.hideShaderDuration));
					}
					else
					{
						// Once the shader phase is over, the character is hidden while the
						// particles keep playing into the second phase.
						this.disappearMaterial.SetFloat(idDisappearProg, 0);
						this.characterRenderer.enabled = false;
						this.animState = AnimState.HidingSecond;
					}
					break;
				}
				
				case AnimState.HidingSecond:
				{
					if (this.animTimer >= this.hideParticlesDuration)
					{
						this.animState = AnimState.Idle;
						this.RecycleEffect();
					}
					break;
				}
				case AnimState.DestroyingFirst:
				{
					if (this.animTimer < this.dieShaderDuration)
					{
						this.disappearMaterial.SetFloat(idDisappearProg, Mathf.Clamp01(this.animTimer / this.dieShaderDuration));
					}
					else
					{
						this.disappearMaterial.SetFloat(idDisappearProg, 0);
						this.characterRenderer.enabled = false;
						this.animState = AnimState.DestroyingSecond;
					}
					break;
				}
				
				case AnimState.DestroyingSecond:
				{
					if (this.animTimer >= this.dieParticlesDuration)
					{
						// The end of death also returns any melee and range attack effects to the
						// pool.
						this.animState = AnimState.Idle;
						this.RecycleEffect();
						// also stop any attack effects
						this.RecycleMeleeEffects();
						this.RecycleRangeEffects();
					}
					break;
				}
			}
		}
		/// <summary>
		/// Speed saved by Pause and written back by Resume; Resume restores it only if a clip is
		/// still playing.
		/// </summary>
		float pauseAnimSpeed = 1f;
		
		public void Pause()
		{
			if (this.animBody.isPlaying) {
				var st = this.animBody[this.playingClipName];
				this.pauseAnimSpeed = st.speed;
				st.speed = 0;
			}
			if (this.particles != null) {
				this.particles.TryPause();
			}
		}


		public void Resume()
		{
			if (this.animBody.isPlaying) {
				var st = this.animBody[this.playingClipName];
				st.speed = this.pauseAnimSpeed;
			}
			if (this.particles != null) {
				this.particles.TryResume();
			}
		}


		/// <summary>
		/// Plays the range clip plus a sound chosen by hero type; types other than Shedu and Zipsy
		/// get no sound.
		/// </summary>
		public void AttackRange(float damageRangeWarmupTime)
		{
			PlayAnim(this.animRangeIndex);

			if (audioProvider != null) {
				switch (this.hero.heroType) {
					case HeroesHero.HeroTypeName.Shedu:
						this.audioProvider.PlayAudio("range_attack_shedu", this.hero.speaker);
						break;
					case HeroesHero.HeroTypeName.Zipsy:
						this.audioProvider.PlayAudio("range_attack_zipsy", this.hero.speaker);
						break;
				}
			}
		}
		
		
		public void CooldownRange(float damageRangeCooldownTime) 
		{
		}
		

		public void Loot()
		{
			PlayAnim(this.animLootIndex);
		}


		public void StopRangeAttack()
		{
			PlayAnim(this.animWalkIndex);
		}
		

		/// <summary>
		/// Restarts the flash at full strength, even while one is already fading.
		/// </summary>
		public void TakeDamage()
		{
			this.hitTimer = 0;
		}


		public void Die()
		{
			this.AssignEffect(HeroesEffect.Destroy);
			
			this.animTimer = 0;
			this.animState = AnimState.DestroyingFirst;
			this.PlayAnim(this.animIdleIndex);
			
			this.characterRenderer.material = disappearMaterial;
			this.disappearMaterial.SetFloat(idDisappearProg, 0);

			if (this.audioProvider != null) {
				this.audioProvider.PlayAudio("hero_killing", this.hero.speaker);
			}
		}


		public void SetWalkSpeed(float speed)
		{
			AnimationState walkAnimState = this.animBody[this.walkClipName];
			walkAnimState.speed = speed * this.walkSpeedFactor;
		}


		public void WalkBack(float speed)
		{
			walkClipName = this.PlayAnim(this.animWalkIndex, speed * this.walkSpeedFactor);
		}


		public void WalkForward(float speed)
		{
			walkClipName = this.PlayAnim(this.animWalkIndex, speed * this.walkSpeedFactor);
		}


		/// <summary>
		/// PlayAnimDuration stretches or squeezes the clip so its whole length fits attackTime.
		/// </summary>
		public void AttackMelee(float animTimeOffset, float attackTime)
		{
			this.PlayAnimDuration(this.animMeleeIndex, animTimeOffset, attackTime);
		}


		/// <summary>
		/// A timing index beyond the number of roots plays nothing.
		/// </summary>
		public void PlayAttackMeleeEffect(int meleeTimingIndex)
		{
			this.SpawnMeleeEffects();
			if (this.meleeAttackEffects != null && meleeTimingIndex < this.meleeAttackEffects.Length) {
				this.meleeAttackEffects[meleeTimingIndex].Play();
			}
		}
		

		public void PlayAttackRangeEffect()
		{
			if (this.rangeAttackEffectKind == HeroesEffect.None) return;
			if (this.rangeAttackEffect == null) {
				rangeAttackEffect = SpawnEffectParticles(rangeEffectRoot, rangeAttackEffectKind);
			}
			this.rangeAttackEffect.Play();
		}


		/// <summary>
		/// The effect is picked by the attacker's type, and types without a mapping return early.
		/// </summary>
		public void PlayHitRangeEffect(HeroesHero.HeroTypeName agressorType)
		{
			var effectKind = GetRangeHitEffectKind(agressorType);
			if (effectKind == HeroesEffect.None) return;
			ParticleSystem effect = null;
			this.rangeHitEffects.TryGetValue(effectKind, out effect);
			if (effect == null) {
				effect = SpawnEffectParticles(this.rangeEffectRoot, effectKind);
				this.rangeHitEffects[effectKind] = effect;
			}
			effect.Play();
		}


		HeroesEffect GetRangeHitEffectKind(HeroesHero.HeroTypeName heroType)
		{

			switch (heroType) {
			case HeroesHero.HeroTypeName.Anu :
				return HeroesEffect.ElementalRangeHit;
			case HeroesHero.HeroTypeName.Shedu:
				return HeroesEffect.GolemRangeHit;
			default:
				return HeroesEffect.None;
			}
		}


		public void PlayAttackMeleeSound()
		{
			if (audioProvider != null) {
				switch (this.hero.heroType) {
				case HeroesHero.HeroTypeName.Anu :
					this.audioProvider.PlayAudio("melee_attack_anu", this.hero.speaker);
						break;
					case HeroesHero.HeroTypeName.Shedu:
						this.audioProvider.PlayAudio("melee_attack_shedu", this.hero.speaker);
						break;
					case HeroesHero.HeroTypeName.Zipsy:
						this.audioProvider.PlayAudio("melee_attack_zipsy", this.hero.speaker);
						break;
				}
			}
		}


		public void StopFightingMelee()
		{
			PlayAnim(this.animWalkIndex);
		}

		/// <summary>
		/// The hit flash runs before the state machine on each frame.
		/// </summary>
		public void Animate(float deltaTime)
		{
			this.AnimateHit(deltaTime);
			this.AnimateStates(deltaTime);
		}
		

		/// <summary>
		/// Plays at once if nothing is playing, otherwise crossfades over 0.3 seconds; the speed is
		/// set after the switch.
		/// </summary>
		string PlayAnim(int index, float speed = 1f)
		{
			var name = this.charAnimNames[index];
			this.playingClipName = name;
			if (!this.animBody.isPlaying) {
				this.animBody.Play(name);
			} else {
				this.animBody.CrossFade(name, 0.3f);
			}

			var state = this.animBody[name];
			if (state != null) {
				state.speed = speed;
			}
			return name;
		}


		/// <summary>
		/// A 1.4 second clip with duration 0.7 gets speed 2, starting at time offset.
		/// </summary>
		string PlayAnimDuration(int index, float offset, float duration)
		{
			var name = this.charAnimNames[index];
			this.playingClipName = name;
			if (!this.animBody.isPlaying) {
				this.animBody.Play(name);
			} else {
				this.animBody.CrossFade(name, 0.3f);
			}

			var state = this.animBody[name];
			if (state != null) {
				state.time = offset;
				state.speed = state.length / duration;
			}
			return name;
		}
		
		
		public void SetHitHighlight(float highlight)
		{
			this.matPropBlock.SetFloat(this.idHit, highlight);
			this.characterRenderer.SetPropertyBlock(this.matPropBlock);
		}

		/// <summary>
		/// With hitTime 0.25, at 0.1 seconds t is 0.4, so the highlight is 0.6. The frame that
		/// passes hitTime writes 0 and then marks the timer idle.
		/// </summary>
		void AnimateHit(float deltaTime)
		{
			if (this.hitTimer >= 0)
			{
				this.hitTimer += deltaTime;
				
				float t = Mathf.Clamp01(this.hitTimer / this.hitTime);
				this.SetHitHighlight(1f - t);
			
				if (this.hitTimer > this.hitTime) this.hitTimer = -1;
			}
		}


		/// <summary>
		/// Length of the current melee phase, either the wait or the swing.
		/// </summary>
		float meleeAttackTimeNow = -1;

		/// <summary>
		/// If warmTime is longer than meleeAttackTime, it waits for the difference and then swings,
		/// so the swing ends at warmTime. For example, warmTime 1.0 and meleeAttackTime 0.7 give a
		/// 0.3 wait and a 0.7 swing; otherwise the swing is squeezed into warmTime.
		/// </summary>
		public void AttackMelee_old(float warmTime)
		{
			if (warmTime> this.meleeAttackTime) {
				this.meleeAttackTimer = 0;
				this.meleeAttackState = MeleeAttackState.Waiting;
				this.meleeAttackTimeNow = warmTime - this.meleeAttackTime;
			} else {
				this.meleeAttackTimer = 0;
				this.meleeAttackState = MeleeAttackState.Attacking;
				this.meleeAttackTimeNow = warmTime;
			}
		}
		

		/// <summary>
		/// Waiting hands over to Attacking with the timer reset; Attacking tilts the root along
		/// meleeAttackCurve and snaps it upright at the end.
		/// </summary>
		void AnimateMelee(float deltaTime)
		{
			if (this.meleeAttackState == MeleeAttackState.Idle) return;

			this.meleeAttackTimer += deltaTime;

			switch(this.meleeAttackState)
			{
				case MeleeAttackState.Waiting:
				{
					if (this.meleeAttackTimer >= this.meleeAttackTimeNow)
					{
						this.meleeAttackState = MeleeAttackState.Attacking;
						this.meleeAttackTimeNow = this.meleeAttackTime;
						this.meleeAttackTimer = 0;
					}
					break;
				}

				case MeleeAttackState.Attacking:
				{
					float t = this.meleeAttackCurve.Evaluate(Mathf.Clamp01(this.meleeAttackTimer / this.meleeAttackTimeNow));
					this.heroRootTransform.localRotation = Quaternion.Euler(t * meleeAttackMaxAngle, 0, 0);

					if (this.meleeAttackTimer >= this.meleeAttackTimeNow) 
					{
						this.heroRootTransform.localRotation = Quaternion.identity;
						this.meleeAttackState = MeleeAttackState.Idle;
					}
					break; 
				}
			}
		}

		enum MeleeAttackState
		{
			Idle,
			Waiting,
			Attacking
		}


		/// <summary>
		/// Spawn runs SpawnParticles then Appeared; hide and die each run a shader phase, then a
		/// particles phase, then return to Idle.
		/// </summary>
		enum AnimState
		{
			Idle,
			SpawnParticles,
			Appeared,
			HidingFirst,
			HidingSecond,
			DestroyingFirst,
			DestroyingSecond
		}
	}
}
