using Galtenor.Engine.Database;
using Galtenor.Engine.Quests;

namespace Galtenor.CommonQuests
{
	/// <summary>
	/// Quest that can be completed only from continuous events
	/// </summary>
	public class BreakableQuest : SimpleQuest
	{
		public BreakableQuest(string id, QuestSequencing sequencing, System.Collections.Generic.IEnumerable<IQuestTask> tasks) 
			: base(id, sequencing, tasks)
		{
		}

		/// <summary>
		/// A negative value breaks the streak and drops every task; other values go to the base
		/// quest.
		/// </summary>
		public override QuestEventResult ReceiveEvent(string eventId, double value)
		{
			if (value < 0.0)
				return QuestEventResult.DropAllTasks;
			
			return base.ReceiveEvent(eventId, value);
		}
	}
}
