/*
 * Describes one tutorial step: the track to play and whether it repeats, its type, its CogTaskKind
 * and what ends it.
 */
using Galtenor.Engine.CogTasks;

namespace Galtenor.Engine {
    namespace Tutorials {
        public struct TutorialStep {
            public enum StepType {
                Default,
                Single,
                Final
            }

            public enum StepEndType {
                WaitTrack,
                WaitAction,
                WaitClick
            }

            public int TrackIndex;
            public StepType Type;
            public StepEndType EndType;
            public CogTaskKind TaskKind;
            public bool TrackRepeat;

            /// <summary>
            /// True when the step ends on player input, a click or an action; false for WaitTrack.
            /// </summary>
            public bool IsWaitsInput { get { return this.EndType == StepEndType.WaitAction || this.EndType == StepEndType.WaitClick; } }
        }
    }
}
