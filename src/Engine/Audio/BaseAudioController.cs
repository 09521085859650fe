/*
 * Plays sound effects and music for audio events and tracks each playing sound until it finishes
 * or is stopped. PlaySound takes a sound from the event's speaker, records the event/sound pair
 * and starts playback. Each Update advances every pair by the frame time and drops completed ones,
 * releasing the sound and raising the event's completion. StopSound removes a pair on request,
 * Pause and Resume fade pausable sounds out or in with coroutines, and music plays separately on
 * one AudioSource.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Galtenor.Engine.Audio
{
    public abstract class BaseAudioController : MonoBehaviour
    {
        /// <summary>
        /// Clip table indexed by SoundTrack.Index; an index outside it makes PlaySound do nothing.
        /// </summary>
        [Space(10)] public AudioClip[] SoundsList;

        [Header("Music")]
        public AudioSource MusicSpeaker;
        [Space(10)] public AudioClip[] MusicList;

        /// <summary>
        /// Each event object appears at most once, since PlaySound throws on a repeat.
        /// </summary>
        private readonly FastList<KeyValuePair<BaseAudioEvent, AudioSpeaker.Sound>> playingSounds = new FastList<KeyValuePair<BaseAudioEvent, AudioSpeaker.Sound>>(32);

        [Header("Sounds")]
        public float SoundFadeTime = 0.5f;

        private WaitForEndOfFrame WaitEndFrame;
        /// <summary>
        /// Created once in Awake, so Update passes the same delegate to RemoveAll every frame
        /// instead of converting the method group each time.
        /// </summary>
        private Predicate<KeyValuePair<BaseAudioEvent, AudioSpeaker.Sound>> removeSoundDelegate;

        private void Awake()
        {
            WaitEndFrame = new WaitForEndOfFrame();

            removeSoundDelegate = RemoveSound;
        }

        /// <summary>
        /// Advances the sound by the frame time. On Complete it stops and releases the sound and
        /// raises the event's completion, and returning true removes the pair.
        /// </summary>
        private bool RemoveSound(KeyValuePair<BaseAudioEvent, AudioSpeaker.Sound> kv)
        {
            var result = kv.Value.Update(Time.deltaTime);

            if (result == AudioSpeaker.Sound.UpdateResult.Complete)
            {
                StopSound_int(kv.Key, kv.Value, true);
                return true;
            }
            return false;
        }

        private void Update()
        {
            if (playingSounds.Count > 0)
            {
                playingSounds.RemoveAll(removeSoundDelegate);
            }
        }

        public virtual void Pause()
        {
            // Cancels any fade still running, so a pause that interrupts a resume starts from the
            // track's full volume, not the current one.
            StopAllCoroutines();

            foreach (var kv in playingSounds)
            {
                var sound = kv.Value;
                if (sound.Track.IsPausable)
                {
                    StartCoroutine(FadeSound(sound, true));
                }
            }
        }

        public virtual void Resume()
        {
            StopAllCoroutines();

            foreach (var kv in playingSounds)
            {
                var sound = kv.Value;
                if (sound.Track.IsPausable)
                {
                    StartCoroutine(FadeSound(sound, false));
                }
            }
        }

        public virtual void PlayMusic(MusicTrack track)
        {
            var index = track.Index;
            if (index < 0 || index >= MusicList.Length) return;

            MusicSpeaker.clip = MusicList[index];
            MusicSpeaker.loop = track.Loop;
            MusicSpeaker.Play();
        }

        public virtual void PlaySound(BaseAudioEvent audio)
        {
            var soundTrack = audio.Track as SoundTrack;
            var speaker = audio.Speaker;

            var index = soundTrack.Index;
            if (index < 0 || index >= SoundsList.Length) return;

            var sound = speaker.GetSound();

            // Playing the same event object twice throws instead of starting a second sound.
            foreach (var kv in playingSounds)
            {
                if (kv.Key == audio)
                {
                    throw new Exception("already playing audio : " + audio.EventId);
                }
            }

            playingSounds.Add(new KeyValuePair<BaseAudioEvent, AudioSpeaker.Sound>(audio, sound));

            sound.Play(soundTrack, SoundsList[index]);
        }

        public void StopSound(BaseAudioEvent audio, bool isComplete = true)
        {
            AudioSpeaker.Sound sound = null;

            // Only the first pair for this event is removed: once sound is set, the predicate
            // returns false for the rest.
            playingSounds.RemoveAll(kv =>
            {
                if (sound != null) return false;
                if (kv.Key == audio)
                {
                    sound = kv.Value;
                    return true;
                }
                return false;
            });

            // Nothing happens for an event that is not playing, including one that Update has
            // already removed.
            if (sound == null) return;

            StopSound_int(audio, sound, isComplete);
        }

        private void StopSound_int(BaseAudioEvent audio, AudioSpeaker.Sound sound, bool isComplete)
        {
            sound.Stop();
            audio.Speaker.ReleaseSound(sound);

            // With isComplete false, as used for explicit stop requests, the sound is released
            // without raising Complete.
            if (isComplete )
            {
                audio.OnAudioComplete();
            }
        }

        /// <summary>
        /// A pause ramps the volume from the track volume to 0 over SoundFadeTime, then pauses; a
        /// resume unpauses first and ramps up from 0. With SoundFadeTime 0.5 and 0.1 s frames this
        /// takes five steps, and Mathf.Lerp clamps the last step at the target. With SoundFadeTime
        /// 0 or less the loop is skipped, and a pause happens at once with the volume untouched.
        /// </summary>
        private IEnumerator FadeSound(AudioSpeaker.Sound sound, bool pause = true)
        {
            if (!pause)
                sound.Resume();

            var elapsed = 0f;
            var from = pause ? sound.Track.Volume : 0f;
            var to = pause ? 0f : sound.Track.Volume;

            while (elapsed < SoundFadeTime)
            {
                elapsed += Time.deltaTime;
                sound.Volume = Mathf.Lerp(from, to, elapsed / SoundFadeTime);
                yield return WaitEndFrame;
            }

            if (pause)
                sound.Pause();
        }
    }    
}
