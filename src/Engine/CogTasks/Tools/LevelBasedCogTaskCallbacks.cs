/*
 * Connects a task level's MonoBehaviour to the executor that loaded that level. At construction it
 * claims the executor parked by LevelBasedCogTaskExecutor.Load; when there is one, the difficulty
 * parameters go to PrepareDifficulties and loading is reported complete, and otherwise the level
 * was opened on its own and the behaviour starts at once. Score, termination and playtime holds
 * are forwarded to the executor, while pause and resume switch the behaviour's enabled flag.
 */
namespace Galtenor.Engine.CogTasks.Tools
{
    public abstract class SimpleExecutor : UnityEngine.MonoBehaviour
    {
        protected SimpleExecutor()
        {
        }

        public abstract void Execute();
    }

    public class LevelBasedCogTaskCallbacks<TExecutor> : IRunnable, IPausable where TExecutor: SimpleExecutor
    {
        private TExecutor executor;
        private LevelBasedCogTaskExecutor cogTaskExecutorImpl;

        public LevelBasedCogTaskCallbacks(TExecutor executor)
        {
            this.executor = executor;
            // This object is passed both as the runnable the executor will drive and as its
            // context.
            this.cogTaskExecutorImpl = LevelBasedCogTaskExecutor.OnLoaded(this, this);
            if (cogTaskExecutorImpl == null)
            {
                executor.Execute();
            } else
            {
                PrepareDifficulties(cogTaskExecutorImpl.GetDifficultyParams());
                cogTaskExecutorImpl.Loaded();
            }
        }

        protected TExecutor Executor
        {
            get
            {
                return this.executor;
            }
        }

        /// <summary>
        /// Hook for subclasses, called only when an executor was claimed and before Loaded is
        /// reported.
        /// </summary>
        protected virtual void PrepareDifficulties(ParamsVector difficultyParams)
        {
        }

        public void Finish(double score)
        {
            if (cogTaskExecutorImpl != null)
            {
                cogTaskExecutorImpl.Finished(score);
            }
        }

        public void WantTerminate()
        {
            if (cogTaskExecutorImpl != null)
            {
                cogTaskExecutorImpl.Terminate();
            } else
            {
                // With no executor, termination returns straight to the user menu.
                GaltenorApplication.LoadLevel(GaltenorLevel.UserMenu);
            }
        }

        public void Hold()
        {
            cogTaskExecutorImpl.Hold();
        }

        public void Unhold()
        {
            cogTaskExecutorImpl.Unhold();
        }

        public void Run()
        {
            this.executor.Execute();   
        }

        public virtual void Pause()
        {
            // A disabled MonoBehaviour no longer receives Update calls from Unity, which freezes
            // the task.
            executor.enabled = false;
        }

        public virtual void Resume()
        {
            executor.enabled = true;
        }

        public virtual void Terminate()
        {
        }

        public virtual void Close()
        {
        }
    }
}
