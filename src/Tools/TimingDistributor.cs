/*
 * Splits one global time interval into several equal-length timelines whose starts are spread
 * evenly, then converts a global timer into each timeline's local time, progress or state.
 * DistributeOverlapped must be called before the query methods, because they index the list it
 * fills. Calling it again replaces every timeline.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Galtenor.Tools
{
    public class TimingDistributor
    {
        public enum State
        {
            Idle,
            Running,
            Finished
        }

        /// <summary>
        /// Start and length are in global seconds.
        /// </summary>
        public struct Timing
        {
            public float start;
            public float length;

            public float end => start + length;
        }

        List<Timing> list;
        public float GlobalTimeInterval => globalTimeInterval;
        float globalTimeInterval = 1;

        public float SingleTimeInterval => singleTimeInterval;
        /// <summary>
        /// Length of each timeline in seconds. Local time runs from 0 to this value, and progress
        /// is local time divided by it.
        /// </summary>
        float singleTimeInterval = 1;


        public TimingDistributor(int capacity = 16)
        {
            list = new List<Timing>(capacity);
        }

        /// <summary>
        /// Example: 3 timelines, part 0.5 and interval 2 give a gap of 0.5 split over 2 steps. The
        /// starts are 0, 0.5 and 1 s, each lasting 1 s, so they end at 1, 1.5 and 2 s.
        /// </summary>
        public void DistributeOverlapped(int numTimelines, float partOfSingleTimeline = 0.5f, float globalTimeInterval = 1)
        {
            if (partOfSingleTimeline < 0 || partOfSingleTimeline > 1)
            {
                throw new ArgumentException("overlapFactor should be in range [0,1]");
            }

            if (numTimelines < 1 || numTimelines > 1024)
            {
                throw new ArgumentException("numTimelines should be in range [1,1024]");
            }

            if (globalTimeInterval <= 0.001f)
            {
                throw new ArgumentException("globalTimeInterval should be more than 0.001");
            }


            this.globalTimeInterval = globalTimeInterval;

            list.Clear();

            // A single timeline covers the whole interval, whatever partOfSingleTimeline is.
            if (numTimelines == 1)
            {

                list.Add(new Timing
                {
                    start = 0,
                    length = globalTimeInterval
                });

                singleTimeInterval = globalTimeInterval;

                return;
            }


            singleTimeInterval = globalTimeInterval * partOfSingleTimeline;

            var left = numTimelines - 1;
            var gap = 1 - partOfSingleTimeline;

            var counter = 0f;

            for (var i = 0; i < numTimelines; ++i)
            {
                // Normalized start: the first timeline starts at 0 and the last at gap, so the
                // last one ends exactly at 1 before scaling.
                var start = gap * (counter / left);
                var end = start + partOfSingleTimeline;

                Timing timing = new Timing
                {
                    start = globalTimeInterval * start,
                    length = globalTimeInterval * (end - start)
                };

                list.Add(timing);

                counter++;
            }

        }

        /// <summary>
        /// Clamps the timer to the interval, takes its fraction through the chosen timeline clamped
        /// to 0..1, and scales that by singleTimeInterval. Before the timeline's start it gives 0;
        /// after its end it gives the full length.
        /// </summary>
        public float TimeFor(int timelineIndex, float globalTimer)
        {
            var clampedGlobal = Mathf.Clamp(globalTimer, 0, globalTimeInterval);
            var timing = list[timelineIndex];
            var relativeTimePointGlobal = (clampedGlobal - timing.start) / timing.length;
            var local = Mathf.Clamp01(relativeTimePointGlobal) * singleTimeInterval;

            return local;

        }

        /// <summary>
        /// Same as the overload below, but the state also comes from StateFor.
        /// </summary>
        public float ProgressFor(int timelineIndex, float globalTimer, out State state)
        {
            float time;
            state = StateFor(timelineIndex, globalTimer, out time);

            return time / singleTimeInterval;
        }

        public float ProgressFor(int timelineIndex, float globalTimer)
        {
            float time = TimeFor(timelineIndex, globalTimer);
            return time / singleTimeInterval;
        }


        public State StateFor(int timelineIndex, float globalTimer, out float time)
        {
            var timing = list[timelineIndex];

            // A timer exactly at the start counts as Idle, and exactly at the end counts as
            // Finished.
            if (globalTimer <= timing.start)
            {
                time = 0;
                return State.Idle;
            }

            if (globalTimer >= timing.end)
            {
                time = singleTimeInterval;
                return State.Finished;
            }

            // Only reached strictly inside the timeline, so the fraction stays between 0 and 1.
            var clampedGlobal = Mathf.Clamp(globalTimer, 0, globalTimeInterval);
            var relativeTimePointGlobal = (clampedGlobal - timing.start) / timing.length;

            time = relativeTimePointGlobal * singleTimeInterval;

            return State.Running;
        }


        public int Count => list.Count;
        public Timing this[int index] => list[index];
    }
}
