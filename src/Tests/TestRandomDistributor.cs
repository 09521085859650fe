/*
 * Runs RandomDistributor once from the inspector: ticking doTheThing distributes numStimuli over
 * numLocations and logs the resulting values on one line.
 */
using Galtenor.Tools;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Tests
{
    public class TestRandomDistributor: MonoBehaviour
    {
        public bool doTheThing;
        public int numLocations = 5;
        public int numStimuli = 3;

        void OnValidate()
        {
            if (!doTheThing)
                return;
            // Reset at once so the checkbox acts like a button and each tick causes only one run.
            doTheThing = false;

            var distr = new RandomDistributor(16);
            List<int> results = new List<int>();
            distr.Distribute(numLocations, numStimuli, results);
            StringBuilder sb = new StringBuilder();
            foreach(var r in results)
                sb.AppendFormat("{0} ", r);
            Debug.Log(sb.ToString());
        }
    }
}
