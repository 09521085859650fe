/*
 * Runs a cognitive task that lives in its own Unity level. Init stores the parameters and
 * callbacks, and Load records the current level, parks this executor in a static slot and loads
 * the task level. That level's LevelBasedCogTaskCallbacks then claims it through OnLoaded, reads
 * the parameters and calls Loaded. After that, Run, Pause, Resume and Terminate are forwarded to
 * the claimed runnable, and Close, reached directly or through Terminate, reloads the level
 * recorded by Load.
 */
namespace Galtenor.Engine.CogTasks.Tools
{
    using Galtenor.Engine.Events;
    using Galtenor.Engine.Loader;
    using Galtenor.Engine.Metagames;
    using System;

    public class LevelBasedCogTaskExecutor : ICogTaskExecutor, IEventListener, IRunnable, IPausable, ILoader
    {
        private GaltenorLevel sourceLevel;
        private GaltenorLevel level;
        private ParamsVector taskParams;
        private ICogTaskExecutionCallbacks callbacks;
        private IRunnable runnableCallbacks;
        private ILoadingCallbacks loadingCallbacks;

        public LevelBasedCogTaskExecutor(GaltenorLevel level)
        {
            this.level = level;
        }

        /// <summary>
        /// Holds an executor between Load and the task level's OnLoaded; it keeps one at a time, so
        /// a later Load replaces an unclaimed one.
        /// </summary>
        private static LevelBasedCogTaskExecutor instance = null;

        private object context;
        public object Context
        {
            get { return context; }
        }

        public void AccountResults()
        {
        }

        /// <summary>
        /// Hands the parked executor over once: the slot is cleared, so a second call returns null,
        /// which the callbacks treat as a level opened without an executor.
        /// </summary>
        public static LevelBasedCogTaskExecutor OnLoaded(IRunnable runnableCallbacks, object context)
        {
            if (instance == null)
            {
                return null;
            }
            LevelBasedCogTaskExecutor executor = instance;
            instance = null;
            executor.runnableCallbacks = runnableCallbacks;
            executor.context = context;
            return executor;
        }

        public ParamsVector GetDifficultyParams()
        {
            return this.taskParams;
        }

        public void Finished(double score)
        {
            this.callbacks.Finished(score);
        }

        /// <summary>
        /// Reports loading as begun and complete together, because the level load has already
        /// happened by now; Load must have run first so that loadingCallbacks is set.
        /// </summary>
        public void Loaded()
        {
            loadingCallbacks.LoadingBegun(false);
            loadingCallbacks.LoadingComplete();
        }

        public void OnEventReceived(Event evt)
        {
        }

        public void Init(IMetagameExecutor metagameExecutor, ParamsVector taskParams, ICogTaskExecutionCallbacks callbacks)
        {
            this.taskParams = taskParams;
            this.callbacks = callbacks;
        }

        /// <summary>
        /// sourceLevel is read before LoadLevel so Close can return there, and instance is set
        /// before the load so the new level can find this executor.
        /// </summary>
        public bool Load(ILoadingCallbacks loadingCallbacks)
        {
            this.loadingCallbacks = loadingCallbacks;
            sourceLevel = GaltenorApplication.LoadedLevel;
            instance = this;
            GaltenorApplication.LoadLevel(level);
            return true;
        }

        public void Run()
        {
            if (this.runnableCallbacks == null)
            {
                // Before OnLoaded there is no runnable to start.
                throw new Exception("OnLoaded() wasn't called");
            }
            this.runnableCallbacks.Run();
        }

        public void Pause()
        {
            runnableCallbacks.Pause();
        }

        public void Resume()
        {
            runnableCallbacks.Resume();
        }

        public void Hold()
        {
            callbacks.HoldPlaytime();
        }

        public void Unhold()
        {
            callbacks.UnholdPlaytime();
        }

        /// <summary>
        /// The runnable's own Terminate runs first, then Close shuts it down and reloads the source
        /// level.
        /// </summary>
        public void Terminate()
        {
            runnableCallbacks.Terminate();
            Close();
        }

        public void Close()
        {
            runnableCallbacks.Close();
            GaltenorApplication.LoadLevel(sourceLevel);
        }

        /// <summary>
        /// Stores the parameters and callbacks through the three-argument Init; the dispatcher is
        /// not kept.
        /// </summary>
        public void Init(IEventDispatcher eventDispatcher, IMetagameExecutor metagameExecutor, ParamsVector taskParams, ICogTaskExecutionCallbacks callbacks)
        {
            Init(metagameExecutor, taskParams, callbacks);
        }
    }
}
