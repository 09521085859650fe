/*
 * Drives a ConstellationTask through the engine's cog-task lifecycle. Init keeps the dispatcher
 * and callbacks and sets the task's difficulties from the params. Run subscribes to the task's
 * completion, audio, tutorial and Mia-reaction events and starts the task; the three
 * non-completion events go straight on to the dispatcher. On completion the handlers are removed,
 * a HeroSpawnEvent at the task's final position is dispatched if the score is positive, and the
 * score goes to Callbacks.Finished. Terminate removes the handlers and stops the task. Close drops
 * the task, so no member that touches it may be called afterwards.
 */
using Galtenor.Engine;
using Galtenor.Engine.Audio;
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.Events;
using Galtenor.Engine.Loader;
using Galtenor.Engine.Metagames;
using Galtenor.Engine.Tutorials;
using Galtenor.Mia;

namespace Galtenor.Metagames.Heroes.CogTasks.Constellation
{
   public class Executor : ICogTaskExecutor, IEventListener, IRunnable, IPausable, ILoader
   {
      private ConstellationTask Task;
      /// <summary>
      /// Set in Init and used by every forwarding handler and by OnComplete, so the task must not
      /// raise events before Init has run.
      /// </summary>
      private IEventDispatcher EventDispatcher;
      private ICogTaskExecutionCallbacks Callbacks;

      public Executor ( ConstellationTask task ) { this.Task = task; }

      #region ICogTaskExecutor

      public void Init ( IEventDispatcher eventDispatcher
                       , IMetagameExecutor metagameExecutor
                       , ParamsVector taskParams
                       , ICogTaskExecutionCallbacks callbacks )
      {
         this.Callbacks       = callbacks;
         this.EventDispatcher = eventDispatcher;
         this.Task.SetupDifficulties ( taskParams );
      }

      public void AccountResults () { }

      #endregion

      #region IEventListener

      public void OnEventReceived ( Event evt ) { }

      #endregion

      #region IRunnable

      public bool Load ( ILoadingCallbacks loadingCallbacks ) { return false; }

      #endregion

      #region Callbacks

      private void OnTutorial ( TutorialEvent e ) { this.EventDispatcher.DispatchEvent ( e ); }
      private void OnAudio ( AudioEvent e ) { this.EventDispatcher.DispatchEvent ( e ); }
      private void OnMiaReaction ( BaseMiaReaction e ) { this.EventDispatcher.DispatchEvent ( e ); }
      /// <summary>
      /// The handlers are removed before reporting, so a second Complete from the task reaches no
      /// handler and cannot call Finished twice.
      /// </summary>
      private void OnComplete ()
      {
         this.Task.Complete -= this.OnComplete;
         this.Task.OnAudio  -= this.OnAudio;
         this.Task.OnTutorial -= this.OnTutorial;
         this.Task.OnMiaReaction -= this.OnMiaReaction;

         // A score of zero or less finishes without a spawn; Finished is called in both cases.
         if ( this.Task.GetScore () > 0d )
         {
            this.EventDispatcher.DispatchEvent ( new HeroSpawnEvent ( this.Task.GetFinalPosition () ) );
         }

         this.Callbacks.Finished ( this.Task.GetScore () );
      }

      #endregion

      #region IRunnable

      public void Run ()
      {
         // Subscribing before BeginTask means any event raised while the task starts is already
         // forwarded.
         this.Task.Complete      += this.OnComplete;
         this.Task.OnAudio       += this.OnAudio;
         this.Task.OnTutorial    += this.OnTutorial;
         this.Task.OnMiaReaction += this.OnMiaReaction;

         this.Task.BeginTask ();
      }

      #endregion

      #region IPausable

      public void Pause () { this.Task.Pause (); }
      public void Resume () { this.Task.Resume (); }

      #endregion

      #region ILoader

      public void Terminate ()
      {
         this.Task.Complete      -= this.OnComplete;
         this.Task.OnAudio       -= this.OnAudio;
         this.Task.OnTutorial    -= this.OnTutorial;
         this.Task.OnMiaReaction -= this.OnMiaReaction;

         this.Task.TerminateTask ();
      }

      public void Close () { this.Task = null; }

      #endregion
   }
}
