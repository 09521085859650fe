/*
 * Marks the Hall of Fame audio controller by type and adds nothing to BaseAudioController.
 */
using Galtenor.Engine.Audio;
using Galtenor.Engine.Events;
using UnityEngine;

namespace Galtenor.HallOfFame
{
    public class HallOfFameAudioController : BaseAudioController
    {
    }
}
