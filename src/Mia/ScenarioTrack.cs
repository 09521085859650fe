/*
 * Holds one voice clip and its time-stamped animation states, and derives named portions of the
 * clip from pairs of portion marker states. Init sorts the states by time and then builds the
 * portion list and id lookup, so it must run once before portions are read. Scenario reads states
 * by index and portions by index or id to schedule playback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Galtenor.Mia
{
	public class ScenarioTrack : MonoBehaviour
	{
		[System.Serializable]
		public class AnimationState : IComparable<AnimationState>
		{
			public enum StateType
			{
				EmotionChange,
				Highlight,
				PortionBegin,
				PortionEnd
			}

			public enum EyesType
			{
				Idle = 0,
				Yes,
				No,
				Soso,
				Hey,
				Wating,
				Sad,
				Ashamed,
			}

			public enum ActionType
			{
				Idle = 0,
				Blink,
				Question,
				Interest,
				Sad,
				Ashamed
			}

			public StateType Type;
			public float Time;
			public EyesType Eyes;
			public ActionType Action;
			public string PortionId;
			public string HighlightId;

			public bool PortionEndSwitchEmotionToIdle = true; // switch after finish only

			/// <summary>
			/// Orders states by time only, so Sort puts them in playback order; states with equal
			/// times have no guaranteed order.
			/// </summary>
			public int CompareTo(AnimationState other)
			{
				return Time.CompareTo(other.Time);
			}
		}

		public class Portion
		{
			/// <summary>
			/// Rejects a start at or after the end, so every portion has a positive Length.
			/// </summary>
			public Portion(string id, float startTime, float endTime, bool switchEmotionToIdle)
			{
				if (startTime >= endTime)
					throw new System.ArgumentException("startTime >= endTime");

				Id = id;
				StartTime = startTime;
				EndTime = endTime;
				SwitchEmotionToIdle = switchEmotionToIdle;
			}

			public string Id { get; private set; }
			public float StartTime { get; private set; }
			public float EndTime { get; private set; }
			public float Length { get { return EndTime - StartTime; } }
			public bool SwitchEmotionToIdle { get; private set; }
		}

		[SerializeField] private AudioClip clip;
		[SerializeField] private List<AnimationState> States = new List<AnimationState>();

		private List<Portion> portions = new List<Portion>();
		private Dictionary<string, Portion> portionsById = new Dictionary<string, Portion>();


		public AudioClip Clip
		{
			get { return clip; }
			// Replacing the clip discards all states; portions already built are kept.
			set
			{ 
				clip = value;
				ClearStates();
			}
		}

		void ClearStates()
		{
			States = new List<AnimationState>();
		}

		public void AddState(AnimationState state)
		{
			// A state already in the list by reference is not added twice.
			if (States.IndexOf(state) < 0)
				States.Add(state);
		}

		public void RemoveState(AnimationState state)
		{
			if (States.IndexOf(state) >= 0)
				States.Remove(state);
		}

		public void Init()
		{
			States.Sort();
			ExtractPortions();
		}

		/// <summary>
		/// Portions without an id are reachable only by index; a repeated id makes Dictionary.Add
		/// throw, so running Init twice throws on the second pass.
		/// </summary>
		void AddPortion(Portion portion)
		{
			portions.Add(portion);
			if (!string.IsNullOrEmpty(portion.Id))
				portionsById.Add(portion.Id, portion);
		}

		/// <summary>
		/// Walks the sorted states: a PortionBegin opens a portion, and the next Begin or End
		/// closes it. Example: Begin a at 1 s, Begin b at 3 s, End at 5 s gives a = 1–3 s without
		/// the idle switch and b = 3–5 s with the End's flag. An End with no open portion is
		/// ignored.
		/// </summary>
		void ExtractPortions()
		{
			AnimationState portionStart = null;

			foreach (var state in States)
			{
				if (state.Type != AnimationState.StateType.PortionBegin && state.Type != AnimationState.StateType.PortionEnd)
					continue;
				
				if (portionStart != null)
				{
					bool switchEmotionToIdle = (state.Type == AnimationState.StateType.PortionEnd) ? state.PortionEndSwitchEmotionToIdle : false;
					AddPortion(new Portion(portionStart.PortionId, portionStart.Time, state.Time, switchEmotionToIdle));
					portionStart = null;
				}
				
				if (state.Type == AnimationState.StateType.PortionBegin)
					portionStart = state;
			}

			// A Begin never closed runs to the clip's end and leaves the emotion as it is.
			if (portionStart != null)
			{
				AddPortion(new Portion(portionStart.PortionId, portionStart.Time, Clip.length, false));
				portionStart = null;
			}
		}

		public AnimationState GetState(int index)
		{
			if (index < 0 || index >= States.Count)
				return null;
			
			return States[index];
		}

		public int StatesCount { get { return States.Count; } }

		public Portion GetPortion(int index)
		{
			if (index < 0 || index >= portions.Count)
				return null;
			
			return portions[index];
		}

		/// <summary>
		/// The id must not be null, because Dictionary.TryGetValue throws on a null key; an unknown
		/// id returns null.
		/// </summary>
		public Portion GetPortionById(string portionId)
		{
			Portion portion;
			if (portionsById.TryGetValue(portionId, out portion))
				return portion;

			return null;
		}

		public int PortionsCount { get { return portions.Count; } }

	}
}
