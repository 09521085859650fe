/*
 * Keeps one SQLite file per user in the app's persistent data folder. The constructor opens or
 * creates that file, creates the model tables, makes sure the user row exists, and then either
 * migrates an existing file or stamps a new one with the latest version and a revision counter.
 * Most reads and writes take the instance's DatabaseLock around a call on the shared connection.
 * The threaded inserter and the cog task session cache are handed the same connection and lock,
 * and research reports and sessions are routed through them. Static helpers list, create, choose
 * and delete user files by opening short-lived read-only connections, and a static instance count
 * initialises SQLite for the first Database and shuts it down when the last one closes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Linq;
using System.Linq.Expressions;
using UnityEngine;
using SQLite4Unity3d;

using Galtenor.Engine.Account;
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.Database.LowLevel;
using Galtenor.Engine.Database.MigrationTool;
using Galtenor.Engine.Metagames;
using Galtenor.Engine.MiscModels;
using Galtenor.Engine.Quests;
using Galtenor.Engine.Purchases;
using Galtenor.Engine.Tutorials;
using Galtenor.Engine.Research;

namespace Galtenor.Engine.Database
{
	public class Database : IDisposable
	{
		/// <summary>
		/// Counter that numbers exports. A new file stores 1 under it, ExportRevision raises it
		/// after each successful export, and GetDbRevision reads it straight from a file without
		/// building a Database.
		/// </summary>
		public const string c_DbRevisionCounterId = "Galtenor.Database.Revision";

		private const bool c_UseFastDbCommits = true;

		/// <summary>
		/// Guards s_NumInstances and s_Instances, which every Database on every thread shares.
		/// </summary>
		private static object s_LockObj = new object();

		/// <summary>
		/// Per-instance lock that is also passed to the inserter and session cache. Each Lock call
		/// takes a label and is released when its using block ends. Close sets this field to null,
		/// so the object is not usable after Close.
		/// </summary>
		private DatabaseLock dbLock = new DatabaseLock();
		/// <summary>
		/// Counts instances holding an SQLite reference; the move from 0 to 1 initialises SQLite
		/// and the drop back to 0 shuts it down.
		/// </summary>
		private static int s_NumInstances = 0;
		/// <summary>
		/// Live instances, kept so ForceCloseAllInstances can reach them.
		/// </summary>
		private static List<Database> s_Instances = new List<Database>();

		private User user;
		private SQLiteConnection sqc;
		/// <summary>
		/// Set by AddInstance and cleared by RemoveInstance, so repeating either call never moves
		/// the shared count twice for one object.
		/// </summary>
		private bool holdingInstance;

		private DbThreadedInserter dbThreadedInserter;
		private DbCounterImpl dbCounterImpl;
		private DbCogTaskSessionsCache dbCtSessionsCache;

		/// <summary>
		/// The public constructor always starts the background services. The private overload with
		/// runServices false is used by the static user-creation helpers to build and seed a file,
		/// then dispose it straight away.
		/// </summary>
		public Database(User user) : this(user, runServices: true) {}
		
		/// <summary>
		/// The order matters: AddInstance runs first so SQLite is initialised before Connect opens
		/// a file. Tables must exist before EnsureUser reads the User table, and migration runs
		/// last.
		/// </summary>
		private Database(User user, bool runServices)
		{
			if (user == null)
			{
				throw new NullReferenceException("user");
			}
			AddInstance();

			this.user = user;

			// True only when the file existed before it was opened. It does not report whether the
			// connection succeeded.
			bool connected = Connect(user);
			CreateTables();
			// May replace this.user with the row already stored, so the stored data wins over the
			// object passed in.
			EnsureUser();

			using (DatabaseMigration migration = new DatabaseMigration(this, sqc))
			{
				if (connected)
				{
					migration.ExecuteMigration();
				}
				else
				{
					migration.SetLatestVersion();
					// Seeds a fresh file with revision 1, so the first ExportRevision names its
					// file with revision 2 and then raises the counter to 2.
					sqc.Insert(new Counter { DbId=0, CounterId=c_DbRevisionCounterId, Value=1 } );
				}
			}

            // Without services the three helper fields stay null, so methods that use them
            // (threading, cog task sessions, counters, queued inserts) only work on instances
            // built with runServices true.
            if (runServices) {

                this.dbThreadedInserter = new DbThreadedInserter(database: this, sqc: sqc, dbLockObj: dbLock);

                this.dbCounterImpl = new DbCounterImpl(database: this, sqc: sqc);

                this.dbCtSessionsCache = new DbCogTaskSessionsCache(database: this, sqc: sqc, dbThreadedInserter: dbThreadedInserter, dbLockObj: dbLock);
            }
        }

        /// <summary>
        /// Switches the inserter to non-threaded mode, then asks it to commit what it holds at
        /// once. ResumeThreading switches threading back on.
        /// </summary>
        public void PauseThreading()
        {
            this.dbThreadedInserter.SetThreadingEnabled(false);
            this.dbThreadedInserter.CommitNow();
        }
        
        public void ResumeThreading()
        {
            this.dbThreadedInserter.SetThreadingEnabled(true);
        }
        
		/// <summary>
		/// Runs the action inside a single SQLite transaction while holding the lock. Any exception
		/// rolls back and is rethrown; otherwise the transaction commits. operationId only labels
		/// the lock.
		/// </summary>
		public void RunInTransaction(string operationId, Action<SQLiteConnection> action)
		{
			using (this.dbLock.Lock("Transaction." + operationId))
			{
				this.sqc.BeginTransaction();
				try
				{
					action(this.sqc);
				}
				catch (Exception)
				{
					this.sqc.Rollback();
					throw;
				}
				this.sqc.Commit();
			}
		}

		/// <summary>
		/// Same as the overload above, for actions that don't need the connection passed in.
		/// </summary>
		public void RunInTransaction(string operationId, Action action)
		{
			using (this.dbLock.Lock("Transaction." + operationId))
			{
				this.sqc.BeginTransaction();
				try
				{
					action();
				}
				catch (Exception)
				{
					this.sqc.Rollback();
					throw;
				}
				this.sqc.Commit();
			}
		}
		
		public long GetDatabaseRevision()
		{
			using (this.dbLock.Lock("GetDatabaseRevision"))
			{
				return this.dbCounterImpl.QueryCounter(c_DbRevisionCounterId);
			}
		}
		
		/// <summary>
		/// Example: the revision is 4 and filenameFormat is "rev-{0}.db". The file rev-5.db under
		/// path is deleted if present, then exported; on success the counter becomes 5 and 5 is
		/// returned. On failure -1 is returned, the counter stays at 4, and exportedFilePathName is
		/// still set. GetDatabaseRevision locks again inside this held lock.
		/// </summary>
		public long ExportRevision(string path, string filenameFormat, out string exportedFilePathName)
		{
			using (this.dbLock.Lock("ExportRevision"))
			{
				long nextRevision = this.GetDatabaseRevision() + 1;

				string pathName = Path.Combine(path, string.Format(filenameFormat, nextRevision));
				// An older export with the same revision number is replaced rather than kept.
				if (File.Exists(pathName))
				{
					File.Delete(pathName);
				}
				exportedFilePathName = pathName;
				DbExport tool = new DbExport(this.sqc, pathName);
				if ( tool.DoExport() )
				{
					return this.dbCounterImpl.IncrementCounter(c_DbRevisionCounterId, 1);
				}
				return -1;
			}
		}

		/// <summary>
		/// The setter only accepts a user with the same Id. It stores the new object and writes it
		/// over the stored row.
		/// </summary>
		public User User
		{
			get
			{
				return this.user;
			}
			set
			{
				if (this.user.Id != value.Id)
				{
					throw new ArgumentException("setting user with another id is not allowed");
				}
				this.user = value;
				using (this.dbLock.Lock("get_User"))
				{
					this.sqc.Update(this.user);
				}
			}
		}

		public IList<DbTransaction> SelectPurchaseTransactions()
		{
			using (this.dbLock.Lock("SelectPurchaseTransactions"))
			{
				// The rows are copied into a list while the lock is held, so the caller never
				// enumerates the table after the lock is released.
				return new List<DbTransaction>(this.sqc.Table<DbTransaction>());
			}
		}

		public bool InsertPurchaseTransaction(DbTransaction tr)
		{
			using (this.dbLock.Lock("InsertPurchaseTransaction"))
			{
				// Insert returns the number of rows written; only exactly one counts as success.
				int n = this.sqc.Insert(tr);
				return (n == 1);
			}
		}

		public IList<DbQuest> SelectQuests()
		{
			using (this.dbLock.Lock("SelectQuests"))
			{
				return new List<DbQuest>(this.sqc.Table<DbQuest>());
			}
		}

		public IList<DbQuestTask> SelectQuestTasks()
		{
			using (this.dbLock.Lock("SelectQuestTasks"))
			{
				return new List<DbQuestTask>(this.sqc.Table<DbQuestTask>());
			}
		}

		public void UpdateQuest(DbQuest q)
		{
			using (this.dbLock.Lock("UpdateQuest"))
			{
				// InsertOrReplace replaces a stored row with the same primary key or inserts a new
				// one.
				this.sqc.InsertOrReplace(q);
			}
		}

		public void UpdateQuestTask(DbQuestTask qt)
		{
			using (this.dbLock.Lock("UpdateQuestTask"))
			{
				this.sqc.InsertOrReplace(qt);
			}
		}

		public void RemoveQuest(DbQuest q)
		{
            using (this.dbLock.Lock("RemoveQuest"))
			{
                TableQuery<DbQuest> deleteQ = this.sqc.Table<DbQuest>();
                // Deletes every row whose QuestId matches, using the SQL DELETE built by
                // DeleteWhere, instead of deleting by primary key.
                DeleteWhere<DbQuest>(deleteQ, dbq => dbq.QuestId == q.QuestId);
			}
		}

		public void RemoveQuestTask(DbQuestTask qt)
		{
			using (this.dbLock.Lock("RemoveQuestTask"))
			{
                TableQuery<DbQuestTask> deleteQ = this.sqc.Table<DbQuestTask>();
                // Only rows matching both QuestId and TaskId are deleted.
                DeleteWhere<DbQuestTask>(deleteQ, dbt => dbt.QuestId == qt.QuestId && dbt.TaskId == qt.TaskId);
			}
		}

        /// <summary>
        /// Saves a cog task session.
        /// No-one is required to wait for this operation to complete.
        /// </summary>
        public void AddCogTaskSession(CogTaskSession cgs)
        {
            // Handed to the session cache without taking dbLock here.
            this.dbCtSessionsCache.InsertCogTaskSession(cgs);
        }
        
		/// <summary>
		/// Retrieves the list of the last played cog task sessions.
		/// </summary>
		/// <param name="number">number of the last played cog task sessions</param>
		public IList<CogTaskSession> SelectLastCogTaskSessions(int number)
		{
            using (this.dbLock.Lock("SelectLastCogTaskSessions1"))
			{
				// A number of 0 or less returns every stored session straight from the table. A
				// positive number, for example 5, asks the cache for the last five.
				return (number <= 0) ?
					new List<CogTaskSession>(this.sqc.Table<CogTaskSession>()) :
                    this.dbCtSessionsCache.SelectLastCogTaskSessions(number);
			}
		}
		
		/// <summary>
		/// Retrieves the list of the last played cog task sessions of the given cog task.
		/// </summary>
		/// <param name="kind">the cog task kind</param>
		/// <param name="number">number of the last played cog task sessions</param>
		public IList<CogTaskSession> SelectLastCogTaskSessions(CogTaskKind kind, int number = 0)
		{
			using (this.dbLock.Lock("SelectLastCogTaskSessions2"))
			{
				// Same rule as above, filtered by kind. With the default 0, every session of that
				// kind is returned.
				return (number <= 0) ?
					new List<CogTaskSession>(this.sqc.Table<CogTaskSession>().Where(cts => cts.TaskKind == kind)) :
                    this.dbCtSessionsCache.SelectLastCogTaskSessions(kind, number);
			}
		}


		/// <summary>
		/// Retrieves the specific metagame's TutorialSettings
		/// </summary>
		/// <param name="metagameKind">the metagame kind</param>
		/// <returns>the metagame Tutorial's state</returns>
		public TutorialSettings SelectTutorialSettings(MetagameKind metagameKind)
		{
			using (this.dbLock.Lock("SelectTutorialSettings1"))
			{
				TableQuery<TutorialSettings> query = this.sqc.Table<TutorialSettings>().Where(ts => ts.MetagameKind == metagameKind);
				// Null when no row exists for that metagame.
				TutorialSettings rv = query.FirstOrDefault();
				return rv;
			}
		}
		
		/// <summary>
		/// Retrieves all metagames' TutorialSettings
		/// </summary>
		/// <returns>All metagames' Tutorials state</returns>
		public Dictionary<MetagameKind, TutorialSettings> SelectTutorialsSettings()
		{
			using (this.dbLock.Lock("SelectTutorialSettings2"))
			{
				TableQuery<TutorialSettings> query = this.sqc.Table<TutorialSettings>();

				Dictionary<MetagameKind, TutorialSettings> rv = new Dictionary<MetagameKind, TutorialSettings>();
				foreach (var ts in query)
				{
					// If several rows share a MetagameKind, the one enumerated last wins.
					rv[ts.MetagameKind] = ts;
				}
				return rv;
			}
		}
		
		public MetagameData SelectMetagameData(MetagameKind metagameKind)
		{
			using (this.dbLock.Lock("SelectMetagameData"))
			{
				TableQuery<MetagameData> query = this.sqc.Table<MetagameData>().Where(md => md.MetagameKind == metagameKind);
				// Null when no row exists for that metagame.
				MetagameData rv = query.FirstOrDefault();
				return rv;
			}
		}
		
		public MetagameScore SelectMetagameScore(MetagameKind metagameKind)
		{
			using (this.dbLock.Lock("SelectMetagameScore"))
			{
				TableQuery<MetagameScore> query = this.sqc.Table<MetagameScore>().Where(sc => sc.MetagameKind == metagameKind);
				MetagameScore rv = query.FirstOrDefault();
				return rv;
			}
		}
		
		public Dictionary<MetagameKind, MetagameScore> SelectMetagamesScore()
		{
			using (this.dbLock.Lock("SelectMetagamesScore"))
			{
				TableQuery<MetagameScore> query = this.sqc.Table<MetagameScore>();

				Dictionary<MetagameKind, MetagameScore> rv = new Dictionary<MetagameKind, MetagameScore>();
				foreach (var ts in query)
				{
					// Duplicate kinds resolve to the last row enumerated, as in
					// SelectTutorialsSettings.
					rv[ts.MetagameKind] = ts;
				}
				return rv;
			}
		}

        /// <summary>
        /// Updates/Saves specific metagame's TutorialSettings
        /// </summary>
        public void UpdateTutorialSettings(TutorialSettings tutorialSettings)
		{
			using (this.dbLock.Lock("UpdateTutorialSettings"))
			{
				this.sqc.InsertOrReplace(tutorialSettings);
			}
		}
		
		public void UpdateMetagameScore(MetagameScore metagameScore)
		{
			using (this.dbLock.Lock("UpdateMetagameScore"))
			{
				this.sqc.InsertOrReplace(metagameScore);
			}
		}

		public void UpdateMetagameData(MetagameData metagameData)
		{
			using (this.dbLock.Lock("UpdateMetagameData"))
			{
				this.sqc.InsertOrReplace(metagameData);
			}
		}

        /// <summary>
        /// Drops all TutorialSettings for this user.
        /// </summary>
        public void DropTutorialSettings()
		{
			using (this.dbLock.Lock("DropTutorialSettings"))
			{
				// Each user has a separate file, so deleting every TutorialSettings row affects
				// only this user.
				this.sqc.DeleteAll<TutorialSettings>();
			}
		}

	    public string SelectSingleFactValue(string factId)
	    {
			using (this.dbLock.Lock("SelectSingleFactValue"))
			{
				TableQuery<SingleFact> query = this.sqc.Table<SingleFact>().Where(fact => fact.FactId == factId);
				SingleFact rv = query.FirstOrDefault();
				// Returns null both when the fact is missing and when its stored value is null.
				return (rv==null) ? null : rv.Value;
			}
	    }

	    public void UpdateSingleFactValue(string factId, string value)
	    {
			using (this.dbLock.Lock("UpdateSingleFactValue"))
			{
				// InsertOrReplace overwrites any row that has the same primary key.
				SingleFact fact = new SingleFact {FactId=factId, Value=value};
				this.sqc.InsertOrReplace(fact);
			}
	    }

	    public long IncrementCounter(string counterId, long increment)
	    {
			using (this.dbLock.Lock("IncrementCounter"))
			{
		    	return this.dbCounterImpl.IncrementCounter(counterId, increment);
			}
	    }

		public long QueryCounter(string counterId)
	    {
			using (this.dbLock.Lock("QueryCounter"))
			{
				return this.dbCounterImpl.QueryCounter(counterId);
			}
	    }
		
		/// <summary>
		/// Forwarded to the cache without taking dbLock.
		/// </summary>
		public void PreloadCogtaskSessions(IEnumerable<KeyValuePair<CogTaskKind, int>> numSessionsReqd)
		{
			this.dbCtSessionsCache.PreloadCogtaskSessions(numSessionsReqd);
		}
		
		public void InsertResearchEventReport(ResearchEventReport eventReport)
		{
            // Queued on the threaded inserter and written later; no lock is taken here.
            this.dbThreadedInserter.AddSingle(eventReport);
        }
		
		public void InsertResearchEventReports(params ResearchEventReport[] eventReports)
		{
            this.dbThreadedInserter.AddCollection(eventReports);
		}

        public void InsertResearchEventReports(IEnumerable<ResearchEventReport> eventReports)
		{
            this.dbThreadedInserter.AddCollection(eventReports);
		}

        /// <summary>
        /// Writes synchronously under the lock, bypassing the inserter queue.
        /// </summary>
        public void InsertResearchEventReportNow(ResearchEventReport eventReport)
		{
			using (this.dbLock.Lock("InsertResearchEventReportNow"))
			{
				this.sqc.Insert(eventReport);
			}
		}


        //
        // static stuff
        //

        public static SQLiteConnection SqliteConnect(string dbFilename, SQLiteOpenFlags flags)
        {
            // Every connection opened here stores DateTime values as ticks, so all files read and
            // write dates the same way.
            SQLiteConnection sqc = new SQLiteConnection(dbFilename, flags, storeDateTimeAsTicks: true);
            return sqc;
        }

        /// <summary>
        /// Example: userId "7" gives persistentDataPath/user-7.db. Passing "*" gives the search
        /// mask used when listing users.
        /// </summary>
        public static string FormatDbPathName(string userId)
		{
			string dbFilePath = GetDbStoragePath();
			string dbFilePathName = Path.Combine(dbFilePath, string.Format("user-{0}.db", userId));
			return dbFilePathName;
		}
		
		public static string GetDbStoragePath()
		{
			return Application.persistentDataPath;
        }

		private static IEnumerator<User> GetAllUsersEnumerator()
        {
			// The mask is split into a folder and a file pattern (user-*.db) for
			// Directory.GetFiles.
			string mask = FormatDbPathName("*");
			string[] files = Directory.GetFiles(Path.GetDirectoryName(mask), Path.GetFileName(mask));
			foreach (string dbFile in files)
			{
				User user = null;
				try
				{
					// Opened read-only. The inner catch ignores failures while reading the User
					// table, and the outer catch skips files that can't be opened.
					using (SQLiteConnection sqc = SqliteConnect(dbFile, SQLiteOpenFlags.ReadOnly))
					{					
						try
						{
							// The User table is only queried when GetMapping returns a mapping.
							if (sqc.GetMapping<User>() != null)
							{
								user = sqc.Table<User>().FirstOrDefault();
							}
						}
						catch (Exception)
						{
						}
						sqc.Close();
					}
				}
				catch (Exception)
				{
					// may not be a valid SQLite db: try the next one
					continue;
				}
				// The yield sits outside the try/catch because C# forbids yield return inside a
				// try block that has a catch clause.
				if (user != null)
				{
					yield return user;
				}
			}
		}
		
		/// <summary>
		/// Returns 0 when the file is missing, can't be opened, or has no revision counter.
		/// </summary>
		public static long GetDbRevision(int userid)
		{
			string dbFilePathName = FormatDbPathName(userid.ToString());

			if (!File.Exists(dbFilePathName))
			{
				return 0;
			}

			Counter counter = null;
			try
			{
                using (SQLiteConnection sqc = SqliteConnect(dbFilePathName, SQLiteOpenFlags.ReadOnly))
				{
					try
					{
						if (sqc.GetMapping<Counter>() != null)
						{
							counter = sqc.Table<Counter>().Where(c => c.CounterId == c_DbRevisionCounterId).FirstOrDefault();
						}
					}
					catch (Exception)
					{
					}
					sqc.Close();
				}
			}
			catch (Exception)
			{
			}
			return (counter==null) ? 0 : counter.Value;
		}
		
		/// <summary>
		/// Users appear in the order Directory.GetFiles returns the files, which is not guaranteed
		/// to be sorted. The CreateOrGetUser overloads choose a user by position in this array.
		/// </summary>
		public static User[] GetAllUsers()
		{
			List<User> u = new List<User>();
			using(IEnumerator<User> uEnum = GetAllUsersEnumerator()) {
				while (uEnum.MoveNext())
				{
					u.Add(uEnum.Current);
				}
			}
			return u.ToArray();
		}
		
		/// <summary>
		/// Matches on the Id stored in each file. If none matches, it creates a user with that id
		/// and the name Player{id}, and writes its file.
		/// </summary>
		public static User CreateOrGetUser(int userid)
		{
			User user = null;
			User[] users = GetAllUsers();
			foreach (User u in users)
			{
				if (u.Id == userid)
				{
					user = u;
					break;
				}
			}

			if (user == null)
			{
				user = new User(userid);
				user.Name = string.Format("Player{0}", userid);

				// Building and disposing a service-less Database creates the file, its tables, the
				// user row and the revision counter, then closes it.
				using (Database emptyDb = new Database(user, runServices: false)) {}
			}

			return user;
        }

		/// <summary>
		/// With no users, a new one is created. If the last listed user has no platform user, that
		/// user is adopted and given platformUser on the returned object. Otherwise users are
		/// searched from last to first for a matching platform id, and a new user is created if
		/// none matches.
		/// </summary>
		public static User CreateOrGetUser(VRPlatform.User platformUser)
		{
			User user = null;
			User[] users = GetAllUsers();
			if (users == null || users.Length < 1)
			{
				user = CreateNewUser(platformUser);
			}
			else
			{
				User defUser = users[users.Length-1];
				if (defUser.PlatformUser==null)
				{
					user = defUser;
					user.PlatformUser = platformUser;
				}
				else
				{
					for (int i=users.Length-1; i>=0; i--)
					{
						if (users[i].PlatfromUserEquals(platformUser.ID))
						{
							user = users[i];
							break;
						}
					}
				}
				if (user == null)
				{
					user = CreateNewUser(platformUser);
				}
			}
			return user;
        }

		/// <summary>
		/// Returns the last listed user, or creates the first one when the folder has none.
		/// </summary>
		public static User CreateOrGetUser()
		{
			User user = null;
			User[] users = GetAllUsers();
			if (users == null || users.Length < 1)
			{
				user = CreateNewUser();
			}
			else
			{
				user = users[users.Length-1];
			}
			return user;
        }

		/// <summary>
		/// The new id is one more than the highest existing id, or 1 if there are none. For
		/// example, ids 1 and 4 give 5.
		/// </summary>
		public static User CreateNewUser(VRPlatform.User platformUser = null)
		{
			int newId = 1;
			User[] users = GetAllUsers();
			foreach (User u in users)
			{
				if (newId <= u.Id)
				{
					newId = u.Id + 1;
				}
			}

			User user = new User(newId);
			user.Name = string.Format("Player{0}", newId);
            user.PlatformUser = platformUser;

			using (Database db = new Database(user, runServices: false)) {}
			
			return user;
		}

		/// <summary>
		/// Deletes the file for the user's id. File.Delete does not throw for a missing file, so
		/// that case returns true. With dontThrowExceptions false, errors propagate to the caller.
		/// </summary>
		public static bool RemoveUser(User user, bool dontThrowExceptions=true)
		{
			int userid = user.Id;
			string dbFilePathName = FormatDbPathName(userid.ToString());
			if (dontThrowExceptions)
			{
				try
				{
					File.Delete(dbFilePathName);
				}
				catch (Exception)
				{
					return false;
				}
			}
			else
			{
				File.Delete(dbFilePathName);
			}
			return true;
		}
		
        /// <summary>
        /// Don't call this from a background thread!
        /// </summary>
		public static void ForceCloseAllInstances()
        {
            // Iterates over a copy because Close calls RemoveInstance, which removes entries from
            // s_Instances. RemoveInstance locks s_LockObj again on the same thread, which C# lock
            // allows.
            lock (s_LockObj)
            {
                foreach(Database db in new List<Database>(s_Instances))
                {
                    db.Close();
                }
            }
        }

		/// <summary>
		/// Throws if a connection already exists. The open flags create the file when it is
		/// missing.
		/// </summary>
		private bool Connect(User user)
		{
			if ( this.sqc!=null )
			{
				throw new InvalidOperationException("sqc is already initialised");
			}

			string dbFilePathName = FormatDbPathName(user.Id.ToString());
			bool fileExisted = File.Exists(dbFilePathName);

			this.sqc = SqliteConnect(dbFilePathName, SQLiteOpenFlags.Create|SQLiteOpenFlags.ReadWrite);

			// WAL lets readers proceed while a write is in progress. synchronous NORMAL cuts fsync
			// calls, which SQLite considers consistent in WAL mode.
			SetPragma("journal_mode", "WAL");
			SetPragma("synchronous", "NORMAL");
			
			return fileExisted;
		}

		private void CreateTables()
		{
			foreach (Type t in TablesList.Models)
			{
				this.sqc.CreateTable(t);
			}
		}
		
		/// <summary>
		/// Reads the first User row. If there is none, the user passed in is inserted. Otherwise a
		/// missing LocalUniqueId is assigned and saved, and a missing PlatformUser is filled from
		/// the user passed in, before the stored row becomes this.user.
		/// </summary>
		private void EnsureUser()
		{
			User retrievedUser = this.sqc.Table<User>().FirstOrDefault();
			if (retrievedUser == null)
			{
				this.sqc.Insert(user);
			}
			else
			{
				if (retrievedUser.LocalUniqueId==null || retrievedUser.LocalUniqueId.Length <= 0)
				{
					retrievedUser.AssignLocalUniqueId();
					this.sqc.Update(retrievedUser);
				}
				if (retrievedUser.PlatformUser==null && user.PlatformUser!=null)
				{
					retrievedUser.PlatformUser = user.PlatformUser;
					this.sqc.Update(retrievedUser);
				}
				this.user = retrievedUser;
			}
		}

		/// <summary>
		/// Shutdown order: the inserter is closed first and outside dbLock, then the counter and
		/// the connection are closed and the instance is released under the lock, and finally the
		/// lock itself is closed.
		/// </summary>
		public void Close()
		{
            // close multithreaded inserter exclusively
            // do NOT use lock()!
            if (this.dbThreadedInserter != null)
            {
                this.dbThreadedInserter.Close();
                // Set to null so a later Close skips it.
                this.dbThreadedInserter = null;
            }

            using (this.dbLock.Lock("DatabaseClose"))
			{
				if (this.dbCounterImpl != null)
				{
					this.dbCounterImpl.Close();
					this.dbCounterImpl = null;
				}

				if (this.sqc != null)
				{
					this.sqc.Close();
					this.sqc.Dispose();
					this.sqc = null;
				}

                // May shut SQLite down, so it runs after this connection has been closed.
                this.RemoveInstance();
            }
            this.dbLock.Close();
            this.dbLock = null;
        }
		
		/// <summary>
		/// Only the first instance initialises SQLite. If that fails, it throws before the count
		/// and list change, although holdingInstance is already true.
		/// </summary>
		private void AddInstance()
		{
			lock (s_LockObj)
			{
				if (this.holdingInstance)
				{
					return;
				}
				this.holdingInstance = true;

				if ( s_NumInstances <= 0 )
				{
					SQLite3.Result result = SQLite3.Initialize();
					if (result != SQLite3.Result.OK)
					{
						throw new Exception("SQLite3.Initialize() failed");
					}
				}

				s_NumInstances += 1;
				s_Instances.Add(this);
			}
		}

		private void RemoveInstance()
		{
			lock (s_LockObj)
			{
				if (!this.holdingInstance)
				{
					return;
				}

				s_NumInstances -= 1;
				if ( s_NumInstances <= 0 )
				{
					SQLite3.Shutdown();
				}

				this.holdingInstance = false;
				s_Instances.Remove(this);
			}
		}
		
		public void Dispose()
		{
			// Disposing is the same as Close, with a log line added.
			Debug.Log("Database.Dispose()");
			this.Close();
		}
		
		/// <summary>
		/// Check if the result is OK; if not, throw an exception.
		/// </summary>
		/// <param name="result">the result value to check</param>
		public void SQLiteResultAssert(SQLite3.Result result)
		{
			// OK and Done count as success. Error reads the message from the connection handle;
			// any other code uses its enum name as the message.
			if (result == SQLite3.Result.OK || result == SQLite3.Result.Done)
			{
				return;
			}
			if (result == SQLite3.Result.Error)
			{
				string msg = SQLite3.GetErrmsg(this.sqc.Handle);
				throw SQLiteException.New(result, msg);
			}
			throw SQLiteException.New(result, result.ToString());
		}
	
		private void SetPragma(string key, string val)
		{
			// The key and value go straight into the SQL text. For journal_mode, SQLite answers
			// with the mode now in effect, which is logged.
			string s = this.sqc.ExecuteScalar<string>(string.Format("PRAGMA {0} = \"{1}\";", key, val));
			Debug.LogFormat("SetPragma() : PRAGMA {0} = \"{1}\" => {2}", key, val, s);
		}

        /// <summary>
        /// Caches the reflected CompileExpr method for each closed TableQuery&lt;T&gt; type, so
        /// reflection lookup happens once per type.
        /// </summary>
        private static Dictionary<Type, MethodInfo> s_CompileExpr_Methods = new Dictionary<Type, MethodInfo>();

        /// <summary>
        /// Deletes all instances which match the predicate from the table targeted by this query.
        /// </summary>
        /// <returns>
        /// The number of rows deleted.
        /// </returns>
        /// <param name='predExpr'>
        /// A predicate expression identifying which instances to delete. (put it as C# lambda expression)
        /// </param>
        private static int DeleteWhere<T>(TableQuery<T> tableQuery, Expression<Func<T, bool>> predExpr)
        {
            // coz these are non-public members in class SQLite4Unity3d.TableQuery<T>!
            BindingFlags restrictedFlags = BindingFlags.Instance | BindingFlags.NonPublic;

            // Reaches TableQuery's non-public CompileExpr to turn the lambda body into a SQL WHERE
            // fragment, then runs a DELETE built from it.
            Type tableQueryType = tableQuery.GetType();

            MethodInfo compExprMethod;
            if (!s_CompileExpr_Methods.TryGetValue(tableQueryType, out compExprMethod))
            {
                s_CompileExpr_Methods.Add(tableQueryType, compExprMethod = tableQueryType.GetMethod("CompileExpr", restrictedFlags));
            }

            // Only lambda expressions are accepted; anything else throws NotSupportedException.
            if (predExpr.NodeType == ExpressionType.Lambda)
            {
                LambdaExpression lambda = predExpr;
                Expression pred = lambda.Body;
                List<object> args = new List<object>();

                // CompileExpr fills args with the bound values. For example, dbq => dbq.QuestId ==
                // q.QuestId compiles to something like ("QuestId" = ?), with the quest id added to
                // args.
                object compiledExpr = compExprMethod.Invoke(tableQuery, new object[] { pred, args });

                Type TqType = compiledExpr.GetType();
                PropertyInfo TqProp = TqType.GetProperty("CommandText");
                String query = TqProp.GetValue(compiledExpr, null).ToString();
                string doDelQuery = "delete from \"" + tableQuery.Table.TableName + "\"";
                doDelQuery += " where " + query;

                // The collected args are bound as command parameters, so the values are not pasted
                // into the SQL text.
                SQLiteCommand cmd = tableQuery.Connection.CreateCommand(doDelQuery, args.ToArray());
                int numRowsDeleted = cmd.ExecuteNonQuery();
                return numRowsDeleted;
            }
            else
            {
                throw new System.NotSupportedException("Must be a predicate");
            }
        }
	}
}
