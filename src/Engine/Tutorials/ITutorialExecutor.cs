/*
 * Contract of a tutorial runner that also listens to engine events: it starts from stored settings
 * and callbacks and answers the tutorial state of each task kind.
 */
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.Events;

namespace Galtenor.Engine.Tutorials
{
	public interface ITutorialExecutor : IEventListener
	{
		void Init(TutorialSettingsDict settings, ITutorialExecutionCallbacks callbacks);
		void ResetSettings(TutorialSettingsDict settings);
		void SetTutorialsEnabled(bool enabled);
		TutorialState GetState(CogTaskKind taskKind);
		void Terminate();
		void Close();
	}
}
