/*
 * Declares play/stop event kinds and a provider playing audio by id, optionally on a speaker.
 */
namespace Galtenor.Engine.Audio
{
    public enum AudioEventType
    {
        Play,
        Stop,
    }

    public interface IAudioProvider
    {
        void PlayAudio(string id);
        void PlayAudio(string id, AudioSpeaker speaker);
    }
}
