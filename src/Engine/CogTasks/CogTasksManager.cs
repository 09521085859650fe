/*
 * Runs at most one cog task at a time. The constructor registers each builder from
 * CogTaskBuilders.All by kind and asks the database to preload sessions. Launch builds an
 * executor, a difficulty adapter and a CogTaskExecutionManager for a kind, then runs it. The
 * current fields stay set until the execution manager reports finish or termination;
 * ResetExecution then clears them so another Launch can proceed. Events are passed on only while a
 * manager exists.
 */
using System;
using System.Collections.Generic;

using Galtenor.Engine.Events;
using Galtenor.Engine.Metagames;


namespace Galtenor.Engine.CogTasks
{

	public class CogTasksManager : IEventListener
	{
		#region fields

		private Account.Account account;
		private IEventDispatcher eventDispatcher;

		/// <summary>
		/// One builder per kind; Dictionary.Add throws when a second builder arrives for the same
		/// kind.
		/// </summary>
		private Dictionary<CogTaskKind, ICogTaskBuilder> cogTaskBuilders = new Dictionary<CogTaskKind, ICogTaskBuilder>();

		private CogTaskKind currentKind = CogTaskKind.Unknown;
		private ICogTaskExecutor currentExecutor = null;
		private ICogTaskDifficultyAdapter currentDifficultyAdapter = null;
		private CogTaskExecutionManager currentExecManager = null;
        private IMetagameExecutor metagameExecutor = null;

		#endregion

		#region constructor
		
		public CogTasksManager(Account.Account account, IEventDispatcher eventDispatcher)
		{
			this.eventDispatcher = eventDispatcher;
			this.account = account;

			RegisterBuilders();


		}

		#endregion

		public CogTaskExecutionManager GetCurrentExecutionManager()
		{
			return currentExecManager;
		}

        /// <summary>
        /// Throws if any current field is still set. The execution manager receives the requested
        /// kind, while currentKind comes from the builder. If Run refuses to start, the fields are
        /// cleared before throwing so the next Launch is not blocked.
        /// </summary>
        public void Launch(CogTaskKind kind, IMetagameExecutor metagameExecutor)
		{
			if (currentKind      != CogTaskKind.Unknown ||
				currentExecutor   != null ||
				currentDifficultyAdapter != null ||
				currentExecManager != null)
			{
				throw new InvalidOperationException("current cogtask is not finished");
			}

			ICogTaskBuilder builder;
			if (cogTaskBuilders == null || !cogTaskBuilders.TryGetValue(kind, out builder))
			{
				throw new Exception("unknown or unregistered CogTaskKind");
			}

            this.metagameExecutor = metagameExecutor;

			currentExecutor = builder.CreateExecutor();
			currentDifficultyAdapter = builder.CreateDifficultyAdapter();
			currentKind = builder.GetKind();
				
			if (currentKind == CogTaskKind.Unknown ||
				currentExecutor == null || currentDifficultyAdapter == null)
			{
				throw new InvalidOperationException("ICogTaskBuilder did not provide necessary implementations");
			}

			currentExecManager = new CogTaskExecutionManager(account, eventDispatcher, kind, 
				metagameExecutor,
				currentExecutor, currentDifficultyAdapter,
				OnCogTaskFinished, OnCogTaskSessionLogged);

			if (!currentExecManager.Run())
			{
				ResetExecution();
				throw new Exception(string.Format("Failed to run cog task {0}", kind.ToString()));
			}
		}

		private void OnCogTaskSessionLogged(CogTaskSession session)
		{
			metagameExecutor.OnCogTaskSessionLogged(session);
		}

		/// <summary>
		/// The execution manager calls this before metagameExecutor.OnCogTaskFinished, so a new
		/// Launch from there already passes its checks.
		/// </summary>
		private void OnCogTaskFinished(CogTaskKind kind, double score)
		{
			ResetExecution();
		}

		/// <summary>
		/// Strict form: throws when no task is active or when it is already Terminated.
		/// </summary>
		public void Terminate(bool shouldAccountResults)
		{
			if (currentKind      == CogTaskKind.Unknown ||
				currentExecutor   == null ||
				currentDifficultyAdapter == null ||
				currentExecManager == null)
			{
				throw new InvalidOperationException("current cogtask is not started");
			}

			if (currentExecManager.GetState() == CogTaskExecutionManager.State.Terminated)
			{
				throw new InvalidOperationException("cogtask is already terminated");
			}

			currentExecManager.Terminate(shouldAccountResults, OnCogTaskTerminated);
		}

		/// <summary>
		/// Runs from Terminate_int after the state becomes Terminated, so Close is accepted.
		/// </summary>
		private void OnCogTaskTerminated()
		{
			currentExecManager.Close();
			ResetExecution();
		}


		/// <summary>
		/// Non-throwing form: returns false when no task is active or it is already Terminated;
		/// otherwise returns the manager's Terminate result.
		/// </summary>
		public bool TerminateSafe(bool shouldAccountResults = false)
		{
			if (currentKind      != CogTaskKind.Unknown &&
			    currentExecutor   != null &&
			    currentExecManager != null &&
                currentExecManager.GetState() != CogTaskExecutionManager.State.Terminated)
			{
				return currentExecManager.Terminate(shouldAccountResults, OnCogTaskTerminated);
			}

			return false;
		}

		public void AddCogTaskBuilder(ICogTaskBuilder builder)
		{
			CogTaskKind kind = builder.GetKind();
			cogTaskBuilders.Add(kind, builder);
		}

		/// <summary>
		/// Creates a separate difficulty adapter per builder only to read how many past sessions it
		/// needs, then passes that kind-to-count map to PreloadCogtaskSessions. A repeated kind
		/// throws in either Add.
		/// </summary>
		private void RegisterBuilders()
		{
            Dictionary<CogTaskKind, int> toBeChecked = new Dictionary<CogTaskKind, int>();

			foreach (ICogTaskBuilder builder in CogTaskBuilders.All)
			{
				AddCogTaskBuilder(builder);

				toBeChecked.Add(
                    builder.GetKind(),
                    builder.CreateDifficultyAdapter().RequiredNumberOfSessions()
                );
			}

			// preload тренажеров:
            account.Database.PreloadCogtaskSessions( toBeChecked );
		}

		private void ResetExecution()
		{
			currentKind = CogTaskKind.Unknown;
			currentExecutor = null;
			currentDifficultyAdapter = null;
			currentExecManager = null;
		}

		#region event handling

		public void OnEventReceived(Events.Event evt)
		{
			if (currentExecManager != null)
			{
				currentExecManager.OnEventReceived(evt);
			}
		}

		#endregion

	}

}
