using System;
using UnityEngine;

namespace Galtenor.Mia {
	/// <summary>
	/// Mia's core: holds the scenarios by type, plays one at a time by priority, floats idly and
	/// raises her cursor and track events.
	/// </summary>
	public abstract class MiaCore : MonoBehaviour, IScenarioDelegate {

		[Header("Core")]
		public EmotionSwitcher emotionSwitcher;
		public AudioSource speaker;
		public Scenario[] scenarios;

		// Fade used when a playing scenario is stopped softly
		public float fadeDuration = 0.5f;

		[Header("Floating")]
		public float floatingAmplitude = 0.05f;
		public float floatingPeriod = 4.0f;

		public event Action Over;
		public event Action Out;
		public event Action Click;
		public event Action<ScenarioTrack> TrackStarted;
		public event Action<ScenarioTrack, bool> TrackCompleted;

		private Vector3 floatingOrigin;


		public void Init() {
			floatingOrigin = transform.localPosition;

			foreach (var scenario in scenarios) {
				scenario.Init(emotionSwitcher, speaker);
			}
		}

		public void Init(Scenario[] scenarios, Material baseMaterial) {
			this.scenarios = scenarios;
			emotionSwitcher.miaEyeMaterial = baseMaterial;
			Init();
		}

		protected void UpdateFloating() {
			transform.localPosition = floatingOrigin + Vector3.up * floatingAmplitude * Mathf.Sin(Time.time * 2f * Mathf.PI / floatingPeriod);
		}

		public Scenario GetScenario(ScenarioType type) {
			return Array.Find(scenarios, s => s.type == type);
		}

		public Scenario CurrentlyPlayingScenario {
			get { return Array.Find(scenarios, s => s.IsPlaying); }
		}

		/// <summary>
		/// Below 0 the next scenario wins, 0 is a tie, above 0 the playing one wins.
		/// </summary>
		public int ComparePriority(Scenario current, Scenario next) {
			if (current == null) {
				return -1;
			}
			return ((int)current.type).CompareTo((int)next.type);
		}

		protected void Play(Scenario current, Scenario next, int trackIndex, IScenarioDelegate scenarioDelegate, Action<int> onComplete = null) {
			// One speaker serves all scenarios, so the playing one stops at once.
			if (current != null) {
				current.ForceStop();
			}
			next.PlayTrack(trackIndex, scenarioDelegate, onComplete);
		}

		protected void PlayPortion(Scenario current, Scenario next, int trackIndex, string portionId, bool allowPlayFullTrack, IScenarioDelegate scenarioDelegate, Action<int> onComplete) {
			if (current != null) {
				current.ForceStop();
			}
			next.PlayTrackPortion(trackIndex, portionId, allowPlayFullTrack, scenarioDelegate, onComplete);
		}

		protected void OnOver() {
			if (Over != null) {
				Over();
			}
		}

		protected void OnOut() {
			if (Out != null) {
				Out();
			}
		}

		protected void OnClick() {
			if (Click != null) {
				Click();
			}
		}

		#region IScenarioDelegate

		public void OnTrackStarted(int index, ScenarioTrack track) {
			if (TrackStarted != null) {
				TrackStarted(track);
			}
		}

		public void OnTrackComplete(int index, ScenarioTrack track, bool isFinished) {
			if (TrackCompleted != null) {
				TrackCompleted(track, isFinished);
			}
		}

		// Emotions are switched by the scenario itself; Mia's own tracks have no highlights.
		public void OnScenarioState(ScenarioTrack.AnimationState state) {
		}

		public void ForceFinishAnimations() {
		}

		#endregion
	}
}
