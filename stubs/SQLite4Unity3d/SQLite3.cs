// Stand-in for SQLite4Unity3d's SQLite3: the low-level calls on IntPtr handles, straight to the
// system's sqlite3 library (the one the connections use), and SQLiteException.New on its Result.
using System;
using System.Runtime.InteropServices;

namespace SQLite4Unity3d
{
    public static class SQLite3
    {
        public enum Result
        {
            OK = 0, Error = 1, Internal = 2, Perm = 3, Abort = 4, Busy = 5, Locked = 6, NoMem = 7,
            ReadOnly = 8, Interrupt = 9, IOError = 10, Corrupt = 11, NotFound = 12, Full = 13,
            CannotOpen = 14, LockErr = 15, Empty = 16, SchemaChngd = 17, TooBig = 18,
            Constraint = 19, Mismatch = 20, Misuse = 21, NotImplementedLFS = 22, AccessDenied = 23,
            Format = 24, Range = 25, NonDBFile = 26, Notice = 27, Warning = 28, Row = 100, Done = 101
        }

        /// <summary>
        /// Empty here, while SQLite4Unity3d names the extended codes, so values from
        /// ExtendedErrCode carry no names.
        /// </summary>
        public enum ExtendedResult
        {
        }

        public enum ColType
        {
            Integer = 1, Float = 2, Text = 3, Blob = 4, Null = 5
        }

        [DllImport("sqlite3", EntryPoint = "sqlite3_initialize")]
        public static extern Result Initialize();

        [DllImport("sqlite3", EntryPoint = "sqlite3_shutdown")]
        public static extern Result Shutdown();

        [DllImport("sqlite3", EntryPoint = "sqlite3_prepare_v2")]
        private static extern Result Prepare2(IntPtr db, byte[] sql, int numBytes, out IntPtr stmt, IntPtr pzTail);

        public static IntPtr Prepare2(IntPtr db, string query)
        {
            byte[] sql = System.Text.Encoding.UTF8.GetBytes(query);
            IntPtr stmt;
            Result r = Prepare2(db, sql, sql.Length, out stmt, IntPtr.Zero);
            if (r != Result.OK)
            {
                throw SQLite.SQLiteException.New((SQLite.SQLite3.Result)r, GetErrmsg(db));
            }
            return stmt;
        }

        [DllImport("sqlite3", EntryPoint = "sqlite3_step")]
        public static extern Result Step(IntPtr stmt);

        [DllImport("sqlite3", EntryPoint = "sqlite3_reset")]
        public static extern Result Reset(IntPtr stmt);

        [DllImport("sqlite3", EntryPoint = "sqlite3_finalize")]
        public static extern Result Finalize(IntPtr stmt);

        [DllImport("sqlite3", EntryPoint = "sqlite3_bind_int64")]
        public static extern int BindInt64(IntPtr stmt, int index, long val);

        [DllImport("sqlite3", EntryPoint = "sqlite3_bind_text16", CharSet = CharSet.Unicode)]
        private static extern int BindText16(IntPtr stmt, int index, string val, int n, IntPtr free);

        /// <summary>
        /// The free argument is ignored here, while SQLite4Unity3d passes it on unchanged.
        /// </summary>
        public static int BindText(IntPtr stmt, int index, string val, int n, IntPtr free)
        {
            // The marshalled text lives only during the call, so SQLite is told to copy it.
            return BindText16(stmt, index, val, n, new IntPtr(-1));
        }

        [DllImport("sqlite3", EntryPoint = "sqlite3_changes")]
        public static extern int Changes(IntPtr db);

        [DllImport("sqlite3", EntryPoint = "sqlite3_last_insert_rowid")]
        public static extern long LastInsertRowid(IntPtr db);

        [DllImport("sqlite3", EntryPoint = "sqlite3_extended_errcode")]
        public static extern ExtendedResult ExtendedErrCode(IntPtr db);

        [DllImport("sqlite3", EntryPoint = "sqlite3_errmsg16")]
        private static extern IntPtr Errmsg(IntPtr db);

        public static string GetErrmsg(IntPtr db)
        {
            return Marshal.PtrToStringUni(Errmsg(db));
        }

        [DllImport("sqlite3", EntryPoint = "sqlite3_column_type")]
        public static extern ColType ColumnType(IntPtr stmt, int index);

        [DllImport("sqlite3", EntryPoint = "sqlite3_column_int")]
        public static extern int ColumnInt(IntPtr stmt, int index);

        [DllImport("sqlite3", EntryPoint = "sqlite3_column_int64")]
        public static extern long ColumnInt64(IntPtr stmt, int index);

        [DllImport("sqlite3", EntryPoint = "sqlite3_column_text16")]
        private static extern IntPtr ColumnText16(IntPtr stmt, int index);

        public static string ColumnString(IntPtr stmt, int index)
        {
            return Marshal.PtrToStringUni(ColumnText16(stmt, index));
        }
    }

    public static class SQLiteExceptionExtensions
    {
        extension(SQLite.SQLiteException)
        {
            public static SQLite.SQLiteException New(SQLite3.Result r, string message)
            {
                return SQLite.SQLiteException.New((SQLite.SQLite3.Result)r, message);
            }
        }
    }
}
