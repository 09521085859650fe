/*
 * Exercises QuestsManager over a real per-user Database kept in one temporary folder. Start clears
 * earlier host and database state, creates a fresh user with its database, and builds a manager.
 * Restart builds another manager over that same database, as the next login would. Tests feed
 * events through ReportEvent, read each quest back as a QuestDesc through Desc, and check both
 * in-memory progress and the rows stored after a frame or after Close. Editing stored rows between
 * restarts lets the daily-streak checks move the stored launch day without touching the clock.
 */
using System;
using System.IO;
using System.Linq;
using Galtenor.Engine.Account;
using Galtenor.Engine.Database;
using Galtenor.Engine.Quests;
using Galtenor.Engine.Tools;
using Galtenor.Localization;
using UnityEngine;
using Xunit;
using PrinozaEvent = Galtenor.Prinoza.Quests.QuestEvent;
using SpaceshipEvent = Galtenor.Metagames.Spaceship.Quests.QuestEvent;

namespace Game.Tests
{
    public class QuestsTests
    {
        // One folder for the whole run: each test gets a new user id, as OncePerSessionQuest keeps
        // the ids it has seen for the life of the (shared) quest objects.
        private static readonly string s_DataPath = Path.Combine(Path.GetTempPath(), "QuestsTests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Set by Start and reused by Restart and by the assertions, so every manager in a test
        /// shares one user and one database. The first test swaps db for a reopened one.
        /// </summary>
        private User user;
        private Database db;

        private QuestsManager Start()
        {
            // Clears the host and any database left open by an earlier test before this test's
            // user is created in the shared folder.
            Database.ForceCloseAllInstances();
            Host.Reset();
            Host.PersistentDataPath = s_DataPath;
            user = Database.CreateNewUser();
            db = new Database(user);
            return Restart();
        }

        // A new manager over the same user, as the next environment would build it.
        private QuestsManager Restart()
        {
            return new QuestsManager(db, LocaleManager.Instance, new LoopExecutor());
        }

        /// <summary>
        /// Single throws if the provider lists the quest twice or not at all, so each lookup also
        /// checks that the achievement exists exactly once.
        /// </summary>
        private static QuestDesc Desc(QuestsManager manager, string providerTag, string questId)
        {
            return manager.GetQuests(QuestKind.Achievement, providerTag).Single(d => d.questId == questId);
        }

        [Fact]
        public void ReportedEventsAdvanceAQuestStoredAtTheEndOfTheFrameAndRestored()
        {
            var manager = Start();
            // The third argument adds to the counter: 1 then 4 gives 5 of 500.
            manager.ReportEvent(SpaceshipEvent.DestroyOneShip, 1, 1);
            manager.ReportEvent(SpaceshipEvent.DestroyOneShip, 1, 4);
            var desc = Desc(manager, "Spaceship", "Destroy 500 ships");
            Assert.Equal(5, desc.numComplete);
            Assert.Equal(500, desc.numTotal);
            // Progress is held only in memory until a frame runs, so no task row is written yet.
            Assert.Empty(db.SelectQuestTasks());

            Host.RunFrame();
            // Single also checks that one quest's task yields exactly one row.
            var row = db.SelectQuestTasks().Single();
            Assert.Equal("Destroy 500 ships", row.QuestId);
            Assert.Equal(5, row.Counter);

            // The database is reopened: the next login finds the progress.
            db.Close();
            // A new Database over the same user sees only what was stored, so reading 5 here
            // proves the frame's write.
            db = new Database(user);
            desc = Desc(Restart(), "Spaceship", "Destroy 500 ships");
            Assert.Equal(5, desc.numComplete);
            Assert.False(desc.isCompleted);
        }

        [Fact]
        public void AQuestCompletesOnceAndIsStoredComplete()
        {
            var manager = Start();
            int fired = 0;
            QuestDesc firedDesc = null;
            // The handler checks that the kind and the quest object agree with the description
            // passed alongside them.
            manager.QuestComplete += (kind, quest, desc) =>
            {
                fired++;
                firedDesc = desc;
                Assert.Equal(QuestKind.Achievement, kind);
                Assert.Equal(desc.questId, quest.GetId());
            };

            // One task done twice still counts one step of three.
            manager.ReportEvent(SpaceshipEvent.FirePewPew, 1, 1);
            manager.ReportEvent(SpaceshipEvent.FirePewPew, 1, 1);
            manager.ReportEvent(SpaceshipEvent.FireLaserDrones, 1, 1);
            Assert.Equal(0, fired);
            // PewPew twice plus LaserDrones makes two distinct tasks out of three.
            Assert.Equal(2, Desc(manager, "Spaceship", "Use all weapons at least once").numComplete);

            manager.ReportEvent(SpaceshipEvent.FireFireStorm, 1, 1);
            // The second FireStorm arrives after completion and must not raise the event again.
            manager.ReportEvent(SpaceshipEvent.FireFireStorm, 1, 1);
            Assert.Equal(1, fired);
            Assert.Equal("Use all weapons at least once", firedDesc.questId);
            Assert.Equal("Spaceship", firedDesc.providerTag);
            Assert.True(firedDesc.isCompleted);
            Assert.Equal(3, firedDesc.numComplete);
            Assert.Equal(3, firedDesc.numTotal);
            // The icon is looked up by the quest id.
            Assert.Equal("Use all weapons at least once", manager.LoadIcon(firedDesc).name);

            manager.Close();
            // Read after Close, the quest row holds the kind, the complete flag and a completion
            // time within the last minute.
            var row = db.SelectQuests().Single(q => q.QuestId == "Use all weapons at least once");
            Assert.Equal(QuestKind.Achievement, row.Kind);
            Assert.True(row.IsComplete);
            Assert.True((DateTime.Now - row.CompletionTime).TotalMinutes < 1);

            // Restored complete, it takes no more events.
            var next = Restart();
            // fired is shared with the first handler, so it stays 1 only if the restored quest
            // ignores the PewPew event.
            next.QuestComplete += (kind, quest, desc) => fired++;
            next.ReportEvent(SpaceshipEvent.FirePewPew, 1, 1);
            Assert.True(Desc(next, "Spaceship", "Use all weapons at least once").isCompleted);
            Assert.Equal(1, fired);
        }

        [Fact]
        public void AnyTaskCompletesItsQuestWhileTheQuestOnTheSameEventsNeedsEveryTask()
        {
            var manager = Start();
            var completed = new System.Collections.Generic.List<string>();
            manager.QuestComplete += (kind, quest, desc) => completed.Add(desc.questId);

            // The two upgrade lines advance separately: 3 on PewPew and 8 on armor.
            manager.ReportEvent(SpaceshipEvent.BuyUpgradeWeaponPewPew, 1, 3);
            manager.ReportEvent(SpaceshipEvent.BuyUpgradeDefenceArmor, 1, 8);
            var any = Desc(manager, "Spaceship", "Buy all upgrades of any one type");
            // The task nearest to its end stands for the quest.
            Assert.Equal(8, any.numComplete);
            Assert.Equal(9, any.numTotal);

            // The ninth armor upgrade finishes that task, so only the any-one-type quest
            // completes.
            manager.ReportEvent(SpaceshipEvent.BuyUpgradeDefenceArmor, 1, 1);
            Assert.Equal(new[] { "Buy all upgrades of any one type" }, completed);
            var all = Desc(manager, "Spaceship", "Buy all upgrades in the Stardust");
            Assert.False(all.isCompleted);
            // The all-upgrades quest counts both lines together: 3 + 9 = 12 of 45.
            Assert.Equal(12, all.numComplete);
            Assert.Equal(45, all.numTotal);
        }

        [Fact]
        public void ASequentialBreakableQuestTakesOnlyItsNextTaskAndANegativeValueStartsItOver()
        {
            var manager = Start();
            const string id = "Strange instruction quest";

            // Out of order: the first task waits for EnterStardust.
            manager.ReportEvent(SpaceshipEvent.KillFirstWave_Breaking, 1, 1);
            Assert.Equal(0, Desc(manager, "Spaceship", id).numComplete);

            manager.ReportEvent(SpaceshipEvent.EnterStardust, 1, 1);
            manager.ReportEvent(SpaceshipEvent.KillFirstWave_Breaking, 1, 1);
            Assert.Equal(2, Desc(manager, "Spaceship", id).numComplete);

            // A broken later step does not count yet; the broken next one drops every task.
            manager.ReportEvent(SpaceshipEvent.DieAtThirdWave_Breaking, -1, 1);
            Assert.Equal(2, Desc(manager, "Spaceship", id).numComplete);
            manager.ReportEvent(SpaceshipEvent.ExitToPrinoza_Breaking, -1, 1);
            Assert.Equal(0, Desc(manager, "Spaceship", id).numComplete);

            bool fired = false;
            manager.QuestComplete += (kind, quest, desc) => fired |= desc.questId == id;
            // With value 1 and in this order, all five tasks run through, from EnterStardust to
            // the second-wave bomb.
            foreach (var evt in new[] { SpaceshipEvent.EnterStardust, SpaceshipEvent.KillFirstWave_Breaking, SpaceshipEvent.ExitToPrinoza_Breaking,
                SpaceshipEvent.DieAtThirdWave_Breaking, SpaceshipEvent.FinishOffSecondWaveWithBomb_Breaking })
            {
                manager.ReportEvent(evt, 1, 1);
            }
            Assert.True(fired);
        }

        [Fact]
        public void DailyAndOncePerSessionQuestsCountEnteringPrinozaOnceAndKeepTheDayStored()
        {
            var manager = Start();
            // Two EnterPrinoza events in one session count once for both quests.
            manager.ReportEvent(PrinozaEvent.EnterPrinoza, 1, 1);
            manager.ReportEvent(PrinozaEvent.EnterPrinoza, 1, 1);
            Assert.Equal(1, Desc(manager, "Prinoza", "Play_Galtenor_3_Days_InARow").numComplete);
            Assert.Equal(1, Desc(manager, "Prinoza", "Play_Galtenor_500_Times").numComplete);
            manager.Close();

            // The day of the last launch lives in the quest's stored data: set it to the last
            // moment of yesterday.
            var row = db.SelectQuests().Single(q => q.QuestId == "Play_Galtenor_3_Days_InARow");
            Assert.Contains("last_launch_date", row.Data);
            // This is yesterday's last tick, so the stored day is exactly one calendar day back.
            row.Data = "{\"last_launch_date\":" + DateTime.Now.Date.AddTicks(-1).Ticks + "}";
            db.UpdateQuest(row);

            // Next login, same session: the daily quest goes on, the session one stays.
            manager = Restart();
            manager.ReportEvent(PrinozaEvent.EnterPrinoza, 1, 1);
            // Yesterday's launch extends the streak from 1 to 2.
            Assert.Equal(2, Desc(manager, "Prinoza", "Play_Galtenor_3_Days_InARow").numComplete);
            // The once-per-session quest stays at 1 because this user's id was already seen.
            Assert.Equal(1, Desc(manager, "Prinoza", "Play_Galtenor_500_Times").numComplete);
            manager.Close();

            // A missed day drops the streak.
            row = db.SelectQuests().Single(q => q.QuestId == "Play_Galtenor_3_Days_InARow");
            // A launch three days back breaks the streak, and this entry leaves it at 0.
            row.Data = "{\"last_launch_date\":" + DateTime.Now.AddDays(-3).Ticks + "}";
            db.UpdateQuest(row);
            manager = Restart();
            manager.ReportEvent(PrinozaEvent.EnterPrinoza, 1, 1);
            Assert.Equal(0, Desc(manager, "Prinoza", "Play_Galtenor_3_Days_InARow").numComplete);
            manager.Close();

            // The next calendar day goes on, however many hours have passed.
            row = db.SelectQuests().Single(q => q.QuestId == "Play_Galtenor_3_Days_InARow");
            // Midnight yesterday can be close to 48 hours ago, yet it still counts as the previous
            // day, so the streak restarted at 0 grows to 1.
            row.Data = "{\"last_launch_date\":" + DateTime.Now.Date.AddDays(-1).Ticks + "}";
            db.UpdateQuest(row);
            manager = Restart();
            manager.ReportEvent(PrinozaEvent.EnterPrinoza, 1, 1);
            Assert.Equal(1, Desc(manager, "Prinoza", "Play_Galtenor_3_Days_InARow").numComplete);
        }

        [Fact]
        public void OnlyACompletedQuestIsMarkedReadAndTheMarkIsStored()
        {
            var manager = Start();
            var desc = Desc(manager, "Prinoza", "Tap_Mia");
            // Marking a pending quest has no effect.
            manager.MarkQuestRead(QuestKind.Achievement, desc);
            Assert.False(desc.isRead);

            // Looked at while pending, it still comes out as new once complete.
            manager.ReportEvent(PrinozaEvent.MiaClick, 1, 1);
            Assert.True(desc.isCompleted);
            Assert.False(desc.isRead);

            manager.MarkQuestRead(QuestKind.Achievement, desc);
            Assert.True(desc.isRead);
            manager.Close();
            // A fresh manager reads the read mark back from the database.
            Assert.True(Desc(Restart(), "Prinoza", "Tap_Mia").isRead);
        }
    }
}
