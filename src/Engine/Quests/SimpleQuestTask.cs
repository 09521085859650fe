/*
 * A plain quest task holding an id, the event id it listens for and a total step count, which
 * defaults to 1. Each IQuestTask getter returns the matching settable property.
 */
namespace Galtenor.Engine.Quests
{
    public class SimpleQuestTask : IQuestTask
    {
        public SimpleQuestTask(string taskId, string eventId, int steps = 1)
        {
            Id = taskId;
            EventId = eventId;
            Steps = steps;
        }

        public string Id { get; set; }

        public string EventId { get; set; }

        public int Steps { get; set; }

        #region Implementation of IQuestTask

        public string GetId()
        {
            return Id;
        }

        public string GetEventId()
        {
            return EventId;
        }

        public int GetNumStepsTotal()
        {
            return Steps;
        }

        #endregion
    }
}
