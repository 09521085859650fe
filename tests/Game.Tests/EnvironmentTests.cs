/*
 * Brings the game environment up and down the way the scene and the login row do, then checks
 * which environment is current, whether it is ready and what reached the user's SQLite file. xUnit
 * makes a new instance per test, so each test gets its own empty folder as
 * Host.PersistentDataPath. The helpers wake the hub controller, build a login row, read reports
 * through a separate connection, capture console output and hold a database transaction on a
 * background thread. Dispose closes the current environment, resets Host and force-closes every
 * database before the folder is deleted.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Accounts.UI;
using Galtenor;
using Galtenor.Engine;
using Galtenor.Engine.Account;
using Galtenor.Engine.Database;
using Galtenor.Engine.Quests;
using Galtenor.Engine.Research;
using Galtenor.Prinoza;
using SQLite4Unity3d;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using SpaceshipEvent = Galtenor.Metagames.Spaceship.Quests.QuestEvent;

namespace Game.Tests
{
    // The environment as the program joins it: the hub's Awake and the login panel bring it up,
    // Unity's pause and quit messages reach its databases, SetAsCurrent and Close end it.
    public class EnvironmentTests : IDisposable
    {
        /// <summary>
        /// Per-test folder under the system temp path; the Guid keeps separate runs and instances
        /// from sharing user files.
        /// </summary>
        private readonly string dir;

        public EnvironmentTests()
        {
            dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "environment-tests-" + Guid.NewGuid().ToString("N"))).FullName;
            Host.PersistentDataPath = dir;
            Host.Reset();
        }

        public void Dispose()
        {
            // Tests that quit or reset leave Current null, so there is nothing to close then.
            if (GaltenorEnvironment.Current != null)
                GaltenorEnvironment.Current.Close();
            Host.Reset();
            // Every database is forced shut before the delete, so no connection still holds a file
            // in the folder being removed.
            Database.ForceCloseAllInstances();
            Directory.Delete(dir, true);
        }

        // The hub's Awake, as the scene runs it (its Start needs the rest of the scene, so the
        // object goes inactive again before a frame).
        private static void AwakeHub(bool resetPlayer)
        {
            // Inactive first, so resetPlayerOnStart is set before Awake runs.
            var go = new GameObject("Prinoza");
            go.SetActive(false);
            go.AddComponent<PrinozaController>().resetPlayerOnStart = resetPlayer;
            // Activating runs Awake; turning it off again before any frame means Start never runs.
            go.SetActive(true);
            go.SetActive(false);
        }

        /// <summary>
        /// Builds a row with only its name field; Login and Delete in the tests act on the user
        /// bound here.
        /// </summary>
        private static UserLoginPanel Row(User user, string typedName)
        {
            var row = new GameObject("UserLoginPanel").AddComponent<UserLoginPanel>();
            row.nameField = new GameObject("Name").AddComponent<InputField>();
            row.Init(user, null);
            // The typed name goes in after Init, the way a player's typing follows the row's
            // setup; Login then uses this text as the user's name.
            row.nameField.text = typedName;
            return row;
        }

        private static string[] Reports(User user)
        {
            // A separate connection on the user's file sees only rows that were committed to disk,
            // not rows still queued in the environment's Database.
            using (var sqc = new SQLiteConnection(Database.FormatDbPathName(user.Id.ToString()), SQLiteOpenFlags.ReadWrite, true))
            {
                // Ordering by Id returns the rows in insertion order, which the tests compare
                // against.
                return sqc.Table<ResearchEventReport>().OrderBy(r => r.Id).ToList().Select(r => r.Data).ToArray();
            }
        }

        private static string Logged(Action action)
        {
            TextWriter console = Console.Out;
            var log = new StringWriter();
            // Everything the action prints goes to the StringWriter until the finally block puts
            // the old writer back, even if the action throws.
            Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return log.ToString();
        }

        private static ResearchEventReport Report(string data)
        {
            // Only Data is compared by the tests; the time just fills the row.
            return new ResearchEventReport { DateTime = DateTime.UtcNow, Data = data };
        }

        private static QuestDesc ShipsDestroyed()
        {
            // Single throws unless exactly one Spaceship achievement has this id; a current
            // environment is required.
            return GaltenorEnvironment.Current.QuestsManager.GetQuests(QuestKind.Achievement, "Spaceship").Single(d => d.questId == "Destroy 500 ships");
        }

        // Holds the database's lock on another thread for a while, as a long transaction would;
        // returns once it is held.
        private static Task Busy(Database db)
        {
            var held = new ManualResetEventSlim();
            // The body sets the event and then sleeps 500 ms inside the transaction, so the lock
            // stays taken for about half a second.
            Task task = Task.Run(() => db.RunInTransaction("busy", () => { held.Set(); Thread.Sleep(500); }));
            // Blocking until the body has started means the caller's next step always meets a held
            // lock.
            held.Wait();
            return task;
        }

        // SQLite removes the write-ahead log when the file's last connection closes.
        private static bool IsOpen(User user)
        {
            return File.Exists(Database.FormatDbPathName(user.Id.ToString()) + "-wal");
        }

        [Fact]
        public void TheHubComesUpForPlayer1OnAnEmptyFolderThenForTheStoredUserAndAResetMakesANewOne()
        {
            // An empty folder holds no users, so the hub creates user 1 named Player1.
            AwakeHub(false);
            GaltenorEnvironment first = GaltenorEnvironment.Current;
            Assert.True(first.IsReady);
            User user = first.Account.Database.User;
            Assert.Equal(1, user.Id);
            Assert.Equal("Player1", user.Name);

            // Another hub in the same run keeps the environment it finds.
            AwakeHub(false);
            Assert.Same(first, GaltenorEnvironment.Current);

            // Quit closes the current environment: Current becomes null, the account is dropped
            // and the file is released.
            Host.Quit();
            Assert.Null(GaltenorEnvironment.Current);
            Assert.False(first.IsReady);
            Assert.Null(first.Account);
            Assert.False(IsOpen(user));

            // The next start takes the stored user instead of making another.
            AwakeHub(false);
            GaltenorEnvironment second = GaltenorEnvironment.Current;
            Assert.Equal(user.LocalUniqueId, second.Account.Database.User.LocalUniqueId);
            Assert.Single(Database.GetAllUsers());

            // A hub that resets the player closes the current environment and opens a new user's.
            AwakeHub(true);
            // Two users now exist (ids 1 and 2) and the new one is named Player2.
            Assert.False(second.IsReady);
            Assert.Equal("Player2", GaltenorEnvironment.Current.Account.Database.User.Name);
            Assert.True(GaltenorEnvironment.Current.IsReady);
            Assert.Equal(new[] { 1, 2 }, Database.GetAllUsers().Select(u => u.Id).OrderBy(id => id));
        }

        [Fact]
        public void ALoginOpensTheRowsUserUnderTheTypedNameInPlaceOfTheCurrentEnvironment()
        {
            // The hub opens the last user created, not the first.
            User ada = Database.CreateNewUser();
            User last = Database.CreateNewUser();
            AwakeHub(false);
            GaltenorEnvironment hub = GaltenorEnvironment.Current;
            Assert.Equal(last.Id, hub.Account.Database.User.Id);

            Row(ada, "Ada").Login();
            // The switch and the UserMenu load are checked only after a frame has run.
            Host.RunFrame();
            GaltenorEnvironment env = GaltenorEnvironment.Current;
            Assert.NotSame(hub, env);
            Assert.True(env.IsReady);
            Assert.Equal("Ada", env.Account.Database.User.Name);
            Assert.Equal("UserMenu", Application.loadedLevelName);
            Assert.False(hub.IsReady);
            Assert.Null(hub.Account);

            // The replaced user's file is let go and the row's Delete removes it.
            Assert.False(IsOpen(last));
            Row(last, last.Name).Delete();
            Assert.Equal(new[] { "Ada" }, Database.GetAllUsers().Select(u => u.Name));
        }

        [Fact]
        public void APauseWaitsForTheInserterAndWritesWhatItHoldsAndWhilePausedRowsGoStraightIn()
        {
            AwakeHub(false);
            Database db = GaltenorEnvironment.Current.Account.Database;
            User user = db.User;
            // While the transaction holds the lock, the 50 inserts stay in the inserter's queue.
            Task busy = Busy(db);
            for (int i = 0; i < 50; i++)
                db.InsertResearchEventReport(Report(i.ToString()));

            // Pause returns only after the queued rows are on disk, so all 50 can be read straight
            // away even though the lock is held for 500 ms.
            Host.Pause(true);
            Assert.Equal(50, Reports(user).Length);
            busy.Wait();
            // While paused, an insert is written at once instead of queued, so it is already the
            // last row on disk.
            db.InsertResearchEventReport(Report("paused"));
            Assert.Equal("paused", Reports(user).Last());

            Host.Pause(false);
            db.InsertResearchEventReport(Report("resumed"));
            Host.RunFrame();
            GaltenorEnvironment.Current.Close();
            // 52 rows in all; skipping 48 leaves the last two queued ones, then the paused and
            // resumed rows in that order.
            Assert.Equal(new[] { "48", "49", "paused", "resumed" }, Reports(user).Skip(48));
        }

        [Fact]
        public void RowsQueuedWhileTheInserterWritesAreStillWrittenWhenTheEnvironmentCloses()
        {
            AwakeHub(false);
            Database db = GaltenorEnvironment.Current.Account.Database;
            User user = db.User;
            Task busy = Busy(db);
            // The inserter takes the first row and waits for the database.
            db.InsertResearchEventReport(Report("first"));
            // The sleeps give each step time to reach its waiting point before the next step
            // starts.
            Thread.Sleep(100);
            // The second is queued behind that batch (its commit waits for the inserter, so it is
            // sent from another thread).
            Task second = Task.Run(() => db.InsertResearchEventReports(Report("second")));
            Thread.Sleep(100);

            // Close has to write both the batch waiting on the lock and the row queued behind it.
            GaltenorEnvironment.Current.Close();
            busy.Wait();
            second.Wait();
            Assert.Equal(new[] { "first", "second" }, Reports(user));
        }

        [Fact]
        public void AQuestEventReportedThroughTheReporterIsStoredWhenTheGameQuitsWithinTheFrame()
        {
            AwakeHub(false);
            // One event with a count of 3 sets the achievement's progress to 3.
            QuestReporter.ReportEvent(SpaceshipEvent.DestroyOneShip, 1, 3);
            Assert.Equal(3, ShipsDestroyed().numComplete);

            Host.Quit();
            Assert.Null(GaltenorEnvironment.Current);
            // With no environment an event goes nowhere.
            QuestReporter.ReportEvent(SpaceshipEvent.DestroyOneShip, 1, 5);

            // Only the 3 stored before the quit counts; the 5 reported with no environment is
            // lost.
            AwakeHub(false);
            Assert.Equal(3, ShipsDestroyed().numComplete);
        }

        [Fact]
        public void AReplacedEnvironmentStaysClosedAndATeardownClosesOnlyTheCurrentOne()
        {
            User one = Database.CreateNewUser();
            User two = Database.CreateNewUser();
            // Building an environment does not make it current; only SetAsCurrent does, as the
            // next assertion shows.
            var first = new GaltenorEnvironment(one);
            first.SetAsCurrent();
            var second = new GaltenorEnvironment(two);
            Assert.Same(first, GaltenorEnvironment.Current);
            // Making the second current closes the first and releases its file.
            second.SetAsCurrent();
            Assert.Same(second, GaltenorEnvironment.Current);
            Assert.False(first.IsReady);
            Assert.False(IsOpen(one));

            string log = Logged(() =>
            {
                // Closing an already replaced environment again has to neither throw nor log a
                // second close.
                first.Close();
                // The event goes to the second environment and is stored when Host.Reset closes
                // it, which must print "closed." exactly once.
                QuestReporter.ReportEvent(SpaceshipEvent.DestroyOneShip, 1, 2);
                Host.RunFrame();
                Host.Reset();
            });
            Assert.DoesNotContain("Exception", log);
            Assert.Single(log.Split('\n'), l => l.StartsWith("GaltenorEnvironment: closed."));
            Assert.Null(GaltenorEnvironment.Current);
            Assert.False(second.IsReady);
            Assert.False(IsOpen(two));

            new GaltenorEnvironment(two).SetAsCurrent();
            // Reopening each user shows the progress went to user two only: 2 for two, 0 for one.
            Assert.Equal(2, ShipsDestroyed().numComplete);
            new GaltenorEnvironment(one).SetAsCurrent();
            Assert.Equal(0, ShipsDestroyed().numComplete);
        }
    }
}
