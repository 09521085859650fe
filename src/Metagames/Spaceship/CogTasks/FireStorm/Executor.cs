/*
 * Connects the engine's cog-task lifecycle to a FireStormTask in the scene. Init keeps the
 * dispatcher, the callbacks and the metagame executor cast to the spaceship executor, then
 * installs a TrialReporter and the difficulty parameters. Run subscribes handlers to the task's
 * events and starts the task with the spaceship's enemies and weapon. Tutorial, audio, damage and
 * reaction events are re-dispatched unchanged onto the engine dispatcher. Completion and Terminate
 * each remove the same six subscriptions; only completion reports a score, through
 * callbacks.Finished.
 */
using Galtenor.Metagames;
using Galtenor.Metagames.Spaceship;
using Galtenor.Metagames.Spaceship.CogTasks.FireStorm;
using Galtenor.Engine;
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.Events;
using Galtenor.Engine.Loader;
using Galtenor.Engine.Metagames;
using Galtenor.Engine.Audio;
using Galtenor.Engine.Input.Cursor;
using Galtenor.Engine.Tutorials;
using Galtenor.Mia;

namespace Galtenor.Metagames.Spaceship.CogTasks.FireStorm
{
    public class Executor : ICogTaskExecutor
    {
        private FireStormTask firestormTask;

        private Engine.Events.IEventDispatcher eventDispatcher;
        private ICogTaskExecutionCallbacks callbacks;
        private Metagames.Spaceship.Executor spaceship;

        public Executor(FireStormTask firestormTask)
        {
            this.firestormTask = firestormTask;
        }

        public void Init(IEventDispatcher eventDispatcher, IMetagameExecutor metagameExecutor, ParamsVector taskParams,
            ICogTaskExecutionCallbacks callbacks)
        {
            this.eventDispatcher = eventDispatcher;
            // The as-cast yields null for any other executor type, and Run dereferences spaceship,
            // so Init must receive a spaceship executor before Run.
            spaceship = metagameExecutor as Spaceship.Executor;
            this.callbacks = callbacks;

            // The reporter and difficulties are set here so they are in place before Run calls
            // BeginTask.
            firestormTask.TrialReporter = new TrialReporter(eventDispatcher);
            firestormTask.SetupDifficulties(taskParams);
        }

        public void AccountResults()
        {
            firestormTask.AccountResults(callbacks);
        }

        public void OnEventReceived(Event evt)
        {
        }

        public bool Load(ILoadingCallbacks loadingCallbacks)
        {
            return false;
        }

        private void OnTutorial(TutorialEvent e)
        {
            eventDispatcher.DispatchEvent(e);
        }

        private void OnAudio(AudioEvent e)
        {
            eventDispatcher.DispatchEvent(e);
        }

        /// <summary>
        /// Takes a plain Event and narrows it to DamageEvent with as before forwarding it.
        /// </summary>
        private void OnDamage(Event evt)
        {
            eventDispatcher.DispatchEvent(evt as DamageEvent);
        }

        private void OnMiaReaction(BaseMiaReaction e)
        {
            eventDispatcher.DispatchEvent(e);
        }

        private void OnTutorialStarted(TutorialStartedEvent e)
        {
            eventDispatcher.DispatchEvent(e);
        }

        /// <summary>
        /// Unsubscribes before reading the score, so a later Complete raise cannot call Finished a
        /// second time.
        /// </summary>
        private void OnFinished()
        {
            firestormTask.Complete -= OnFinished;
            firestormTask.OnDamage -= OnDamage;
            firestormTask.OnTutorial -= OnTutorial;
            firestormTask.OnAudio -= OnAudio;
            firestormTask.OnMiaReaction -= OnMiaReaction;
            firestormTask.OnTutorialStarted -= OnTutorialStarted;

            var score = firestormTask.GetScore();

            callbacks.Finished(score);
        }

        public void Run()
        {
            var enemies = spaceship.GetEnemies();
            var weapon = spaceship.GetWeapon();

            // Handlers are attached before BeginTask so that events raised while the task starts
            // are still forwarded.
            firestormTask.Complete += OnFinished;
            firestormTask.OnDamage += OnDamage;
            firestormTask.OnTutorial += OnTutorial;
            firestormTask.OnAudio += OnAudio;
            firestormTask.OnMiaReaction += OnMiaReaction;
            firestormTask.OnTutorialStarted += OnTutorialStarted;

            firestormTask.BeginTask(enemies, weapon);
        }

        public void Pause()
        {
            firestormTask.Pause();
        }

        public void Resume()
        {
            firestormTask.Resume();
        }

        /// <summary>
        /// Removes the same handlers as OnFinished. After termination a completion is no longer
        /// reported, and removing a handler that is not attached does nothing.
        /// </summary>
        public void Terminate()
        {
            firestormTask.Complete -= OnFinished;
            firestormTask.OnDamage -= OnDamage;
            firestormTask.OnTutorial -= OnTutorial;
            firestormTask.OnAudio -= OnAudio;
            firestormTask.OnMiaReaction -= OnMiaReaction;
            firestormTask.OnTutorialStarted -= OnTutorialStarted;

            firestormTask.TerminateTask();
        }

        /// <summary>
        /// firestormTask is only assigned in the constructor, so an executor cannot be run again
        /// after Close.
        /// </summary>
        public void Close()
        {
            firestormTask = null;
            spaceship = null;
        }
    }
}
