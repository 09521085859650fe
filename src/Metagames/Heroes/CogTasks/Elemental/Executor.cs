/*
 * Adapts an ElementalTask to the cog-task executor interface. Init stores the dispatcher and
 * callbacks and passes the parameters to the task's difficulty setup. Run subscribes to the task's
 * completion, audio, tutorial and Mia reaction events before BeginTask, and each event is
 * re-dispatched through EventDispatcher. On completion the handlers are removed, a HeroSpawnEvent
 * at the task's final position is sent when the score is above zero, and the score goes to
 * Callbacks.Finished. Terminate removes the same handlers first, so a terminated task reports
 * nothing.
 */
using Galtenor.Engine;
using Galtenor.Engine.Loader;
using Galtenor.Engine.Metagames;
using Galtenor.Engine.CogTasks;
using Galtenor.Metagames.Heroes.CogTasks;
using Galtenor.Metagames.Heroes.CogTasks.Elemental;
using Galtenor.Tutorial;
using Galtenor.Engine.Events;
using Galtenor.Engine.Audio;
using Galtenor.Engine.Tutorials;
using Galtenor.Mia;

namespace Galtenor.Metagames.Heroes.CogTasks.Elemental {
    public class Executor : ICogTaskExecutor {
        private ElementalTask Task;
        private IEventDispatcher EventDispatcher;
        private ICogTaskExecutionCallbacks Callbacks;

        public Executor(ElementalTask task) {
            Task = task;
        }

        public void Init(IEventDispatcher eventDispatcher, IMetagameExecutor metagameExecutor, ParamsVector taskParams, ICogTaskExecutionCallbacks callbacks) {
            Callbacks = callbacks;
            EventDispatcher = eventDispatcher;
            Task.SetupDifficulties(taskParams);
        }

        public void AccountResults() {
        }

        public void OnEventReceived(Event evt) {
        }

        public bool Load(ILoadingCallbacks loadingCallbacks) {
            return false;
        }

        private void OnTutorial(TutorialEvent e) {
            EventDispatcher.DispatchEvent(e);
        }

        private void OnAudio(AudioEvent e) {
            EventDispatcher.DispatchEvent(e);
        }

        private void OnMiaReaction(BaseMiaReaction e) {
            EventDispatcher.DispatchEvent(e);
        }

        /// <summary>
        /// Init must have run before this, since it uses both EventDispatcher and Callbacks.
        /// </summary>
        private void OnComplete() {
            Task.Complete -= OnComplete;
            Task.OnAudio -= OnAudio;
            Task.OnTutorial -= OnTutorial;
            Task.OnMiaReaction -= OnMiaReaction;
            if (Task.GetScore() > 0) {
                EventDispatcher.DispatchEvent(new HeroSpawnEvent(Task.GetFinalPosition()));
            }
            Callbacks.Finished(Task.GetScore());
        }

        public void Run() {
            Task.Complete += OnComplete;
            Task.OnAudio += OnAudio;
            Task.OnTutorial += OnTutorial;
            Task.OnMiaReaction += OnMiaReaction;
            Task.BeginTask();
        }

        public void Pause() {
            Task.Pause();
        }

        public void Resume() {
            Task.Resume();
        }

        public void Terminate() {
            Task.Complete -= OnComplete;
            Task.OnAudio -= OnAudio;
            Task.OnTutorial -= OnTutorial;
            Task.OnMiaReaction -= OnMiaReaction;
            Task.TerminateTask();
        }

        public void Close() {
            // Dropping the task reference means no later call on this executor can reach the task.
            Task = null;
        }
    }
}
