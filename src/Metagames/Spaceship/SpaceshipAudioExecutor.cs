/*
 * Finds its controller by searching the scene for the first active SpaceshipAudioController, and
 * gets null when there is none.
 */
using Galtenor.Engine.Audio;
using UnityEngine;

namespace Galtenor.Metagames.Spaceship
{
    public class SpaceshipAudioExecutor : BaseAudioExecutor
    {
        protected override BaseAudioController FindController()
        {
            return UnityEngine.Object.FindObjectOfType<SpaceshipAudioController>();
        }
    }
}
