namespace Galtenor.Mia
{
	/// <summary>
	/// A scenario's kind. The values are its priority: a higher one interrupts a lower one. They are
	/// explicit because Unity serializes them.
	/// </summary>
	public enum ScenarioType
	{
		Greetings = 100,
		Reactions = 200,
		ContextHelp = 300,
		Tutorial = 400
	}
}
