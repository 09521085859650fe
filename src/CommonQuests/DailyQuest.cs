using Galtenor.Engine.Database;
using Galtenor.Engine.Quests;
using System;

namespace Galtenor.CommonQuests
{
	/// <summary>
	/// Tick once per day. If day has missed, start over.
	/// </summary>
	public class DailyQuest : SimpleQuest
	{
		private const string key_LastLaunchDate = "last_launch_date";

		public DailyQuest(string id, QuestSequencing sequencing, System.Collections.Generic.IEnumerable<IQuestTask> tasks)
			: base(id, sequencing, tasks)
		{
		}

		public DailyQuest(string id, QuestSequencing sequencing, params IQuestTask[] tasks)
			: base(id, sequencing, tasks)
		{
		}

		public override QuestEventResult ReceiveEvent(string eventId, double value)
		{
			DateTime? lastLaunchDate = null;
			// The stored value is DateTime ticks, read back as local time.
			if (Data.ContainsKey(key_LastLaunchDate))
				lastLaunchDate = new DateTime((long)Data[key_LastLaunchDate], DateTimeKind.Local);

			var currentTime = DateTime.Now;

			if (lastLaunchDate != null)
			{
				var ll = lastLaunchDate.Value;
				var dayDiff = (currentTime.Date - ll.Date).TotalDays;
				// Within one calendar day, a second event on the same calendar day is ignored and one on
				// the next day advances the streak.
				if (dayDiff <= 1.0)
				{
					if (ll.Date == currentTime.Date)
					{
						return QuestEventResult.Ignore;
					}

					Data[key_LastLaunchDate] = currentTime.Ticks;
					return QuestEventResult.Submit;
				}
				
				// The day has passed
				Data.Remove(key_LastLaunchDate);
				return QuestEventResult.DropCounter;
			}

			Data[key_LastLaunchDate] = currentTime.Ticks;
			return QuestEventResult.Submit;
		}
	}
}
