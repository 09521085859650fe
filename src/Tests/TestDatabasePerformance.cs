using Galtenor.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;
using System.Text;
using System.IO;

namespace Tests
{
    public class TestDatabasePerformance: MonoBehaviour
    {
        private class TestModel
        {
            [PrimaryKey, AutoIncrement]
            public int Id { get; set; }
            public string Data { get; set; }
        }

        private class JournalMode
        {
            [Column("journal_mode")]
            public string Value { get; set; }
        }

        public enum SqliteSynchronousMode
        {
            Off = 0,
            Normal = 1,
            Full = 2,
            Extra = 3
        }

        public bool useWAL;
        public SqliteSynchronousMode syncMode = SqliteSynchronousMode.Full;
        private SQLite4Unity3d.SQLiteConnection sqc;
        private StringBuilder sb = new StringBuilder(256);
        private Stopwatch sw = new Stopwatch();
        /// <summary>
        /// Running means keyed by operation tag, created on first use by LogTiming.
        /// </summary>
        private Dictionary<string, IncrementalMeanCalculatorDouble> meanTimings = new Dictionary<string, IncrementalMeanCalculatorDouble>();

        void Start()
        {
            try
            {
                Open();
            }
            catch (Exception ex)
            {
                // A failed open closes any half-built connection and starts no test loop.
                if (sqc != null)
                {
                    sqc.Close();
                    sqc = null;
                }
                Debug.LogException(ex);
                return;
            }
            var waiter = new WaitForSeconds(0.1f);
            StartCoroutine(DbTestRoutine(waiter));
        }

        void OnDestroy()
        {
            Close();
        }

        IEnumerator DbTestRoutine(WaitForSeconds waiter)
        {
            while (true)
            {
                yield return waiter;
                DbTestIterate();
            }
        }

        void DbTestInsert()
        {
            sb.Length = 0;
            // Random.Range with integers excludes the upper bound, so each string has 20 to 100
            // letters from A to Z.
            for (int i = 0, len = UnityEngine.Random.Range(20, 101); i < len; ++i)
            {
                sb.Append((char)('A' + UnityEngine.Random.Range(0, 26)));
            }
            var test = new TestModel { Data = sb.ToString() };

            // Only the transaction, insert and commit are timed; building the string is not.
            sw.Reset();
            sw.Start();
            sqc.BeginTransaction();

            sqc.Insert(test);

            sqc.Commit();
            sw.Stop();

            // The row's data length is logged alongside as q.
            LogTiming("Insert", sw.Elapsed.TotalMilliseconds, test.Data.Length);
        }

        void DbTestIterate()
        {
            DbTestInsert();
        }

        void LogTiming(string tag, double timeMs, int q)
        {
            IncrementalMeanCalculatorDouble meanCalc;
            if (!meanTimings.TryGetValue(tag, out meanCalc))
            {
                // The new calculator is stored before the first value is added, so the first
                // timing counts too.
                meanTimings.Add(tag, meanCalc = IncrementalMeanCalculatorDouble.Empty());
            }
            meanCalc.AddValue(timeMs);

            Debug.LogFormat("{0} : {1:0.000}ms q={2}", tag, sw.Elapsed.TotalMilliseconds, q);
        }

        void Open()
        {
            if (SQLite4Unity3d.SQLite3.Initialize() != SQLite4Unity3d.SQLite3.Result.OK)
            {
                throw new Exception("SQLite3.Initialize() failed");
            }
            var persistentDataPath = Application.persistentDataPath;
            var fullPath = Path.Combine(persistentDataPath, "perftest.db");
            Debug.Log(fullPath);

            sqc = new SQLite4Unity3d.SQLiteConnection(fullPath, SQLite4Unity3d.SQLiteOpenFlags.Create | SQLite4Unity3d.SQLiteOpenFlags.ReadWrite, true);

            if (useWAL)
            {
                SetPragma("journal_mode", "WAL");
            }
            else
            {
                SetPragma("journal_mode", "DELETE");
            }
            // For example, Full becomes FULL.
            SetPragma("synchronous", syncMode.ToString().ToUpper());

            sqc.CreateTable<TestModel>();
        }

        private void SetPragma(string key, string val)
        {
            var value = sqc.ExecuteScalar<string>(string.Format("PRAGMA {0} = \"{1}\";", key, val));
            Debug.LogFormat("PRAGMA {0} = \"{1}\" => {2}", key, val, value);
        }

        void Close()
        {
            // Closing is timed too, and Shutdown runs even if the connection never opened.
            if (sqc != null)
            {
                sw.Reset();
                sw.Start();
                sqc.Close();
                sw.Stop();
                Debug.LogWarningFormat("Close() time : {0:0.000}ms", sw.Elapsed.TotalMilliseconds);
            }
            SQLite4Unity3d.SQLite3.Shutdown();
            foreach (var pair in meanTimings)
            {
                Debug.LogWarningFormat("Mean {0} : {1:0.000}ms frames={2}", pair.Key, pair.Value.Mean, pair.Value.Count);
            }
        }
    }
}
