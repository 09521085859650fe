/*
 * Builds each scene's object tree by hand under an inactive root, fills in the fields its scripts
 * read, activates the root and steps Host frames to drive the title screen, Mia, popups, the
 * store, the hall of fame, buttons, the heroes level panel, a prefab pool and a random spline.
 * Begin resets Host and gives each test a fresh persistent-data folder. Level loads are watched
 * through Host.LevelLoading; every recorder is kept so StopRecording in a finally block can
 * unsubscribe it. Frame counts are sized as sixtieths of a second, such as 60 * 10 for ten
 * seconds, and RunUntil waits for a condition within a frame limit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Galtenor;
using Galtenor.Animations;
using Galtenor.Engine;
using Galtenor.Engine.Audio;
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.Metagames;
using Galtenor.Engine.Purchases;
using Galtenor.HallOfFame;
using Galtenor.Metagames.Heroes;
using Galtenor.Mia;
using Galtenor.Prinoza;
using Galtenor.TitleScreen;
using Galtenor.Tools;
using Galtenor.UI;
using Galtenor.UI.Store;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using AnimationState = Galtenor.Mia.ScenarioTrack.AnimationState;

namespace Game.Tests
{
    // The title screen, Mia, the popups, the store, the hall of fame and the hub's tools, each on
    // the stand-in with the objects its scene holds; art and sound are blank placeholders.
    public class HubTests
    {
        /// <summary>
        /// Records the id of each sound played, from either overload and ignoring the speaker, so
        /// tests can check which sounds a click produced.
        /// </summary>
        private class Audio : MonoBehaviour, IAudioProvider
        {
            public readonly List<string> Played = new List<string>();
            public void PlayAudio(string id) { Played.Add(id); }
            public void PlayAudio(string id, AudioSpeaker speaker) { Played.Add(id); }
        }

        /// <summary>
        /// Logs each scenario callback in arrival order; a state reports only its type, such as
        /// "EmotionChange".
        /// </summary>
        private class ScenarioCalls : IScenarioDelegate
        {
            public readonly List<string> Got = new List<string>();
            public void OnTrackStarted(int index, ScenarioTrack track) { Got.Add("started " + index); }
            public void OnTrackComplete(int index, ScenarioTrack track, bool isFinished) { Got.Add("complete " + index + " " + isFinished); }
            public void OnScenarioState(AnimationState state) { Got.Add(state.Type.ToString()); }
            public void ForceFinishAnimations() { Got.Add("finish"); }
        }

        private static void Begin()
        {
            // Clears what an earlier test left in Host before a new folder name is set; the Guid
            // keeps the tests' data paths apart.
            Host.Reset();
            Host.PersistentDataPath = Path.Combine(Path.GetTempPath(), "hub-tests-" + Guid.NewGuid().ToString("N"));
        }

        // A scene's root starts inactive so that every field is set before the scripts awake.
        private static GameObject Root(string name)
        {
            var root = new GameObject(name);
            root.SetActive(false);
            return root;
        }

        internal static GameObject Child(GameObject parent, string name)
        {
            // A child of an inactive root stays inactive until the root is activated, so its
            // scripts wait too.
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            return go;
        }

        internal static T Add<T>(GameObject parent, string name) where T : Component
        {
            return Child(parent, name).AddComponent<T>();
        }

        private static SceneTransition Transition(GameObject root, GaltenorLevel loadOnFadeIn, bool fadeOutOnStart)
        {
            var go = Child(root, "SceneTransition");
            // The renderer is added before the SceneTransition component, next to it on the same
            // object.
            go.AddComponent<MeshRenderer>();
            var transition = go.AddComponent<SceneTransition>();
            // A material built from a null shader only fills the field; the tests never check the
            // art.
            transition.sceneTransitionMaterial = new Material((Shader)null);
            transition.ausFadeIn = Add<AudioSource>(go, "FadeInSound");
            transition.ausFadeOut = Add<AudioSource>(go, "FadeOutSound");
            // The level to load when the fade-in ends, and whether to fade out as the scene
            // starts.
            transition.loadLevelOnFadein = loadOnFadeIn;
            transition.fadeOutOnStart = fadeOutOnStart;
            return transition;
        }

        private static List<string> RecordLevels()
        {
            var loaded = new List<string>();
            Action<string> record = name => loaded.Add(name);
            Host.LevelLoading += record;
            // Kept in a static list so StopRecording can remove the handler; otherwise it would
            // keep recording loads from later tests.
            recorders.Add(record);
            return loaded;
        }

        private static readonly List<Action<string>> recorders = new List<Action<string>>();

        private static void StopRecording()
        {
            foreach (var r in recorders)
            {
                Host.LevelLoading -= r;
            }
            recorders.Clear();
        }

        private static int RunUntil(Func<bool> done, int maxFrames)
        {
            // Runs one frame and then checks, so a condition that is already true still costs one
            // frame and returns 1; it returns -1 if the limit is reached without success.
            for (int i = 1; i <= maxFrames; i++)
            {
                Host.RunFrame();
                if (done())
                {
                    return i;
                }
            }
            return -1;
        }

        #region Title screen

        private static TitleScreenController TitleScreen()
        {
            var root = Root("TitleScreen");
            // The animator and the audio source sit on the root; the images, line and transition
            // are its children.
            var gui = root.AddComponent<GUI_TitleScreen_Animation>();
            root.AddComponent<AudioSource>();
            gui.rendererLine = Add<MeshRenderer>(root, "Line");
            gui.imageLogo = Add<Image>(root, "Logo");
            gui.text = Add<Image>(root, "Text");
            gui.text_text = Add<Image>(root, "TextText");
            gui.headphonesImage = Add<Image>(root, "Headphones");
            // The title transition loads the hub (Prinoza) when its fade-in ends and fades out as
            // the scene starts.
            gui.sceneTransition = Transition(root, GaltenorLevel.Prinoza, true);
            var controller = root.AddComponent<TitleScreenController>();
            controller.guiAnimator = gui;
            // Activation runs every script's Awake only now, with all fields already set.
            root.SetActive(true);
            return controller;
        }

        [Fact]
        public void TheFirstLaunchPlaysTheWholeTitleBeforeLoadingTheHub()
        {
            Begin();
            var loaded = RecordLevels();
            try
            {
                var controller = TitleScreen();
                Host.RunFrame();

                // A click does not cut the first title short.
                Host.MouseButtonsDown.Add(0);
                Host.RunFrames(60 * 10);
                Assert.Empty(loaded);

                // The hub still loads within the next fifteen seconds of frames.
                Assert.True(RunUntil(() => loaded.Contains("Prinoza"), 60 * 15) > 0);
            }
            finally
            {
                StopRecording();
            }
        }

        [Fact]
        public void ALaterLaunchLoadsTheHubOnAClickAfterTheFade()
        {
            Begin();
            // This PlayerPrefs key marks an earlier launch, which puts the controller on the
            // click-to-skip path.
            PlayerPrefs.SetInt("Galtenor.TitleScreenController.AlreadyLaunched", 1);
            var loaded = RecordLevels();
            try
            {
                TitleScreen();
                Host.RunFrames(10);
                Host.MouseButtonsDown.Add(0);
                Host.RunFrame();

                // The fade to black takes the transition's two seconds, then the hub loads.
                Host.RunFrames(60);
                // 60 frames is only half of the two-second fade, so nothing has loaded yet.
                Assert.Empty(loaded);
                Assert.True(RunUntil(() => loaded.Contains("Prinoza"), 120) > 0);
            }
            finally
            {
                StopRecording();
            }
        }

        #endregion

        #region Mia

        private static ScenarioTrack Track(GameObject parent, string name, float length, params AnimationState[] states)
        {
            var track = Add<ScenarioTrack>(parent, name);
            // The clip comes from Resources under "Mia/"; its length is then set through
            // reflection, so the track's timing follows the value passed in.
            var clip = Resources.Load<AudioClip>("Mia/" + name);
            typeof(AudioClip).GetProperty("length").SetValue(clip, length);
            track.Clip = clip;
            foreach (var state in states)
            {
                track.AddState(state);
            }
            return track;
        }

        private static Scenario Scenario(GameObject parent, ScenarioType type, params ScenarioTrack[] tracks)
        {
            var scenario = Add<Scenario>(parent, type.ToString());
            scenario.type = type;
            // TrackList is not public, so reflection fills it; the tracks are then moved under the
            // scenario object.
            typeof(Scenario).GetField("TrackList", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(scenario, tracks.ToList());
            foreach (var track in tracks)
            {
                track.transform.SetParent(scenario.transform);
            }
            return scenario;
        }

        private static AnimationState Emotion(float time, AnimationState.EyesType eyes, AnimationState.ActionType action)
        {
            // An emotion change at the given time on the track, with eyes and action; the tests
            // read them back from the EmotionSwitcher.
            return new AnimationState { Type = AnimationState.StateType.EmotionChange, Time = time, Eyes = eyes, Action = action };
        }

        private static MiaBehaviour Mia(GameObject root, params Scenario[] scenarios)
        {
            var model = Child(root, "Model");
            model.AddComponent<Animator>();
            var emotions = model.AddComponent<EmotionSwitcher>();
            emotions.mia = model;
            emotions.miaEyeMaterial = new Material((Shader)null);
            // Separate colors for idle, hey and sad let a test tell from miaColor which emotion is
            // applied.
            emotions.miaColor_Idle = Color.white;
            emotions.miaColor_Hey = Color.yellow;
            emotions.miaColor_Sad = Color.blue;

            var mia = root.AddComponent<MiaBehaviour>();
            mia.emotionSwitcher = emotions;
            mia.speaker = root.AddComponent<AudioSource>();
            mia.scenarios = scenarios;
            // Set to 1f because the priority test needs its greeting to start when asked.
            mia.GreetingsChance = 1f;
            mia.button = Add<SimpleButton>(root, "Button");
            var help = Add<BlinkUiButton>(root, "HelpButton");
            // The help button gets a canvas group and the Button found on its own object.
            help.canvasGroup = help.gameObject.AddComponent<CanvasGroup>();
            help.uiButton = help.GetComponent<Button>();
            mia.tutorialHelpButton = help;
            return mia;
        }

        [Fact]
        public void MiaPlaysATutorialTrackWithItsTimedEmotionsAndHighlights()
        {
            Begin();
            var root = Root("Mia");
            // A two-second track with an emotion change at 0.5 s and a highlight at 1 s.
            var track = Track(root, "tutorial0", 2f,
                Emotion(0.5f, AnimationState.EyesType.Hey, AnimationState.ActionType.Question),
                new AnimationState { Type = AnimationState.StateType.Highlight, Time = 1f });
            var mia = Mia(root, Scenario(root, ScenarioType.Tutorial, track));
            var emotions = mia.emotionSwitcher;
            root.SetActive(true);
            Host.RunFrame();

            var calls = new ScenarioCalls();
            bool complete = false;
            mia.PlayTutorial(0, calls, () => complete = true);
            Host.RunFrame();
            // One frame after PlayTutorial the speaker holds the track's clip and the delegate has
            // heard "started 0".
            Assert.Same(track.Clip, mia.speaker.clip);
            Assert.Equal(new[] { "started 0" }, calls.Got);

            // 40 frames is about 0.67 s, past the 0.5 s change: Hey eyes, Question action and the
            // Hey color (yellow).
            Host.RunFrames(40);
            Assert.Equal((int)AnimationState.EyesType.Hey, emotions.miaEmotion);
            Assert.Equal((int)AnimationState.ActionType.Question, emotions.miaAnimation);
            Assert.Equal(Color.yellow, emotions.miaColor);
            // 60 more frames is about 1.67 s: the highlight at 1 s has fired but the two-second
            // track is not done.
            Host.RunFrames(60);
            Assert.Equal(new[] { "started 0", "EmotionChange", "Highlight" }, calls.Got);
            Assert.False(complete);

            // The track ends within another second and Mia is then idle.
            Assert.True(RunUntil(() => complete, 60) > 0);
            Assert.Null(mia.CurrentlyPlayingScenario);
        }

        [Fact]
        public void MiasScenariosGiveWayByPriorityAndHerHelpToggles()
        {
            Begin();
            var root = Root("Mia");
            // A three-second greeting, a one-second lesson and one-second help tied to Spaceship
            // and PewPew.
            var greeting = Track(root, "greeting0", 3f, Emotion(0f, AnimationState.EyesType.Sad, AnimationState.ActionType.Sad));
            var lesson = Track(root, "tutorial0", 1f);
            var help = Add<ScenarioTrackContextHelp>(root, "help0");
            help.metagameKind = MetagameKind.Spaceship;
            help.taskKind = CogTaskKind.PewPew;
            var helpClip = Resources.Load<AudioClip>("Mia/help0");
            typeof(AudioClip).GetProperty("length").SetValue(helpClip, 1f);
            help.Clip = helpClip;
            help.AddState(Emotion(0f, AnimationState.EyesType.Hey, AnimationState.ActionType.Interest));
            var mia = Mia(root,
                Scenario(root, ScenarioType.Greetings, greeting),
                Scenario(root, ScenarioType.Tutorial, lesson),
                Scenario(root, ScenarioType.ContextHelp, help));
            var ended = new List<string>();
            mia.TrackCompleted += (track, isFinished) => ended.Add(track.name + " " + isFinished);
            int clicks = 0;
            mia.Click += () => clicks++;
            root.SetActive(true);
            Host.RunFrame();

            // Clicking Mia's button raises her Click event once.
            mia.button.OnCursorClick();
            Assert.Equal(1, clicks);

            // A tutorial cuts a greeting short; a greeting or help asked meanwhile is dropped.
            mia.PlayGreeting();
            Host.RunFrames(5);
            Assert.Equal(ScenarioType.Greetings, mia.CurrentlyPlayingScenario.type);
            // The tutorial cuts the greeting short, which is reported as greeting0 with isFinished
            // false.
            mia.PlayTutorial(0, mia);
            Assert.Equal(new[] { "greeting0 False" }, ended);
            Assert.Equal(ScenarioType.Tutorial, mia.CurrentlyPlayingScenario.type);
            mia.PlayGreeting();
            // While the tutorial plays, asking for help returns null and starts nothing.
            Assert.Null(mia.PlayTaskHelp(MetagameKind.Spaceship, CogTaskKind.PewPew));
            // 70 frames outlasts the one-second lesson, so Mia is idle again.
            Host.RunFrames(70);
            Assert.Null(mia.CurrentlyPlayingScenario);

            // Help for another task finds no track; the task's own help plays to its end.
            Assert.Null(mia.PlayTaskHelp(MetagameKind.Spaceship, CogTaskKind.FireStorm));
            Assert.Same(help, mia.PlayTaskHelp(MetagameKind.Spaceship, CogTaskKind.PewPew));
            Host.RunFrames(70);
            Assert.Equal("help0 True", ended.Last());

            // Asking again while it plays fades it out.
            mia.PlayTaskHelp(MetagameKind.Spaceship, CogTaskKind.PewPew);
            Host.RunFrames(5);
            // A second request while the help plays returns null and starts fading it out; it then
            // ends with isFinished false.
            Assert.Null(mia.PlayTaskHelp(MetagameKind.Spaceship, CogTaskKind.PewPew));
            Assert.True(RunUntil(() => mia.CurrentlyPlayingScenario == null, 60) > 0);
            Assert.Equal("help0 False", ended.Last());
        }

        #endregion

        #region Popups and store

        private static PopupAnimator Popup(GameObject parent, string name)
        {
            var animator = Add<PopupAnimator>(parent, name);
            // The animated panel is a child with its own canvas group; the show and hide
            // animations take half a second.
            animator.popup = Child(animator.gameObject, "Panel").transform;
            animator.popupGroup = animator.popup.gameObject.AddComponent<CanvasGroup>();
            animator.duration = 0.5f;
            return animator;
        }

        [Fact]
        public void TheGameOverPopupShowsTheResultsAndItsExitReturnsToTheFirstLevel()
        {
            Begin();
            var root = Root("Spaceship");
            var audio = root.AddComponent<Audio>();
            var transition = Transition(root, GaltenorLevel.Unidentified, false);

            // The game-over popup is linked to this hub popup; the test never opens it.
            var prinozaPopup = Add<PrinozaPopupController>(root, "PrinozaPopup");
            prinozaPopup.audioProvider = audio;
            prinozaPopup.sceneTransition = transition;
            prinozaPopup.popupAnimator = Popup(root, "PrinozaPopupAnimator");
            prinozaPopup.prinozaButton = Add<SimpleButton>(root, "Prinoza");
            prinozaPopup.exitButton = Add<SimpleButton>(root, "PrinozaExit");
            prinozaPopup.cancelButton = Add<SimpleButton>(root, "PrinozaCancel");

            var popup = Add<GameoverPopupController>(root, "GameOver");
            popup.audioProvider = audio;
            popup.sceneTransition = transition;
            popup.popupAnimator = Popup(root, "GameOverAnimator");
            popup.prinozaPopup = prinozaPopup;
            popup.exitButton = Add<SimpleButton>(root, "Exit");
            popup.restartButton = Add<SimpleButton>(root, "Restart");
            popup.textScore = Add<Text>(root, "Score");
            popup.textMoney = Add<Text>(root, "Money");
            popup.textWaveNumber = Add<Text>(root, "Wave");
            root.SetActive(true);
            Host.RunFrame();

            var loaded = RecordLevels();
            try
            {
                // Score, money and wave number are written to their text fields as plain numbers.
                popup.ShowPopup(1200, 35, 4);
                Assert.Equal("1200", popup.textScore.text);
                Assert.Equal("35", popup.textMoney.text);
                Assert.Equal("4", popup.textWaveNumber.text);

                // The buttons work once the popup has shown.
                popup.exitButton.OnCursorClick();
                // A click in the first frames plays no sound, since the popup has not finished
                // showing yet.
                Host.RunFrames(3);
                Assert.Empty(audio.Played);
                Host.RunFrames(40);
                // The exit goes to the application's first level, or to the hub when none is set.
                var expected = GaltenorApplication.FirstLevel == GaltenorLevel.Unidentified ? GaltenorLevel.Prinoza : GaltenorApplication.FirstLevel;
                popup.exitButton.OnCursorClick();
                Assert.Equal(new[] { "button_click" }, audio.Played);

                // The load must come after more than 60 frames (the transition's fade) and within
                // 150.
                Assert.True(RunUntil(() => loaded.Count > 0, 150) > 60);
                Assert.Equal(expected, GaltenorApplication.LoadedLevel);
            }
            finally
            {
                StopRecording();
            }
        }

        private static StoreItemView StoreItem(GameObject parent, int i)
        {
            var item = Add<StoreItemView>(parent, "Item" + i);
            item.titleTF = Add<Text>(item.gameObject, "Title");
            item.descriptionTF = Add<Text>(item.gameObject, "Description");
            item.priceTF = Add<Text>(item.gameObject, "Price");
            item.iconImage = Add<Image>(item.gameObject, "Icon");
            item.progressImage = Add<Image>(item.gameObject, "Progress");
            item.descriptionPanel = Child(item.gameObject, "DescriptionPanel");
            item.fullPanel = Child(item.gameObject, "FullPanel");
            item.priceContainer = Add<RectTransform>(item.gameObject, "PriceContainer");
            item.buyButton = Add<SimpleButton>(item.gameObject, "Buy");
            item.buyButton.gameObject.AddComponent<Image>();
            return item;
        }

        [Fact]
        public void TheStoreListsTheUpgradesAndBuysOneWithTheGamesMoney()
        {
            Begin();
            new GaltenorEnvironment().SetAsCurrent();
            var manager = GaltenorEnvironment.Current.PurchasesManager;
            // 1000 in game money credited through the Spaceship store, so the store opens with
            // 1000.
            manager.TakeIncome(Galtenor.Metagames.Spaceship.Purchases.SpaceshipPurchasesProvider.StoreTitle, "EnemyShip", new MoneyAmount(1000), null);

            var root = Root("Store");
            var store = root.AddComponent<StoreView>();
            store.titleTF = Add<Text>(root, "Title");
            store.moneyTF = Add<Text>(root, "Money");
            store.backButton = Add<SimpleButton>(root, "Back");
            store.prevButton = Add<SimpleButton>(root, "Prev");
            store.nextButton = Add<SimpleButton>(root, "Next");
            store.moneyPanel = Add<Image>(root, "MoneyPanel");
            store.sceneTransition = Transition(root, GaltenorLevel.Unidentified, false);
            // Five item views for the store to fill with entries.
            store.items = Enumerable.Range(0, 5).Select(i => StoreItem(root, i)).ToArray();
            var audio = root.AddComponent<Audio>();
            root.SetActive(true);
            // The audio provider is set after activation, before the first frame.
            store.SetAudioProvider(audio);
            Host.RunFrame();

            store.Show(MetagameKind.Spaceship);
            Assert.Equal("STARDUST", store.titleTF.text);
            Assert.Equal("1000", store.moneyTF.text);
            var item = store.items[0];
            string before = item.titleTF.text;
            Assert.False(string.IsNullOrEmpty(before));
            // The price shown on the first item, parsed so the test can check the money after
            // buying.
            int price = int.Parse(item.priceTF.text);
            Assert.True(item.buyButton.gameObject.activeSelf);

            item.buyButton.OnCursorClick();
            // Buying takes exactly the price from the manager's currency, and the money text shows
            // the new amount.
            Assert.Equal(1000 - price, manager.GetIngameCurrencyAmount());
            Assert.Equal((1000 - price).ToString(), store.moneyTF.text);
            // The item stays in place with its title unchanged, while its progress bar fills above
            // zero.
            Assert.Equal(before, item.titleTF.text);
            Assert.True(item.progressImage.fillAmount > 0f);
        }

        #endregion

        #region Hall of fame

        [Fact]
        public void TheHallOfFameShowsTheHubsAchievementsAndMarksAFinishedOneRead()
        {
            Begin();
            new GaltenorEnvironment().SetAsCurrent();

            var root = Root("HallOfFame");
            var audio = root.AddComponent<Audio>();
            var gui = root.AddComponent<AchievementsGuiController>();
            gui.quitButton = Add<SimpleButton>(root, "Quit");
            var pending = Resources.Load<Sprite>("HallOfFame/pending");
            var unread = Resources.Load<Sprite>("HallOfFame/unread");
            var read = Resources.Load<Sprite>("HallOfFame/read");
            // One set of backgrounds for small icons: pending, unread and read, each checked by
            // identity below.
            gui.sprites = new[] { new AchievementIconKindSprites { kind = AchievementIconKind.Small, backgroundPending = pending, backgroundUnread = unread, backgroundRead = read } };

            var group = Add<AchievementsGroupController>(root, "PrinozaGroup");
            // The group and its icons use the Prinoza provider tag, so they show the hub's
            // achievements.
            group.providerTag = "Prinoza";
            group.audioProvider = audio;
            var popup = Add<AchievementPopupController>(root, "Popup");
            popup.textTitle = Add<Text>(popup.gameObject, "Title");
            popup.textDescription = Add<Text>(popup.gameObject, "Description");
            popup.textProgress = Add<Text>(popup.gameObject, "Progress");
            popup.imageIcon = Add<Image>(popup.gameObject, "Icon");
            popup.btnClose = Add<SimpleButton>(popup.gameObject, "Close");
            popup.canvasGroup = popup.gameObject.AddComponent<CanvasGroup>();
            group.popup = popup;
            var icons = new Dictionary<string, AchievementIconHolder>();
            foreach (var id in new[] { "Tap_Mia", "Full_Spin" })
            {
                var icon = Add<Image>(group.gameObject, id).gameObject.AddComponent<AchievementIconHolder>();
                icon.achievementId = id;
                icon.providerTag = "Prinoza";
                icon.backgroundImage = icon.GetComponent<Image>();
                icon.iconImage = Add<Image>(icon.gameObject, "Icon");
                icon.newAchiImage = Add<Image>(icon.gameObject, "New");
                // Each icon gets a collider and a SimpleButton; a click on it opens the group's
                // popup.
                icon.gameObject.AddComponent<BoxCollider>();
                icon.button = icon.gameObject.AddComponent<SimpleButton>();
                icons[id] = icon;
            }
            gui.groupControllers = new[] { group };
            root.SetActive(true);
            Host.RunFrame();

            var tapMia = icons["Tap_Mia"];
            // After the first frame both achievements are pending and drawn in the incomplete
            // color.
            Assert.Same(pending, tapMia.backgroundImage.sprite);
            Assert.Equal(gui.iconColorIncomplete, tapMia.iconImage.color);
            Assert.Same(pending, icons["Full_Spin"].backgroundImage.sprite);

            // Tapping Mia in the hub finishes its achievement: unread, with the "new" badge.
            QuestReporter.ReportEvent(Galtenor.Prinoza.Quests.QuestEvent.MiaClick, 1);
            Host.RunFrames(2);
            Assert.Same(unread, tapMia.backgroundImage.sprite);
            Assert.True(tapMia.newAchiImage.enabled);
            Assert.Equal(gui.iconColorComplete, tapMia.iconImage.color);
            Assert.Same(pending, icons["Full_Spin"].backgroundImage.sprite);

            // Opening it shows its progress and, once the popup is in, marks it read.
            tapMia.button.OnCursorClick();
            // The popup's progress text reads "1 / 1" as soon as the icon is clicked.
            Assert.Equal("1 / 1", popup.textProgress.text);
            Host.RunFrames(40);
            // 40 frames lets the popup finish showing, and only then is the achievement marked
            // read on screen and in the quests manager.
            Assert.Same(read, tapMia.backgroundImage.sprite);
            Assert.False(tapMia.newAchiImage.enabled);
            Assert.True(GaltenorEnvironment.Current.QuestsManager.GetQuests(Galtenor.Engine.Quests.QuestKind.Achievement, "Prinoza")
                .Single(q => q.questId == "Tap_Mia").isRead);

            // Hidden and opened again at once (as another group's icon does), the popup stays up.
            popup.Hide();
            Host.RunFrame();
            tapMia.button.OnCursorClick();
            Host.RunFrames(40);
            Assert.True(popup.gameObject.activeSelf);
            Assert.Equal(1f, popup.canvasGroup.alpha);
        }

        #endregion

        #region Buttons, panels and tools

        [Fact]
        public void AMovingButtonThatDisablesItselfStillFiresItsClick()
        {
            Begin();
            var root = Root("Buttons");
            var stay = Add<MovingButton>(root, "Stay");
            var moveOut = Add<MovingButton>(root, "MoveOut");
            // This one moves out and disables itself after a click; the other two keep the default
            // post-click behaviour.
            moveOut.postClickBehavior = MovingButton.PostClickBehavior.MoveOutAndDisable;
            var scaled = Add<MovingButton>(root, "Scaled");
            // The root at 0.5 and the child at 2 test that the move is measured in world units,
            // not local ones.
            root.transform.localScale = Vector3.one * 0.5f;
            scaled.transform.localScale = Vector3.one * 2f;
            root.SetActive(true);
            Host.RunFrame();

            // Pointed at, a button moves moveAmount along moveDirection in world space, whatever
            // its own and its parent's scale.
            scaled.OnCursorOver();
            Host.RunFrames(60);
            // The button starts at the origin, so its world z after 60 frames is the move itself,
            // checked to three decimal places.
            Assert.Equal(-scaled.moveAmount, scaled.transform.position.z, 3);

            var clicked = new List<string>();
            stay.Click += b => clicked.Add("stay");
            moveOut.Click += b => clicked.Add("out");
            // Both clicks fire in order, even the one whose button disables itself, and both
            // buttons end up not interactable.
            stay.OnCursorClick();
            moveOut.OnCursorClick();
            Assert.Equal(new[] { "stay", "out" }, clicked);
            Assert.False(stay.IsInteractable);
            Assert.False(moveOut.IsInteractable);

            // Disabled, they take no second click.
            stay.OnCursorClick();
            Assert.Equal(2, clicked.Count);
        }

        private static HeroesLevelButton LevelButton(GameObject parent, int i)
        {
            var go = Child(parent, "Level" + i);
            go.AddComponent<Image>();
            // The SimpleUiButton is pointed at the Button found on the same object, next to the
            // Image.
            go.AddComponent<SimpleUiButton>().uiButton = go.GetComponent<Button>();
            var button = go.AddComponent<HeroesLevelButton>();
            button.numTextField = Add<Text>(go, "Num");
            button.scoreTextField = Add<Text>(go, "Score");
            button.scorePanel = Add<RectTransform>(go, "ScorePanel");
            return button;
        }

        [Fact]
        public void TheHeroesLevelsPanelHasNoEmptyPageWhenTheLevelsFillItsPagesExactly()
        {
            Begin();
            var root = Root("Prinoza");
            var audio = root.AddComponent<Audio>();
            var levels = root.AddComponent<HeroesLevelManager>();
            // Twelve levels on six buttons fill exactly two pages.
            levels.levels = new HeroesLevelDefinition[12];
            var panelObject = Child(root, "HeroesLevels");
            panelObject.AddComponent<CanvasGroup>();
            var panel = panelObject.AddComponent<HeroesLevelsPanel>();
            panel.levelManagerPrefab = levels;
            panel.levelButtons = Enumerable.Range(0, 6).Select(i => LevelButton(panelObject, i)).ToArray();
            panel.buttonLeft = Add<SimpleUiButton>(panelObject, "Left");
            panel.buttonRight = Add<SimpleUiButton>(panelObject, "Right");
            panel.buttonClose = Add<SimpleUiButton>(panelObject, "Close");
            // One definition for each of the Open, New and Closed button states.
            panel.buttonStates = new[] { HeroesLevelButton.State.Open, HeroesLevelButton.State.New, HeroesLevelButton.State.Closed }
                .Select(s => new HeroesLevelButton.StateDefinition { state = s }).ToArray();
            root.SetActive(true);
            Host.RunFrame();

            panel.Init(new Galtenor.Metagames.Heroes.HeroesDataParser.HeroesMetagameData(), audio);
            panel.Show();
            Host.RunFrames(30);
            // The first page starts at level 1; there is no left arrow but there is a right one.
            Assert.Equal("1", panel.levelButtons[0].numTextField.text);
            Assert.False(panel.buttonLeft.gameObject.activeSelf);
            Assert.True(panel.buttonRight.gameObject.activeSelf);

            // The second page holds levels 7 to 12 and is the last.
            panel.OnSwipeRight();
            Assert.Equal(new[] { "7", "8", "9", "10", "11", "12" }, panel.levelButtons.Select(b => b.numTextField.text));
            Assert.All(panel.levelButtons, b => Assert.True(b.gameObject.activeSelf));
            Assert.False(panel.buttonRight.gameObject.activeSelf);
            // Swiping past the last page leaves the page as it was.
            panel.OnSwipeRight();
            Assert.Equal("7", panel.levelButtons[0].numTextField.text);
            Assert.True(panel.levelButtons[0].gameObject.activeSelf);

            // Turned off with the scene part while it fades out, it still shows next time.
            panel.Hide();
            Host.RunFrames(2);
            root.SetActive(false);
            root.SetActive(true);
            Assert.NotNull(panel.Show());
        }

        [Fact]
        public void APoolsRandomUniqueSubsetComesFromAllItsPrefabs()
        {
            Begin();
            var root = Root("Pool");
            var prefabs = Enumerable.Range(0, 4).Select(i => Child(root, "Prefab" + i).transform).ToArray();
            var pool = Add<PrefabsPool>(root, "Pool");
            pool.prefabs = prefabs;
            root.SetActive(true);
            Host.RunFrame();

            // A fixed seed keeps the 40 draws the same on every run.
            UnityEngine.Random.InitState(7);
            var seen = new HashSet<string>();
            for (int run = 0; run < 40; run++)
            {
                var spawned = new List<Transform>();
                // Each draw takes two distinct prefabs; RecycleAll returns them before the next
                // draw, and over 40 draws all four must appear.
                pool.SpawnRandomNumUnique(2, spawned);
                Assert.Equal(2, spawned.Select(t => t.name).Distinct().Count());
                seen.UnionWith(spawned.Select(t => t.name));
                pool.RecycleAll();
            }
            Assert.Equal(4, seen.Count);
        }

        [Fact]
        public void ARandomSplineRunsFromItsStartThroughEachStepsDestination()
        {
            Begin();
            var container = new GameObject("Drones").transform;
            var start = new Vector3(0f, 1f, 0f);
            var spline = new RandomSpline(container, start, RandomSpline.DefaultParams);

            var first = new Vector3(2f, 3f, 10f);
            spline.AddCurves(first, spline.GenCurvesData(start, first), RandomSpline.CurvesType.Begin);
            // At t = 0 the spline is at its start, and at t = 1 at the first destination.
            AssertNear(start, spline.GetPoint(0f));
            AssertNear(first, spline.GetPoint(1f));

            // The next step replaces the flown curves: it starts where the last one ended.
            var second = new Vector3(-4f, 2f, 14f);
            // A Middle step drops the curves already flown, so t now runs from the first
            // destination to the second.
            spline.AddCurves(second, spline.GenCurvesData(first, second), RandomSpline.CurvesType.Middle);
            AssertNear(first, spline.GetPoint(0f));
            AssertNear(second, spline.GetPoint(1f));
        }

        private static void AssertNear(Vector3 expected, Vector3 actual)
        {
            // Within a thousandth of a world unit; the message shows both vectors.
            Assert.True(Vector3.Distance(expected, actual) < 1e-3f, expected + " != " + actual);
        }

        #endregion
    }
}
