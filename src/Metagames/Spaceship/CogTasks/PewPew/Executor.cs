/*
 * Connects the PewPewTask scene component to the cog task engine. Init must come first: it stores
 * the dispatcher and callbacks, and gives the task a TrialReporter and its difficulty parameters.
 * Run subscribes seven handlers to the task's events, most of which only redispatch the event, and
 * then starts the task with the spaceship's enemies and weapon. A run ends through Complete, which
 * unsubscribes and reports the score, or through Terminate. Close then drops the task and
 * spaceship references.
 */
using Galtenor.Engine;
using Galtenor.Engine.Audio;
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.Events;
using Event = Galtenor.Engine.Events.Event;
using Galtenor.Engine.Loader;
using Galtenor.Engine.Metagames;
using Galtenor.Engine.Tutorials;
using Galtenor.Mia;
using UnityEngine;

namespace Galtenor.Metagames.Spaceship.CogTasks.PewPew
{
    public class Executor : ICogTaskExecutor, IEventListener
    {
        PewPewTask pewTask;
        IEventDispatcher eventDispatcher;
        ICogTaskExecutionCallbacks callbacks;
        Spaceship.Executor spaceship;

        public Executor(PewPewTask pewTask)
        {
            this.pewTask = pewTask;
        }

        public void Init(IEventDispatcher eventDispatcher, IMetagameExecutor metagameExecutor, ParamsVector taskParams, ICogTaskExecutionCallbacks callbacks)
        {
            this.eventDispatcher = eventDispatcher;
            // The as-cast gives null for any other metagame executor, and Run needs the spaceship
            // to fetch the enemies and the weapon.
            this.spaceship = metagameExecutor as Spaceship.Executor;
            this.callbacks = callbacks;

            pewTask.TrialReporter = new TrialReporter(eventDispatcher);
            pewTask.SetupDifficulties(taskParams);
        }

        public void AccountResults()
        {
            pewTask.AccountResults(callbacks);
        }

        #region IEventListener implementation
        
        public void OnEventReceived(Event evt)
        {
            // Only ship selection is forwarded to the task; other events are ignored.
            var e = evt as ShipSelectedEvent;
            if (e != null)
                pewTask.OnShipSelected(e.Id);
        }


        #endregion

        #region ILoader implementation
        public bool Load(ILoadingCallbacks loadingCallbacks)
        {
            return false;
        }
        #endregion

        #region ICommand implementation
        void OnTutorial(TutorialEvent e)
        {
            eventDispatcher.DispatchEvent(e);
        }

        void OnAudio(AudioEvent e)
        {
            eventDispatcher.DispatchEvent(e);
        }

        void ClearSelection(ClearSelectionEvent e)
        {
            eventDispatcher.DispatchEvent(e);
        }

        void OnMiaReaction(BaseMiaReaction e)
        {
            eventDispatcher.DispatchEvent(e);
        }

        void OnDamage(Event evt)
        {
            // The handler receives a base Event and casts it to DamageEvent before dispatching.
            eventDispatcher.DispatchEvent(evt as DamageEvent);
        }

        void OnTutorialStarted(TutorialStartedEvent e)
        {
            eventDispatcher.DispatchEvent(e);
        }

        void OnFinished()
        {
            // Removes the same seven handlers that Run added before reporting, so a later Run does
            // not attach duplicates.
            pewTask.Complete -= OnFinished;
            pewTask.OnDamage -= OnDamage;
            pewTask.OnTutorial -= OnTutorial;
            pewTask.OnAudio -= OnAudio;
            pewTask.OnClearSelection -= ClearSelection;
            pewTask.OnMiaReaction -= OnMiaReaction;
            pewTask.OnTutorialStarted -= OnTutorialStarted;

            double score = pewTask.GetScore();

            callbacks.Finished(score);
        }

        public void Run()
        {
            var targetsCollection = spaceship.GetEnemies();
            var weapon = spaceship.GetWeapon();

            pewTask.OnTutorial += OnTutorial;
            pewTask.OnAudio += OnAudio;
            pewTask.OnClearSelection += ClearSelection;
            pewTask.Complete += OnFinished;
            pewTask.OnDamage += OnDamage;
            pewTask.OnMiaReaction += OnMiaReaction;
            pewTask.OnTutorialStarted += OnTutorialStarted;

            pewTask.BeginTask(targetsCollection, weapon);
        }

        public void Pause()
        {
            pewTask.Pause();
        }

        public void Resume()
        {
            pewTask.Resume();
        }

        public void Terminate()
        {
            pewTask.Complete -= OnFinished;
            pewTask.OnDamage -= OnDamage;
            pewTask.OnTutorial -= OnTutorial;
            pewTask.OnClearSelection -= ClearSelection;
            pewTask.OnMiaReaction -= OnMiaReaction;
            pewTask.OnTutorialStarted -= OnTutorialStarted;

            // OnAudio stays attached until after TerminateTask, so audio events raised while the
            // task shuts down still reach the dispatcher.
            pewTask.TerminateTask();

            pewTask.OnAudio -= OnAudio;
        }

        public void Close()
        {
            pewTask = null;
            spaceship = null;
        }
        #endregion
    }
}
