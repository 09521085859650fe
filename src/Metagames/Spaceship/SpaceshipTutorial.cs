/*
 * Defines the spaceship tutorial as one static table that maps each tutorial event id to a
 * TutorialStep. A step holds a track index, its task kind, and optional step type, end type and
 * repeat settings. Each SpaceshipTutorial event looks up its own step in that table.
 * TutorialsExecutor passes the same table to its base, along with the scene's TutorialController
 * and the Spaceship metagame kind. Ids are grouped by weapon: laser drones, PewPew and FireStorm.
 */
using System;
using System.Collections.Generic;
using Galtenor.Engine;
using Galtenor.Engine.Metagames;
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.Events;
using Galtenor.Engine.Tutorials;
using Galtenor.Tutorial;

namespace Galtenor.Metagames.Spaceship {
	public class SpaceshipTutorial : BaseTutorialEvent {
		
		/// <summary>
		/// Laser ids; the greeting, enemy and player-damage steps are Single steps with no task
		/// kind, and the rest belong to the LaserDrones task.
		/// </summary>
		public const string Laser001Greetings = "Laser_001_Greetings";
	
		public const string Laser002AboutEnemy = "Laser_002_AboutEnemy";
	
		public const string Laser003ChooseWeapon = "Laser_003_ChooseWeapon";
	
		public const string Laser004AboutTask = "Laser_004_AboutTask";
	
		public const string Laser004_2AboutTask = "Laser004_2AboutTask";
	
		public const string Laser004_3AboutTask = "Laser004_3AboutTask";
	
		public const string Laser005WrongAnswer = "Laser_005_WrongAnswer";
	
		public const string Laser006RightAnswer = "Laser_006_RightAnswer";
	
		public const string Laser007_2BackButton = "Laser007_2BackButton";
	
		public const string Laser008DamageToPlayer = "Laser_008_DamageToPlayer";
	
		/// <summary>
		/// PewPew ids, all tied to the PewPew task kind; the table lists PewPew001AboutWeapon
		/// before PewPew001_2AboutWeapon, opposite to the order declared here.
		/// </summary>
		public const string PewPew001_2AboutWeapon = "PewPew_001_2AboutWeapon";
	
		public const string PewPew001AboutWeapon = "PewPew_001AboutWeapon";
	
		public const string PewPew002AboutTask = "PewPew_002_AboutTask";
	
		public const string PewPew003UsingButtons = "PewPew_003_UsingButtons";
	
		public const string PewPew004WrongAnswer = "PewPew_004_WrongAnswer";
	
		public const string PewPew005RightAnswer = "PewPew_005_RightAnswer";
	
		/// <summary>
		/// Firestorm ids, all tied to the FireStorm task kind and ending with a Final step.
		/// </summary>
		public const string Firestorm001AboutWeapon = "Firestorm_001_AboutWeapon";
	
		public const string Firestorm001_2AboutTask = "Firestorm001_2AboutTask";
	
		public const string Firestorm002SelectingCircle = "Firestorm002SelectingCircle";
	
		public const string Firestorm002_2SwappingCircle = "Firestorm002_2SwappingCircle";
	
		public const string Firestorm003RotatingCircle = "Firestorm_003_RotatingCircle";
	
		public const string Firestorm004FinishingTask = "Firestorm_004_FinishingTask";
		
