/*
 * Maps one row of the "quest_tasks" table, which keeps a Counter per task. Quest kind, quest id
 * and task id form a unique composite index.
 */
using SQLite4Unity3d;

namespace Galtenor.Engine.Quests
{
    [Table("quest_tasks")]
    public class DbQuestTask
    {
        [Indexed(Name = "quest_tasks_Kind_Id_TaskId", Order = 1, Unique = true)]
        public QuestKind QuestKind { get; set; }

        [Indexed(Name = "quest_tasks_Kind_Id_TaskId", Order = 2, Unique = true)]
        public string QuestId { get; set; }

        [Indexed(Name = "quest_tasks_Kind_Id_TaskId", Order = 3, Unique = true)]
        public string TaskId { get; set; }

        public int Counter { get; set; }
    }
}
