/*
 * Adapts DroneTask to the engine's cog task executor contract. Init must come first: it stores the
 * dispatcher and callbacks, takes the spaceship executor, sets the trial reporter and applies the
 * difficulty parameters. Run fetches enemies and the weapon, forwards the task's tutorial, audio,
 * damage, Mia reaction and tutorial-started events to the dispatcher, and begins the task. When
 * the task raises Complete, OnFinished unhooks the handlers and passes the score to the callbacks.
 */
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.Events;
using Galtenor.Engine.Input;
using Galtenor.Metagames.Spaceship;
using Galtenor.Engine.Tutorials;
using Galtenor.Mia;
using Galtenor.Engine.Audio;
using Galtenor.Engine.Loader;
using Galtenor.Engine.Metagames;

namespace Galtenor.Metagames.Spaceship.CogTasks.Drones
{
    public class Executor : ICogTaskExecutor
    {
        private DroneTask droneTask;
        private IEventDispatcher eventDispatcher;
        private ICogTaskExecutionCallbacks callbacks;
        
        private Spaceship.Executor spaceship;

        public Executor(DroneTask droneTask)
        {
            this.droneTask = droneTask;
        }

        #region ICogTaskExecutor
        /// <summary>
        /// Must run before Run, which reads spaceship; the as cast leaves spaceship null if
        /// metagameExecutor is not a Spaceship.Executor.
        /// </summary>
        public void Init(IEventDispatcher eventDispatcher, IMetagameExecutor metagameExecutor, ParamsVector taskParams, ICogTaskExecutionCallbacks callbacks)
        {
            this.eventDispatcher = eventDispatcher;
            spaceship = metagameExecutor as Spaceship.Executor;
            this.callbacks = callbacks;

            droneTask.TrialReporter = new TrialReporter(eventDispatcher);
            droneTask.SetupDifficulties(taskParams);
        }

        public void AccountResults()
        {
            droneTask.AccountResults(callbacks);
        }
        #endregion

        #region IEventListener
        public void OnEventReceived(Event evt)
        {

        }
        #endregion

        #region ILoader Implementation

        /// <summary>
        /// Returns false without using the callbacks.
        /// </summary>
        public bool Load(ILoadingCallbacks loadingCallbacks)
        {
            return false;
        }

        #endregion

        #region DroneTask Event Handlers

        private void OnTutorial(TutorialEvent e)
        {
            eventDispatcher.DispatchEvent(e);
        }

        private void OnAudio(AudioEvent e)
        {
            eventDispatcher.DispatchEvent(e);
        }

        private void OnDamage(Event evt)
        {
            eventDispatcher.DispatchEvent(evt);
        }

        private void OnMiaReaction(BaseMiaReaction e)
        {
            eventDispatcher.DispatchEvent(e);
        }

        private void OnTutorialStarted(TutorialStartedEvent e)
        {
            eventDispatcher.DispatchEvent(e);
        }

        #endregion
        /// <summary>
        /// Unhooks every handler before reporting, so a later Run does not subscribe twice, then
        /// hands the task's score to the engine.
        /// </summary>
        private void OnFinished()
        {
            droneTask.Complete -= OnFinished;
            droneTask.OnDamage -= OnDamage;
            droneTask.OnTutorial -= OnTutorial;
            droneTask.OnAudio -= OnAudio;
            droneTask.OnMiaReaction -= OnMiaReaction;
            droneTask.OnTutorialStarted -= OnTutorialStarted;

            var score = droneTask.GetScore();
            callbacks.Finished(score);
        }

        public void Run()
        {
            var enemies = spaceship.GetEnemies();
            var weapon = spaceship.GetWeapon();

            droneTask.Complete += OnFinished;
            droneTask.OnDamage += OnDamage;
            droneTask.OnTutorial += OnTutorial;
            droneTask.OnAudio += OnAudio;
            droneTask.OnMiaReaction += OnMiaReaction;
            droneTask.OnTutorialStarted += OnTutorialStarted;

            droneTask.BeginTask(enemies, weapon);
        }
        public void Pause()
        {
            droneTask.Pause();
        }
        public void Resume()
        {
            droneTask.Resume();
        }
        /// <summary>
        /// Complete is unhooked first, so a Complete raised during termination does not run
        /// OnFinished. OnAudio is unhooked only after TerminateTask, so audio events raised while
        /// terminating, such as stopping the flying sound, still reach the dispatcher.
        /// </summary>
        public void Terminate()
        {
            droneTask.Complete -= OnFinished;
            droneTask.OnDamage -= OnDamage;
            droneTask.OnTutorial -= OnTutorial;
            droneTask.OnMiaReaction -= OnMiaReaction;
            droneTask.OnTutorialStarted -= OnTutorialStarted;

            droneTask.TerminateTask();
            droneTask.OnAudio -= OnAudio;
        }
        /// <summary>
        /// droneTask is set only by the constructor, so a closed executor cannot be run again.
        /// </summary>
        public void Close()
        {
            droneTask = null;
            spaceship = null;
        }
    }
}
