/*
 * Adjusts a task's difficulty in place from recent scores: each parameter of the kind is read in
 * normalized form, multiplied by random noise and a score-based factor, and written back through
 * the normalized view, which clamps it to [0,1]. With no sessions the parameters come back
 * unchanged.
 */
namespace Galtenor.Engine.CogTasks.Tools
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public static class DefaultDifficultyAdapter
    {
        /// <summary>
        /// Example: normalized 0.5 with a drawn noise of 1.1 and factor 1.2 becomes 0.66. Each
        /// definition KnownParams lists for the kind must be in prms, or the Normalized indexer
        /// throws.
        /// </summary>
        private static void AddNoise(CogTaskKind kind, ParamsVector prms, double factor)
        {
            foreach (ParamDefinition definition in KnownParams.ByKind(kind))
            {
                double normalized = prms.Normalized[definition];
                double noisy = normalized * UnityEngine.Random.Range(0.8f, 1.2f);
                prms.Normalized[definition] = noisy * factor;
            }
        }

        public static CogTaskSessionInput GenerateDifficulties(CogTaskKind kind, IList<CogTaskSession> sessions, ParamsVector difficultyParams)
        {
            // One session has no earlier score to compare against, so only noise is applied.
            if (sessions.Count == 1)
            {
                AddNoise(kind, difficultyParams, 1.0);
            }
            else if (sessions.Count >= 2)
            {
                CogTaskSession previousSession = sessions[sessions.Count - 2];
                CogTaskSession lastSession = sessions[sessions.Count - 1];
                // The ratio of the last two scores; 0.6 after 0.5 raises difficulty by 1.2 times.
                // A previous score of 0 leaves the difficulty unscaled.
                double factor = previousSession.Score != 0 ? lastSession.Score / previousSession.Score : 1.0;
                AddNoise(kind, difficultyParams, factor);
            }
            return new CogTaskSessionInput { difficultyParams = difficultyParams, additionalParams = null };
        }
    }
}
