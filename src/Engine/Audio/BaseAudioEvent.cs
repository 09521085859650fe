/*
 * Audio event that carries its resolved track and speaker to the audio controller and raises
 * Complete when playback ends. Subclasses call Init, which sets Speaker and fills Track through
 * their own GetTrack lookup. The controller calls OnAudioComplete after a played sound finishes.
 */
using System;
using Galtenor.Engine.Events;
using UnityEngine;

namespace Galtenor.Engine.Audio
{
    public abstract class BaseAudioEvent : AudioEvent
    {
        public event Action Complete;

        public AudioTrack Track { get; private set; }
        public AudioSpeaker Speaker { get; private set; }

        public const string ButtonClick = "button_click";

        public const string Achievement = "AchievementSound";

        public const string NoMoney = "NoMoney";

        protected BaseAudioEvent(EventSource source, string eventId, AudioEventType type = AudioEventType.Play) : base(source, eventId, type) { }

        /// <summary>
        /// Until a subclass calls this, Track and Speaker stay null.
        /// </summary>
        protected void Init(string eventId, AudioSpeaker speaker = null)
        {
            Speaker = speaker;
            Track = GetTrack(eventId);
        }

        protected abstract AudioTrack GetTrack(string eventId);

        public void OnAudioComplete()
        {
            if (Complete != null) Complete();
        }
    }
}
