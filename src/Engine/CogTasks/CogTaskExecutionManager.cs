/*
 * Drives one run of a single cog task through a state machine. Run chooses difficulties from
 * stored sessions and starts loading, and OnLoaded moves the task into Running. Pause/Resume and
 * HoldPlaytime/UnholdPlaytime time the intervals that are left out of played time, and Finished or
 * Terminate ends the run. No path leads back to Idle, so each manager is used once. On Finished,
 * ReportScore has the difficulty adapter evaluate the result, stores the session in the account
 * database and fires the logged callback; after that the finished callback and the metagame
 * executor are told.
 */
using Galtenor.Engine.Account;
using Galtenor.Engine.Events;
using Galtenor.Engine.Loader;
using Galtenor.Engine.Metagames;
using Galtenor.Engine.Tools;

using System;
using System.Collections.Generic;


namespace Galtenor.Engine.CogTasks
{

	/// <summary>
	/// Run passes this object to cogtaskExecutor.Init as its ICogTaskExecutionCallbacks.
	/// </summary>
	public class CogTaskExecutionManager : LoadingHandler, ICogTaskExecutionCallbacks, IEventListener
	{
        public delegate void CogTaskFinishedDelegate(CogTaskKind kind, double score);

        public delegate void CogTaskSessionLoggedDelegate(CogTaskSession session);

        #region state

        /// <summary>
        /// Run moves Idle to Loading and OnLoaded moves Loading to Running. Running switches to and
        /// from Paused or Holded, and Running or Holded ends in Finished. Terminate moves Idle,
        /// Running, Holded, Paused or Finished to Terminated, and moves Loading there once loading
        /// ends.
        /// </summary>
        public enum State
        {
            Idle,
            Loading,
            Running,
            Holded,
            Paused,
            Finished,
            Terminated
        }

        #endregion

        #region fields

        private Account.Account account;
        private IEventDispatcher eventDispatcher;
        private IMetagameExecutor metagameExecutor;

        // managed
        private CogTaskKind taskKind;
        private ICogTaskExecutor cogtaskExecutor;
        private ICogTaskDifficultyAdapter adapter;

        // state
        private State state = State.Idle;
        /// <summary>
        /// Set when Terminate arrives during Loading; Run_int checks it when loading completes and
        /// terminates instead of running.
        /// </summary>
        private bool wantTerminate = false;
        private Action onTerminatedCallback = null;

        // loading
        private CogTaskSessionInput sessionInput;
        /// <summary>
        /// Baseline difficulty inputs chosen by GenerateDifficulties, kept so ReportScore can give
        /// the same baseline to EvaluateGameResults and HandleDifficultyChanged.
        /// </summary>
        private ParamsMatrix lastDependencyMatrix;
        private ParamsVector lastDifficultyParams;

        // execution stats
        private CogTaskSession session;

        // playtime computation
        private System.DateTime? timePaused = null;
        /// <summary>
        /// Seconds spent paused, summed over every Pause/Resume pair and subtracted from the
        /// session's played time.
        /// </summary>
        private double totalTimePaused = 0;

        private System.DateTime? timeHolded = null;
        /// <summary>
        /// Seconds spent in Holded, summed by UnholdPlaytime and also subtracted from played time.
        /// </summary>
        private double totalTimeHolded = 0;

        // callbacks
        private CogTaskFinishedDelegate onFinished;
        /// <summary>
        /// Both callbacks are set to null after their first call, so each fires at most once per
        /// manager.
        /// </summary>
        private CogTaskSessionLoggedDelegate onSessionLogged;

        // internal
        private bool terminationShouldAccountResults;

        #endregion

        #region constructors

        public CogTaskExecutionManager(Account.Account account, IEventDispatcher eventDispatcher,
                                       CogTaskKind taskKind, IMetagameExecutor metagameExecutor, 
                                       ICogTaskExecutor cogtaskExecutor, 
                                       ICogTaskDifficultyAdapter adapter,
                                       CogTaskFinishedDelegate onFinished, CogTaskSessionLoggedDelegate onSessionLogged)
            : base(cogtaskExecutor)
        {
            this.eventDispatcher = eventDispatcher;
            this.account = account;
            this.metagameExecutor = metagameExecutor;
            this.taskKind = taskKind;
            this.cogtaskExecutor = cogtaskExecutor;
            this.adapter = adapter;
            this.onFinished = onFinished;
            this.onSessionLogged = onSessionLogged;

           
        }

        #endregion

        /// <summary>
        /// Supplies default params and the cloning helpers used for the baseline.
        /// </summary>
        private static readonly DefaultParams c_DefaultDifficulties = new DefaultParams();

        public CogTaskSession ActiveSession { get { return session; } }


