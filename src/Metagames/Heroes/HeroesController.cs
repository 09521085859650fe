/*
 * Runs one session of the Heroes metagame as a state machine. Start wires every track, spawner,
 * energy, progress and gesheft controller once, then Run resets the per-session quest counters
 * and, at the end of the frame, Run_int loads the level and starts wave 0. While Playing, Update
 * advances every subsystem by the frame delta and then checks for game over or the end of a wave.
 * Cog tasks, tutorial pauses, game over and level completion switch the state and pause or resume
 * tracks and hero spawners. Callbacks from tracks, spawners and ability providers feed score,
 * energy, money hints, crystal lives and quest events, and restarting goes through Clean followed
 * by Run.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

using Galtenor.Engine;
using Galtenor.Engine.Metagames;
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.Events;
using Galtenor.Engine.Audio;
using Galtenor.Engine.Input;
using Galtenor.Engine.Input.Cursor;
using Galtenor.Engine.Purchases;
using Galtenor.Engine.Tutorials;

using Galtenor.Tools;
using Galtenor.Tutorial;
using Galtenor.UI;
using Galtenor.Mia;
using Galtenor.Animations;

using Galtenor.Metagames.Heroes.Quests;
using Galtenor.Metagames.Heroes.Purchases;

namespace Galtenor.Metagames.Heroes
{
    public class HeroesController : MonoBehaviour, IAudioProvider, IHeroesCallbacks, HeroesAbilityDelegate
    {
        #region UNITY EDITOR

        /// <summary>
        /// Shows the game timer rounded to whole seconds; UpdateGameTimer writes it only when the
        /// rounded value changes.
        /// </summary>
        public Text textGameDuration;

        [Header("References")]
        public HeroesTrackController[] tracks;
        /// <summary>
        /// Indexed by (int)HeroSide elsewhere in this class (heroSpawners[(int)side],
        /// heroSpawners[(int)HeroSide.Enemy]), so the array order must match the HeroSide values.
        /// </summary>
        public HeroesBaseHeroesSpawner[] heroSpawners;
        public HeroesBaseTreasuresSpawner[] treasuresSpawners;
        public HeroesAbilityProvider[] abilitiesProviders;
        public HeroesFenceController fenceController;
        public HeroesEnergyController playerEnergyController;
        public HeroesEnergyController enemyEnergyController;
        public HeroesProgressController progressController;
        /// <summary>
        /// Each of these is given the tracks and treasure spawners in InitGame and is run, updated
        /// and cleaned alongside the other subsystems.
        /// </summary>
        public HeroesTracksGesheftController[] gesheftControllers;
        public HeroInfoPanelsController infoPanelsController;
        public MiaBehaviour mia;
        public AudioSpeaker speaker;
        public Galtenor.Engine.Input.Cursor.Cursor cursor;
        public HeroesLevelManager levelManager;
        public HeroesCrystallController crystallLivesController;
        public HeroesLevelPanelController levelPanelController;

        [Header("Tutorial")]
        public HeroesTutorialRefs tutorialRefs;

        [Header("UI")]
        public PopupAnimator popupNotEnoughEnergy;
        /// <summary>
        /// Its restart and next-level callbacks are assigned in Start to HandleRestartGame and
        /// HandleNextLevel.
        /// </summary>
        public LeveloverPopupController popupLevelover;
        public HeroesCogtaskScoreDiagramAnimator scoreDiagram;
        /// <summary>
        /// Both wave labels are written by the waveIndex and wavesTotal setters, so they update
        /// whenever those properties are assigned.
        /// </summary>
        public Text waveCurrentText;
        public Text waveTotalText;

        [Header("Prefabs")]
        public PrefabsPool rangeWeaponsPool;
        public HeroesLootPrefabs lootPrefabs;
        /// <summary>
        /// Spawned by prefab index: 0 for score hints, 1 for money hints and 2 for damage hints
        /// (see ShowScoreHint, ShowMoneyHint, ShowDemageHint).
        /// </summary>
        public PrefabsPool incomeHintPool;

        [Header("Params")]
        public CogTaskKind defaultCogTask = CogTaskKind.Constellation;
        /// <summary>
        /// Passed unchanged to each track's Init.
        /// </summary>
        public float speedFactor = 0.2f;
        /// <summary>
        /// Seconds the metagame stays disabled, with all input off, before the intro tutorial when
        /// the GolemSoul tutorial has started.
        /// </summary>
        public float tutorialStartDelay = 1.0f;

        [Header("Game Duration")]
        public float gameDuration = 600f;

        [Header("Heroes Scale")]
        public float heroesScoreFuncPower = 2f;
        /// <summary>
        /// HeroScaleFunc is linear in these two values: with the defaults a weight factor of 0
        /// gives a scale of 0.7 and a weight factor of 1 gives 0.7 + 0.7 = 1.4.
        /// </summary>
        public float scaleBase = 0.7f;
        public float scaleArgFactor = 0.7f;

        [Header("Gesheft")]
        public int gesheftForLoot = 20;
        public int gesheftForHero = 5;
        public int gesheftForCave = 5;

        [Header("Misc")]
        public Vector3 enemyKillIncomeHintOffset = new Vector3(0f, 5f, 0f);
        public Vector3 lootIncomeHintOffset = new Vector3(0f, 5f, 0f);
        public Vector3 caveIncomeHintOffset = new Vector3(0f, 5f, 0f);
        public Vector3 heroIncomeHintOffset = new Vector3(0f, 5f, 0f);

        [Header("Darken")]
        public float darkenTime = 1f;
        public float darkenMax = 0.5f;

        #endregion

        /// <summary>
        /// Update dispatches on this: only Playing advances the simulation, GameOver and
        /// LevelComplete keep only offside heroes and existing treasures moving, and the other
        /// states do nothing per frame.
        /// </summary>
        private enum State
        {
            Idle,
            Playing,
            SolvingTask,
            TutorialPause,
            GameOver,
            LevelComplete
        }

        private State _state;
        /// <summary>
        /// Every assignment is logged with the old and new state, which makes the transitions
        /// traceable in the console.
        /// </summary>
        private State state
        {
            get { return _state; }
            set
            {
                Debug.LogFormat("Heroes.State : {0} => {1}", _state, value);
                _state = value;
            }
        }

        /// <summary>
        /// Captured by SetMetagameEnabled(false) so that re-enabling can return to the state that
        /// was active before the tutorial pause.
        /// </summary>
        private State prevState;
        /// <summary>
        /// Obtained from Executor.LevelLoaded in Start and used for audio, cog tasks, tutorials,
        /// the data parser and launch params; the PlayAudio overloads skip work while it is still
        /// null.
        /// </summary>
        private IHeroesExecutorCommands commands;
        /// <summary>
        /// The data parser and launch params are fetched lazily in Run_int the first time only, so
        /// levelIndex comes from the launch params just once and later runs keep the value
        /// StartNextLevel increments.
        /// </summary>
        private HeroesDataParser dataParser;
        private HeroesLaunchParams launchParams;

        private int _wavesTotal;
        /// <summary>
        /// The setter also writes the total to waveTotalText.
        /// </summary>
        private int wavesTotal
        {
            get { return _wavesTotal; }
            set
            {
                _wavesTotal = value;
                waveTotalText.text = wavesTotal.ToString();
            }
        }
        private HeroesLevelDefinition currentLevel;
        private int _waveIndex;
        /// <summary>
        /// The setter writes the one-based wave number, so index 0 is shown as "1".
        /// </summary>
        private int waveIndex
        {
            get { return _waveIndex; }
            set
            {
                _waveIndex = value;
                waveCurrentText.text = (waveIndex + 1).ToString();
            }
        }

        private CogTaskKind currentTaskKind;
        private float gameTimer;
        /// <summary>
        /// Last whole-second value written to textGameDuration; ResetGameTimer sets it to -1 so the
        /// next UpdateGameTimer refreshes the text.
        /// </summary>
        private int intGameTimer;
        /// <summary>
        /// Counts restarts that are not level advances; RestartGame reports a quest event and
        /// resets it to 0 on the fifth.
        /// </summary>
        private int replayCount;

        private int levelIndex;
        
        private WaitForEndOfFrame waitEndFrame;

        /// <summary>
        /// Set by OnEnemyHeroInvade when lives reach zero and cleared at the start of each
        /// UpdatePlaying, so game over is handled once every subsystem has updated that frame and
        /// further invasions in the same frame remove no more lives.
        /// </summary>
        private bool gameOverThisFrame;

        /// <summary>
        /// Makes TutorialStepPathSelect show its step once per controller; Run does not reset it.
        /// </summary>
        private bool tutorialStepPathSelectPassed;

        /// <summary>
        /// Indices of tracks whose every cell the player owns, maintained by OnCellOwned to follow
        /// the order in which tracks are captured.
        /// </summary>
        private List<int> currentOwnedTracks = new List<int>(5);

        /// <summary>
        /// Consecutive-kill counter for the SwiftDeath quest, restarted when two kills are 2 or
        /// more seconds apart; reset in Run.
        /// </summary>
        private int killCount;
        /// <summary>
        /// How many tracks have been fully captured in index order starting from track 0;
        /// OnCellOwned reports RoadOrder when it equals the track count.
        /// </summary>
        private int trackOwnageOrder;
        /// <summary>
        /// Wall-clock time of the last cave income, used to detect two incomes within 0.5 seconds.
        /// </summary>
        private DateTime? lastInvadeDate;
        private DateTime? firstKillDate;
        private DateTime? lastKillDate;
        /// <summary>
        /// Handle to the DelayedOverlord coroutine so Clean, ShowLeveloverPopup and OnCellOwned can
        /// stop it before it reports.
        /// </summary>
        private Coroutine overlordRoutine;



        public int TracksCount { get { return tracks.Length; } }

        /// <summary>
        /// Exposes tracks by their index; an out-of-range index throws as for any array.
        /// </summary>
        public HeroesTrackController this[int index]
        {
            get
            {
                return tracks[index];
            }
        }

        /// <summary>
        /// False while a cog task is being solved, during a tutorial pause and once the level is
        /// over.
        /// </summary>
        public bool IsMetagamePlaying { get { return state == State.Playing; } }

        #region Main

        private void Awake()
        {
            // Cached so DarkenAnimation can yield the same instance every frame instead of
            // allocating one per frame.
            waitEndFrame = new WaitForEndOfFrame();
        }

        private void Start()
        {
            // InitGame runs before commands is assigned, so any audio requested during
            // initialization is skipped by the null check in PlayAudio.
            InitGame();

            commands = Executor.LevelLoaded(this);

            commands.PlayAudio(new HeroesAudio(EventSource.Metagame, "heroes_ost_01"));

            mia.Over += OnMiaOver;
            mia.Click += OnMiaClick;

            this.cursor.SetColor(MetagameKind.Heroes);

            popupLevelover.OnRestartClicked = HandleRestartGame;
            popupLevelover.OnNextLevel = HandleNextLevel;

            // Reports one TimeSpend quest event one second after the scene starts.
            StartCoroutine(DelayedReportStart());
        }

        private IEnumerator DelayedReportStart()
        {
            yield return new WaitForSeconds(1f);
            QuestReporter.ReportEvent(QuestEvent.TimeSpend, 1, 1);
        }

        /// <summary>
        /// One-time wiring of every subsystem to this controller; the Run/Clean cycle reuses these
        /// objects for every restart and level change. Tracks receive HeroScaleFunc and this
        /// controller both as callbacks and as ability delegate.
        /// </summary>
        private void InitGame()
        {
            ResetGameTimer();

            infoPanelsController.Init(this);

            foreach (var provider in abilitiesProviders)
            {
                provider.Init(this);
            }

            // Each track's index is its position in the array, which OnCellOwned's ownership order
            // and the middle-track tutorial rely on.
            int index = 0;
            foreach (var track in tracks)
            {
                track.Init(
                    this,
                    index,
                    abilitiesProviders,
                    infoPanelsController,
                    rangeWeaponsPool,
                    speedFactor,
                    HeroScaleFunc,
                    this
                );
                index++;
            }

            foreach (var spawner in heroSpawners)
            {
                spawner.Init(this);
            }

            foreach (var spawner in treasuresSpawners)
            {
                spawner.Init(tracks, lootPrefabs, this, this);
            }

            fenceController.Init(tracks, lootPrefabs.effectsPool, this);

            playerEnergyController.Init();
            enemyEnergyController.Init();

            progressController.Init();

            foreach (var controller in gesheftControllers)
            {
                controller.Init(this, tracks, treasuresSpawners);
            }

            scoreDiagram.Clean();
        }

        /// <summary>
        /// Resets the quest counters and owned-track list, defers the level start to the end of the
        /// frame and starts the Overlord timer at once. That timer reports after 240 seconds unless
        /// Clean, the level-over popup or an enemy-owned track stops it first.
        /// </summary>
        public void Run()
        {
            killCount = 0;
            trackOwnageOrder = 0;
            lastKillDate = null;
            firstKillDate = null;
            lastInvadeDate = null;
            currentOwnedTracks.Clear();
            StartCoroutine(RunPostponed());
            overlordRoutine = StartCoroutine(DelayedOverlord());
        }

        private IEnumerator DelayedOverlord()
        {
            yield return new WaitForSeconds(240f);
            QuestReporter.ReportEvent(QuestEvent.Overlord, 1, 1);
        }

        /// <summary>
        /// Setting Idle stops Update from driving subsystems; Clean then stops every coroutine on
        /// this component.
        /// </summary>
        public void TerminateGame()
        {
            state = State.Idle;
            Clean();
        }

        /// <summary>
        /// Calls Run_int at the end of the current frame rather than inside Run.
        /// </summary>
        IEnumerator RunPostponed()
        {
            yield return new WaitForEndOfFrame();
            Run_int();
        }

        /// <summary>
        /// Loads the current level and wave 0, runs every subsystem, then switches to Playing and
        /// starts the tutorial chain.
        /// </summary>
        void Run_int()
        {
            if (dataParser == null)
            {
                dataParser = commands.GetDataParser();
            }

            if (launchParams == null)
            {
                launchParams = commands.GetLaunchParams();
                this.levelIndex = launchParams.levelIndex;
            }

            // levelIndex must be a valid index into levelManager.levels; the level-over popup
            // offers a next level only when levelIndex < levels.Length - 1.
            currentLevel = this.levelManager.levels[this.levelIndex];
            this.waveIndex = 0;
            this.wavesTotal = this.currentLevel.waves.Length;

            Debug.Log("HeroesController.Run()");

            ResetGameTimer();

            foreach (var provider in abilitiesProviders)
            {
                provider.Run();
            }

            foreach (var track in tracks)
            {
                track.Run();
            }

            // The enemy spawner is found by type and started through StartWave with levelLaunch
            // true, so wave 0 starts without the wave panel; other spawners simply run.
            foreach (var spawner in heroSpawners)
            {
                if (spawner is HeroesEnemySpawner)
                {
                    StartWave(spawner, true);
                }
                else
                {
                    spawner.Run();
                }
            }

            // The crystal spawner receives the level's first-crystal and next-crystal time ranges;
            // every other treasure spawner runs with no arguments.
            foreach (var spawner in treasuresSpawners)
            {
                var randomSpawner = spawner as HeroesRandomTreasuresSpawner;
                if (randomSpawner != null && randomSpawner.IsCrystalSpawner)
                {
                    randomSpawner.Run(currentLevel.firstCrystalTimeRange, currentLevel.nextCrystalTimeRange);
                }
                else
                {
                    spawner.Run();
                }
            }

            // Purchased upgrades set the starting crystal lives (truncated to int) and both energy
            // arguments of the player's energy controller.
            Upgrade lifesUpgrade, energyUpgrade;
            HeroesPurchasesProvider.GetPlayerUpgrades(GaltenorEnvironment.Current, out lifesUpgrade, out energyUpgrade);
            this.crystallLivesController.Run((int)lifesUpgrade.Value, -1);

            playerEnergyController.Run(energyUpgrade.Value, energyUpgrade.Value);
            enemyEnergyController.Run();

            progressController.Run();

            foreach (var controller in gesheftControllers)
            {
                controller.Run();
            }

            // Playing is set only after every subsystem has run, so Update starts calling
            // UpdatePlaying from the next frame on.
            state = State.Playing;

            TutorialStart(this.levelIndex, this.waveIndex);
        }

        /// <summary>
        /// Tears subsystems down in the same order InitGame wires them, then stops all coroutines,
        /// including any darken animation, delayed tutorial start or pending level panel. State is
        /// left unchanged; callers set it.
        /// </summary>
        private void Clean()
        {
            StopCoroutine(overlordRoutine);

            infoPanelsController.Clean();

            foreach (var provider in abilitiesProviders)
            {
                provider.Clean();
            }

            foreach (var track in tracks)
            {
                track.Clean();
            }

            foreach (var spawner in heroSpawners)
            {
                spawner.Clean();
            }

            foreach (var spawner in treasuresSpawners)
            {
                spawner.Clean();
            }

            fenceController.Clean();

            playerEnergyController.Clean();
            enemyEnergyController.Clean();

            progressController.Clean();

            foreach (var controller in gesheftControllers)
            {
                controller.Clean();
            }

            scoreDiagram.Clean();

            StopAllCoroutines();
        }

        #endregion











        #region Public

        /// <summary>
        /// Both overloads do nothing until Start has assigned commands; this one plays through the
        /// given speaker, the other through the controller's default speaker.
        /// </summary>
        public void PlayAudio(string id, AudioSpeaker aspeaker)
        {
            if (commands != null)
            {
                commands.PlayAudio(new HeroesAudio(EventSource.Metagame, id, aspeaker));
            }
        }

        public void PlayAudio(string id)
        {
            if (commands != null)
            {
                commands.PlayAudio(new HeroesAudio(EventSource.Metagame, id, speaker));
            }
        }

        /// <summary>
        /// HeroesPause throws unless the state is Playing, so a second task cannot start while one
        /// is being solved. The kind is stored so Mia's help and IsTutorialActive refer to the
        /// running task.
        /// </summary>
        public void RunCogTask(CogTaskKind kind)
        {
            HeroesPause();
            StartCoroutine(DarkenAnimation(0f, darkenMax));
            currentTaskKind = kind;
            commands.RunCogTask(currentTaskKind);
        }

        /// <summary>
        /// The darken value is a global shader property, so it is reset here rather than left at
        /// whatever value the last animation reached.
        /// </summary>
        void OnDestroy()
        {
            Shader.SetGlobalFloat("Darken", 0f);
        }

        /// <summary>
        /// elapsed / darkenTime reaches at least 1 on the last step and Mathf.Lerp clamps t, so the
        /// final value equals to. With darkenTime 1 at 60 fps this takes about 60 frames; a
        /// darkenTime of 0 or less skips the loop and leaves the value unchanged.
        /// </summary>
        IEnumerator DarkenAnimation(float from, float to)
        {
            float elapsed = 0f;
            while (elapsed < darkenTime)
            {
                elapsed += Time.deltaTime;
                Shader.SetGlobalFloat("Darken", Mathf.Lerp(from, to, elapsed / darkenTime));
                yield return waitEndFrame;
            }
        }

        /// <summary>
        /// Each hero spawner receives HeroesResume as the callback that returns the state from
        /// SolvingTask to Playing. currentTaskKind goes back to Unknown, and the score drives the
        /// diagram animation.
        /// </summary>
        public void OnCogTaskFinished(CogTaskKind kind, double score)
        {
            StartCoroutine(DarkenAnimation(darkenMax, 0f));

            foreach (var spawner in heroSpawners)
            {
                spawner.OnCogTaskFinished(kind, score, HeroesResume);
            }
            currentTaskKind = CogTaskKind.Unknown;

            scoreDiagram.Launch((float)score);
        }

        /// <summary>
        /// Forwards the effect only to spawners that are player spawners.
        /// </summary>
        public void PlayHeroSpawnFx(Vector3 position)
        {
            for (int i = 0; i < heroSpawners.Length; i++)
            {
                var playerSpawner = heroSpawners[i] as HeroesPlayerSpawner;
                if (playerSpawner != null)
                {
                    playerSpawner.PlayHeroSpawnFx(position);
                }
            }
        }


        /// <summary>
        /// Mia's greeting and task help are suppressed while the tutorial of the current task kind
        /// has started.
        /// </summary>
        private void OnMiaOver()
        {
            if (!IsTutorialActive)
            {
                mia.PlayGreeting();
            }
        }

        private void OnMiaClick()
        {
            if (!IsTutorialActive)
            {
                mia.PlayTaskHelp(MetagameKind.Heroes, this.currentTaskKind);
            }
        }

        public void PlayMiaReaction(BaseMiaReaction evt)
        {
            if (!IsTutorialActive)
            {
                mia.PlayReaction(evt);
            }
        }

        /// <summary>
        /// Checks the cost without deducting it: the player pays the prefab's costEnergy, while the
        /// enemy pays the level manager's cost for the hero type at the current level and wave.
        /// </summary>
        public bool HasEnoughEnergyToSpawn(HeroSide side, int heroPrefabIndex)
        {
            var spawner = heroSpawners[(int)side];
            var heroPrefab = spawner.heroesPool.GetPrefab<HeroesHero>(heroPrefabIndex);
            var defaultEnergyCost = side == HeroSide.Player ? heroPrefab.costEnergy : levelManager.GetEnergyCost(heroPrefab.heroType, this.levelIndex, this.waveIndex);
            var energyController = side == HeroSide.Player ? playerEnergyController : enemyEnergyController;

            return energyController.HasEnoughEnergy(defaultEnergyCost);
        }

        /// <summary>
        /// Unlike HasEnoughEnergyToSpawn, this deducts the cost through TakeEnergy. On failure the
        /// player sees the not-enough-energy popup and the energy tip tutorial, while an enemy
        /// failure only returns false.
        /// </summary>
        public bool CanSpawnHero(HeroSide side, int heroPrefabIndex)
        {
            var spawner = heroSpawners[(int)side];
            var heroPrefab = spawner.heroesPool.GetPrefab<HeroesHero>(heroPrefabIndex);
            var defaultEnergyCost = side == HeroSide.Player ? heroPrefab.costEnergy : levelManager.GetEnergyCost(heroPrefab.heroType, this.levelIndex, this.waveIndex);
            var energyController = side == HeroSide.Player ? playerEnergyController : enemyEnergyController;

            if (energyController.TakeEnergy(defaultEnergyCost))
            {
                return true;
            }
            else
            {
                if (side == HeroSide.Player)
                {
                    popupNotEnoughEnergy.ShowWaitHide();
                    TutorialStepEnergy();
                }
                return false;
            }
        }

        /// <summary>
        /// Disabling records the current state and pauses tracks and spawners. Enabling restores
        /// the recorded state only if the state is still TutorialPause, so a change made during the
        /// pause, such as TerminateGame setting Idle, is kept.
        /// </summary>
        public void SetMetagameEnabled(bool value)
        {
            if (!value)
            {
                prevState = this.state;
                this.state = State.TutorialPause;
                PauseAnimations();
            }
            else
            {
                if (this.state == State.TutorialPause)
                {
                    this.state = prevState;
                    ResumeAnimations();
                }
            }
        }

        #endregion

        /// <summary>
        /// Only Playing may move to SolvingTask; any other state throws InvalidOperationException.
        /// </summary>
        public void HeroesPause()
        {
            if (state != State.Playing)
            {
                throw new InvalidOperationException();
            }

            state = State.SolvingTask;
            PauseAnimations();
        }

        /// <summary>
        /// Only SolvingTask may return to Playing; any other state throws
        /// InvalidOperationException.
        /// </summary>
        public void HeroesResume()
        {
            if (state != State.SolvingTask)
            {
                throw new InvalidOperationException();
            }

            state = State.Playing;
            ResumeAnimations();
        }

        #region SavegameSquad

        /// <summary>
        /// Because of the Conditional attribute, calls to this method are compiled only when
        /// GALTENOR_HEROES_PERFORM_SAVEGAME is defined; it stores level, wave, score and lives and
        /// flushes the data parser.
        /// </summary>
        [System.Diagnostics.Conditional("GALTENOR_HEROES_PERFORM_SAVEGAME")]
        void PerformSavegame()
        {
            var savegame = this.dataParser.Savegame;
            savegame.Level = this.levelIndex;
            savegame.Wave = this.waveIndex;
            savegame.Score = progressController.ScoreEarned;
            savegame.Health = this.crystallLivesController.CurrentLives;

            this.dataParser.Flush();
            Debug.LogWarningFormat("Stored savegame : level={0} wave={1} lives={2} score={3}",
                savegame.Level,
                savegame.Wave,
                savegame.Health,
                savegame.Score
            );
        }

        #endregion
        #region Wave & Levels

        /// <summary>
        /// For waves after the first, and not at level launch, shows the one-based wave number and
        /// whether it is the last: with 3 waves and waveIndex 2 this calls ShowWave(3, true). It
        /// then runs the spawner with the wave's hero set and applies the wave's enemy energy
        /// recovery.
        /// </summary>
        public void StartWave(HeroesBaseHeroesSpawner spawner, bool levelLaunch = false)
        {
            Debug.Log("Start wave " + this.waveIndex + " of level " + this.levelIndex);

            if (this.waveIndex > 0 && !levelLaunch)
            {
                this.levelPanelController.ShowWave(this.waveIndex + 1, this.waveIndex == this.wavesTotal - 1);
            }

            spawner.Run(this.levelManager.GetWaveHeroesSet(this.levelIndex, this.waveIndex));

            enemyEnergyController.energyRecoverAmount = this.currentLevel.waves[this.waveIndex].enemyEnergyRecoverAmount;
        }

        /// <summary>
        /// Goes through RestartGame with isNextLevel true, so the replay counter is left untouched.
        /// </summary>
        public void StartNextLevel()
        {
            this.levelIndex++;
            RestartGame(true);
        }

        #endregion
        #region GameOver

        /// <summary>
        /// The Playing check makes game over take effect once; a later call, or one after level
        /// completion, is ignored.
        /// </summary>
        private void OnGameOver()
        {
            if (this.state != State.Playing)
            {
                return;
            }

            this.state = State.GameOver;
            ShowLeveloverPopup(true);

            QuestReporter.ReportEvent(Galtenor.Prinoza.Quests.QuestEvent.GameOver, 1, 1);
        }

        /// <summary>
        /// Like OnGameOver, this acts only from Playing, so level completion and game over cannot
        /// both show the popup.
        /// </summary>
        private void OnLevelComplete()
        {
            if (this.state != State.Playing)
            {
                return;
            }

            this.state = State.LevelComplete;
            ShowLeveloverPopup(false);
        }

        /// <summary>
        /// Records the level score and, only on completion, opens the next level when it is beyond
        /// LevelsOpened: completing level index 2 with LevelsOpened 2 sets level 3 opened. The
        /// next-level button is offered only on completion of a level that is not the last.
        /// </summary>
        void ShowLeveloverPopup(bool gameOver)
        {
            StopCoroutine(overlordRoutine);
            
            PauseAnimations();

            int score = this.progressController.ScoreEarned;
            int money = this.progressController.MoneyEarned;

            dataParser.UpdateLevelScore(this.levelIndex, score);

            if (!gameOver && this.levelIndex + 1 > dataParser.Data.LevelsOpened)
            {
                dataParser.Data.SetLevelOpened(this.levelIndex + 1);
            }

            dataParser.Flush();

            popupLevelover.ShowPopup(score, money, gameOver, (!gameOver) && (this.levelIndex < levelManager.levels.Length - 1), MetagameKind.Heroes);
        }

        void HandleRestartGame(SimpleButton btn)
        {
            RestartGame();
        }

        void HandleNextLevel(SimpleButton btn)
        {
            StartNextLevel();
        }

        void RestartGame(bool isNextLevel = false)
        {
            // ResumeAnimations undoes the pause applied by ShowLeveloverPopup before Clean and Run
            // rebuild the session.
            ResumeAnimations();
            Clean();
            Run();

            if (isNextLevel)
            {
                return;
            }

            // Every fifth plain restart reports Replay5Times and starts the count again; level
            // advances return before this.
            this.replayCount++;
            if (this.replayCount >= 5)
            {
                this.replayCount = 0;
                QuestReporter.ReportEvent(Galtenor.Prinoza.Quests.QuestEvent.Replay5Times, 1, 1);
            }
        }

        #endregion

        /// <summary>
        /// Only tracks and hero spawners are paused here; treasures, abilities and energy simply
        /// stop receiving DeltaUpdate because Update advances them only while Playing.
        /// </summary>
        private void PauseAnimations()
        {
            foreach (var track in tracks)
            {
                track.Pause();
            }
            foreach (var spawner in heroSpawners)
            {
                spawner.Pause();
            }
        }

        private void ResumeAnimations()
        {
            foreach (var track in tracks)
            {
                track.Resume();
            }
            foreach (var spawner in heroSpawners)
            {
                spawner.Resume();
            }
        }

        /// <summary>
        /// Passed to every track as the hero scale function.
        /// </summary>
        private float HeroScaleFunc(float weightFactor)
        {
            return this.scaleBase + weightFactor * this.scaleArgFactor;
        }

        /// <summary>
        /// Raises the score factor to heroesScoreFuncPower.
        /// </summary>
        public float RecalcScoreFactor(float scoreFactor)
        {
            return Mathf.Pow(scoreFactor, this.heroesScoreFuncPower);
        }

        #region UPDATE
        void Update()
        {
            // Pressing Z launches the score diagram with a random value between 0.5 and 1.
            if (Input.GetKeyDown(KeyCode.Z))
            {
                this.scoreDiagram.Launch(UnityEngine.Random.value * 0.5f + 0.5f);
            }

            switch (state)
            {
                case State.Idle:
                case State.TutorialPause:
                    break;

                case State.Playing:
                    UpdatePlaying();
                    break;

                case State.SolvingTask:
                    break;

                case State.GameOver:
                case State.LevelComplete:
                    UpdateLevelOver();
                    break;
            }
        }

        /// <summary>
        /// Tracks update first and return fence counts that are summed. Game over takes precedence
        /// over the wave check, and the wave check runs only when the summed count is positive.
        /// </summary>
        private void UpdatePlaying()
        {
            var delta = Time.deltaTime;

            this.gameOverThisFrame = false;

            int fencesCount = 0;
            foreach (var track in tracks)
            {
                fencesCount += track.DeltaUpdate(delta);
            }

            foreach (var spawner in treasuresSpawners)
            {
                spawner.DeltaUpdate(delta);
            }

            foreach (var provider in abilitiesProviders)
            {
                provider.DeltaUpdate(delta);
            }

            foreach (var spawner in heroSpawners)
            {
                spawner.DeltaUpdate(delta);
            }

            playerEnergyController.DeltaUpdate(delta);
            enemyEnergyController.DeltaUpdate(delta);

            progressController.DeltaUpdate(delta);

            fenceController.DeltaUpdate(delta);

            foreach (var controller in gesheftControllers)
            {
                controller.DeltaUpdate(delta);
            }

            if (gameOverThisFrame)
            {
                OnGameOver();
            }
            else if (fencesCount > 0)
            {
                CheckWaveEnded();
            }
        }

        /// <summary>
        /// After game over or level completion only offside heroes and treasures already on the
        /// field keep animating.
        /// </summary>
        private void UpdateLevelOver()
        {
            var delta = Time.deltaTime;

            foreach (var track in tracks)
            {
                track.UpdateOffsideHeroesOnly(delta);
            }

            foreach (var spawner in treasuresSpawners)
            {
                spawner.UpdateExisting(delta);
            }
        }

        #endregion

        /// <summary>
        /// Mathf.RoundToInt turns 599.6 into 600, so the text changes only when the whole-second
        /// value does.
        /// </summary>
        private void UpdateGameTimer()
        {
            int newTimer = Mathf.RoundToInt(gameTimer);
            if (intGameTimer != newTimer)
            {
                textGameDuration.text = newTimer.ToString();
                intGameTimer = newTimer;
            }
        }

        /// <summary>
        /// A wave ends only when no track holds an enemy hero and the enemy spawner can no longer
        /// spawn. On the last wave this completes the level: with 3 waves, waveIndex 2 ends the
        /// level, while waveIndex 1 advances to wave 2.
        /// </summary>
        public void CheckWaveEnded()
        {
            foreach (var track in tracks)
            {
                if (track.HeroesCount(HeroSide.Enemy) > 0)
                {
                    return;
                }
            }

            var spawner = this.heroSpawners[(int)HeroSide.Enemy];
            if (!spawner.CanSpawn)
            {
                Debug.Log("Wave " + this.waveIndex + " complete");

                if (this.waveIndex == this.wavesTotal - 1)
                {
                    OnLevelComplete();
                }
                else
                {
                    this.waveIndex++;
                    StartWave(spawner);
                }
            }
        }

        #region Gesheft

        /// <summary>
        /// The damage hint shows the damage rounded down, using the enemy-kill offset above the
        /// hero.
        /// </summary>
        public void HandleHeroDamage(HeroesHero hero, float damage)
        {
            ShowDemageHint(hero.transform.position + enemyKillIncomeHintOffset, damage);
        }

        /// <summary>
        /// Only the player's mineral income scores, truncated to int: 4.9 adds 4.
        /// </summary>
        public void HandleGesheftMineralsIncome(HeroSide side, float income)
        {
            if (side != HeroSide.Player)
            {
                return;
            }

            progressController.AddScore((int)income);
        }

        /// <summary>
        /// The hint is placed at the path's second cave loot position. Two cave incomes within 0.5
        /// seconds of wall-clock time report Twins, and the timestamp is updated on every call.
        /// </summary>
        public void HandleGesheftCaveIncome(HeroesPath path)
        {
            var caveLootPosition = path.caveLootPositions[1].position;

            progressController.AddScore(this.gesheftForCave);
            ShowScoreHint(caveLootPosition + caveIncomeHintOffset, this.gesheftForCave);

            var currTime = DateTime.Now;

            if (lastInvadeDate != null)
            {
                var delta = (currTime - lastInvadeDate.Value).TotalSeconds;
                if (delta <= 0.5)
                {
                    QuestReporter.ReportEvent(QuestEvent.Twins, 1, 1);
                }
            }

            lastInvadeDate = currTime;
        }

        /// <summary>
        /// Warlord is reported whenever exactly 7 player heroes are on the tracks, checked before
        /// the side filter so enemy events can also trigger it. Player events with a score below 1
        /// give nothing; the hint uses the path's first cave loot position.
        /// </summary>
        public void HandleGesheftForHero(HeroSide side, HeroesPath path, float score)
        {
            int playerHeroes = 0;

            foreach (var track in tracks)
            {
                playerHeroes += track.HeroesCount(HeroSide.Player);
            }

            if (playerHeroes == 7)
            {
                QuestReporter.ReportEvent(QuestEvent.Warlord, 1, 1);
            }

            if (side != HeroSide.Player || score < 1f)
            {
                return;
            }

            var caveLootPosition = path.caveLootPositions[0].position;

            progressController.AddScore(this.gesheftForHero);
            ShowScoreHint(caveLootPosition + heroIncomeHintOffset, this.gesheftForHero);
        }

        /// <summary>
        /// Enemy captures give no score. Treasures score their ability value truncated to int, and
        /// every other loot kind scores gesheftForLoot.
        /// </summary>
        private void HandleGesheftForLoot(HeroSide side, HeroesLoot loot, HeroesAbilityValues values)
        {
            if (side == HeroSide.Enemy)
            {
                return;
            }

            int mineralLootScore = this.gesheftForLoot;

            switch (loot.Kind)
            {
                case LootKind.TreasureSmall:
                case LootKind.TreasureMedium:
                case LootKind.TreasureLarge:
                    mineralLootScore = (int)values.value;
                    break;
            }

            progressController.AddScore(mineralLootScore);
            ShowScoreHint(loot.transform.position + lootIncomeHintOffset, mineralLootScore);
        }

        /// <summary>
        /// Only enemy deaths score. The reward is rounded: killReward 10 with PowerFactor 1.26
        /// gives 12.6, so 13. Money arrives later through OnIncomeForKill with the victim as
        /// context.
        /// </summary>
        public void HandleGesheftForKill(HeroesHero agressor, HeroesHero victim)
        {
            if (victim.side == HeroSide.Enemy)
            {
                int killReward = Mathf.RoundToInt(victim.killReward * victim.PowerFactor);
                progressController.AddScore(killReward);
                ShowScoreHint(victim.transform.position + enemyKillIncomeHintOffset, killReward);

                Income.CollectKillIncome(GaltenorEnvironment.Current, victim, OnIncomeForKill);

                killCount++;
                var currTime = DateTime.Now;

                if (firstKillDate == null)
                {
                    firstKillDate = currTime;
                }

                // A gap of 2 seconds or more since the previous kill restarts the streak at this
                // kill.
                if (lastKillDate != null)
                {
                    var deltaFromLast = (currTime - lastKillDate.Value).TotalSeconds;
                    if (deltaFromLast >= 2d)
                    {
                        killCount = 1;
                        firstKillDate = currTime;
                    }
                }

                // Kills at 0, 1 and 1.5 seconds reach 3 within 2 seconds and report SwiftDeath.
                // The counter then grows past 3, so it cannot report again until a 2-second gap
                // restarts it; a slower third kill restarts the streak at 1.
                if (killCount == 3)
                {
                    var deltaFromFirst = (currTime - firstKillDate.Value).TotalSeconds;
                    if (deltaFromFirst <= 2d)
                    {
                        QuestReporter.ReportEvent(QuestEvent.SwiftDeath, 1, 1);
                    }
                    else
                    {
                        killCount = 1;
                        firstKillDate = currTime;
                    }
                }

                lastKillDate = currTime;

                // The per-hero kill count reports OneThree on that hero's third kill.
                agressor.KillCount++;
                if (agressor.KillCount == 3)
                {
                    QuestReporter.ReportEvent(QuestEvent.OneThree, 1, 1);
                }

                QuestReporter.ReportEvent(QuestEvent.KillEnemy, 1, 1);
            }
        }

        private void ShowScoreHint(Vector3 position, int reward)
        {
            var animator = incomeHintPool.Spawn<HeroesMineralIncomeHintAnimator>(0);
            animator.Fire(position, reward);
        }

        private void ShowMoneyHint(Vector3 position, int money)
        {
            var animator = incomeHintPool.Spawn<HeroesCogbitIncomeHintAnimator>(1);
            animator.Fire(position, money);
        }

        private void ShowDemageHint(Vector3 position, float damage)
        {
            var animator = incomeHintPool.Spawn<HeroesDamageHintAnimator>(2);
            animator.Fire(position, Mathf.FloorToInt(damage));
        }

        /// <summary>
        /// Completion callback for kill income: non-positive amounts are ignored, and the money
        /// hint is placed above the hero passed as context.
        /// </summary>
        private void OnIncomeForKill(string itemId, int money, PurchasesManager.TransactionResult result, object context)
        {
            if (money <= 0)
            {
                return;
            }

            progressController.AddMoney(money);
            var hero = context as HeroesHero;
            ShowMoneyHint(hero.transform.position + enemyKillIncomeHintOffset, money);
        }

        /// <summary>
        /// Completion callback for loot income: non-positive amounts are ignored, and the hint is
        /// placed above the loot passed as context.
        /// </summary>
        private void OnIncomeForLoot(string itemId, int money, PurchasesManager.TransactionResult result, object context)
        {
            if (money <= 0)
            {
                return;
            }

            progressController.AddMoney(money);
            var loot = context as HeroesLoot;
            ShowMoneyHint(loot.transform.position + lootIncomeHintOffset, money);
        }

        #endregion

        /// <summary>
        /// Applies the immediate effect of captured loot. Cogbits request money for the player
        /// only, energy goes to whichever side captured it, and treasures repair the player's fence
        /// on that path. Other kinds have no effect here.
        /// </summary>
        private void HandleCaptureLoot(HeroSide side, HeroesLoot loot, int pathIndex, HeroesAbilityValues values)
        {
            switch (loot.Kind)
            {
                case LootKind.PowerupCogbits:
                    if (side == HeroSide.Player)
                    {
                        Income.CollectLootIncome(GaltenorEnvironment.Current, (int)values.value, loot, OnIncomeForLoot);
                    }
                    break;

                case LootKind.PowerupEnergy:
                    if (side == HeroSide.Player)
                    {
                        playerEnergyController.AddEnergy(values.value);
                    }
                    else
                    {
                        enemyEnergyController.AddEnergy(values.value);
                    }
                    break;

                case LootKind.TreasureSmall:
                case LootKind.TreasureMedium:
                case LootKind.TreasureLarge:
                    if (side == HeroSide.Player)
                    {
                        fenceController.FixFenceAtPath(pathIndex, loot.transform.position);
                    }
                    break;
            }
        }

        /// <summary>
        /// -1 differs from any rounded non-negative duration, so UpdateGameTimer always rewrites
        /// the text here.
        /// </summary>
        private void ResetGameTimer()
        {
            gameTimer = gameDuration;
            intGameTimer = -1;
            UpdateGameTimer();
        }

        /// <summary>
        /// One-shot loot applies its capture effect and then its score.
        /// </summary>
        public void OnOneShotAbilityCaptured(HeroSide side, HeroesLoot loot, int pathIndex, HeroesAbilityValues values)
        {
            Debug.LogFormat(
                "{0} gathered {1} value = {2} factor = {3} pathIndex = {4}",
                side.ToString(),
                loot.Kind.ToString(),
                values.value,
                values.factor,
                pathIndex
            );

            HandleCaptureLoot(side, loot, pathIndex, values);
            HandleGesheftForLoot(side, loot, values);
        }

        /// <summary>
        /// Continuous abilities only score here; no capture effect is applied by this controller.
        /// </summary>
        public void OnContinuousAbilityCaptured(HeroSide side, HeroesLoot loot, float duration, HeroesAbilityValues buffedValues)
        {
            Debug.LogFormat(
                "{0} activated ability {1} duration = {2} value = {3} factor = {4}",
                side.ToString(),
                loot.Kind.ToString(),
                duration,
                buffedValues.value,
                buffedValues.factor
            );

            HandleGesheftForLoot(side, loot, buffedValues);
        }

        public void OnContinuousAbilityExpired(HeroSide side, LootKind lootKind, HeroesAbilityValues defaultValues)
        {
            Debug.LogFormat(
                "{0}'s ability {1} expired",
                side.ToString(),
                lootKind.ToString()
            );
        }

        public void OnLootSpawn(HeroesLoot loot)
        {
            TutorialStepLoot(loot);
        }

        /// <summary>
        /// Each invading enemy removes its crystalDamage from the lives, and reaching exactly 0
        /// flags game over for the end of this frame; once flagged, further invasions in the frame
        /// are ignored.
        /// </summary>
        public void OnEnemyHeroInvade(HeroesHero hero)
        {
            if (!gameOverThisFrame)
            {
                this.crystallLivesController.RemoveLifes(hero.crystalDamage);
                if (this.crystallLivesController.CurrentLives == 0)
                {
                    gameOverThisFrame = true;
                }
            }
        }

        public HeroesLevelDefinition GetCurrentLevel()
        {
            return this.currentLevel;
        }

        /// <summary>
        /// Shows one-based level and wave numbers after the given delay.
        /// </summary>
        private IEnumerator ShowLevelPanel(float delay, int level, int wave)
        {
            yield return new WaitForSeconds(delay);
            this.levelPanelController.ShowLevel(level + 1, wave + 1);
        }

        #region Power Factors

        /// <summary>
        /// Enemy power depends on the hero type and the current level and wave.
        /// </summary>
        public float GetEnemyPowerFactor(HeroesHero.HeroTypeName heroType)
        {
            return levelManager.GetPowerFactor(heroType, this.levelIndex, this.waveIndex);
        }

        #endregion
        #region Tutorial

        /// <summary>
        /// When the GolemSoul tutorial has started, the intro is delayed with the metagame paused
        /// and input disabled; otherwise the intro step is shown at once.
        /// </summary>
        private void TutorialStart(int level, int wave)
        {
            if (commands.GetTutorialState(CogTaskKind.GolemSoul) == TutorialState.Started)
            {
                StartCoroutine(TutorialDelayedStart(level, wave));
            }
            else
            {
                TutorialStepStart(level, wave);
            }
        }

        /// <summary>
        /// Pauses through SetMetagameEnabled, which enters TutorialPause, and blocks input for
        /// tutorialStartDelay seconds, then restores both before the intro.
        /// </summary>
        IEnumerator TutorialDelayedStart(int level, int wave)
        {
            SetMetagameEnabled(false);
            InputController.Instance.DisableAllInput();

            yield return new WaitForSeconds(this.tutorialStartDelay);

            SetMetagameEnabled(true);
            InputController.Instance.ClearFilters();

            TutorialStepStart(level, wave);
        }

        /// <summary>
        /// First step of the intro chain; its completion shows Heroes002Intro.
        /// </summary>
        public void TutorialStepStart(int level, int wave)
        {
            var step = new HeroesTutorial(EventSource.Metagame, "Heroes001Intro", null, this.tutorialRefs.tapToContinueHint);
            step.Start += InputController.Instance.DisableAllInput;
            step.Complete += () =>
            {
                TutorialStepPathAbout(level, wave);
            };

            commands.ShowTutorial(step);
        }

        public void TutorialStepPathAbout(int level, int wave)
        {
            // Stays 2 seconds unless the step's Start event fires, in which case the level panel
            // appears without delay after completion.
            float panelDelay = 2f;

            var marker = new TutorialMarker(this.tutorialRefs.crystallHighlight);
            var  step = new HeroesTutorial(
                EventSource.Metagame,
                "Heroes002Intro",
                marker
            );
            step.Start += () =>
            {
                panelDelay = 0f;
                InputController.Instance.DisableAllInput();
            };
            step.Complete += () =>
            {
                // While the GolemSoul tutorial is running, input stays disabled and the enemy
                // spawner spawns its tutorial hero.
                if (commands.GetTutorialState(CogTaskKind.GolemSoul) == TutorialState.Started)
                {
                    InputController.Instance.DisableAllInput();
                    var spawner = heroSpawners[(int)HeroSide.Enemy] as HeroesEnemySpawner;
                    spawner.SpawnForTutorial();
                }

                StartCoroutine(ShowLevelPanel(panelDelay, level, wave));
            };

            commands.ShowTutorial(step);
        }

        /// <summary>
        /// Shown once per controller. The target is the middle track, tracks.Length / 2: index 2
        /// for both 4 and 5 tracks.
        /// </summary>
        public void TutorialStepPathSelect()
        {
            if (tutorialStepPathSelectPassed)
            {
                return;
            }

            tutorialStepPathSelectPassed = true;

            var target = tracks[tracks.Length / 2];
            var marker = new TutorialMarker(target.tutorialHighlight);
            var step = new HeroesTutorial(
                EventSource.Metagame,
                "Heroes003Intro",
                marker,
                this.tutorialRefs.pointAtMiddlePathHint
            );
            step.Start += InputController.Instance.DisableAllInput;
            // While waiting, input is limited to the target track's sub-buttons, and only their
            // cursor over, out and click events pass.
            step.Waiting += () =>
            {
                InputController.Instance.ClearFilters();
                target.trackButton.IsInteractable = true;
                foreach (var subButton in target.trackButton.SubButtons)
                {
                    var handler = subButton.cursorHandler;
                    InputController.Instance.AddFilter((IFilteredListener)handler, InputType.CursorOut);
                    InputController.Instance.AddFilter((IFilteredListener)handler, InputType.CursorOver);
                    InputController.Instance.AddFilter((IFilteredListener)handler, InputType.CursorClick, true);
                }
            };
            step.Complete += () =>
            {
                // The track button was made interactable for this step; outside Playing it is
                // disabled again.
                if (state != State.Playing)
                {
                    target.trackButton.IsInteractable = false;
                }

                if (commands.GetTutorialState(CogTaskKind.GolemSoul) == TutorialState.Started)
                {
                    InputController.Instance.ClearFilters();
                }
            };

            commands.ShowTutorial(step);
        }

        /// <summary>
        /// Explains heroes, then chains to TutorialStepHeroSelect with the same selector.
        /// </summary>
        public void TutorialStepHeroAbout(HeroSelectorUi selector)
        {
            var step = new HeroesTutorial(EventSource.Metagame, "Heroes004Intro", null, this.tutorialRefs.tapToContinueHint);

            step.Start += InputController.Instance.DisableAllInput;
            step.Complete += () =>
            {
                TutorialStepHeroSelect(selector);
            };

            commands.ShowTutorial(step);
        }

        /// <summary>
        /// Targets the first selector button whose task kind is GolemSoul and highlights it when
        /// found; without one the step has no marker or hint.
        /// </summary>
        public void TutorialStepHeroSelect(HeroSelectorUi selector)
        {
            HeroesTutorial step;

            HeroSelectionButton target = null;
            foreach (var button in selector.Buttons)
            {
                if (button.cogTaskKind == CogTaskKind.GolemSoul)
                {
                    target = button;
                    break;
                }
            }

            if (target != null)
            {
                var marker = new TutorialMarker(target.TutorialHighlight);
                step = new HeroesTutorial(EventSource.Metagame, "Heroes005Intro", marker, this.tutorialRefs.pointAtMiddleHero);
            }
            else
            {
                step = new HeroesTutorial(EventSource.Metagame, "Heroes005Intro");
            }

            // The Complete handler is attached inside Start, so the highlight is hidden and
            // filters cleared only for a step that actually started.
            step.Start += () =>
            {
                InputController.Instance.DisableAllInput();

                step.Complete += () =>
                {
                    if (target != null)
                    {
                        target.HideHighlight();
                    }
                    InputController.Instance.ClearFilters();
                };
            };
            step.Waiting += () =>
            {
                InputController.Instance.ClearFilters();
                InputController.Instance.AddFilter(target, InputType.CursorOut);
                InputController.Instance.AddFilter(target, InputType.CursorOver);
                InputController.Instance.AddFilter(target, InputType.CursorClick, true);
            };

            commands.ShowTutorial(step);
        }

        /// <summary>
        /// Maps the spawned loot kind to a tutorial step; a small treasure counts only when it is
        /// neither in a cave nor a fence, and other kinds show nothing.
        /// </summary>
        public void TutorialStepLoot(HeroesLoot loot)
        {
            string step = string.Empty;
            switch (loot.Kind)
            {
                case LootKind.PowerupDamage:
                    step = "Heroes010AttackBonus";
                    break;

                case LootKind.PowerupEnergy:
                    step = "Heroes008EnergyBonus";
                    break;

                case LootKind.PowerupLootPower:
                    step = "Heroes011LootBonus";
                    break;

                case LootKind.PowerupCogbits:
                    step = "Heroes011CogbitsBonus";
                    break;

                case LootKind.PowerupMoveSpeed:
                    step = "Heroes009MoveBonus";
                    break;

                case LootKind.TreasureSmall:
                    if (!loot.IsInCave && !loot.IsFence)
                    {
                        step = "Heroes006BlueCrystal";
                    }
                    break;
            }
            
            if (!string.IsNullOrEmpty(step))
            {
                var marker = new TutorialMarker(loot.tutorialHighlight);
                var tutorialStep = new HeroesTutorial(EventSource.Metagame, step, marker, this.tutorialRefs.tapToContinueHint);
                // A blocking filter is added when the step starts and removed on completion, but
                // only if AddFilter accepted it.
                tutorialStep.Start += () =>
                {
                    var blockFilter = new InputFilter();
                    if (InputController.Instance.AddFilter(blockFilter))
                    {
                        tutorialStep.Complete += () =>
                        {
                            InputController.Instance.RemoveFilter(blockFilter);
                        };
                    }
                };
                commands.ShowTutorial(tutorialStep);
            }
        }

        /// <summary>
        /// Shown when the player cannot pay for a hero; input is blocked by a filter for the step's
        /// duration, as in TutorialStepLoot.
        /// </summary>
        void TutorialStepEnergy()
        {
            var marker = new TutorialMarker(this.tutorialRefs.energyHighlight);
            var step = new HeroesTutorial(EventSource.Metagame, "Heroes007EnergyTip", marker);
            step.Start += () =>
            {
                var blockFilter = new InputFilter();
                if (InputController.Instance.AddFilter(blockFilter))
                {
                    step.Complete += () =>
                    {
                        InputController.Instance.RemoveFilter(blockFilter);
                    };
                }
            };
            commands.ShowTutorial(step);
        }

        #endregion

        /// <summary>
        /// Uses currentTaskKind, which is Unknown between cog tasks.
        /// </summary>
        private bool IsTutorialActive
        {
            get
            {
                return commands.GetTutorialState(currentTaskKind) == TutorialState.Started;
            }
        }

        /// <summary>
        /// Recounts every track on each call. A track counts as owned by a side when all its cells
        /// are that side's, so a track with zero cells counts for both.
        /// </summary>
        public void OnCellOwned(int cellindex, PathCellOwner owner)
        {
            int playerCellsCount = 0;
            int enemyOwnedTracksCount = 0;
            int ownedTracksCount = 0;

            for (int trackIdx = 0; trackIdx < tracks.Length; trackIdx++)
            {
                var path = tracks[trackIdx].path;
                var cellsCount = path.NumCells;
                int playerCells = 0;
                int enemyCells = 0;
                for (int cellIdx = 0; cellIdx < cellsCount; cellIdx++)
                {
                    if (path.ownage[cellIdx] == PathCellOwner.Player)
                    {
                        playerCells++;
                    }
                    else if (path.ownage[cellIdx] == PathCellOwner.Enemy)
                    {
                        enemyCells++;
                    }
                }

                if (playerCells >= cellsCount)
                {
                    ownedTracksCount++;

                    if (!currentOwnedTracks.Contains(trackIdx))
                    {
                        // trackOwnageOrder counts tracks captured in index order from 0. With 3
                        // tracks, capturing 0 while none are owned gives 1, then 1 gives 2, then 2
                        // gives 3 and RoadOrder is reported. Capturing out of order, or track 0
                        // while others are owned, resets it to 0.
                        if (trackIdx == 0)
                        {
                            if (currentOwnedTracks.Count == 0)
                            {
                                trackOwnageOrder++;
                            }
                            else
                            {
                                trackOwnageOrder = 0;
                            }
                        }
                        else if (trackIdx == trackOwnageOrder)
                        {
                            trackOwnageOrder++;
                        }
                        else
                        {
                            trackOwnageOrder = 0;
                        }

                        currentOwnedTracks.Add(trackIdx);
                    }
                }
                else if (currentOwnedTracks.Contains(trackIdx))
                {
                    // A lost track leaves the owned list, so capturing it again counts as a new
                    // capture.
                    currentOwnedTracks.Remove(trackIdx);
                }

                if (enemyCells >= cellsCount)
                {
                    enemyOwnedTracksCount++;
                }

                playerCellsCount += playerCells;
            }

            // Any track fully held by the enemy stops the Overlord timer for this session.
            if (enemyOwnedTracksCount > 0)
            {
                StopCoroutine(overlordRoutine);
            }

            if (trackOwnageOrder == tracks.Length)
            {
                QuestReporter.ReportEvent(QuestEvent.RoadOrder, 1, 1);
            }
            
            // Roadmaster and Landlord are reported on every call while 3 or more tracks are owned,
            // or 30 or more cells are player-owned in total.
            if (ownedTracksCount >= 3)
            {
                QuestReporter.ReportEvent(QuestEvent.Roadmaster, 1, 1);
            }
            
            if (playerCellsCount >= 30)
            {
                QuestReporter.ReportEvent(QuestEvent.Landlord, 1, 1);
            }
        }
    }
}
