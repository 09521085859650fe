/*
 * Drives the hub scene. Awake can reset the player and makes sure a current environment exists.
 * Start keeps input off until that environment is ready, and OnEnvironmentReady then wires the
 * portals, tutorial and audio executors, buttons and start-up coroutines. Each frame Update ticks
 * the environment, times how long the player looks at Mia and detects full head spins, reporting
 * both as quest events. DispatchEvent sends tutorial events to the tutorial manager and audio
 * events to the audio executor; tutorial steps chain through their Complete handlers, and each
 * step narrows the input filters to the element it highlights.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Galtenor.UI;
using Galtenor.UI.Achievements;
using Galtenor.UI.Store;
using Galtenor.Mia;
using Galtenor.Analytics;
using Galtenor.Tutorial;


using Galtenor.Engine;
using Galtenor.Engine.Metagames;
using Galtenor.Engine.Database;
using Galtenor.Engine.Account;
using Galtenor.Engine.Tutorials;
using Galtenor.Engine.Quests;
using Galtenor.Engine.Events;
using Galtenor.Engine.Audio;
using Galtenor.Engine.Input;

using Galtenor.Metagames.Heroes;
using Galtenor.Prinoza.Quests;

namespace Galtenor.Prinoza;

public class PrinozaController : MonoBehaviour, IAudioProvider, IEventDispatcher
{
    [Header("Timings")]

    public float TutorialStartDelay = 3f;

    [Header("Options")]

    public bool resetPlayerOnStart = true;

    /// <summary>
    /// Largest angle in degrees between the camera's forward direction and miaVector that still
    /// counts as looking at Mia.
    /// </summary>
    public float miaMinAngle = 7f;

    [Header("References")]

    public Galtenor.Engine.Input.Cursor.Cursor cursor;

    public SceneTransition sceneTransition;

    public PrinozaMenuController menuController;

    public ComingSoonPopup comingSoonPopup;

    public AudioSpeaker speaker;

    public StoreView store;

    public SimpleButton storeButton;
    public SimpleButton storeHeroesButton;
    public SimpleButton achievementsButton;

    [Header("Portals")]

    public ParticleSystem ButtonSpaceshipOverParticles;

    public PrinozaPortalButton portalStardust;

    public HeroesPortalController portalHeroes;

    [Header("Achievements")]

    public AchieveBadgeSpawner AchiveBadge;

    [Header("MIA")]

    public MiaBehaviour Mia;

    [Header("Tutorial")]

    public TutorialHighlight HighlightSpaceship;

    public TutorialHighlight HighlightHeroes;

    public TutorialHintContainer spaceshipHintContainer;

    /// <summary>
    /// Taken once from the start positions, so later movement of the camera or Mia does not change
    /// it.
    /// </summary>
    private Vector3 miaVector;
    /// <summary>
    /// Seconds of unbroken looking at Mia; reset whenever the player looks away or any input filter
    /// is installed.
    /// </summary>
    private float miaOverTimer = 0;

    private Transform cameraTransform;

    private IAudioExecutor audioExecutor;

    private ITutorialExecutor tutorialExecutor;

    private TutorialExecutionManager tutorialManager;

    private MetagameScoreManager metagameScoreManager;

    private WaitForSeconds waitForStart;

    /// <summary>
    /// A startRotationAngle of 0 or less means there is no baseline, and the next TrackHeadRotation
    /// call captures one.
    /// </summary>
    private float startRotationAngle = 0, prevRotationAngle = 0;
    /// <summary>
    /// Direction of the spin in progress; any change of direction throws away the baseline.
    /// </summary>
    private bool ccwRotation = false;

    /// <summary>
    /// Parallel arrays: the emission rates are captured once so that hover can restore what
    /// hover-out set to zero.
    /// </summary>
    private ParticleSystem[] allBtnParticles;
    private float[] allEmissionRates;

    public TutorialExecutionManager TutorialManager { get { return tutorialManager; } }

    public MetagameScoreManager MetagameScoreManager { get { return metagameScoreManager; } }

    #region ENVIRONMENT MANAGMENT
    private User ResetPlayer()
    {
        GaltenorEnvironment env = GaltenorEnvironment.Current;
        if (env != null)
            env.Close();

        User user = Database.CreateNewUser();
        Debug.LogFormat("PrinozaController.ResetPlayer() : user.Name = {0}", user.Name);
        return user;
    }

    public void ResetGame()
    {
        // The tutorial is terminated before the fade starts; inside the fade a new user gets a new
        // current environment and the scene is reloaded.
        TutorialManager.Terminate();

        sceneTransition.FadeIn(() =>
        {
            User user = ResetPlayer();

            new GaltenorEnvironment(user).SetAsCurrent();

            GaltenorApplication.LoadLevel(GaltenorLevel.Prinoza);
        });
    }

    public void ReloadPrinoza()
    {
        sceneTransition.FadeIn(() =>
        {
            GaltenorApplication.LoadLevel(GaltenorLevel.Prinoza);
        });
    }
    #endregion // ENVIRONMENT MANAGMENT

    #region MONO BEHAVIOR
    /// <summary>
    /// Runs before Start so GaltenorEnvironment.Current is set by the time Start reads it; user
    /// stays null when no reset is requested.
    /// </summary>
    private void Awake()
    {
        User user = null;

        if (resetPlayerOnStart)
            user = ResetPlayer();

        // An existing current environment is kept; a new one is created only when none is set,
        // with a null user unless a reset was requested.
        if (GaltenorEnvironment.Current == null)
            new GaltenorEnvironment(user).SetAsCurrent();
    }

    private void Start()
    {
        // Input stays disabled until OnEnvironmentReady turns it back on.
        InputController.Instance.InputEnabled = false;

        if (GaltenorEnvironment.Current.IsReady)
        {
            OnEnvironmentReady();
        }
        else
        {
            GaltenorEnvironment.Current.Ready += OnEnvironmentReady;
        }
    }

    private void OnEnvironmentReady()
    {
        InputController.Instance.InputEnabled = true; 

        // Removing a handler that was never added does nothing on a C# event, so this is also safe
        // when Start called the method directly.
        GaltenorEnvironment.Current.Ready -= OnEnvironmentReady;

        // A single WaitForSeconds built from TutorialStartDelay and reused by both
        // TutorialDelayedStart and DelayedReactionOnReturn.
        waitForStart = new WaitForSeconds(TutorialStartDelay);

        /* Button Spaceship particles */
        allBtnParticles = ButtonSpaceshipOverParticles.GetComponentsInChildren<ParticleSystem>();
        allEmissionRates = new float[allBtnParticles.Length];
        for (int i = 0; i < allEmissionRates.Length; i++)
        {
            allEmissionRates[i] = allBtnParticles[i].emissionRate;
        }

        // Clicking the stardust portal fades out and launches the Spaceship metagame.
        portalStardust.button.Click += (SimpleButton b) => LoadSpaceship();
        portalStardust.button.Over += HandleBtnSpaceshipOver;
        portalStardust.button.Out += HandleBtnSpaceshipOut;

        metagameScoreManager = new(GaltenorEnvironment.Current.Account);
        tutorialExecutor = new PrinozaTutorialExecutor();
        tutorialManager = new(GaltenorEnvironment.Current.Account, MetagameKind.Unknown, tutorialExecutor);

        tutorialManager.Run();
        if (tutorialManager.GetIsTutorialsEnabled())
        {
            tutorialManager.CheckCompletion();
        }

        cameraTransform = Camera.main.transform;

        // Vector from the camera to Mia; Update compares the camera's forward direction against
        // it.
        miaVector = Mia.transform.position - cameraTransform.position;

        Mia.SetAudioProvider(this);

        audioExecutor = new PrinozaAudioExecutor();
        audioExecutor.Run();

        InputController.Instance.AddFiltersException(menuController.btnSwitchMenu);

        TutorialStart();

        PlayAudio(new PrinozaAudio(EventSource.Prinoza, PrinozaAudio.Music));

        Database db = GaltenorEnvironment.Current.Account.Database;
        db.RunInTransaction("Prinoza.ReadStartFlags", () =>
        {
            // Mia's return reaction is scheduled only after the first spaceship wave has spawned
            // and before GladStillAlive is stored, which DelayedReactionOnReturn sets, so it
            // happens once.
            if (db.SelectSingleFactValue("Spaceship.Metagame.FirstWaveSpawned") == "true" &&
                db.SelectSingleFactValue("Prinoza.Mia.GladStillAlive") != "true")
            {
                StartCoroutine(DelayedReactionOnReturn());
            }
        });

        menuController.Init(this);
        comingSoonPopup.Init(this);
        portalHeroes.Init(this, metagameScoreManager);
        portalStardust.Init(this, metagameScoreManager);

        cursor.SetColor(MetagameKind.Unknown);

        store.SetAudioProvider(this);

        storeButton.SetAudioProvider(this, null);
        achievementsButton.SetAudioProvider(this, null);

        // Store and achievements buttons stay hidden while a tutorial is active, and
        // OnTutorialDisabled shows them again.
        storeButton.gameObject.SetActive(!IsTutorialActive);
        achievementsButton.gameObject.SetActive(!IsTutorialActive);
        storeButton.Click += ShowUpgradesStore;

        // The heroes store button is optional; every use of it is null-checked.
        if (storeHeroesButton != null)
        {
            storeHeroesButton.SetAudioProvider(this, null);

            storeHeroesButton.gameObject.SetActive(!IsTutorialActive);
            storeHeroesButton.Click += ShowUpgradesStoreHeroes;
        }

        StartCoroutine(DelayedReportStart());

        DifficultyReporter reporter = new();
        GaltenorEnvironment.Current.OnDiffucultyChanged = reporter.HandleDiffucultyChanged;
    }

    private IEnumerator DelayedReportStart()
    {
        // Quest report after 1 second, then launch-day analytics 0.5 seconds later, 1.5 seconds
        // after the environment became ready.
        yield return new WaitForSeconds(1.0f);

        QuestReporter.ReportEvent(QuestEvent.EnterPrinoza, 1);

        yield return new WaitForSeconds(0.5f);

        AnalyticsReportLaunchTimes();
    }

    /// <summary>
    /// Counts distinct calendar days with a launch and, when the count reaches 5, stores the flag
    /// and reports once; after that the method does nothing. Example: first launch ever gives count
    /// 1; a second launch the same day changes only the stored date; launches on four later days
    /// bring the count to 5.
    /// </summary>
    private void AnalyticsReportLaunchTimes()
    {
        Database db = GaltenorEnvironment.Current.Account.Database;
        db.RunInTransaction("Prinoza.AnalyticsReportLaunchTimes", () =>
        {
            bool analyticsLaunchedAnyFiveDays = db.SelectSingleFactValue("Prinoza.LaunchedAnyFiveDays") == "true";
            if (!analyticsLaunchedAnyFiveDays)
            {
                string lastLaunchDateString = db.SelectSingleFactValue("Prinoza.LastLaunchDate");
                DateTime now = DateTime.Now;

                bool analyticsFlagWasUpdated = false;

                long lastLaunchDateTicksLong = -1;
                // A missing or unparsable stored date is treated as a first launch, which counts a
                // day without comparing dates.
                if (lastLaunchDateString != null && long.TryParse(lastLaunchDateString, out lastLaunchDateTicksLong))
                {
                    // The ticks were written from a local DateTime.Now, so they are read back as
                    // Local.
                    DateTime lastLaunchDate = new(lastLaunchDateTicksLong, DateTimeKind.Local);
                    lastLaunchDate = lastLaunchDate.Date;

                    // Only the calendar dates are compared, so several launches in one day count
                    // once, and a date earlier than the stored one counts nothing.
                    if (now.Date > lastLaunchDate.Date)
                    {
                        long counter = db.IncrementCounter("Prinoza.DailyLaunchesCount", 1);
                        if (counter >= 5)
                        {
                            db.UpdateSingleFactValue("Prinoza.LaunchedAnyFiveDays", "true");
                            Galtenor.Analytics.Logger.ReportEvent("Prinoza", "Launched.AnyFiveDays");
                            analyticsFlagWasUpdated = true;
                        }
                    }
                }
                else
                {
                    db.IncrementCounter("Prinoza.DailyLaunchesCount", 1);
                }

                // Once the flag is set, the date is not written, because this block is never
                // reached again.
                if (!analyticsFlagWasUpdated)
                {
                    db.UpdateSingleFactValue("Prinoza.LastLaunchDate", now.Ticks.ToString());
                }
            }
        });
    }

    public void OnTutorialDisabled()
    {
        storeButton.gameObject.SetActive(true);
        achievementsButton.gameObject.SetActive(true);

        if (storeHeroesButton != null)
        {
            storeHeroesButton.gameObject.SetActive(true);
        }
    }

    private void ShowUpgradesStore(SimpleButton btn)
    {
        store.Show(MetagameKind.Spaceship);
    }

    private void ShowUpgradesStoreHeroes(SimpleButton btn)
    {
        store.Show(MetagameKind.Heroes);
    }

    private void Update()
    {
        // The environment is ticked every frame, even before it is ready; everything after this
        // waits for readiness.
        GaltenorEnvironment.Current.Update();

        if (!GaltenorEnvironment.Current.IsReady)
            return;

        // The gaze timer runs only while no input filters are installed, such as those of the
        // about screen or of tutorial steps.
        if (!InputController.Instance.HasFilters)
        {
            float miaAngle = Vector3.Angle(this.cameraTransform.forward, miaVector);

            if (miaAngle <= miaMinAngle)
            {
                miaOverTimer += Time.deltaTime;
                // Restarts after each report, so 146 seconds of unbroken looking produce two
                // events.
                if (miaOverTimer >= 73)
                {
                    miaOverTimer = 0;
                    QuestReporter.ReportEvent(QuestEvent.MiaOver73Sec, 1);
                }
            } else
            {
                miaOverTimer = 0;
            }
        } else
        {
            miaOverTimer = 0;
        }

        TrackHeadRotation();
    }

    /// <summary>
    /// Finds a full turn of the camera's yaw. rotationAngle is the yaw relative to the baseline,
    /// folded into 0 to 360: with a baseline of 10 and a yaw of 350, DeltaAngle gives -20 and the
    /// result is 340.
    /// </summary>
    private void TrackHeadRotation()
    {
        var rotationY = Camera.main.transform.rotation.eulerAngles.y;
        var rotationAngle = Mathf.DeltaAngle(startRotationAngle, rotationY);
        if (rotationAngle < 0)
            rotationAngle = 360 + rotationAngle;

        // With no baseline, the angle was computed against 0 and equals the yaw, so the yaw
        // becomes the baseline. A yaw of exactly 0 leaves it at 0, and the capture repeats on the
        // next frame.
        if (startRotationAngle <= 0)
        {
            startRotationAngle = rotationAngle;
            return;
        }

        // Changes of 0.1 degrees or less skip the direction logic, but prevRotationAngle is still
        // updated below.
        var delta = Mathf.Abs(prevRotationAngle - rotationAngle);
        if (delta > 0.1f)
        {
            // A falling relative angle, or a jump of more than 300 upward (a wrap from near 0 to
            // near 360), counts as the ccwRotation direction. Entering it from the other direction
            // resets the baseline.
            if ((prevRotationAngle > rotationAngle && delta < 300) || (prevRotationAngle < rotationAngle && delta > 300))
            {
                if (!ccwRotation)
                {
                    ccwRotation = true;
                    startRotationAngle = prevRotationAngle = 0;
                    return;
                }
                ccwRotation = true;
            } else
            {
                if (ccwRotation)
                {
                    ccwRotation = false;
                    startRotationAngle = prevRotationAngle = 0;
                    return;
                }
                ccwRotation = false;
            }

            // A spin is complete when the relative angle gets within 5 degrees of a full turn:
            // down to 5 or less going ccw, up to 355 or more going the other way.
            if ((ccwRotation && rotationAngle <= 5) ||
                (!ccwRotation && rotationAngle >= 355))
            {
                ccwRotation = false;
                startRotationAngle = prevRotationAngle = 0;
                // Baseline and direction are reset so the next spin is measured from scratch.
                QuestReporter.ReportEvent(QuestEvent.FullSpin, 1);
                return;
            }
        }
        prevRotationAngle = rotationAngle;
    }

    private IEnumerator DelayedReactionOnReturn()
    {
        yield return waitForStart;

        PlayMiaReaction(new PrinozaMiaReactions(EventSource.Prinoza, PrinozaMiaReactions.OtherGame));
        // The flag is stored even when PlayMiaReaction skips the reaction because a tutorial is
        // active.
        GaltenorEnvironment.Current.Account.Database.UpdateSingleFactValue("Prinoza.Mia.GladStillAlive", "true");
    }

    public void PlayMiaReaction(BaseMiaReaction evt)
    {
        if (!IsTutorialActive)
        {
            Mia.PlayReaction(evt);
        }
    }

    /// <summary>
    /// Plays through the controller's own speaker; the overload below lets the caller pass one, and
    /// its parameter hides the field.
    /// </summary>
    public void PlayAudio(string id)
    {
        DispatchEvent(new PrinozaAudio(EventSource.Prinoza, id, speaker));
    }

    public void PlayAudio(string id, AudioSpeaker speaker)
    {
        DispatchEvent(new PrinozaAudio(EventSource.Prinoza, id, speaker));
    }

    /// <summary>
    /// Setting emission to zero stops new particles while the system keeps playing.
    /// </summary>
    private void HandleBtnSpaceshipOut(SimpleButton btn)
    {
        for (int i = 0; i < allEmissionRates.Length; i++)
        {
            allBtnParticles[i].emissionRate = 0;
        }
    }

    /// <summary>
    /// Restarts the system if it has stopped, then restores the emission rates captured in
    /// OnEnvironmentReady.
    /// </summary>
    private void HandleBtnSpaceshipOver(SimpleButton btn)
    {
        if (!ButtonSpaceshipOverParticles.isPlaying)
            ButtonSpaceshipOverParticles.Play();

        for (int i = 0; i < allEmissionRates.Length; i++)
        {
            allBtnParticles[i].emissionRate = allEmissionRates[i];
        }
    }

    private void ShowTutorial(TutorialEvent e)
    {
        DispatchEvent(e);
    }

    private void PlayAudio(AudioEvent e)
    {
        DispatchEvent(e);
    }

    private void LoadSpaceship()
    {
        sceneTransition.FadeIn(() =>
        {
            GaltenorEnvironment.Current.MetagamesManager.Launch(MetagameKind.Spaceship);
        });
    }

    /// <summary>
    /// level is passed to the Heroes metagame as its levelIndex; it defaults to 0.
    /// </summary>
    public void LoadHeroes(int level = 0)
    {
        sceneTransition.FadeIn(() =>
        {
            HeroesLaunchParams param = new HeroesLaunchParams()
            {
                levelIndex = level
            };
            GaltenorEnvironment.Current.MetagamesManager.Launch(MetagameKind.Heroes, param);
        });
    }
    #endregion //MONO BEHAVIOR

    #region EVENT DISPACHING
    /// <summary>
    /// Tutorial events are checked first; events that are neither tutorial nor audio events are
    /// dropped.
    /// </summary>
    public void DispatchEvent(Galtenor.Engine.Events.Event evt)
    {
        if (evt is TutorialEvent)
        {
            tutorialManager.OnEventReceived(evt);
        }
        else if (evt is AudioEvent)
        {
            audioExecutor.OnEventReceived(evt);
        }
    }
    #endregion // EVENT DISPACHING

    #region Tutorial
    /// <summary>
    /// With a tutorial active, input is disabled and the first step waits TutorialStartDelay;
    /// otherwise the first step is dispatched at once.
    /// </summary>
    private void TutorialStart()
    {
        if (IsTutorialActive)
        {
            StartCoroutine(TutorialDelayedStart());
        }
        else
        {
            TutorialStepStart();
        }
    }

    private IEnumerator TutorialDelayedStart()
    {
        InputController.Instance.DisableAllInput();
        yield return waitForStart;

        TutorialStepStart();
    }

    /// <summary>
    /// First step of the chain 001, 002, 003, each started from the previous step's Complete
    /// handler.
    /// </summary>
    private void TutorialStepStart()
    {
        TutorialMarker highlight = new TutorialMarker(Mia.Highlight, new Vector3(0, 0, 0));
        PrinozaTutorial step = new PrinozaTutorial(EventSource.Prinoza, "Prinoza_001_Greeting", highlight, Mia.hintContainer);

        step.Start += () =>
        {
            InputController.Instance.DisableAllInput();
        };
        // Filters are rebuilt only once the step is waiting: Mia's button gets hover in and out,
        // plus a click filter whose last argument is true.
        step.Waiting += () =>
        {
            InputController.Instance.ClearFilters();
            InputController.Instance.AddFilter(Mia.button, InputType.CursorOut, false);
            InputController.Instance.AddFilter(Mia.button, InputType.CursorOver, false);
            InputController.Instance.AddFilter(Mia.button, InputType.CursorClick, true);

            step.Complete += () =>
            {
                PlayAudio(PrinozaAudio.ButtonClick);
                // Waits for the achievement badge to hide; OnAchieveBadgeHided removes its own
                // handler, so it runs once.
                AchiveBadge.BadgeHided += OnAchieveBadgeHided;
                QuestReporter.ReportEvent(QuestEvent.MiaClick, 1);
            };
        };
        step.Complete += TutorialStepGreeting;

        ShowTutorial(step);

    }

    private void OnAchieveBadgeHided()
    {
        AchiveBadge.BadgeHided -= OnAchieveBadgeHided;

        // After the badge hides, Mia's button and help button are added as filter exceptions.
        InputController.Instance.AddFiltersException(Mia.button);
        InputController.Instance.AddFiltersException(Mia.tutorialHelpButton);
    }

    private void TutorialStepGreeting()
    {
        PrinozaTutorial step = new PrinozaTutorial(EventSource.Prinoza, "Prinoza_002_Greeting");
        step.Complete += TutorialStepSpaceship;

        ShowTutorial(step);
    }

    /// <summary>
    /// Limits input to the stardust portal while waiting and clears the filters when the step
    /// completes; no further step is chained here.
    /// </summary>
    private void TutorialStepSpaceship()
    {
        TutorialMarker highlight = new TutorialMarker(HighlightSpaceship, new Vector3(0, 0, 0));
        PrinozaTutorial step = new PrinozaTutorial(EventSource.Prinoza, "Prinoza_003_Greeting", highlight, spaceshipHintContainer);

        step.Waiting += () =>
        {
            InputController.Instance.ClearFilters();
            AddPortalButtonFilters(portalStardust.button);
            step.Complete += InputController.Instance.ClearFilters;
        };

        ShowTutorial(step);
    }

    private void TutorialStepHeroes()
    {
        TutorialMarker highlight = new TutorialMarker(HighlightHeroes, new Vector3(0, 0, 0));
        PrinozaTutorial step = new PrinozaTutorial(EventSource.Prinoza, "Prinoza_004_Greeting", highlight);

        step.Waiting += () =>
        {
            InputController.Instance.ClearFilters();
            AddPortalButtonFilters(portalHeroes.portalButton.button);
            AddPortalButtonFilters(portalStardust.button);
            step.Complete += InputController.Instance.ClearFilters;
        };

        ShowTutorial(step);
    }

    /// <summary>
    /// Three filters per button; only the click filter is marked IsTrigger.
    /// </summary>
    private void AddPortalButtonFilters(SimpleButton portalButton)
    {
        InputController.Instance.AddFilter(new InputFilter { Listener = portalButton, Type = InputType.CursorOut }, false);
        InputController.Instance.AddFilter(new InputFilter { Listener = portalButton, Type = InputType.CursorOver }, false);
        InputController.Instance.AddFilter(new InputFilter { Listener = portalButton, Type = InputType.CursorClick, IsTrigger = true}, false);
    }

    public bool IsTutorialActive
    {
        get
        {
            // Any state other than Finished, including one where the tutorial has not started,
            // counts as active.
            return tutorialExecutor.GetState(Engine.CogTasks.CogTaskKind.Unknown) != TutorialState.Finished;
        }
    }
    #endregion // Tutorial
}
