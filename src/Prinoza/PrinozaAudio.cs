/*
 * Audio event for this scene that is always of the Play type; its ids resolve to tracks through
 * the shared static Tracks table, and GetTrack returns null instead of throwing for an id missing
 * from the table.
 */
using System.Collections.Generic;

using Galtenor.Engine.Audio;
using Galtenor.Engine.Events;

namespace Galtenor.Prinoza;


public class PrinozaAudio : BaseAudioEvent
{
    public const string Music = "Galtenor_menu_JG_v02";

    public const string SpaceshipPortal = "spaceship_portal_activation";

    public PrinozaAudio(EventSource source, string eventId, AudioSpeaker speaker = null) :
        base(source, eventId, AudioEventType.Play)
    {
        Init(eventId, speaker);
    }

    public static readonly Dictionary<string, AudioTrack> Tracks = new()
    {
        { Music,           new MusicTrack(0, true) },
        { ButtonClick,     new SoundTrack(1, 1 ) },
        { Achievement,     new SoundTrack(2, 1 ) },
        { SpaceshipPortal, new SoundTrack(0, 1 ) },
        { NoMoney,         new SoundTrack(3, 1 ) },
    };

    protected override AudioTrack GetTrack(string eventId)
    {
        return Tracks.ContainsKey(eventId) ?
            Tracks[eventId] : null;
    }
}
