/*
 * Runs the player's side of hero spawning as a small state machine. A track-button click
 * highlights a track and shows the hero selector. A hero choice then either spawns at once or runs
 * a cog task whose score becomes the hero's score factor. A click reported by InputController
 * steps the selection back or closes it. Init must run before Run, since Init wires the track
 * buttons and creates the end-of-frame wait the coroutines use; Run loads hero power per type and
 * hands OnHeroSelected to the selector UI. Spawning goes through Spawn, which also counts streaks
 * for the Versatile and SheduDozen quests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Galtenor.Metagames.Heroes.Purchases;
using Galtenor.Animations;
using Galtenor.Engine;
using Galtenor.Engine.Audio;
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.Input;
using Galtenor.Tools;
using Galtenor.UI;
using UnityEngine;
using Galtenor.Metagames.Heroes.Quests;


namespace Galtenor.Metagames.Heroes
{
	public class HeroesPlayerSpawner : HeroesBaseHeroesSpawner, IFilteredListener, IInputClickListener
	{
		[Header("Hero Select UI")]
		public HeroSelectorUi heroSelectorUI;
		public bool useInstantSelection = false;

		[Header("Score Factor (CT)")]
		public Vector2 scoreFactorRange = new Vector2(0.00f, 1.00f);

		[Header("Can't spawn")]
		public PopupAnimator cantSpawnBusyPopup;

		[Header("FX")]
		public ParticleSystem heroSpawnFx;
		public Vector3 heroSpawnFxOffset = new Vector3(0f, 0.85f, 0f);

		[Header("Timings")]
		public float heroSpawnFxTime = 2f;

		/// <summary>
		/// Index into Controller's tracks, -1 when none; set by HandleTrackBtnClick and read by
		/// every later selection step, so those steps need a track click first.
		/// </summary>
		private int selectedTrack = -1;
		/// <summary>
		/// Hero choice kept from OnHeroSelected until OnCogTaskFinished spawns it.
		/// </summary>
		private int selectedHeroPrefabIndex = -1;
		private int selectedHeroButtonIndex = -1;
		/// <summary>
		/// Run of consecutive full-factor Shedu spawns; spawns of other hero types leave it
		/// unchanged.
		/// </summary>
		private int sheduCount = 0;
        /// <summary>
        /// Distinct hero indices spawned in a row at full factor, for the Versatile quest.
        /// </summary>
        List<int> spawnedHeroes = new List<int>(3);

		private enum State: int
		{
			Idle,
			/// <summary>
			/// Spot still animating in; hero choices and track clicks are already accepted.
			/// </summary>
			SpotShowing,
			/// <summary>
			/// Spot hiding after a cancel; track clicks and hero choices are ignored until it is
			/// gone.
			/// </summary>
			SpotCancelling,
			HeroSelecting,
			TaskSolving,
			HeroSpawning,
			/// <summary>
			/// Track switched while choosing; the next cancel click only returns to HeroSelecting.
			/// </summary>
			HeroChangeSelection,
			/// <summary>
			/// Controller refused the chosen hero; the next cancel click returns to HeroSelecting
			/// without hiding the spot.
			/// </summary>
			NoEnergy
		}

		private State state = State.Idle;
		/// <summary>
		/// Hero power upgrade value per hero type, refreshed on each Run and passed to AssignHero.
		/// </summary>
		private Dictionary<HeroesHero.HeroTypeName, float> heroPowerFactors = new Dictionary<HeroesHero.HeroTypeName, float> (3);
		private WaitForEndOfFrame waitForEndOfFrame;
		/// <summary>
		/// Vector3.Lerp clamps, so when elapsed overshoots time on the last frame the FX lands
		/// exactly on the end point; with time of zero or less the loop is skipped and the FX stops
		/// at once.
		/// </summary>
		private IEnumerator SpawnFxAnimation(Vector3 from, Vector3 to, float time)
		{
			heroSpawnFx.gameObject.SetActive(true);
			heroSpawnFx.Play();
			
			float elapsed = 0;
			while (elapsed < time)
			{
				elapsed += Time.deltaTime;
				heroSpawnFx.transform.position = Vector3.Lerp(from, to, elapsed / time);
				yield return waitForEndOfFrame;
			}
			heroSpawnFx.Stop();
			heroSpawnFx.gameObject.SetActive(false);
		}
		
		/// <summary>
		/// Needs selectedTrack set; aims the FX at the path's first point on the player side,
		/// raised by heroSpawnFxOffset, and plays nothing when the track can't take a spawn.
		/// </summary>
		public void PlayHeroSpawnFx(Vector3 position)
		{
			HeroesTrackController track = Controller[selectedTrack];
			if (track.CanSpawn(HeroSide.Player, MaxRadius))
			{
				Vector3 heroPosition; Quaternion heroRotation; int segmentIndex;
				track.path.GetTransform(0, HeroSide.Player, out heroPosition, out heroRotation, out segmentIndex);
				StartCoroutine(SpawnFxAnimation(position, heroPosition + heroSpawnFxOffset, heroSpawnFxTime));
			}
		}

		public override void Init(HeroesController controller)
		{
			base.Init(controller);
			
			sheduCount = 0;
            spawnedHeroes.Clear();
            
			waitForEndOfFrame = new WaitForEndOfFrame();

			// Each button's Context holds its track index, which HandleTrackBtnClick reads back to
			// choose the track.
			int i = 0;
			foreach (HeroesTrackController track in controller.tracks)
			{
				track.trackButton.Over += this.HandleTrackBtnOver;
				track.trackButton.Out += this.HandleTrackBtnOut;
				track.trackButton.Click += this.HandleTrackBtnClick;
				track.trackButton.Context = i;
				i++;
			}
			
			InputController.Instance.AddListener(this);
		}

		public override void Run(FastList<int> heroesSet = null)
        {
			base.Run(heroesSet);

			this.state = State.Idle;

			// Only the first three hero types get a power factor, so Spawn's lookup by heroType
			// expects heroes of those types.
			for (int t = 0; t < 3; t++)
			{
				HeroesHero.HeroTypeName heroType = (HeroesHero.HeroTypeName)t;
				Upgrade heroPower = HeroesPurchasesProvider.GetHeroPower(GaltenorEnvironment.Current, heroType);
				heroPowerFactors[heroType] = heroPower.Value;
			}

			this.heroSelectorUI.Init(this.OnHeroSelected, this.HeroesSet, Controller, Controller.infoPanelsController);
		}

		public override void DeltaUpdate(float deltaTime)
		{
			base.DeltaUpdate(deltaTime);
            this.heroSelectorUI.DeltaUpdate(deltaTime);
		}

		public override void Pause()
		{
			base.Pause();
			this.heroSelectorUI.Pause();
		}

		public override void Resume()
		{
			base.Resume();
			this.heroSelectorUI.Resume();
		}

		private void Spawn(int activeTrack, int heroIndex)
		{
			// Instant spawns have no task score, so the factor is drawn at random from
			// scoreFactorRange.
			float scoreFactor = MathExtensions.RandomRange(this.scoreFactorRange);
			this.Spawn(activeTrack, heroIndex, scoreFactor);
		}

		private void Spawn(int activeTrack, int heroIndex, float scoreFactor)
		{
			HeroesTrackController track = Controller[activeTrack];
			if (track.CanSpawn(HeroSide.Player, MaxRadius))
			{
				// The hero is taken from the pool only once the track has room; otherwise nothing
				// happens.
				HeroesHero hero = this.heroesPool.Spawn<HeroesHero>(heroIndex);
				
				scoreFactor = Controller.RecalcScoreFactor(scoreFactor);

			    // Versatile streak at full factor: a repeated index restarts the list from that
			    // hero. Indices 0, 1, 0 leave [0], while 0, 1, 2 reach three, report the quest and
			    // clear. Any spawn below 1 clears the streak.
			    if (scoreFactor >= 1f)
			    {
			        if (this.spawnedHeroes.Contains(heroIndex))
			        {
			            this.spawnedHeroes.Clear();
			        }

			        this.spawnedHeroes.Add(heroIndex);

			        if (this.spawnedHeroes.Count >= 3)
			        {
			            this.spawnedHeroes.Clear();
			            QuestReporter.ReportEvent(QuestEvent.Versatile, 1, 1);
			        }
                }
			    else
			        this.spawnedHeroes.Clear();

                if (hero.heroType == HeroesHero.HeroTypeName.Shedu)
				{
					if (scoreFactor >= 1f)
					{
						sheduCount++;
						// Reported only on the exact twelfth full-factor Shedu in a row; a Shedu
						// below full factor resets the run.
						if (sheduCount == 12)
							QuestReporter.ReportEvent(QuestEvent.SheduDozen, 1, 1);
					}
					else
						sheduCount = 0;
				}

				track.AssignHero(hero, this.effectsPool, HeroSide.Player, scoreFactor, this.heroPowerFactors[hero.heroType]);
			}
		}
		
		#region Input callbacks
		
		private void OnHeroSelected(CogTaskKind cogTaskKind, int heroPrefabIndex, int buttonIndex)
		{
			// Accepted only while the spot is showing or shown; other states log and drop the
			// choice.
			if (this.state != State.HeroSelecting && this.state != State.SpotShowing)
			{
				Debug.LogWarning("OnHeroSelected() : state = " + this.state);
				return;
			}
			
			if (!Controller[this.selectedTrack].CanSpawn(HeroSide.Player, MaxRadius))
			{
				// The track is busy: the popup shows and the state is kept, so another hero or
				// track can be tried.
				this.cantSpawnBusyPopup.ShowWaitHide(null);
				return;
			}
			
			if (!Controller.CanSpawnHero(HeroSide.Player, heroPrefabIndex))
			{
				this.state = State.NoEnergy;
				return;
			}
			
			// Instant mode spawns once the spot hides and then ends the selection. Otherwise only
			// the chosen button stays, and the cog task's result arrives in OnCogTaskFinished.
			if (this.useInstantSelection)
			{
				this.state = State.HeroSpawning;
				heroSelectorUI.HideSpot(
					() =>
					{
						this.Spawn(this.selectedTrack, heroPrefabIndex);
						int newHeroIndex = -1;
						heroSelectorUI.ReplaceButton(buttonIndex, newHeroIndex);
						this.state = State.Idle;
						Controller[selectedTrack].path.highlighter.DeselectPath();
						selectedTrack = -1;
						return;
					});
			}
			else
			{
				heroSelectorUI.HideExcept(buttonIndex);
				this.state = State.TaskSolving;
				this.selectedHeroButtonIndex = buttonIndex;
				this.selectedHeroPrefabIndex = heroPrefabIndex;
				Controller.RunCogTask(cogTaskKind);
			}
		}
		
		
		public override void OnCogTaskFinished(CogTaskKind kind, double score, Action onCanReleasePause)
		{
			base.OnCogTaskFinished (kind, score, onCanReleasePause);
			int newHeroIndex = -1;
			// The pause is released only after the used button is replaced. The hero spawns only
			// for a score above zero, using the score as its factor. selectedTrack is kept here,
			// unlike in the instant path.
			heroSelectorUI.ReplaceButton(this.selectedHeroButtonIndex, newHeroIndex, true,
				()=>
				{
					if (onCanReleasePause != null)
						onCanReleasePause();
					Controller[selectedTrack].path.highlighter.DeselectPath();
					if (score > 0f)
						Spawn(this.selectedTrack,this.selectedHeroPrefabIndex, (float)score);
					this.state = State.Idle;
					return;
				});
		}
		
		
		private void HandleTrackBtnClick(SimpleButton btn)
		{
			// Track clicks are ignored while a task, spawn, cancel, track change or energy prompt
			// is pending.
			if (this.state != State.Idle && this.state != State.HeroSelecting && this.state != State.SpotShowing)
				return;
			
			int prevTrack = this.selectedTrack;
			this.selectedTrack = (int)btn.Context;
			Controller[selectedTrack].path.highlighter.SelectPath();
			
			// While choosing, a different track moves the highlight. From Idle the spot is shown,
			// and the state becomes HeroSelecting once it has appeared.
			if (this.state == State.HeroSelecting || this.state == State.SpotShowing)
			{
				if (this.selectedTrack != prevTrack)
				{
					Controller[prevTrack].path.highlighter.DeselectPath();
					if (this.state != State.SpotShowing)
						this.state = State.HeroChangeSelection;
				}
			}
			else
			{
				this.state = State.SpotShowing;
				this.heroSelectorUI.ShowSpot(
					()=>
					{
						this.state = State.HeroSelecting;
						return;
					});
				Controller.TutorialStepHeroAbout(heroSelectorUI);
			}
		}

		private void CancelHeroSelection()
		{
			// Steps back one level: NoEnergy and HeroChangeSelection return to HeroSelecting, and
			// HeroSelecting hides the spot and goes Idle; other states are left alone.
			if (this.state == State.NoEnergy)
			{
				this.state = State.HeroSelecting;
				return;
			}
			if (this.state == State.HeroChangeSelection)
			{
				this.state = State.HeroSelecting;
				return;
			}
			if (this.state == State.HeroSelecting)
			{
				// Captured now because the hide callback runs later.
				int prevTrack = this.selectedTrack;
				state = State.SpotCancelling;
				this.heroSelectorUI.HideSpot(
					()=>
					{
						Debug.Log("st = " + prevTrack);
						Controller[prevTrack].path.highlighter.DeselectPath();
						this.state = State.Idle;
						return;
					});
			}
		}

		#endregion

		#region IInputClickListener implementation

		public void OnClick()
		{
			StartCoroutine(OnPostponedClick());
		}

		/// <summary>
		/// Waiting to the end of the frame makes cancel see the state set by any button handler in
		/// the same frame, so a track switch that set HeroChangeSelection is undone to
		/// HeroSelecting instead of closing the spot.
		/// </summary>
		IEnumerator OnPostponedClick()
		{
			yield return waitForEndOfFrame;
			CancelHeroSelection();
		}

		#endregion
		
		

		void HandleTrackBtnOut(SimpleButton btn)
		{
		}

		void HandleTrackBtnOver(SimpleButton btn)
		{
		}
		
	}
}
