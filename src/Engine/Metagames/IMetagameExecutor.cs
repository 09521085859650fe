/*
 * Defines a metagame executor and the callbacks it uses toward its host: loading, finishing, pause
 * and resume requests that answer with a bool, score updates and a string fact store keyed by id.
 * The host also tells it when a cog task finishes or a session is logged.
 */
using System;
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.Events;
using Galtenor.Engine.Loader;
using Galtenor.Engine.Tutorials;

namespace Galtenor.Engine.Metagames
{
    public interface IMetagameExecutionCallbacks : ILoadingCallbacks
    {
        void Finished();

        bool Pause();

        bool Resume();

        void UpdateScore(int score);

        void SetSingleFactValue(string factId, string value);

        string GetSingleFactValue(string factId);
    }

    public interface IMetagameExecutor : IEventListener, IRunnable, ILoader
    {
        /// <summary>
        /// Object is System.Object here, since this file imports System, so launch parameters may
        /// be of any type.
        /// </summary>
        void Init(
            IEventDispatcher eventDispatcher,
            CogTasksManager cogTasksManager,
            ITutorialExecutor tutorials,
            IMetagameDataParser dataParser,
            Object launchParams,
            IMetagameExecutionCallbacks executionCallbacks);

        void OnCogTaskFinished(CogTaskKind kind, double score);
        void OnCogTaskSessionLogged(CogTaskSession session);
    }
}
