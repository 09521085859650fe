/*
 * Defines a runnable, loadable cog task and the callbacks it uses toward its host. Through these
 * callbacks it reports loading, interim and final scores, and holds or releases playtime. It
 * receives its dispatcher, metagame, parameters and callbacks through Init.
 */
using Galtenor.Engine.Events;
using Galtenor.Engine.Loader;
using Galtenor.Engine.Metagames;

namespace Galtenor.Engine.CogTasks
{
    public interface ICogTaskExecutionCallbacks : ILoadingCallbacks
    {
        void Finished(double score);

        void ReportScore(double score);

        void HoldPlaytime();

        void UnholdPlaytime();
    }

    public interface ICogTaskExecutor : IEventListener, IRunnable, ILoader
    {
        void Init(
            IEventDispatcher eventDispatcher,
            IMetagameExecutor metagameExecutor,
            ParamsVector taskParams,
            ICogTaskExecutionCallbacks callbacks
            );

        void AccountResults();
    }
}
