/*
 * Keeps named 64-bit counters in a dictionary mirrored to the counters table. The constructor
 * loads all rows, so QueryCounter answers from memory alone and returns 0 for unknown ids.
 * IncrementCounter writes through on each change: an unknown id is inserted with the increment as
 * its value and takes the new row id, and a known one is updated by DbId. Insert and update
 * statements are prepared on first use and kept until Close finalizes them.
 */
using Galtenor.Engine.MiscModels;
using SQLite4Unity3d;
using System;
using System.Collections.Generic;

namespace Galtenor.Engine.Database.LowLevel
{
	public class DbCounterImpl
	{
		private Database db;
		private SQLiteConnection sqc;

		private Dictionary<string, Counter> dictCounters;

		/// <summary>
		/// Prepared statement handles, zero until first use; reused across calls after Reset and
		/// released in Close.
		/// </summary>
		private IntPtr stInsert = IntPtr.Zero;
		private IntPtr stUpdate = IntPtr.Zero;

		public DbCounterImpl(Database database, SQLiteConnection sqc)
		{
			this.sqc = sqc;
			db = database;

			dictCounters = new Dictionary<string, Counter>(64);

			//counters are used for hardware state and control - they should be load in advance
			LoadCounters();
		}

		private void LoadCounters()
		{
			TableMapping tm = sqc.GetMapping<Counter>();

			// Columns are read by position: 0 is DbId, 1 is CounterId, 2 is Value, matching the
			// reads below.
			string st = string.Format("SELECT \"{0}\", \"{1}\", \"{2}\" FROM \"{3}\";", Counter.col_DbId, Counter.col_CounterId, Counter.col_Value, tm.TableName);
			IntPtr handle = SQLite3.Prepare2(sqc.Handle, st);
			try
			{
				while (SQLite3.Step(handle) == SQLite3.Result.Row)
				{
					Counter c = new Counter()
					{
						DbId = SQLite3.ColumnInt(handle, 0),
						CounterId = SQLite3.ColumnString(handle, 1),
						Value = SQLite3.ColumnInt64(handle, 2),
					};
					// Add throws if the table holds two rows with the same CounterId.
					dictCounters.Add(c.CounterId, c);
				}
			}
			finally
			{
				// Finalize runs even if a step or Add throws, so the statement handle is released.
				SQLite3.Finalize(handle);
			}
		}

		private IntPtr GetInsertStatement()
		{
			if (stInsert != IntPtr.Zero)
				return stInsert;

			TableMapping tm = sqc.GetMapping<Counter>();

			string st = string.Format("INSERT INTO \"{0}\" (\"{1}\", \"{2}\") VALUES (?, ?);", tm.TableName, Counter.col_CounterId, Counter.col_Value);
			stInsert = SQLite3.Prepare2(sqc.Handle, st);
			return stInsert;
		}

		private IntPtr GetUpdateStatement()
		{
			if (stUpdate != IntPtr.Zero)
				return stUpdate;

			TableMapping tm = sqc.GetMapping<Counter>();

			string st = string.Format("UPDATE \"{0}\" SET \"{1}\"=? WHERE \"{2}\"=?;", tm.TableName, Counter.col_Value, Counter.col_DbId);
			stUpdate = SQLite3.Prepare2(sqc.Handle, st);
			return stUpdate;
		}

		public long QueryCounter(string counterId)
		{
			Counter counter;
			if (!dictCounters.TryGetValue(counterId, out counter))
				return 0;
			return counter.Value;
		}

		/// <summary>
		/// </summary>
		/// <returns>value after incrementation</returns>
		public long IncrementCounter(string counterId, long increment)
		{
			Counter counter;
			if (!dictCounters.TryGetValue(counterId, out counter))
			{
				//create counter
				counter = new Counter()
				{
					CounterId = counterId,
					Value = increment,
				};
				dictCounters.Add(counterId, counter);

				//insert counter into the database
				IntPtr st = GetInsertStatement();
				try
				{
					// Length -1 reads the string to its terminator, and destructor value -1 tells
					// SQLite to take its own copy of the text.
					SQLite3.BindText(st, 1, counterId, -1, new IntPtr(-1));
					SQLite3.BindInt64(st, 2, counter.Value);
					SQLite3.Result r = SQLite3.Step(st);
					db.SQLiteResultAssert(r);
					// The new row id becomes DbId so later updates target this row.
					long lastId = SQLite3.LastInsertRowid(sqc.Handle);
					counter.DbId = (int)lastId;
				}
				finally
				{
					// Reset makes the cached statement reusable; its parameters are bound again on
					// every call.
					SQLite3.Reset(st);
				}
			}
			else if (increment != 0)
			{
				//update
				counter.Value += increment;

				// The in-memory value changes before the write; e.g. value 5 with increment 3
				// binds 8 for that counter's DbId.
				IntPtr st = GetUpdateStatement();
				try
				{
					SQLite3.BindInt64(st, 1, counter.Value);
					SQLite3.BindInt64(st, 2, counter.DbId);
					SQLite3.Result r = SQLite3.Step(st);
					db.SQLiteResultAssert(r);
				}
				finally
				{
					SQLite3.Reset(st);
				}
			}
			else
			{
				//no database operation
			}
			// A zero increment on an existing counter returns its value with no write, but a new
			// counter is inserted even with increment 0.
			return counter.Value;
		}

		private void ReleaseStatement(ref IntPtr stmt)
		{
			if (stmt != IntPtr.Zero)
			{
				SQLite3.Finalize(stmt);
				stmt = IntPtr.Zero;
			}
		}

		public void Close()
		{
			// Handles return to zero here; a later IncrementCounter would prepare them again.
			ReleaseStatement(ref stInsert);
			ReleaseStatement(ref stUpdate);
		}
	}
}
