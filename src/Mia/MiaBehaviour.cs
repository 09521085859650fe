/*
 * Drives Mia's spoken scenarios on top of MiaCore. Tutorials, random greetings, context help for a
 * metagame and task, and reactions each fetch a scenario and play it only when ComparePriority
 * ranks it above the current one. Awake wires the cursor and help buttons to MiaCore handlers or
 * the TutorialHelp event. Reactions also share a cooldown counter and remember the priority of the
 * last one played.
 */
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.Metagames;
using Galtenor.Tutorial;
using Galtenor.UI;
using UnityEngine;

namespace Galtenor.Mia {
	/// <summary>
	/// Main Mia controller.
	/// </summary>
	public class MiaBehaviour : MiaCore {


		#region Tutorial params

		[Header("Tutorial")]

		public TutorialHighlight Highlight;
		public TutorialHintContainer hintContainer;

		#endregion

		#region Button params

		[Header("Button")]

		// Cursor button
		public SimpleButton button;

		// Button for tutorial help
		public BlinkUiButton tutorialHelpButton;

		#endregion

		#region Settings
		
		[Header("Settings")]

		public float GreetingsChance = 0.7f;
		public int reactionCooldown = 1;

		#endregion


		
		#region Events
		
		public event System.Action TutorialHelp;

		#endregion



		// Reaction cooldown counter and value
		private int latestReactionPriority;
		/// <summary>
		/// latestReactionPriority settles ties between reactions; currentReactionCooldown counts
		/// down by one on each CanReact call after a reaction plays.
		/// </summary>
		private int currentReactionCooldown;

		private bool greetingDisabled;


		public bool GreetingDisabled {
			get { return greetingDisabled; }
			set { greetingDisabled = value; }
		}



		private void Awake() {
			Init();

			button.Over += (btn => OnCursorOver());
			button.Out += (btn => OnCursorOut());
			button.Click += (btn => OnCursorClick());
			tutorialHelpButton.Click += OnTutorialHelpClick;
		}



		public void SetAudioProvider(Engine.Audio.IAudioProvider audioProvider) {
			tutorialHelpButton.SetAudioProvider(audioProvider);
		}



		private void Update() {
			UpdateFloating();
		}



		#region Tutorials

		public void StopTutorial(bool isFinished) {
			GetScenario(ScenarioType.Tutorial).ForceStop(isFinished);
		}

		public void PlayTutorial(int index, IScenarioDelegate scenarioDelegate, System.Action onComplete = null) {
			var current = CurrentlyPlayingScenario;
			var next = GetScenario(ScenarioType.Tutorial);

			// Playback starts only on a negative ComparePriority, where the tutorial outranks the
			// current scenario; otherwise nothing plays and onComplete is never called.
			if (ComparePriority(current, next) < 0) {
				Play(current, next, index, scenarioDelegate, (i => {
					if (onComplete != null) {
						onComplete();
					}
				}));
			}
		}

		public void PlayTutorialPortion(int index, string portionId, bool allowPlayFullTrack, IScenarioDelegate scenarioDelegate, System.Action onComplete = null) {
			var current = CurrentlyPlayingScenario;
			var next = GetScenario(ScenarioType.Tutorial);

			if (ComparePriority(current, next) < 0) {
				PlayPortion(current, next, index, portionId, allowPlayFullTrack, scenarioDelegate, (i => {
					if (onComplete != null) {
						onComplete();
					}
				}));
			}
		}

		#endregion

		#region Greetings

		public void PlayGreeting() {
			if (greetingDisabled) return;

			// verify chance
			if (Random.value > GreetingsChance) {
				return;
			}

			// play
			var current = CurrentlyPlayingScenario;
			var next = GetScenario(ScenarioType.Greetings);

			if (ComparePriority(current, next) < 0) {
				Play(current, next, next.RandomTrackIndex, this);
			}
		}

		#endregion

		#region Context Help

		public ScenarioTrack PlayTaskHelp(MetagameKind metagameKind, CogTaskKind taskKind = default(CogTaskKind)) {
			var current = CurrentlyPlayingScenario;
			var next = GetScenario(ScenarioType.ContextHelp);

			// A higher-ranked current scenario or a tie returns null. A lower one lets a matching
			// track play. A null result therefore means either priority blocked the help or no
			// track matched.
			var priority = ComparePriority(current, next);

			// playing scenario is more important
			if (priority > 0) {
				return null;
			}

			// playing scenario can be stopped
			if (priority == 0) {
				next.FadeOut(fadeDuration);
				return null;
			}

			var track = GetContextHelpTrack(next, metagameKind, taskKind);

			if (track != null) {
				Play(current, next, next.GetTrackIndex(track), this);
			}

			return track;
		}

		/// <summary>
		/// Matches only ScenarioTrackContextHelp tracks whose metagame and task kinds both equal
		/// the arguments; with the default task kind, only tracks left at the default match.
		/// </summary>
		private ScenarioTrack GetContextHelpTrack(Scenario scenario, MetagameKind metagameKind, CogTaskKind taskKind = default(CogTaskKind)) {
			return scenario.GetTrack(t => {
				var cht = t as ScenarioTrackContextHelp;
				return cht != null && cht.metagameKind == metagameKind && cht.taskKind == taskKind;
			});
		}

		#endregion

		#region Reactions
		
		public void PlayReaction(BaseMiaReaction evt) {
			var data = evt.Reaction;

			// check if allowed by cooldown AND chance
			if (!CanReact(data) || Random.value > data.Chance) {
				return;
			}

			var current = CurrentlyPlayingScenario;
			var next = GetScenario(ScenarioType.Reactions);

			var priority = ComparePriority(current, next);

			// On a tie, a reaction interrupts only if its priority is strictly higher than the
			// last reaction played: last 2 and new 2 is refused, new 3 plays.
			if ((priority < 0) || (priority == 0 && latestReactionPriority < data.priority)) {
				latestReactionPriority = data.priority;
				currentReactionCooldown = reactionCooldown;

				Play(current, next, data.RandomTrackIndex, this);
			}
		}

		/// <summary>
		/// Can while react - if there is no cooldown and reaction has no flag for ignoring it.
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public bool CanReact(BaseMiaReaction.ReactionData data) {
			// Example with reactionCooldown 1: after a reaction plays the counter is 1. The next
			// call decrements it to 0 and returns false for a cooldown-enabled reaction, or true
			// otherwise. The call after that returns true.
			if (currentReactionCooldown <= 0) {
				return true;
			}

			currentReactionCooldown--;

			return !data.enableCooldown;
		}

		#endregion

		#region Cursor

		public void OnCursorOver() {
			OnOver();
		}
		
		public void OnCursorOut() {
			OnOut();
		}
		
		public void OnCursorClick() {
			OnClick();
		}

		#endregion

		#region Tutorial Help

		private void OnTutorialHelpClick(SimpleButton btn) {
			// The null check skips the call when nobody has subscribed.
			if (TutorialHelp != null) {
				TutorialHelp();
			}
		}

		#endregion
	}
}
