namespace Galtenor.Engine.Tutorials
{
	/// <summary>
	/// How a tutorial executor reports a step's start and end and hands back its settings to store.
	/// </summary>
	public interface ITutorialExecutionCallbacks
	{
		void Started();
		void Finished();
		void UpdateSettings(TutorialSettingsDict settings);
	}
}
