/*
 * Gathers every (first, second) index pair in the firstsCount by secondsCount grid that passes the
 * condition, then returns one of them uniformly. It returns (-1, -1) when no pair passes.
 */
using System;
using System.Collections.Generic;
using Galtenor.Primitives;

namespace Galtenor.Tools
{
    public static class RandomIndexPairPicker
    {
        /// <summary>
        /// One list is shared by all calls and cleared at the start of each call.
        /// </summary>
        private static List<Pair<int>> list = new List<Pair<int>>(256);
        
        public static Pair<int> PickRandomPair(int firstsCount, int secondsCount, Predicate<Pair<int>> condition)
        {
            list.Clear();
            
            for (int first = 0; first < firstsCount; first++)
            {
                for (int second = 0; second < secondsCount; second++)
                {
                    Pair<int> nextPair = new Pair<int>(first, second);
                    if (condition(nextPair))
                        list.Add(nextPair);
                }
            }
            
            if (list.Count <= 0)
                return new Pair<int>(-1, -1);
            
            // Each passing pair is equally likely, whatever its position in the grid.
            int randomIndex = UnityEngine.Random.Range(0, list.Count);
            return list[randomIndex];
        }
    }
}
