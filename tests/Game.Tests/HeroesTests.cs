/*
 * Tests the Heroes metagame as the environment runs it: MetagamesManager launches it, and Host's
 * LevelLoading event, when it loads "Heroes", makes HeroesScene build the level's objects. A test
 * can hand Launch a configure callback. The callback is kept in a field and applied during that
 * build, after the objects are wired and before placeholders fill the rest, so its changes stay.
 * The tests then step frames and read the controller, its tracks, spawners, pools and the
 * account's stored data, or drive the cog tasks that choosing a hero starts. HeroesScene builds
 * everything under inactive roots. Its AutoFill then gives every still-empty serialized field a
 * blank placeholder through reflection, and only then activates the level root, so components wake
 * with their references set. The prefab root stays inactive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Galtenor.Engine;
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.Metagames;
using Galtenor.Metagames.Heroes;
using Galtenor.Metagames.Heroes.CogTasks.Constellation;
using Galtenor.Metagames.Heroes.CogTasks.Elemental;
using Galtenor.Metagames.Heroes.CogTasks.GolemSoul;
using Galtenor.Metagames.Heroes.CogTasks.Polygons;
using Galtenor.Tools;
using Galtenor.Tutorial;
using Galtenor.UI;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Game.Tests
{
    // The Heroes metagame as the program joins it: the environment launches it through
    // MetagamesManager, its executor loads the "Heroes" level, and the level's objects are built
    // here as its scene holds them (blank placeholders for art, the levels from
    // tests/Game.Tests/Resources/Heroes/Levels.json), when the stand-in loads that level.
    public class HeroesTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own persistent data directory, so stored level progress and
        /// cog-task sessions start empty.
        /// </summary>
        private readonly string dataPath = Path.Combine(Path.GetTempPath(), "heroes-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Saved before a test changes Host.FrameStep, so Dispose can restore it.
        /// </summary>
        private readonly float frameStep = Host.FrameStep;
        private GaltenorEnvironment env;
        private HeroesScene scene;
        /// <summary>
        /// Set by Launch before it asks for the level and read by OnLevelLoading while the level
        /// loads, since the scene is built inside that load.
        /// </summary>
        private Action<HeroesScene> configure;

        public HeroesTests()
        {
            Host.Reset();
            Host.PersistentDataPath = dataPath;
            Random.InitState(7);
            // Host.LevelLoading is raised through Host, outside this instance, so Dispose removes
            // the handler again; otherwise a later test's load would also build a scene into this
            // one.
            Host.LevelLoading += OnLevelLoading;
        }

        public void Dispose()
        {
            // Some tests never start an environment, so there may be nothing to close.
            if (env != null)
            {
                env.Close();
            }
            Host.LevelLoading -= OnLevelLoading;
            Host.Reset();
            Host.FrameStep = frameStep;
        }

        private void OnLevelLoading(string name)
        {
            // Only the Heroes level builds a scene; any other level loaded is ignored.
            if (name == "Heroes")
            {
                scene = HeroesScene.Build(configure);
            }
        }

        // A user with the tutorials switched off, as one who skipped them.
        private void StartEnvironment()
        {
            env = new GaltenorEnvironment();
            env.SetAsCurrent();
            // The user record is read, changed and assigned back to the database.
            var user = env.Account.Database.User;
            user.TutorialsEnabled = false;
            env.Account.Database.User = user;
        }

        private HeroesController Launch(int levelIndex = 0, Action<HeroesScene> configure = null)
        {
            this.configure = configure;
            // A test that called StartEnvironment first, to store data before launching, keeps
            // that environment.
            if (env == null)
            {
                StartEnvironment();
            }
            env.MetagamesManager.Launch(MetagameKind.Heroes, new HeroesLaunchParams { levelIndex = levelIndex });
            // The scene is null until the level has loaded, so the wait checks it before reading
            // the controller.
            RunUntil(() => scene != null && scene.Controller.IsMetagamePlaying, 10f);
            return scene.Controller;
        }

        private static void RunFor(float seconds)
        {
            Host.RunFrames(Mathf.CeilToInt(seconds / Host.FrameStep));
        }

        private static void RunUntil(Func<bool> condition, float maxSeconds)
        {
            // The frame budget is the same ceil(maxSeconds / step); the condition is checked
            // before every frame and once more after the loop.
            int frames = Mathf.CeilToInt(maxSeconds / Host.FrameStep);
            for (int i = 0; i < frames && !condition(); i++)
            {
                Host.RunFrame();
            }
            Assert.True(condition(), "condition not reached within " + maxSeconds + " s");
        }

        private static IEnumerable<HeroesHero> Heroes(HeroesController controller, HeroSide side)
        {
            // Every hero of one side across all tracks, read fresh on each call so counts follow
            // spawns and deaths.
            return controller.tracks.SelectMany(t => side == HeroSide.Enemy ? t.EnemyHeroes : t.PlayerHeroes);
        }

        [Fact]
        public void LaunchingHeroesLoadsItsLevelAndRunsTheLaunchedLevelsFirstWave()
        {
            var controller = Launch(1);

            Assert.Equal(GaltenorLevel.Heroes, GaltenorApplication.LoadedLevel);
            Assert.Same(controller, Object.FindObjectOfType<HeroesController>());
            Assert.Equal(MetagameExecutionManager.State.Running, env.MetagamesManager.GetCurrentExecutionManager().GetState());
            Assert.True(controller.IsMetagamePlaying);
            // Launching level index 1 makes the controller's current level the second entry of
            // Levels.json.
            Assert.Same(controller.levelManager.levels[1], controller.GetCurrentLevel());
            // Level 2 of Levels.json has two waves; the first holds 3 Zipsy and 2 Shedu.
            Assert.Equal("1", controller.waveCurrentText.text);
            Assert.Equal("2", controller.waveTotalText.text);
            // heroSpawners holds the player's spawner then the enemy's, as BuildLevel orders them,
            // and is indexed by side.
            var enemySpawner = controller.heroSpawners[(int)HeroSide.Enemy];
            Assert.True(enemySpawner.CanSpawn);
            // Without upgrades the player starts with 3 lives and 100 energy.
            Assert.Equal(3, controller.crystallLivesController.CurrentLives);
            // Energy is compared exactly here, while the enemy's below allows rounding.
            Assert.Equal(100f, controller.playerEnergyController.CurrentEnergy);
        }

        [Fact]
        public void TheEnemySpawnerSendsEachUnitOfTheWaveOntoALaneAsItsEnergyAllows()
        {
            // A 0.05 s step lets the 20 s and 40 s budgets below cover 400 and 800 frames.
            Host.FrameStep = 0.05f;
            var controller = Launch(0);
            var spawner = controller.heroSpawners[(int)HeroSide.Enemy];

            // The enemy starts with 150 energy and each Zipsy of the first wave costs 50, so the
            // three of them come one by one after the spawner's random delays.
            RunUntil(() => Heroes(controller, HeroSide.Enemy).Count() == 1, 20f);
            var first = Heroes(controller, HeroSide.Enemy).Single();
            Assert.Equal(HeroesHero.HeroTypeName.Zipsy, first.heroType);
            Assert.Equal(HeroSide.Enemy, first.side);
            Assert.Equal(1f, first.PowerFactor);
            // 150 less the first Zipsy's 50 is 100; precision 0 rounds away any energy recovered
            // in between.
            Assert.Equal(100f, controller.enemyEnergyController.CurrentEnergy, 0);

            RunUntil(() => Heroes(controller, HeroSide.Enemy).Count() == 3, 40f);
            Assert.All(Heroes(controller, HeroSide.Enemy), h => Assert.Equal(HeroesHero.HeroTypeName.Zipsy, h.heroType));
            // With all three units out the wave has nothing left to send.
            Assert.False(spawner.CanSpawn);
        }

        [Fact]
        public void TheEnemySpawnerSendsTheUnitItsCounterRulePicks()
        {
            // A wave of nine Zipsy and one Shedu, the only unit that counters the Anu the player
            // has on every lane. The counter rule (and, when its chance fails, the not-weak rule)
            // picks the Shedu, so it comes first in most runs of the level; the unit the spawner
            // happened to wait for would be the Shedu one time in ten.
            Host.FrameStep = 0.05f;
            var controller = Launch(0, scene =>
            {
                // Nine Zipsy and one Shedu in a single wave, with 5 energy recovered per the
                // wave's setting and the default cost of 50 each.
                scene.Controller.levelManager.levels[0].waves = new[] { Wave(5, Enemy(HeroesHero.HeroTypeName.Zipsy, 9), Enemy(HeroesHero.HeroTypeName.Shedu, 1)) };
                // A fixed 0.2 s delay removes the randomness of the wait before the first unit.
                scene.EnemySpawner.spawnDelayRange = new Vector2(0.2f, 0.2f);
                var anu = scene.HeroPrefabs[HeroesHero.HeroTypeName.Anu];
                // weakerType is a bit mask of selfType bits, where selfType is 1 shifted by the
                // type's index, so these lines choose which type each one is weak against.
                anu.weakerType = 1 << (int)HeroesHero.HeroTypeName.Zipsy;
                scene.HeroPrefabs[HeroesHero.HeroTypeName.Zipsy].weakerType = anu.weakerType;
                scene.HeroPrefabs[HeroesHero.HeroTypeName.Shedu].weakerType = anu.selfType;
            });

            int sheduFirst = 0;
            for (int run = 0; run < 20; run++)
            {
                foreach (var track in controller.tracks)
                {
                    // Before each run every lane gets a player Anu, which is what the counter rule
                    // reacts to.
                    var anu = scene.PlayerSpawner.heroesPool.Spawn<HeroesHero>((int)HeroesHero.HeroTypeName.Anu);
                    track.AssignHero(anu, scene.PlayerSpawner.effectsPool, HeroSide.Player, 1f);
                }
                RunUntil(() => Heroes(controller, HeroSide.Enemy).Any(), 5f);
                if (Heroes(controller, HeroSide.Enemy).Single().heroType == HeroesHero.HeroTypeName.Shedu)
                {
                    sheduFirst++;
                }
                // The level-over popup's restart.
                controller.popupLevelover.OnRestartClicked(controller.popupLevelover.restartButton);
                // The next run starts only after the restart brings play back with no enemy left
                // on the lanes.
                RunUntil(() => controller.IsMetagamePlaying && !Heroes(controller, HeroSide.Enemy).Any(), 1f);
            }
            // Twelve of twenty is well above the about two of twenty that a one-in-ten chance
            // would give.
            Assert.True(sheduFirst >= 12, "the Shedu came first in " + sheduFirst + " of 20 runs");
        }

        [Fact]
        public void TwoBulletsKillingOneHeroInTheSameFramePayTheKillOnce()
        {
            Host.FrameStep = 0.05f;
            // At a fly speed of 100 the bullets reach the enemy within the first frames of the
            // second below.
            var controller = Launch(0, scene => scene.Bullets.flySpeed = 100f);
            var track = controller.tracks[1];
            var enemy = scene.EnemySpawner.heroesPool.Spawn<HeroesHero>((int)HeroesHero.HeroTypeName.Zipsy);
            track.AssignHero(enemy, scene.EnemySpawner.effectsPool, HeroSide.Enemy, 1f);
            // ToArray spawns and assigns both shooters now; the Select alone is lazy and would run
            // its body on every enumeration.
            var shooters = Enumerable.Range(0, 2).Select(i =>
            {
                var shooter = scene.PlayerSpawner.heroesPool.Spawn<HeroesHero>((int)HeroesHero.HeroTypeName.Shedu);
                track.AssignHero(shooter, scene.PlayerSpawner.effectsPool, HeroSide.Player, 1f);
                return shooter;
            }).ToArray();
            // The score before the kill, so that only the kill's reward is measured.
            int score = controller.progressController.ScoreEarned;

            // Both bullets leave the same spot in the same frame, so they reach the enemy together.
            track.RangeFire(0, 1000f, shooters[0], enemy);
            track.RangeFire(0, 1000f, shooters[1], enemy);
            RunFor(1f);

            Assert.True(enemy.HasDied);
            Assert.DoesNotContain(enemy, track.EnemyHeroes);
            // A single payout is the kill reward times the hero's power factor, rounded; a second
            // payout would double the difference.
            Assert.Equal(Mathf.RoundToInt(enemy.killReward * enemy.PowerFactor), controller.progressController.ScoreEarned - score);
            // Both bullets went back to the pool, even the one whose target was already dead.
            Assert.Empty(controller.rangeWeaponsPool.AllSpawned);
        }

        [Fact]
        public void BulletsInFlightAtGameOverAreGoneAfterTheRestart()
        {
            Host.FrameStep = 0.05f;
            // Quick heroes, slow bullets, and no crystal guarding the player's caves.
            var controller = Launch(0, scene =>
            {
                scene.Controller.speedFactor = 2f;
                scene.Controller.levelManager.levels[0].crystalsLevelMax = 0;
                scene.Bullets.flySpeed = 0.1f;
            });
            var enemy = scene.EnemySpawner.heroesPool.Spawn<HeroesHero>((int)HeroesHero.HeroTypeName.Zipsy);
            // A crystal damage of 3 equals the player's 3 starting lives, so one breakthrough ends
            // the level.
            enemy.crystalDamage = 3;
            controller.tracks[0].AssignHero(enemy, scene.EnemySpawner.effectsPool, HeroSide.Enemy, 1f);
            var shooter = scene.PlayerSpawner.heroesPool.Spawn<HeroesHero>((int)HeroesHero.HeroTypeName.Shedu);
            controller.tracks[2].AssignHero(shooter, scene.PlayerSpawner.effectsPool, HeroSide.Player, 1f);
            // At fly speed 0.1 this bullet is still flying when the level ends.
            controller.tracks[0].RangeFire(0, 10f, shooter, enemy);

            // The enemy breaks into the crystal and takes the 3 lives while the bullet still flies.
            RunUntil(() => !controller.IsMetagamePlaying, 30f);
            Assert.Equal(0, controller.crystallLivesController.CurrentLives);
            // One bullet is still spawned at game over, the case the restart has to clean up.
            Assert.Single(controller.rangeWeaponsPool.AllSpawned);
            // The restart button is clicked only once it accepts input.
            RunUntil(() => controller.popupLevelover.restartButton.IsInteractable, 5f);

            controller.popupLevelover.restartButton.OnCursorClick();
            RunUntil(() => controller.IsMetagamePlaying, 1f);
            // The restart returned the flying bullet to its pool.
            Assert.Empty(controller.rangeWeaponsPool.AllSpawned);
            RunFor(1f);
            // After the restart the player has the full 3 lives again.
            Assert.Equal(3, controller.crystallLivesController.CurrentLives);
        }

        [Fact]
        public void WinningAnEarlierLevelAgainKeepsTheLaterLevelsOpen()
        {
            Host.FrameStep = 0.05f;
            StartEnvironment();
            // Levels 1 to 3 were opened before.
            var stored = new HeroesDataParser();
            new MetagameDataManager(env.Account, MetagameKind.Heroes, stored).Parse();
            // Opening level 2 is stored and flushed before the launch, so the level that is then
            // won is an earlier one.
            stored.Data.SetLevelOpened(2);
            stored.Flush();

            var controller = Launch(0, scene =>
                scene.Controller.levelManager.levels[0].waves = new[] { Wave(5, Enemy(HeroesHero.HeroTypeName.Zipsy, 1)) });
            RunUntil(() => Heroes(controller, HeroSide.Enemy).Any(), 20f);
            var enemy = Heroes(controller, HeroSide.Enemy).Single();
            // A far stronger hero on the enemy's lane wins the fight.
            var track = controller.tracks.Single(t => t.EnemyHeroes.Contains(enemy));
            var hero = scene.PlayerSpawner.heroesPool.Spawn<HeroesHero>((int)HeroesHero.HeroTypeName.Anu);
            track.AssignHero(hero, scene.PlayerSpawner.effectsPool, HeroSide.Player, 1f, 20f);
            RunUntil(() => !controller.IsMetagamePlaying, 90f);

            Assert.True(enemy.HasDied);
            var saved = new HeroesDataParser();
            new MetagameDataManager(env.Account, MetagameKind.Heroes, saved).Parse();
            // Winning level 0 leaves the stored LevelsOpened at 2 rather than lowering it.
            Assert.Equal(2, saved.Data.LevelsOpened);
            // The win also records a score for level 0.
            Assert.True(saved.Data.GetLevelData(0).Score > 0);
        }

        [Fact]
        public void TheElementalTutorialIsOverForAUserWhoFinishedIt()
        {
            StartEnvironment();
            var user = env.Account.Database.User;
            user.TutorialsEnabled = true;
            env.Account.Database.User = user;
            // The tutorial controller is built on its own, without the level, for the executor to
            // find.
            HeroesScene.BuildTutorial();
            var executor = new HeroesTutorialExecutor();
            var tutorials = new Galtenor.Engine.Tutorials.TutorialExecutionManager(env.Account, MetagameKind.Heroes, executor);
            // The Elemental tutorial is stored as Finished, under its kind's name, with the
            // state's numeric value written as decimal text.
            tutorials.Settings.Set(CogTaskKind.Elemental.ToString(), ((int)Galtenor.Engine.Tutorials.TutorialState.Finished).ToString("D"));
            tutorials.Run();

            foreach (var id in new[] { "Elemental001AboutTask", "Elemental002AboutTask", "Elemental003AboutTask", "Elemental004AboutTask", "Elemental005AboutTask" })
            {
                // Each of the five Elemental steps arrives as a cog-task event; a finished
                // tutorial completes it at once and never starts it.
                var step = new HeroesTutorial(Galtenor.Engine.Events.EventSource.CogTask, id);
                bool started = false, completed = false;
                step.Start += () => started = true;
                step.Complete += () => completed = true;
                tutorials.OnEventReceived(step);
                Assert.False(started, id);
                Assert.True(completed, id);
            }
            // The tutorials are on: the other tasks' tutorials are still to come.
            Assert.Equal(Galtenor.Engine.Tutorials.TutorialState.NotStarted, executor.GetState(CogTaskKind.GolemSoul));
        }

        // -- the four tasks, each chosen for a hero on a lane --

        private HeroesHero PlayHeroTask(CogTaskKind kind, Action<HeroesController> play)
        {
            Host.FrameStep = 0.05f;
            var controller = Launch(0, scene =>
            {
                // Every hero's button gets the same task kind, so whichever hero the player picks
                // starts the task under test.
                foreach (var prefab in scene.HeroPrefabs.Values)
                {
                    prefab.heroButton.cogTaskKind = kind;
                }
            });
            var track = controller.tracks[0];
            var selector = scene.PlayerSpawner.heroSelectorUI;

            // The player points at the first lane, then at a hero of the spot.
            track.trackButton.OnCursorClick();
            RunUntil(() => selector.IsVisible, 10f);
            // Anu is picked, the type that AssertHeroFromScore expects to find on the lane.
            var button = selector.Buttons.First(b => b.hero.heroType == HeroesHero.HeroTypeName.Anu);
            button.OnCursorClick();
            // Picking the hero stops the metagame while the cog task runs.
            Assert.False(controller.IsMetagamePlaying);

            play(controller);
            // The metagame plays again once the task has ended; one more second lets the hero
            // settle on the lane.
            RunUntil(() => controller.IsMetagamePlaying, 60f);
            RunFor(1f);
            // Null when no hero ended up on the lane, which a zero score allows.
            return track.PlayerHeroes.SingleOrDefault();
        }

        private CogTaskSession StoredSession(CogTaskKind kind)
        {
            return env.Account.Database.SelectLastCogTaskSessions(kind, 1).Single();
        }

        private static void AssertHeroFromScore(HeroesHero hero, double score)
        {
            Assert.NotNull(hero);
            Assert.Equal(HeroesHero.HeroTypeName.Anu, hero.heroType);
            // The hero's strength is the task's score squared.
            Assert.Equal((float)(score * score), hero.ScoreFactor, 4);
        }

        [Fact]
        public void APolygonsTrialAnsweredAtOnceGivesAFullStrengthHero()
        {
            var hero = PlayHeroTask(CogTaskKind.Polygons, controller =>
            {
                var task = scene.Polygons;
                // The target shows itself, then the candidates turn; the matching one is picked.
                RunFor(6.5f);
                var candidate = Object.FindObjectsOfType<PolygonsStimulus>()
                    .Single(s => s.IsInteractable && Vector3.Distance(s.transform.position, task.GetFinalPosition()) < 0.01f);
                candidate.OnCursorClick();
            });

            var session = StoredSession(CogTaskKind.Polygons);
            Assert.Equal(1.0, session.Score);
            AssertHeroFromScore(hero, session.Score);
        }

        [Fact]
        public void ASecondReplacementWhileTheFirstHeroStillHidesReturnsBothHeroesAndCompletesBoth()
        {
            Launch().tracks[0].trackButton.OnCursorClick();
            var selector = scene.PlayerSpawner.heroSelectorUI;
            RunUntil(() => selector.IsVisible, 10f);
            var completed = new List<int>();
            // Two replacements one after the other, the second starting while the first button's
            // hero is still hiding.
            selector.ReplaceButton(0, -1, true, () => completed.Add(0));
            selector.ReplaceButton(1, -1, true, () => completed.Add(1));
            // The second callback is waited for, with a 10 s budget.
            RunUntil(() => completed.Contains(1), 10f);

            // Both callbacks ran, the first before the second.
            Assert.Equal(new[] { 0, 1 }, completed);
            // Every button holds exactly one spawned selector hero, so none was lost or left over
            // by the overlap.
            Assert.Equal(selector.Buttons.Length, selector.heroesPool.AllSpawned.Count());
        }

        [Fact]
        public void AGolemSoulTaskWithEveryExtraStoneFoundGivesAFullStrengthHero()
        {
            int found = 0;
            var hero = PlayHeroTask(CogTaskKind.GolemSoul, controller =>
            {
                var task = scene.GolemSoul;
                RunUntil(() => task.State == GolemSoulTask.TaskState.Solve, 30f);
                // Each trial the player picks one of the stones added to the remembered figure.
                while (task.State == GolemSoulTask.TaskState.Solve)
                {
                    // Any stone flagged as added is a right answer; one click ends the trial.
                    var stone = Object.FindObjectsOfType<GolemSoulCube>().First(c => c.IsAdded);
                    stone.OnCursorClick();
                    found++;
                    // The task either starts the next trial or moves to its final animation; the
                    // loop ends in the latter case.
                    RunUntil(() => task.State == GolemSoulTask.TaskState.Solve || task.State == GolemSoulTask.TaskState.FinalAnimation, 5f);
                }
            });

            var session = StoredSession(CogTaskKind.GolemSoul);
            // One stone was found for every additional cube the task shows.
            Assert.Equal(scene.GolemSoul.numCubesAdditional, found);
            Assert.Equal(1.0, session.Score);
            AssertHeroFromScore(hero, session.Score);
        }

        [Fact]
        public void AnElementalFoldIsScoredByTheCubesItMatches()
        {
            var hero = PlayHeroTask(CogTaskKind.Elemental, controller =>
            {
                // The figure shows, moves aside and the layers scatter; a tap folds them as they
                // stand.
                RunFor(5f);
                // A release of the "Tap" button is queued for the next frame only, which folds the
                // layers where they stand after 5 s.
                Host.ButtonsUp.Add("Tap");
                Host.RunFrame();
            });

            var session = StoredSession(CogTaskKind.Elemental);
            // The stored score is the task's own score, so the test accepts any fold and checks
            // its consequence.
            Assert.Equal(scene.Elemental.GetScore(), session.Score);
            Assert.InRange(session.Score, 0.0, 1.0);
            // A zero score places no hero on the lane; any other score gives an Anu of squared
            // strength.
            if (session.Score > 0)
            {
                AssertHeroFromScore(hero, session.Score);
            }
            else
            {
                Assert.Null(hero);
            }
        }

        [Fact]
        public void AConstellationBranchOfARememberedColourGivesAFullStrengthHero()
        {
            var hero = PlayHeroTask(CogTaskKind.Constellation, controller =>
            {
                var task = scene.Constellation;
                RunUntil(() => task.State == ConstellationTask.TaskState.Select, 10f);
                var right = Object.FindObjectsOfType<ConstellationStimulus>()
                    .Single(s => s.IsHighlightable && s != task.NodeStimulus && task.StarterSet.IndexOf(s.Index) >= 0);
                right.OnCursorClick();
            });

            var session = StoredSession(CogTaskKind.Constellation);
            Assert.Equal(1.0, session.Score);
            AssertHeroFromScore(hero, session.Score);
        }

        [Fact]
        public void TheGolemSoulFigureGrowsAsOneBlockOfDistinctStones()
        {
            var generator = new GolemSoulSequentialGenerator();
            for (int n = 1; n <= 16; n++)
            {
                // Figures of 1 to 16 stones are generated, each checked on its own.
                var coords = generator.Generate(n).ToList();
                var grid = generator.GetCubes();

                Assert.Equal(n, coords.Count);
                Assert.Equal(n, coords.Distinct().Count());
                // Every stone after the first touches a face of one placed before it.
                for (int i = 1; i < n; i++)
                {
                    // A Manhattan distance of 1 in i, j, k means the two stones share a face.
                    Assert.Contains(coords.Take(i), c => Math.Abs(c.i - coords[i].i) + Math.Abs(c.j - coords[i].j) + Math.Abs(c.k - coords[i].k) == 1);
                }
                // The generator's grid marks exactly the generated stones as present, no more.
                Assert.Equal(n, grid.Count(item => item.state == CubeState.Presents));
                Assert.All(coords, c => Assert.Equal(CubeState.Presents, grid.GetState(c)));
            }
        }

        [Fact]
        public void TreasuresGrowAndShrinkThroughTheirThreeTiers()
        {
            Assert.Equal(LootKind.TreasureMedium, LootKind.TreasureSmall.UpgradeTreasure());
            Assert.Equal(LootKind.TreasureLarge, LootKind.TreasureMedium.UpgradeTreasure());
            // The level's crystal maximum caps the tier a treasure may reach.
            Assert.True(LootKind.TreasureMedium.CanUpgrade(2));
            Assert.False(LootKind.TreasureMedium.CanUpgrade(1));
            // With a crystal maximum of 0 even a small treasure cannot grow.
            Assert.False(LootKind.TreasureSmall.CanUpgrade(0));
            // A hero's crystal damage takes that many tiers off; a small treasure cannot lose any.
            Assert.Equal(LootKind.TreasureSmall, LootKind.TreasureLarge.DowngradeTreasure(2));
            Assert.False(LootKind.TreasureSmall.CanDowngrade(1));
            // Going below Small throws rather than clamping.
            Assert.Throws<InvalidOperationException>(() => LootKind.TreasureSmall.DowngradeTreasure(1));
            // Power-ups are no treasures.
            Assert.False(LootKind.PowerupEnergy.IsTreasure());
            Assert.Throws<InvalidOperationException>(() => LootKind.PowerupDamage.UpgradeTreasure());
        }

        private static HeroesWaveDefinition Wave(int energyRecover, params HeroesWaveEnemyDefinition[] enemies)
        {
            return new HeroesWaveDefinition { enemyEnergyRecoverAmount = energyRecover, enemies = enemies };
        }

        private static HeroesWaveEnemyDefinition Enemy(HeroesHero.HeroTypeName type, int count)
        {
            // Every enemy has power factor 1 and costs 50 energy, the numbers the energy checks
            // above rely on.
            return new HeroesWaveEnemyDefinition { type = type, count = count, powerFactor = 1f, energyCost = 50f };
        }
    }

    // The "Heroes" level's objects, built as the scene holds them.
    public class HeroesScene
    {
        /// <summary>
        /// Three lanes, each a path of seven points; the six segments between those points get one
        /// crystal weight and one highlight cell each.
        /// </summary>
        public const int NumTracks = 3;
        public const int NumPoints = 7;

        public HeroesController Controller;
        public HeroesPlayerSpawner PlayerSpawner;
        public RangeWeaponBullet Bullets;
        public HeroesEnemySpawner EnemySpawner;
        /// <summary>
        /// One prefab per hero type, kept under the inactive prefab root; configure callbacks
        /// change these before the pools are filled out.
        /// </summary>
        public readonly Dictionary<HeroesHero.HeroTypeName, HeroesHero> HeroPrefabs = new Dictionary<HeroesHero.HeroTypeName, HeroesHero>();
        public PolygonsTask Polygons;
        public GolemSoulTask GolemSoul;
        public ElementalTask Elemental;
        public ConstellationTask Constellation;

        private GameObject root;
        private GameObject prefabs;
        /// <summary>
        /// The scene being built. Placeholder hands its controller to MonoBehaviour-typed fields,
        /// so Build sets this before AutoFill.
        /// </summary>
        private static HeroesScene building;

        public static HeroesScene Build(Action<HeroesScene> configure)
        {
            var scene = new HeroesScene();
            scene.root = new GameObject("Heroes");
            // Both roots start inactive, and Unity defers Awake on an inactive object, so nothing
            // runs until every reference is set.
            scene.root.SetActive(false);
            scene.prefabs = new GameObject("Prefabs");
            scene.prefabs.SetActive(false);
            scene.BuildLevel();
            if (configure != null)
            {
                // The callback runs after the wiring and before AutoFill, so what it sets is kept
                // and only fields it leaves empty get placeholders.
                configure(scene);
            }
            building = scene;
            // The prefab root is filled too, but stays inactive, so prefabs are only templates for
            // the pools.
            AutoFill(scene.root);
            AutoFill(scene.prefabs);
            // Activating the level root last makes its components wake with every field filled.
            scene.root.SetActive(true);
            return scene;
        }

        private void BuildLevel()
        {
            Add<Camera>(Go("Camera", root));

            var c = Controller = Add<HeroesController>(Go("HeroesController", root));
            c.levelManager = Add<HeroesLevelManager>(Go("LevelManager", root));
            // The level definitions come from the Heroes/Levels text resource, deserialized as an
            // array.
            c.levelManager.levels = JsonConvert.DeserializeObject<HeroesLevelDefinition[]>(Resources.Load<TextAsset>("Heroes/Levels").text);

            Bullets = Add<RangeWeaponBullet>(Go("Bullet", prefabs));
            // One bullet prefab, which the tests reach through Bullets to change its fly speed.
            c.rangeWeaponsPool = Pool("RangeWeapons", 1, i => Bullets.transform);
            c.lootPrefabs = Add<HeroesLootPrefabs>(Go("LootPrefabs", root));
            // Eight loot prefabs, one per LootKind value from 0 to 7, each named after its kind
            // and given a blank material.
            c.lootPrefabs.itemsPool = Pool("LootItems", 8, i =>
            {
                var item = Add<MeshRenderer>(Go(((LootKind)i).ToString(), prefabs));
                item.sharedMaterial = new Material((Material)null);
                return item.transform;
            });
            c.lootPrefabs.effectsPool = Pool("LootEffects", 8, i => Add<ParticleSystem>(Go("LootEffect" + i, prefabs)).transform);
            c.lootPrefabs.rootsPool = Pool("LootRoots", 1, i => LootPrefab().transform);
            // Index 0 is the mineral hint, 1 the cogbit hint and 2 the damage hint.
            c.incomeHintPool = Pool("IncomeHints", 3, i =>
                i == 0 ? Add<HeroesMineralIncomeHintAnimator>(Go("MineralHint", prefabs)).transform :
                i == 1 ? Add<HeroesCogbitIncomeHintAnimator>(Go("CogbitHint", prefabs)).transform :
                         Add<HeroesDamageHintAnimator>(Go("DamageHint", prefabs)).transform);

            foreach (HeroesHero.HeroTypeName type in Enum.GetValues(typeof(HeroesHero.HeroTypeName)))
            {
                // One prefab for every value of HeroTypeName, so any hero type can be looked up.
                HeroPrefabs[type] = HeroPrefab(type);
            }

            c.tracks = new HeroesTrackController[NumTracks];
            for (int i = 0; i < NumTracks; i++)
            {
                c.tracks[i] = Track(i);
            }

            PlayerSpawner = Add<HeroesPlayerSpawner>(Go("PlayerSpawner", root));
            // The hero pools take the first three type values as their prefabs, in enum order, so
            // spawning by (int)type picks that type's prefab.
            PlayerSpawner.heroesPool = HeroesPool("PlayerHeroes");
            PlayerSpawner.effectsPool = HeroEffectsPool("PlayerHeroEffects");
            var selector = PlayerSpawner.heroSelectorUI = Add<HeroSelectorUi>(Go("HeroSelector", root));
            selector.heroesPool = HeroesPool("SelectorHeroes");
            selector.effectsPool = HeroEffectsPool("SelectorHeroEffects");
            selector.highlightsPool = Pool("Highlights", 1, i => Add<TutorialHighlight>(Go("Highlight", prefabs)).transform);
            // Three spots for the selector's hero buttons.
            selector.spotPositions = Enumerable.Range(0, 3).Select(i => Go("Spot" + i, selector.gameObject).transform).ToArray();
            EnemySpawner = Add<HeroesEnemySpawner>(Go("EnemySpawner", root));
            EnemySpawner.heroesPool = HeroesPool("EnemyHeroes");
            EnemySpawner.effectsPool = HeroEffectsPool("EnemyHeroEffects");
            // Player first, then enemy, matching the side index used to read this array.
            c.heroSpawners = new HeroesBaseHeroesSpawner[] { PlayerSpawner, EnemySpawner };

            var crystals = Add<HeroesRandomTreasuresSpawner>(Go("CrystalsSpawner", root));
            crystals.weightsForTracks = Enumerable.Range(0, NumTracks).Select(i =>
            {
                var table = Add<WeightDistributionTable>(Go("Weights" + i, crystals.gameObject));
                // Equal weights for the six segments of each track.
                table.weights = Enumerable.Repeat(1f, NumPoints - 1).ToArray();
                return table;
            }).ToArray();
            var caves = Add<HeroesConstantTreasuresSpawner>(Go("CavesSpawner", root));
            // The random crystals spawner first, the constant caves spawner second.
            c.treasuresSpawners = new HeroesBaseTreasuresSpawner[] { crystals, caves };

            c.abilitiesProviders = new[] { AbilityProvider(HeroSide.Player), AbilityProvider(HeroSide.Enemy) };

            c.fenceController = Add<HeroesFenceController>(Go("Fence", root));
            // The fence guards the player's side and uses the caves spawner.
            c.fenceController.cavesSpawner = caves;
            c.fenceController.side = HeroSide.Player;
            c.playerEnergyController = Add<HeroesEnergyController>(Go("PlayerEnergy", root));
            c.enemyEnergyController = Add<HeroesEnergyController>(Go("EnemyEnergy", root));
            var gesheft = Add<HeroesTracksGesheftController>(Go("Gesheft", root));
            gesheft.harverterSide = HeroSide.Player;
            gesheft.incomeHintsPool = c.incomeHintPool;
            c.gesheftControllers = new[] { gesheft };
            c.infoPanelsController = Add<HeroInfoPanelsController>(Go("InfoPanels", root));
            c.infoPanelsController.names = new HeroInfoPanelsController.HeroName[0];
            c.infoPanelsController.infoPanelsPool = Pool("InfoPanelsPool", 2, i =>
                i == 0 ? Add<HeroInfoPanel>(Go("InfoPanel", prefabs)).transform : Add<HeroInfoSelectPanel>(Go("InfoSelectPanel", prefabs)).transform);
            c.levelPanelController = Add<HeroesLevelPanelController>(Go("LevelPanels", root));
            c.levelPanelController.prefabsPool = Pool("LevelPanelsPool", 2, i =>
                i == 0 ? Add<HeroesLevelPanel>(Go("LevelPanel", prefabs)).transform : Add<HeroesWavePanel>(Go("WavePanel", prefabs)).transform);

            var mia = c.mia = Add<Galtenor.Mia.MiaBehaviour>(Go("Mia", root));
            var reactions = Add<Galtenor.Mia.Scenario>(Go("Reactions", mia.gameObject));
            reactions.type = Galtenor.Mia.ScenarioType.Reactions;
            // The Reactions scenario's non-public TrackList field is given an empty list through
            // reflection.
            typeof(Galtenor.Mia.Scenario).GetField("TrackList", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(reactions, new List<Galtenor.Mia.ScenarioTrack>());
            mia.scenarios = new[] { reactions };
            c.popupLevelover = Add<LeveloverPopupController>(Go("LeveloverPopup", root));
            // The controller also serves as the popup's audio provider.
            c.popupLevelover.audioProvider = c;

            var audio = Add<HeroesAudioController>(Go("Audio", root));
            audio.mia = mia;
            // Thirty-six blank sound clips and one music clip stand for the sound lists.
            audio.SoundsList = Enumerable.Range(0, 36).Select(i => new AudioClip()).ToArray();
            audio.MusicList = new[] { new AudioClip() };
            var tutorial = Add<HeroesTutorialController>(Go("Tutorial", root));
            tutorial.Mia = mia;

            // All four tasks sit under the level root, so they wake with the level.
            Polygons = PolygonsTask();
            GolemSoul = GolemSoulTask();
            Elemental = ElementalTask();
            Constellation = ConstellationTask();
        }

        // The tutorial's controller alone, as the level holds it.
        public static HeroesTutorialController BuildTutorial()
        {
            var go = new GameObject("Tutorial");
            // Same pattern as Build: the object is built inactive, filled, then activated.
            go.SetActive(false);
            Add<Camera>(Go("Camera", go));
            var tutorial = Add<HeroesTutorialController>(go);
            AutoFill(go);
            go.SetActive(true);
            return tutorial;
        }

        private HeroesTrackController Track(int index)
        {
            var trackGo = Go("Track" + index, root);
            var track = Add<HeroesTrackController>(trackGo);
            track.trackButton = Add<HeroesTrackButton>(Go("Button", trackGo));
            var path = track.path = Add<HeroesPath>(Go("Path", trackGo));
            path.points = Enumerable.Range(0, NumPoints).Select(i =>
            {
                var p = Go("Point" + i, path.gameObject).transform;
                // Points are 3 units apart across lanes and 2.5 units along them; for example,
                // lane 2's last point is at (6, 0, 15).
                p.position = new Vector3(index * 3f, 0f, i * 2.5f);
                return p;
            }).ToArray();
            // Two cave loot positions, the player's first and the enemy's second.
            path.caveLootPositions = new[] { Go("PlayerCave", path.gameObject).transform, Go("EnemyCave", path.gameObject).transform };
            path.ownage = Add<HeroesPathOwnageController>(Go("Ownage", trackGo));
            path.highlighter = Add<HeroesPathHighlighter>(Go("Highlighter", trackGo));
            // Six highlight cells, one per segment between the seven points.
            path.highlighter.cells = Enumerable.Range(0, NumPoints - 1).Select(i => (Renderer)Add<MeshRenderer>(Go("Cell" + i, path.highlighter.gameObject))).ToArray();
            return track;
        }

        private HeroesHero HeroPrefab(HeroesHero.HeroTypeName type)
        {
            var go = Go(type.ToString(), prefabs);
            Add<BoxCollider>(go);
            var hero = Add<HeroesHero>(go);
            hero.heroType = type;
            // One bit per type, the bit the weakerType masks test.
            hero.selfType = 1 << (int)type;
            hero.heroRoot = Go("Root", go).transform;
            var animator = hero.animator = Add<HeroesHeroAnimator>(go);
            animator.animBody = Add<Animation>(Go("Body", go));
            foreach (var clip in new[] { "idle", "walk", "melee", "range" })
            {
                animator.animBody.AddClip(new AnimationClip(), clip);
            }
            var button = hero.heroButton = Add<HeroSelectionButton>(go);
            button.hero = hero;
            button.heroAnimator = animator;
            button.heroPrefabIndex = (int)type;
            // Constellation is the default task of every hero; PlayHeroTask overrides it.
            button.cogTaskKind = CogTaskKind.Constellation;
            return hero;
        }

        private HeroesLoot LootPrefab()
        {
            var go = Go("Loot", prefabs);
            var loot = Add<HeroesLoot>(go);
            loot.animator = Add<HeroesLootAnimator>(go);
            return loot;
        }

        private HeroesAbilityProvider AbilityProvider(HeroSide side)
        {
            var provider = Add<HeroesAbilityProvider>(Go(side + "Abilities", root));
            provider.side = side;
            // Eight abilities, one per LootKind from 0 to 7. The three continuous power-ups get
            // factor 1.5, everything else 1. Treasures get value 10 times (i + 1), so kind 1 gets
            // 20, and every other kind gets 20.
            provider.abilities = Enumerable.Range(0, 8).Select(i =>
            {
                var kind = (LootKind)i;
                bool continuous = kind == LootKind.PowerupDamage || kind == LootKind.PowerupMoveSpeed || kind == LootKind.PowerupLootPower;
                return new HeroesAbilityDesc
                {
                    lootKind = kind,
                    abilityKind = continuous ? AbilityKind.Continuous : AbilityKind.OneShot,
                    values = new HeroesAbilityValues { factor = continuous ? 1.5f : 1f, value = kind.IsTreasure() ? 10 * (i + 1) : 20 },
                };
            }).ToArray();
            return provider;
        }

        private PrefabsPool HeroesPool(string name)
        {
            // Three hero prefabs, those of type values 0, 1 and 2.
            return Pool(name, 3, i => HeroPrefabs[(HeroesHero.HeroTypeName)i].transform);
        }

        private PrefabsPool HeroEffectsPool(string name)
        {
            // Five effect prefabs, one per HeroesEffect value 0 to 4, named after it.
            return Pool(name, 5, i => Add<ParticleSystem>(Go(((HeroesEffect)i).ToString(), prefabs)).transform);
        }

        private PolygonsTask PolygonsTask()
        {
            var task = Add<PolygonsTask>(Go("PolygonsTask", root));
            task.difficulties = Add<Galtenor.Metagames.Heroes.CogTasks.Polygons.Difficulties>(task.gameObject);
            task.colorsProvider = Add<ColorsProvider>(task.gameObject);
            task.targetCont = Go("Target", task.gameObject).transform;
            // The target holder stands 5 units up.
            task.targetCont.position = new Vector3(0f, 5f, 0f);
            // Four stimulus prefabs, one per FigureType value, each with a collider so it can take
            // clicks.
            task.stimuliPool = Pool("PolygonsStimuli", 4, i =>
            {
                var stimulus = Add<PolygonsStimulus>(Go(((PolygonsTask.FigureType)i).ToString(), prefabs));
                Add<BoxCollider>(stimulus.gameObject);
                return stimulus.transform;
            });
            return task;
        }

        private GolemSoulTask GolemSoulTask()
        {
            var task = Add<GolemSoulTask>(Go("GolemSoulTask", root));
            task.cubesPrefabs = Pool("GolemSoulCubes", 1, i =>
            {
                var cube = Add<GolemSoulCube>(Go("Cube", prefabs));
                Add<BoxCollider>(cube.gameObject);
                return cube.transform;
            });
            task.effectsPrefabs = Pool("GolemSoulEffects", 5, i => Add<ParticleSystem>(Go("Effect" + i, prefabs)).transform);
            return task;
        }

        private ElementalTask ElementalTask()
        {
            var task = Add<ElementalTask>(Go("ElementalTask", root));
            task.Difficulties = Add<Galtenor.Metagames.Heroes.CogTasks.Elemental.Difficulties>(task.gameObject);
            task.FigureCont = Add<ElementalFigure>(Go("Figure", task.gameObject));
            task.LayersCont = Go("Layers", task.gameObject).transform;
            var layer = Add<ElementalLayer>(Go("Layer", prefabs));
            Add<BoxCollider>(layer.gameObject);
            task.LayerPrefab = layer;
            task.CubesPool = Pool("ElementalCubes", 1, i =>
            {
                var cube = Add<ElementalCube>(Go("Cube", prefabs));
                cube.Renderer = Add<MeshRenderer>(cube.gameObject);
                return cube.transform;
            });
            var canvas = Go("BackCanvas", task.gameObject);
            canvas.AddComponent<RectTransform>();
            task.BackCanvas = Add<Canvas>(canvas);
            return task;
        }

        private ConstellationTask ConstellationTask()
        {
            var task = Add<ConstellationTask>(Go("ConstellationTask", root));
            task.stimuliSymbols = Enumerable.Range(0, 10).Select(i => new Material((Material)null)).ToArray();
            task.StimuliPool = Pool("ConstellationStimuli", 1, i =>
            {
                var stimulus = Add<ConstellationStimulus>(Go("Star", prefabs));
                Add<BoxCollider>(stimulus.gameObject);
                return stimulus.transform;
            });
            // The editor fills the table of positions once, through the inspector's toggle.
            task.doGeneratePositions = true;
            task.gameObject.SendMessage("OnValidate");
            return task;
        }

        // -- building blocks --

        public static GameObject Go(string name, GameObject parent)
        {
            var go = new GameObject(name);
            // With worldPositionStays false, the child keeps its local position under the parent.
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        public static T Add<T>(GameObject go) where T : Component
        {
            return go.AddComponent<T>();
        }

        private PrefabsPool Pool(string name, int count, Func<int, Transform> prefab)
        {
            var pool = Add<PrefabsPool>(Go(name, root));
            // The factory is called once for each index from 0 to count - 1, in order, and the
            // results become the pool's prefabs.
            pool.prefabs = Enumerable.Range(0, count).Select(prefab).ToArray();
            return pool;
        }

        // Blank placeholders for whatever the scene's art fills in: every serialized reference the
        // building above left empty gets an object of its type (a child object for components,
        // an empty array for arrays of assets), and the components made so are filled in turn.
        private static void AutoFill(GameObject top)
        {
            // Behaviours already filled are remembered, so each is filled exactly once across
            // passes.
            var done = new HashSet<Component>();
            for (;;)
            {
                // GetComponentsInChildren with true includes inactive objects, which all of them
                // are at this point.
                var pending = top.transform.GetComponentsInChildren<MonoBehaviour>(true).Where(b => !done.Contains(b)).ToList();
                if (pending.Count == 0)
                {
                    return;
                }
                foreach (var behaviour in pending)
                {
                    done.Add(behaviour);
                    // Filling can add children with behaviours of their own, which the next pass
                    // picks up.
                    FillFields(behaviour);
                }
            }
        }

        /// <summary>
        /// Field types that cannot be added as they are, mapped to a concrete component to add in
        /// their place.
        /// </summary>
        private static readonly Dictionary<Type, Type> Concrete = new Dictionary<Type, Type>
        {
            { typeof(Renderer), typeof(MeshRenderer) },
            { typeof(Collider), typeof(BoxCollider) },
            { typeof(Graphic), typeof(Image) },
        };

        private static void FillFields(MonoBehaviour behaviour)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            // Walks from the object's own type up to, but not including, MonoBehaviour.
            // DeclaredOnly lists each class's own private fields exactly once.
            for (Type t = behaviour.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(flags))
                {
                    // Unity's serialization rule: public without NonSerialized, or any field
                    // marked SerializeField.
                    bool serialized = (f.IsPublic && (f.Attributes & FieldAttributes.NotSerialized) == 0) || f.IsDefined(typeof(SerializeField), false);
                    // Readonly fields and fields already set, by BuildLevel or a configure
                    // callback, are left as they are.
                    if (!serialized || f.IsInitOnly || f.GetValue(behaviour) != null)
                    {
                        continue;
                    }
                    object value = Placeholder(f.FieldType, behaviour.gameObject, f.Name);
                    // Types Placeholder cannot make are left empty.
                    if (value != null)
                    {
                        f.SetValue(behaviour, value);
                    }
                }
            }
        }

        private static object Placeholder(Type type, GameObject owner, string name)
        {
            if (type.IsArray)
            {
                // Arrays of any element type become empty arrays.
                return Array.CreateInstance(type.GetElementType(), 0);
            }
            if (type == typeof(MonoBehaviour))
            {
                // The scene's audio provider, the one behaviour such fields are given.
                return building.Controller;
            }
            if (type == typeof(GameObject))
            {
                // GameObject and Transform fields get a new child of the owner, named after the
                // field.
                return Go(name, owner);
            }
            if (type == typeof(Transform))
            {
                return Go(name, owner).transform;
            }
            if (type == typeof(RectTransform))
            {
                // A panel of the interface, which the animations fade through its canvas group.
                var go = Go(name, owner);
                go.AddComponent<CanvasGroup>();
                return go.AddComponent<RectTransform>();
            }
            if (type == typeof(Material))
            {
                return new Material((Material)null);
            }
            // Component fields get a new child named after the field, with the component added to
            // it.
            if (typeof(Component).IsAssignableFrom(type))
            {
                Type concrete;
                if (!Concrete.TryGetValue(type, out concrete))
                {
                    concrete = type;
                }
                // Abstract types that have no entry in Concrete, and plain MonoBehaviour, get
                // nothing.
                if (concrete.IsAbstract || concrete == typeof(MonoBehaviour))
                {
                    return null;
                }
                var go = Go(name, owner);
                if (concrete.Name == "SceneTransition")
                {
                    // The fade draws through the renderer of its own object.
                    go.AddComponent<MeshRenderer>();
                }
                // AddComponent<T> is called through reflection because the component type is only
                // known at run time.
                var add = typeof(GameObject).GetMethod("AddComponent", Type.EmptyTypes).MakeGenericMethod(concrete);
                return add.Invoke(go, null);
            }
            // Other Unity objects with a parameterless constructor, public or not, are created
            // directly.
            if (typeof(Object).IsAssignableFrom(type) && !type.IsAbstract && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return Activator.CreateInstance(type, true);
            }
            // Plain serializable classes with a public parameterless constructor are created,
            // except string.
            if (type.IsClass && type.IsSerializable && type != typeof(string) && type.GetConstructor(Type.EmptyTypes) != null)
            {
                return Activator.CreateInstance(type);
            }
            // Anything else gets no placeholder, and the field stays null.
            return null;
        }
    }
}
