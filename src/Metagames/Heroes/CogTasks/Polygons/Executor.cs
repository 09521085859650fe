/*
 * Connects one PolygonsTask scene object to the engine's cog task lifecycle. Init hands the task
 * parameters to the task and stores the dispatcher and callbacks. Run subscribes to the task's
 * completion, audio, tutorial and reaction events, forwards the last three to the dispatcher, and
 * starts the task. Completion and Terminate both remove the same four handlers, so the calls go
 * Init, Run, then one of those two, with Close last.
 */
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.Events;
using Galtenor.Engine.Loader;
using Galtenor.Engine.Tutorials;
using Galtenor.Engine;
using Galtenor.Engine.Metagames;
using Galtenor.Mia;

namespace Galtenor.Metagames.Heroes.CogTasks.Polygons
{
    public class Executor : ICogTaskExecutor
    {
        private PolygonsTask task;
        private IEventDispatcher eventDispatcher;
        private ICogTaskExecutionCallbacks callbacks;

        public Executor(PolygonsTask task)
        {
            this.task = task;
        }

        /// <summary>
        /// Must run before Run, because OnComplete uses the callbacks and dispatcher stored here;
        /// metagameExecutor is not kept.
        /// </summary>
        public void Init(IEventDispatcher eventDispatcher, IMetagameExecutor metagameExecutor, ParamsVector taskParams, ICogTaskExecutionCallbacks callbacks)
        {
            this.callbacks = callbacks;
            this.eventDispatcher = eventDispatcher;
            task.SetupDifficulties(taskParams);
        }

        public void AccountResults()
        {
        }
        public void OnEventReceived(Event evt)
        {
        }
        public bool Load(ILoadingCallbacks loadingCallbacks)
        {
            return false;
        }

        void OnTutorial(TutorialEvent e)
        {
            eventDispatcher.DispatchEvent(e);
        }

        void OnAudio(Galtenor.Engine.Audio.AudioEvent e)
        {
            eventDispatcher.DispatchEvent(e);
        }

        void OnMiaReaction(BaseMiaReaction e)
        {
            eventDispatcher.DispatchEvent(e);
        }

        private void OnComplete()
        {
            // Removing the handlers first means any later Complete raised by the same task no
            // longer reaches this executor once Finished has been reported.
            task.Complete -= OnComplete;
            task.OnAudio -= OnAudio;
            task.OnTutorial -= OnTutorial;
            task.OnMiaReaction -= OnMiaReaction;
            // A score of zero or less ends the task without a spawn event, but the score is still
            // reported below.
            if (task.GetScore() > 0)
            {
                eventDispatcher.DispatchEvent(new HeroSpawnEvent(task.GetFinalPosition()));
            }
            callbacks.Finished(task.GetScore());
        }
        public void Run()
        {
            task.Complete += OnComplete;
            task.OnAudio += OnAudio;
            task.OnTutorial += OnTutorial;
            task.OnMiaReaction += OnMiaReaction;
            task.BeginTask();
        }

        public void Terminate()
        {
            task.Complete -= OnComplete;
            task.OnAudio -= OnAudio;
            task.OnTutorial -= OnTutorial;
            task.OnMiaReaction -= OnMiaReaction;
            task.TerminateTask();
        }

        public void Close()
        {
            task = null;
        }

        public void Pause()
        {
            task.Pause();
        }
        public void Resume()
        {
            task.Resume();
        }
    }
}
