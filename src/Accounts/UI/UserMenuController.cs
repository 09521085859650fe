/*
 * Shows the current user's name and a summary of each task kind's latest score and difficulty
 * parameters, exports each task kind's session history to a semicolon-separated file, and forwards
 * metagame launches. Start either runs setup at once or waits for the environment's Ready event.
 * Setup must run before the other methods, because they read the cached account. The summary takes
 * its difficulty values from the last session returned across all tasks, or from defaults when
 * there is none. Scores come from each task kind's own latest session.
 */
using Galtenor.Engine.Account;
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.Metagames;
using System;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Accounts.UI
{
	public class UserMenuController : MonoBehaviour
	{
		public Text usernameText;
		public Text lastDifficultyParamsText;

		private Account account;

		private void Start()
		{
			// When the environment is already ready, setup runs directly; otherwise it is deferred
			// until the Ready event fires.
			if (Galtenor.Engine.GaltenorEnvironment.Current.IsReady)
				OnEnironmentReady();
			else
				Galtenor.Engine.GaltenorEnvironment.Current.Ready += OnEnironmentReady;
		}

		private void OnEnironmentReady()
		{
			// Unsubscribing stops a later Ready from running setup a second time. It does nothing
			// when the handler was never subscribed.
			Galtenor.Engine.GaltenorEnvironment.Current.Ready -= OnEnironmentReady;

			account = Galtenor.Engine.GaltenorEnvironment.Current.Account;
			usernameText.text = account.Database.User.Name;
			if (lastDifficultyParamsText != null)
				lastDifficultyParamsText.text = GetDifficultyParamsString();
		}

		/// <summary>
		/// Returns -1.0 as a "no session" marker, which GetDifficultyParamsString tests with
		/// lastScore &lt; 0.0 to print "(no score)".
		/// </summary>
		private double GetLastScore(CogTaskKind ctk)
		{
			var sessions = account.Database.SelectLastCogTaskSessions(ctk, 1);
			if (sessions.Count < 1)
				return -1.0;

			return sessions[sessions.Count - 1].Score;
		}

		private string GetDifficultyParamsString()
		{
			var builder = new StringBuilder(1024);

			ParamsVector difficulty = null;
			var sessions = account.Database.SelectLastCogTaskSessions(1);
			if (sessions.Count < 1)
			{
				// Make up default params
				difficulty = new DefaultParams().GetDefaults();
			}
			else
			{
				// Takes the last element of the list fetched with a limit of 1. These values are
				// shared by every task kind in the loop below.
				difficulty = sessions[sessions.Count - 1].DifficultyParams;
			}

			// Unknown is skipped. Each kind gets a header line with its score to three decimals
			// (0.87549 prints as 0.875), then one indented line per parameter to two decimals,
			// then a blank line.
			foreach (var ctk in Enum.GetValues(typeof(CogTaskKind)) as CogTaskKind[])
			{
				if (ctk == CogTaskKind.Unknown)
					continue;

				double lastScore = GetLastScore(ctk);
				if (lastScore < 0.0)
					builder.AppendFormat("{0} (no score)\n", ctk.ToString());
				else
					builder.AppendFormat("{0} ({1:0.000})\n", ctk.ToString(), lastScore);

				var difficultyParams = KnownParams.ByKind(ctk);
				foreach (var paramDef in difficultyParams)
				{
					double paramValue = difficulty[paramDef];

					builder.AppendFormat("  {0}: {1:0.00}\n", paramDef.Name, paramValue);
				}
				builder.Append('\n');
			}

			return builder.ToString();
		}

		public void ExportLogsToCSV()
		{
			foreach (var ctk in Enum.GetValues(typeof(CogTaskKind)) as CogTaskKind[])
			{
				if (ctk == CogTaskKind.Unknown)
					continue;

				var sessions = account.Database.SelectLastCogTaskSessions(ctk);

				// The timestamp is rebuilt for every task kind, so each file is named
				// year-month-day-hour-minute, then the user id and the kind.
				var currentTime = DateTime.Now;
				var sCurrentTime = string.Format("{0}-{1:00}-{2:00}-{3:00}-{4:00}", currentTime.Year, currentTime.Month, currentTime.Day, currentTime.Hour, currentTime.Minute);
				var path = Path.Combine(Application.persistentDataPath, string.Format("{0}-user-{1}-{2}.csv", sCurrentTime, account.Database.User.Id, ctk.ToString()));
				var paramDefs = KnownParams.ByKind(ctk);
				// The using block closes the file before it is handed to OpenURL below.
				using (var stream = new StreamWriter(path))
				{
					// The header has the id, date and score columns, then one column per parameter
					// of this kind; the data rows follow the same column order.
					stream.Write("id;date;score;");
					foreach (var paramDef in paramDefs)
					{
						stream.Write("{0};", paramDef.Name);
					}
					stream.Write('\n');

					foreach (var session in sessions)
					{
						stream.Write("{0};{1};{2:0.000};", session.Id, session.TimeStarted.ToString(), session.Score);

						var difficultyParams = session.DifficultyParams;
						foreach (var paramDef in paramDefs)
						{
							stream.Write("{0:0.000};", difficultyParams[paramDef]);
						}
						stream.Write('\n');
					}
				}
				// Converts the local path into a file URI so OpenURL can open the written file.
				var fileToOpen = new System.Uri(path);
				Application.OpenURL(fileToOpen.AbsoluteUri);
			}
		}

		public void LaunchMetagame(MetagameKind metagameKind)
		{
			Galtenor.Engine.GaltenorEnvironment.Current.MetagamesManager.Launch(metagameKind);
		}
	}
}
