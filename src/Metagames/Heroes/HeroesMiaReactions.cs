/*
 * Holds the reaction settings for three Heroes event ids in a static table that every instance
 * shares; the GetReaction override answers an event id by looking it up there.
 */
using System.Collections.Generic;
using Galtenor.Mia;
namespace Galtenor.Metagames.Heroes {
	
	public class HeroesMiaReactions : BaseMiaReaction {
		
		public const string GameOver = "GameOver";
		public const string RightAnswer = "RightAnswer";
		public const string WrongAnswer = "WrongAnswer";

		/// <summary>
		/// GameOver has Chance 1f and priority 100, above the 10 given to both answer reactions.
		/// </summary>
		public static readonly Dictionary<string, ReactionData> Tracks = new Dictionary<string, ReactionData>{
			{ GameOver, new ReactionData(){ TrackIndexes = new int[]{0}, Chance = 1f, priority = 100} },
			{ RightAnswer, new ReactionData(){ TrackIndexes = new int[]{1, 2, 5, 6, 10}, Chance = .3f, priority = 10, historyDepth = 2, enableCooldown = true} },
			{ WrongAnswer, new ReactionData(){ TrackIndexes = new int[]{3, 4, 7, 8}, Chance = .3f, priority = 10, historyDepth = 2, enableCooldown = true} },
		};
		
		public HeroesMiaReactions(Galtenor.Engine.Events.EventSource source, string eventId) : base(source, eventId) {}
		
		protected override ReactionData GetReaction(string eventId)
		{
			// An unknown id returns null instead of hitting the indexer's KeyNotFoundException.
			return Tracks.ContainsKey(eventId) ? Tracks[eventId] : null;
		}
	}
}
