/*
 * Serializes database work on one reentrant monitor: Lock enters it and returns a shared
 * disposable whose Dispose exits it, so callers pair the two with using. A counter makes a surplus
 * Dispose throw.
 */
using System;
using UnityEngine;
using SQLite4Unity3d;
using System.Threading;

namespace Galtenor.Engine.Database
{
	public class DatabaseLock
	{
		private DisposableLock dlock;
		private int lockCount;

		public DatabaseLock()
		{
			dlock = new DisposableLock(this);
		}

		public IDisposable Lock(string operationId)
		{
			Monitor.Enter(dlock);
			++lockCount;
			return dlock;
		}

		public void Close()
		{
			// Taking and releasing the monitor at once waits for any current holder to finish.
			lock (dlock)
			{
			}
		}

		private void OnDispose()
		{
			--lockCount;
			if (lockCount < 0)
			{
				++lockCount;
				throw new InvalidOperationException("inconsistent number of calls to Lock() vs Dispose()");
			}
			Monitor.Exit(dlock);
		}

		private class DisposableLock : IDisposable
		{
			private DatabaseLock host;

			public DisposableLock(DatabaseLock host)
			{
				this.host = host;
			}

			void IDisposable.Dispose()
			{
				host.OnDispose();
			}
		}
	}
}
