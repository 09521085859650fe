namespace Galtenor.Engine.Quests
{
    public interface IQuestTask
    {
        string GetId();

        /// <summary>
        /// such as Collision-Green-Ball
        /// </summary>
        /// <returns>The event identifier.</returns>
        string GetEventId();

        /// <summary>
        /// Number of steps needed to finish this task.
        /// </summary>
        int GetNumStepsTotal();
    }
}
