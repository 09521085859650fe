/*
 * Binds the shared audio executor to this scene by returning the first HallOfFameAudioController
 * found, or null when there is none.
 */
using Galtenor.Engine.Audio;
using UnityEngine;

namespace Galtenor.HallOfFame
{
    public class HallOfFameAudioExecutor : BaseAudioExecutor
    {
        protected override BaseAudioController FindController()
        {
            return GameObject.FindObjectOfType<HallOfFameAudioController>();
        }
    }
}
