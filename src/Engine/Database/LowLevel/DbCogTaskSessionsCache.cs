/*
 * Keeps recent cog-task sessions in memory in front of their SQLite table and hands new sessions
 * to the background inserter. PreloadCogtaskSessions merges sessions already cached with the
 * newest rows per kind, read under the shared database lock. It sorts the merged sessions by Id
 * and rebuilds a per-kind map and a flat list from them. Inserts update both collections at once
 * and then queue the row. The select methods answer from memory when enough is cached and
 * otherwise query the table. Locking dictLists guards both in-memory collections.
 */
using Galtenor.Engine.CogTasks;
using SQLite4Unity3d;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galtenor.Engine.Database.LowLevel
{
	/// <summary>
	/// Serves as its own key comparer for dictNumReqd and as the Id ordering for the sorted merge
	/// in PreloadCogtaskSessions.
	/// </summary>
	public class DbCogTaskSessionsCache : IEqualityComparer<CogTaskKind>, IComparer<int>
	{
		private const int c_DictListCapacity = 256;

		private Database db;
		private SQLiteConnection sqc;
		private DatabaseLock dbLock;

		private DbThreadedInserter dbThreadedInserter;
		private bool isCacheLoaded;

		/// <summary>
		/// Number of sessions requested per kind at preload; a per-kind select is served from
		/// memory only when its count fits within this.
		/// </summary>
		private Dictionary<CogTaskKind, int> dictNumReqd;
		/// <summary>
		/// Cache of last cog-task sessions
		/// </summary>
		private Dictionary<CogTaskKind, FastList<CogTaskSession>> dictLists;
		/// <summary>
		/// All cached sessions, in ascending Id after a preload and then in insertion order; the
		/// unfiltered select reads its tail.
		/// </summary>
		private FastList<CogTaskSession> list;

		public DbCogTaskSessionsCache(Database database, SQLiteConnection sqc, DbThreadedInserter dbThreadedInserter, DatabaseLock dbLockObj)
		{
			this.sqc = sqc;
			db = database;
			this.dbThreadedInserter = dbThreadedInserter;
			this.dbLock = dbLockObj;

			list = new FastList<CogTaskSession>(1024);
			dictLists = new Dictionary<CogTaskKind, FastList<CogTaskSession>>(16);
			dictNumReqd = new Dictionary<CogTaskKind, int>(16, this);
		}

		bool IEqualityComparer<CogTaskKind>.Equals(CogTaskKind x, CogTaskKind y)
		{
			return x == y;
		}

		int IEqualityComparer<CogTaskKind>.GetHashCode(CogTaskKind obj)
		{
			return obj.GetHashCode();
		}

		int IComparer<int>.Compare(int x, int y)
		{
			return x.CompareTo(y);
		}

		public void PreloadCogtaskSessions(IEnumerable<KeyValuePair<CogTaskKind, int>> numSessionsReqd)
		{
			if (isCacheLoaded)
				return;

			SortedDictionary<int, CogTaskSession> sd = new SortedDictionary<int, CogTaskSession>(this);
			lock (dictLists)
			{
				//populate dictionary with existing cog task sessions
				foreach (var l in dictLists.Values)
				{
					foreach (CogTaskSession cts in l)
					{
						// Sessions inserted before the preload are kept; Add requires their Ids to
						// be distinct.
						sd.Add(cts.Id, cts);
					}
				}
			}

			//query database
			using (dbLock.Lock("PreloadCogtaskSessions"))
			{
				foreach (var kv in numSessionsReqd)
				{
					// Kinds in numSessionsReqd must be distinct, since Add throws on a repeated
					// key.
					dictNumReqd.Add(kv.Key, kv.Value);

					IEnumerable<CogTaskSession> ctslist = SelectLastSessionsFromDatabase(kv.Key, kv.Value);
					foreach (CogTaskSession cts in ctslist)
					{
						// Indexer assignment lets a database row replace a cached session with the
						// same Id instead of throwing.
						sd[cts.Id] = cts;
					}
				}
			}

			lock (dictLists)
			{
				// Both collections are rebuilt from the sorted map, so each per-kind list and the
				// flat list end up in ascending Id order.
				dictLists.Clear();
				list.Clear();

				//transfer collected cog task sessions into the rebuilt dictionary
				foreach (CogTaskSession cts in sd.Values)
				{
					dictLists.AddElementToList(cts.TaskKind, cts, c_DictListCapacity);
					list.Add(cts);
				}
				isCacheLoaded = true;
			}
		}

		public void InsertCogTaskSession(CogTaskSession cts)
		{
			lock (dictLists)
			{
				// Memory is updated before the row is queued, so a select right after this sees
				// the session even before it is written.
				dictLists.AddElementToList(cts.TaskKind, cts, c_DictListCapacity);
				list.Add(cts);
			}

			dbThreadedInserter.AddSingle(cts);
		}

		/// <summary>
		/// may contain further redundancy if multiple sessions exist with the same IDs
		/// </summary>
		public IList<CogTaskSession> SelectLastCogTaskSessions(int number)
		{
			// A non-positive count yields an empty list without touching the database.
			if (number <= 0)
				return new List<CogTaskSession>();

			List<CogTaskSession> selected = new List<CogTaskSession>(number);
			bool foundAny = false;
			if (isCacheLoaded)
			{
				lock (dictLists)
				{
					// Memory is used only when at least number sessions are cached; e.g. 10 cached
					// and number 5 copies indices 5 to 9, while 3 cached goes to the database.
					if (list.Count >= number)
					{
						int count = list.Count;
						int start = count - number;

						for (int i = start; i < count; i++)
						{
							selected.Add(list[i]);
						}

						foundAny = true;
					}
				}
			}
			if (!foundAny)
			{
				using (dbLock.Lock("SelectLastCogTaskSessions1"))
				{
					// The query returns newest first, so Reverse makes the result oldest first
					// like the cached path.
					selected.AddRange(SelectLastSessionsFromDatabase(number));
					selected.Reverse();
				}
			}
			return selected;
		}

		public IList<CogTaskSession> SelectLastCogTaskSessions(CogTaskKind kind, int number)
		{
			if (number <= 0)
				return new List<CogTaskSession>();

			List<CogTaskSession> selected = new List<CogTaskSession>(number);
			int reqdForKind;
			// Memory is used only if the preload asked for at least number sessions of this kind;
			// e.g. preloaded 20, a request for 5 hits memory, a request for 30 goes to the
			// database.
			if (isCacheLoaded && dictNumReqd.TryGetValue(kind, out reqdForKind) && reqdForKind >= number)
			{
				lock (dictLists)
				{
					FastList<CogTaskSession> collection;
					if (dictLists.TryGetValue(kind, out collection))
					{
						int count = collection.Count;
						// Start is clamped at 0 so that, with fewer cached sessions than
						// requested, all of them are returned; a kind with no list gives an empty
						// result.
						int start = count - number;
						if (start < 0)
							start = 0;

						for (int i = start; i < count; i++)
						{
							selected.Add(collection[i]);
						}
					}
				}
			}
			else
			{
				using (dbLock.Lock("SelectLastCogTaskSessions2"))
				{
					selected.AddRange(SelectLastSessionsFromDatabase(kind, number));
					selected.Reverse();
				}
			}
			return selected;
		}

		private IEnumerable<CogTaskSession> SelectLastSessionsFromDatabase(CogTaskKind kind, int number)
		{
			// Builds a query filtered by kind, newest Id first, capped at number rows; it runs
			// when enumerated, which callers do while holding the database lock.
			return sqc.Table<CogTaskSession>()
				.Where(cts => cts.TaskKind == kind)
				.OrderByDescending(cts => cts.Id)
				.Take(number);
		}

		private IEnumerable<CogTaskSession> SelectLastSessionsFromDatabase(int number)
		{
			return sqc.Table<CogTaskSession>()
				.OrderByDescending(cts => cts.Id)
				.Take(number);
		}
	}
}
