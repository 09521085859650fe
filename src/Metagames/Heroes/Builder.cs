/*
 * Reports the Heroes kind and builds its metagame, tutorial and audio executors and its data
 * parser.
 */
using Galtenor.Engine.Audio;
using Galtenor.Engine.Metagames;
using Galtenor.Engine.Tutorials;

namespace Galtenor.Metagames.Heroes {
	public class Builder : IMetagameBuilder {

		public MetagameKind GetKind() {
			return MetagameKind.Heroes;
		}

		/// <summary>
		/// Each call returns a separate new executor; nothing is cached.
		/// </summary>
		public IMetagameExecutor CreateMetagameExecutor() {
			return new Executor();
		}

		public ITutorialExecutor CreateTutoralExecutor() {
			return new HeroesTutorialExecutor();
		}

		public IAudioExecutor CreateAudioExecutor() {
			return new HeroesAudioExecutor();
		}

        public IMetagameDataParser CreateDataParser() {
            return new HeroesDataParser();
        }
    }
}
