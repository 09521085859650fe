/*
 * Maps one quest's stored state to the "quests" table. Kind and QuestId together form a unique
 * composite index, so each quest id is stored once per kind.
 */
using SQLite4Unity3d;
using System;

namespace Galtenor.Engine.Quests
{
    [Table("quests")]
    public class DbQuest
    {
        [Indexed(Name = "quests_Id_Kind", Order = 1, Unique = true)]
        public QuestKind Kind { get; set; }

        [Indexed(Name = "quests_Id_Kind", Order = 2, Unique = true)]
        public string QuestId { get; set; }

        public bool IsComplete { get; set; }

        public DateTime CompletionTime { get; set; }

        public string Data { get; set; }

        public bool IsShown { get; set; }

        public bool IsMarkedRead { get; set; }
    }
}
