/*
 * Empty subclass, used as the type that PrinozaAudioExecutor searches the scene for.
 */
using Galtenor.Engine.Audio;

namespace Galtenor.Prinoza;


public class PrinozaAudioController : BaseAudioController
{
}
