/*
 * GenerateResearchReport builds a WaveReport and serializes it with Json.NET; the string it
 * returns is what a reporter's Report takes. A reporter from CreateResearchReporter needs Init
 * with a database before Report, and Close drops that database again.
 */
using System;
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.Research;
using Newtonsoft.Json;
using UnityEngine;

namespace Galtenor.Engine.Reporting
{
    /// <summary>
    /// Research reporting: one wave of a cognitive task written as JSON, and the reporter that
    /// stores such reports in the user's database.
    /// </summary>
    public static class Reporters
    {
        /// <summary>
        /// The public field names become the JSON keys, so renaming a field changes the format of
        /// stored reports.
        /// </summary>
        private class WaveReport : CogtaskReport
        {
            public int wave;
            public double playedSeconds;
            public int shotsFired;
            public int shotsMissed;
            public string customData;
            public int shieldsAtStart;
            public int shieldsAtEnd;
            public int armorAtStart;
            public int armorAtEnd;
        }

        private class DatabaseReporter : IReporter
        {
            private readonly bool loggingEnabled;
            private Database.Database db;

            public DatabaseReporter(bool loggingEnabled)
            {
                this.loggingEnabled = loggingEnabled;
            }

            public void Init(Database.Database db)
            {
                this.db = db;
            }

            public void Close()
            {
                db = null;
            }

            /// <summary>
            /// Call this only between Init and Close. Each call inserts one row stamped with the
            /// current UTC time, and when logging is on it logs the whole content first.
            /// </summary>
            public void Report(string reportContent)
            {
                if (loggingEnabled)
                {
                    Debug.Log("Research report: " + reportContent);
                }
                db.InsertResearchEventReport(new ResearchEventReport { DateTime = DateTime.UtcNow, Data = reportContent });
            }
        }

        public static string GenerateResearchReport(int wave, CogTaskKind cogTask, ParamsVector difficultyParams,
                                                    double playedSeconds, int shotsFired, int shotsMissed,
                                                    string customData,
                                                    int shieldsAtStart, int shieldsAtEnd, int armorAtStart, int armorAtEnd)
        {
            // kind and difficulty are fields of the base report; the difficulty level comes from
            // difficultyParams for this task kind.
            return JsonConvert.SerializeObject(new WaveReport
            {
                kind = cogTask,
                difficulty = difficultyParams.GetDifficultyLevel(cogTask),
                wave = wave,
                playedSeconds = playedSeconds,
                shotsFired = shotsFired,
                shotsMissed = shotsMissed,
                customData = customData,
                shieldsAtStart = shieldsAtStart,
                shieldsAtEnd = shieldsAtEnd,
                armorAtStart = armorAtStart,
                armorAtEnd = armorAtEnd
            });
        }

        /// <summary>
        /// Each call makes a new reporter that has not been initialized yet.
        /// </summary>
        public static IReporter CreateResearchReporter(bool loggingEnabled)
        {
            return new DatabaseReporter(loggingEnabled);
        }
    }
}
