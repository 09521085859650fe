/*
 * Checks the Database class against real SQLite files kept in a temporary folder for each test.
 * The constructor points PersistentDataPath at that folder before any test touches Database.
 * Dispose force-closes open instances before deleting the folder, so that no database file is
 * still open while it is removed. The tests act through the Database API, then often open a user's
 * file directly with an SQLiteConnection to check what was actually written, or write such files
 * themselves to stand for foreign or old data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Galtenor.Engine.Account;
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.Database;
using Galtenor.Engine.Database.MigrationTool;
using Galtenor.Engine.MiscModels;
using Galtenor.Engine.Research;
using Galtenor.Engine.Tools;
using Newtonsoft.Json.Linq;
using SQLite4Unity3d;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own folder and starts
    /// with no users.
    /// </summary>
    public class DatabaseTests : IDisposable
    {
        private readonly string dir;

        public DatabaseTests()
        {
            dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "db-tests-" + Guid.NewGuid().ToString("N"))).FullName;
            UnityEngine.Host.PersistentDataPath = dir;
        }

        public void Dispose()
        {
            Database.ForceCloseAllInstances();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// The third argument is sqlite-net's storeDateTimeAsTicks: true writes DateTime as integer
        /// ticks, and false writes it as text, the way the old-schema file below is built.
        /// </summary>
        private static SQLiteConnection OpenFile(string path, bool ticks = true)
        {
            return new SQLiteConnection(path, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create, ticks);
        }

        [Fact]
        public void UsersAreCreatedListedRenamedAndRemoved()
        {
            User first = Database.CreateOrGetUser();
            Assert.Equal(1, first.Id);
            Assert.Equal("Player1", first.Name);
            // Without an id, the existing user 1 is returned rather than a new user being created.
            Assert.Equal(1, Database.CreateOrGetUser().Id);

            User seventh = Database.CreateOrGetUser(7);
            User eighth = Database.CreateNewUser();
            Assert.Equal("Player7", seventh.Name);
            // The new id is the highest existing one plus one: 7 + 1 = 8.
            Assert.Equal(8, eighth.Id);
            Assert.Equal(new[] { 1, 7, 8 }, Database.GetAllUsers().Select(u => u.Id).OrderBy(id => id));
            Assert.Equal(seventh.LocalUniqueId, Database.CreateOrGetUser(7).LocalUniqueId);

            // Renamed as the login panel does: through the open database's User.
            using (var db = new Database(seventh))
            {
                User stored = db.User;
                stored.Name = "Ada";
                db.User = stored;
                // The setter refuses a User whose Id differs from the user this database was
                // opened for.
                Assert.Throws<ArgumentException>(() => db.User = new User(8));
            }
            Assert.Equal("Ada", Database.GetAllUsers().Single(u => u.Id == 7).Name);

            Assert.True(Database.RemoveUser(seventh));
            Assert.Equal(new[] { 1, 8 }, Database.GetAllUsers().Select(u => u.Id).OrderBy(id => id));
            // Removing a user that is already gone still returns true.
            Assert.True(Database.RemoveUser(seventh));
            // Ids are never reused downwards: the next one follows the highest left.
            Assert.Equal(9, Database.CreateNewUser().Id);
        }

        [Fact]
        public void UserListSkipsFilesThatHoldNoUser()
        {
            Database.CreateNewUser();
            // user-5 is not a database at all, user-6 is a database with no User table, and user-7
            // has an empty User table.
            File.WriteAllText(Path.Combine(dir, "user-5.db"), "not a database");
            using (var sqc = OpenFile(Path.Combine(dir, "user-6.db")))
            {
                sqc.CreateTable<Counter>();
            }
            using (var sqc = OpenFile(Path.Combine(dir, "user-7.db")))
            {
                sqc.CreateTable<User>();
            }

            Assert.Equal(new[] { 1 }, Database.GetAllUsers().Select(u => u.Id));
            // The id is 2, not 8, so files that hold no user do not count towards the highest id.
            Assert.Equal(2, Database.CreateNewUser().Id);
            // A file without a revision counter and an id with no file both give revision 0, while
            // a newly created user starts at 1.
            Assert.Equal(0, Database.GetDbRevision(6));
            Assert.Equal(0, Database.GetDbRevision(3));
            Assert.Equal(1, Database.GetDbRevision(1));
        }

        [Fact]
        public void ResearchReportIsStored()
        {
            User user = Database.CreateNewUser();
            var report = new CogtaskReport { kind = CogTaskKind.PewPew, difficulty = 4 };
            using (var db = new Database(user))
            {
                db.InsertResearchEventReportNow(new ResearchEventReport { DateTime = report.time, Data = Newtonsoft.Json.JsonConvert.SerializeObject(report) });
                db.InsertResearchEventReports(new ResearchEventReport { DateTime = DateTime.UtcNow, Data = "{}" }, new ResearchEventReport { DateTime = DateTime.UtcNow, Data = "[]" });
            }

            // "1" is the id of the only user in this fresh folder, so this is that user's file.
            using (var sqc = OpenFile(Database.FormatDbPathName("1")))
            {
                var rows = sqc.Table<ResearchEventReport>().OrderBy(r => r.Id).ToList();
                Assert.Equal(3, rows.Count);
                // Comparing ticks checks that the time kept its full precision through storage.
                Assert.Equal(report.time.Ticks, rows[0].DateTime.Ticks);
                JObject json = JObject.Parse(rows[0].Data);
                // The task kind is written in the JSON as its name, not as its number.
                Assert.Equal("PewPew", (string)json["kind"]);
                Assert.Equal(4, (int)json["difficulty"]);
                Assert.Equal(report.time, (DateTime)json["time"]);
                Assert.Equal("[]", rows[2].Data);
            }
        }

        [Fact]
        public void DatabaseIsExportedAsTheNextRevision()
        {
            User user = Database.CreateNewUser();
            string exportDir = Directory.CreateDirectory(Path.Combine(dir, "export")).FullName;
            string file;
            using (var db = new Database(user))
            {
                db.UpdateSingleFactValue("Prinoza.LastLaunchDate", "42");
                Assert.Equal(1, db.GetDatabaseRevision());

                // The pattern's {0} takes the new revision, so revision 2 gives backup-2.db, and
                // the open database's own revision moves to 2 with it.
                Assert.Equal(2, db.ExportRevision(exportDir, "backup-{0}.db", out file));
                Assert.Equal(Path.Combine(exportDir, "backup-2.db"), file);
                Assert.Equal(2, db.GetDatabaseRevision());

                // A failed export gives -1 and leaves the number for the next attempt.
                string failed;
                Assert.Equal(-1, db.ExportRevision(Path.Combine(dir, "missing"), "backup-{0}.db", out failed));
                Assert.Equal(2, db.GetDatabaseRevision());
                Assert.Equal(3, db.ExportRevision(exportDir, "backup-{0}.db", out failed));
            }
            // The last revision is read from the file after the instance has been closed.
            Assert.Equal(3, Database.GetDbRevision(user.Id));

            using (var sqc = OpenFile(file))
            {
                Assert.Equal(user.LocalUniqueId, sqc.Table<User>().Single().LocalUniqueId);
                Assert.Equal("42", sqc.Table<SingleFact>().Single(f => f.FactId == "Prinoza.LastLaunchDate").Value);
                // This is the first export, whose counter reads 2, even though the live database
                // has since moved on to 3.
                Assert.Equal(2, sqc.Table<Counter>().Single(c => c.CounterId == Database.c_DbRevisionCounterId).Value);
            }
        }

        [Fact]
        public void OlderDatabaseIsMigratedOnOpen()
        {
            // A file of the first schema: dates kept as text, no migration records, no revision counter.
            var user = new User(3) { Name = "Old" };
            // The milliseconds let the test see whether any precision is lost when the text dates
            // are converted.
            var started = new DateTime(2017, 3, 1, 10, 20, 30, 123);
            var vector = new ParamsVector(new DefaultParams().GetDefaults());
            using (var sqc = OpenFile(Database.FormatDbPathName("3"), ticks: false))
            {
                sqc.CreateTable<User>();
                sqc.CreateTable<CogTaskSession>();
                sqc.Insert(user);
                sqc.Insert(new CogTaskSession { TaskKind = CogTaskKind.FireStorm, TimeStarted = started, TimeCompleted = started.AddMinutes(2), Score = 0.5, DifficultyParams = vector });
                // With ticks off, sqlite-net stored the date as text.
                Assert.Equal("text", sqc.ExecuteScalar<string>("SELECT typeof(TimeStarted) FROM cogtask_sessions"));
            }

            // Zero, because this file has no revision counter yet, even though its user is already
            // listed.
            Assert.Equal(0, Database.GetDbRevision(3));
            Assert.Equal("Old", Database.GetAllUsers().Single().Name);
            using (var db = new Database(Database.CreateOrGetUser(3)))
            {
                // Opening migrates the file: the revision counter now exists and reads 1, and the
                // text dates are read back unchanged.
                Assert.Equal(1, db.GetDatabaseRevision());
                CogTaskSession session = db.SelectLastCogTaskSessions(CogTaskKind.FireStorm).Single();
                Assert.Equal(started, session.TimeStarted);
                Assert.Equal(started.AddMinutes(2), session.TimeCompleted);
                Assert.Equal(vector.Serialize(), session.DifficultyParams.Serialize());
            }
            // Opened again, the migrations do not run twice (a second revision counter would stop the load).
            using (var db = new Database(Database.CreateOrGetUser(3)))
            {
                Assert.Equal(1, db.GetDatabaseRevision());
            }
            using (var sqc = OpenFile(Database.FormatDbPathName("3")))
            {
                // Two migration records, versions 1 and 2, and the date column now holds integer
                // ticks.
                Assert.Equal(new[] { 1, 2 }, sqc.Table<MigrationRecord>().OrderBy(m => m.MigratedVersion).ToList().Select(m => m.MigratedVersion));
                Assert.Equal("integer", sqc.ExecuteScalar<string>("SELECT typeof(TimeStarted) FROM cogtask_sessions"));
            }
        }

        [Fact]
        public void CogTaskSessionParamsRoundTripThroughTheDatabase()
        {
            User user = Database.CreateNewUser();
            var vector = new DefaultParams().GetDefaults();
            vector[KnownParams.PewPew.ChangeChance] = 0.7;
            var matrix = new ParamsMatrix(vector);
            matrix.MakeIdentity();
            // Set after MakeIdentity, so the matrix holds the identity diagonal plus this single
            // off-diagonal cell.
            matrix[KnownParams.PewPew.ChangeChance, KnownParams.FireStorm.NumLines] = 0.25;
            var extra = new ParamsDict<string>();
            extra["PewPew_inc_seq"] = "PewPew/change_chance;PewPew/num_stimuli";
            var played = new CogTaskSession { TaskKind = CogTaskKind.PewPew, TimeStarted = DateTime.UtcNow, DeltaTimePlayed = 61.5, Score = 0.8, DifficultyParams = vector, DependencyMatrix = matrix, AdditionalParams = extra };

            using (var db = new Database(user))
            {
                // Preloading PewPew loads that task into the cache, so the session added next is
                // served from it.
                db.PreloadCogtaskSessions(new[] { new KeyValuePair<CogTaskKind, int>(CogTaskKind.PewPew, 5) });
                db.AddCogTaskSession(played);
                // The cache serves the session at once, before the inserter has written it.
                Assert.Same(played, db.SelectLastCogTaskSessions(CogTaskKind.PewPew, 1).Single());
            }

            // A new instance reads from the file, so the first instance's pending insert has been
            // written by the time it was disposed.
            using (var db = new Database(user))
            {
                CogTaskSession stored = db.SelectLastCogTaskSessions(CogTaskKind.PewPew, 3).Single();
                Assert.Empty(db.SelectLastCogTaskSessions(CogTaskKind.FireStorm, 3));
                Assert.Equal(0.7, stored.DifficultyParams[KnownParams.PewPew.ChangeChance]);
                Assert.Equal(vector.Serialize(), stored.DifficultyParams.Serialize());
                Assert.Equal(0.25, stored.DependencyMatrix[KnownParams.PewPew.ChangeChance, KnownParams.FireStorm.NumLines]);
                // A diagonal cell that was never touched keeps the 1.0 set by MakeIdentity after
                // the round trip.
                Assert.Equal(1.0, stored.DependencyMatrix[KnownParams.Elemental.DiffLevel, KnownParams.Elemental.DiffLevel]);
                Assert.Equal(matrix.Serialize(), stored.DependencyMatrix.Serialize());
                Assert.Equal(extra["PewPew_inc_seq"], stored.AdditionalParams["PewPew_inc_seq"]);
                Assert.Equal(played.TimeStarted, stored.TimeStarted);
                Assert.Equal(61.5, stored.DeltaTimePlayed);
            }
        }
    }
}
