/*
 * Maps spaceship game event ids to reaction settings (track indexes, chance, priority, and
 * optionally history depth and cooldown) and overrides GetReaction from BaseMiaReaction so that
 * lookups come from this table.
 */
using System.Collections.Generic;
using Galtenor.Engine.Events;
using Galtenor.Mia;

namespace Galtenor.Metagames.Spaceship
{
    public class SpaceshipMiaReactions : BaseMiaReaction
    {
        public const string GameOver = "GameOver";
        public const string RightAnswer = "RightAnswer";
        public const string WrongAnswer = "WrongAnswer";
        public const string FirestormDemageLow = "FirestormDemageLow";
        public const string FirestormDemageMedium = "FirestormDemageMedium";
        public const string FirestormDemagePerfect = "FirestormDemagePerfect";

        /// <summary>
        /// Static, so every instance shares one table, keyed by the constants above; GameOver alone
        /// has chance 1 and priority 100, and FirestormDemagePerfect is the only damage entry
        /// without enableCooldown.
        /// </summary>
        public static readonly Dictionary<string, ReactionData> Tracks = new Dictionary<string, ReactionData>
        {
            {GameOver, new ReactionData {TrackIndexes = new[] {0}, Chance = 1f, priority = 100}},
            {RightAnswer, new ReactionData {TrackIndexes = new[] {7, 8, 9, 13, 14, 15}, Chance = 0.3f,priority = 10,historyDepth = 2,enableCooldown = true}},
            {WrongAnswer, new ReactionData {TrackIndexes = new[] {10, 11, 12, 16, 17, 18}, Chance = 0.3f,priority = 10,historyDepth = 2,enableCooldown = true}},
            {FirestormDemageLow, new ReactionData {TrackIndexes = new[] {1, 2}, Chance = 0.3f, priority = 10,enableCooldown = true}},
            {FirestormDemageMedium, new ReactionData {TrackIndexes = new[] {3, 4}, Chance = 0.5f, priority = 10,enableCooldown = true}},
            {FirestormDemagePerfect, new ReactionData {TrackIndexes = new[] {5, 6}, Chance = 0.8f, priority = 10}}
        };
        
        public SpaceshipMiaReactions(EventSource source, string eventId) : base(source, eventId){}

        protected override ReactionData GetReaction(string eventId)
		{
            // Unknown ids yield null rather than throwing, but a null eventId throws from
            // ContainsKey.
            return Tracks.ContainsKey(eventId) ? Tracks[eventId] : null;
		}
    }
}
