/*
 * Implements IQuest with a fixed id, a sequencing mode and a task list. The constructor copies the
 * task list, so later changes to the caller's sequence have no effect. Init stores the user and
 * quest data, and subclasses read them through protected properties. The default ReceiveEvent
 * accepts every event, and subclasses override it to change that.
 */
using System.Collections.Generic;
using Galtenor.Engine.Account;

namespace Galtenor.Engine.Quests
{
    /// <summary>
    /// This class is a `final` (i.e. should not be inherited from), 
    /// while allows overriding for specific behaviour changes.
    /// </summary>
    public class SimpleQuest : IQuest
    {
        public SimpleQuest(string id, QuestSequencing sequencing, IEnumerable<IQuestTask> tasks)
        {
            Id = id;
            Sequencing = sequencing;

            var taskList = new List<IQuestTask>();
            taskList.AddRange(tasks);
            Tasks = taskList;
        }

        /// <summary>
        /// The cast sends the array to the IEnumerable constructor instead of resolving back to
        /// this params overload.
        /// </summary>
        public SimpleQuest(string id, QuestSequencing sequencing, params IQuestTask[] tasks)
            : this(id, sequencing, (IEnumerable<IQuestTask>)tasks)
        {
        }

        protected IList<IQuestTask> Tasks { get; private set; }

        protected string Id { get; private set; }

        protected QuestSequencing Sequencing { get; private set; }

        protected IQuestData Data { get; private set; }

        protected User User { get; private set; }

        #region Overridden behavior

        public virtual void Init(User user, IQuestData questData)
        {
            User = user;
            Data = questData;
        }

        public virtual QuestEventResult ReceiveEvent(string eventId, double value)
        {
            // The default answers Submit for any event id and value.
            return QuestEventResult.Submit;
        }

        #endregion

        #region Implementation of IQuest

        public IEnumerable<IQuestTask> GetTasks()
        {
            return Tasks;
        }

        public QuestSequencing GetSequencing()
        {
            return Sequencing;
        }

        public string GetId()
        {
            return Id;
        }

        #endregion
    }
}
