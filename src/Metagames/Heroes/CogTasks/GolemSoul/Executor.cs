/*
 * Connects a GolemSoulTask in the scene to the cog-task engine. Init hands the task its difficulty
 * parameters and keeps the dispatcher and callbacks, and Run subscribes to the task's events and
 * starts the task. The handlers relay tutorial, audio and Mia events to the dispatcher. On
 * completion the executor unsubscribes, dispatches a HeroSpawnEvent at the final position if the
 * score is positive, and reports the score; Terminate unsubscribes and stops the task without
 * reporting.
 */
using Galtenor.Engine.Audio;
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.Events;
using Galtenor.Engine.Metagames;
using Galtenor.Engine.Tutorials;
using Galtenor.Mia;
using UnityEngine;

namespace Galtenor.Metagames.Heroes.CogTasks.GolemSoul
{
    public class Executor : ICogTaskExecutor
    {
        GolemSoulTask Task;
        IEventDispatcher EventDispatcher;
        ICogTaskExecutionCallbacks Callbacks;
        public Executor(GolemSoulTask task)
        {
            Task = task;
        }

        /// <summary>
        /// Must run before Run, since the forwarding handlers and OnComplete use EventDispatcher
        /// and Callbacks.
        /// </summary>
        public void Init(IEventDispatcher eventDispatcher, IMetagameExecutor metagameExecutor, ParamsVector taskParams, ICogTaskExecutionCallbacks callbacks)
        {
            Callbacks = callbacks;
            EventDispatcher = eventDispatcher;
            Task.SetupDifficulties(taskParams);
        }

        public void AccountResults()
        {
        }

        public void OnEventReceived(Engine.Events.Event evt)
        {
        }

        public bool Load(Engine.Loader.ILoadingCallbacks loadingCallbacks)
        {
            return false;
        }

        void OnTutorial(TutorialEvent e)
        {
            EventDispatcher.DispatchEvent(e);
        }

        void OnAudio(AudioEvent e)
        {
            EventDispatcher.DispatchEvent(e);
        }

        void OnMiaReaction(BaseMiaReaction e)
        {
            EventDispatcher.DispatchEvent(e);
        }

        void OnComplete()
        {
            // Unsubscribing first means a second Complete signal cannot report the score again.
            Task.Complete -= OnComplete;
            Task.OnAudio -= OnAudio;   
            Task.OnTutorial -= OnTutorial;   
            Task.OnMiaReaction -= OnMiaReaction;
            if (Task.GetScore() > 0)
                EventDispatcher.DispatchEvent(new HeroSpawnEvent(Task.GetFinalPosition()));
            Callbacks.Finished(Task.GetScore());
        }

        public void Run()
        {
            // The handlers are attached before BeginTask, so events raised while the task starts
            // are already forwarded.
            Task.Complete += OnComplete;
            Task.OnAudio += OnAudio;   
            Task.OnTutorial += OnTutorial;
            Task.OnMiaReaction += OnMiaReaction;
            Task.BeginTask();
        }

        public void Pause()
        {
            Task.Pause();
        }

        public void Resume()
        {
            Task.Resume();
        }

        public void Terminate()
        {
            Task.Complete -= OnComplete;
            Task.OnAudio -= OnAudio;    
            Task.OnTutorial -= OnTutorial;  
            Task.OnMiaReaction -= OnMiaReaction;  
            Task.TerminateTask();
        }

        public void Close()
        {
            // After this, any further call that touches Task throws NullReferenceException.
            Task = null;
        }
    }
}
