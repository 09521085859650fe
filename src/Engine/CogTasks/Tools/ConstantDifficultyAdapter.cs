/*
 * Leaves difficulty fixed: GenerateDifficulties returns the given parameters unchanged,
 * EvaluateGameResults passes score and dependency matrix through, and no earlier sessions are
 * required.
 */
namespace Galtenor.Engine.CogTasks.Tools
{
    using System.Collections.Generic;

    public class ConstantDifficultyAdapter : ICogTaskDifficultyAdapter
    {
        public CogTaskSessionOutput EvaluateGameResults(ICogTaskExecutor executor, double score, ParamsVector difficultyParams, ParamsMatrix dependencyMatrix)
        {
            return new CogTaskSessionOutput { dependencyMatrix = dependencyMatrix, score = score };
        }

        public CogTaskSessionInput GenerateDifficulties(IList<CogTaskSession> sessions, ParamsVector difficultyParams, ParamsMatrix dependencyMatrix, Galtenor.Engine.Tools.ParamsDict<string> additionalParams)
        {
            // Incoming additionalParams are not carried over; the result sets them to null.
            return new CogTaskSessionInput { difficultyParams = difficultyParams, additionalParams = null };
        }

        public int RequiredNumberOfSessions()
        {
            return 0;
        }
    }
}
