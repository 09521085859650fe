/*
 * Turns a difficulty change into a single-shot analytics event: the metagame kind picks the
 * category, the task kind's name forms the action, and the task's level read from the vector forms
 * the label.
 */
using UnityEngine;
using Galtenor.Engine.Metagames;
using Galtenor.Engine.CogTasks;

namespace Galtenor.Analytics {
    public class DifficultyReporter {
        public DifficultyReporter() {
        }
        public void HandleDiffucultyChanged(MetagameKind metagameKind, CogTaskKind cogtaskKind, ParamsVector difficultiesVector) {
            string metagameName;
            switch (metagameKind) {
                case MetagameKind.Spaceship:
                    metagameName = "Stardust";
                    break;
                case MetagameKind.Heroes:
                    metagameName = "Heroes";
                    break;
                // Any other metagame kind is logged as an error and no event is reported.
                default:
                    Debug.LogError("unknown metagame kind");
                    return;
            }

            int dificultyLevel = difficultiesVector.GetDifficultyLevel(cogtaskKind);
            var taskName = cogtaskKind.ToString();
            string catagory = metagameName;
            string action = string.Format("Difficulty.{0}", taskName);
            // The level is zero-padded to at least three digits, so level 7 gives Diff007 and
            // level 1234 gives Diff1234.
            string label = string.Format("Diff{0:000}", dificultyLevel);
            Logger.ReportSingleShotEvent(catagory, action, label);
        }
    }
}
