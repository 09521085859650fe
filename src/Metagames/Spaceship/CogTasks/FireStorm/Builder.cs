/*
 * Registers the FireStorm cog task kind. It supplies an executor bound to a FireStormTask found in
 * the loaded scene, and a sequential difficulty adapter for this kind.
 */
using Galtenor.Engine.CogTasks;

namespace Galtenor.Metagames.Spaceship.CogTasks.FireStorm
{
    public class Builder : ICogTaskBuilder
    {
        public CogTaskKind GetKind()
        {
            return CogTaskKind.FireStorm;
        }

        public ICogTaskExecutor CreateExecutor()
        {
            var task = UnityEngine.Object.FindObjectOfType<FireStormTask>();
            return new Executor(task);
        }

        public ICogTaskDifficultyAdapter CreateDifficultyAdapter()
        {
            return new Engine.CogTasks.Tools.SequentialDifficultyAdapter(CogTaskKind.FireStorm, 3, 2, 0.5);
        }
    }
}
