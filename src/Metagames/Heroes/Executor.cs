/*
 * Connects the Heroes metagame scene to the engine's metagame host. The host calls Init, which
 * stores its services and publishes this object as the static instance. It then calls Load, which
 * switches to the Heroes level if needed. The scene's HeroesController then calls LevelLoaded to
 * attach itself and report loading complete. After that, host calls such as Run, Pause, events and
 * cog-task results go to the controller, and the controller's requests go back through the host's
 * services.
 */
using Galtenor.Engine;
using Galtenor.Engine.Loader;
using Galtenor.Engine.Events;
using Event = Galtenor.Engine.Events.Event;
using Galtenor.Engine.Metagames;
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.Audio;
using Galtenor.Engine.Tutorials;
using UnityEngine;
using Galtenor.Mia;

namespace Galtenor.Metagames.Heroes
{
	public class Executor : IHeroesExecutorCommands, IEventListener, IMetagameExecutor
	{
		/// <summary>
		/// Returns null when no executor has been initialised, or after Close, so the controller
		/// gets no command interface in that case.
		/// </summary>
		public static IHeroesExecutorCommands LevelLoaded(HeroesController controller)
		{
			if (s_Instance != null)
			{
				s_Instance.DidLoad(controller);
				return s_Instance;
			}

			return null;
		}

		/// <summary>
		/// Loading is reported complete here rather than in Load, because the controller only
		/// exists once the level scene has loaded.
		/// </summary>
		private void DidLoad(HeroesController controller)
		{
			this.controller = controller;
			loadingCallbacks.LoadingComplete();
		}

		public void RunCogTask(CogTaskKind kind)
		{
			cogTasksManager.Launch(kind, this);
		}

		public void TerminateCogTask()
		{
			cogTasksManager.TerminateSafe();
		}

		public void Victory()
		{
			executionCallbacks.Finished();
		}

		public void PlayAudio(AudioEvent e)
		{
			eventDispatcher.DispatchEvent(e);
		}

		public void ShowTutorial(Galtenor.Engine.Tutorials.TutorialEvent e)
		{
			eventDispatcher.DispatchEvent(e);
		}

		public TutorialState GetTutorialState(CogTaskKind taskKind)
		{
			return tutorials.GetState(taskKind);
		}

		public void SelfPause()
		{
			executionCallbacks.Pause();
		}

		public void SelfResume()
		{
			executionCallbacks.Resume();
		}

		public HeroesDataParser GetDataParser()
		{
			// The as cast yields null when the host supplied a parser of another type;
			// GetLaunchParams behaves the same way for its parameters.
			return dataParser as HeroesDataParser;
		}

		public HeroesLaunchParams GetLaunchParams()
		{
			return launchParams as HeroesLaunchParams;
		}

		#region implements IMetagameExecutor

		public void Init(
			IEventDispatcher eventDispatcher,
			CogTasksManager cogTasksManager,
			ITutorialExecutor tutorials,
			IMetagameDataParser dataParser,
			object launchParams,
			IMetagameExecutionCallbacks executionCallbacks)
		{
			s_Instance = this;
			this.tutorials = tutorials;
			this.dataParser = dataParser;
			this.launchParams = launchParams;
			this.eventDispatcher = eventDispatcher;
			this.cogTasksManager = cogTasksManager;
			this.executionCallbacks = executionCallbacks;
		}

		public void OnCogTaskFinished(CogTaskKind kind, double score)
		{
			controller.OnCogTaskFinished(kind, score);
		}

		public void OnCogTaskSessionLogged(CogTaskSession session)
		{
		}

		/// <summary>
		/// Only mia reactions and hero spawn events reach the controller; other event types are
		/// ignored.
		/// </summary>
		public void OnEventReceived(Event evt)
		{
			if ((evt as BaseMiaReaction) != null)
				controller.PlayMiaReaction(evt as BaseMiaReaction);
			else if ((evt as HeroSpawnEvent) != null)
				controller.PlayHeroSpawnFx((evt as HeroSpawnEvent).TaskFinalPosition);
		}

		public bool Load(ILoadingCallbacks loadingCallbacks)
		{
			this.loadingCallbacks = loadingCallbacks;

			loadingCallbacks.LoadingBegun(false);

			// Records the prior level before replacing it; when Heroes is already loaded, nothing
			// is loaded here.
			if (GaltenorApplication.LoadedLevel != GaltenorLevel.Heroes)
			{
				levelBeforeStart = GaltenorApplication.LoadedLevel;
				GaltenorApplication.LoadLevel(GaltenorLevel.Heroes);
			}

			return true;
		}

		public void Run()
		{
			// Run, Pause, Resume and Terminate all use controller, which stays null until
			// LevelLoaded has run.
			controller.Run();
		}

		public void Pause()
		{
			controller.SetMetagameEnabled(false);
		}

		public void Resume()
		{
			controller.SetMetagameEnabled(true);
		}

		public void Terminate()
		{
			// The running cog task is stopped before the game itself is torn down.
			cogTasksManager.TerminateSafe();
			controller.TerminateGame();
		}

		public void Close()
		{
			// Clearing the static instance makes later LevelLoaded calls return null until the
			// next Init.
			s_Instance = null;
			controller = null;
		}

		#endregion

		private static Executor s_Instance;
		private HeroesController controller;

		private ITutorialExecutor tutorials;
		private IMetagameDataParser dataParser;
		private CogTasksManager cogTasksManager;
		private IEventDispatcher eventDispatcher;

		private ILoadingCallbacks loadingCallbacks;
		private IMetagameExecutionCallbacks executionCallbacks;

		private object launchParams;

		private GaltenorLevel levelBeforeStart = GaltenorLevel.Unidentified;
	}
}
