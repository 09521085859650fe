using Galtenor.Engine.Audio;
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.Tutorials;

namespace Galtenor.Metagames.Heroes
{
	/// <summary>
	/// What the scene's controller asks of the metagame executor.
	/// </summary>
	public interface IHeroesExecutorCommands
	{
		void PlayAudio(AudioEvent e);
		void ShowTutorial(TutorialEvent e);
		TutorialState GetTutorialState(CogTaskKind taskKind);
		void RunCogTask(CogTaskKind kind);
		HeroesDataParser GetDataParser();
		HeroesLaunchParams GetLaunchParams();
	}
}
