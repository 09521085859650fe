namespace Galtenor.Engine.Tutorials
{
	/// <summary>
	/// Stored in the settings as its number, so the values must stay as they are.
	/// </summary>
	public enum TutorialState
	{
		NotStarted = 0,
		Started = 1,
		Finished = 2
	}
}
