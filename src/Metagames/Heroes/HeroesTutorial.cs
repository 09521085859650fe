/*
 * Holds the tutorial step table for the Heroes metagame: each string constant is an event id and
 * its key in Steps, mapped to a TutorialStep with a track index, an optional cog task kind, a step
 * type, an end type and a repeat flag. Every step that ends with WaitAction or WaitTrack also
 * repeats its track, while WaitClick steps never do. HeroesTutorial finds its step by event id in
 * this table, and HeroesTutorialExecutor reads the same table.
 */
using System.Collections.Generic;
using Galtenor.Engine.CogTasks;
using Galtenor.Engine.Events;
using Galtenor.Engine.Tutorials;
using Galtenor.Tutorial;

namespace Galtenor.Metagames.Heroes
{
	public class HeroesTutorial : BaseTutorialEvent
	{
		/// <summary>
		/// Each constant's value equals its name and must stay distinct, since a duplicate key in
		/// the Steps initializer throws when the type is initialized. The HeroesNNN steps set no
		/// TaskKind and are all StepType.Single, on tracks 12 to 21, 24 and 25.
		/// </summary>
		public const string Heroes001Intro = "Heroes001Intro";
		/// <summary>
		/// The only step in the table that ends with WaitTrack.
		/// </summary>
		public const string Heroes002Intro = "Heroes002Intro";
		/// <summary>
		/// Waits for an action and repeats its track, as does Heroes005Intro.
		/// </summary>
		public const string Heroes003Intro = "Heroes003Intro";
		public const string Heroes004Intro = "Heroes004Intro";
		public const string Heroes005Intro = "Heroes005Intro";
		public const string Heroes006BlueCrystal = "Heroes006BlueCrystal";
		/// <summary>
		/// The only Heroes step with no EndType, so it keeps the default while still repeating its
		/// track.
		/// </summary>
		public const string Heroes007EnergyTip = "Heroes007EnergyTip";
		public const string Heroes008EnergyBonus = "Heroes008EnergyBonus";
		public const string Heroes009MoveBonus = "Heroes009MoveBonus";
		public const string Heroes010AttackBonus = "Heroes010AttackBonus";
		/// <summary>
		/// Shares the 011 number with Heroes011CogbitsBonus but is a separate key; it uses track
		/// 25, and the cogbits step uses track 24.
		/// </summary>
		public const string Heroes011LootBonus = "Heroes011LootBonus";
	    public const string Heroes011CogbitsBonus = "Heroes011CogbitsBonus";

        /// <summary>
        /// Constellation steps use tracks 0 to 2. The RightAnswer step is the group's Final one and
        /// sets no EndType.
        /// </summary>
        public const string Constellation001AboutTask = "Constellation001AboutTask";
		public const string Constellation002AboutTask = "Constellation002AboutTask";
		public const string Constellation002RightAnswer = "Constellation002RightAnswer";

		/// <summary>
		/// Elemental steps use tracks 26 to 30. Steps 001 and 004 set neither Type nor EndType, 002
		/// and 003 wait for an action, and 005 is Final.
		/// </summary>
		public const string Elemental001AboutTask = "Elemental001AboutTask";
		public const string Elemental002AboutTask = "Elemental002AboutTask";
		public const string Elemental003AboutTask = "Elemental003AboutTask";
		public const string Elemental004AboutTask = "Elemental004AboutTask";
		public const string Elemental005AboutTask = "Elemental005AboutTask";
		
		/// <summary>
		/// GolemSoul steps use tracks 3 to 11. Steps 002 to 005 wait for an action and repeat,
		/// 008TaskEnd is Final, and 001, 006, 007 and 009 set only track and task kind.
		/// </summary>
		public const string GolemSoul001AboutTask = "GolemSoul001AboutTask";
		public const string GolemSoul002AboutTask = "GolemSoul002AboutTask";
		public const string GolemSoul003AboutTask = "GolemSoul003AboutTask";
		public const string GolemSoul004AboutTask = "GolemSoul004AboutTask";
		public const string GolemSoul005AboutTask = "GolemSoul005AboutTask";
		public const string GolemSoul006AboutTask = "GolemSoul006AboutTask";
		public const string GolemSoul007RightAnswer = "GolemSoul007RightAnswer";
		public const string GolemSoul008TaskEnd = "GolemSoul008TaskEnd";
		public const string GolemSoul009WrongAnswer = "GolemSoul009WrongAnswer";
		
