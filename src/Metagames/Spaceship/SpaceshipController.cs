/*
 * Runs one spaceship metagame session: it spawns enemy waves, lets the player fight them through
 * cog tasks tied to weapons, and reports score, money, progress and quest events. Start connects
 * purchases, Mia, input, the weapon selector and the executor commands. Run resets health from the
 * defense upgrades, picks a starting wave from saved progress and spawns it. When the spawn
 * animation completes, a tutorial step leads to WeaponsReady and a cog task. Cog task results,
 * damage events and enemy fire come back through OnCogTaskFinished, DealDamageToEnemies and
 * DealDamage, which advance waves or end the run. The state field and the metagameEnabled flag
 * decide what Update, selection and pausing do.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Galtenor.Engine;
using Galtenor.Engine.Audio;
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.Purchases;
using Galtenor.Engine.Database;
using Galtenor.Engine.Input;
using Galtenor.Engine.Input.Cursor;
using Galtenor.Engine.Metagames;
using Galtenor.Mia;
using Galtenor.UI;
using Galtenor.Metagames.Spaceship.Purchases;
using Galtenor.Metagames.Spaceship.Purchases.UpgradesImpl;
using Galtenor.Metagames.Spaceship.GuiAnim;
using Galtenor.Metagames.Spaceship.Quests;

namespace Galtenor.Metagames.Spaceship
{
	/// <summary>
	/// Serves as the target that enemies fire at (GetTarget, DealDamage, DealEnemyFire), receives
	/// click and hover callbacks for enemies, and forwards Pause and Resume to the executor
	/// commands.
	/// </summary>
	public class SpaceshipController : MonoBehaviour, IAudioProvider, IFilteredListener, IInputBackListener, IInputListener, IFireTarget, IPausable
	{
		/// <summary>
		/// Update acts only in SpawnPredelay, and CanApplySelection refuses enemy selection in
		/// Idle, SpawnPredelay and Spawning.
		/// </summary>
		public enum State
		{
			Idle,					// Not running
			SpawnPredelay,			// Only when spawnPredelay > 0
			Spawning,				// Playing spawn animation
			WaitWeaponSelect,		// Weapons selection shown and input accepted
			ShowWeapon,				// Selected weapon is appearing
			PlayCogtask,			// Playing Cogtask
			HideWeapon,				// Waiting when weapon is hiding
			GameOver,				// Disabled and waiting for restart decision
		}

		/// <summary>
		/// Always keeps the selector visible and starts a cog task at once. Paused shows the
		/// selector only when the research scenario asks for it, and the metagame stays paused
		/// until a weapon is picked.
		/// </summary>
		public enum WeaponSelectionMode
		{
			Always,
			Paused,
		}

		/// <summary>
		/// Passed to enemy.HitByEquals when a ship dies, to report the quest for killing one ship
		/// with all three weapons.
		/// </summary>
		static readonly CogTaskKind[] s_AllWeapons = new CogTaskKind[]
		{
			CogTaskKind.LaserDrones,
			CogTaskKind.PewPew,
			CogTaskKind.FireStorm,
		};

		[Header("Params")]
		public WeaponSelectionMode weaponSelectionMode;
		/// <summary>
		/// Used by WeaponsReady when no task has been chosen yet. LockWeapon overwrites it during
		/// tutorials.
		/// </summary>
		public CogTaskKind defaultCogTask = CogTaskKind.LaserDrones;
		public float TutorialStartDelay = 3.0f;
		/// <summary>
		/// Start copies this into waitForGameOverReaction once, so changes made after Start have no
		/// effect.
		/// </summary>
		public float GameOverReactionDelay = 2.0f;

		[Header("Dependencies")]
		public EnemySpawner			enemySpawner;
		public Transform			fireTarget;
		public Transform			selectionFrame;
		public WeaponSelector		weaponSelector;
		public SpaceshipResearchScenario researchScenario;
		public MiaBehaviour mia;
		public AudioSpeaker Speaker;
		public GameoverPopupController gameoverController;
		public SceneTransition sceneTransition;
		public Galtenor.Engine.Input.Cursor.Cursor cursor;
		public AnimController guiAnimController;
		public Transform achievementsBadge;

		[Header("Infographics")]
		public GameObject sessionFinishedLabel;

		[Header("Texts")]
		public TextMesh hpText;
		public TextMesh statsText;
		public Text waveNumberText;
		public Text scoreText;
		public Text moneyText;

		/// <summary>
		/// Limit on the account counter Spaceship.Metagame.FirestormHintsShown. Once the counter
		/// reaches it, CheckHasEnemiesWithShield forces no more FireStorm hints.
		/// </summary>
		[Header("Hints")]
		public int hintsFirestormShowCount = 1;

		[Header("Animators")]
		public PlayerDamageAnimations damageAnimations;
		public EnemySpawningSequence spawningSequence;

		/// <summary>
		/// If spawnPredelay is zero or less, SpawnAwait spawns the next wave at once. Otherwise
		/// Update counts it down in the SpawnPredelay state.
		/// </summary>
		[Header("Waves")]
		[Tooltip("Delay spawning each wave after the initial one")]
		public float			spawnPredelay = 2.0f;
		/// <summary>
		/// Only the first SpawnWave of this component's lifetime waits this long, because
		/// guiAnimHappened is only ever set to true.
		/// </summary>
		public float			firstWaveSpawnPredelay = 1.5f;

		/// <summary>
		/// Applied in Run only when saved progress holds a last wave of 0 or more.
		/// </summary>
		[Tooltip("How many waves back player starts as comparing to previous (waves) progress")]
		public int wavesFallbackAmount = 3;

		[Header("Bonuses")]
		public SpaceBonusesController	bonusesController;

		public SpaceWavesManager		wavesManager;

		/// <summary>
		/// Set by LoadDefenseUpgrades on each Run. It is also the cap for AddHealth and the value
		/// that RechargeShields restores.
		/// </summary>
		public int InitialShields { get; private set; }
		public int InitialArmor { get; private set; }

		/// <summary>
		/// One-shot flag. When set, the next RunCurrentTask selects no ship and then clears the
		/// flag.
		/// </summary>
		public bool	weaponSelectionDisabled	{ get; set; }

		public CogTaskKind CurrentTask
		{
			get
			{
				return currentTaskKind;
			}
		}

		public int CurrentShields
		{
			get { return currentShields; }
		}

		public int CurrentArmor
		{
			get { return currentArmor; }
		}

		public int CurrentWave
		{
			get { return currentWaveNum; }
		}

		public SpaceWave CurrentWaveDesc
		{
			get { return currentWaveDesc; }
		}

		int Score
		{
			get { return scoreAmount; }
		}

		[Header("Analytics")]
		public Galtenor.Analytics.EventDesc
			analyticsGameOverEvent;

		[Header("Debug")]
		public bool	debugDealDamage;
		public int	debugStartingWave;

		State	state;

		/// <summary>
		/// Zero-based wave index. The UI shows it plus one.
		/// </summary>
		int		currentWaveNum;
		/// <summary>
		/// Wave at which the current run began. SpawnWave_Do uses it to count ten waves cleared
		/// without armor damage.
		/// </summary>
		int		runFirstWaveNum;
		SpaceWave				currentWaveDesc;

		PurchasesManager		purchasesManager;
		ISpaceshipExecutorCommands commands;
		CogTaskKind				currentTaskKind;
		/// <summary>
		/// Target for single-target damage when a DamageEvent has no ShipsIds. Undefined means no
		/// ship is selected.
		/// </summary>
		EnemyId					selectedShipId = EnemyId.Undefined;

		int		currentShields;
		int		currentArmor;
		/// <summary>
		/// Only ever incremented, by the Respawn and RestoreHealth death paths, so Run does not
		/// clear it between restarts.
		/// </summary>
		int		diesCount;
		int		enemiesKilled;
		float	timer;

		WaitForSeconds			waitForGameOverReaction;
		// The run's pending first wave, tutorial start or game-over reaction; Terminate stops it
		// and leaves the quest timers started in Start running.
		Coroutine				runCoroutine;

		BaseWeapon				currentWeapon;
		/// <summary>
		/// Once true, SpawnWave skips the first-wave delay, the GUI animation and TutorialStart.
		/// </summary>
		bool guiAnimHappened = false;
		bool					metagameEnabled;
		int						scoreAmount;
		bool							firestormHintIsShowing = false;
		bool							armorDamageReceived = false;
		bool							anyEnemyInWaveDamaged = false;
		/// <summary>
		/// Counts consecutive waves cleared with onlyUsedFirestorm set. The quest fires only when
		/// the count reaches exactly 5.
		/// </summary>
		int								firestormOnlyWaves = 0;
		/// <summary>
		/// True while the wave's damage has come only from FireStorm since its first hit (see
		/// DealDamageToEnemies).
		/// </summary>
		bool							onlyUsedFirestorm = false;
		/// <summary>
		/// Task whose help track Mia is playing, kept together with that track so
		/// OnMiaTrackComplete can match them. Unknown means no help is playing.
		/// </summary>
		CogTaskKind						miaContextHelpPlaying = CogTaskKind.Unknown;
		ScenarioTrack					miaContextHelpTrack;
		/// <summary>
		/// Consecutive cleared waves that ended with shields at 0 or below. SpawnAwait resets it as
		/// soon as shields are above zero.
		/// </summary>
		int								numSeqWavesWithZeroShield = 0;
		/// <summary>
		/// Counts restarts from the game-over popup. It wraps to 0 after every fifth restart.
		/// </summary>
		int								replayCount = 0;
		/// <summary>
		/// Set in OnApplicationQuit, so OnDestroy during shutdown skips the normal-exit quest
		/// report.
		/// </summary>
		bool							isQuiting = false;

        // Awake is called when the script instance is being loaded
        void Awake()
        {
            // Done in Awake so the bonuses controller has its back reference before Start and
            // before any Run.
            bonusesController.Init(this);
        }

		// Use this for initialization
		void Start()
		{
			// Cached once so GameOverReaction can reuse the same wait object for every game over.
			waitForGameOverReaction = new WaitForSeconds(GameOverReactionDelay);

			purchasesManager = GaltenorEnvironment.Current.PurchasesManager;
			// Subscribing and then calling the handler with the current amount fills the money
			// label at once, instead of waiting for the first change.
			purchasesManager.OnIngameCurrencyAmountChanged += PurchasesManager_OnIngameCurrencyAmountChanged;
			PurchasesManager_OnIngameCurrencyAmountChanged(purchasesManager.GetIngameCurrencyAmount());


            // Mia's hover greeting and click help are routed through this controller so they can
            // be muted during tutorials.
            mia.Over            += OnMiaOver;
            mia.Click           += OnMiaClick;
			mia.SetAudioProvider(this);

			cursor.SetColor(MetagameKind.Spaceship);

			researchScenario.Init(this);

			// The executor hands back the command interface through this callback. Start calls
			// commands.PlayAudio a few lines later, so it relies on the callback having set
			// commands by then.
			Executor.LevelLoaded(this, (ISpaceshipExecutorCommands commandsInterface) =>
			{
				commands = commandsInterface;
			});

			// The selector reports picks to OnWeaponSelected. It starts hidden, and WeaponsReady
			// or ShowWeaponSelector shows it.
			weaponSelector.Init(OnWeaponSelected, enemySpawner.Enemies, this);
			weaponSelector.Hide();

			InputController.Instance.AddListener(this);

			// Background music is played with a null speaker, while the per-event sounds go
			// through Speaker or an enemy speaker.
			commands.PlayAudio(new SpaceshipAudio(Galtenor.Engine.Events.EventSource.Metagame, "galtenor_space_loopable_jg_v01", null));

            // WaitForSeconds counts scaled game time, so the 30-minute report fires only if this
            // component stays alive and its coroutines are not stopped for that long.
            StartCoroutine(Wait30Minutes());
            StartCoroutine(WaitOneSecond());
            mia.TrackCompleted += OnMiaTrackComplete;
		}

		void PurchasesManager_OnIngameCurrencyAmountChanged(int newAmount)
		{
			moneyText.text = newAmount.ToString();
		}

        IEnumerator Wait30Minutes()
        {
            yield return new WaitForSeconds(30 * 60);
            QuestReporter.ReportEvent(QuestEvent.Play30Minutes, 1, 1);
        }

        IEnumerator WaitOneSecond()
        {
            yield return new WaitForSeconds(1);
            QuestReporter.ReportEvent(QuestEvent.EnterStardust, 1, 1);
        }

        void OnApplicationQuit()
        {
            // Unity calls OnApplicationQuit before OnDestroy on shutdown, so the -1 report here
            // replaces the +1 normal-exit report in OnDestroy.
            isQuiting = true;
            QuestReporter.ReportEvent(QuestEvent.ExitToPrinoza_Breaking, -1, 1);
        }

        void OnDestroy()
		{
			purchasesManager.OnIngameCurrencyAmountChanged -= PurchasesManager_OnIngameCurrencyAmountChanged;

            // Leaving the scene while still on wave index 0 reports the negative value for the
            // first-wave quest.
            if (currentWaveNum == 0)
            {
                QuestReporter.ReportEvent(QuestEvent.KillFirstWave_Breaking, -1, 1);
            }

            // A normal scene exit counts as leaving to Prinoza. Quitting the application reports the
            // opposite value from OnApplicationQuit instead.
            if (!isQuiting)
            {
                QuestReporter.ReportEvent(QuestEvent.ExitToPrinoza_Breaking, 1, 1);
            }
		}

		void OnMiaOver()
		{
            // While the current task's tutorial is started, hovering Mia plays no greeting and
            // clicking her plays no task help.
            if (!IsTutorialActive)
            {
                mia.PlayGreeting();
            }
		}

		void OnMiaClick()
		{
            if (!IsTutorialActive)
            {
                // Stores the task and the returned track so the quest is credited only when that
                // exact track finishes.
                miaContextHelpPlaying	= currentTaskKind;
                miaContextHelpTrack		= mia.PlayTaskHelp(MetagameKind.Spaceship, currentTaskKind);
            }
		}

		void OnMiaTrackComplete(ScenarioTrack track, bool isFinished)
		{
			// Only a track that finished and is the same object as the stored help track counts.
			// Any other Mia track leaves the pending help unchanged.
			if (isFinished && miaContextHelpPlaying != CogTaskKind.Unknown && object.ReferenceEquals(miaContextHelpTrack, track))
			{
				switch (miaContextHelpPlaying)
				{
					case CogTaskKind.LaserDrones:
						QuestReporter.ReportEvent(QuestEvent.MiaSpeechAboutLaserDrones, 1, 1);
						break;
					case CogTaskKind.PewPew:
						QuestReporter.ReportEvent(QuestEvent.MiaSpeechAboutPewPew, 1, 1);
						break;
					case CogTaskKind.FireStorm:
						QuestReporter.ReportEvent(QuestEvent.MiaSpeechAboutFireStorm, 1, 1);
						break;
				}

				miaContextHelpPlaying = CogTaskKind.Unknown;
				miaContextHelpTrack = null;
			}
		}

		public void PlayMiaReaction(BaseMiaReaction evt)
		{
			if (!IsTutorialActive)
			{
				mia.PlayReaction(evt);
			}
		}

		void OnMetagameSessionFinished()
		{
			// Stops the run, then shows and animates the finished label. Clicking the label
			// reports victory.
			Terminate();

			sessionFinishedLabel.SetActive(true);
			sessionFinishedLabel.GetComponent<Animation>().Play();

			sessionFinishedLabel.GetComponent<SimpleButton>().Click += OnSessionFinishedLabelClicked;
		}

		void OnSessionFinishedLabelClicked(SimpleButton obj)
		{
			// The handler removes itself, so each subscription reports victory at most once.
			sessionFinishedLabel.GetComponent<SimpleButton>().Click -= OnSessionFinishedLabelClicked;
			commands.Victory();
		}

		public State GetState()
		{
			return state;
		}

		public BaseWeapon GetCurrentWeapon()
		{
			return currentWeapon;
		}

		public void Pause()
		{
			commands.SelfPause();
		}

		public void Resume()
		{
			commands.SelfResume();
		}

		public void OnBackClick ()
		{			
			// Back returns to weapon selection only while a cog task is running and the scenario
			// allows leaving it. ShowWeaponSelector still does nothing in Always mode.
			if (researchScenario.CanLeaveCogtask() && state == State.PlayCogtask)
			{
				ShowWeaponSelector();
			}
		}

		// Update is called once per frame
		void Update()
		{
			// While disabled, both the spawn countdown and the debug damage hook are frozen.
			if (!metagameEnabled)
			{
				return;
			}

			switch (state)
			{
				case State.SpawnPredelay:
					UpdateSpawnPredelay();
					break;
			}

			// Inspector debug hook, consumed on the first enabled frame. Integer Random.Range
			// excludes its maximum, so it deals between 500 and 999 damage.
			if (debugDealDamage)
			{
				debugDealDamage = false;
				DealDamage(UnityEngine.Random.Range(500, 1000));
			}
		}
		
		int GetCurrentMoney()
		{
			return purchasesManager.GetIngameCurrencyAmount();
		}

		void LoadDefenseUpgrades()
		{
			// Reads the purchased armor and shield upgrades. Their DefenseValue becomes both the
			// starting and the maximum value for the run.
			var environment = GaltenorEnvironment.Current;

			DefenseUpgrade armor, shields;

			SpaceshipPurchasesProvider.GetDefense(environment, out armor, out shields);

			InitialArmor    = armor.DefenseValue;
			InitialShields  = shields.DefenseValue;
		}

		public void Run()
		{
			// Resets the per-run state: health, kill count, score and the per-wave quest trackers.
			// diesCount, replayCount and guiAnimHappened carry over between runs.
			metagameEnabled			= true;
			LoadDefenseUpgrades();
			currentShields			= InitialShields;
			currentArmor			= InitialArmor;
			enemiesKilled			= 0;
			scoreAmount				= 0;
			armorDamageReceived				= false;
			anyEnemyInWaveDamaged			= false;
			firestormOnlyWaves				= 0;
			onlyUsedFirestorm				= false;
			numSeqWavesWithZeroShield		= 0;
			damageAnimations.Reset(this);

			UpdateHP();

			researchScenario.RunMetagame();

			if(researchScenario.wavesBehavior == SpaceshipResearchScenario.WavesBehavior.AlwaysStartFromBegining)
			{
				currentWaveNum = 0;
			}

			debugStartingWave = -1;

			if (debugStartingWave >= 0)
			{
				currentWaveNum = debugStartingWave;
			}
			else
			{
				// Resumes from saved progress. A stored last wave below 0 means none is saved, and
				// the run starts at wave 0.
				var dataParser = commands.GetDataParser();

				var lastWaveReached = dataParser.GetLastWaveReached();
				if (lastWaveReached < 0)
				{
					currentWaveNum = 0;
				}
				else
				{
					// Example: a last wave of 7 with a fallback of 3 starts at wave 4, while a
					// last wave of 1 gives -2, which is clamped to 0.
					currentWaveNum = lastWaveReached - wavesFallbackAmount;
					if (currentWaveNum < 0)
					{
						currentWaveNum = 0;
					}
				}
			}

			bonusesController.Run();

			UpdateStats();

			// Recorded before spawning so SpawnWave_Do can count the waves cleared in this run.
			runFirstWaveNum = currentWaveNum;
			SpawnWave(currentWaveNum);
		}

		/// <summary>
		/// The run's coroutine stops last. GameOver starts its reaction coroutine after calling this.
		/// </summary>
		void Terminate()
		{
			// Stops the cog task, recycles every spawned enemy weapon and stops bonuses before the
			// player's weapon is disabled.
			commands.TerminateCogTask(false);
			enemySpawner.weaponsPool.RecycleAll();
			bonusesController.Terminate();

			if (currentWeapon != null)
			{
				currentWeapon.Disable();
				currentWeapon = null;
			}

			// With the task cleared, the next RunCogTask sees any kind as a change and plays the
			// weapon's Show animation.
			currentTaskKind = CogTaskKind.Unknown;
			weaponSelector.SetButtonSelected(CogTaskKind.Unknown, false);

			// Disabling also pauses the spawn animation if the state is Spawning, and turns off
			// every enemy ship and enemy weapon.
			SetMetagameEnabled(false);
			if (runCoroutine != null)
			{
				StopCoroutine(runCoroutine);
			}
		}

		void GameOver()
		{
			state = State.GameOver;
			// Analytics receive the score before Terminate. The popup below shows the same score,
			// plus money and the one-based wave.
			analyticsGameOverEvent.ReportValue(Score);

			Terminate();

			runCoroutine = StartCoroutine(GameOverReaction());

            if (currentWaveNum == 0)
            {
                QuestReporter.ReportEvent(QuestEvent.LooseFirstWave, 1, 1);
            }
            commands.UpdateScore(Score);

            QuestReporter.ReportEvent(Prinoza.Quests.QuestEvent.GameOver, 1, 1);
            gameoverController.OnRestartClicked = OnRestartClicked;
			// Restarting from the popup goes through OnRestartClicked, which calls Run again.
			gameoverController.ShowPopup(Score, GetCurrentMoney(), currentWaveNum + 1, MetagameKind.Spaceship);
		}

		public void LoadPrinoza()
		{
			var environment = GaltenorEnvironment.Current;
			// With an environment, metagames are terminated first and loading continues in the
			// callback. Without one, the level loads directly.
			if(null != environment)
			{
				Debug.Log("MetagamesManager.TerminateSafe");
				environment.MetagamesManager.TerminateSafe(LoadPrinozaLevel);
			}
			else
			{
				LoadPrinozaLevel();
			}
		}

		void LoadPrinozaLevel()
		{
			// Input is disabled before the fade, so no clicks reach this scene during the
			// transition.
			InputController.Instance.DisableAllInput();
			sceneTransition.FadeIn(LoadLevel);
		}

		void LoadLevel()
		{
            // FirstLevel is used when it is set. Unidentified falls back to Prinoza.
            var nextLevel = GaltenorApplication.FirstLevel;
            if (nextLevel != GaltenorLevel.Unidentified)
            {
                GaltenorApplication.LoadLevel(nextLevel);
            }
            else
            {
                GaltenorApplication.LoadLevel(GaltenorLevel.Prinoza);
            }
		}

		IEnumerator GameOverReaction()
		{
			yield return waitForGameOverReaction;
			PlayMiaReaction(new SpaceshipMiaReactions(
				Galtenor.Engine.Events.EventSource.Metagame, 
				"GameOver"));
		}

		/// <summary>
		/// Called after a wave is cleared. It tracks streaks of cleared waves with no shields left,
		/// then either spawns at once or enters the timed predelay.
		/// </summary>
		void SpawnAwait()
		{
			if (currentShields <= 0)
			{
				numSeqWavesWithZeroShield++;
				if (numSeqWavesWithZeroShield == 5)
				{
					QuestReporter.ReportEvent(QuestEvent.FiveWavesCompletedWithZeroShields, 1, 1);
				}
			}
			else
			{
				numSeqWavesWithZeroShield = 0;
			}

			if (spawnPredelay <= 0.0f)
			{
				SpawnWave(currentWaveNum);
			}
			else
			{
				timer = 0.0f;
				state = State.SpawnPredelay;
				// The weapon button is shown unselected during the pause between waves.
				// SpawnWave_Do selects it again for waves after index 0.
				weaponSelector.SetButtonSelected(currentTaskKind, false);
			}
		}

		void UpdateSpawnPredelay()
		{
			// Time.deltaTime adds real frame time. With spawnPredelay 2, the wave spawns on the
			// first frame where the running total passes 2 seconds.
			timer += Time.deltaTime;
			if (timer > spawnPredelay)
			{
				SpawnWave(currentWaveNum);
			}
		}

		void SpawnWave(int waveNumber)
		{
			// Only the first wave spawned by this component goes through the delayed path, which
			// also starts the GUI animation and the tutorial. Every later spawn, including after a
			// restart, calls SpawnWave_Do directly.
			if (!guiAnimHappened)
			{
				guiAnimHappened = true;
				// Stored in runCoroutine so Terminate can cancel a first wave that has not spawned
				// yet.
				runCoroutine = StartCoroutine(SpawnWaveDelayed(waveNumber));
			}
			else
			{
				SpawnWave_Do(waveNumber);
			}
        }

		IEnumerator SpawnWaveDelayed(int waveNumber)
		{
			yield return new WaitForSeconds(firstWaveSpawnPredelay);

            guiAnimController.StartAnim();
            
            SpawnWave_Do(waveNumber);
            // TutorialStart runs only on this first, delayed path.
            TutorialStart();
        }

        void SpawnWave_Do(int waveNumber)
        {
            Debug.Log("Spaceship Wave #" + waveNumber);

            // Example: a run that began at wave 4 reports the quest when spawning wave 14, if no
            // armor was lost. armorDamageReceived is reset only in Run.
            if (waveNumber - runFirstWaveNum == 10 && !armorDamageReceived)
            {
                QuestReporter.ReportEvent(QuestEvent.NotLoosingArmor10Waves, 1, 1);
            }

            // Reaching wave index 3 cancels the third-wave death quest with -1. DealDamage credits
            // it on a death at index 2.
            if (waveNumber == 3)
            {
                QuestReporter.ReportEvent(QuestEvent.DieAtThirdWave_Breaking, -1, 1);
            }

            anyEnemyInWaveDamaged = false;
            state = State.Spawning;

            var dataParser = commands.GetDataParser();
            // Progress is saved and flushed on every spawn, so the next Run can resume from it.
            dataParser.SetLastWaveReached(waveNumber);
            dataParser.Flush();

            // Any other waves behavior throws here, after progress has already been saved.
            if (researchScenario.wavesBehavior == SpaceshipResearchScenario.WavesBehavior.AlwaysStartFromBegining)
            {
                currentWaveDesc = wavesManager.GetWaveByNumber(waveNumber);
                bonusesController.WaveChanged(currentWaveDesc);
            }
            else
            {
                throw new NotSupportedException("Only AlwaysStartFromBegining waves behavior is supported");
            }


            // Enemies are created from the wave's per-type counts. Their colliders stay off until
            // a single-target task or the selector needs clicks.
            var typesNums = wavesManager.GetShipTypesNums(currentWaveDesc);
            enemySpawner.Spawn(typesNums, this);
            spawningSequence.PlaySpawning(this, currentWaveNum);

            PlayWaveTitleAudio();

            SetEnemyShipCollidersEnabled(false);

            // Wave index 0 leaves the button unselected, because no task has run yet.
            if (currentWaveNum > 0)
            {
                weaponSelector.SetButtonSelected(currentTaskKind, true);
            }
        }

        void RechargeShields()
		{
			// Shields refill fully after each completed spawn animation. Armor is not restored
			// here.
			currentShields = InitialShields;
			damageAnimations.ResetShields(currentShields);
			UpdateHP();
		}

		/// <summary>
		/// The FireStorm hint is forced only while the account counter is below
		/// hintsFirestormShowCount, and only when FireStorm is not already the task and some enemy
		/// has shields.
		/// </summary>
		void CheckHasEnemiesWithShield()
		{
			var database = GaltenorEnvironment.Current.Account.Database;

			var shownBefore = database.QueryCounter("Spaceship.Metagame.FirestormHintsShown");
			if (shownBefore >= hintsFirestormShowCount || currentTaskKind == CogTaskKind.FireStorm)
			{
				return;
			}

			bool hasShieldedEnemy = false;
			foreach (var enemy in enemySpawner.Enemies)
			{
				if (enemy.Ship.shields > 0)
				{
					hasShieldedEnemy = true;
					break;
				}
			}

			if (hasShieldedEnemy)
			{
				if(weaponSelector.hintController.ForceHint(CogTaskKind.FireStorm))
				{
					firestormHintIsShowing = true;
					// Counted only when ForceHint accepts the hint. OnWeaponSelected removes the
					// hint when FireStorm is picked.
					database.IncrementCounter("Spaceship.Metagame.FirestormHintsShown", 1L);
				}
			}
		}

		public void PlayEnemyAppearsAudio()
		{
			PlayAudio("enemy_appears");
		}

		public void PlayWaveTitleAudio()
		{
			PlayAudio("wave_title");
		}

		/// <summary>
		/// Both PlayAudio overloads do nothing until the executor has supplied commands.
		/// </summary>
		public void PlayAudio(string id)
		{
			if (commands != null)
			{
				commands.PlayAudio(new SpaceshipAudio(Galtenor.Engine.Events.EventSource.Metagame, id, Speaker));
			}
		}

		public void PlayAudio(string id, AudioSpeaker speaker)
		{
			if (commands != null)
			{
				commands.PlayAudio(new SpaceshipAudio(Galtenor.Engine.Events.EventSource.Metagame, id, speaker));
			}
		}

		/// <summary>
		/// Called back when the spawn animation ends. Shields recharge even if the state has moved
		/// on. The tutorial step and the hint check run only while the state is still Spawning.
		/// </summary>
		public void OnSpawningComplete()
		{
			if (currentWaveNum == 0)
			{
				commands.SetSingleFactValue("Spaceship.Metagame.FirstWaveSpawned", "true");
			}

			RechargeShields();

			if (state != State.Spawning)
			{
				return;
			}

			// WeaponsReady is reached through this tutorial's Complete event.
			TutorialStepSpawn();
			CheckHasEnemiesWithShield();
		}

		/// <summary>
		/// Spawning animation and Intro finished
		/// </summary>
		void WeaponsReady()
		{
			if (weaponSelectionMode == WeaponSelectionMode.Always)
			{
				weaponSelector.Show();

				// For the first task of a run, the default weapon's button supplies the weapon
				// object.
				if (currentTaskKind == CogTaskKind.Unknown)
				{
					weaponSelector.SetButtonSelected(defaultCogTask, false);
					var btn = weaponSelector.FindWeaponBtn(defaultCogTask);
					var weapon = btn.weapon;

					OnTaskReadyToStart(defaultCogTask, weapon);
				}
				else
				{
					OnTaskReadyToStart(currentTaskKind, currentWeapon);
				}
			}
			else
			{
				// In Paused mode, OnShipSelected(Undefined) hides the selection frame while the
				// player chooses.
				if (ShowWeaponSelector())
				{
					selectedShipId = EnemyId.Undefined;
					OnShipSelected(selectedShipId);
				}
			}
		}

		bool ShowWeaponSelector()
		{
			// Returns true only when the selector was actually shown. Always mode never enters
			// WaitWeaponSelect.
			if (weaponSelectionMode == WeaponSelectionMode.Always)
			{
				return false;
			}

			if (researchScenario.ShouldShowWeaponSelection())
			{
				state = State.WaitWeaponSelect;

				weaponSelector.Show();
				// Colliders are switched on so enemies can be clicked and hovered while the player
				// chooses.
				SetEnemyShipCollidersEnabled(true);
				researchScenario.UpdateCooldowns();

				// The running task is stopped and the metagame stays paused until
				// OnTaskReadyToStart enables it again.
				commands.TerminateCogTask(false);
				SetMetagameEnabled(false);

				return true;
			}

			return false;
		}

		void OnWeaponSelected(CogTaskKind kind, BaseWeapon weapon)
		{
			if (kind == CogTaskKind.FireStorm && firestormHintIsShowing)
			{
				firestormHintIsShowing = false;
				weaponSelector.hintController.RemoveForcedHint(CogTaskKind.FireStorm);
			}

			if (weaponSelectionMode == WeaponSelectionMode.Paused)
			{
				weaponSelector.Hide();
			}
			else
			{
				weaponSelector.SetButtonSelected(kind, false);
				commands.TerminateCogTask(false);
			}

			SetEnemyShipCollidersEnabled(false);

			// When switching weapons, the old weapon plays its Hide animation and the new task
			// starts only from that callback. The state is HideWeapon until then.
			if (currentWeapon != null)
			{
				state = State.HideWeapon;
				currentWeapon.Hide(() => 
			    { 
					OnTaskReadyToStart(kind, weapon);
				});

				commands.PlayAudio(new SpaceshipAudio(
					Galtenor.Engine.Events.EventSource.Metagame, 
					"weapon_changing", 
					Speaker));
			}
			else
			{
				OnTaskReadyToStart(kind, weapon);
			}
		}

		void OnTaskReadyToStart(CogTaskKind kind, BaseWeapon weapon)
		{
			currentWeapon = weapon;

			SetMetagameEnabled(true);
			RunCogTask(kind);
		}

		public void TerminateMetagame()
		{
			Terminate();
			// Idle makes OnCogTaskFinished ignore results that arrive late.
			state = State.Idle;
		}

		public void SetMetagameEnabled(bool enabled)
		{
			// Update returns early while this flag is false.
			metagameEnabled = enabled;

			// The spawn animation is paused or resumed only while the state is Spawning.
			if (state == State.Spawning)
			{
				if (enabled)
				{
					spawningSequence.Resume();
				}
				else
				{
					spawningSequence.Pause();
				}
			}

			foreach (var enemy in enemySpawner.Enemies)
			{
				EnemyShip ship = enemy.Ship;
				ship.enabled = enabled;
			}

			foreach (Transform weaponLocation in enemySpawner.weaponsPool.AllSpawned)
			{
				EnemyWeapon weapon = weaponLocation.GetComponent<EnemyWeapon>();
				weapon.enabled = enabled;
			}

			if (currentWeapon != null)
			{
				if (enabled)
				{
					currentWeapon.Resume();
				}
				else
				{
					currentWeapon.Pause();
				}
			}
		}

		void UpdateStats()
		{
			// The wave is shown one-based: index 0 appears as 1.
			waveNumberText.text = (1 + currentWaveNum).ToString();
			scoreText.text = this.Score.ToString();

			if (statsText != null)
			{
				statsText.text =
					string.Format("Score: {0}\nWave: {1}\nDeath: {2}",
					Score,
					currentWaveNum + 1,
					diesCount);
			}
		}

		void UpdateHP()
		{
			if (hpText != null)
			{
				// Negative shields or armor are shown as 0.
				hpText.text = string.Format("S: {0} A: {1}", Mathf.Max(0, currentShields), Mathf.Max(0, currentArmor));
			}
		}

		/// <summary>
		/// Every fifth restart in this component's lifetime reports the replay quest, and the count
		/// starts again from 0.
		/// </summary>
		void OnRestartClicked(SimpleButton obj)
		{
			Run();
            replayCount++;
            if (replayCount >= 5)
            {
                replayCount = 0;
                QuestReporter.ReportEvent(Prinoza.Quests.QuestEvent.Replay5Times, 1, 1);
            }
		}

		/// <summary>
		/// FireStorm and LaserDrones hit every enemy, while PewPew hits one selected ship. Any
		/// other kind throws, including Unknown, which CanApplySelection checks for before calling
		/// this.
		/// </summary>
		bool CogTaskHitsAll(CogTaskKind kind)
		{
			switch (kind)
			{
				case CogTaskKind.PewPew:
					return false;

				case CogTaskKind.FireStorm:
				case CogTaskKind.LaserDrones:
					return true;

				default:
					throw new ArgumentException("kind");
			}
		}

		void SetEnemyShipCollidersEnabled(bool enabled)
		{
			foreach (var enemy in enemySpawner.Enemies)
			{
				enemy.Collider.enabled = enabled;
			}
		}

		public void RunCogTask(CogTaskKind kind)
		{
			// A different kind plays the weapon's Show animation first, while the same kind
			// restarts at once. currentWeapon must already be set, as OnTaskReadyToStart does.
			bool contextChanged = currentTaskKind != kind;
			currentTaskKind = kind;

			if (contextChanged)
			{
				state = State.ShowWeapon;
				currentWeapon.Show(RunCurrentTask);
			}
			else
			{
				RunCurrentTask();
			}
		}

		void RunCurrentTask()
		{
			state = State.PlayCogtask;

			EnemyId nextSelectedShipId = EnemyId.Undefined;

			weaponSelector.SetButtonSelected(currentTaskKind, true);

			bool hitsAll = CogTaskHitsAll(currentTaskKind);
			// Area weapons need no target, so colliders go off. A single-target weapon keeps the
			// previous selection or picks a random living enemy.
			if (hitsAll)
			{
				nextSelectedShipId = EnemyId.Undefined;
				SetEnemyShipCollidersEnabled(false);
			}
			else
			{
				if (!selectedShipId.IsUndefined)
				{
					nextSelectedShipId = selectedShipId;
				}
				else
				{
					// Integer Random.Range excludes the upper bound, so the index runs from 0 to
					// Count-1.
					int index = UnityEngine.Random.Range(0, enemySpawner.Enemies.Count);
					nextSelectedShipId = enemySpawner.Enemies[index].Id;
				}

				SetEnemyShipCollidersEnabled(true);

				Debug.Log("newSelectedIndex = " + nextSelectedShipId);
			}

			commands.RunCogTask(currentTaskKind);

			// The task starts before the selection is applied. weaponSelectionDisabled forces no
			// selection for this one call.
			OnShipSelected(weaponSelectionDisabled ? EnemyId.Undefined : nextSelectedShipId);
			weaponSelectionDisabled = false;
		}

		public void OnCogTaskFinished(CogTaskKind kind, double score)
		{
			// Once Idle, late results are dropped. Otherwise the research scenario chooses between
			// rerunning the same task, showing the selector and ending the run.
			if (state == State.Idle)
			{
				return;
			}

			var action = researchScenario.OnCogTaskFinished(kind, score);
			switch (action)
			{
				case SpaceshipResearchScenario.CogtaskFinishedAction.ContinueCogtask:
					commands.RunCogTask(currentTaskKind);
					break;

				case SpaceshipResearchScenario.CogtaskFinishedAction.ShowWeaponsSelection:
					ShowWeaponSelector();
					break;

				case SpaceshipResearchScenario.CogtaskFinishedAction.GameOver:
					GameOver();
					break;
			}
		}

		/// <summary>
		/// Returns the money for a kill, or 0 otherwise, and reports through hasDied whether the
		/// ship died. A kill also adds the enemy's InitialArmor to the score.
		/// </summary>
		int DamageToEnemyShip(EnemyId id, DamageEvent evt, out bool hasDied)
		{
			EnemyDesc enemy = enemySpawner.Enemies[id];
			EnemyShip ship = enemy.Ship;
			
			HitEventFlags hitEvent = enemy.ReceiveDamage(evt);

			if (hitEvent.Died)
			{
				SpaceshipAudio audio = new SpaceshipAudio(
					Galtenor.Engine.Events.EventSource.Metagame, 
					"enemy_destruction", 
					ship.speaker);
				// The ship is recycled only after its destruction sound completes.
				audio.Complete += ship.Recycle;
				commands.PlayAudio(audio);

				bonusesController.ProbablySpawnBonus(enemy.Transform.position);

                if (enemy.HitByEquals(s_AllWeapons))
                {
                    QuestReporter.ReportEvent(QuestEvent.KillOneShipWith3Weapons, 1, 1);
                }
			}
			else if(hitEvent.ShieldDestroyed)
			{
				commands.PlayAudio(new SpaceshipAudio(
					Galtenor.Engine.Events.EventSource.Metagame, 
					"enemy_shield_destruction", 
					ship.speaker));
			}

			if (hitEvent.Died)
			{
				int incomeForKill = Income.GatherRandomIncomeForKill(enemy.Ship);
				hasDied = true;
				// Example: killing an enemy whose InitialArmor is 300 raises the score by 300.
				scoreAmount += enemy.InitialArmor;

				return incomeForKill;
			}
			else
			{
				hasDied = false;
				return 0;
			}
		}

		/// <summary>
		/// Applies one damage event either to each listed ship id or, when ShipsIds is null, only
		/// to the selected ship. It then collects kill income, removes dead enemies and reselects
		/// if the target died. On an empty wave it advances currentWaveNum and asks the scenario
		/// what follows.
		/// </summary>
		public void DealDamageToEnemies(DamageEvent evt)
		{
			// A FireStorm first hit in a wave sets onlyUsedFirestorm, and any other weapon clears
			// it. Example: FireStorm, then PewPew, then FireStorm leaves it false.
			if (!anyEnemyInWaveDamaged && evt.WeaponKind == CogTaskKind.FireStorm)
			{
				onlyUsedFirestorm = true;
			}
			else if (evt.WeaponKind != CogTaskKind.FireStorm)
			{
				onlyUsedFirestorm = false;
			}

			anyEnemyInWaveDamaged = true;

			int money = 0;
			bool diedSomeEnemy = false;
			bool shipDied;

			if (evt.ShipsIds != null)
			{
				foreach (var shipId in evt.ShipsIds)
				{
					int moneyPartial = DamageToEnemyShip(shipId, evt, out shipDied);
					diedSomeEnemy = diedSomeEnemy || shipDied;
					money += moneyPartial;

					if (evt.BonusKind == SpaceBonusKind.Bomb && shipDied)
					{
                        QuestReporter.ReportEvent(QuestEvent.KillShipWithBonusBomb, 1, 1);
					}
				}
			}
			else
			{
				if (selectedShipId.IsDefined)
				{
					int moneyPartial = DamageToEnemyShip(selectedShipId, evt, out shipDied);
					diedSomeEnemy = diedSomeEnemy || shipDied;
					money += moneyPartial;

					if (evt.BonusKind == SpaceBonusKind.Bomb && shipDied)
					{
                        QuestReporter.ReportEvent(QuestEvent.KillShipWithBonusBomb, 1, 1);
					}
				}
			}

			if (diedSomeEnemy)
			{
				Income.CollectIncome(
					GaltenorEnvironment.Current,
					OnIncomeForKill);

				// RemoveDied returns how many enemies it removed, and that number is added to the
				// kill count.
				enemiesKilled += enemySpawner.RemoveDied();

				bool isChanging = false;
				// After removal, a null entry for the selected id means the target died. A random
				// survivor is then selected, if any remain.
				if (selectedShipId.IsDefined && 
					enemySpawner.Enemies[selectedShipId] == null)
				{
					isChanging = true;
				}

				UpdateStats();

				if(isChanging && enemySpawner.Enemies.Count > 0)
				{
					int index = UnityEngine.Random.Range(0, enemySpawner.Enemies.Count);
					OnShipSelected(enemySpawner.Enemies[index].Id);
				}
			}

			// Checked even when no enemy died in this event.
			if (enemySpawner.Enemies.Count <= 0)
			{
				OnShipSelected(EnemyId.Undefined);
				// The quest handling sees the cleared wave's index before it is incremented.
				HandleWaveKilled(evt, currentWaveNum, currentWaveNum + 1);

				currentWaveNum++;
				UpdateStats();

				var action = researchScenario.OnWaveDestroy();
				switch (action)
				{
					case SpaceshipResearchScenario.WaveDestroyedAction.Victory:
						Debug.LogWarning("No more waves");
						state = State.Idle;
						// currentWaveNum - 1 is the wave just cleared.
						ResearchReportWaveComplete(currentWaveNum - 1);
						commands.Victory();
						break;

					case SpaceshipResearchScenario.WaveDestroyedAction.SpawnNextWave:
						commands.TerminateCogTask(true);
						ResearchReportWaveComplete(currentWaveNum - 1);
						// SpawnAwait then handles the between-wave delay and the zero-shield
						// streak.
						SpawnAwait();
						break;
				}
			}
		}

		void ResearchReportWaveComplete(int waveNum)
		{
		}

		void HandleWaveKilled(DamageEvent damageEvent, int currentWaveNum, int nextWaveNum)
		{
			// The currentWaveNum parameter is the cleared wave. For wave 1, the bonus kind of the
			// final blow decides whether the bomb quest is credited (+1) or cancelled (-1).
			if (currentWaveNum == 0)
			{
                QuestReporter.ReportEvent(QuestEvent.KillFirstWave_Breaking, 1, 1);
			}

			if (currentWaveNum == 1)
			{
				if (damageEvent.BonusKind == SpaceBonusKind.Bomb)
				{
					QuestReporter.ReportEvent(QuestEvent.FinishOffSecondWaveWithBomb_Breaking, 1, 1);
				}
				else
				{
					QuestReporter.ReportEvent(QuestEvent.FinishOffSecondWaveWithBomb_Breaking, -1, 1);
				}
			}

			if (onlyUsedFirestorm)
			{
				firestormOnlyWaves++;
				if (firestormOnlyWaves == 5)
				{
                    QuestReporter.ReportEvent(QuestEvent.FirestormOnly5Waves, 1, 1);
				}
			}
			else
			{
				firestormOnlyWaves = 0;
			}

			// Sends the cleared wave one-based and padded to three digits: index 4 is sent as
			// "005".
			Galtenor.Analytics.Logger.ReportSingleShotEvent("Stardust", "WaveKilledFirsttime", (currentWaveNum + 1).ToString("000"));
		}

		void OnIncomeForKill(string itemId, int money, Galtenor.Engine.Purchases.PurchasesManager.TransactionResult result, object context)
		{
			// Money of 0 or less shows nothing. Otherwise the reward hint appears on the EnemyShip
			// passed as context.
			if (money <= 0)
			{
				return;
			}

			var enemyShip = context as EnemyShip;
			enemyShip.SpawnRewardHint(money);
		}

		void OnShipSelected(EnemyId id)
		{
			Debug.Log("OnShipSelected : " + id);

			// A defined id moves the single selection frame onto that ship. Undefined hides the
			// frame and reparents it under this controller.
			if (!id.IsUndefined)
			{
				selectionFrame.gameObject.SetActive(true);
				var enemyShip = enemySpawner.Enemies[id].Ship;
				enemyShip.ApplySelectionFrame(selectionFrame);
			}
			else
			{
				selectionFrame.gameObject.SetActive(false);
				selectionFrame.SetParent(this.transform, false);
			}

			// The executor is told only about defined selections.
			selectedShipId = id;
			if (!id.IsUndefined)
			{
				commands.ShipSelected(id);
			}
		}

		// Increase only, just for bonuses
		public void AddHealth(int shieldsToAdd, int armorToAdd)
		{
			// Example: shields at 40 of 100 plus 80 gives 100. A zero or negative amount leaves
			// the value unchanged.
			int newShields = currentShields + shieldsToAdd;
			if (newShields > currentShields)
			{
				currentShields = Mathf.Min(newShields, InitialShields);
			}

			var newArmor = currentArmor + armorToAdd;
			if (newArmor > currentArmor)
			{
				currentArmor = Mathf.Min(newArmor, InitialArmor);
			}

			damageAnimations.SetHP(currentShields, currentArmor);
		}

		#region IFireTarget

		public Transform GetTarget()
		{
			return fireTarget;
		}

		public void DealDamage(int damage)
		{
			// Shields absorb damage first, and any overflow goes to armor. Example: shields 30,
			// armor 100 and damage 50 leave shields 0 and armor 80, playing the shield-hit,
			// armor-hit and shield-destruction sounds.
			int prevShields = currentShields;
			if (currentShields > 0)
			{
				if (damage > 0)
				{
					commands.PlayAudio(new SpaceshipAudio(Galtenor.Engine.Events.EventSource.Metagame, "player_shield_damage", Speaker));
				}

				if (damage > currentShields)
				{
					damage -= currentShields;
					currentShields = 0;
				}
				else
				{
					currentShields -= damage;
					damage = 0;
				}
			}

			if (damage > 0)
			{
				commands.PlayAudio(new SpaceshipAudio(Galtenor.Engine.Events.EventSource.Metagame, "player_armor_damage", Speaker));
				armorDamageReceived = true;
			}

			// Armor can go negative. UpdateHP displays it as 0.
			currentArmor -= damage;
			
			UpdateHP();

			if (currentArmor <= 0)
			{
				commands.PlayAudio(new SpaceshipAudio(Galtenor.Engine.Events.EventSource.Metagame, "player_destruction", Speaker));
			}
			else if (prevShields > 0 && currentShields <= 0)
			{
				commands.PlayAudio(new SpaceshipAudio(Galtenor.Engine.Events.EventSource.Metagame, "player_shield_destruction", Speaker));
			}

			bool diedNow = false;

			if (currentArmor <= 0)
			{
				// On death the scenario chooses between restarting, a full heal and game over. The
				// damage tutorial step is skipped for the death frame.
				var action = researchScenario.OnPlayerDied();
				diedNow = true;

                if (currentWaveNum == 0)
                {
                    QuestReporter.ReportEvent(QuestEvent.KillFirstWave_Breaking, -1, 1);
                }

                if (currentWaveNum == 2)
                {
                    QuestReporter.ReportEvent(QuestEvent.DieAtThirdWave_Breaking, 1, 1);
                }

                switch (action)
				{
					case SpaceshipResearchScenario.DiedAction.Respawn:
						// Respawn terminates the run and immediately calls Run, which resumes from
						// saved progress.
						Terminate();
						
						diesCount++;
						UpdateStats();

						Run();
						
						break;

					case SpaceshipResearchScenario.DiedAction.RestoreHealth:
						// RestoreHealth refills both values in place, without respawning the wave.
						currentArmor = InitialArmor;
						currentShields = InitialShields;

						diesCount++;
						UpdateStats();
						
						UpdateHP();
						break;

					case SpaceshipResearchScenario.DiedAction.GameOver:
						GameOver();
						break;
				}

			}

			// The animations receive the final values, so after RestoreHealth they show full
			// health.
			damageAnimations.TakeDamage(currentShields, currentArmor);

			if (!diedNow)
			{
				TutorialStepDemage();
			}
		}

        public void DealEnemyFire(EnemyDesc enemy)
		{
			// Enemy types other than these three keep the empty id, which is still passed to
			// PlayAudio.
			string audioId =	string.Empty;
			switch (enemy.Ship.type)
			{
				case EnemyType.Fighter:
					audioId = "fighter_shooting"; break;
				case EnemyType.Cruiser:
					audioId = "cruiser_shooting"; break;
				case EnemyType.Battleship:
					audioId = "battleship_shooting"; break;
			}

			commands.PlayAudio(new SpaceshipAudio(Galtenor.Engine.Events.EventSource.Metagame, audioId, enemy.Ship.speaker));
		}

		public void Clicked(EnemyDesc enemy)
		{
			// Clicks and hovers act only on living enemies while selection is allowed. Hover
			// frames are skipped for the ship that is already selected.
			bool canSelectEnemy = CanApplySelection;

			if (canSelectEnemy && enemy.Alive)
			{
				OnShipSelected(enemy.Id);
			}
		}

		public void OverEnemy(EnemyDesc enemy)
		{
			bool canSelectEnemy = CanApplySelection;

			if (canSelectEnemy && enemy.Alive)
			{
				if (selectedShipId != enemy.Id)
				{
					enemy.Ship.ShowOverFrame();
				}
			}
		}

		public void OutEnemy(EnemyDesc enemy)
		{
			bool canSelectEnemy = CanApplySelection;

			if (canSelectEnemy && enemy.Alive)
			{
				if (selectedShipId != enemy.Id)
				{
					enemy.Ship.HideOverFrame();
				}
			}
		}

		#endregion

		/// <summary>
		/// No selection is allowed during Idle, the predelay or spawning, nor while an area weapon
		/// is active. Before any task is chosen (Unknown), selection is allowed.
		/// </summary>
		bool CanApplySelection
		{
			get
			{
				switch (state)
				{
					case State.Idle:
					case State.SpawnPredelay:
					case State.Spawning:
						return false;

					default:
						if (currentTaskKind != CogTaskKind.Unknown 
							&& CogTaskHitsAll(currentTaskKind))
						{
							return false;
						}

						return true;
				}
			}
		}

		#region Tutorial

		public void OnTutorialStarted()
		{
		}

		void TutorialStart()
		{
			// If the LaserDrones tutorial is not finished, the game is paused and input disabled,
			// and the start step waits TutorialStartDelay. That wait is stored in runCoroutine, so
			// Terminate cancels it.
			if (commands.GetTutorialState(CogTaskKind.LaserDrones) != Galtenor.Engine.Tutorials.TutorialState.Finished)
			{
				Pause();
				InputController.Instance.DisableAllInput();
				
				runCoroutine = StartCoroutine(TutorialDelayedStart());
			}
			else
			{
				TutorialStepStart();
			}
		}

		IEnumerator TutorialDelayedStart()
		{
			yield return new WaitForSeconds(TutorialStartDelay);

			// The game resumes and the input filters are cleared before the greeting step is
			// shown.
			Resume();
			InputController.Instance.ClearFilters();
			
			TutorialStepStart();
		}

		void TutorialStepStart()
		{
			// Locks at most one weapon. LaserDrones is chosen in any state except Finished; PewPew
			// and then FireStorm are chosen only when Started.
			if (commands.GetTutorialState(CogTaskKind.LaserDrones) != Galtenor.Engine.Tutorials.TutorialState.Finished)
			{
				LockWeapon(CogTaskKind.LaserDrones);
			}
			else if (commands.GetTutorialState(CogTaskKind.PewPew) == Galtenor.Engine.Tutorials.TutorialState.Started)
			{
				LockWeapon(CogTaskKind.PewPew);
			}
			else if (commands.GetTutorialState(CogTaskKind.FireStorm) == Galtenor.Engine.Tutorials.TutorialState.Started)
			{
				LockWeapon(CogTaskKind.FireStorm);
			}

			var tutorial = new SpaceshipTutorial(
				Galtenor.Engine.Events.EventSource.Metagame,
				"Laser_001_Greetings");

			// The wave title sound waits until the greeting tutorial completes.
			tutorial.Complete += PlayWaveTitleAudio;
			commands.ShowTutorial(tutorial);
		}

		void TutorialStepSpawn()
		{
			var tutorial = new SpaceshipTutorial(
				Galtenor.Engine.Events.EventSource.Metagame,
				"Laser_002_AboutEnemy");

            tutorial.Complete += WeaponsReady;

            commands.ShowTutorial(tutorial);
		}

		void TutorialStepDemage()
		{
			// While this step plays, an empty input filter is added. It is removed on Complete
			// only if AddFilter accepted it.
			var step = new SpaceshipTutorial(
				Galtenor.Engine.Events.EventSource.Metagame,
				"Laser_008_DamageToPlayer");

			step.Start += () =>
			{
				InputFilter blockFilter = new InputFilter();
				if (InputController.Instance.AddFilter(blockFilter, false))
				{
					step.Complete += () =>
					{
						InputController.Instance.RemoveFilter(blockFilter);
					};
				}
			};

			
			commands.ShowTutorial(step);
		}

		void LockWeapon(CogTaskKind taskKind)
		{
			// Makes the tutorial weapon the default and adds an input filter for cursor clicks on
			// its button.
			defaultCogTask = taskKind;

			InputController.Instance.AddFilter(new InputFilter()
			{
				Listener =	weaponSelector.FindWeaponBtn(taskKind).button,
				Type =		InputType.CursorClick
			}, false);
		}

		/// <summary>
		/// Checks only the current task's tutorial. Before any task is chosen, Unknown is passed to
		/// GetTutorialState.
		/// </summary>
		public bool IsTutorialActive
		{
			get
			{
				return commands.GetTutorialState(currentTaskKind) == Galtenor.Engine.Tutorials.TutorialState.Started;
			}
		}

		#endregion
	}
}
