using System.Collections.Generic;
using Galtenor.Engine.Events;
using Event = Galtenor.Engine.Events.Event;
using UnityEngine;

namespace Galtenor.Mia
{
    public abstract class BaseMiaReaction : Event
    {
        protected abstract ReactionData GetReaction(string eventId);

        protected BaseMiaReaction(EventSource source, string eventId) : base(source, eventId) { }

        public ReactionData Reaction
        {
            get { return GetReaction(EventId); }
        }

        public class ReactionData
        {
            public float Chance;
            public int[] TrackIndexes;
            public int priority;
            public int historyDepth;
            public bool enableCooldown;
            
            private Queue<int> historyQueue;
            
            
            public int RandomTrackIndex
            {
                get
                {
                    int index = 0;
                    do
                    {
                        // An empty TrackIndexes throws here.
                        index = TrackIndexes[Random.Range(0, TrackIndexes.Length)];
                    } 
                    while (TrackIndexes.Length > historyDepth && IsInHistory(index));

                    return index;
                }
            }

            /// <summary>
            /// A miss also records the index as played, so every check changes the history.
            /// </summary>
            private bool IsInHistory(int index)
            {
                // make sure to not save the history if the history is useless
                if (historyDepth <= 0) return false;

                if (historyQueue == null)
                {
                    historyQueue = new Queue<int>(historyDepth);
                }

                if (historyQueue.Contains(index))
                {
                    return true;
                }
                
                // make sure to not allow to store more than the queue depths
                if (historyQueue.Count >= historyDepth)
                {
                    // Drops the oldest pick; with depth 2, picks 1, 2, 3 leave {2, 3}.
                    historyQueue.Dequeue();
                }
                
                historyQueue.Enqueue(index);
                
                return false;
            }
        }
    }
}