        public State GetState()
        {
            return state;
        }

        /// <summary>
        /// Builds sessionInput. The baseline params and matrix are clones from the first entry of
        /// SelectLastCogTaskSessions(1), which takes no task kind. When that returns nothing,
        /// defaults are used and a matrix is built from them. History for this kind is fetched only
        /// when the adapter needs at least one session, and additional params come from the last
        /// entry of that list. Everything passed to the adapter is a copy, so the adapter cannot
        /// change the stored baseline.
        /// </summary>
        private void GenerateDifficulties()
        {
            int requiredHistory = adapter.RequiredNumberOfSessions();

            // default params and matrix
            var optLastSessionHistory = account.Database.SelectLastCogTaskSessions(1);
            if (optLastSessionHistory != null && optLastSessionHistory.Count >= 1)
            {
                var lastSession = optLastSessionHistory[0];
                lastDependencyMatrix = c_DefaultDifficulties.CloneMatrix(lastSession.DependencyMatrix);
                lastDifficultyParams = c_DefaultDifficulties.CloneVector(lastSession.DifficultyParams);
            }
            else
            {
                lastDifficultyParams = c_DefaultDifficulties.GetDefaults();
                lastDependencyMatrix = new ParamsMatrix( lastDifficultyParams );
            }

            IList<CogTaskSession> history = null;
            if (requiredHistory > 0)
            {
                history = account.Database.SelectLastCogTaskSessions(taskKind, requiredHistory);
            }

            ParamsDict<string> lastAdditionalParams = null;
            if (history != null && history.Count > 0) lastAdditionalParams = history[ history.Count - 1 ].AdditionalParams;
            if (lastAdditionalParams != null) lastAdditionalParams = lastAdditionalParams.Clone();

            sessionInput = adapter.GenerateDifficulties(history, lastDifficultyParams.Clone(), lastDependencyMatrix.Clone(),
                lastAdditionalParams
            );

            // Run clones difficultyParams right after this, so a null result is rejected here with
            // an explicit message.
            if (sessionInput.difficultyParams == null)
            {
                throw new NullReferenceException("ICogTaskDifficultyAdapter.GenerateDifficulties() returned difficultyParams == null");
            }
        }

        /// <summary>
        /// Returns false unless Idle, so a manager runs only once. The session keeps clones of the
        /// chosen params while the executor receives sessionInput's own object. Loading is set
        /// before Load, so a Terminate call made in the meantime is deferred through wantTerminate.
        /// </summary>
        public bool Run()
        {
            if (state != State.Idle) return false;

            session = new CogTaskSession();

            GenerateDifficulties();
            session.DifficultyParams = sessionInput.difficultyParams.Clone();
            session.AdditionalParams = sessionInput.additionalParams != null ? sessionInput.additionalParams.Clone() : null;

            cogtaskExecutor.Init(eventDispatcher, metagameExecutor, sessionInput.difficultyParams, this);
            state = State.Loading;

            Load();

            return true;
        }

        public bool Pause()
        {
            // Returns false unless Running; the pause start is stamped for Resume.
            if (state != State.Running) return false;

            timePaused = DateTime.Now;
            state = State.Paused;

            cogtaskExecutor.Pause();

            return true;
        }

        public bool Resume()
        {
            if (state != State.Paused) return false;

            // timePaused is non-null here because Paused is entered only through Pause.
            var tspan = DateTime.Now - timePaused.Value;
            timePaused = null;
            totalTimePaused += tspan.TotalSeconds;

            state = State.Running;

            cogtaskExecutor.Resume();

            return true;
        }

        /// <summary>
        /// Called when loading completes; starts the run, or the deferred termination, through
        /// Run_int.
        /// </summary>
        protected override void OnLoaded()
        {
            Run_int();
        }

        /// <summary>
        /// TimeStarted is stamped when loading ends, not when Run was called, so loading time is
        /// not part of DeltaTimePlayed.
        /// </summary>
        private void Run_int()
        {
            state = State.Running;
            session.TimeStarted = System.DateTime.Now;
            session.TaskKind = taskKind;

            if (!wantTerminate)
            {
                cogtaskExecutor.Run();
            }
            else
            {
                Terminate_int();
            }
        }

        /// <summary>
        /// The callback and accounting flag are stored before the state check, so a termination
        /// deferred from Loading uses them later. Returns false only when already Terminated. Idle
        /// ends at once without touching the executor, Loading is deferred, and the remaining
        /// states terminate now.
        /// </summary>
        public bool Terminate(bool shouldAccountResults, Action onTerminatedCallback)
        {
            this.onTerminatedCallback = onTerminatedCallback;
            this.terminationShouldAccountResults = shouldAccountResults;

            switch (state)
            {
                case State.Terminated:
                    return false;

                case State.Idle:
                    state = State.Terminated;
                    return true;

                case State.Loading:
                    wantTerminate = true;
                    return true;

                case State.Running:
                case State.Holded:
                case State.Paused:
                case State.Finished:
                    Terminate_int();
                    return true;

                default:
                    throw new InvalidOperationException("MetagameExecutionManager.Terminate() : invalid state");
            }
        }

