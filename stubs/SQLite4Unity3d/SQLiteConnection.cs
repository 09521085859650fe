// Stand-in for SQLite4Unity3d, the sqlite-net fork the game was written for: what the fork has in
// another form than sqlite-net (an IntPtr Handle, its open flags, its TableQuery). sqlite-net-pcl does
// the work, on the system's sqlite3 library, the same one that DbExport and SQLite3 call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace SQLite4Unity3d
{
    [Flags]
    public enum SQLiteOpenFlags
    {
        ReadOnly = 1, ReadWrite = 2, Create = 4
    }

    public class SQLiteConnection : SQLite.SQLiteConnection
    {
        static SQLiteConnection()
        {
            // sqlite-net picks its own library when its class is first used; point it at "sqlite3".
            RuntimeHelpers.RunClassConstructor(typeof(SQLite.SQLiteConnection).TypeHandle);
            SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_sqlite3());
        }

        public SQLiteConnection(string databasePath, SQLiteOpenFlags openFlags, bool storeDateTimeAsTicks = false)
            : base(databasePath, (SQLite.SQLiteOpenFlags)(int)openFlags, storeDateTimeAsTicks)
        {
        }

        public new IntPtr Handle
        {
            get { return base.Handle == null ? IntPtr.Zero : base.Handle.DangerousGetHandle(); }
        }

        public new TableQuery<T> Table<T>() where T : new()
        {
            return new TableQuery<T>(base.Table<T>());
        }
    }

    public class TableQuery<T> : IEnumerable<T>
    {
        private readonly SQLite.TableQuery<T> query;

        public TableQuery(SQLite.TableQuery<T> query)
        {
            this.query = query;
        }

        public SQLite.SQLiteConnection Connection { get { return query.Connection; } }

        public SQLite.TableMapping Table { get { return query.Table; } }

        public TableQuery<T> Where(Expression<Func<T, bool>> predExpr)
        {
            return new TableQuery<T>(query.Where(predExpr));
        }

        public TableQuery<T> OrderByDescending<U>(Expression<Func<T, U>> orderExpr)
        {
            return new TableQuery<T>(query.OrderByDescending(orderExpr));
        }

        public TableQuery<T> Take(int n)
        {
            return new TableQuery<T>(query.Take(n));
        }

        public T FirstOrDefault()
        {
            return query.FirstOrDefault();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return query.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        // Non-public, as in the fork: Database.DeleteWhere reaches it by reflection.
        private object CompileExpr(Expression expr, List<object> queryArgs)
        {
            MethodInfo m = typeof(SQLite.TableQuery<T>).GetMethod("CompileExpr", BindingFlags.Instance | BindingFlags.NonPublic);
            return m.Invoke(query, new object[] { expr, queryArgs });
        }
    }
}
