namespace Galtenor.Engine.Quests
{
    /// <summary>
    /// The state a quest keeps between events, stored as JSON in DbQuest.Data.
    /// </summary>
    public class QuestData : Tools.ParamsDict<object>, IQuestData
    {
        public QuestData() : base() { }
        public QuestData(Tools.ParamsDict<object> sourceDict) : base(sourceDict) { }
    }
}
