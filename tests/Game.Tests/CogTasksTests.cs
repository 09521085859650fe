/*
 * Tests how the engine runs cog-task sessions, using the Polygons task. Each test launches through
 * the CogTasksManager for a RecordingMetagame, steps the Host frame by frame, plays by clicking a
 * PolygonsStimulus and then reads back the sessions the account database stored. Some tests first
 * seed that database with Store, so that the difficulty chosen at the next Launch can be checked
 * against a known history of wins, losses and marked changes. The constructor gives every test a
 * fresh environment: its own data directory, random seed 7 and a 0.05 s frame step. Dispose ends
 * any session still running and restores the frame step. Launch has to come before RunFor,
 * Candidate or Play, because the candidates only appear once a session runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Galtenor.Engine;
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.Events;
using Galtenor.Engine.Loader;
using Galtenor.Engine.Metagames;
using Galtenor.Engine.Tools;
using Galtenor.Engine.Tutorials;
using Galtenor.Metagames.Heroes.CogTasks.Polygons;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Game.Tests
{
    // Cog-task sessions as the engine runs them: a CogTasksManager made as MetagamesManager makes
    // it launches the real Polygons builder, whose task stands in the Heroes level built on the
    // stand-in (its controller off, as no metagame runs); the metagame's side only records what
    // it is told. Polygons counts 3 wins (score 1) to raise and 2 losses to lower.
    public class CogTasksTests : IDisposable
    {
        /// <summary>
        /// Key in a session's AdditionalParams that holds the Name of the param a raise changed;
        /// the raise test looks the param up by this name among the Polygons params.
        /// </summary>
        private const string SeqKey = "Polygons_inc_seq";
        /// <summary>
        /// Key whose value "true" marks a session whose difficulty was changed at launch; Marked
        /// reads it, and Store writes it for the history strings ending in "*".
        /// </summary>
        private const string ModifiedKey = "Polygons_modified";

        /// <summary>
        /// Read when the instance is created, before the constructor sets 0.05, so Dispose can put
        /// back the step that was in force before this test.
        /// </summary>
        private readonly float frameStep = Host.FrameStep;
        private readonly GaltenorEnvironment env;
        private readonly CogTasksManager manager;
        private readonly RecordingMetagame metagame = new RecordingMetagame();
        private readonly PolygonsTask task;

        public CogTasksTests()
        {
            Host.Reset();
            // A new GUID gives every test instance its own persistent data directory. The test
            // that expects no stored Polygons session after a termination relies on starting from
            // an empty history.
            Host.PersistentDataPath = Path.Combine(Path.GetTempPath(), "cogtasks-tests-" + Guid.NewGuid().ToString("N"));
            // At 0.05 s per frame, RunFor(6.5f) is 130 frames. Seed 7 makes Random give the same
            // sequence on every run of the test.
            Host.FrameStep = 0.05f;
            Random.InitState(7);
            env = new GaltenorEnvironment();
            env.SetAsCurrent();
            // The manager is built directly over the environment's account and metagames manager,
            // so sessions are stored in the same database that LastStored and Store use.
            manager = new CogTasksManager(env.Account, env.MetagamesManager);
            // The Polygons task of the built scene is the object whose diffLevel,
            // rotationRangeIndex and target position the helpers below check.
            task = HeroesScene.Build(scene => scene.Controller.enabled = false).Polygons;
        }

        public void Dispose()
        {
            // TerminateSafe returns false when nothing runs, as one test asserts, so Dispose works
            // whether a test left a session running or not.
            manager.TerminateSafe();
            env.Close();
            Host.Reset();
            Host.FrameStep = frameStep;
        }

        private static void RunFor(float seconds)
        {
            // Frames are rounded up, so at least the given time passes; for example, 4.5 s at 0.05
            // s is 90 frames.
            Host.RunFrames(Mathf.CeilToInt(seconds / Host.FrameStep));
        }

        private static void RunUntil(Func<bool> condition, float maxSeconds)
        {
            // The condition is checked before every frame, so the loop stops as soon as it holds,
            // and it gives up after ceil(maxSeconds / step) frames (5 s is 100 frames). The assert
            // after the loop checks the condition again, so one reached on the last frame still
            // passes.
            for (int frames = Mathf.CeilToInt(maxSeconds / Host.FrameStep); frames > 0 && !condition(); frames--)
            {
                Host.RunFrame();
            }
            Assert.True(condition(), "condition not reached within " + maxSeconds + " s");
        }

        // Launches a session and returns the difficulty it got, which the task must play at.
        private ParamsVector Launch()
        {
            manager.Launch(CogTaskKind.Polygons, metagame);
            ParamsVector difficulty = manager.GetCurrentExecutionManager().ActiveSession.DifficultyParams;
            // The launched task must show the session's difficulty: diffLevel and
            // rotationRangeIndex equal the floor of the session's DiffLevel and RotationRange
            // params.
            Assert.Equal(difficulty.GetAsFloorToInt(KnownParams.Polygons.DiffLevel), task.diffLevel);
            Assert.Equal(difficulty.GetAsFloorToInt(KnownParams.Polygons.RotationRange), task.rotationRangeIndex);
            return difficulty;
        }

        // The candidate matching the target, or another one.
        private PolygonsStimulus Candidate(bool right)
        {
            Vector3 target = task.GetFinalPosition();
            // A candidate counts as matching when it lies within 0.01 units of the task's final
            // target position. First throws if no interactable candidate fits the requested side.
            return Object.FindObjectsOfType<PolygonsStimulus>()
                .First(s => s.IsInteractable && (Vector3.Distance(s.transform.position, target) < 0.01f) == right);
        }

        // One session: once the candidates are up (6 s), the player picks one and the task ends.
        private CogTaskSession Play(bool win)
        {
            Launch();
            // The extra 0.5 s past the 6 s reveal makes sure the candidates are interactable
            // before one is clicked.
            RunFor(6.5f);
            Candidate(win).OnCursorClick();
            // The manager clears its current execution manager only after the session has ended.
            // Waiting for null therefore means the session is already stored when LastStored reads
            // it.
            RunUntil(() => manager.GetCurrentExecutionManager() == null, 5f);
            return LastStored();
        }

        private CogTaskSession LastStored()
        {
            // Single throws unless exactly one session comes back, so a session that was never
            // stored fails the test here.
            return env.Account.Database.SelectLastCogTaskSessions(CogTaskKind.Polygons, 1).Single();
        }

        // A session as the manager stores it, played at the given difficulty.
        private void Store(double score, ParamsVector difficulty, ParamsDict<string> notes = null)
        {
            // Writes a history entry directly, without playing, so a test can set up any run of
            // wins and losses. TimeStarted equals TimeCompleted, so the entry carries no play
            // time, and its dependency matrix is built from the same difficulty vector.
            env.Account.Database.AddCogTaskSession(new CogTaskSession
            {
                TaskKind = CogTaskKind.Polygons,
                TimeStarted = DateTime.Now,
                TimeCompleted = DateTime.Now,
                Score = score,
                DifficultyParams = difficulty.Clone(),
                DependencyMatrix = new ParamsMatrix(difficulty),
                AdditionalParams = notes,
            });
        }

        private static ParamsVector Polygons(double level, double rotation, double changeDirection)
        {
            // Starts from the defaults, so every param other than the three Polygons ones keeps
            // its default value.
            ParamsVector vector = new DefaultParams().GetDefaults();
            vector[KnownParams.Polygons.DiffLevel] = level;
            vector[KnownParams.Polygons.RotationRange] = rotation;
            vector[KnownParams.Polygons.ChangeDirection] = changeDirection;
            return vector;
        }

        private static bool Marked(CogTaskSession session)
        {
            // A session with no AdditionalParams counts as unmarked, which lets stored histories
            // leave the notes column empty.
            return session.AdditionalParams != null && session.AdditionalParams[ModifiedKey] == "true";
        }

        [Fact]
        public void ALaunchedSessionRunsPausesHoldsFinishesAndIsStoredWithItsPlayTimeLessPauseAndHold()
        {
            Launch();
            CogTaskExecutionManager execution = manager.GetCurrentExecutionManager();
            Assert.Equal(CogTaskExecutionManager.State.Running, execution.GetState());
            RunFor(2f);

            // A pause stops the task: ten seconds of frames leave it where it was.
            var paused = Stopwatch.StartNew();
            // Pause returns true only when taken from Running. Afterwards the task component is
            // disabled, so the frames run below do not advance it.
            Assert.True(execution.Pause());
            Assert.False(task.enabled);
            // Real time passes while paused, so the pause's wall time is at least 0.3 s. The upper
            // bound of the final range uses this.
            Thread.Sleep(300);
            RunFor(10f);
            Assert.True(execution.Resume());
            paused.Stop();
            // 2 s before the pause plus 4.5 s after it make the 6.5 s of running frames that the
            // candidates need; the frames run while paused do not count.
            RunFor(4.5f);

            // A hold stops only the clock: the task plays on and finishes while held.
            var held = Stopwatch.StartNew();
            execution.HoldPlaytime();
            Assert.Equal(CogTaskExecutionManager.State.Holded, execution.GetState());
            Candidate(true).OnCursorClick();
            // Wall time spent inside the hold, at least 0.2 s, which the play-time bound subtracts
            // as well.
            Thread.Sleep(200);
            RunUntil(() => manager.GetCurrentExecutionManager() == null, 5f);
            held.Stop();

            CogTaskSession session = LastStored();
            Assert.Equal(CogTaskExecutionManager.State.Finished, execution.GetState());
            Assert.Same(session, metagame.Logged.Single());
            // The metagame is told the kind and the score once, in addition to receiving the
            // stored session.
            Assert.Equal(new[] { new KeyValuePair<CogTaskKind, double>(CogTaskKind.Polygons, 1.0) }, metagame.Finished);
            // Answered at once after the pause, so the full score.
            Assert.Equal(1.0, session.Score);
            // With no earlier Polygons history, the session is played at the plain defaults.
            Assert.Equal(new DefaultParams().GetDefaults().Serialize(), session.DifficultyParams.Serialize());
            // Played time is the wall time from the start to the end less the pause and the hold.
            double wall = (session.TimeCompleted - session.TimeStarted).TotalSeconds;
            // Lower bound: wall time less the measured pause and hold spans, less 0.01 s of slack;
            // these spans enclose the manager's own pause and hold. Upper bound: wall time less
            // the 0.3 s and 0.2 s the test is sure were spent paused and held.
            Assert.InRange(session.DeltaTimePlayed, wall - paused.Elapsed.TotalSeconds - held.Elapsed.TotalSeconds - 0.01, wall - 0.3 - 0.2);
        }

        [Fact]
        public void AnOlderSessionsPartialParamsAreKeptAndEveryOtherParamStartsAtItsMin()
        {
            // Spaceship and Polygons params only, one of them under a name no set knows now.
            env.Account.Database.AddCogTaskSession(new CogTaskSession
            {
                TaskKind = CogTaskKind.Polygons,
                TimeStarted = DateTime.Now,
                TimeCompleted = DateTime.Now,
                Score = 0.5,
                DifficultyParams = ParamsVector.Deserialize("{\"FireStorm/num_lines\":6.0,\"Polygons/diff_level\":3.0,\"FireStorm/old_speed\":0.5}"),
                DependencyMatrix = ParamsMatrix.Deserialize("{\"indices\":[\"FireStorm/num_lines\",\"FireStorm/num_colors\"],"
                    + "\"values\":[[1.0,0.25],[0.5,1.0]]}"),
            });

            // The new session's difficulty is derived from this older session, which is the latest
            // stored one.
            CogTaskSession session = Play(true);

            Assert.Equal(21, session.DifficultyParams.Size);
            Assert.Equal(6.0, session.DifficultyParams[KnownParams.FireStorm.NumLines]);
            Assert.Equal(3.0, session.DifficultyParams[KnownParams.Polygons.DiffLevel]);
            Assert.Equal(0.5, session.DifficultyParams[ParamDefinition.FromDefinitionString("FireStorm/old_speed")]);
            // A known param that the older vector lacked comes out at its Min.
            Assert.Equal(KnownParams.GolemSoul.RememberTime.Min, session.DifficultyParams[KnownParams.GolemSoul.RememberTime]);
            Assert.Equal(20, session.DependencyMatrix.Size);
            // In the stored JSON, values[1][0] is 0.5, where row 1 is num_colors and column 0 is
            // num_lines; the indexer takes the row param first.
            Assert.Equal(0.5, session.DependencyMatrix[KnownParams.FireStorm.NumColors, KnownParams.FireStorm.NumLines]);
            // Entries that were not in the old matrix come out as 1 on the diagonal and 0
            // elsewhere.
            Assert.Equal(1.0, session.DependencyMatrix[KnownParams.Polygons.DiffLevel, KnownParams.Polygons.DiffLevel]);
            Assert.Equal(0.0, session.DependencyMatrix[KnownParams.Polygons.DiffLevel, KnownParams.FireStorm.NumLines]);
            // The older session is stored as it was.
            CogTaskSession older = env.Account.Database.SelectLastCogTaskSessions(CogTaskKind.Polygons, 2).First(s => s.Score == 0.5);
            // Reading the new session back must not rewrite the older one: it keeps its three
            // params and 2-entry matrix.
            Assert.Equal(3, older.DifficultyParams.Size);
            Assert.Equal(2, older.DependencyMatrix.Size);
        }

        [Fact]
        public void OnlyOneTaskRunsAtATimeAndOnlyARunningOneIsTerminated()
        {
            // An unregistered kind fails with a plain Exception, not an InvalidOperationException.
            Assert.Equal("unknown or unregistered CogTaskKind", Assert.Throws<Exception>(() => manager.Launch(CogTaskKind.Unknown, metagame)).Message);
            // With nothing running, Terminate throws while TerminateSafe only returns false.
            Assert.Equal("current cogtask is not started", Assert.Throws<InvalidOperationException>(() => manager.Terminate(false)).Message);
            Assert.False(manager.TerminateSafe());

            Launch();
            CogTaskExecutionManager execution = manager.GetCurrentExecutionManager();
            // A second launch is refused while one runs, whether it asks for the same kind or a
            // different one.
            foreach (CogTaskKind kind in new[] { CogTaskKind.Polygons, CogTaskKind.GolemSoul })
            {
                Assert.Equal("current cogtask is not finished", Assert.Throws<InvalidOperationException>(() => manager.Launch(kind, metagame)).Message);
            }
            Assert.Same(execution, manager.GetCurrentExecutionManager());
            // Run returns false on an execution that is already running.
            Assert.False(execution.Run());

            // Terminated, the session is not stored and the manager is free again.
            manager.Terminate(false);
            Assert.Equal(CogTaskExecutionManager.State.Terminated, execution.GetState());
            // Once terminated, the manager has no current execution, so a new Launch is accepted.
            Assert.Null(manager.GetCurrentExecutionManager());
            Assert.Empty(metagame.Logged);
            // The terminated session reached neither the metagame's log nor the database.
            Assert.Empty(env.Account.Database.SelectLastCogTaskSessions(CogTaskKind.Polygons, 1));
            Launch();
            // Each launch gets a new execution manager object.
            Assert.NotSame(execution, manager.GetCurrentExecutionManager());
        }

        [Fact]
        public void PauseHoldAndFinishAreTakenOnlyInTheStatesThatAllowThem()
        {
            Launch();
            CogTaskExecutionManager execution = manager.GetCurrentExecutionManager();
            // Resume is only taken from Paused, so it returns false on a running session.
            Assert.False(execution.Resume());
            execution.HoldPlaytime();
            // While held, Pause returns false; the hold has to be released first.
            Assert.False(execution.Pause());
            // HoldPlaytime and UnholdPlaytime throw when repeated, unlike Pause and Resume, which
            // return false.
            Assert.Throws<InvalidOperationException>(() => execution.HoldPlaytime());
            execution.UnholdPlaytime();
            Assert.Throws<InvalidOperationException>(() => execution.UnholdPlaytime());

            Assert.True(execution.Pause());
            Assert.False(execution.Pause());
            // A paused session cannot be held either.
            Assert.Throws<InvalidOperationException>(() => execution.HoldPlaytime());
            // Finished is only accepted in Running or Holded; in Paused it throws and the state is
            // unchanged.
            Assert.Equal("state != Running / Holded", Assert.Throws<InvalidOperationException>(() => execution.Finished(1.0)).Message);
            Assert.Equal(CogTaskExecutionManager.State.Paused, execution.GetState());
            Assert.Empty(metagame.Logged);
        }

        [Fact]
        public void ThreeWinsRaiseAParamOfTheNextLaunchAndTwoLossesOnItLowerTheSameParam()
        {
            ParamsVector defaults = new DefaultParams().GetDefaults();
            // Each launch's difficulty comes from the history before it, so the first three
            // launches see fewer than three wins and stay at the defaults.
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(defaults.Serialize(), Play(true).DifficultyParams.Serialize());
            }

            // The fourth launch follows three wins, so it is the raised one; losing it starts the
            // count toward a lower.
            CogTaskSession raised = Play(false);
            ParamDefinition param = KnownParams.ByKind(CogTaskKind.Polygons).Single(p => p.Name == raised.AdditionalParams[SeqKey]);
            // The raised param moves from its Min by exactly one Increment, so at the defaults it
            // stands at its Min.
            Assert.Equal(param.Min + param.Increment, raised.DifficultyParams[param]);
            Assert.Equal(defaults.GetDifficultyLevel(CogTaskKind.Polygons) + 1, raised.DifficultyParams.GetDifficultyLevel(CogTaskKind.Polygons));
            Assert.True(Marked(raised));

            // One loss since the change: the same difficulty.
            CogTaskSession same = Play(false);
            Assert.Equal(raised.DifficultyParams.Serialize(), same.DifficultyParams.Serialize());
            Assert.False(Marked(same));

            // Two: the raise is undone.
            CogTaskSession lowered = Play(true);
            Assert.Equal(defaults.Serialize(), lowered.DifficultyParams.Serialize());
            Assert.False(lowered.AdditionalParams.ContainsKey(SeqKey));
            Assert.True(Marked(lowered));
        }

        // Stored history, oldest first: 1 a win, 0 a loss, * a session whose difficulty changed.
        [Theory]
        [InlineData("1 1 1", 1)]
        [InlineData("0 1 1", 0)]
        [InlineData("1 1", 0)]
        [InlineData("1 0 0", -1)]
        [InlineData("0 0", -1)]
        [InlineData("1 1 1 0", 0)]
        [InlineData("1* 1 1", 1)]
        [InlineData("1 1* 1", 0)]
        [InlineData("0 0*", 0)]
        public void TheNextLaunchMovesOnlyAfterARunOfEqualResultsSinceTheLastChange(string history, int change)
        {
            // The run is counted from the last marked session, which counts itself: "1* 1 1" is
            // three wins and raises, "1 1* 1" is two and does not, and "0 0*" is one loss. Level 3
            // with rotation 2 leaves room to move either way, as the +1 and -1 cases need.
            ParamsVector difficulty = Polygons(3, 2, 0);
            foreach (string result in history.Split(' '))
            {
                ParamsDict<string> notes = null;
                if (result.EndsWith("*"))
                {
                    notes = new ParamsDict<string>();
                    notes[ModifiedKey] = "true";
                }
                // StartsWith("1") makes "1*" a win; a trailing "*" only adds the mark.
                Store(result.StartsWith("1") ? 1.0 : 0.0, difficulty, notes);
            }

            ParamsVector next = Launch();
            // The check uses the overall difficulty level, not a single param, because a raise may
            // pick any Polygons param.
            Assert.Equal(difficulty.GetDifficultyLevel(CogTaskKind.Polygons) + change, next.GetDifficultyLevel(CogTaskKind.Polygons));
        }

        // The level is the one param that can move (the others at max to raise, at min to lower).
        [Theory]
        [InlineData(6.5, true, 7.0)]
        [InlineData(7.0, true, 7.0)]
        [InlineData(1.5, false, 1.0)]
        [InlineData(1.0, false, 1.0)]
        public void ARaiseOrALowerStopsAtTheParamsRange(double level, bool wins, double expected)
        {
            ParamsVector difficulty = wins ? Polygons(level, 4, 1) : Polygons(level, 0, 0);
            // Three wins are enough to raise and two losses to lower, so the history holds only
            // that many sessions.
            foreach (bool win in wins ? new[] { true, true, true } : new[] { false, false })
            {
                Store(win ? 1.0 : 0.0, difficulty);
            }

            ParamsVector next = Launch();
            // 7.0 raised stays at 7.0, and 1.0 lowered stays at 1.0, so the level stops at its
            // range's ends.
            Assert.Equal(expected, next[KnownParams.Polygons.DiffLevel]);
            // Only a change is marked.
            Assert.Equal(expected != level, Marked(manager.GetCurrentExecutionManager().ActiveSession));
        }

        [Fact]
        public void ALoweredLaunchIsMarkedSoOneMoreLossDoesNotLowerItAgain()
        {
            // Two losses at level 5 stored with no notes (the column is optional).
            ParamsVector difficulty = Polygons(5, 0, 0);
            // Both losses are at level 5 and unmarked, so the first launch counts two losses and
            // lowers.
            Store(0.0, difficulty);
            Store(0.0, difficulty);

            // The launch at 4 is marked; its loss counts as the first since the change, so the
            // next launch stays at 4.
            Assert.Equal(4.0, Play(false).DifficultyParams[KnownParams.Polygons.DiffLevel]);
            Assert.Equal(4.0, Play(false).DifficultyParams[KnownParams.Polygons.DiffLevel]);
            // Now two unmarked-run losses follow the change, the marked one and the one after it,
            // so the level drops to 3.
            Assert.Equal(3.0, Play(false).DifficultyParams[KnownParams.Polygons.DiffLevel]);
        }

        [Fact]
        public void ACubeTrialWithSixSymbolsNeverShowsOneLayoutTwice()
        {
            // Fifty draws exercise the random layouts, since a single draw could repeat nothing by
            // chance.
            for (int trial = 0; trial < 50; trial++)
            {
                int[][] layouts = PolygonsPresets.GetRandomSymbols(PolygonsTask.FigureType.Cube, 6, 3);
                // The returned layouts are compared as comma-joined strings; exactly three
                // different ones must come back.
                Assert.Equal(3, layouts.Select(layout => string.Join(",", layout)).Distinct().Count());
            }
        }
    }

    // The metagame a cog task is launched for, keeping what the task manager tells it.
    internal class RecordingMetagame : IMetagameExecutor
    {
        /// <summary>
        /// Every session the task manager reports as logged, kept in order, including the very
        /// object it stored.
        /// </summary>
        public readonly List<CogTaskSession> Logged = new List<CogTaskSession>();
        /// <summary>
        /// Every finish the manager reports, as kind and score pairs in the order they came.
        /// </summary>
        public readonly List<KeyValuePair<CogTaskKind, double>> Finished = new List<KeyValuePair<CogTaskKind, double>>();

        public void OnCogTaskFinished(CogTaskKind kind, double score)
        {
            Finished.Add(new KeyValuePair<CogTaskKind, double>(kind, score));
        }

        public void OnCogTaskSessionLogged(CogTaskSession session)
        {
            Logged.Add(session);
        }

        /// <summary>
        /// The remaining executor members do nothing, and Load returns false; the tests only need
        /// the two callbacks above.
        /// </summary>
        public void Init(IEventDispatcher eventDispatcher, CogTasksManager cogTasksManager, ITutorialExecutor tutorials, IMetagameDataParser dataParser, object launchParams, IMetagameExecutionCallbacks executionCallbacks) { }
        public void OnEventReceived(Event evt) { }
        public bool Load(ILoadingCallbacks loadingCallbacks) { return false; }
        public void Run() { }
        public void Terminate() { }
        public void Close() { }
        public void Pause() { }
        public void Resume() { }
    }
}
