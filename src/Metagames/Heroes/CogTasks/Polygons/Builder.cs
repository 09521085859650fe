/*
 * Supplies the Polygons task's runtime pieces: the task kind, an executor wrapping a PolygonsTask
 * taken from the scene, and a SequentialDifficultyAdapter built with the arguments 3, 2 and 1.0.
 */
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.CogTasks.Tools;
using Galtenor.Engine.Metagames;
using UnityEngine;

namespace Galtenor.Metagames.Heroes.CogTasks.Polygons
{
    public class Builder : ICogTaskBuilder
    {
        public CogTaskKind GetKind()
        {
            return CogTaskKind.Polygons;
        }

        public ICogTaskExecutor CreateExecutor()
        {
            // FindObjectOfType only searches objects already loaded, so the PolygonsTask must
            // exist in the scene before this is called.
            var task = GameObject.FindObjectOfType<PolygonsTask>();
            return new Executor(task);
        }

        public ICogTaskDifficultyAdapter CreateDifficultyAdapter()
        {
            return new SequentialDifficultyAdapter(CogTaskKind.Polygons, 3, 2, 1.0);
        }
    }
}
