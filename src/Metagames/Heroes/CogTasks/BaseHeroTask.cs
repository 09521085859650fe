using Galtenor.Engine.CogTasks;
using UnityEngine;

namespace Galtenor.Metagames.Heroes.CogTasks
{
    /// <summary>
    /// Base class for hero tasks.
    /// </summary>
    public abstract class BaseHeroTask : BaseTask
    {
        /// <summary>
        /// These overrides only call the base, so subclasses can extend begin and end.
        /// </summary>
        public override void BeginTask()
        {
            base.BeginTask();
        }

        public override void EndTask(bool wasTerminated)
        {
            base.EndTask(wasTerminated);
        }

        /// <summary>
        /// Returns final position of hero - used for tutotial rays.
        /// </summary>
        /// <returns></returns>
        public abstract Vector3 GetFinalPosition();
    }
}
