/*
 * Defines the data passed into a cog task session and the data returned from it. It also defines
 * the adapter that builds the input from logged sessions and turns a game's score into the output.
 */
using System.Collections.Generic;

namespace Galtenor.Engine.CogTasks
{
    public struct CogTaskSessionInput
    {
        public ParamsVector difficultyParams;
        public Galtenor.Engine.Tools.ParamsDict<string> additionalParams;
    }

    public struct CogTaskSessionOutput
    {
        public ParamsMatrix dependencyMatrix;

        public double score;
    }

    public interface ICogTaskDifficultyAdapter
    {
        int RequiredNumberOfSessions();

        /// <summary>
        /// Builds the next session's difficulty input from the logged sessions, the current
        /// parameters, the dependency matrix and extra string-keyed parameters.
        /// </summary>
        CogTaskSessionInput GenerateDifficulties(
            IList<CogTaskSession> sessions,
            ParamsVector difficultyParams,
            ParamsMatrix dependencyMatrix,
            Galtenor.Engine.Tools.ParamsDict<string> additionalParams
        );

        /// <summary>
        /// Maps a finished game's raw score, with the parameters it ran at, to an output score and
        /// dependency matrix.
        /// </summary>
        CogTaskSessionOutput EvaluateGameResults(
            ICogTaskExecutor executor,
            double score,
            ParamsVector difficultyParams,
            ParamsMatrix dependencyMatrix
        );
    }
}
