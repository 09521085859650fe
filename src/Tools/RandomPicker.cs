/*
 * Chooses uniformly among the elements of a sequence that pass a condition. It enumerates the
 * sequence once, keeps the matches, and returns one at random, optionally with its position in the
 * sequence.
 */
using System;
using System.Collections.Generic;

namespace Galtenor.Tools
{
    /// <summary>
    /// Picks random element that satisfies the condition.
    /// </summary>
    public static class RandomPicker<TElement>
    {
        /// <summary>
        /// Static fields of a generic class are separate for each element type, so each TElement
        /// has its own buffers. Calls for the same type share them.
        /// </summary>
        private static List<TElement> list = new List<TElement>(256);
        private static List<KeyValuePair<int, TElement>> listKv = new List<KeyValuePair<int, TElement>>(256);

        public static TElement PickRandomElement(IEnumerable<TElement> collection, 
                                                           Predicate<TElement> condition,
                                                           out int elementIndex)
        {
            listKv.Clear();
            
            // Counts every enumerated element, rejected ones included, so the returned index is
            // the position in the original sequence. Example: with [a,b,c] and only b and c
            // passing, the result is b with 1 or c with 2.
            int indexer = 0;
            foreach (TElement element in collection)
            {
                if (condition(element))
                    listKv.Add(new KeyValuePair<int, TElement>(indexer, element));
                indexer++;
            }
            
            if (listKv.Count <= 0)
            {
                elementIndex = -1;
                // The default is null for reference types. An index of -1 is what tells a missing
                // match apart from a null element.
                return default(TElement);
            }
            
            int randomIndex = UnityEngine.Random.Range(0, listKv.Count);
            KeyValuePair<int, TElement> kv = listKv[randomIndex];
            elementIndex = kv.Key;
            return kv.Value;
        }
        
        public static TElement PickRandomElement(IEnumerable<TElement> collection, 
                                                           Predicate<TElement> condition)
        {
            list.Clear();
            
            foreach (TElement element in collection)
                if (condition(element))
                    list.Add(element);

            // Unlike the overload above, this one gives no index, so an empty result and a
            // matching default element look the same.
            if (list.Count <= 0)
                return default(TElement);
            
            int randomIndex = UnityEngine.Random.Range(0, list.Count);
            return list[randomIndex];
        }
    }
}