        /// <summary>
        /// When requested, AccountResults is called before Terminate. The callback is cleared after
        /// use so it runs once.
        /// </summary>
        private void Terminate_int()
        {
            if (terminationShouldAccountResults) cogtaskExecutor.AccountResults();
            cogtaskExecutor.Terminate();
            state = State.Terminated;

            if (onTerminatedCallback != null)
            {
                onTerminatedCallback();
                onTerminatedCallback = null;
            }
        }

        /// <summary>
        /// Valid only after Finished or Terminated; otherwise returns false and leaves the executor
        /// open.
        /// </summary>
        public bool Close()
        {
            if (!(state == State.Finished || state == State.Terminated)) return false;
            cogtaskExecutor.Close();
            return true;
        }

        /// <summary>
        /// Unlike Pause, a wrong state throws instead of returning false, and the executor is not
        /// notified; only the clock is stamped.
        /// </summary>
        public void HoldPlaytime()
        {
            if (state != State.Running)
            {
                throw new InvalidOperationException("HoldPlaytime() called when state != Running");
            }

            timeHolded = DateTime.Now;
            state = State.Holded;
        }

        public void UnholdPlaytime()
        {
            if (state != State.Holded)
            {
                throw new InvalidOperationException("UnholdPlaytime() called when state != Holded");
            }

            var tspan = DateTime.Now - timeHolded.Value;
            timeHolded = null;
            totalTimeHolded += tspan.TotalSeconds;

            state = State.Running;
        }

        /// <summary>
        /// A held task is unheld first so its hold interval is counted; Paused or any other state
        /// throws. The order matters. ReportScore logs the session and fires onSessionLogged, and
        /// Close shuts the executor. Then onFinished lets CogTasksManager clear its current task,
        /// and only after that is metagameExecutor.OnCogTaskFinished called.
        /// </summary>
        public void Finished(double score)
        {
            if (state == State.Holded)
            {
                UnholdPlaytime();
            }

            if (state != State.Running)
            {
                throw new InvalidOperationException("state != Running / Holded");
            }

            state = State.Finished;

            ReportScore(score);
            Close();

            if (onFinished != null)
            {
                onFinished(taskKind, score);
                onFinished = null;
            }

            metagameExecutor.OnCogTaskFinished(taskKind, score);
        }

        /// <summary>
        /// Does nothing once the session has been logged, because LogSession clears session.
        /// DependencyMatrix and Score come from the adapter's evaluation, while DifficultyParams
        /// stays as chosen in Run. DeltaTimePlayed is wall time minus paused and held time: 120 s
        /// from start to completion, with 15 s paused and 5 s held, gives 100 s.
        /// </summary>
        public void ReportScore(double score)
        {
            if (session == null) return;

            CogTaskSessionOutput output = adapter.EvaluateGameResults(cogtaskExecutor, score, lastDifficultyParams, lastDependencyMatrix);
            session.TimeCompleted = System.DateTime.Now;
            session.DependencyMatrix = output.dependencyMatrix;
            session.Score = output.score;

            double dtPlayed = (session.TimeCompleted - session.TimeStarted).TotalSeconds;
            session.DeltaTimePlayed = dtPlayed - totalTimePaused - totalTimeHolded;

            // Kept because LogSession sets session to null before the callback runs.
            var mySession = session;

            // Passes the previous baseline together with the params chosen for this session.
            account.Environment.HandleDifficultyChanged(taskKind, lastDifficultyParams, session.DifficultyParams);

            LogSession();

            // callback
            if (onSessionLogged != null)
            {
                onSessionLogged(mySession);
                onSessionLogged = null;
            }
        }

        #region event handling

        private void HandleEvent(Event evt)
        {
            cogtaskExecutor.OnEventReceived(evt);
        }

        /// <summary>
        /// Events that arrive while Idle, Loading, Finished or Terminated are dropped.
        /// </summary>
        public void OnEventReceived(Event evt)
        {
            switch (state)
            {
                case State.Running:
                case State.Holded:
                case State.Paused:
                    HandleEvent(evt);
                    break;
            }
        }

        #endregion

        #region results

        /// <summary>
        /// After this the manager holds no session, so later ReportScore calls return early.
        /// </summary>
        private void LogSession()
        {
            account.Database.AddCogTaskSession(session);
            session = null;
        }

        #endregion
    }

}
