/*
 * Chooses task difficulty from a table of numbered levels and moves one level up or down according
 * to recent session results. GenerateDifficulties finds the current level: first from the stored
 * "<kind>_level" entry in additionalParams, else from the base class's sequence entry. It then
 * shifts the level using the base class's streak counts and clamps it to the table's range. When
 * the level is set or changes, it stores the level back into additionalParams and copies that
 * level's table row over the incoming difficulty vector.
 */
using Galtenor.Engine.Tools;
using System;
using System.Collections.Generic;

namespace Galtenor.Engine.CogTasks.Tools
{
    /// <summary>
    /// Gets predefined ICogTaskDifficultyTable and sets difficulties (ParamsVector) from there 
    /// according to performance of last N sessions
    /// </summary>
    public class TableDifficultyAdapter : SequentialDifficultyAdapter
    {
        /// <summary>
        /// Source of per-level parameter rows; levels run from 0 to GetNumLevels() - 1.
        /// </summary>
        private ICogTaskDifficultyTable difficultyTable;
        private string levelKeyName;

        public TableDifficultyAdapter(CogTaskKind kind, int numSessionsInc, int numSessionsDec, double scoreSuccess, ICogTaskDifficultyTable difficultyTable)
            : base(kind, numSessionsInc, numSessionsDec, scoreSuccess)
        {
            this.difficultyTable = difficultyTable;
            // Key under which the chosen level is kept between calls; each task kind gets its own
            // key.
            levelKeyName = string.Format("{0}_level", kind.ToString());
        }

        /// <summary>
        /// Writes every entry of modifiedParams into sourceParams, overwriting matching keys and
        /// leaving other keys alone, then returns the same sourceParams object, so the caller's
        /// vector is changed in place.
        /// </summary>
        private ParamsVector ModifyParams(ParamsVector sourceParams, ParamsVector modifiedParams)
        {
            foreach (var modifiedParam in modifiedParams)
            {
                sourceParams[modifiedParam.Key] = modifiedParam.Value;
            }

            return sourceParams;
        }

        /// <summary>
        /// Calculates difficulty
        /// </summary>
        public override CogTaskSessionInput GenerateDifficulties(IList<CogTaskSession> sessions, ParamsVector difficultyParams, ParamsMatrix dependencyMatrix, ParamsDict<string> additionalParams)
        {
            // With no history the task starts at table level 0, and the result carries null
            // additionalParams, so no level is stored yet.
            if ((sessions == null) || (sessions.Count <= 0))
            {
                CogTaskSessionInput res = new CogTaskSessionInput();
                res.difficultyParams = ModifyParams(difficultyParams, difficultyTable.GetParamsForLevel(0));
                res.additionalParams = null;
                return res;
            }

            bool needModifyParamsVector = false;
            int currentLevel = 0;

            int countDecLimit, countIncLimit;
            // The base class fills in the two streak counts that are compared below with
            // numSessionsInc and numSessionsDec.
            CountSequence(sessions, out countIncLimit, out countDecLimit);

            if (additionalParams == null)
            {
                additionalParams = new ParamsDict<string>();
            }

            // A stored level wins over a stored sequence; int.Parse throws if the stored text is
            // not an integer.
            if (additionalParams.ContainsKey(levelKeyName))
            {
                // we have level stored in additional params
                currentLevel = int.Parse(additionalParams[levelKeyName]);
            }
            else if (additionalParams.ContainsKey(SeqKeyName))
            {
                // we have sequence stored in additional params
                // calc nearest table level and set it to additional params
                currentLevel = FindNearestTableLevel(kind, difficultyParams, additionalParams);
                // Forces the level key to be written even if the level does not move, so later
                // calls read the level directly.
                needModifyParamsVector = true;
            }

            // Raising is checked first, so if both limits are reached the level only goes up; at
            // the top or bottom level the request is ignored, e.g. with 5 levels a current level
            // of 4 stays 4.
            if (countIncLimit >= numSessionsInc)
            {
                // move level up
                if (currentLevel < difficultyTable.GetNumLevels() - 1)
                {
                    currentLevel++;
                    needModifyParamsVector = true;
                }
            }
            else if (countDecLimit >= numSessionsDec)
            {
                // move level down
                if (currentLevel > 0)
                {
                    currentLevel--;
                    needModifyParamsVector = true;
                }
            }

            if (needModifyParamsVector)
            {
                // Saved as text because additionalParams holds strings.
                additionalParams[levelKeyName] = currentLevel.ToString();
                ParamsVector tableParams = difficultyTable.GetParamsForLevel(currentLevel);
                difficultyParams = ModifyParams(difficultyParams, tableParams);
            }

            Modify(needModifyParamsVector, additionalParams);

            return new CogTaskSessionInput
            {
                difficultyParams = difficultyParams,
                additionalParams = additionalParams
            };
        }

        private int FindNearestTableLevel(CogTaskKind kind, ParamsVector difficultyParams, ParamsDict<string> additionalParams)
        {
            // The level is the number of ';' separators in the sequence, clamped to the table:
            // "a;b;c" gives 2, an empty sequence gives 0, and with 3 levels "a;b;c;d" gives 3,
            // clamped to 2.
            if (additionalParams.ContainsKey(SeqKeyName))
            {
                string sequence = additionalParams[SeqKeyName];
                int maxLevel = difficultyTable.GetNumLevels() - 1;
                int count = String.IsNullOrEmpty(sequence) ? 0 : sequence.Split(';').Length - 1;
                if (count > maxLevel) count = maxLevel;
                if (count < 0) count = 0;
                return count;
            }

            return FindNearestTableLevel_DiffVersion(kind, difficultyParams, additionalParams);
        }
            
        /// <summary>
        /// Scores each level by the summed absolute difference between the current values of this
        /// kind's parameters and that level's values; the lowest score wins, and the earliest level
        /// wins a tie.
        /// </summary>
        private int FindNearestTableLevel_DiffVersion(CogTaskKind kind, ParamsVector difficultyParams, ParamsDict<string> additionalParams)
        {
            int numLevels = difficultyTable.GetNumLevels();
            int nearestLevel = -1;
            double scoreNearestLevel = -1;

            for (int i = 0; i < numLevels; i++)
            {
                double score = 0;
                ParamsVector levelParams = difficultyTable.GetParamsForLevel(i);

                foreach (var keyValue in difficultyParams)
                {
                    if (keyValue.Key.TaskKind == kind)
                    {
                        double dif = Math.Abs(keyValue.Value - levelParams[keyValue.Key]);
                        score += dif;
                    }                    
                }

                if ((scoreNearestLevel < 0) || (score < scoreNearestLevel))
                {
                    scoreNearestLevel = score;
                    nearestLevel = i;
                }
            }

            // Returns one level below the closest match, floored at 0: a closest match of 2 gives
            // 1. With no levels, -1 becomes -2 and is then raised to 0.
            nearestLevel--;
            if (nearestLevel < 0)
            {
                nearestLevel = 0;
            }

            return nearestLevel;
        }
    }
}
