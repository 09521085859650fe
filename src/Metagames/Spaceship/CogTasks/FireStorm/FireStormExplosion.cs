/*
 * Plays an explosion whose parts' start sizes scale linearly with intensity. The intensity is
 * divided by MaxIntensity and clamped to 0..1. For example, with MaxIntensity 0.5 an intensity of
 * 0.25 gives 0.5, so a part sized 1..3 starts at 2. MinStartSize and MaxStartSize are read in
 * parallel with ExplosionParts and must be at least as long.
 */
using Galtenor.Tools;
using UnityEngine;

namespace Galtenor.Metagames.Spaceship.CogTasks.FireStorm
{
    public class FireStormExplosion : MonoBehaviour
    {
        public ParticleSystem ExplosionFX;

        public ParticleSystem[] ExplosionParts;
        public float[] MinStartSize;
        public float[] MaxStartSize;

        public float MaxIntensity = 0.5f;

        public void Explode(float intensity)
        {
            var norm = Mathf.Clamp01(intensity / MaxIntensity);

            for (var i = 0; i < ExplosionParts.Length; i++)
            {
                var min = MinStartSize[i];
                var max = MaxStartSize[i];

                ExplosionParts[i].startSize = min + (max - min)*norm;
            }

            ExplosionFX.Play();
        }

        public void Pause()
        {
            ExplosionFX.TryPause();
        }

        public void Resume()
        {
            ExplosionFX.TryResume();
        }
    }
}
