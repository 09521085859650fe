using System;
using System.IO;
using System.Linq;
using Galtenor;
using Galtenor.Analytics;
using Galtenor.Engine;
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.Database;
using Galtenor.Engine.Input;
using Galtenor.Engine.Metagames;
using Galtenor.Engine.Quests;
using Galtenor.Localization;
using Galtenor.Prinoza;
using Galtenor.TitleScreen;
using Galtenor.Tools;
using Galtenor.UI;
using Galtenor.UI.Achievements;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Engine services as the program joins them: level loading and the title screen, the about
    // screen's fades, the strings table, analytics.
    public class ServicesTests : IDisposable
    {
        private static readonly string StringsFile = Path.Combine(AppContext.BaseDirectory, "Resources", "Localization", "strings.json");

        private readonly string dir;

        public ServicesTests()
        {
            dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "services-tests-" + Guid.NewGuid().ToString("N"))).FullName;
            Host.PersistentDataPath = dir;
            Host.Reset();
        }

        public void Dispose()
        {
            if (GaltenorEnvironment.Current != null)
                GaltenorEnvironment.Current.Close();
            Host.Reset();
            SmartLevelLoader.TakeShowAboutScreen();
            Database.ForceCloseAllInstances();
            Directory.Delete(dir, true);
        }

        private static string Logged(Action action)
        {
            TextWriter console = Console.Out;
            var log = new StringWriter();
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

        private static string[] Hits(string log)
        {
            return log.Split('\n').Where(l => l.StartsWith("Analytics: ")).Select(l => l.Substring(11).TrimEnd('\r')).ToArray();
        }

        // The key's text as LocaleManager gives it with the strings table replaced by json.
        private static string Lookup(string json, string key)
        {
            LocaleManager.Instance.Close();
            string shipped = File.ReadAllText(StringsFile);
            File.WriteAllText(StringsFile, json);
            try
            {
                LocaleManager manager = LocaleManager.Instance;
                manager.Close();
                return manager.StringsProvider.GetResource(key);
            }
            finally
            {
                File.WriteAllText(StringsFile, shipped);
            }
        }

        [Fact]
        public void LevelsLoadByTheirSceneNamesAndKeepTheirHistory()
        {
            GaltenorApplication.LoadLevel(GaltenorLevel.Prinoza);
            Host.RunFrame();
            Assert.Equal("Prinoza", Application.loadedLevelName);
            Assert.Equal(GaltenorLevel.Prinoza, GaltenorApplication.LoadedLevel);

            GaltenorApplication.LoadLevel(GaltenorLevel.HallOfFame);
            Host.RunFrame();
            Assert.Equal("HallOfFame", Application.loadedLevelName);
            Assert.Equal(GaltenorLevel.Prinoza, GaltenorApplication.PrevLevel);

            // A level without a scene name is refused before anything is unloaded.
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => GaltenorApplication.LoadLevel(GaltenorLevel.ResearchLogin));
            Host.RunFrame();
            Assert.Equal("HallOfFame", Application.loadedLevelName);
        }

        [Fact]
        public void TitleScreenAsksForTheAboutScreenOnFirstLaunchOnlyAndItsAppButtonQuits()
        {
            var title = new GameObject("title").AddComponent<TitleScreenController>();
            Host.RunFrame();
            Assert.Equal(1, PlayerPrefs.GetInt("Galtenor.TitleScreenController.AlreadyLaunched", 0));
            Assert.False(title.enabled);
            Assert.True(SmartLevelLoader.TakeShowAboutScreen());
            Assert.False(SmartLevelLoader.TakeShowAboutScreen());

            // The next launch keeps the title screen waiting for a click and asks for nothing.
            Host.Reset();
            title = new GameObject("title").AddComponent<TitleScreenController>();
            Host.RunFrame();
            Assert.True(title.enabled);
            Assert.False(SmartLevelLoader.TakeShowAboutScreen());

            var exitBehaviour = UnityEngine.Object.FindObjectOfType<GoogleVrExitGameBehaviour>();
            Assert.NotNull(exitBehaviour);
            Host.KeysDown.Add(KeyCode.Escape);
            Host.RunFrame();
            Assert.True(title == null);
            Assert.True(exitBehaviour == null);
        }

        [Fact]
        public void AboutScreenFadesInOverTheHubAndTheAppButtonClosesItInsteadOfQuitting()
        {
            new GameObject("title").AddComponent<TitleScreenController>();
            Host.RunFrame();
            GaltenorApplication.LoadLevel(GaltenorLevel.Prinoza);
            Host.RunFrame();

            var camera = new GameObject("camera").AddComponent<Camera>();
            var sceneTransition = new GameObject("scene transition");
            sceneTransition.AddComponent<MeshRenderer>();
            var transition = sceneTransition.AddComponent<SceneTransition>();
            transition.sceneTransitionMaterial = new Material((Shader)null);
            transition.ausFadeIn = sceneTransition.AddComponent<AudioSource>();
            transition.ausFadeOut = sceneTransition.AddComponent<AudioSource>();
            transition.fadeOutOnStart = false;
            transition.fadeTime = 1f;

            var cursorObject = new GameObject("cursor");
            cursorObject.SetActive(false);
            cursorObject.layer = 8;
            var badgeObject = new GameObject("badges");
            badgeObject.SetActive(false);

            var screenObject = new GameObject("about");
            screenObject.SetActive(false);
            screenObject.layer = 5;
            var fadeObject = new GameObject("about fade");
            fadeObject.transform.SetParent(screenObject.transform);
            fadeObject.AddComponent<MeshRenderer>();
            var fade = fadeObject.AddComponent<FadeTransition>();
            fade.fadeTime = 1f;
            var about = screenObject.AddComponent<PrinozaAboutScreen>();
            about.sceneTransition = transition;
            about.fadeTransition = fade;
            about.cursor = cursorObject.AddComponent<Galtenor.Engine.Input.Cursor.Cursor>();
            about.badgeSpawner = badgeObject.AddComponent<AchieveBadgeSpawner>();
            about.tapToClose = new GameObject("tap to close");
            Host.RunFrame();

            about.Show();
            Host.RunFrames(150);
            // The hub went dark, then the screen's own overlay cleared over it, only its layers shown.
            Assert.True(screenObject.activeSelf);
            Assert.Equal(1f, transition.sceneTransitionMaterial.GetFloat("_Fade"));
            Assert.Equal(0f, fadeObject.GetComponent<Renderer>().material.GetFloat("_Fade"));
            Assert.False(fadeObject.GetComponent<Renderer>().enabled);
            Assert.Equal((1 << 5) | (1 << 8), camera.cullingMask);
            Assert.True(InputController.Instance.InputEnabled);
            Assert.False(InputController.Instance.AllowExitGamePopup);

            Host.KeysDown.Add(KeyCode.Escape);
            Host.RunFrames(20);
            // A third of the way: the overlay darkens again while the screen is still up.
            Assert.True(screenObject.activeSelf);
            Assert.True(fadeObject.GetComponent<Renderer>().enabled);
            Assert.InRange(fadeObject.GetComponent<Renderer>().material.GetFloat("_Fade"), 0.25f, 0.45f);

            Host.RunFrames(150);
            Assert.False(screenObject.activeSelf);
            Assert.Equal(-1, camera.cullingMask);
            Assert.Equal(0f, transition.sceneTransitionMaterial.GetFloat("_Fade"));
            Assert.False(UnityEngine.Object.FindObjectOfType<GoogleVrExitGameBehaviour>() == null);
        }

        [Fact]
        public void LocalisedStringsComeByKeyAndEveryQuestHasATitleAndADescription()
        {
            LocaleManager.Instance.Close();
            var tapMia = new LocalizedString { Key = "Quests.Prinoza.Tap_Mia.title", Style = LocalizedStringStyle.Uppercase };
            Assert.Equal("HELLO, MIA", tapMia.Value);

            var env = new GaltenorEnvironment();
            Assert.Same(LocaleManager.Instance, env.LocaleManager);
            foreach (var provider in QuestsList.AllProviders)
            {
                var quests = env.QuestsManager.GetQuests(QuestKind.Achievement, provider.GetTag()).ToList();
                Assert.Equal(provider.GetAchievements().Count(), quests.Count);
                foreach (var quest in quests)
                {
                    Assert.False(quest.title.StartsWith("Quests."), quest.title);
                    Assert.False(env.QuestsManager.GetQuestDescription(quest).StartsWith("Quests."), quest.questId);
                }
            }
            env.Close();
        }

        [Fact]
        public void StringsTableKeepsTheLanguagesTextWithTheFirstMatchingTagAndFallsBackOnErrors()
        {
            string table = "{\"menu\":{\"start\":{\"ru-ru\":{\"Старт\":[\"Android\"]},\"en-us\":{\"Start on Gear\":[\"GearVR\"],\"Start on Daydream\":[\"Daydream\",\"Android\"],\"Start\":[\"Android\"]}},"
                + "\"quit\":{\"ru-ru\":{\"Выход\":[\"Android\"]}}}}";
            Assert.Equal("Start on Daydream", Lookup(table, "menu.start"));
            // A key without text in the language, or unknown, reads as itself.
            Assert.Equal("menu.quit", Lookup(table, "menu.quit"));
            Assert.Equal("menu.back", Lookup(table, "menu.back"));

            // The language present without a matching tag, or a text not under key and language:
            // the table is refused and every string becomes the placeholder.
            Assert.Equal("DummyString", Lookup("{\"menu\":{\"start\":{\"en-us\":{\"Start\":[\"GearVR\"]}}}}", "menu.start"));
            Assert.Equal("DummyString", Lookup("{\"menu\":{\"Start\":[\"Android\"]}}", "menu"));
            Assert.Equal("DummyString", Lookup("{\"menu\":", "menu"));

            // The same key twice is not a parse error: it stops the locale from coming up.
            Assert.Throws<ArgumentException>(() => Lookup("{\"a\":{\"b\":{\"en-us\":{\"One\":[\"Android\"]}}},\"a.b\":{\"en-us\":{\"Two\":[\"Android\"]}}}", "a.b"));
            Assert.Equal("Hello, Mia", LocaleManager.Instance.StringsProvider.GetResource("Quests.Prinoza.Tap_Mia.title"));
        }

        [Fact]
        public void AnalyticsEventsAreLoggedAsHitsOfTheScenesTrackingCode()
        {
            var codes = new GameObject("analytics").AddComponent<AnalyticsTrackingCodeProvider>();
            codes.trackingCodes = new[]
            {
                new AnalyticsTrackingCodeProvider.TrackingCodeDesc { name = "Oculus", platforms = new[] { RuntimePlatform.LinuxPlayer }, trackingCode = "UA-1-2" },
                new AnalyticsTrackingCodeProvider.TrackingCodeDesc { name = "PlayMarketGvr", platforms = new[] { RuntimePlatform.LinuxPlayer }, trackingCode = "UA-1-1" }
            };
            new GaltenorEnvironment().SetAsCurrent();
            string device = SystemTools.GetDeviceId();

            string[] hits = Hits(Logged(() =>
            {
                new EventDesc { category = "Stardust", action = "GameOver" }.ReportValue(1234);
                new EventDesc { category = "Prinoza", action = "Tutorials.Skip", label = "From menu", value = 7 }.Report();
                new EventDesc { category = "Spaceship", action = "Bonus.Spawn", value = 3, reportValue = true }.Report();
                EventDesc.Disabled.Report();
                EventDesc.Disabled.ReportValue(5);
                new EventDesc { category = "Stardust" }.Report();
            }));
            Assert.Equal(new[]
            {
                "v=1&t=event&tid=UA-1-1&cid=" + device + "&ec=Stardust&ea=GameOver&ev=1234",
                "v=1&t=event&tid=UA-1-1&cid=" + device + "&ec=Prinoza&ea=Tutorials.Skip&el=From%20menu",
                "v=1&t=event&tid=UA-1-1&cid=" + device + "&ec=Spaceship&ea=Bonus.Spawn&ev=3"
            }, hits);
        }

        [Fact]
        public void SingleShotEventsGoOncePerUserAndTheSessionReportsItsForegroundSeconds()
        {
            var reporter = new DifficultyReporter();
            ParamsVector difficulties = new DefaultParams().GetDefaults();
            var first = Database.CreateNewUser();
            var second = Database.CreateNewUser();

            new GaltenorEnvironment(first).SetAsCurrent();
            string[] hits = Hits(Logged(() =>
            {
                reporter.HandleDiffucultyChanged(MetagameKind.Spaceship, CogTaskKind.PewPew, difficulties);
                reporter.HandleDiffucultyChanged(MetagameKind.Spaceship, CogTaskKind.PewPew, difficulties);
                reporter.HandleDiffucultyChanged(MetagameKind.Heroes, CogTaskKind.PewPew, difficulties);
                Host.RunFrames(150);
                Host.Pause(true);
                Host.RunFrames(600);
                Host.Pause(false);
                Host.RunFrames(45);
                GaltenorEnvironment.Current.Close();
            }));
            string pewPew = "&ea=Difficulty.PewPew&el=Diff" + difficulties.GetDifficultyLevel(CogTaskKind.PewPew).ToString("000");
            Assert.Equal(3, hits.Length);
            Assert.EndsWith("&ec=Stardust" + pewPew, hits[0]);
            Assert.EndsWith("&ec=Heroes" + pewPew, hits[1]);
            Assert.EndsWith("&ec=Session&ea=Duration&ev=3", hits[2]);

            // Remembered for the user across sessions, not for the device.
            string again = Logged(() =>
            {
                new GaltenorEnvironment(first).SetAsCurrent();
                reporter.HandleDiffucultyChanged(MetagameKind.Spaceship, CogTaskKind.PewPew, difficulties);
                new GaltenorEnvironment(second).SetAsCurrent();
                reporter.HandleDiffucultyChanged(MetagameKind.Spaceship, CogTaskKind.PewPew, difficulties);
            });
            Assert.Single(Hits(again), h => h.EndsWith(pewPew));
        }
    }
}
