/*
 * Copies the open source database into a file with SQLite's online backup API, then bumps the
 * revision counter in the copy. DoExport opens or creates the destination and runs the backup.
 * Only after a successful copy does it increment the counter row. Any exception is logged and
 * reported as false. The backup loop copies all pages per step, sleeping 250 ms and retrying while
 * the source is busy or locked.
 */
using Galtenor.Engine.MiscModels;
using SQLite4Unity3d;
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Galtenor.Engine.Database.LowLevel
{
	public class DbExport
	{
		[DllImport("sqlite3", EntryPoint = "sqlite3_backup_init", CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr sqlite3_backup_init(IntPtr destDB, [MarshalAs(UnmanagedType.LPStr)] string destName, IntPtr srcDB, [MarshalAs(UnmanagedType.LPStr)] string srcName);

		[DllImport("sqlite3", EntryPoint = "sqlite3_backup_step", CallingConvention=CallingConvention.Cdecl)]
		public static extern SQLite3.Result sqlite3_backup_step(IntPtr backup, int pageCount);

		[DllImport("sqlite3", EntryPoint = "sqlite3_backup_finish", CallingConvention=CallingConvention.Cdecl)]
		public static extern SQLite3.Result sqlite3_backup_finish(IntPtr backup);

		[DllImport("sqlite3", EntryPoint = "sqlite3_backup_remaining", CallingConvention=CallingConvention.Cdecl)]
		public static extern int sqlite3_backup_remaining(IntPtr backup);

		[DllImport("sqlite3", EntryPoint = "sqlite3_backup_pagecount", CallingConvention=CallingConvention.Cdecl)]
		public static extern int sqlite3_backup_pagecount(IntPtr backup);

		[DllImport("sqlite3", EntryPoint = "sqlite3_sleep", CallingConvention=CallingConvention.Cdecl)]
		public static extern int sqlite3_sleep(int millis);

		private SQLiteConnection sqcSource;
		private string outFilename;

		public DbExport(SQLiteConnection sqc, string outFilename)
		{
			this.outFilename = outFilename;
			this.sqcSource = sqc;
		}

		public bool DoExport()
		{
			SQLiteConnection sqcDest = null;
			bool isExportSucc = false;
			try
			{
				// ReadWrite with Create makes the file if absent; the backup then replaces
				// whatever the destination held.
				sqcDest = Database.SqliteConnect(outFilename, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
				isExportSucc = Export_int(sqcDest);
				if (isExportSucc)
				{
					// Success also requires the copy to contain the revision counter row; without
					// it the result is false although the data was copied.
					isExportSucc = IncrementRevision(sqcDest);
				}
				sqcDest.Close();
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
				return false;
			}
			finally
			{
				// Dispose runs on every path, and the null check covers a failed connect.
				if (sqcDest != null)
					((IDisposable)sqcDest).Dispose();
				sqcDest = null;
			}

			return isExportSucc;
		}


		private bool Export_int(SQLiteConnection sqcDest)
		{
			// The name "main" selects each connection's main database.
			IntPtr backup = sqlite3_backup_init(sqcDest.Handle, "main", sqcSource.Handle, "main");
			if (backup == IntPtr.Zero)
			{
				// A zero handle means init failed; the error is read from the destination
				// connection, where SQLite reports it.
				SQLite3.ExtendedResult err = SQLite3.ExtendedErrCode(sqcDest.Handle);
				return false;
			}
			
			SQLite3.Result r = SQLite3.Result.OK;
			do
			{
				// Page count -1 copies all remaining pages in one step; Done or any error other
				// than Busy and Locked ends the loop.
				r = sqlite3_backup_step(backup, -1);
				bool doContinue = r == SQLite3.Result.OK || r == SQLite3.Result.Busy || r == SQLite3.Result.Locked;
				bool isBusy = r == SQLite3.Result.Busy || r == SQLite3.Result.Locked;

				if (isBusy)
					sqlite3_sleep(250);

				if (!doContinue)
					break;

			} while (true);

			// Finish releases the backup and returns OK only if the copy completed without error.
			r = sqlite3_backup_finish(backup);

			return r == SQLite3.Result.OK;
		}

		private bool IncrementRevision(SQLiteConnection sqcDest)
		{
			Counter counter;
			// Looks up the revision row that the migration to version 2 writes.
			counter = sqcDest.Table<Counter>().Where(c => c.CounterId == "Galtenor.Database.Revision").FirstOrDefault();
			if (counter != null)
			{
				++counter.Value;
				sqcDest.Update(counter);
				return true;
			}
			return false;
		}
	}
}
