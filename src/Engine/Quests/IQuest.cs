using System.Collections.Generic;
using Galtenor.Engine.Account;

namespace Galtenor.Engine.Quests
{
    /// <summary>
    /// A quest is set up through Init with its user and stored data, then fed events through
    /// ReceiveEvent. Each event answer says whether to ignore it, submit a step, drop a counter or
    /// drop all tasks.
    /// </summary>
    public interface IQuest
    {
        /// <summary>
        /// Called on instantiation with a (unique) id and a list of tasks and the state
        /// </summary>
        void Init(User user, IQuestData questData);

        /// <summary>
        /// Returns QuestID
        /// </summary>
        /// <returns>The identifier (quest ids should be unique)</returns>
        string GetId();

        /// <summary>
        /// Returns whether the tasks are sequential, i.e. must be completed in a certain order,
        ///     or if the sequence is not important and the tasks may be completed separately.
        /// </summary>
        /// <returns>Whether the sequence of task completions is important</returns>
        QuestSequencing GetSequencing();

        /// <summary>
        /// Returns a list of implementation-specific task objects including their state
        /// </summary>
        /// <returns>A list of tasks (unmodifyable)</returns>
        IEnumerable<IQuestTask> GetTasks();

        /// <summary>
        /// Receives events and tries to decide whether this event puts the quest one step forther towards completion.
        /// This method should increment the step count of the specific task if the event was accepted.
        /// </summary>
        /// <param name="eventId">id of the event, e.g. "SPACESHIP_YELLOW_BALL_BUMPED"</param>
        /// <param name="value">event value, e.g. ball speed or force</param>
        QuestEventResult ReceiveEvent(string eventId, double value);
    }
}