		/// <summary>
		/// The table holds 22 entries, and each track index from 0 to 21 appears exactly once, so
		/// the track order differs from the key order. Fields left out of an entry keep their
		/// defaults. A duplicate key would make the initializer throw during static setup. Each
		/// weapon group ends with one Final step: Laser007_2BackButton, PewPew005RightAnswer and
		/// Firestorm004FinishingTask.
		/// </summary>
		public static readonly Dictionary<string, TutorialStep> Steps = new Dictionary<string, TutorialStep> {
			{
				Laser001Greetings,
				new TutorialStep{
					TrackIndex = 0,
					Type = TutorialStep.StepType.Single
				}
			},
			{
				Laser002AboutEnemy,
				new TutorialStep{
					TrackIndex = 1,
					Type = TutorialStep.StepType.Single
				}
			},
			{
				Laser003ChooseWeapon,
				new TutorialStep{
					TrackIndex = 2,
					TaskKind = CogTaskKind.LaserDrones,
					TrackRepeat = true
				}
			},
			{
				Laser004AboutTask,
				new TutorialStep{
					TrackIndex = 3,
					TaskKind = CogTaskKind.LaserDrones,
					TrackRepeat = true
				}
			},
			{
				Laser004_2AboutTask,
				new TutorialStep{
					TrackIndex = 17,
					TaskKind = CogTaskKind.LaserDrones,
					TrackRepeat = true
				}
			},
			{
				Laser004_3AboutTask,
				new TutorialStep{
					TrackIndex = 21,
					TaskKind = CogTaskKind.LaserDrones,
					EndType = TutorialStep.StepEndType.WaitAction,
					TrackRepeat = true
				}
			},
			{
				Laser005WrongAnswer,
				new TutorialStep{
					TrackIndex = 4,
					TaskKind = CogTaskKind.LaserDrones
				}
			},
			{
				Laser006RightAnswer,
				new TutorialStep{
					TrackIndex = 5,
					TaskKind = CogTaskKind.LaserDrones
				}
			},
			{
				Laser007_2BackButton,
				new TutorialStep{
					TrackIndex = 6,
					TaskKind = CogTaskKind.LaserDrones,
					Type = TutorialStep.StepType.Final
				}
			},
			{
				Laser008DamageToPlayer,
				new TutorialStep{
					TrackIndex = 7,
					Type = TutorialStep.StepType.Single
				}
			},
			{
				PewPew001AboutWeapon,
				new TutorialStep{
					TrackIndex = 20,
					TaskKind = CogTaskKind.PewPew
				}
			},
			{
				PewPew001_2AboutWeapon,
				new TutorialStep{
					TrackIndex = 8,
					TaskKind = CogTaskKind.PewPew,
					EndType = TutorialStep.StepEndType.WaitAction,
					TrackRepeat = true
				}
			},
			{
				PewPew002AboutTask,
				new TutorialStep{
					TrackIndex = 9,
					TaskKind = CogTaskKind.PewPew,
					TrackRepeat = true
				}
			},
			{
				PewPew003UsingButtons,
				new TutorialStep{
					TrackIndex = 10,
					TaskKind = CogTaskKind.PewPew,
					EndType = TutorialStep.StepEndType.WaitAction,
					TrackRepeat = true
				}
			},
			{
				PewPew004WrongAnswer,
				new TutorialStep{
					TrackIndex = 11,
					TaskKind = CogTaskKind.PewPew
				}
			},
			{
				PewPew005RightAnswer,
				new TutorialStep{
					TrackIndex = 12,
					TaskKind = CogTaskKind.PewPew,
					Type = TutorialStep.StepType.Final
				}
			},
			{
				Firestorm001AboutWeapon,
				new TutorialStep{
					TrackIndex = 13,
					TaskKind = CogTaskKind.FireStorm
				}
			},
			{
				Firestorm001_2AboutTask,
				new TutorialStep{
					TrackIndex = 14,
					TaskKind = CogTaskKind.FireStorm
				}
			},
			{
				Firestorm002SelectingCircle,
				new TutorialStep{
					TrackIndex = 18,
					TaskKind = CogTaskKind.FireStorm,
					EndType = TutorialStep.StepEndType.WaitAction,
					TrackRepeat = true
				}
			},
			{
				Firestorm002_2SwappingCircle,
				new TutorialStep{
					TrackIndex = 19,
					TaskKind = CogTaskKind.FireStorm,
					EndType = TutorialStep.StepEndType.WaitAction,
					TrackRepeat = true
				}
			},
			{
				Firestorm003RotatingCircle,
				new TutorialStep{
					TrackIndex = 15,
					TaskKind = CogTaskKind.FireStorm,
					EndType = TutorialStep.StepEndType.WaitAction,
					TrackRepeat = true
				}
			},
			{
				Firestorm004FinishingTask,
				new TutorialStep{
					TrackIndex = 16,
					TaskKind = CogTaskKind.FireStorm,
					Type = TutorialStep.StepType.Final
				}
			}
		};
		
		/// <summary>
		/// Marker and hint are optional and are passed on to Init together with the event id after
		/// the base constructor has run.
		/// </summary>
		public SpaceshipTutorial(EventSource source, string eventId, TutorialMarker? marker = null, TutorialHintContainer hint = null) : base(source, eventId) {
			Init(eventId, marker, hint);
		}
		
		protected override TutorialStep GetStep(string eventId) {
			TutorialStep step;
			// An id missing from the table leaves step at its default value and is returned like
			// that, without an error.
			Steps.TryGetValue(eventId, out step);
			return step;
		}
	}
	
	
	/// <summary>
	/// This empty subclass gives the executor a concrete type to look for in the scene.
	/// </summary>
	public class TutorialController : BaseTutorialController {
	}
	
	
	public class TutorialsExecutor : BaseTutorialExecutor {
		protected override BaseTutorialController FindController() {
			// FindObjectOfType returns the first active TutorialController it finds, or null if
			// the scene has none.
			return UnityEngine.Object.FindObjectOfType<TutorialController>();
		}
		
		protected override Dictionary<string, TutorialStep> TutorialSteps {
			get {
				// This returns the same shared dictionary that SpaceshipTutorial uses, so a change
				// made through one is visible in the other.
				return SpaceshipTutorial.Steps;
			}
		}
		
		protected override MetagameKind GetMetagameKind() {
			return MetagameKind.Spaceship;
		}
	}
}
