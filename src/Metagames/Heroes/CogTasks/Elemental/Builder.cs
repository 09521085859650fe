/*
 * Supplies the Elemental cog task: each executor wraps the first ElementalTask found in the loaded
 * scene, and difficulty is adapted by a SequentialDifficultyAdapter built with fixed arguments.
 */
using UnityEngine;
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.CogTasks.Tools;

namespace Galtenor.Metagames.Heroes.CogTasks.Elemental {
    public class Builder : ICogTaskBuilder {
        public Builder() {
        }
        public CogTaskKind GetKind() {
            return CogTaskKind.Elemental;
        }
        public ICogTaskExecutor CreateExecutor() {
            var task = Object.FindObjectOfType<ElementalTask>();
            return new Executor(task);
        }
        public ICogTaskDifficultyAdapter CreateDifficultyAdapter() {
            return new SequentialDifficultyAdapter(CogTaskKind.Elemental, 3, 2, 1.0);
        }
    }
}
