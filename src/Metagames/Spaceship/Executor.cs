/*
 * Connects the spaceship metagame scene to the host engine. The host calls Init, which stores the
 * dispatcher, task manager, tutorials, parser and callbacks and makes this object the static
 * instance. It then calls Load, which switches to the Spaceship level unless that level is already
 * loaded. When the scene reports back through LevelLoaded, the instance hands out its command
 * interface, stores the controller and signals that loading is complete; members that use the
 * controller need this step first. Incoming events are routed by type to the controller, and
 * commands from the scene go out as dispatched events or execution callbacks.
 */
using Galtenor.Engine;
using Galtenor.Engine.Events;
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.Audio;
using Galtenor.Engine.Tutorials;
using Galtenor.Engine.Metagames;
using Galtenor.Engine.Loader;
using Galtenor.Engine.Reporting;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Galtenor.Metagames.Spaceship
{
    //
    // SM<->Metagame API (legacy) events
    //

    /// <summary>
    /// Зачищает состояние выделения, заодно, сбрывает счетчие выстирлов в 0
    /// </summary>
    public class ClearSelectionEvent : Event
    {
        /// <summary>
        /// Executor.OnEventReceived handles this by setting the controller's
        /// weaponSelectionDisabled flag.
        /// </summary>
        public ClearSelectionEvent() : base(EventSource.CogTask, "ClearSelection")
        {

        }
    }

    /// <summary>
    /// Приводит к нанесению урона
    /// </summary>
    public class DamageEvent : Event
    {
        private int shieldDamage;
        private int armorDamage;
        private IEnumerable<EnemyId> shipsIds;
        private float armorFactor;

        private CogTaskKind weaponKind;
        private SpaceBonusKind bonusKind;

        /// <summary>
        /// All values are stored as given, and bonusKind is Unknown when omitted. Executor routes
        /// this event to controller.DealDamageToEnemies.
        /// </summary>
        public DamageEvent(IEnumerable<EnemyId> shipsIds, int shieldDamage, int armorDamage, float armorFactor, CogTaskKind weaponKind, SpaceBonusKind bonusKind = SpaceBonusKind.Unknown)
            : base(EventSource.CogTask, "Damage")
        {
            this.shipsIds = shipsIds;
            this.armorDamage = armorDamage;
            this.shieldDamage = shieldDamage;
            this.armorFactor = armorFactor;
            this.weaponKind = weaponKind;
            this.bonusKind = bonusKind;
        }

        public int ShieldDamage { get { return shieldDamage; } }
        public int ArmorDamage { get { return armorDamage; } }
        public float ArmorFactor { get { return armorFactor; } }
        public IEnumerable<EnemyId> ShipsIds { get { return shipsIds; } }

        public CogTaskKind WeaponKind { get { return weaponKind; } }
        public SpaceBonusKind BonusKind { get { return bonusKind; } }
    }

    public class ShipSelectedEvent : Event
    {
        private EnemyId id;

        /// <summary>
        /// Dispatched by Executor.ShipSelected when the scene reports a selection.
        /// </summary>
        public ShipSelectedEvent(EnemyId id) : base(EventSource.CogTask, "ShipSelected")
        {
            this.id = id;
        }

        public EnemyId Id { get { return id; } }
    }

    /// <summary>
    /// пользователь нашинает следовать указаниям обучения;
    /// </summary>
    public class TutorialStartedEvent : Event
    {
        /// <summary>
        /// Executor forwards this to the controller's OnTutorialStarted.
        /// </summary>
        public TutorialStartedEvent() : base(EventSource.CogTask, "TutorialStarted") { }
    }

    /// <summary>
    /// HandleReportEvents uses this to snapshot armor, shields and the time.
    /// </summary>
    public class TrialStartedEvent : Event
    {
        public TrialStartedEvent() : base(EventSource.CogTask, "TrialStarted") { }
    }

    public class TrialFinishedEvent : Event
    {
        /// <summary>
        /// Counts of shots fired and missed for the finished trial, plus a free-form text field.
        /// </summary>
        public TrialFinishedEvent(int shotsFired, int shotsMissed, string customData) : base(EventSource.CogTask, "TrialFinished")
        {
            ShotsFired = shotsFired;
            ShotsMissed = shotsMissed;
            CustomData = customData;
        }

        public int ShotsFired { get; private set; }
        public int ShotsMissed { get; private set; }
        public string CustomData { get; private set; }
    }

    public class Executor :
        ISpaceshipExecutorCommands,
        IEventListener,
        IRunnable,
        IPausable,
        ILoader,
        IMetagameExecutor
    {
        public SpaceshipDataParser GetDataParser()
        {
            return dataParser;
        }

        private GaltenorLevel levelBeforeStart = GaltenorLevel.Unidentified;

        #region Static
        private static Executor instance = null;
        /// <summary>
        /// Entry point for the scene once the level is up: it passes the instance out as the
        /// command interface, then completes loading. Throws when no Executor has run Init, or
        /// after Close has cleared the instance.
        /// </summary>
        public static void LevelLoaded(SpaceshipController sc, Action<ISpaceshipExecutorCommands> onProvideCommandsInterface)
        {
            if (instance != null)
            {
                onProvideCommandsInterface(instance);
                instance.DidLoad(sc);
            }
            else
            {
                throw new InvalidOperationException("Spaceship.Executor.LevelLoaded() with instance == null");
            }
        }
        #endregion

        #region Executor-Commands

        public void SetSingleFactValue(string factId, string value)
        {
            executionCallbacks.SetSingleFactValue(factId, value);
        }

        public string GetSingleFactValue(string factId)
        {
            return executionCallbacks.GetSingleFactValue(factId);
        }

        public void RunCogTask(CogTaskKind kind)
        {
            // The kind is recorded before launch, and this executor is passed to the manager along
            // with it.
            lastTaskKind = kind;
            cogTasksManager.Launch(kind, this);
        }

        /// <summary>
        /// The flag says whether the terminated task's results should still count.
        /// </summary>
        public void TerminateCogTask(bool shouldAccountResults)
        {
            cogTasksManager.TerminateSafe(shouldAccountResults);
        }

        private void DealDamage(DamageEvent evt)
        {
            controller.DealDamageToEnemies(evt);
        }

        /// <summary>
        /// Victory ends the metagame by reporting Finished to the host.
        /// </summary>
        public void Victory()
        {
            executionCallbacks.Finished();
        }

        public void ShipSelected(EnemyId id)
        {
            ShipSelectedEvent evt = new ShipSelectedEvent(id);
            eventDispatcher.DispatchEvent(evt);
        }

        public void PlayAudio(AudioEvent e)
        {
            eventDispatcher.DispatchEvent(e);
        }

        public void ShowTutorial(TutorialEvent e)
        {
            eventDispatcher.DispatchEvent(e);
        }

        public TutorialState GetTutorialState(CogTaskKind taskKind)
        {
            return tutorials.GetState(taskKind);
        }

        /// <summary>
        /// SelfPause and SelfResume ask the host through the callbacks, while Pause and Resume are
        /// the host's calls into the controller.
        /// </summary>
        public void SelfPause()
        {
            executionCallbacks.Pause();
        }

        public void SelfResume()
        {
            executionCallbacks.Resume();
        }

        public void UpdateScore(int score)
        {
            executionCallbacks.UpdateScore(score);
        }

        private void DidLoad(SpaceshipController sc)
        {
            // Loading is reported complete only after the controller reference is in place, so the
            // host calls that follow can use it.
            controller = sc;
            loadingCallbacks.LoadingComplete();
        }

        public EnemyCollection GetEnemies()
        {
            return controller.enemySpawner.Enemies;
        }

        public BaseWeapon GetWeapon()
        {
            return controller.GetCurrentWeapon();
        }
        #endregion

        #region IMetagameExecutor implementation

        /// <summary>
        /// Makes this object the static instance for LevelLoaded. The parser cast throws
        /// InvalidCastException if the host passes a different parser type.
        /// </summary>
        public void Init(IEventDispatcher eventDispatcher, CogTasksManager cogTasksManager, ITutorialExecutor tutorials, IMetagameDataParser dataParser, object launchParams, IMetagameExecutionCallbacks executionCallbacks)
        {
            instance = this;

            this.tutorials = tutorials;
            this.eventDispatcher = eventDispatcher;
            this.cogTasksManager = cogTasksManager;
            this.executionCallbacks = executionCallbacks;
            this.dataParser = (SpaceshipDataParser)dataParser;
        }

        public void OnCogTaskFinished(CogTaskKind kind, double score)
        {
            controller.OnCogTaskFinished(kind, score);
        }

        /// <summary>
        /// Only the four listed event types are acted on; any other event is ignored.
        /// </summary>
        public void OnEventReceived(Event evt)
        {
            if (evt is DamageEvent)
            {
                DealDamage(evt as DamageEvent);
            }
            else if (evt is ClearSelectionEvent)
            {
                controller.weaponSelectionDisabled = true;
            }
            else if (evt is Mia.BaseMiaReaction)
            {
                controller.PlayMiaReaction(evt as Mia.BaseMiaReaction);
            }
            else if (evt is TutorialStartedEvent)
            {
                controller.OnTutorialStarted();
            }
        }

        public void OnCogTaskSessionLogged(CogTaskSession session)
        {
        }

        /// <summary>
        /// Always returns true. When the Spaceship level is already loaded, no load starts and
        /// levelBeforeStart keeps its earlier value.
        /// </summary>
        public bool Load(ILoadingCallbacks loadingCallbacks)
        {
            this.loadingCallbacks = loadingCallbacks;
            this.loadingCallbacks.LoadingBegun(false);

            if (GaltenorApplication.LoadedLevel == GaltenorLevel.Spaceship)
            {
                // топорно, но мы не загружаем уровень когда он уже загружен
            }
            else
            {
                // The level that was active is remembered before switching away from it.
                levelBeforeStart = GaltenorApplication.LoadedLevel;
                GaltenorApplication.LoadLevel(GaltenorLevel.Spaceship);
            }

            return true;
        }

        /// <summary>
        /// Compiled away, calls included, unless GALTENOR_RESEARCH_V1 is defined.
        /// </summary>
        [Conditional("GALTENOR_RESEARCH_V1")]
        private void HandleReportEvents(Event evt)
        {
            // Takes a snapshot of armor, shields and wall-clock time at the start of the trial.
            if (evt is TrialStartedEvent)
            {
                lastArmor = controller.CurrentArmor;
                lastShields = controller.CurrentShields;
                lastDatetime = DateTime.Now;
            }
            else if (evt is TrialFinishedEvent)
            {
                var finishedEvent = evt as TrialFinishedEvent;

                // Wall-clock time between the matching start and finish events.
                var elapsed = DateTime.Now - lastDatetime;

                var manager = cogTasksManager.GetCurrentExecutionManager();
                var session = manager.ActiveSession;
            }
        }
        #endregion

        #region IRunnable
        private SpaceshipController controller;

        private ITutorialExecutor tutorials;
        private IEventDispatcher eventDispatcher;
        private CogTasksManager cogTasksManager;
        private IMetagameExecutionCallbacks executionCallbacks;
        private ILoadingCallbacks loadingCallbacks;
        private SpaceshipDataParser dataParser;

        /// <summary>
        /// Set only by HandleReportEvents.
        /// </summary>
        private int lastShields = 0;
        private int lastArmor = 0;
        private DateTime lastDatetime;
        private CogTaskKind lastTaskKind;

        /// <summary>
        /// Run, Pause, Resume and Terminate all need the controller that LevelLoaded stores.
        /// </summary>
        public void Run()
        {
            controller.Run();
        }

        public void Pause()
        {
            controller.SetMetagameEnabled(false);
        }

        public void Resume()
        {
            controller.SetMetagameEnabled(true);
        }

        public void Terminate()
        {
            controller.TerminateMetagame();
        }

        public void Close()
        {
            // With the instance cleared, a later LevelLoaded throws until Init runs again.
            instance = null;
            controller = null;
        }
        #endregion
    }
}
