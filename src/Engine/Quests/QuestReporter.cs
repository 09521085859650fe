using Galtenor.Engine;

namespace Galtenor
{
    /// <summary>
    /// Sends a quest event to the current environment's quests; with no current environment it is
    /// dropped. count is the number of steps the event stands for.
    /// </summary>
    public static class QuestReporter
    {
        public static void ReportEvent(string eventId, double value = 1, int count = 1)
        {
            var env = GaltenorEnvironment.Current;
            if (env != null)
            {
                env.QuestsManager.ReportEvent(eventId, value, count);
            }
        }
    }
}
