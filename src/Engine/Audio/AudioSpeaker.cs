/*
 * Pools Sound wrappers around AudioSource components on this game object. Sources already attached
 * are pooled in Awake, GetSound takes one from the pool or adds a new configured source, and
 * ReleaseSound returns it. allSounds keeps every wrapper ever made so GetIsPlaying can check them
 * all. Each Sound tracks elapsed time from the deltas passed to its Update and reports completion
 * when that reaches the clip length.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace Galtenor.Engine.Audio
{
	public class AudioSpeaker : MonoBehaviour
	{
		private readonly System.Collections.Generic.Stack<Sound> Pool = new System.Collections.Generic.Stack<Sound>();
		private readonly System.Collections.Generic.FastList<Sound> allSounds = new System.Collections.Generic.FastList<Sound>(4);

		public int SourceCount;

		[Range(0f, 1f)]
		public float SpatialBlend;

		public AudioMixerGroup Output;

		private void Awake()
		{
			var sources = gameObject.GetComponents<AudioSource>();
			foreach (var source in sources)
			{
				var sound = new Sound(source);
				Pool.Push(sound);
				allSounds.Add(sound);
			}
		}

		public Sound GetSound()
		{
			if (Pool.Count > 0)
			{
				return Pool.Pop();
			}

			// Only sources added here get SpatialBlend and Output; sources that were already
			// attached keep their own settings.
			var source = gameObject.AddComponent<AudioSource>();
			source.spatialBlend = SpatialBlend;
			source.outputAudioMixerGroup = Output;

			var newSound = new Sound(source);
			allSounds.Add(newSound);
			return newSound;
		}

		public void ReleaseSound(Sound sound)
		{
			// The Contains check keeps a sound from entering the pool twice, which would let two
			// callers receive the same source.
			if (!Pool.Contains(sound))
				Pool.Push(sound);
		}

		public bool GetIsPlaying()
		{
			foreach (var sound in allSounds)
				if (sound.IsPlaying)
					return true;
			return false;
		}

		public class Sound
		{
			public enum UpdateResult
			{
				Playing,
				Paused,
				Complete
			}

			private AudioSource Source;

			public SoundTrack Track { get; private set; }

			private float Timer;
			private float Length;

			public float Volume
			{
				get { return Source.volume; }
				set { Source.volume = value; }
			}

			private bool IsPaused;

			private bool isPlaying;

			public bool IsPlaying
			{
				get { return isPlaying;}
			}

			public Sound(AudioSource source)
			{
				Source = source;
				// Turning off playOnAwake keeps the source silent until Play is called.
				Source.playOnAwake = false;
				isPlaying = false;
			}

			public void Play(SoundTrack track, AudioClip clip)
			{
				Timer = 0;
				Track = track;
				Length = clip.length;
				Source.volume = Track.Volume;
				Source.clip = clip;
				Source.Play();
				IsPaused = false;
				isPlaying = true;
			}

			public void Pause()
			{
				IsPaused = true;
				Source.Pause();
			}

			public void Resume()
			{
				IsPaused = false;
				Source.UnPause();
			}

			public void Stop()
			{
				isPlaying = false;
				Source.Stop();
			}

			/// <summary>
			/// Paused time is not counted. Complete does not stop the source or clear isPlaying, so
			/// IsPlaying stays true until Stop is called.
			/// </summary>
			public UpdateResult Update(float delta)
			{
				if (IsPaused)
					return UpdateResult.Paused;

				Timer += delta;
				if (Timer >= Length)
					return UpdateResult.Complete;
				return UpdateResult.Playing;
			}
		}
	}
}
