using System;
using System.IO;
using System.Linq;
using Galtenor;
using Galtenor.Analytics;
using Galtenor.Engine;
using Galtenor.Engine.Audio;
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.Database;
using Galtenor.Engine.Input;
using Galtenor.Engine.Input.Cursor;
using Galtenor.Engine.Metagames;
using Galtenor.Engine.Quests;
using Galtenor.Localization;
using Galtenor.Metagames.Heroes;
using Galtenor.Mia;
using Galtenor.Prinoza;
using Galtenor.TitleScreen;
using Galtenor.Tools;
using Galtenor.Tutorial;
using Galtenor.UI;
using Galtenor.UI.Achievements;
using Galtenor.UI.Store;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.HubTests;

namespace Game.Tests
{
    // Engine services as the program joins them: level loading and the title screen, the about
    // screen's fades, the strings table, analytics.
    public class ServicesTests : IDisposable
    {
        /// <summary>
        /// This is the strings table LocaleManager loads from the build output. Lookup overwrites
        /// it in place, so it must always be written back.
        /// </summary>
        private static readonly string StringsFile = Path.Combine(AppContext.BaseDirectory, "Resources", "Localization", "strings.json");

        private readonly string dir;

        public ServicesTests()
        {
            // xUnit builds a new instance per test, so each test gets a unique folder, and
            // persistent data points at it before the host is reset.
            dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "services-tests-" + Guid.NewGuid().ToString("N"))).FullName;
            Host.PersistentDataPath = dir;
            Host.Reset();
        }

        public void Dispose()
        {
            // An environment made current by a test is closed first, while its database is still
            // open.
            if (GaltenorEnvironment.Current != null)
                GaltenorEnvironment.Current.Close();
            Host.Reset();
            // Consumes any about-screen request a title screen made, so it cannot carry into the
            // next test. The title screen test shows it returns true once, then false.
            SmartLevelLoader.TakeShowAboutScreen();
            // Every database is closed before the folder holding its files is deleted recursively.
            Database.ForceCloseAllInstances();
            Directory.Delete(dir, true);
        }

        internal static string Logged(Action action)
        {
            // Console.Out is swapped for a StringWriter for the length of the action and restored
            // in finally, so an exception still puts the console back. The text is returned only
            // when the action finishes.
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
            // Keeps lines starting with the 11-character prefix "Analytics: ", cuts that prefix,
            // and drops a trailing carriage return left by CRLF line ends. For example,
            // "Analytics: v=1&t=event\r" becomes "v=1&t=event".
            return log.Split('\n').Where(l => l.StartsWith("Analytics: ")).Select(l => l.Substring(11).TrimEnd('\r')).ToArray();
        }

        // The key's text as LocaleManager gives it with the strings table replaced by json.
        private static string Lookup(string json, string key)
        {
            // Closed first so the next Instance access loads from the file written below.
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
                // Written back in finally even when loading the replaced table throws, as the
                // duplicate-key case does, so later calls read the shipped strings.
                File.WriteAllText(StringsFile, shipped);
            }
        }

        [Fact]
        public void LevelsLoadByTheirSceneNamesAndKeepTheirHistory()
        {
            // LoadLevel takes effect only after a frame runs.
            GaltenorApplication.LoadLevel(GaltenorLevel.Prinoza);
            Host.RunFrame();
            Assert.Equal("Prinoza", Application.loadedLevelName);
            Assert.Equal(GaltenorLevel.Prinoza, GaltenorApplication.LoadedLevel);

            GaltenorApplication.LoadLevel(GaltenorLevel.HallOfFame);
            Host.RunFrame();
            Assert.Equal("HallOfFame", Application.loadedLevelName);
            // PrevLevel keeps the level that was loaded before the current one.
            Assert.Equal(GaltenorLevel.Prinoza, GaltenorApplication.PrevLevel);

            // A level without a scene name is refused before anything is unloaded.
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => GaltenorApplication.LoadLevel(GaltenorLevel.ResearchLogin));
            // A frame after the refused load still shows the previous scene.
            Host.RunFrame();
            Assert.Equal("HallOfFame", Application.loadedLevelName);
        }

        [Fact]
        public void TitleScreenAsksForTheAboutScreenOnFirstLaunchOnlyAndItsAppButtonQuits()
        {
            // On first launch the title screen records the launch in PlayerPrefs, disables itself
            // and asks for the about screen.
            var title = new GameObject("title").AddComponent<TitleScreenController>();
            Host.RunFrame();
            Assert.Equal(1, PlayerPrefs.GetInt("Galtenor.TitleScreenController.AlreadyLaunched", 0));
            Assert.False(title.enabled);
            Assert.True(SmartLevelLoader.TakeShowAboutScreen());
            // TakeShowAboutScreen clears the request as it reads it, so a second call returns
            // false.
            Assert.False(SmartLevelLoader.TakeShowAboutScreen());

            // The next launch keeps the title screen waiting for a click and asks for nothing.
            Host.Reset();
            // The launch flag recorded above makes this a second launch, so the controller stays
            // enabled.
            title = new GameObject("title").AddComponent<TitleScreenController>();
            Host.RunFrame();
            Assert.True(title.enabled);
            Assert.False(SmartLevelLoader.TakeShowAboutScreen());

            var exitBehaviour = UnityEngine.Object.FindObjectOfType<GoogleVrExitGameBehaviour>();
            Assert.NotNull(exitBehaviour);
            // Escape destroys both the title controller and the exit behaviour, which then compare
            // equal to null under Unity's object equality.
            Host.KeysDown.Add(KeyCode.Escape);
            Host.RunFrame();
            Assert.True(title == null);
            Assert.True(exitBehaviour == null);
        }

        private static PrinozaPortalButton Portal(GameObject parent, string name, MetagameKind kind)
        {
            var portal = Add<PrinozaPortalButton>(parent, name);
            portal.metagameKind = kind;
            portal.button = Add<SimpleUiButton>(portal.gameObject, "Button");
            portal.headerGroup = Add<CanvasGroup>(portal.gameObject, "Header");
            portal.footerGroup = Add<CanvasGroup>(portal.gameObject, "Footer");
            portal.scoreTitle = Add<Text>(portal.gameObject, "ScoreTitle");
            portal.scoreTextField = Add<Text>(portal.gameObject, "Score");
            return portal;
        }

        [Fact]
        public void OnTheFirstLaunchTheAboutScreenFadesInOverTheHubAndTheAppButtonClosesItInsteadOfQuitting()
        {
            // A first launch of the title screen leaves the about-screen request pending when the
            // hub loads.
            new GameObject("title").AddComponent<TitleScreenController>();
            Host.RunFrame();
            GaltenorApplication.LoadLevel(GaltenorLevel.Prinoza);
            Host.RunFrame();

            // A player who switched the tutorials off, with a score in each metagame.
            var env = new GaltenorEnvironment();
            env.SetAsCurrent();
            var user = env.Account.Database.User;
            user.TutorialsEnabled = false;
            env.Account.Database.User = user;
            // Scores 1200 and 35 are later expected on the two portals' score texts.
            new MetagameScoreManager(env.Account, MetagameKind.Spaceship).UpdateScore(1200);
            new MetagameScoreManager(env.Account, MetagameKind.Heroes).UpdateScore(35);

            // The hub's scene; its root starts inactive so that every field is set before the
            // scripts awake.
            var camera = new GameObject("camera").AddComponent<Camera>();
            var root = new GameObject("Prinoza");
            root.SetActive(false);
            var hub = root.AddComponent<PrinozaController>();
            hub.resetPlayerOnStart = false;

            var cursorObject = Child(root, "cursor");
            cursorObject.SetActive(false);
            // Layer 8 for the cursor and layer 5 for the about screen give the expected mask (1 <<
            // 5) | (1 << 8) = 32 + 256 = 288.
            cursorObject.layer = 8;
            hub.cursor = cursorObject.AddComponent<Galtenor.Engine.Input.Cursor.Cursor>();
            hub.cursor.colors = new VRCursor.CursorColor[0];
            hub.cursor.front = hub.cursor.back = new SpriteRenderer[0];
            var badgeObject = Child(root, "badges");
            badgeObject.SetActive(false);
            hub.AchiveBadge = badgeObject.AddComponent<AchieveBadgeSpawner>();

            var screenObject = Child(root, "about");
            screenObject.SetActive(false);
            screenObject.layer = 5;
            var fadeObject = Child(screenObject, "about fade");
            fadeObject.AddComponent<MeshRenderer>();
            var fade = fadeObject.AddComponent<FadeTransition>();
            fade.fadeTime = 1f;
            var about = screenObject.AddComponent<PrinozaAboutScreen>();
            about.fadeTransition = fade;
            about.cursor = hub.cursor;
            about.badgeSpawner = hub.AchiveBadge;
            about.tapToClose = Child(screenObject, "tap to close");

            var menu = hub.menuController = Add<PrinozaMenuController>(root, "menu");
            menu.aboutScreen = about;
            menu.menuGroup = Add<CanvasGroup>(menu.gameObject, "group");
            menu.btnSwitchMenu = Add<SimpleButton>(menu.gameObject, "switch");
            menu.btnReset = Add<SimpleButton>(menu.gameObject, "reset");
            menu.btnResetConfirm = Add<SimpleButton>(menu.gameObject, "reset confirm");
            menu.btnResetReject = Add<SimpleButton>(menu.gameObject, "reset reject");
            menu.panelResetConfirmation = Child(menu.gameObject, "reset confirmation");
            menu.btnTutors = Add<SimpleButton>(menu.gameObject, "tutorials");
            menu.btnClose = Add<SimpleButton>(menu.gameObject, "close");
            var aboutButton = Add<SimpleUiButton>(menu.gameObject, "about");
            aboutButton.uiButton = aboutButton.GetComponent<Button>();
            menu.btnAbout = aboutButton;

            hub.comingSoonPopup = Add<ComingSoonPopup>(root, "coming soon");
            hub.speaker = Add<AudioSpeaker>(root, "speaker");
            var music = Add<PrinozaAudioController>(root, "audio");
            music.MusicList = new[] { new AudioClip() };
            music.MusicSpeaker = music.gameObject.AddComponent<AudioSource>();
            hub.store = Add<StoreView>(root, "store");
            hub.store.backButton = Add<SimpleButton>(hub.store.gameObject, "back");
            hub.store.prevButton = Add<SimpleButton>(hub.store.gameObject, "prev");
            hub.store.nextButton = Add<SimpleButton>(hub.store.gameObject, "next");
            hub.store.items = new StoreItemView[0];
            hub.storeButton = Add<SimpleButton>(root, "store button");
            hub.achievementsButton = Add<SimpleButton>(root, "achievements button");

            hub.ButtonSpaceshipOverParticles = Add<ParticleSystem>(root, "spaceship particles");
            hub.portalStardust = Portal(root, "stardust portal", MetagameKind.Spaceship);
            hub.portalHeroes = Add<HeroesPortalController>(root, "heroes portal");
            hub.portalHeroes.portalButton = Portal(hub.portalHeroes.gameObject, "button", MetagameKind.Heroes);
            var levels = hub.portalHeroes.levelsPanel = Add<HeroesLevelsPanel>(hub.portalHeroes.gameObject, "levels");
            levels.buttonLeft = Add<SimpleUiButton>(levels.gameObject, "left");
            levels.buttonRight = Add<SimpleUiButton>(levels.gameObject, "right");
            levels.buttonClose = Add<SimpleUiButton>(levels.gameObject, "close");
            levels.levelButtons = new HeroesLevelButton[0];
            levels.levelManagerPrefab = Add<HeroesLevelManager>(levels.gameObject, "level manager");
            levels.levelManagerPrefab.levels = new HeroesLevelDefinition[0];

            hub.Mia = Add<MiaBehaviour>(root, "Mia");
            hub.Mia.scenarios = new Scenario[0];
            hub.Mia.button = Add<SimpleButton>(hub.Mia.gameObject, "button");
            hub.Mia.tutorialHelpButton = Add<BlinkUiButton>(hub.Mia.gameObject, "help");
            hub.Mia.tutorialHelpButton.canvasGroup = hub.Mia.tutorialHelpButton.gameObject.AddComponent<CanvasGroup>();
            hub.HighlightSpaceship = Add<TutorialHighlight>(root, "spaceship highlight");
            hub.HighlightHeroes = Add<TutorialHighlight>(root, "heroes highlight");
            hub.spaceshipHintContainer = Add<TutorialHintContainer>(root, "spaceship hint");
            var tutorial = Add<PrinozaTutorialController>(root, "tutorial");
            tutorial.Mia = hub.Mia;
            tutorial.ringGenerator = tutorial.gameObject.AddComponent<RingMarkerGenerator>();

            // Made after the controller, so it starts after the controller's Start: the about
            // screen, asked for by the title screen, is shown once the transition is ready.
            var transitionObject = Child(root, "scene transition");
            transitionObject.AddComponent<MeshRenderer>();
            var transition = transitionObject.AddComponent<SceneTransition>();
            // A material made with a null shader still holds the _Fade float that the assertions
            // read back.
            transition.sceneTransitionMaterial = new Material((Shader)null);
            transition.ausFadeIn = transitionObject.AddComponent<AudioSource>();
            transition.ausFadeOut = transitionObject.AddComponent<AudioSource>();
            transition.fadeTime = 1f;
            hub.sceneTransition = about.sceneTransition = transition;

            // All scripts wake when the root turns active, and any exception text in the console
            // output of these 150 frames fails the test.
            string log = Logged(() =>
            {
                root.SetActive(true);
                Host.RunFrames(150);
            });
            Assert.DoesNotContain("Exception", log);
            Assert.Equal("1200", hub.portalStardust.scoreTextField.text);
            Assert.Equal("35", hub.portalHeroes.portalButton.scoreTextField.text);
            // The hub went dark, then the screen's own overlay cleared over it, only its layers shown.
            Assert.True(screenObject.activeSelf);
            // _Fade at 1 on the scene transition is the dark hub. At 0 on the screen's own
            // overlay, with its renderer off, the view is cleared.
            Assert.Equal(1f, transition.sceneTransitionMaterial.GetFloat("_Fade"));
            Assert.Equal(0f, fadeObject.GetComponent<Renderer>().material.GetFloat("_Fade"));
            Assert.False(fadeObject.GetComponent<Renderer>().enabled);
            Assert.Equal((1 << 5) | (1 << 8), camera.cullingMask);
            // Input stays on, but the exit popup is not allowed while the about screen is up, so
            // Escape below closes the screen instead of quitting.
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
            // -1 sets every bit, so all layers are visible again once the screen closes.
            Assert.Equal(-1, camera.cullingMask);
            Assert.Equal(0f, transition.sceneTransitionMaterial.GetFloat("_Fade"));
            // The exit behaviour survives, showing that Escape closed the about screen and did not
            // quit.
            Assert.False(UnityEngine.Object.FindObjectOfType<GoogleVrExitGameBehaviour>() == null);
        }

        [Fact]
        public void LocalisedStringsComeByKeyAndEveryQuestHasATitleAndADescription()
        {
            // Closed so the next Instance access loads the shipped table afresh.
            LocaleManager.Instance.Close();
            var tapMia = new LocalizedString { Key = "Quests.Prinoza.Tap_Mia.title", Style = LocalizedStringStyle.Uppercase };
            // The Uppercase style turns the table's "Hello, Mia" into "HELLO, MIA".
            Assert.Equal("HELLO, MIA", tapMia.Value);

            var env = new GaltenorEnvironment();
            // The environment uses the singleton rather than a locale of its own.
            Assert.Same(LocaleManager.Instance, env.LocaleManager);
            foreach (var provider in QuestsList.AllProviders)
            {
                var quests = env.QuestsManager.GetQuests(QuestKind.Achievement, provider.GetTag()).ToList();
                // Every achievement a provider declares is listed by the manager.
                Assert.Equal(provider.GetAchievements().Count(), quests.Count);
                foreach (var quest in quests)
                {
                    // A missing key reads as itself, so text still starting with "Quests." marks
                    // an untranslated entry. The title or id is the failure message.
                    Assert.False(quest.title.StartsWith("Quests."), quest.title);
                    Assert.False(env.QuestsManager.GetQuestDescription(quest).StartsWith("Quests."), quest.questId);
                }
            }
            env.Close();
        }

        [Fact]
        public void StringsTableKeepsTheLanguagesTextWithTheFirstMatchingTagAndFallsBackOnErrors()
        {
            // The en-us texts are tried in order. "Start on Gear" carries only GearVR, and "Start
            // on Daydream" is the first with a matching tag, so the later "Start" under Android is
            // never reached.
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
            // After the refused table the shipped file is back, and Instance reads it normally.
            Assert.Equal("Hello, Mia", LocaleManager.Instance.StringsProvider.GetResource("Quests.Prinoza.Tap_Mia.title"));
        }

        [Fact]
        public void AnalyticsEventsAreLoggedAsHitsOfTheScenesTrackingCode()
        {
            // Both codes list LinuxPlayer, and the hits below carry UA-1-1, the code of the second
            // entry.
            var codes = new GameObject("analytics").AddComponent<AnalyticsTrackingCodeProvider>();
            codes.trackingCodes = new[]
            {
                new AnalyticsTrackingCodeProvider.TrackingCodeDesc { name = "Oculus", platforms = new[] { RuntimePlatform.LinuxPlayer }, trackingCode = "UA-1-2" },
                new AnalyticsTrackingCodeProvider.TrackingCodeDesc { name = "PlayMarketGvr", platforms = new[] { RuntimePlatform.LinuxPlayer }, trackingCode = "UA-1-1" }
            };
            new GaltenorEnvironment().SetAsCurrent();
            // The device id becomes each hit's cid.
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
            // ReportValue(1234) gives ev=1234. A label without reportValue is URL-encoded as el,
            // and its value 7 is dropped. reportValue true sends value 3 as ev. Disabled and an
            // event with only a category send nothing.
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
            // One reporter instance is reused across every environment below.
            var reporter = new DifficultyReporter();
            ParamsVector difficulties = new DefaultParams().GetDefaults();
            var first = Database.CreateNewUser();
            var second = Database.CreateNewUser();

            new GaltenorEnvironment(first).SetAsCurrent();
            string[] hits = Hits(Logged(() =>
            {
                // The repeated Spaceship call adds no hit. Spaceship is reported under the
                // Stardust category, and Heroes under its own.
                reporter.HandleDiffucultyChanged(MetagameKind.Spaceship, CogTaskKind.PewPew, difficulties);
                reporter.HandleDiffucultyChanged(MetagameKind.Spaceship, CogTaskKind.PewPew, difficulties);
                reporter.HandleDiffucultyChanged(MetagameKind.Heroes, CogTaskKind.PewPew, difficulties);
                Host.RunFrames(150);
                // Frames run while paused are left out of the session duration, which Close
                // reports as ev=3.
                Host.Pause(true);
                Host.RunFrames(600);
                Host.Pause(false);
                Host.RunFrames(45);
                GaltenorEnvironment.Current.Close();
            }));
            // The label is "Diff" plus the PewPew level padded to three digits, so 7 becomes
            // Diff007.
            string pewPew = "&ea=Difficulty.PewPew&el=Diff" + difficulties.GetDifficultyLevel(CogTaskKind.PewPew).ToString("000");
            Assert.Equal(3, hits.Length);
            Assert.EndsWith("&ec=Stardust" + pewPew, hits[0]);
            Assert.EndsWith("&ec=Heroes" + pewPew, hits[1]);
            Assert.EndsWith("&ec=Session&ea=Duration&ev=3", hits[2]);

            // Remembered for the user across sessions, not for the device.
            string again = Logged(() =>
            {
                // The first user already sent this event, so only the second user's call produces
                // a hit.
                new GaltenorEnvironment(first).SetAsCurrent();
                reporter.HandleDiffucultyChanged(MetagameKind.Spaceship, CogTaskKind.PewPew, difficulties);
                new GaltenorEnvironment(second).SetAsCurrent();
                reporter.HandleDiffucultyChanged(MetagameKind.Spaceship, CogTaskKind.PewPew, difficulties);
            });
            Assert.Single(Hits(again), h => h.EndsWith(pewPew));
        }
    }
}
