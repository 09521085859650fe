/*
 * Looks up reaction data for an event id in a static table keyed by two string constants, giving
 * null for unknown ids.
 */
using System.Collections.Generic;
using Galtenor.Engine;
using Galtenor.Engine.Events;
using Galtenor.Mia;
using UnityEngine;

namespace Galtenor.Prinoza
{
	public class PrinozaMiaReactions : BaseMiaReaction
	{
		public const string OtherGame = "OtherGame";
		public const string HeroesPortal = "HeroesPortal";
	
		/// <summary>
		/// Shared by all instances; both entries use Chance 1.0, and HeroesPortal carries priority
		/// 20 against 10.
		/// </summary>
		public static readonly Dictionary<string, ReactionData> Tracks = new Dictionary<string, ReactionData>
		{
			{ OtherGame, new ReactionData { TrackIndexes = new [] { 1, 2 }, Chance = 1.0f, priority = 10 } },
			{ HeroesPortal, new ReactionData { TrackIndexes = new [] { 3 }, Chance = 1.0f, priority = 20 } }
		};
	
		public PrinozaMiaReactions(EventSource source, string eventId) : base(source, eventId)
		{
		}
	
		protected override ReactionData GetReaction(string eventId)
		{
			// The ContainsKey check keeps the indexer from throwing KeyNotFoundException on
			// unknown ids.
			return Tracks.ContainsKey(eventId)
				? Tracks[eventId]
				: null;
		}
	}
}
