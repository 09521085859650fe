/*
 * Loading contract: Load returns a bool and reports through begun, progress and complete
 * callbacks.
 */
namespace Galtenor.Engine.Loader
{
    public interface ILoader
    {
        bool Load(ILoadingCallbacks loadingCallbacks);
    }

    public interface ILoadingCallbacks
    {
        void LoadingBegun(bool willProvideProgress);
        void LoadingProgress(float progress);
        void LoadingComplete();
    }
}
