/*
 * Registers the GolemSoul cog task: it reports its kind, wraps the first GolemSoulTask found in
 * the loaded scene in an Executor, and supplies a SequentialDifficultyAdapter for that kind.
 */
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.CogTasks.Tools;
using UnityEngine;

namespace Galtenor.Metagames.Heroes.CogTasks.GolemSoul
{
    public class Builder : ICogTaskBuilder
    {
        public Builder() {}

        public CogTaskKind GetKind()
        {
            return CogTaskKind.GolemSoul;
        }

        public ICogTaskExecutor CreateExecutor()
        {
            GolemSoulTask golemTask = GameObject.FindObjectOfType<GolemSoulTask>();
            return new Executor(golemTask);
        }

        public ICogTaskDifficultyAdapter CreateDifficultyAdapter()
        {
            return new SequentialDifficultyAdapter(CogTaskKind.GolemSoul, 3, 2, 1d);
        }
    }
}
