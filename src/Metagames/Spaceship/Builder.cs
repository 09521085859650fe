/*
 * Supplies the spaceship metagame's parts to the engine. It reports its kind and hands out new
 * executor and parser instances for gameplay, tutorials and audio.
 */
using Galtenor.Engine.Audio;
using Galtenor.Engine.Metagames;
using Galtenor.Engine.Tutorials;
using UnityEngine;

namespace Galtenor.Metagames.Spaceship {
  public class Builder : IMetagameBuilder {
    public MetagameKind GetKind() {
      return MetagameKind.Spaceship;
    }

    /// <summary>
    /// Each Create call returns a fresh instance.
    /// </summary>
    public IMetagameExecutor CreateMetagameExecutor() { return new Executor(); }
    public ITutorialExecutor CreateTutoralExecutor() { return new TutorialsExecutor(); }
    public IAudioExecutor CreateAudioExecutor() { return new SpaceshipAudioExecutor(); }
    public IMetagameDataParser CreateDataParser() { return new SpaceshipDataParser(); }
  }
}
