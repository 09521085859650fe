/*
 * A quest that submits the first event it receives for a given user id and ignores later events
 * for that id, for as long as this object lives.
 */
using Galtenor.Engine.Database;
using Galtenor.Engine.Quests;
using System.Collections.Generic;

namespace Galtenor.CommonQuests
{
	/// <summary>
	/// Simple quest that will tick once per session.
	/// </summary>
	public class OncePerSessionQuest : SimpleQuest 
	{
		/// <summary>
		/// Held in memory only, so the set starts empty for each new quest instance.
		/// </summary>
		private HashSet<int> sessionsSet = new HashSet<int>();

		public OncePerSessionQuest(string id, QuestSequencing sequencing, System.Collections.Generic.IEnumerable<IQuestTask> tasks) 
			: base(id, sequencing, tasks)
		{
		}

		public override QuestEventResult ReceiveEvent(string eventId, double value)
		{
			if (!sessionsSet.Contains(User.Id))
			{
				sessionsSet.Add(User.Id);
				return QuestEventResult.Submit;
			}
			return QuestEventResult.Ignore;
		}
	}
}
