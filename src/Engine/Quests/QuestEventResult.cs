/*
 * Possible outcomes of a quest handling an event; Ignore is 0.
 */
namespace Galtenor.Engine.Quests
{
    public enum QuestEventResult
    {
        Ignore = 0,
        Submit,
        DropCounter,
        DropAllTasks
    }
}
