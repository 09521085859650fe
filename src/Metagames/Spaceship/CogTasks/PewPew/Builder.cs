/*
 * Registers the PewPew task: its kind, an executor bound to the PewPewTask found in the scene, and
 * a sequential difficulty adapter built with 3, 2 and 4/5.
 */
using System;
using Galtenor.Engine;
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.CogTasks.Tools;
using UnityEngine;

namespace Galtenor.Metagames.Spaceship.CogTasks.PewPew
{
    public class Builder : ICogTaskBuilder
    {
        public CogTaskKind GetKind()
        {
            return CogTaskKind.PewPew;
        }

        public ICogTaskExecutor CreateExecutor()
        {
            var task = UnityEngine.Object.FindObjectOfType<PewPewTask>();
            return new Executor(task);
        }

        public ICogTaskDifficultyAdapter CreateDifficultyAdapter()
        {
            return new SequentialDifficultyAdapter(CogTaskKind.PewPew, 3, 2, 4.0 / 5.0);
        }
    }
}
