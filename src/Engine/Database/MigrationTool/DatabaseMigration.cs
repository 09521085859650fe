/*
 * Brings the database up to version 2 by running numbered migration steps and recording each in
 * the migrations table. ExecuteMigration reads the highest recorded version. It then calls Migrate
 * repeatedly, which runs the step for that version in one transaction with its log record, until a
 * step fails or version 2 is reached. SetLatestVersion marks a fresh database as current without
 * running any step. Step 0 to 1 rewrites DateTime columns stored as text into tick integers, and
 * step 1 to 2 adds the revision counter.
 */
using SQLite4Unity3d;
using System;
using System.Collections.Generic;
using System.Linq;



namespace Galtenor.Engine.Database.MigrationTool
{
	[TableAttribute("migrations")]
	public class MigrationRecord
	{
		public MigrationRecord() { }

		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }

		/// <summary>
		/// Unique, so recording a version twice throws, and that rolls the whole step back.
		/// </summary>
		[Unique]
		public int MigratedVersion { get; set; }

		public string Data { get; set; }
	}

	/// <summary>
	/// See documentation for this database revision for migration strategy.
	/// </summary>
	public class DatabaseMigration : IDisposable
	{
		private const int c_LatestVersion = 2;

		private Database db;
		private SQLiteConnection sqc;

		public DatabaseMigration(Database db, SQLiteConnection sqc)
		{
			this.sqc = sqc;
			this.db = db;
		}

		void IDisposable.Dispose()
		{
			db = null;
			sqc = null;
		}

		public void ExecuteMigration()
		{
			TableQuery<MigrationRecord> q = sqc.Table<MigrationRecord>()
				.Take(1)
				.OrderByDescending(mr => mr.MigratedVersion);
			MigrationRecord mr = q.FirstOrDefault();
			// No record means version 0, so every step runs in turn.
			int latestVersion = mr == null ? 0 : mr.MigratedVersion;

			while (true)
			{
				// Trace: from 0 the step returns 1 and the loop continues; from 1 it returns 2,
				// which reaches c_LatestVersion and ends.
				int nextVersion = Migrate(latestVersion);

				if (nextVersion < 0)
					return;//exception during migration, abort

				if (nextVersion >= c_LatestVersion)
					return;//latest version already migrated

				latestVersion = nextVersion;
			}
		}

		public void SetLatestVersion()
		{
			// Recording c_LatestVersion makes ExecuteMigration stop at once: Migrate gets 2,
			// returns -1, and the loop returns.
			sqc.Insert(new MigrationRecord() { MigratedVersion = c_LatestVersion, Data = "no migrations performed" });
		}

		/// <summary>
		/// Very important. When a new database is created via <see cref="SetLatestVersion"/>, it must
		/// <b>not</b> be possible to run existing migrations. For this, be sure to increment the 
		/// latest version whenever a new migration is added. This method runs a migration in
		/// an operationally safe environment, so that either both migration action and logging 
		/// succeed, or none of them.
		/// </summary>
		private int MigrateSafe(Func<int> act)
		{
			// Stays -1 when the step or its commit throws; the exception itself is dropped after
			// the rollback.
			int reachedVersion = -1;
			try
			{
				sqc.BeginTransaction();
				reachedVersion = act();
				sqc.Commit();
			}
			catch (Exception)
			{
				sqc.Rollback();
			}
			return reachedVersion;
		}

		/// <summary>
		/// MIGRATIONS
		/// </summary>

		private int Migrate(int latestVersion)
		{
			switch (latestVersion)
			{
				case 0: return MigrateSafe(MigrateVersion0_to_1);
				case 1: return MigrateSafe(MigrateVersion1_to_2);
				// Versions without a step, the latest included, return -1 and end the loop.
				default:
					return -1;
			}
		}

		private int MigrateVersion1_to_2()
		{
			MiscModels.Counter counter = new MiscModels.Counter()
			{
				DbId = 0,
				CounterId = "Galtenor.Database.Revision",
				Value = 1,
			};
			// Stored with key 0 and value 1; DbExport increments this row in each exported copy.
			sqc.Insert(counter);
			return LogMigration(2, "Migration V002 complete : counter {0}={1}", counter.CounterId, counter.Value);			
		}

		private int MigrateVersion0_to_1()
		{
			// Collects, per mapped table, the columns whose property type is DateTime.
			Dictionary<TableMapping, List<TableMapping.Column>> dict = new Dictionary<TableMapping, List<TableMapping.Column>>();

			// Only tables this connection has already mapped are scanned.
			foreach (TableMapping m in sqc.TableMappings)
			{
				foreach (TableMapping.Column col in m.Columns)
				{
					if (col.ColumnType == typeof(DateTime))
						dict.AddElementToList(m, col, -1);
				}
			}

			Dictionary<string, HashSet<string>> nameValueMap = new Dictionary<string, HashSet<string>>();

			int numChangesTotal = 0;
			int numTextDatesTotal = 0;
			string exceptions = string.Empty;

			foreach (KeyValuePair<TableMapping, List<TableMapping.Column>> kv in dict)
			{
				nameValueMap.Clear();

				string sqBase = "SELECT {0} FROM \"{1}\";";
				string s1 = string.Join(", ", kv.Value.ConvertAll(col => string.Format("\"{0}\"", col.Name)).ToArray());
				// One SELECT per table reads all its DateTime columns, so result index i matches
				// kv.Value[i].
				string sqStmt = string.Format(sqBase, s1, kv.Key.TableName);

				foreach (TableMapping.Column col in kv.Value)
				{
					nameValueMap.Add(col.Name, new HashSet<string>());
				}

				IntPtr st = IntPtr.Zero;
				try
				{
					st = SQLite3.Prepare2(sqc.Handle, sqStmt);
					//extract data from database
					while(SQLite3.Step(st) == SQLite3.Result.Row)
					{
						for (int i = 0; i < kv.Value.Count; i++)
						{
							SQLite3.ColType ct = SQLite3.ColumnType(st, i);
							// Only text values are taken, so cells already holding integers are
							// skipped; the HashSet keeps one copy of each distinct string per
							// column.
							if (ct == SQLite3.ColType.Text)
							{
								string value = SQLite3.ColumnString(st, i);
								string key = kv.Value[i].Name;
								nameValueMap[key].Add(value);
								// Counts every text cell read, repeated strings included.
								++numTextDatesTotal;
							}
						}
					}
				}
				catch (SQLiteException ex)
				{
					// A failed read is appended to exceptions and the step goes on, so it still
					// succeeds and logs the message.
					string message = ex.ToString();
					exceptions += message + "\n";
				}
				finally
				{
					if (st != IntPtr.Zero)
					{
						SQLite3.Finalize(st);
					}
				}			

				//process data in memory
				foreach (KeyValuePair<string, HashSet<string>> kvp in nameValueMap)
				{
					foreach (string dateString in kvp.Value)
					{
						DateTime dt;
						// Strings that fail to parse are left as they are; TryParse uses the
						// current culture.
						bool isSucc = DateTime.TryParse(dateString, out dt);
						if (isSucc)
						{
							//write data back into database
							sqStmt = string.Format("UPDATE \"{0}\" SET \"{1}\"=? WHERE \"{1}\"=?;", kv.Key.TableName, kvp.Key);
							// One UPDATE per distinct string rewrites every cell holding it, e.g.
							// all rows with the same date text get the same ticks; Changes reports
							// how many rows that was.
							st = IntPtr.Zero;
							int numChanges = 0;
							try
							{
								st = SQLite3.Prepare2(sqc.Handle, sqStmt);
								SQLite3.BindInt64(st, 1, dt.Ticks);
								SQLite3.BindText(st, 2, dateString, -1, new IntPtr(-1));
								SQLite3.Result r = SQLite3.Step(st);
								db.SQLiteResultAssert(r);
								numChanges = SQLite3.Changes(sqc.Handle);
							}
							catch (SQLiteException ex)
							{
								string message = ex.ToString();
								exceptions += message + "\n";
							}
							finally
							{
								if (st != IntPtr.Zero)
								{
									SQLite3.Finalize(st);
								}
							}
							numChangesTotal += numChanges;
						}
					}
				}
			}

			// The log insert shares the transaction opened by MigrateSafe, so the rewrite and its
			// record commit together.
			return LogMigration(1, "Migration V001 complete : numTextDatesTotal={0}, numChangesTotal={1}, exceptions=\n{2}", numTextDatesTotal, numChangesTotal, exceptions);			
		}

		private int LogMigration(int migratedVerion, string format, params object[] prms)
		{
			string message = string.Format(format, prms);
			// Returning the version lets each step hand it straight back as the version reached.
			sqc.Insert(new MigrationRecord() { MigratedVersion = migratedVerion, Data = message });
			return migratedVerion;
		}
	}
}
