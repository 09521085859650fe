using Galtenor.Engine.Events;

namespace Galtenor.Engine.Audio
{
    /// <summary>
    /// Event routed to the audio executor; Type tells it to play or to stop the event's track.
    /// </summary>
    public class AudioEvent : Event
    {
        public AudioEventType Type { get; set; }

        public AudioEvent(EventSource source, string eventId, AudioEventType type = AudioEventType.Play) : base(source, eventId)
        {
            Type = type;
        }
    }
}
