/*
 * Runs one loader through a one-way state machine: Idle, then Loading, optionally LoadingProgress,
 * and finally Loaded. Load hands the handler to the loader as its callback target. If the loader
 * says it will not call back later, Load completes on the spot; otherwise the loader must call
 * LoadingComplete itself. Both completion paths end in the OnLoaded hook for subclasses. Nothing
 * resets the state to Idle, so a handler can load only once.
 */
using System;

namespace Galtenor.Engine.Loader
{
    public class LoadingHandler : ILoadingCallbacks
    {
        public enum LoadingState
        {
            Idle,
            Loading,
            LoadingProgress,
            Loaded
        }

        private ILoader loader;
        /// <summary>
        /// Starts at Idle, the enum's default value.
        /// </summary>
        private LoadingState loadingState;

        public LoadingHandler(ILoader loader)
        {
            this.loader = loader;
        }
        
        public bool Load()
        {
            if (loadingState != LoadingState.Idle)
            {
                throw new System.InvalidOperationException("loadingState != Idle");
            }

            loadingState = LoadingState.Loading;

            // True means the loader will report completion later through the callbacks.
            bool willDelayCallback = loader.Load(this);
            if (willDelayCallback == false)
            {
                loadingState = LoadingState.Loaded;
                OnLoaded();                
            }

            return willDelayCallback;
        }

        protected LoadingState LoaderState
        {
            get { return loadingState; }
        }

        virtual protected void OnLoaded()
        {
        }

        #region ILoadingCallbacks implementation

        public void LoadingBegun(bool willProvideProgress)
        {
            // Only valid between Load and completion; passing false leaves the state at Loading,
            // so any later LoadingProgress call throws.
            if (loadingState != LoadingState.Loading)
            {
                throw new InvalidOperationException("BeginLoading() called when loadingState != Loading");
            }

            if (willProvideProgress == true)
            {
                loadingState = LoadingState.LoadingProgress;
            }
        }

        public void LoadingProgress(float progress)
        {
            // Only checks the state; the progress value is not stored.
            if (loadingState != LoadingState.LoadingProgress)
            {
                throw new InvalidOperationException("LoadingProgress() called when loadingState != LoadingProgress");
            }
        }

        public void LoadingComplete()
        {
            // Completion is accepted whether or not progress reporting was announced.
            if ((loadingState != LoadingState.Loading) && (loadingState != LoadingState.LoadingProgress))
            {
                throw new InvalidOperationException("LoadingComplete() called when loadingState != Loading / LoadingProgress");
            }

            loadingState = LoadingState.Loaded;
            OnLoaded();
        }

        #endregion
    }
}
