/*
 * Holds a user's session: it opens a Database for the user and ties its threading to the
 * application lifecycle, pausing on pause and quit and resuming on resume. Logout closes the
 * database only the first time, and afterwards Database returns null.
 */
using System;
using Galtenor.Engine.Database;
using Galtenor.Engine.Log;
using Galtenor.Engine.Tools;
using SQLite4Unity3d;

namespace Galtenor.Engine.Account {
	public class Account {
		private GaltenorEnvironment environment;
        private Database.Database db;

        public Account( GaltenorEnvironment environment, User user, LoopExecutor loopExecutor ) {
			this.environment = environment;
            db = new Database.Database( user );
            loopExecutor.ApplicationPaused += db.PauseThreading;
            loopExecutor.ApplicationResumed += db.ResumeThreading;
            loopExecutor.ApplicationQuit += db.PauseThreading;
        }

		public Database.Database Database {
			get { return db; }
		}

		public GaltenorEnvironment Environment {
			get { return environment; }
		}

		public void Logout() {
			if( db != null ) {
                db.Close();
				db = null;
			}
		}
	}
}
