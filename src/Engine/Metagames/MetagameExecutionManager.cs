/*
 * Drives one metagame run through a state machine. The run goes from Idle to Loading while the
 * base loader works, then to Running, which can move to Paused, Tutorials or Finished; Terminated
 * can follow any state. Run initialises the executor and starts loading. OnLoaded then starts
 * audio, tutorials and the executor, or terminates if termination was requested in the meantime.
 * Tutorial start and finish hooks pause and resume the run under the separate Tutorials state.
 * Incoming events are routed to tutorials, to audio, or to the executor and cog tasks, and only
 * while the run is active.
 */
using System;
using UnityEngine;
using Galtenor.Metagames;
using Galtenor.Engine.Tutorials;
using Galtenor.Engine.Events;
using Event = Galtenor.Engine.Events.Event;
using Galtenor.Engine.Account;
using Galtenor.Engine.Audio;
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.Loader;

namespace Galtenor.Engine.Metagames
{
    public class MetagameExecutionManager : LoadingHandler, IEventListener, IMetagameExecutionCallbacks
    {
        private Account.Account account;
        private IEventDispatcher eventDispatcher;
        private MetagameKind metagameKind;
        private IMetagameExecutor executor;
        private IAudioExecutor audio;
        private ITutorialExecutor tutorials;
        private IMetagameDataParser dataParser;
        private CogTasksManager cogTasksManager;
        private TutorialExecutionManager tutorialCallbacks;
        private MetagameScoreManager metagameScoreManager;

        private object launchParams;
        /// <summary>
        /// Every transition is checked against this field; a call that doesn't fit the current
        /// state gets false or an exception.
        /// </summary>
        private State state = State.Idle;
        /// <summary>
        /// Set when Terminate arrives during Loading; Run_int reads it once loading completes and
        /// terminates instead of starting.
        /// </summary>
        private bool wantTerminate = false;
        private Action onTerminatedCallback = null;
        /// <summary>
        /// Fired at most once, from Finished(), and cleared after the call.
        /// </summary>
        private Action onFinishedCallback;

        public MetagameExecutionManager(Account.Account account, IEventDispatcher eventDispatcher, CogTasksManager cogTasksManager, MetagameKind metagameKind, IMetagameExecutor executor, ITutorialExecutor tutorials, IAudioExecutor audio, IMetagameDataParser dataParser, object launchParams, Action onFinishedCallback)
            : base(executor)
        {
            this.eventDispatcher = eventDispatcher;
            this.tutorials = tutorials;
            this.audio = audio;
            this.dataParser = dataParser;
            this.launchParams = launchParams;
            this.executor = executor;
            this.metagameKind = metagameKind;
            this.account = account;
            this.cogTasksManager = cogTasksManager;
            this.onFinishedCallback = onFinishedCallback;

            this.metagameScoreManager = new MetagameScoreManager(this.account, this.metagameKind);
            this.tutorialCallbacks = new TutorialExecutionManager(this.account, this.metagameKind, this.tutorials);

            // A tutorial pause only takes effect from Running, and its resume only from Tutorials,
            // so a tutorial can never resume a run that the user paused.
            this.tutorialCallbacks.Start += () =>
            {
                this.Pause_int(true);
            };
            this.tutorialCallbacks.Finish += () =>
            {
                this.Resume_int(true);
            };

            // Stored metagame data is parsed here in the constructor, before Run is ever called.
            var dataManager = new MetagameDataManager(account, this.metagameKind, this.dataParser, this.metagameScoreManager);
            dataManager.Parse();
        }

        public void UpdateScore(int score)
        {
            this.metagameScoreManager.UpdateScore(score);
        }

        public void SetSingleFactValue(string factId, string value)
        {
            this.account.Database.UpdateSingleFactValue(factId, value);
        }

        public string GetSingleFactValue(string factId)
        {
            return this.account.Database.SelectSingleFactValue(factId);
        }
            
        public MetagameKind GetMetagameKind()
        {
            return metagameKind;
        }

        public State GetState()
        {
            return state;
        }

        /// <summary>
        /// Works only from Idle, so a second call returns false. Init is given this manager, which
        /// implements IMetagameExecutionCallbacks.
        /// </summary>
        public bool Run()
        {
            if (state != State.Idle) return false;

            executor.Init(eventDispatcher, cogTasksManager, tutorials, dataParser, launchParams, this);

            state = State.Loading;
            Load();
            return true;
        }

        protected override void OnLoaded()
        {
            this.Run_int();
        }

        /// <summary>
        /// Sets Running in both branches; if termination was requested during Loading, the stored
        /// callback now fires through Terminate_int.
        /// </summary>
        private void Run_int()
        {
            state = State.Running;
            if (!this.wantTerminate)
            {
                this.audio.Run();
                this.tutorialCallbacks.Run();
                executor.Run();
            }
            else
            {
                this.Terminate_int();
            }
        }
        
