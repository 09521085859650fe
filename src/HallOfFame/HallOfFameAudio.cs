/*
 * Describes Hall of Fame audio play events. A static table maps event ids to tracks: looping music
 * and a button-click sound. GetTrack returns the entry, or null for an unknown id.
 */
using Galtenor.Engine.Audio;
using System.Collections.Generic;
using Galtenor.Engine.Events;

namespace Galtenor.HallOfFame
{
    public class HallOfFameAudio : BaseAudioEvent
    {
        public const string Music = "Galtenor_menu_JG_v02";

        public static readonly Dictionary<string, AudioTrack> Tracks = new Dictionary<string, AudioTrack>
        {
            {Music, new MusicTrack(loop:true)},
            {ButtonClick, new SoundTrack(0, 1.0f, false)},
        };

        /// <summary>
        /// Every event built here is of type Play; speaker may be left null.
        /// </summary>
        public HallOfFameAudio(EventSource source, string eventId, AudioSpeaker speaker = null) : base(source, eventId, AudioEventType.Play)
        {
            Init(eventId, speaker);
        }

        protected override AudioTrack GetTrack(string eventId)
        {
            return Tracks.ContainsKey(eventId) ? Tracks[eventId] : null;
        }
    }
}
