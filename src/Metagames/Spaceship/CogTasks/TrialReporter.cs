/*
 * Sends trial-start and trial-finish events to the injected dispatcher. Both methods are marked
 * Conditional("GALTENOR_RESEARCH_V1"), so calls to them are compiled out unless that symbol is
 * defined.
 */
using System.Diagnostics;

using Galtenor.Engine.Events;
using Galtenor.Engine.Reporting;

namespace Galtenor.Metagames.Spaceship.CogTasks
{
	public class TrialReporter
	{
		private readonly IEventDispatcher eventDispatcher;

		public TrialReporter(IEventDispatcher eventDispatcher)
		{
			this.eventDispatcher = eventDispatcher;
		}

		[Conditional("GALTENOR_RESEARCH_V1")]
		public void StartTrial()
		{
			eventDispatcher.DispatchEvent(new TrialStartedEvent());
		}

		[Conditional("GALTENOR_RESEARCH_V1")]
		public void EndTrial(int shotsFired, int shotsMissed, string customData = null)
		{
			eventDispatcher.DispatchEvent(new TrialFinishedEvent(shotsFired, shotsMissed, customData));
		}
	}
}
