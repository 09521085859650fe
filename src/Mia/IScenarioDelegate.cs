namespace Galtenor.Mia
{
	/// <summary>
	/// Hears a playing scenario: its track starting and ending, its timed states, and a forced finish.
	/// </summary>
	public interface IScenarioDelegate
	{
		void OnTrackStarted(int index, ScenarioTrack track);
		void OnTrackComplete(int index, ScenarioTrack track, bool isFinished);
		void OnScenarioState(ScenarioTrack.AnimationState state);
		void ForceFinishAnimations();
	}
}
