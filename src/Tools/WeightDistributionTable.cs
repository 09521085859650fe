/*
 * Picks a random index from a fixed array of weights, with probability proportional to weight,
 * among the indices a caller-supplied predicate allows. Awake computes the total and allocates the
 * reusable index list that WeightedRandom fills on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Galtenor.Tools
{
    public class WeightDistributionTable : MonoBehaviour
    {
        public string tableName;
        public float[] weights;

        /// <summary>
        /// Cleared and refilled on each WeightedRandom call; it is allocated in Awake.
        /// </summary>
        List<int> available;

        float summ = -1;

        private void Awake()
        {
            if (summ < 0)
            {
                summ = weights.Sum();
            }

            if (available == null)
            {
                available = new List<int>(weights.Length);
            }
        }

        /// <summary>
        /// Only indices that the predicate accepts and that have a weight above zero take part.
        /// Returns -1 when none qualify.
        /// </summary>
        public int WeightedRandom(Func<int, bool> funcAvailable)
        {
            available.Clear();

            // This local total covers only the qualifying entries, not the whole table.
            float summ = 0;

            for (int i = 0; i < weights.Length; ++i)
            {
                if (funcAvailable(i))
                {
                    float w = weights[i];
                    if (w > 0)
                    {
                        summ += w;
                        available.Add(i);
                    }
                }

            }

            if (available.Count <= 0)
            {
                return -1;
            }

            // Unity's float Random.Range can return the maximum, which is why the last entry also
            // accepts a roll equal to the total.
            float rand = UnityEngine.Random.Range(0, summ);
            summ = 0;


            for (int i = 0; i < available.Count; ++i)
            {
                int index = available[i];
                float w = weights[index];
                // Each entry owns [start, start+w). Example: weights 1 and 3 give [0,1) and [1,4),
                // so 3 has a 75% chance.
                // The roll may equal the total, which the last entry takes.
                if (rand >= summ && (rand < summ + w || i == available.Count - 1))
                {
                    return index;
                }

                summ += w;
            }

            var json = Newtonsoft.Json.JsonConvert.SerializeObject(available);
            var wjson = Newtonsoft.Json.JsonConvert.SerializeObject(weights);

            throw new Exception($"wazzup : sum={summ} rnd={rand} available=[ {json} ] weights=[ {wjson} ]");
        }

    }
}
