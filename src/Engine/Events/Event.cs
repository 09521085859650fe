/*
 * Pairs an event source with an identifier that must be non-null and at least three characters
 * long; the source is not checked.
 */
using System;

namespace Galtenor.Engine.Events
{
    public class Event
    {
        private EventSource source;
        private string eventId;

        public Event(EventSource source, string eventId)
        {
            if (eventId == null)
            {
                throw new ArgumentNullException("eventId");
            }

            // Identifiers that are too short are rejected with an ArgumentNullException as well,
            // and the condition text is its argument.
            if (eventId.Length < 3)
            {
                throw new ArgumentNullException("eventId.Length < 3");
            }

            this.eventId = eventId;
            this.source = source;
        }

        public EventSource Source
        {
            get { return source; }
        }

        public string EventId
        {
            get { return eventId; }
        }
    }
}
