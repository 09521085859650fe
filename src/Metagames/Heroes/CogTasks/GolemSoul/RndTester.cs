using System;
using Galtenor.Engine.CogTasks;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Galtenor.Metagames.Heroes.CogTasks.GolemSoul
{
    /// <summary>
    /// Counts how often each value of Random.Range(0, range) comes up over numIterations draws, so
    /// the spread can be inspected in the Inspector.
    /// </summary>
    public class RndTester : MonoBehaviour
    {
        public int[] distribution;
        public int range = 3;
        public int numIterations = 100000;

        void Start()
        {
            distribution = new int[range];
            for (int i = 0; i < numIterations; ++i) {
                // The int overload excludes the upper bound, so value is 0..range-1 and always
                // indexes distribution.
                int value = Random.Range(0, range);
                distribution[value] += 1;
            }
        }
    }
}
