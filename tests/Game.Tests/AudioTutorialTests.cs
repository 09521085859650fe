using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Galtenor.Engine.Account;
using Galtenor.Engine.Audio;
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.Database;
using Galtenor.Engine.Events;
using Galtenor.Engine.Metagames;
using Galtenor.Engine.Tools;
using Galtenor.Engine.Tutorials;
using Galtenor.Metagames.Heroes;
using Galtenor.Mia;
using Galtenor.Prinoza;
using Galtenor.Tools;
using Galtenor.UI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Audio as the hub joins it (PrinozaAudioExecutor finds the scene's PrinozaAudioController and
    // routes PrinozaAudio events to it), and tutorials as a metagame joins them
    // (TutorialExecutionManager over the user's database, driving the Heroes tutorial executor,
    // whose click steps listen to InputController).
    public class AudioTutorialTests
    {
        /// <summary>
        /// Holds what BuildHubAudio wires, so a test can reach the controller's clip lists, the
        /// speaker whose AudioSource receives a sound, and the executor that events are sent to.
        /// </summary>
        private class HubAudio
        {
            public PrinozaAudioController Controller;
            public AudioSpeaker Speaker;
            public PrinozaAudioExecutor Executor;
        }

        /// <summary>
        /// Run is called only once the controller and its clip lists are in the scene, since the
        /// executor is to route events to that controller.
        /// </summary>
        private static HubAudio BuildHubAudio()
        {
            Host.Reset();
            var go = new GameObject("Audio");
            var controller = go.AddComponent<PrinozaAudioController>();
            // Four distinct clips let a test tell by reference which index a sound maps to:
            // ButtonClick plays SoundsList[1] and NoMoney plays SoundsList[3], so fewer than four
            // entries would break the second test.
            controller.SoundsList = new[] { new AudioClip(), new AudioClip(), new AudioClip(), new AudioClip() };
            controller.MusicList = new[] { new AudioClip() };
            controller.MusicSpeaker = go.AddComponent<AudioSource>();
            var audio = new HubAudio
            {
                Controller = controller,
                Speaker = new GameObject("Speaker").AddComponent<AudioSpeaker>(),
                Executor = new PrinozaAudioExecutor()
            };
            audio.Executor.Run();
            return audio;
        }

        [Fact]
        public void AnAudioEventPlaysItsTrackFromTheScenesListsAndCompletesWhenTheClipEnds()
        {
            HubAudio audio = BuildHubAudio();
            var click = new PrinozaAudio(EventSource.Prinoza, PrinozaAudio.ButtonClick, audio.Speaker);
            int completed = 0;
            click.Complete += () => completed++;
            audio.Executor.OnEventReceived(click);

            AudioSource source = audio.Speaker.GetComponent<AudioSource>();
            Assert.Same(audio.Controller.SoundsList[1], source.clip);
            // The event does not complete while it is being handled; Complete fires only after a
            // frame has run and the clip has ended.
            Assert.Equal(0, completed);
            Host.RunFrame();
            Assert.Equal(1, completed);

            // A music event carries no speaker: it plays on the controller's own MusicSpeaker, set
            // to loop.
            audio.Executor.OnEventReceived(new PrinozaAudio(EventSource.Prinoza, PrinozaAudio.Music));
            Assert.Same(audio.Controller.MusicList[0], audio.Controller.MusicSpeaker.clip);
            Assert.True(audio.Controller.MusicSpeaker.loop);
        }

        [Fact]
        public void AStopEventSilencesTheSoundWithoutCompletingItAndFreesItsSource()
        {
            HubAudio audio = BuildHubAudio();
            var portal = new PrinozaAudio(EventSource.Prinoza, PrinozaAudio.SpaceshipPortal, audio.Speaker);
            int completed = 0;
            portal.Complete += () => completed++;
            audio.Executor.OnEventReceived(portal);
            // A cog task stops its sound by turning the same event into a stop.
            portal.Type = AudioEventType.Stop;
            audio.Executor.OnEventReceived(portal);
            Host.RunFrame();
            // Still zero after a frame: a stopped sound never raises Complete.
            Assert.Equal(0, completed);

            // The freed source plays the next sound; none is added.
            audio.Executor.OnEventReceived(new PrinozaAudio(EventSource.Prinoza, PrinozaAudio.NoMoney, audio.Speaker));
            // A single source shows that the stopped source was reused for NoMoney rather than a
            // second AudioSource being added to the speaker.
            AudioSource[] sources = audio.Speaker.gameObject.GetComponents<AudioSource>();
            Assert.Single(sources);
            Assert.Same(audio.Controller.SoundsList[3], sources[0].clip);
        }

        // The Heroes tutorial scene: its controller, the ring marker and Mia with a tutorial
        // scenario whose tracks are silent clips.
        private static void BuildHeroesTutorialScene(bool withController = true)
        {
            BuildTutorialScene<HeroesTutorialController>(withController);
        }

        /// <summary>
        /// The camera is always built; with withController false the method returns right after it,
        /// giving a scene that has no tutorial. Each object stays inactive while its fields are set
        /// and is activated afterwards, so that in Unity's order its components' Awake runs with
        /// those fields already in place.
        /// </summary>
        private static void BuildTutorialScene<T>(bool withController = true) where T : Galtenor.Tutorial.BaseTutorialController
        {
            new GameObject("Camera").AddComponent<Camera>();
            if (!withController)
            {
                return;
            }

            var scenarioObject = new GameObject("TutorialScenario");
            scenarioObject.SetActive(false);
            var scenario = scenarioObject.AddComponent<Scenario>();
            scenario.type = ScenarioType.Tutorial;
            var track = scenarioObject.AddComponent<ScenarioTrack>();
            track.Clip = new AudioClip();
            var tracks = new List<ScenarioTrack>();
            // The list holds the same track 25 times, so every index from 0 to 24 resolves to a
            // silent clip.
            for (int i = 0; i < 25; i++)
            {
                tracks.Add(track);
            }
            // The track list is serialized in the scene.
            typeof(Scenario).GetField("TrackList", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(scenario, tracks);
            scenarioObject.SetActive(true);

            // The Emotions object is never activated; it only carries the EmotionSwitcher that Mia
            // is given.
            var emotions = new GameObject("Emotions");
            emotions.SetActive(false);

            var miaObject = new GameObject("Mia");
            miaObject.SetActive(false);
            var mia = miaObject.AddComponent<MiaBehaviour>();
            mia.scenarios = new[] { scenario };
            mia.speaker = miaObject.AddComponent<AudioSource>();
            mia.emotionSwitcher = emotions.AddComponent<EmotionSwitcher>();
            mia.button = new GameObject("MiaButton").AddComponent<SimpleButton>();
            var helpObject = new GameObject("TutorialHelp");
            helpObject.SetActive(false);
            mia.tutorialHelpButton = helpObject.AddComponent<BlinkUiButton>();
            mia.tutorialHelpButton.canvasGroup = helpObject.AddComponent<CanvasGroup>();
            helpObject.SetActive(true);
            miaObject.SetActive(true);

            var tutorialObject = new GameObject("Tutorial");
            tutorialObject.SetActive(false);
            var controller = tutorialObject.AddComponent<T>();
            controller.Mia = mia;
            controller.ringGenerator = tutorialObject.AddComponent<RingMarkerGenerator>();
            tutorialObject.SetActive(true);
        }

        /// <summary>
        /// Each call points PersistentDataPath at a new folder named by a GUID, so a user created
        /// here never sees databases from other tests or earlier runs.
        /// </summary>
        private static User NewUser()
        {
            Host.Reset();
            Host.PersistentDataPath = Path.Combine(Path.GetTempPath(), "AudioTutorialTests-" + System.Guid.NewGuid().ToString("N"));
            return Database.CreateNewUser();
        }

        /// <summary>
        /// The executor is handed back so a test can ask it for a task's tutorial state after the
        /// manager has run.
        /// </summary>
        private static TutorialExecutionManager RunHeroesTutorials(Account account, out HeroesTutorialExecutor executor)
        {
            executor = new HeroesTutorialExecutor();
            var manager = new TutorialExecutionManager(account, MetagameKind.Heroes, executor);
            manager.Run();
            return manager;
        }

        /// <summary>
        /// The list is returned at once and keeps growing as later frames fire the step's
        /// callbacks, so callers check it only after RunFrames or Tap.
        /// </summary>
        private static List<string> Show(TutorialExecutionManager manager, string stepId)
        {
            var seen = new List<string>();
            var step = new HeroesTutorial(EventSource.Metagame, stepId);
            step.Start += () => seen.Add("start");
            step.Waiting += () => seen.Add("waiting");
            step.Complete += () => seen.Add("complete");
            manager.OnEventReceived(step);
            return seen;
        }

        /// <summary>
        /// The release is queued before the frame runs, so the click step's InputController
        /// listener sees it during that frame.
        /// </summary>
        private static void Tap()
        {
            Host.ButtonsUp.Add("Tap");
            Host.RunFrame();
        }

        [Fact]
        public void AClickFinishesAClickStepAndTheUserKeepsItFinished()
        {
            User user = NewUser();
            var loop = new LoopExecutor();
            var account = new Account(null, user, loop);
            BuildHeroesTutorialScene();
            HeroesTutorialExecutor executor;
            TutorialExecutionManager manager = RunHeroesTutorials(account, out executor);
            var pauses = new List<string>();
            manager.Start += () => pauses.Add("pause");
            manager.Finish += () => pauses.Add("resume");

            List<string> seen = Show(manager, HeroesTutorial.Heroes001Intro);
            // After three frames the step has started and reached Waiting, and the manager has
            // raised Start once.
            Host.RunFrames(3);
            Assert.Equal(new[] { "start", "waiting" }, seen);
            Assert.Equal(new[] { "pause" }, pauses);

            Tap();
            Assert.Equal(new[] { "start", "waiting", "complete" }, seen);
            Assert.Equal(new[] { "pause", "resume" }, pauses);
            // A second tap after completion adds nothing: the step stays at three callbacks.
            Tap();
            Assert.Equal(3, seen.Count);

            // Another session of the same user: the step is read back finished, so it is skipped.
            account.Logout();
            Host.Reset();
            BuildHeroesTutorialScene();
            account = new Account(null, Database.CreateOrGetUser(user.Id), loop);
            manager = RunHeroesTutorials(account, out executor);
            // The entry under the step id holds that step's state, and the entry under the
            // metagame's name holds the whole tutorial's state, which is still Started because
            // other steps remain.
            Assert.Equal(TutorialState.Finished, TutorialExecutionManager.GetState(manager.Settings.Get(HeroesTutorial.Heroes001Intro)));
            Assert.Equal(TutorialState.Started, TutorialExecutionManager.GetState(manager.Settings.Get(MetagameKind.Heroes.ToString())));
            Assert.Equal(new[] { "complete" }, Show(manager, HeroesTutorial.Heroes001Intro));
            // Heroes004Intro has not been finished, so it starts, and no frames are run after it.
            Assert.Equal(new[] { "start" }, Show(manager, HeroesTutorial.Heroes004Intro));
            account.Logout();
        }

        [Fact]
        public void StepsCompleteAtOnceWhenTutorialsAreOffOrTheSceneHasNoTutorial()
        {
            User user = NewUser();
            var loop = new LoopExecutor();
            var account = new Account(null, user, loop);
            BuildHeroesTutorialScene();
            HeroesTutorialExecutor executor;
            TutorialExecutionManager manager = RunHeroesTutorials(account, out executor);
            manager.SetTutorialsEnabled(false);
            Assert.False(manager.GetIsTutorialsEnabled());
            // With tutorials off, the step raises only Complete, with no Start or Waiting.
            Assert.Equal(new[] { "complete" }, Show(manager, HeroesTutorial.Heroes001Intro));
            // The game asks the executor whether a task's tutorial is still to be shown.
            Assert.Equal(TutorialState.Finished, executor.GetState(CogTaskKind.Constellation));

            // Turning them off is kept for the user.
            account.Logout();
            // No Host.Reset here: the same scene is reused, and only the setting is read back from
            // the user's database.
            account = new Account(null, Database.CreateOrGetUser(user.Id), loop);
            manager = RunHeroesTutorials(account, out executor);
            Assert.False(manager.GetIsTutorialsEnabled());
            Assert.Equal(new[] { "complete" }, Show(manager, HeroesTutorial.Heroes001Intro));
            // Turned on and off again in one session, they stay off.
            manager.SetTutorialsEnabled(true);
            manager.SetTutorialsEnabled(false);
            account.Logout();
            account = new Account(null, Database.CreateOrGetUser(user.Id), loop);
            Assert.False(RunHeroesTutorials(account, out executor).GetIsTutorialsEnabled());
            account.Logout();

            // Tutorials on, but the scene has no tutorial controller.
            user = NewUser();
            account = new Account(null, user, new LoopExecutor());
            BuildHeroesTutorialScene(withController: false);
            manager = RunHeroesTutorials(account, out executor);
            Assert.True(manager.GetIsTutorialsEnabled());
            // Tutorials are on, yet with no controller in the scene the step completes at once.
            Assert.Equal(new[] { "complete" }, Show(manager, HeroesTutorial.Heroes001Intro));
            account.Logout();
        }

        [Fact]
        public void AStepOfATaskThatIsNotItsFinalOneIsSkippedOnlyForTheRestOfTheSession()
        {
            User user = NewUser();
            var loop = new LoopExecutor();
            var account = new Account(null, user, loop);
            BuildHeroesTutorialScene();
            HeroesTutorialExecutor executor;
            TutorialExecutionManager manager = RunHeroesTutorials(account, out executor);
            List<string> seen = Show(manager, HeroesTutorial.Constellation001AboutTask);
            Host.RunFrames(3);
            Tap();
            Assert.Equal(new[] { "start", "waiting", "complete" }, seen);
            // In the same session, showing the step again gives only Complete.
            Assert.Equal(new[] { "complete" }, Show(manager, HeroesTutorial.Constellation001AboutTask));
            // The task's state stays Started, because Constellation001AboutTask is not its final
            // step.
            Assert.Equal(TutorialState.Started, executor.GetState(CogTaskKind.Constellation));

            account.Logout();
            Host.Reset();
            BuildHeroesTutorialScene();
            account = new Account(null, Database.CreateOrGetUser(user.Id), loop);
            manager = RunHeroesTutorials(account, out executor);
            // In the new session the step is not skipped: it starts again.
            Assert.Equal(new[] { "start" }, Show(manager, HeroesTutorial.Constellation001AboutTask));
            account.Logout();
        }

        // What a metagame's executor hands back once its whole tutorial is done.
        private static void StoreFinished(Account account, MetagameKind kind)
        {
            // The state is stored as its integer written in decimal, the form from which the
            // manager reads it back.
            var finished = new TutorialSettingsDict { IsTutorialsEnabled = true };
            finished.Set(kind.ToString(), ((int)TutorialState.Finished).ToString("D"));
            // No executor is given: this manager is only used to merge the settings into the
            // user's stored ones, and Run is never called on it.
            new TutorialExecutionManager(account, kind, null).UpdateSettings(finished);
        }

        private static TutorialExecutionManager RunHub(Account account)
        {
            // The hub's tutorial runs under MetagameKind.Unknown with the Prinoza executor.
            var hub = new TutorialExecutionManager(account, MetagameKind.Unknown, new PrinozaTutorialExecutor());
            hub.Run();
            return hub;
        }

        [Fact]
        public void TutorialsTurnOffForTheUserOnlyOnceTheHubAndBothMetagamesAreFinished()
        {
            User user = NewUser();
            var loop = new LoopExecutor();
            var account = new Account(null, user, loop);
            // The hub needs a scene that holds a PrinozaTutorialController.
            BuildTutorialScene<PrinozaTutorialController>();
            StoreFinished(account, MetagameKind.Spaceship);
            StoreFinished(account, MetagameKind.Heroes);
            TutorialExecutionManager hub = RunHub(account);
            hub.CheckCompletion();
            // Both metagames are finished but the hub is not, so tutorials stay on.
            Assert.True(hub.GetIsTutorialsEnabled());

            // The Unknown entry is the hub's own state; once it is finished as well,
            // CheckCompletion turns tutorials off.
            StoreFinished(account, MetagameKind.Unknown);
            hub = RunHub(account);
            hub.CheckCompletion();
            Assert.False(hub.GetIsTutorialsEnabled());

            account.Logout();
            account = new Account(null, Database.CreateOrGetUser(user.Id), loop);
            // A manager for another kind, without an executor, reads the off setting back from the
            // user.
            Assert.False(new TutorialExecutionManager(account, MetagameKind.Heroes, null).GetIsTutorialsEnabled());
            account.Logout();
        }
    }
}
