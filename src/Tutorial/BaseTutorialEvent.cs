using System;
using Galtenor.Engine.Events;
using Galtenor.Engine.Tutorials;

namespace Galtenor.Tutorial
{
	/// <summary>
	/// Tutorial event whose step comes from the subclass's table by event id. The executor raises
	/// its events as the step starts, waits for the player and completes; Complete is raised also
	/// when the step is skipped.
	/// </summary>
	public abstract class BaseTutorialEvent : TutorialEvent
	{
		public event Action Start;
		public event Action Waiting;
		public event Action ExecutedComplete;
		public event Action Complete;

		public TutorialStep Step { get; private set; }
		public TutorialMarker? Marker { get; private set; }
		public TutorialHintContainer Hint { get; private set; }

		protected BaseTutorialEvent(EventSource source, string eventId) : base(source, eventId)
		{
		}

		protected void Init(string eventId, TutorialMarker? marker = null, TutorialHintContainer hint = null)
		{
			Step = GetStep(eventId);
			Marker = marker;
			Hint = hint;
		}

		protected abstract TutorialStep GetStep(string eventId);

		public void OnStepStart()
		{
			if (Start != null) Start();
		}

		public void OnStepWaiting()
		{
			if (Waiting != null) Waiting();
		}

		public void OnStepExecutedComplete()
		{
			if (ExecutedComplete != null) ExecutedComplete();
		}

		public void OnStepComplete()
		{
			if (Complete != null) Complete();
		}
	}
}
