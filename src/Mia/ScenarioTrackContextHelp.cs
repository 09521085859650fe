/*
 * Scenario track tagged with a metagame and task kind for lookup.
 */
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.Metagames;

namespace Galtenor.Mia {
	public class ScenarioTrackContextHelp : ScenarioTrack {

		public MetagameKind metagameKind;

		public CogTaskKind taskKind;

	}
}
