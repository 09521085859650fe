/*
 * Registers the laser drones task with the engine. It reports the task kind and wraps the scene's
 * DroneTask in an Executor; FindObjectOfType returns the first active one, or null if there is
 * none. It also supplies a sequential difficulty adapter.
 */
using UnityEngine;
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.CogTasks.Tools;

namespace Galtenor.Metagames.Spaceship.CogTasks.Drones
{
    public class Builder : ICogTaskBuilder
    {
        public CogTaskKind GetKind()
        {
            return CogTaskKind.LaserDrones;
        }

        public ICogTaskExecutor CreateExecutor()
        {
            var droneTask = GameObject.FindObjectOfType<DroneTask>();
            return new Executor(droneTask);
        }

        public ICogTaskDifficultyAdapter CreateDifficultyAdapter()
        {
            return new SequentialDifficultyAdapter(CogTaskKind.LaserDrones,
                3, // continueFailNum
                2, // continueSuccessNum
                1d);// thresholdScoreStep
        }
    }
}
