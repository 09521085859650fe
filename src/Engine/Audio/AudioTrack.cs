/*
 * Tracks the audio controller plays, each an index into its lists: a sound also carries a volume
 * and whether it can pause, music whether it loops.
 */
namespace Galtenor.Engine.Audio
{
    /// <summary>
    /// A track is an index into the controller's SoundsList or MusicList.
    /// </summary>
    public abstract class AudioTrack
    {
        public int Index { get; private set; }

        protected AudioTrack(int index)
        {
            Index = index;
        }
    }

    public class SoundTrack : AudioTrack
    {
        public float Volume { get; private set; }
        public bool IsPausable { get; private set; }

        public SoundTrack(int index, float volume = 1f, bool isPausable = false) : base(index)
        {
            Volume = volume;
            IsPausable = isPausable;
        }

        /// <summary>
        /// Volume is 1 here, as with the other constructor's default.
        /// </summary>
        public SoundTrack(int index, bool isPausable) : this(index, 1f, isPausable) { }
    }

    public class MusicTrack : AudioTrack
    {
        public bool Loop { get; private set; }

        /// <summary>
        /// Without arguments this is the track at index 0, played once.
        /// </summary>
        public MusicTrack(int index = 0, bool loop = false) : base(index)
        {
            Loop = loop;
        }
    }
}
