/*
 * Runs at most one metagame at a time and serves as that metagame's event dispatcher. Builders
 * registered by kind supply the executor, tutorial, audio and data-parser parts. Launch builds a
 * MetagameExecutionManager from these parts and runs it. When the run finishes or terminates, the
 * manager's callbacks close it and clear the current fields, which is what allows the next Launch.
 * Events dispatched here reach only the current run, and the cog tasks manager created here uses
 * this same dispatcher.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Galtenor.Engine;
using Galtenor.Engine.Account;
using Galtenor.Engine.Metagames;
using Galtenor.Engine.Events;
using Galtenor.Engine.Tutorials;
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.Audio;

using Galtenor.Metagames.Spaceship;
using Galtenor.Metagames.Heroes;

namespace Galtenor.Engine.Metagames
{
    public class MetagamesManager : IEventDispatcher
    {
        private Galtenor.Engine.Account.Account account;
        private Galtenor.Engine.CogTasks.CogTasksManager cogTasksManager;

        /// <summary>
        /// Unknown, together with a null executor and a null manager, means no metagame is active;
        /// ResetExecution restores this state.
        /// </summary>
        private MetagameKind currentKind = MetagameKind.Unknown;
        private IMetagameExecutor currentMetagameExecutor = null;
        private ITutorialExecutor currentTutorialExecutor = null;
        private IAudioExecutor currentAudioExecutor = null;
        private MetagameExecutionManager currentExecManager = null;
        private IMetagameDataParser currentDataParser = null;
        
        public delegate void MetagameFinishedDelegate(MetagameKind kind, IMetagameExecutor executor);
        private MetagameFinishedDelegate onMetagameFinished;  
        
        private Dictionary<MetagameKind, IMetagameBuilder> metagameBuilders = new Dictionary<MetagameKind, IMetagameBuilder>();

        private Action terminationCallback = null;

        public MetagamesManager(Account.Account account, MetagameFinishedDelegate onMetagameFinished)
        {
            this.account = account;
            this.onMetagameFinished = onMetagameFinished;

            this.cogTasksManager = new CogTasksManager(account, this);

            RegisterBuilders();
        }

        public MetagameExecutionManager GetCurrentExecutionManager()
        {
            return currentExecManager;
        }

        /// <summary>
        /// Throws while any earlier run is still held, including a run that is terminating during
        /// loading and whose callback hasn't fired yet.
        /// </summary>
        public void Launch(MetagameKind kind, object launchParams = null)
        {
            if (currentKind != MetagameKind.Unknown || currentMetagameExecutor != null || currentExecManager != null)
                throw new InvalidOperationException("current metagame is not finished");

            IMetagameBuilder mgb;
            if (metagameBuilders == null || !metagameBuilders.TryGetValue(kind, out mgb))
                throw new Exception("unknown or unregistered MetagameKind");

            currentMetagameExecutor = mgb.CreateMetagameExecutor();
            currentTutorialExecutor = mgb.CreateTutoralExecutor();
            currentAudioExecutor = mgb.CreateAudioExecutor();
            currentDataParser = mgb.CreateDataParser();
            // The kind recorded here is the builder's own, while the execution manager below
            // receives the kind that was requested.
            currentKind = mgb.GetKind();
            if (currentKind == MetagameKind.Unknown || currentMetagameExecutor == null)
                throw new InvalidOperationException("IMetagameBuilder did not provide necessary implementations");

            currentExecManager = new MetagameExecutionManager(account, this, this.cogTasksManager, kind, currentMetagameExecutor, currentTutorialExecutor, currentAudioExecutor,
                                                                currentDataParser, launchParams, OnMetagameFinished);
            // Run returns false only if the new manager isn't Idle; the fields are cleared before
            // throwing, so a later Launch isn't blocked.
            if (!currentExecManager.Run())
            {
                ResetExecution();
                throw new Exception(String.Format("Failed to run metagame {0}", kind));
            }
        }

        /// <summary>
        /// Unlike TerminateSafe, this throws when nothing is running or the run is already
        /// terminated. The caller's callback is kept and fires after the run is closed and cleared.
        /// </summary>
        public void Terminate(Action terminationCallback)
        {
            if (currentKind == MetagameKind.Unknown || currentMetagameExecutor == null || currentExecManager == null)
                throw new InvalidOperationException("current metagame is not started");

            if (currentExecManager.GetState() == MetagameExecutionManager.State.Terminated)
                throw new InvalidOperationException("metagame is already terminated");

            this.terminationCallback = terminationCallback;
            currentExecManager.Terminate(OnMetagameTerminated);
        }

        /// <summary>
        /// The listener is called before Close and ResetExecution, so it still receives the live
        /// kind and executor.
        /// </summary>
        private void OnMetagameFinished()
        {
            if (onMetagameFinished != null)
                onMetagameFinished(currentKind, currentMetagameExecutor);
            
            currentExecManager.Close();
            ResetExecution();
        }

        /// <summary>
        /// The current run is cleared before the caller's callback, so that callback may Launch
        /// another metagame.
        /// </summary>
        private void OnMetagameTerminated()
        {
            currentExecManager.Close();
            ResetExecution();

            if (terminationCallback != null)
            {
                terminationCallback();
                terminationCallback = null;
            }
        }

        /// <summary>
        /// Never throws when there is no run. If nothing is active, or the run is already
        /// terminated, it calls the callback at once and returns false. If the manager declines to
        /// terminate, the run is closed and cleared here and false is returned.
        /// </summary>
        public bool TerminateSafe(Action terminationCallback)
        {
            if (currentKind != MetagameKind.Unknown && currentMetagameExecutor != null && currentExecManager != null &&
                currentExecManager.GetState() != MetagameExecutionManager.State.Terminated)
            {
                this.terminationCallback = terminationCallback;
                if (currentExecManager.Terminate(OnMetagameTerminated))
                    return true;
                else
                {
                    OnMetagameTerminated();
                    return false;
                }
            }
            else
            {
                if (terminationCallback != null)
                    terminationCallback();
                return false;
            }
        }
    
        /// <summary>
        /// Dictionary.Add throws if a second builder is added for the same kind.
        /// </summary>
        public void AddMetagameBuilder(IMetagameBuilder mgb)
        {
            MetagameKind kind = mgb.GetKind();
            metagameBuilders.Add(kind, mgb);
        }
        
        /// <summary>
        /// Events that arrive with no current run are dropped.
        /// </summary>
        public void DispatchEvent(Galtenor.Engine.Events.Event evt)
        {
            if (currentExecManager != null)
               currentExecManager.OnEventReceived(evt);
        }

        private void RegisterBuilders()
        {
            foreach (IMetagameBuilder mgb in MetagameBuilders.All)
            {
                this.AddMetagameBuilder(mgb);
            }
        }

        private void ResetExecution()
        {
            currentKind = MetagameKind.Unknown;
            currentMetagameExecutor = null;
            currentTutorialExecutor = null;
            currentAudioExecutor = null;
            currentExecManager = null;
            currentDataParser = null;
        }
    }
}
