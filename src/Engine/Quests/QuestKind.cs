/*
 * Enums for quest category, how task order counts toward completion, and whether a task stat is a
 * check or a number.
 */
namespace Galtenor.Engine.Quests
{
    public enum QuestKind
    {
        Unknown = 0,
        Achievement,
        MicroMission,
    }

    public enum QuestSequencing
    {
        Unknown = 0,
        NotImportant,
        Sequential,
        AnyTaskCompletesQuest,
    }

    public enum QuestTaskStatsType
    {
        Check = 0,
        Number,
    }
}
