/*
 * Each achievement gets a state record that pairs the quest object with its database row, one
 * counter row per task and its restored data. ReportEvent moves the counters and completes quests,
 * and it adds each record it touches to a set that Store writes out. The constructor hooks Store
 * to every late frame update. Close unhooks it and then runs it one last time, so changes made
 * before Close are still written. The descriptors that GetQuests returns are the live objects that
 * progress updates change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galtenor.Engine.Tools;
using Galtenor.Localization;
using UnityEngine;

namespace Galtenor.Engine.Quests
{
    /// <summary>
    /// Runs the achievements of every provider in QuestsList for the database's user: restores
    /// their counters and data, feeds them the reported events and stores what changed at the end
    /// of the frame and on Close.
    /// </summary>
    public class QuestsManager
    {
        private const string c_ResourcesPath = "Quests";

        public delegate void QuestCompleteDelegate(QuestKind kind, IQuest quest, QuestDesc desc);

        /// <summary>
        /// tasks and counters are parallel lists: counters[i] is the stored row of tasks[i],
        /// because Restore builds both in the same order.
        /// </summary>
        private class QuestState
        {
            public QuestKind kind;
            public IQuest quest;
            public List<IQuestTask> tasks;
            public List<DbQuestTask> counters;
            public DbQuest dbQuest;
            public QuestData data;
            public QuestDesc desc;
        }

        private readonly Database.Database db;
        private readonly LocaleManager localeManager;
        private readonly LoopExecutor loopExecutor;
        private readonly List<QuestState> quests = new List<QuestState>(64);
        /// <summary>
        /// This is a set, so a quest touched many times in one frame is written only once by Store.
        /// </summary>
        private readonly HashSet<QuestState> changed = new HashSet<QuestState>();

        public event QuestCompleteDelegate QuestComplete;

        public QuestsManager(Database.Database db, LocaleManager localeManager, LoopExecutor loopExecutor)
        {
            this.db = db;
            this.localeManager = localeManager;
            this.loopExecutor = loopExecutor;

            var dbQuests = db.SelectQuests();
            var dbTasks = db.SelectQuestTasks();
            // Only achievements: every provider throws on GetMicroMissions.
            foreach (var provider in QuestsList.AllProviders)
            {
                foreach (var quest in provider.GetAchievements())
                {
                    quests.Add(Restore(QuestKind.Achievement, provider.GetTag(), quest, dbQuests, dbTasks));
                }
            }

            loopExecutor.FrameLateUpdate += Store;
        }

        public void Close()
        {
            loopExecutor.FrameLateUpdate -= Store;
            Store();
        }

        /// <summary>
        /// The event goes to each unfinished quest with an unfinished task on eventId (in a
        /// sequential quest only its first unfinished task listens); the quest's answer then adds
        /// count steps to those tasks, drops their counters or drops all its tasks.
        /// </summary>
        public void ReportEvent(string eventId, double value, int count)
        {
            foreach (var qs in quests)
            {
                if (qs.dbQuest.IsComplete)
                {
                    continue;
                }

                // Indices of the tasks that will take this event.
                var listening = new List<int>();
                for (int i = 0; i < qs.tasks.Count; i++)
                {
                    // Finished tasks never listen. In a sequential quest they are passed over so
                    // the loop can reach the first unfinished one.
                    if (qs.counters[i].Counter >= qs.tasks[i].GetNumStepsTotal())
                    {
                        continue;
                    }
                    if (qs.tasks[i].GetEventId() == eventId)
                    {
                        listening.Add(i);
                    }
                    // Only an unfinished task gets this far, so a sequential quest stops after its
                    // first unfinished task whether or not that task matched.
                    if (qs.quest.GetSequencing() == QuestSequencing.Sequential)
                    {
                        break;
                    }
                }
                if (listening.Count == 0)
                {
                    continue;
                }

                // The quest is asked once, even when several tasks listen, and its answer applies
                // to all of them. Ignore leaves the quest unchanged and does not mark it for
                // storing.
                switch (qs.quest.ReceiveEvent(eventId, value))
                {
                    case QuestEventResult.Ignore:
                        continue;
                    case QuestEventResult.Submit:
                        // Steps are capped at the task's total: a counter of 3, a count of 5 and a
                        // total of 6 give 6.
                        listening.ForEach(i => qs.counters[i].Counter = Math.Min(qs.counters[i].Counter + count, qs.tasks[i].GetNumStepsTotal()));
                        break;
                    case QuestEventResult.DropCounter:
                        listening.ForEach(i => qs.counters[i].Counter = 0);
                        break;
                    case QuestEventResult.DropAllTasks:
                        // Unlike DropCounter, this also resets finished tasks and tasks that were
                        // not listening.
                        qs.counters.ForEach(c => c.Counter = 0);
                        break;
                }
                changed.Add(qs);
                UpdateProgress(qs);

                // With AnyTaskCompletesQuest the progress is that of the leading task, so
                // finishing any one task completes the quest.
                if (qs.desc.numComplete < qs.desc.numTotal)
                {
                    continue;
                }
                qs.dbQuest.IsComplete = qs.desc.isCompleted = true;
                // This is local time, not UTC.
                qs.dbQuest.CompletionTime = DateTime.Now;
                // Listeners get a descriptor that is already marked complete.
                if (QuestComplete != null)
                {
                    QuestComplete(qs.kind, qs.quest, qs.desc);
                }
            }
        }

        public IEnumerable<QuestDesc> GetQuests(QuestKind kind, string providerTag)
        {
            // The filter is lazy and runs when enumerated; the descriptors it yields are the live
            // ones.
            return quests.Where(qs => qs.kind == kind && qs.desc.providerTag == providerTag).Select(qs => qs.desc);
        }

        public string GetQuestDescription(QuestDesc desc)
        {
            // For provider tag A and quest id B the key is Quests.A.B.description. Restore builds
            // the title key the same way, ending in title.
            return localeManager.StringsProvider.GetResource(string.Format("Quests.{0}.{1}.description", desc.providerTag, desc.questId));
        }

        /// <summary>
        /// Only a completed quest can be read: one looked at before then still comes out as new.
        /// </summary>
        public void MarkQuestRead(QuestKind kind, QuestDesc desc)
        {
            // Find returns null when nothing matches, so the descriptor must be one of those that
            // GetQuests returns.
            var qs = quests.Find(q => q.kind == kind && q.desc.providerTag == desc.providerTag && q.desc.questId == desc.questId);
            if (qs.dbQuest.IsComplete)
            {
                qs.dbQuest.IsMarkedRead = qs.desc.isRead = true;
                changed.Add(qs);
            }
        }

        public Sprite LoadIcon(QuestDesc desc)
        {
            return SpriteLoader.LoadIcon(c_ResourcesPath + "/" + desc.providerTag, null, desc.questId);
        }

        private QuestState Restore(QuestKind kind, string providerTag, IQuest quest, IList<DbQuest> dbQuests, IList<DbQuestTask> dbTasks)
        {
            var id = quest.GetId();
            var qs = new QuestState { kind = kind, quest = quest, tasks = quest.GetTasks().ToList(), counters = new List<DbQuestTask>() };
            // A quest with no stored row gets a new row with default fields, which Store passes to
            // UpdateQuest once the quest changes.
            qs.dbQuest = dbQuests.FirstOrDefault(q => q.Kind == kind && q.QuestId == id) ?? new DbQuest { Kind = kind, QuestId = id };
            foreach (var task in qs.tasks)
            {
                var taskId = task.GetId();
                // Counters are matched by kind, quest id and task id. A stored row whose task id
                // none of the quest's tasks has is never loaded.
                qs.counters.Add(dbTasks.FirstOrDefault(t => t.QuestKind == kind && t.QuestId == id && t.TaskId == taskId)
                    ?? new DbQuestTask { QuestKind = kind, QuestId = id, TaskId = taskId });
            }
            var stored = ParamsDict<object>.Deserialize(qs.dbQuest.Data);
            // When Deserialize gives null, the quest starts with empty data.
            qs.data = stored != null ? new QuestData(stored) : new QuestData();
            quest.Init(db.User, qs.data);

            qs.desc = new QuestDesc {
                questId = id,
                providerTag = providerTag,
                title = localeManager.StringsProvider.GetResource(string.Format("Quests.{0}.{1}.title", providerTag, id)),
                isCompleted = qs.dbQuest.IsComplete,
                isRead = qs.dbQuest.IsMarkedRead
            };
            UpdateProgress(qs);
            return qs;
        }

        /// <summary>
        /// Steps done of all tasks, or with AnyTaskCompletesQuest those of the task nearest to its
        /// end; done equals total once the quest is complete.
        /// </summary>
        private static void UpdateProgress(QuestState qs)
        {
            var desc = qs.desc;
            // The descriptor is reused on every update, so its totals are reset before they are
            // summed again.
            desc.numComplete = desc.numTotal = 0;
            for (int i = 0; i < qs.tasks.Count; i++)
            {
                int done = qs.counters[i].Counter, total = qs.tasks[i].GetNumStepsTotal();
                if (qs.quest.GetSequencing() != QuestSequencing.AnyTaskCompletesQuest)
                {
                    desc.numComplete += done;
                    desc.numTotal += total;
                }
                else if (i == 0 || done * desc.numTotal > desc.numComplete * total)
                {
                    desc.numComplete = done;
                    desc.numTotal = total;
                }
            }
        }

        private void Store()
        {
            if (changed.Count == 0)
            {
                return;
            }
            // Every changed quest is written in one transaction. Each write includes the
            // serialized data and every counter of that quest, not only the counters that moved.
            db.RunInTransaction("QuestsManager.Store", () =>
            {
                foreach (var qs in changed)
                {
                    qs.dbQuest.Data = qs.data.Serialize();
                    db.UpdateQuest(qs.dbQuest);
                    qs.counters.ForEach(db.UpdateQuestTask);
                }
            });
            // The set is cleared only after the transaction call returns.
            changed.Clear();
        }
    }
}
