namespace Galtenor.Engine.Quests
{
    /// <summary>
    /// What the hall of fame and the badge show of one quest.
    /// </summary>
    public class QuestDesc
    {
        public string questId;
        public string providerTag;
        public string title;
        public bool isCompleted;
        public bool isRead;
        public int numComplete;
        public int numTotal;
    }
}
