/*
 * Adds nothing to BaseAudioController; SpaceshipAudioExecutor searches the scene for this concrete
 * type.
 */
using Galtenor.Engine.Audio;

namespace Galtenor.Metagames.Spaceship
{
    public class SpaceshipAudioController : BaseAudioController
    {
    }
}
