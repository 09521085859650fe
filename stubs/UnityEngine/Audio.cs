// Stand-in for UnityEngine's audio (AudioSource, AudioClip, AudioListener, UnityEngine.Audio mixers): data holders, nothing is played.
using System;

namespace UnityEngine
{
    public enum FFTWindow
    {
        Hamming
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float time { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        public void Play()
        {
        }

        public void Stop()
        {
        }

        public void Pause()
        {
        }

        public void UnPause()
        {
        }

        public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            // Zeros of any length; Unity wants a power of two, 64 to 8192.
            Array.Clear(samples, 0, samples.Length);
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }

    public class AudioMixerSnapshot : Object
    {
        public void TransitionTo(float timeToReach)
        {
        }
    }
}
