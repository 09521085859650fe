/*
 * A per-kind factory that creates a cog task's executor and difficulty adapter.
 */
namespace Galtenor.Engine.CogTasks
{
    public interface ICogTaskBuilder
    {
        CogTaskKind GetKind();

        ICogTaskExecutor CreateExecutor();

        ICogTaskDifficultyAdapter CreateDifficultyAdapter();
    }
}
