/*
 * Raises or lowers difficulty one step at a time from the current run of successful or failed
 * sessions, where success means a score of at least scoreSuccess. After numSessionsInc successes
 * in a row, one parameter of the kind, picked at random by weight, goes up by its Increment; after
 * numSessionsDec failures, one goes down. Names of raised parameters are stacked in
 * additionalParams under a per-kind key, so decreases undo the newest raise first. A second
 * per-kind key flags inputs whose difficulty changed, and CountSequence stops at sessions carrying
 * it so each run restarts after a change.
 */
namespace Galtenor.Engine.CogTasks.Tools
{
    using Galtenor.Engine.Tools;
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public class SequentialDifficultyAdapter : ICogTaskDifficultyAdapter
    {
        private double scoreSuccess;
        protected CogTaskKind kind;
        protected int numSessionsInc;
        protected int numSessionsDec;
        /// <summary>
        /// Key "&lt;kind&gt;_inc_seq", holding raised parameter names joined by ';' with the newest
        /// last.
        /// </summary>
        private string seqKeyName;
        /// <summary>
        /// Key "&lt;kind&gt;_modified", set to "true" in the additional params of an input whose
        /// difficulty was changed.
        /// </summary>
        private string modifiedKeyName;

        public SequentialDifficultyAdapter(CogTaskKind kind, int numSessionsInc, int numSessionsDec, double scoreSuccess)
        {
            this.kind = kind;
            this.numSessionsDec = numSessionsDec;
            this.numSessionsInc = numSessionsInc;
            this.scoreSuccess = scoreSuccess;
            seqKeyName = string.Format("{0}_inc_seq", kind.ToString());
            modifiedKeyName = string.Format("{0}_modified", kind.ToString());
        }

        protected string SeqKeyName
        {
            get { return seqKeyName; }
        }

        /// <summary>
        /// Counts back from the newest session and ends the run at the first session with the other
        /// outcome, so at most one count is nonzero. Example with scoreSuccess 0.7 and scores 0.9,
        /// 0.4, 0.8, 0.85, oldest first: 0.85 and 0.8 succeed, then 0.4 fails, giving 2 successes
        /// and 0 failures.
        /// </summary>
        protected void CountSequence(IList<CogTaskSession> sessions, out int numSucceeded, out int numFailed)
        {
            numSucceeded = 0;
            numFailed = 0;
            for (var i = sessions.Count - 1; i >= 0; i--)
            {
                var session = sessions[i];
                if (session.Score >= this.scoreSuccess)
                {
                    if (numFailed > 0)
                    {
                        return;
                    }
                    numSucceeded++;
                }
                else
                {
                    if (numSucceeded > 0)
                    {
                        return;
                    }
                    numFailed++;
                }

                // A flagged session is counted before the scan stops, so the run never reaches
                // further back than the last difficulty change.
                if (session.AdditionalParams != null && session.AdditionalParams[modifiedKeyName] == "true")
                {
                    break; // only first count of success or failure is taken
                }
            }
        }

        private int CountNotMax(ParamsVector difficultyParams)
        {
            var cntAll = 0;
            var cntMax = 0;
            foreach (var p in difficultyParams)
            {
                if (p.Key.TaskKind == kind)
                {
                    cntAll++;
                    if (p.Value >= p.Key.Max)
                    {
                        cntMax++;
                    }
                }
            }
            return cntAll - cntMax;
        }

        private int CountNotMin(ParamsVector difficultyParams)
        {
            var cntAll = 0;
            var cntMin = 0;
            foreach (var p in difficultyParams)
            {
                if (p.Key.TaskKind == kind)
                {
                    cntAll++;
                    if (p.Value <= p.Key.Min)
                    {
                        cntMin++;
                    }
                }
            }
            return cntAll - cntMin;
        }

        private ParamDefinition NonMaxByIndex(ParamsVector difficultyParams, int index)
        {
            foreach (var p in difficultyParams)
            {
                if (p.Key.TaskKind == kind)
                {
                    if (p.Value >= p.Key.Max)
                    {
                        continue;
                    }
                    if (index <= 0)
                    {
                        return p.Key;
                    }
                    index--;
                }
            }
            return null;
        }

        /// <summary>
        /// Only parameters of this kind below Max with positive weight take part, and null is
        /// returned when none qualify. A value r is drawn between 0 and the total weight, and the
        /// parameter whose span [running sum, running sum + weight) contains r is returned.
        /// Example: weights 1 and 3 total 4; r = 2.5 misses [0,1) and falls in [1,4), so the second
        /// is chosen.
        /// </summary>
        private ParamDefinition WeightedRandomNotMax(ParamsVector difficultyParams)
        {
            var pdl = new List<ParamDefinition>();
            var wsum = 0f;
            foreach (var p in difficultyParams)
            {
                if (p.Key.TaskKind == kind && p.Value < p.Key.Max)
                {
                    var w = p.Key.Weight;
                    if (w > 0f)
                    {
                        wsum += w;
                        pdl.Add(p.Key);
                    }
                }
            }
            if (pdl.Count <= 0)
            {
                return null;
            }
            var r = UnityEngine.Random.Range(0f, wsum);
            wsum = 0;
            for (var i = 0; i < pdl.Count; i++)
            {
                var pd = pdl[i];
                var w = pd.Weight;
                if (r >= wsum && r < wsum + w)
                {
                    return pd;
                }
                wsum += w;
            }
            throw new Exception("Error getting random ParamDefinition by weight!");
        }

        /// <summary>
        /// Clamps only in the direction of travel: 4.5 plus 1 with Max 5 becomes 5, and 0.2 minus
        /// 0.5 with Min 0 becomes 0. The write goes through ParamsVector.Set, which throws if pd
        /// has no slot.
        /// </summary>
        private void ModifyParam(ParamsVector difficultyParams, ParamDefinition pd, double increment)
        {
            var value = difficultyParams[pd];
            value += increment;
            if (increment > 0 && value > pd.Max)
            {
                value = pd.Max;
            } else if (increment < 0 && value < pd.Min)
            {
                value = pd.Min;
            }
            difficultyParams[pd] = value;
        }

        /// <summary>
        /// Changes at most one parameter per call, in place in difficultyParams, and returns it
        /// with the additional params that carry the raise stack and modified flag to the next
        /// session. With no sessions the parameters come back unchanged and additional params are
        /// set to null.
        /// </summary>
        public virtual CogTaskSessionInput GenerateDifficulties(IList<CogTaskSession> sessions, ParamsVector difficultyParams, ParamsMatrix dependencyMatrix, ParamsDict<string> additionalParams)
        {
            if (sessions == null || sessions.Count <= 0)
            {
                return new CogTaskSessionInput { difficultyParams = difficultyParams, additionalParams = null };
            }
            var modified = false;
            int numSucceeded, numFailed;
            CountSequence(sessions, out numSucceeded, out numFailed);
            if (numSucceeded >= numSessionsInc)
            {
                var pd = WeightedRandomNotMax(difficultyParams);
                if (pd != null)
                {
                    var increment = pd.Increment;
                    ModifyParam(difficultyParams, pd, increment);
                    modified = true;
                    if (additionalParams == null)
                    {
                        additionalParams = new ParamsDict<string>();
                    }
                    if (!additionalParams.ContainsKey(seqKeyName))
                    {
                        // After raising "speed" and then "count", the entry reads "speed;count".
                        additionalParams[seqKeyName] = pd.Name;
                    }
                    else
                    {
                        additionalParams[seqKeyName] += ";" + pd.Name;
                    }
                }
            }
            else if (numFailed >= numSessionsDec)
            {
                // A decrease happens only while some parameter of this kind is still above Min.
                var cnt = CountNotMin(difficultyParams);
                if (cnt > 0)
                {
                    string paramName = null;
                    // Pops the newest name: "speed;count" yields "count" and leaves "speed", and a
                    // lone name removes the key.
                    if (additionalParams != null && additionalParams.ContainsKey(seqKeyName))
                    {
                        var paramNames = additionalParams[seqKeyName];
                        var p = paramNames.LastIndexOf(';');
                        if (p < 0)
                        {
                            paramName = paramNames;
                            additionalParams.Remove(seqKeyName);
                        }
                        else
                        {
                            paramName = paramNames.Substring(p + 1);
                            additionalParams[seqKeyName] = paramNames.Substring(0, p);
                        }
                    }
                    ParamDefinition pd = null;
                    // The popped name is used even if that parameter is already at Min, in which
                    // case ModifyParam keeps it there.
                    if (paramName != null)
                    {
                        foreach (var p in difficultyParams)
                        {
                            if (p.Key.TaskKind == kind && p.Key.Name == paramName)
                            {
                                pd = p.Key;
                                break;
                            }
                        }
                    }
                    // With no popped name, or one that matches no parameter of this kind, a random
                    // parameter of this kind above Min is chosen.
                    if (pd == null)
                    {
                        pd = Galtenor.Tools.RandomPicker<KeyValuePair<ParamDefinition, double>>.PickRandomElement(difficultyParams, p => p.Key.TaskKind == kind && p.Value > p.Key.Min).Key;
                    }
                     
                    if (pd != null)
                    {
                        var increment = pd.Increment;
                        var decrement = -increment;
                        ModifyParam(difficultyParams, pd, decrement);
                        modified = true;
                        if (additionalParams == null)
                        {
                            additionalParams = new ParamsDict<string>();
                        }
                    }
                }
            }
            // Sets the modified flag after a change and removes it otherwise, which is what lets
            // CountSequence find the last change; when modified is true here, additionalParams has
            // already been created above.
            Modify(modified, additionalParams);
            return new CogTaskSessionInput { difficultyParams = difficultyParams, additionalParams = additionalParams };
        }

        protected void Modify(bool modified, ParamsDict<string> additionalParams)
        {
            if (modified)
            {
                if (additionalParams == null)
                {
                    additionalParams = new ParamsDict<string>();
                }
                additionalParams[modifiedKeyName] = "true";
            }
            else if (additionalParams != null)
            {
                additionalParams.Remove(modifiedKeyName);
            }
        }

        public virtual CogTaskSessionOutput EvaluateGameResults(ICogTaskExecutor executor, double score, ParamsVector difficultyParams, ParamsMatrix dependencyMatrix)
        {
            return new CogTaskSessionOutput
            {
                dependencyMatrix = dependencyMatrix,
                score = score
            };
        }

        public int RequiredNumberOfSessions()
        {
            // Enough history to complete the longer of the two runs; with thresholds 3 and 2 this
            // is 3.
            return Math.Max(numSessionsInc, numSessionsDec);
        }
    }
}
