/*
 * Returns a uniformly chosen number in 0..maxNumber-1 that passes the condition, or -1 when none
 * does, including when maxNumber is zero or less.
 */
using System;
using System.Collections.Generic;

namespace Galtenor.Tools
{
    /// <summary>
    /// Picks random index that satisfies the condition. -1 if no such index exists.
    /// </summary>
    public static class RandomIndexPicker
    {
        /// <summary>
        /// Shared by all calls and cleared at the start of each one.
        /// </summary>
        private static List<int> list = new List<int>(256);
        
        public static int PickRandomIndex(int maxNumber, Predicate<int> condition)
        {
            list.Clear();
            
            for (int number = 0; number < maxNumber; number++)
            {
                if (condition(number))
                    list.Add(number);
            }
            
            if (list.Count <= 0)
                return -1;
            
            int randomIndex = UnityEngine.Random.Range(0, list.Count);
            return list[randomIndex];
        }
    }
}
