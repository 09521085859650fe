/*
 * Hands the base executor the scene's HeroesAudioController, found by type search; null if absent.
 */
using Galtenor.Engine.Audio;
using UnityEngine;

namespace Galtenor.Metagames.Heroes
{
    public class HeroesAudioExecutor : BaseAudioExecutor
    {
        protected override BaseAudioController FindController()
        {
            return Object.FindObjectOfType<HeroesAudioController>();
        }
    }
}
