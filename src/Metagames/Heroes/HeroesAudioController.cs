/*
 * Ducks the Heroes mix while Mia speaks by switching mixer snapshots on her track events.
 */
using Galtenor.Engine.Audio;
using Galtenor.Mia;
using UnityEngine;
using UnityEngine.Audio;

namespace Galtenor.Metagames.Heroes
{
    public class HeroesAudioController : BaseAudioController
    {
        [Space(10)]
        public MiaBehaviour mia;

        [Header("Snapshots")]
        public AudioMixerSnapshot defaultSnapshot;
        public AudioMixerSnapshot speechInFrontSnapshot;
        public float transitionTime;

        void Start()
        {
            // Both handlers are added in Start, so mia and both snapshots must be assigned before
            // then; each transition takes transitionTime seconds.
            mia.TrackStarted += track => speechInFrontSnapshot.TransitionTo(transitionTime);
            mia.TrackCompleted += (track, isFinished) => defaultSnapshot.TransitionTo(transitionTime);
        }
    }
}
