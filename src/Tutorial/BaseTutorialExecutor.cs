/*
 * Drives tutorial steps one at a time. An incoming tutorial event becomes the current step, and
 * the controller plays that step's voice track. The step then waits for one of three things,
 * depending on its end type: a filtered input action, a click let through by the input filter, or
 * just the end of the track. After that it records progress. Progress is kept as integer state
 * strings in two dictionaries: persistent settings, which Flush hands to the callbacks, and
 * session settings, which are rebuilt on Init or ResetSettings. Completing a Final step finishes
 * its whole task, and the metagame finishes once every Single step and every Final step's task has
 * finished. Init must run before events arrive, because the step flow relies on the controller,
 * settings and callbacks that it stores.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Galtenor.Engine;
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.Events;
using Galtenor.Engine.Input;
using Galtenor.Engine.Metagames;
using Galtenor.Engine.Tools;
using Galtenor.Engine.Tutorials;
using Galtenor.Tools;
using UnityEngine;

namespace Galtenor.Tutorial
{
	public abstract class BaseTutorialExecutor: IFilteredListener, ITutorialExecutor, IInputClickListener
	{
		const float c_DebugRepeatLastTrackInterval = 5f;

		TutorialSettingsDict settings;
		ITutorialExecutionCallbacks callbacks;

		InputFilter Filter;
		BaseTutorialEvent Event;
		BaseTutorialController Controller;
		/// <summary>
		/// Progress for this session only. Default steps are finished only here, so after a new
		/// Init they count as unfinished again unless their task or the metagame has finished.
		/// </summary>
		ParamsDict<object> SessionSettings;

        /// <summary>
        /// Handle of the pending idle-replay coroutine; null when none is running.
        /// </summary>
        Coroutine repeatStepTimerCoroutineHandle;

		protected abstract MetagameKind GetMetagameKind();
		protected abstract BaseTutorialController FindController();
		protected abstract Dictionary<string, TutorialStep> TutorialSteps { get; }

		#region Events handling

		/// <summary>
		/// Cancels any pending replay, announces the step, shows its hint and marker, and records
		/// and saves the Started state before the track plays. OnTrackComplete continues the flow
		/// when the track ends.
		/// </summary>
		void StartStep()
		{
			StopRepeatStepTimer();
			Event.OnStepStart();
			callbacks.Started();
			Controller.ProvideHint(Event.Hint);
			Controller.ProvideMarker(Event.Marker);
			SetStepStarted(Event.EventId, Event.Step);
			Flush();	
			Controller.PlayTrack(Event.Step.TrackIndex, OnTrackComplete, false);
		}

		/// <summary>
		/// The flag is saved at once. Disabling also aborts a running step as incomplete and drops
		/// all input filters.
		/// </summary>
		public virtual void SetTutorialsEnabled(bool enabled)
		{
			settings.IsTutorialsEnabled = enabled;
			Flush();
			if (!enabled) {
				if (Event != null) {
					StopStep(false);
				}
				InputController.Instance.ClearFilters();
			}
		}

		/// <summary>
		/// Undoes what OnTrackComplete and OnMarkerInSight set up for the current step: Mia's help
		/// hooks and filter exceptions for repeating steps, and the input hook that matches the end
		/// type. isStepComplete is false when the step is aborted rather than finished.
		/// </summary>
		void StopStep(bool isStepComplete = true)
		{
			StopRepeatStepTimer();
			Controller.HideHint();
			Controller.StopTrack(isStepComplete);
			Controller.HideMarker(isStepComplete);
			Controller.MarkerInSight -= OnMarkerInSight;

			if (Event.Step.TrackRepeat)
            {
                Controller.Mia.tutorialHelpButton.Hide ();
                Controller.Mia.Click -= OnMiaClick;
                Controller.Mia.TutorialHelp -= OnMiaClick;
                Controller.Mia.button.IsInteractable = true;
                Controller.Mia.tutorialHelpButton.IsInteractable = true;
                Controller.Mia.GreetingDisabled = false;

                InputController.Instance.RemoveFiltersException(Controller.Mia.button);
                InputController.Instance.RemoveFiltersException(Controller.Mia.tutorialHelpButton);
			}

			if (Event.Step.EndType == TutorialStep.StepEndType.WaitAction)
            {
				InputController.Instance.Filtered -= OnStepComplete;
			}
			else if(Event.Step.EndType == TutorialStep.StepEndType.WaitClick) {
				InputController.Instance.RemoveListener(this);
				InputController.Instance.RemoveFilter(Filter);
			}
			callbacks.Finished();
		}

		/// <summary>
		/// Waits the controller's interval in real time, so a paused time scale does not stretch
		/// it, then replays a portion of the step's track.
		/// </summary>
		IEnumerator RepeatStepTimerCoroutine(TutorialStep step)
		{
			float interval = Controller.repeatLastTrackInterval;
			yield return new WaitForSecondsRealtime(interval);
			ReplayStep(step, true);
		}

		/// <summary>
		/// Stops any earlier timer first, so at most one replay coroutine runs per executor.
		/// </summary>
		void StartRepeatStepTimer(TutorialStep step)
		{
			StopRepeatStepTimer();
			repeatStepTimerCoroutineHandle = Controller.StartCoroutine(RepeatStepTimerCoroutine(step));
		}

		void StopRepeatStepTimer()
		{
			if(repeatStepTimerCoroutineHandle != null)
			{
				Controller.StopCoroutine(repeatStepTimerCoroutineHandle);
				repeatStepTimerCoroutineHandle = null;
			}
		}

		/// <summary>
		/// For repeatable steps, shows Mia's help button, makes Mia's click and help events replay
		/// the track, and exempts both buttons from the input filter. Each unsubscribe before a
		/// subscribe keeps a handler from being added twice when the track completes again after a
		/// replay.
		/// </summary>
		void OnTrackComplete()
		{
			if (Event.Step.TrackRepeat)
            {
				Controller.Mia.tutorialHelpButton.Show ();
				Controller.Mia.Click -= OnMiaClick;
				Controller.Mia.Click += OnMiaClick;
			    Controller.Mia.TutorialHelp -= OnMiaClick;
			    Controller.Mia.TutorialHelp += OnMiaClick;
                Controller.Mia.GreetingDisabled = true;

                InputController.Instance.AddFiltersException(Controller.Mia.button);
                InputController.Instance.AddFiltersException(Controller.Mia.tutorialHelpButton);
            }

			// Steps that wait for input arm a timer that replays the track if the player stays
			// idle.
			if (Controller.allowRepeatLastTrack)
			{
				if (Event.Step.IsWaitsInput)
				{
					StartRepeatStepTimer(Event.Step);
				}
			}

			// The wait for input begins only when the marker is visible or the step has no marker;
			// otherwise it is deferred to the controller's MarkerInSight event.
			if (Controller.IsMarkerInSight || !Event.Marker.HasValue)
			{
				OnMarkerInSight();
			}
			else {
				Controller.MarkerInSight -= OnMarkerInSight;
				Controller.MarkerInSight += OnMarkerInSight;	
			}
		}

		/// <summary>
		/// Unhooks itself because it may have been called from that event. WaitTrack steps complete
		/// here at once; the other end types hook input and wait.
		/// </summary>
		void OnMarkerInSight()
		{
			Controller.MarkerInSight -= OnMarkerInSight;
			Event.OnStepWaiting();
			switch (Event.Step.EndType) {
				case TutorialStep.StepEndType.WaitAction:
					InputController.Instance.Filtered -= OnStepComplete;
					InputController.Instance.Filtered += OnStepComplete;
					break;
				case TutorialStep.StepEndType.WaitClick:
					// This object is Filter's listener, so its OnClick ends the step.
					InputController.Instance.AddListener(this);
					InputController.Instance.AddFilter(Filter, false);
					break;
				case TutorialStep.StepEndType.WaitTrack:
					OnStepComplete();
					break;
			}
		}

		/// <summary>
		/// Stops the step, then records the finish by step type: Default only in session settings,
		/// Single persistently with a metagame check, and Final for its whole task. Flush runs
		/// before the event callbacks so that the persistent change is already handed on.
		/// </summary>
		void OnStepComplete()
		{
			StopStep();

			switch (Event.Step.Type) {
				case TutorialStep.StepType.Default:
					SetState(Event.EventId, TutorialState.Finished, sessionOnly: true);
					break;
				case TutorialStep.StepType.Single:
					SetSingleStepFinished(Event.EventId);
					break;
				case TutorialStep.StepType.Final:
					SetTaskFinished(Event.Step.TaskKind);
					break;
			}

			Flush();
			Event.OnStepExecutedComplete();
			Event.OnStepComplete();
		}

		/// <summary>
		/// Re-enables the Mia buttons that ReplayStep locked, then reruns the post-track flow so
		/// the idle timer and the input wait are set up again.
		/// </summary>
		private void OnPlayTrackCompleted()
        {
            Controller.Mia.button.IsInteractable = true;
            Controller.Mia.tutorialHelpButton.IsInteractable = true;

			OnTrackComplete();
		}

		/// <summary>
		/// Locks and hides Mia's buttons while the track replays; when portion is true, only part
		/// of the track is played.
		/// </summary>
		private void ReplayStep(TutorialStep step, bool portion)
        {
			Controller.Mia.button.IsInteractable =  false;
			Controller.Mia.tutorialHelpButton.IsInteractable = false;
			Controller.Mia.tutorialHelpButton.Hide();
			if (portion)
			{
				Controller.PlayTrackPortion(step.TrackIndex, null, true, OnPlayTrackCompleted, true);
			}
			else
			{
				Controller.PlayTrack(step.TrackIndex, OnPlayTrackCompleted, true);
			}
		}

		/// <summary>
		/// A replay requested by the player cancels the idle timer so the track does not play
		/// twice.
		/// </summary>
		private void OnMiaClick()
        {
			StopRepeatStepTimer();
			ReplayStep(Event.Step, true);
		}
		#endregion

		#region Progress handling

		/// <summary>
		/// Finishing a Final step of some task sets every step of that task, and the task key
		/// itself, to Finished, then checks whether the metagame is done.
		/// </summary>
		void SetTaskFinished(CogTaskKind taskKind)
		{
			foreach (var kvp in TutorialSteps)
			{
				if (kvp.Value.TaskKind == taskKind)
				{
					SetState(kvp.Key, TutorialState.Finished, sessionOnly: false);
				}
			}
			SetState(taskKind.ToString(), TutorialState.Finished, sessionOnly: false);
			TrySetMetagameFinished();
		}

		void SetSingleStepFinished(string key)
		{
			SetState(key, TutorialState.Finished, sessionOnly: false);
			TrySetMetagameFinished();
		}

		/// <summary>
		/// The metagame finishes only when each Single step and the task of each Final step is
		/// Finished in persistent settings; with no such steps, both flags stay true and it
		/// finishes at once.
		/// </summary>
		void TrySetMetagameFinished()
		{
			bool final = true;
			bool single = true;

			foreach (var kvp in TutorialSteps)
			{
				if (kvp.Value.Type == TutorialStep.StepType.Single)
				{
					if (TutorialExecutionManager.GetState(settings.Get(kvp.Key)) != TutorialState.Finished) single = false;
				}
				if (kvp.Value.Type == TutorialStep.StepType.Final)
				{
					if (TutorialExecutionManager.GetState(settings.Get(kvp.Value.TaskKind.ToString())) != TutorialState.Finished) final = false;
				}
			}

			if (final && single)
			{
				SetState(GetMetagameKind().ToString(), TutorialState.Finished, sessionOnly: false);
			}
		}

		/// <summary>
		/// Single steps belong to no task, so only the other types mark their task Started; every
		/// step marks the metagame Started.
		/// </summary>
		void SetStepStarted(string key, TutorialStep step)
		{
			SetState(key, TutorialState.Started, sessionOnly: false);
			if (step.Type != TutorialStep.StepType.Single)
			{
				SetState(step.TaskKind.ToString(), TutorialState.Started, sessionOnly: false);
			}
			SetState(GetMetagameKind().ToString(), TutorialState.Started, sessionOnly: false);
		}

		/// <summary>
		/// A state is stored as the enum's integer in decimal text. Session settings are always
		/// written, so IsStepFinished also sees finishes that are session-only.
		/// </summary>
		void SetState(string key, TutorialState state, bool sessionOnly = false)
		{
			string value = ((int)state).ToString("D");
			if (!sessionOnly)
			{
				settings.Set(key, value);
			}
			SessionSettings.Set(key, value);
		}

		/// <summary>
		/// A step counts as finished if its own key is finished persistently or in this session, or
		/// if its task or the whole metagame is finished, so finishing a task skips all of its
		/// remaining steps.
		/// </summary>
		bool IsStepFinished(string key, TutorialStep step)
		{
			return 	TutorialExecutionManager.GetState(settings.Get(key)) == TutorialState.Finished ||
					TutorialExecutionManager.GetState(SessionSettings.Get(key)) == TutorialState.Finished ||
					TutorialExecutionManager.GetState(settings.Get(step.TaskKind.ToString())) == TutorialState.Finished ||
					TutorialExecutionManager.GetState(settings.Get(GetMetagameKind().ToString())) == TutorialState.Finished;
		}

		/// <summary>
		/// Only the persistent settings are handed to the callbacks; session settings are never
		/// flushed.
		/// </summary>
		void Flush()
		{
			callbacks.UpdateSettings(settings);
		}

		/// <summary>
		/// Sets NotStarted for the metagame, for each step key and for the task of each Final step;
		/// a task that has no Final step gets no entry here.
		/// </summary>
		TutorialSettingsDict CreateSettings(bool tutorialsEnabled)
		{
			string notStartedstate = ((int)TutorialState.NotStarted).ToString("D");
			var newSettings = new TutorialSettingsDict();
			newSettings.Set(GetMetagameKind().ToString(), notStartedstate);

			foreach (var kvp in TutorialSteps)
			{
				newSettings.Set(kvp.Key, notStartedstate);
				if (kvp.Value.Type == TutorialStep.StepType.Final)
				{
					newSettings.Set(kvp.Value.TaskKind.ToString(), notStartedstate);
				}
			}

			newSettings.IsTutorialsEnabled = tutorialsEnabled;
			return newSettings;
		}
		#endregion

		public void OnClick()
		{
			OnStepComplete();
		}

		/// <summary>
		/// Filter is created even when no active controller is found, but the method then returns
		/// without storing settings or callbacks. Empty incoming settings, or a controller that
		/// asks for a reset, are replaced with fresh NotStarted settings.
		/// </summary>
		public virtual void Init(TutorialSettingsDict settings, ITutorialExecutionCallbacks callbacks)
		{
			Controller = FindController();
			Filter = new InputFilter { Listener = this };

			if (Controller == null || !Controller.gameObject.activeSelf) return;

			SessionSettings = CreateSettings(settings.IsTutorialsEnabled);
			if (settings.Count <=0 || Controller.ResetSettings)
            {
				settings = CreateSettings(settings.IsTutorialsEnabled);
			}

			this.settings = settings;
			this.callbacks = callbacks;
		}

		/// <summary>
		/// Rebuilds settings the same way as Init, keeping the current controller and callbacks.
		/// </summary>
		public virtual void ResetSettings(TutorialSettingsDict settings)
		{
			SessionSettings = CreateSettings(settings.IsTutorialsEnabled);
			// The fresh settings built here replace the executor's stored settings.
			if (settings.Count <=0 || Controller.ResetSettings)
            {
				settings = CreateSettings(settings.IsTutorialsEnabled);
			}
			this.settings = settings;
		}

		/// <summary>
		/// Events that arrive while tutorials are inactive, or for steps already finished, are
		/// completed at once so the event flow goes on; otherwise the event becomes the current
		/// step.
		/// </summary>
		public virtual void OnEventReceived(Galtenor.Engine.Events.Event evt)
		{
			var tutorialEvent = evt as BaseTutorialEvent;
			if (!IsTutorialActive || IsStepFinished(tutorialEvent.EventId, tutorialEvent.Step))
			{
				tutorialEvent.OnStepComplete();
				return;
			}

			Event = tutorialEvent;
			StartStep();
		}

		/// <summary>
		/// Aborts the current step as incomplete; without an active tutorial or a current event it
		/// does nothing.
		/// </summary>
		public virtual void Terminate()
		{
			if (!IsTutorialActive || Event == null) return;
			StopStep(false);
		}

		public virtual void Close()
		{
			Terminate();
		}
			
		/// <summary>
		/// ForceTutorials overrides both the enabled flag and the controller's active state.
		/// </summary>
		private bool IsTutorialActive
		{
			get {
				if (Controller == null) return false;
				if (Controller.ForceTutorials)
					return true;
				else
					return Controller.gameObject.activeSelf && settings.IsTutorialsEnabled;
			}
		}

		/// <summary>
		/// Reports Finished when tutorials are inactive, so callers treat the task as done.
		/// </summary>
		public TutorialState GetState(CogTaskKind taskKind)
		{
			return IsTutorialActive ? TutorialExecutionManager.GetState(settings.Get(taskKind.ToString())) : TutorialState.Finished;
		}
	}

}
