/*
 * Maps a level number to its parameter vector, over GetNumLevels levels.
 */
namespace Galtenor.Engine.CogTasks
{
    public interface ICogTaskDifficultyTable
    {
        int GetNumLevels();

        ParamsVector GetParamsForLevel(int level);
    }
}
