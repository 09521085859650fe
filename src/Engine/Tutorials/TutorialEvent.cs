/*
 * Declares a tutorial event type that only forwards its constructor arguments to the base Event.
 */
using Galtenor.Engine.Events;

namespace Galtenor.Engine.Tutorials
{
	public class TutorialEvent : Event
	{
		public TutorialEvent(EventSource source, string eventId) : base(source, eventId)
		{
		}
	}
}
