/*
 * Plays voice tracks through one audio source while firing timed emotion and highlight changes on
 * an EmotionSwitcher and reporting them to an optional delegate. PlayTrack and PlayTrackPortion
 * pick a track or a portion of it and start a coroutine that starts the audio, schedules one
 * coroutine per animation state, waits out the length and then reports completion. Each frame
 * while a track plays, Update feeds the audio spectrum to the switcher's brightness and, during a
 * fade, lowers the volume until ForceStop ends playback. Init must supply the switcher and speaker
 * before any play call.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Galtenor.Mia
{
	public class Scenario : MonoBehaviour
	{
		public ScenarioType type;
		public EmotionSwitcher Mia;
		public AudioSource MiaSpeaker;

		float timer;
		float fadeDuration;
		/// <summary>
		/// Index of the track last started; ForceStop uses it to find the track whose final state
		/// to show and report.
		/// </summary>
		int CurrentIndex = 0;
		PlayingState state = PlayingState.Idle;
		/// <summary>
		/// Speaker volume captured in Init; each play resets the speaker to it and a fade lowers
		/// from it to zero.
		/// </summary>
		float initVolume = 1f;
		IEnumerator trackRoutine = null;
		IScenarioDelegate scenarioDelegate = null;

		/// <summary>
		/// Enumerators of the state coroutines started by the current playback; each new play
		/// clears both lists before filling them.
		/// </summary>
		FastList<IEnumerator> emoRoutines = new FastList<IEnumerator>(16);
		FastList<IEnumerator> highlightRoutines = new FastList<IEnumerator>(16);

		[SerializeField] List<ScenarioTrack> TrackList = new List<ScenarioTrack>();
		/// <summary>
		/// Emotion shown after a portion ends when that portion asks to return to idle.
		/// </summary>
		ScenarioTrack.AnimationState idleEmotionState = new ScenarioTrack.AnimationState()
		{
			Type = ScenarioTrack.AnimationState.StateType.EmotionChange,
			Action = ScenarioTrack.AnimationState.ActionType.Idle,
			Eyes = ScenarioTrack.AnimationState.EyesType.Idle,
		};

		/// <summary>
		/// True while Playing or Fading; only Idle counts as not playing.
		/// </summary>
		public bool IsPlaying { get { return state != PlayingState.Idle; } }
		/// <summary>
		/// Unity's integer Random.Range excludes the upper bound, so the result runs from 0 to
		/// TrackCount - 1.
		/// </summary>
		public int RandomTrackIndex { get { return Random.Range(0, TrackList.Count); } }
		public int TrackCount { get { return TrackList.Count; } }

		public ScenarioTrack GetTrack(int index)
		{
			if (index < 0 || index >= TrackList.Count)
				return null;

			return TrackList[index];
		}

		/// <summary>
		/// Returns the first track matching the predicate, or null when none does.
		/// </summary>
		public ScenarioTrack GetTrack(System.Predicate<ScenarioTrack> match)
		{
			return TrackList.Find(match);
		}

		/// <summary>
		/// Compares by reference and returns -1 when the track is not in the list.
		/// </summary>
		public int GetTrackIndex(ScenarioTrack track)
		{
			for (int i = 0; i < TrackList.Count; i++) {
				if (TrackList[i] == track)
					return i;
			}
			return -1;
		}

        public void Init(EmotionSwitcher miaEmo, AudioSource miaSpeaker)
        {
            this.Mia = miaEmo;
			MiaSpeaker = miaSpeaker;
            this.initVolume = miaSpeaker.volume;
		}

		/// <summary>
		/// Sorts each track's states and builds its portions once, before any play call can read
		/// them.
		/// </summary>
		void Awake()
		{
			foreach (var track in TrackList) {
				track.Init();
			}
		}

		void FinishRoutines()
		{
			foreach (var e in emoRoutines) {
				while (e.MoveNext())
					;
			}
			emoRoutines.Clear();

			foreach (var h in highlightRoutines) {
				while (h.MoveNext())
					;
			}
			highlightRoutines.Clear();

			if (trackRoutine != null) {
				while (trackRoutine.MoveNext())
					;
			}

			trackRoutine = null;

			if (scenarioDelegate != null)
				scenarioDelegate.ForceFinishAnimations();
        }

        void Update()
        {
			if (!IsPlaying)
				return;

			// Samples 64 spectrum bins from channel 0 each frame, during fades too, so the
			// brightness follows the audio.
			MiaSpeaker.GetSpectrumData(Spectrum, 0, FFTWindow.Hamming);
			this.Mia.BrightnessFromSpectrum(Spectrum);

			switch (state) {
			case PlayingState.Playing:
				break; // do nothing

			case PlayingState.Fading:
				timer += Time.deltaTime;
				// Example: a 2 s fade at 0.5 s elapsed gives t = 0.25 and a volume of 75% of
				// initVolume; at t = 1 playback is stopped.
				float t = Mathf.Clamp01(timer / fadeDuration);
				MiaSpeaker.volume = Mathf.Lerp(initVolume, 0, t);
				if (t >= 1f)
					ForceStop();
                break;
			}
        }

		/// <summary>
		/// Stops audio and every coroutine, then shows the track's last state and tells the
		/// delegate. isFinished is passed through as given; onComplete is never called from here.
		/// </summary>
		public void ForceStop(bool isFinished = false)
		{
			if (!IsPlaying)
				return;

			// Idle is set first, so a second call or the fade check in Update returns early.
			state = PlayingState.Idle;
			StopAllCoroutines();

			ScenarioTrack track = GetTrack(CurrentIndex);
			MiaSpeaker.Stop();

			this.Mia.ResetBrightness();
			this.Mia.SwitchEmotion(track.GetState(track.StatesCount -1));
            if (scenarioDelegate != null)
                scenarioDelegate.OnTrackComplete(CurrentIndex, track, isFinished);
		}

		/// <summary>
		/// Valid only from Playing. Stopping the track coroutine keeps its completion callback from
		/// firing; the volume ramp and the final stop come from Update.
		/// </summary>
		public void FadeOut(float duration)
		{
			if (state != PlayingState.Playing)
				return;

			state = PlayingState.Fading;
			timer = 0f;
			fadeDuration = duration;

			StopCoroutine(trackRoutine);
		}

		public void PlayTrack(int index, IScenarioDelegate scenarioDelegate = null, System.Action<int> onComplete = null)
		{
            // The delegate is replaced even when the lookup below fails.
            this.scenarioDelegate = scenarioDelegate;
			ScenarioTrack track = GetTrack(index);
			if (track == null) {
                Debug.LogErrorFormat(this, "Track with index = {0} not found!", index);
				return;
			}

			// Cancels whatever is still running from an earlier play so two schedules never drive
			// the same speaker and switcher.
			StopAllCoroutines();
            CurrentIndex = index;
			trackRoutine = PlayWithAction(index, track, onComplete);
			StartCoroutine(trackRoutine);
		}


		/// <summary>
		/// An empty portionId selects the track's first portion; an id selects that portion. When
		/// no portion is found, the whole track plays if allowPlayFullTrack is true, otherwise an
		/// error is logged and nothing starts.
		/// </summary>
		public void PlayTrackPortion(int index, string portionId, bool allowPlayFullTrack, IScenarioDelegate scenarioDelegate = null, System.Action<int> onComplete = null)
		{
            this.scenarioDelegate = scenarioDelegate;
			ScenarioTrack track = GetTrack(index);
			if (track == null) {
				Debug.LogErrorFormat(this, "Track with index = {0} not found!", index);
				return;
			}

			ScenarioTrack.Portion portion = null;
			if (string.IsNullOrEmpty(portionId))
			{
				if (track.PortionsCount > 0)
					portion = track.GetPortion(0);
				else if (!allowPlayFullTrack)
					Debug.LogErrorFormat(track, "Scenario.PlayTrackPortion() : not any portion found for track={0} (protionId=any)", track.name);
			}
			else
			{
				portion = track.GetPortionById(portionId);

				if (portion == null && !allowPlayFullTrack)
					Debug.LogErrorFormat(track, "Scenario.PlayTrackPortion() : portion not found for track={0} protionId={1}", track.name, portionId);
			}

			if (portion == null && !allowPlayFullTrack)
				return;
			
			StopAllCoroutines();
			CurrentIndex = index;
			if (portion == null)
				trackRoutine = PlayWithAction(index, track, onComplete);
			else
				trackRoutine = PlayPortionWithAction(index, track, portion, onComplete);
			StartCoroutine(trackRoutine);
		}

		/// <summary>
		/// Waits until the state's time measured from startTime, so in a portion starting at 4 s a
		/// state at 6.5 s fires after 2.5 s.
		/// </summary>
		IEnumerator EnableHighlights(ScenarioTrack.AnimationState state, float startTime = 0f)
        {
            yield return new WaitForSeconds(state.Time - startTime);
            if (scenarioDelegate != null)
                scenarioDelegate.OnScenarioState(state);
        }


		/// <summary>
		/// Uses the same relative delay, then applies the emotion before notifying the delegate.
		/// </summary>
		IEnumerator SwitchEmotion(ScenarioTrack.AnimationState state, float startTime = 0f)
        {
            yield return new WaitForSeconds(state.Time - startTime);
            this.Mia.SwitchEmotion(state);
            if (scenarioDelegate != null)
                scenarioDelegate.OnScenarioState(state);
        }

		/// <summary>
		/// Starts the clip at the portion's start, schedules the states inside it, waits the
		/// portion's length and stops the audio, since the clip would otherwise keep playing.
		/// </summary>
		IEnumerator PlayPortionWithAction(int index, ScenarioTrack track, ScenarioTrack.Portion portion, System.Action<int> onComplete)
		{
			state = PlayingState.Playing;

            Debug.LogFormat(track, "Scenario.PlayPortionWithAction() : track={0} protionId={1} length={2}s", track.name, portion.Id, portion.Length);

			MiaSpeaker.Stop();
			MiaSpeaker.volume = this.initVolume;
			MiaSpeaker.clip = track.Clip;
			MiaSpeaker.time = portion.StartTime;
			MiaSpeaker.Play();

			emoRoutines.Clear();
			highlightRoutines.Clear();

			for (int i = 0; i < track.StatesCount; ++i)
			{
				ScenarioTrack.AnimationState animState = track.GetState(i);

				// skip states outside the portion
				if (animState.Time < portion.StartTime)
					continue;
				
				// stop search outside the portion
				if (animState.Time > portion.EndTime)
					break;

				switch (animState.Type)
				{
				case Galtenor.Mia.ScenarioTrack.AnimationState.StateType.EmotionChange:
					IEnumerator emoRoutine = SwitchEmotion(animState, portion.StartTime);
					emoRoutines.Add(emoRoutine);
					StartCoroutine(emoRoutine);
					break;
				case Galtenor.Mia.ScenarioTrack.AnimationState.StateType.Highlight:
					IEnumerator highlightRoutine = EnableHighlights(animState, portion.StartTime);
					highlightRoutines.Add(highlightRoutine);
					StartCoroutine(highlightRoutine);
					break;
				// Portion markers schedule nothing.
				default:
					continue;
				}
			}
			
            // invoke action
            if (scenarioDelegate != null)
                scenarioDelegate.OnTrackStarted(index, track);

			yield return new WaitForSeconds(portion.Length);

            MiaSpeaker.Stop();
			
			if (portion.SwitchEmotionToIdle)
				this.Mia.SwitchEmotion(idleEmotionState);

            // Only one completion is reported: onComplete takes precedence over the delegate's
            // OnTrackComplete.
            if (onComplete != null)
                onComplete(index);
            else if (scenarioDelegate != null)
                scenarioDelegate.OnTrackComplete(index, track, true);

			state = PlayingState.Idle;
		}

		/// <summary>
		/// Plays the whole clip from zero and schedules every emotion and highlight state at its
		/// absolute time.
		/// </summary>
		IEnumerator PlayWithAction(int index, ScenarioTrack track, System.Action<int> onComplete)
		{
			state = PlayingState.Playing;

            Debug.LogFormat(track, "Scenario.PlayWithAction() : {0}", track.name);

			MiaSpeaker.Stop();
			MiaSpeaker.volume = this.initVolume;
			MiaSpeaker.clip = track.Clip;
			MiaSpeaker.time = 0;
			MiaSpeaker.Play();

			emoRoutines.Clear();
			highlightRoutines.Clear();

			for (int i = 0; i < track.StatesCount; ++i)
			{
				ScenarioTrack.AnimationState animState = track.GetState(i);

				switch (animState.Type)
				{
				case Galtenor.Mia.ScenarioTrack.AnimationState.StateType.EmotionChange:
                    IEnumerator emoRoutine = SwitchEmotion(animState);
					emoRoutines.Add(emoRoutine);
                    StartCoroutine(emoRoutine);
					break;
				case Galtenor.Mia.ScenarioTrack.AnimationState.StateType.Highlight:
					IEnumerator highlightRoutine = EnableHighlights(animState);
					highlightRoutines.Add(highlightRoutine);
					StartCoroutine(highlightRoutine);
					break;
				default:
					continue;
				}
			}

            // invoke action
            if (scenarioDelegate != null)
                scenarioDelegate.OnTrackStarted(index, track);

            // Waits the clip's length without stopping the speaker, because the clip ends by
            // itself.
            yield return new WaitForSeconds(track.Clip.length);
			
			if (onComplete != null)
				onComplete(index);
			else if (scenarioDelegate != null)
				scenarioDelegate.OnTrackComplete(index, track, true);

			state = PlayingState.Idle;
		}

		/// <summary>
		/// 64 is the smallest buffer size GetSpectrumData accepts; Update fills it each frame.
		/// </summary>
		private float[] Spectrum = new float[64];

		private enum PlayingState
		{
			Idle = 0,
			Playing,
			Fading
		}
	}

}
