/*
 * Runs one BaseHeroTask at a time, chosen by the button at the same index as the task. It restarts
 * the current task two seconds after it completes, and with AutoStart it begins task 0 from Start.
 */
using System.Collections;
using System;
using UnityEngine;
using Galtenor.UI;
using Galtenor.Metagames.Heroes.CogTasks;

namespace Galtenor.Metagames.Heroes
{
	public class TaskSwitcher : MonoBehaviour
	{
		public BaseHeroTask[] Tasks;
		public SimpleButton[] Buttons;
		
		[Space(10)]
		public bool AutoStart = false;

		private int CurrentTask = -1;

		void Start()
		{
			foreach (var task in Tasks)
			{
				task.OnTutorial += this.OnTaskTutorial;
			}

			foreach (var btn in Buttons)
			{
				btn.Click += this.OnButtonClick;
			}

			if (this.AutoStart)
				this.BeginTask(0);
		}

		void BeginTask(int index)
		{
			this.CurrentTask = index;
			// Complete is added once per BeginTask and removed in TerminateCurrentTask;
			// RestartCurrent calls the task's BeginTask directly, so no second handler is added.
			this.Tasks[this.CurrentTask].Complete += this.OnTaskComplete;
			this.Tasks[this.CurrentTask].BeginTask();
		}

		void TerminateCurrentTask()
		{
			if (this.CurrentTask < 0)
				return;

			// Stops any pending RestartCurrent, so the old task isn't begun again after a switch.
			this.StopAllCoroutines();
			this.Tasks[this.CurrentTask].Complete -= this.OnTaskComplete;
			this.Tasks[this.CurrentTask].TerminateTask();
		}

		void OnButtonClick(SimpleButton button)
		{
			this.TerminateCurrentTask();
			// Buttons and Tasks are matched by index, so the two arrays must line up.
			this.BeginTask(Array.IndexOf(this.Buttons, button));
		}

		void OnTaskTutorial(Engine.Tutorials.TutorialEvent e)
		{
			var tutorialEvent = e as HeroesTutorial;
			// tut click ack
			tutorialEvent.OnStepComplete();
		}

		void OnTaskComplete()
		{
			this.StartCoroutine(this.RestartCurrent());
		}

		IEnumerator RestartCurrent()
		{
			yield return new WaitForSeconds(2f);
			Tasks[this.CurrentTask].BeginTask();
		}
	}
}