		/// <summary>
		/// Polygons steps use tracks 22 and 23. Step 002 is the only Final step that also sets an
		/// EndType and TrackRepeat.
		/// </summary>
		public const string Polygons001AboutTask = "Polygons001AboutTask";
		public const string Polygons002AboutTask = "Polygons002AboutTask";

		/// <summary>
		/// Track indices are unique from 0 to 30; steps with no EndType set keep the TutorialStep
		/// default.
		/// </summary>
		public static readonly Dictionary<string, TutorialStep> Steps = new Dictionary<string, TutorialStep>
		{
			{
				Heroes001Intro,
				new TutorialStep {
					TrackIndex = 12,
					Type = TutorialStep.StepType.Single,
					EndType = TutorialStep.StepEndType.WaitClick
				}
			},
			{
				Heroes002Intro,
				new TutorialStep {
					TrackIndex = 13,
					Type = TutorialStep.StepType.Single,
					EndType = TutorialStep.StepEndType.WaitTrack,
					TrackRepeat = true
				}
			},
			{
				Heroes003Intro,
				new TutorialStep {
					TrackIndex = 14,
					Type = TutorialStep.StepType.Single,
					EndType = TutorialStep.StepEndType.WaitAction,
					TrackRepeat = true
				}
			},
			{
				Heroes004Intro,
				new TutorialStep {
					TrackIndex = 15,
					Type = TutorialStep.StepType.Single,
					EndType = TutorialStep.StepEndType.WaitClick
				}
			},
			{
				Heroes005Intro,
				new TutorialStep {
					TrackIndex = 16,
					Type = TutorialStep.StepType.Single,
					EndType = TutorialStep.StepEndType.WaitAction,
					TrackRepeat = true
				}
			},
			{
				Heroes006BlueCrystal,
				new TutorialStep {
					TrackIndex = 17,
					Type = TutorialStep.StepType.Single,
					EndType = TutorialStep.StepEndType.WaitClick
				}
			},
			{
				Heroes007EnergyTip,
				new TutorialStep {
					TrackIndex = 18,
					Type = TutorialStep.StepType.Single,
					TrackRepeat = true
				}
			},
			{
				Heroes008EnergyBonus,
				new TutorialStep {
					TrackIndex = 19,
					Type = TutorialStep.StepType.Single,
					EndType = TutorialStep.StepEndType.WaitClick
				}
			},
			{
				Heroes009MoveBonus,
				new TutorialStep {
					TrackIndex = 20,
					Type = TutorialStep.StepType.Single,
					EndType = TutorialStep.StepEndType.WaitClick
				}
			},
			{
				Heroes010AttackBonus,
				new TutorialStep {
					TrackIndex = 21,
					Type = TutorialStep.StepType.Single,
					EndType = TutorialStep.StepEndType.WaitClick
				}
			},
			{
				Heroes011CogbitsBonus,
				new TutorialStep {
					TrackIndex = 24,
					Type = TutorialStep.StepType.Single,
					EndType = TutorialStep.StepEndType.WaitClick
				}
			},
			{
				Heroes011LootBonus,
				new TutorialStep {
					TrackIndex = 25,
					Type = TutorialStep.StepType.Single,
					EndType = TutorialStep.StepEndType.WaitClick
				}
			},
			{
				Constellation001AboutTask,
				new TutorialStep {
					TrackIndex = 0,
					TaskKind = CogTaskKind.Constellation,
					EndType = TutorialStep.StepEndType.WaitClick
				}
			},
			{
				Constellation002AboutTask,
				new TutorialStep {
					TrackIndex = 1,
					TaskKind = CogTaskKind.Constellation,
					EndType = TutorialStep.StepEndType.WaitAction,
					TrackRepeat = true
				}
			},
			{
				Constellation002RightAnswer,
				new TutorialStep {
					TrackIndex = 2,
					TaskKind = CogTaskKind.Constellation,
					Type = TutorialStep.StepType.Final
				}
			},
			{
				Elemental001AboutTask,
				new TutorialStep {
					TrackIndex = 26,
					TaskKind = CogTaskKind.Elemental
				}
			},
			{
				Elemental002AboutTask,
				new TutorialStep {
					TrackIndex = 27,
					TaskKind = CogTaskKind.Elemental,
					EndType = TutorialStep.StepEndType.WaitAction,
					TrackRepeat = true
				}
			},
			{
				Elemental003AboutTask,
				new TutorialStep {
					TrackIndex = 28,
					TaskKind = CogTaskKind.Elemental,
					EndType = TutorialStep.StepEndType.WaitAction,
					TrackRepeat = true
				}
			},
			{
				Elemental004AboutTask,
				new TutorialStep {
					TrackIndex = 29,
					TaskKind = CogTaskKind.Elemental
				}
			},
			{
				Elemental005AboutTask,
				new TutorialStep {
					TrackIndex = 30,
					TaskKind = CogTaskKind.Elemental,
					Type = TutorialStep.StepType.Final
				}
			},
			{
				GolemSoul001AboutTask,
				new TutorialStep {
					TrackIndex = 3,
					TaskKind = CogTaskKind.GolemSoul
				}
			},
			{
				GolemSoul002AboutTask,
				new TutorialStep {
					TrackIndex = 4,
					TaskKind = CogTaskKind.GolemSoul,
					EndType = TutorialStep.StepEndType.WaitAction,
					TrackRepeat = true
				}
			},
			{
				GolemSoul003AboutTask,
				new TutorialStep {
					TrackIndex = 5,
					TaskKind = CogTaskKind.GolemSoul,
					EndType = TutorialStep.StepEndType.WaitAction,
					TrackRepeat = true
				}
			},
			{
				GolemSoul004AboutTask,
				new TutorialStep {
					TrackIndex = 6,
					TaskKind = CogTaskKind.GolemSoul,
					EndType = TutorialStep.StepEndType.WaitAction,
					TrackRepeat = true
				}
			},
			{
				GolemSoul005AboutTask,
				new TutorialStep {
					TrackIndex = 7,
					TaskKind = CogTaskKind.GolemSoul,
					EndType = TutorialStep.StepEndType.WaitAction,
					TrackRepeat = true
				}
			},
			{
				GolemSoul006AboutTask,
				new TutorialStep {
					TrackIndex = 8,
					TaskKind = CogTaskKind.GolemSoul
				}
			},
			{
				GolemSoul007RightAnswer,
				new TutorialStep {
					TrackIndex = 9,
					TaskKind = CogTaskKind.GolemSoul
				}
			},
			{
				GolemSoul008TaskEnd,
				new TutorialStep {
					TrackIndex = 10,
					TaskKind = CogTaskKind.GolemSoul,
					Type = TutorialStep.StepType.Final
				}
			},
			{
				GolemSoul009WrongAnswer,
				new TutorialStep {
					TrackIndex = 11,
					TaskKind = CogTaskKind.GolemSoul
				}
			},
			{
				Polygons001AboutTask,
				new TutorialStep {
					TrackIndex = 22,
					TaskKind = CogTaskKind.Polygons,
					EndType = TutorialStep.StepEndType.WaitClick
				}
			},
			{
				Polygons002AboutTask,
				new TutorialStep {
					TrackIndex = 23,
					TaskKind = CogTaskKind.Polygons,
					Type = TutorialStep.StepType.Final,
					EndType = TutorialStep.StepEndType.WaitAction,
					TrackRepeat = true
				}
			},
		};

		/// <summary>
		/// The base constructor takes the source and id first; Init then gets the id with the
		/// optional marker and hint.
		/// </summary>
		public HeroesTutorial (EventSource source, string eventId, TutorialMarker? marker = null, TutorialHintContainer hint = null) : base (source, eventId)
		{
			this.Init (eventId, marker, hint);
		}
		/// <summary>
		/// On a miss, TryGetValue sets the out value to default, so an id not in Steps yields the
		/// default TutorialStep.
		/// </summary>
		protected override TutorialStep GetStep(string eventId)
		{
			TutorialStep step;
			Steps.TryGetValue(eventId, out step);
			return step;
		}
	}
}