        /// <summary>
        /// Returns false only when the run is already Terminated. From Idle the state simply
        /// becomes Terminated, and neither the executor nor the callback is called. During Loading
        /// the callback is kept and fires once loading ends. From any later state, termination
        /// happens immediately.
        /// </summary>
        public bool Terminate(Action onTerminatedCallback)
        {
            switch (state)
            {
                case State.Terminated:
                    return false;
                case State.Idle:
                    state = State.Terminated;
                    return true;
                case State.Loading:
                    this.onTerminatedCallback = onTerminatedCallback;
                    wantTerminate = true;
                    return true;
                case State.Running:
                case State.Paused:
                case State.Tutorials:
                case State.Finished:
                    this.onTerminatedCallback = onTerminatedCallback;
                    Terminate_int();
                    return true;
            }

            // Reached only for a State value outside the named members, because every named member
            // returns above.
            throw new InvalidOperationException("MetagameExecutionManager.Terminate() : invalid state");
        }

        /// <summary>
        /// The callback is cleared after it runs, so it fires only once.
        /// </summary>
        private void Terminate_int()
        {
            executor.Terminate();
            state = State.Terminated;
            if (onTerminatedCallback != null)
            {
                onTerminatedCallback();
                onTerminatedCallback = null;
            }
        }

        /// <summary>
        /// Closing is allowed only after Finished or Terminated; MetagamesManager calls it from its
        /// finish and termination handlers.
        /// </summary>
        public bool Close()
        {
            if (state != State.Finished && state != State.Terminated) return false;

            executor.Close();
            return true;
        }

        public bool Pause()
        {
            return this.Pause_int(false);
        }
        
        public bool Resume()
        {
            return this.Resume_int(false);
        }
        
        /// <summary>
        /// Works only from Running, so a user Pause during a tutorial, or a tutorial start while
        /// paused, returns false. Pauses audio, then the executor, then the current cog task if
        /// there is one.
        /// </summary>
        private bool Pause_int(bool forTutorials)
        {
            if (state != State.Running) return false;
            
            this.state = forTutorials ? State.Tutorials : State.Paused;

            this.audio.Pause();
            executor.Pause();
            CogTaskExecutionManager cetm = this.cogTasksManager.GetCurrentExecutionManager();
            if (cetm != null)
                cetm.Pause();
            return true;
        }
        
        /// <summary>
        /// The flag selects which paused state may be left, so a user Resume cannot end a tutorial
        /// pause and the reverse. Resumes in the reverse order of pausing: cog task, then audio,
        /// then executor.
        /// </summary>
        private bool Resume_int(bool forTutorials)
        {
            if (!forTutorials && state != State.Paused) return false;
            if (forTutorials && state != State.Tutorials) return false;
            
            state = State.Running;

            CogTaskExecutionManager cetm = this.cogTasksManager.GetCurrentExecutionManager();
            if (cetm != null)
                cetm.Resume();

            this.audio.Resume();
            executor.Resume();
            return true;
        }
        
        /// <summary>
        /// Throws unless the run is Running. The state is set before the callback, so the Close
        /// that MetagamesManager calls inside that callback sees Finished; the callback is then
        /// cleared so it fires only once.
        /// </summary>
        public void Finished()
        {
            if (state != State.Running)
            {
                throw new InvalidOperationException("MetagameExecutionManager.Finished() : invalid state");
            }

            state = State.Finished;
            if (onFinishedCallback != null)
            {
                onFinishedCallback();
                onFinishedCallback = null;
            }
        }

        /// <summary>
        /// Tutorial events and audio events go only to their own handlers; every other event goes
        /// to the executor and then to the cog tasks manager.
        /// </summary>
        private void DispatchEvent(Event evt)
        {
            if (evt is TutorialEvent)
                this.tutorialCallbacks.OnEventReceived(evt);
            else if (evt is AudioEvent)
                this.audio.OnEventReceived(evt);
            else
            {
                if (executor != null)
                    executor.OnEventReceived(evt);
                cogTasksManager.OnEventReceived(evt);
            }
        }

        /// <summary>
        /// Events that arrive while Idle, Loading, Finished or Terminated are dropped.
        /// </summary>
        public void OnEventReceived(Event evt)
        {
            switch (state)
            {
                case State.Running:
                case State.Paused:
                case State.Tutorials:
                    DispatchEvent(evt);
                    break;
            }
        }

        public enum State
        {
            Idle,
            Loading,
            Running,
            Paused,
            Tutorials,
            Finished,
            Terminated
        }
    }
}
