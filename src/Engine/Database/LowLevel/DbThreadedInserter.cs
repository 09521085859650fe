/*
 * Batches row inserts onto a worker thread. Callers append objects to toInsert and signal an
 * auto-reset event. The worker then moves the queue into insertCache and writes the batch in one
 * transaction under the shared database lock, rolling back on any exception. With threading
 * disabled, AddSingle inserts directly and CommitQueue flushes on the caller's thread. Close
 * raises the stop flag, signals and joins, and the worker flushes once more.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using SQLite4Unity3d;
using System.Threading;
using Debug = UnityEngine.Debug;

namespace Galtenor.Engine.Database.LowLevel
{
	/// <summary>
	/// Performs inserts in a thread.
	/// </summary>
	public class DbThreadedInserter
	{
		private Database db;
		private SQLiteConnection sqc;
		private DatabaseLock dbLock;
		/// <summary>
		/// Pending objects, guarded by locking the list itself; insertCache holds the batch being
		/// written.
		/// </summary>
		private FastList<object> toInsert;
		private FastList<object> insertCache;
		/// <summary>
		/// Guards threadingEnabled and makes batch writes exclusive, so a flush on the caller's
		/// thread and one on the worker do not overlap.
		/// </summary>
		private object lockObj = new object();
		private AutoResetEvent evtCycle;
		private bool threadShouldTerminate = false;
		private Thread thread;
		private bool threadingEnabled = true;

		public DbThreadedInserter(Database database, SQLiteConnection sqc, DatabaseLock dbLockObj)
		{
			this.sqc = sqc;
			db = database;
			dbLock = dbLockObj;
			toInsert = new FastList<object>(32);
			insertCache = new FastList<object>(32);

			evtCycle = new AutoResetEvent(false);
			thread = Threading.CreateThread(ThreadCycleProc);
			thread.Start();
		}

		public void Close()
		{
			threadShouldTerminate = true;
			evtCycle.Set();
			thread.Join();
		}

		public void SetThreadingEnabled(bool enabled)
		{
			lock (lockObj)
			{
				threadingEnabled = enabled;
			}
		}

		/// <summary>
		/// Queues without signalling; the row waits for CommitQueue or a later signal.
		/// </summary>
		public void AddToQueue(object objToInsert)
		{
			lock (toInsert)
			{
				toInsert.Add(objToInsert);
			}
		}

		public void CommitQueue()
		{
			lock (lockObj)
			{
				if (!threadingEnabled)
				{
					FetchRecordsToInsert();
					return;
				}
			}
			evtCycle.Set();
		}

		public void AddCollection<T>(IEnumerable<T> objectsToInsert) where T : class
		{
			lock (toInsert)
			{
				foreach (T obj in objectsToInsert)
					toInsert.Add(obj);
			}
			CommitQueue();
		}

		public void AddSingle(object objToInsert)
		{
			lock (lockObj)
			{
				if (!threadingEnabled)
				{
					// The direct insert runs under lockObj but outside the database lock and any
					// transaction.
					sqc.Insert(objToInsert);
					return;
				}
			}

			lock (toInsert)
			{
				toInsert.Add(objToInsert);
			}
			// Signals that arrive before the worker wakes collapse into one cycle, which drains
			// everything queued.
			evtCycle.Set();
		}

		public void CommitNow()
		{
			lock (lockObj)
			{
				FetchRecordsToInsert();
			}
		}

		private void ThreadCycleProc()
		{
			do
			{
				evtCycle.WaitOne();
				FetchRecordsToInsert();
			} while (!threadShouldTerminate);
			// Close's signal may come during a batch: what was queued meanwhile is written here.
			FetchRecordsToInsert();
		}

		/// <summary>
		/// do not call from outside - this is controlled internally
		/// </summary>
		private void FetchRecordsToInsert()
		{
			lock (lockObj)
			{
				lock (toInsert)
				{
					if (toInsert.Count <= 0)
					{
						return;
					}

					// Moving the queue into insertCache and releasing the list lock lets producers
					// keep adding while the batch is written.
					insertCache.AddRange(toInsert);
					toInsert.Clear();
				}

				using (dbLock.Lock(nameof(DbThreadedInserter) + "." + nameof(FetchRecordsToInsert)))
				{
					sqc.BeginTransaction();
					bool isSafe = false;
					try
					{
						foreach (object o in insertCache)
						{
							sqc.Insert(o);
						}
						isSafe = true;
					}
					catch (Exception ex)
					{
						Debug.LogException(ex);
					}

					// A failure discards the whole batch: rows are rolled back and insertCache is
					// cleared, so they are not retried.
					if (isSafe)
						sqc.Commit();
					else
						sqc.Rollback();

					insertCache.Clear();
				}
			}
		}
	}
}
