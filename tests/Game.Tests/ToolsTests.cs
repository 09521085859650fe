using System;
using System.Collections.Generic;
using System.Linq;
using Galtenor.Engine.Tools;
using Galtenor.Tools;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ToolsTests
    {
        [Fact]
        public void CryptoHashesAndHexStrings()
        {
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Crypto.CalculateMD5Hash("abc"));
            byte[] bytes = { 0x01, 0xAB, 0xF0 };
            Assert.Equal("01ABF0", Crypto.ByteArrayToHexString(bytes));
            // The second argument is a start offset, so skipping the first byte leaves ABF0.
            Assert.Equal("ABF0", Crypto.ByteArrayToHexString(bytes, 1));
            // Hashing the whole array equals hashing offset 0 with count 3, while a count of 2
            // gives a different hash.
            Assert.True(Crypto.ByteHashesEquals(Crypto.CalculateMD5Hash(bytes), Crypto.CalculateMD5Hash(bytes, 0, 3)));
            Assert.False(Crypto.ByteHashesEquals(Crypto.CalculateMD5Hash(bytes), Crypto.CalculateMD5Hash(bytes, 0, 2)));
        }

        [Fact]
        public void ParamsDictRoundTripsThroughJson()
        {
            var dict = new ParamsDict<string>();
            dict["FireStorm_level"] = "3";
            var copy = ParamsDict<string>.Deserialize(dict.Serialize());
            Assert.Equal("3", copy["FireStorm_level"]);
            // A missing key reads as null instead of throwing, and ContainsKey is still false
            // afterwards, so the read does not insert it.
            Assert.Null(copy["missing"]);
            Assert.False(copy.ContainsKey("missing"));

            // The copy constructor gives an independent dictionary: changing the clone leaves the
            // source at 3.
            var clone = new ParamsDict<string>(dict);
            clone["FireStorm_level"] = "4";
            Assert.Equal("3", dict["FireStorm_level"]);
            // Malformed JSON yields null rather than an exception.
            Assert.Null(ParamsDict<string>.Deserialize("{not json"));
        }

        [Fact]
        public void RandomSetPicksDistinctIndicesOutsideTheExcluded()
        {
            var picked = new List<int>();
            // Excluding multiples of 3 leaves 1, 2, 4, 5, 7 and 8, which is six candidates, so
            // five picks fit but seven must throw.
            new RandomDistributor().RandomSet(10, 5, picked, i => i % 3 == 0);
            Assert.Equal(5, picked.Distinct().Count());
            Assert.All(picked, i => Assert.True(i >= 0 && i < 10 && i % 3 != 0));
            Assert.Throws<ArgumentException>(() => new RandomDistributor().RandomSet(10, 7, picked, i => i % 3 == 0));
        }

        [Fact]
        public void DistributeRepeatsAStimulusOnlyAfterAFullRound()
        {
            for (int run = 0; run < 20; run++)
            {
                var picked = new List<int>();
                // With 3 stimuli and 8 picks, picks 0-2 and 3-5 are each a full round of 0, 1, 2,
                // and the last two are distinct because the third round is cut short. The outer
                // loop repeats the check because the order is random.
                new RandomDistributor(4).Distribute(8, 3, picked);
                Assert.Equal(8, picked.Count);
                Assert.Equal(new[] { 0, 1, 2 }, picked.Take(3).OrderBy(i => i));
                Assert.Equal(new[] { 0, 1, 2 }, picked.Skip(3).Take(3).OrderBy(i => i));
                Assert.Equal(2, picked.Skip(6).Distinct().Count());
            }
        }

        [Fact]
        public void TimingDistributorStaggersOverlappedTimelines()
        {
            var td = new TimingDistributor();
            // Three timelines with 0.5 overlap over a total of 2: each lasts 1 and starts half a
            // length after the previous one, giving starts of 0, 0.5 and 1.
            td.DistributeOverlapped(3, 0.5f, 2);
            Assert.Equal(new[] { 0f, 0.5f, 1f }, Enumerable.Range(0, 3).Select(i => td[i].start));
            Assert.All(Enumerable.Range(0, 3), i => Assert.Equal(1f, td[i].length, 4));
            Assert.Equal(0.5f, td.TimeFor(1, 1f), 4);

            float time;
            // At global time 1, timeline 2 starts exactly then and still counts as Idle, timeline
            // 1 is halfway through, and timeline 0 has finished with its time equal to its full
            // length 1.
            Assert.Equal(TimingDistributor.State.Idle, td.StateFor(2, 1f, out time));
            Assert.Equal(TimingDistributor.State.Running, td.StateFor(1, 1f, out time));
            Assert.Equal(TimingDistributor.State.Finished, td.StateFor(0, 1f, out time));
            Assert.Equal(1f, time);

            // A single timeline spans the whole interval, so the reported interval is the total 2.
            td.DistributeOverlapped(1, 0.5f, 2);
            Assert.Equal(2f, td.SingleTimeInterval);
            // Zero timelines and an overlap above 1 are both rejected.
            Assert.Throws<ArgumentException>(() => td.DistributeOverlapped(0));
            Assert.Throws<ArgumentException>(() => td.DistributeOverlapped(2, 1.5f));
        }

        [Fact]
        public void WeightDistributionTablePicksOnlyAllowedPositiveWeights()
        {
            // The weights are 0, 5 and 2. With index 1 excluded, only index 2 has positive weight.
            // Allowing only index 0 leaves no positive weight, which returns -1.
            var table = new GameObject("table").AddComponent<WeightDistributionTableHolder>().Table;
            for (int i = 0; i < 50; i++)
            {
                int picked = table.WeightedRandom(index => index != 1);
                Assert.Equal(2, picked);
            }
            Assert.Equal(-1, table.WeightedRandom(index => index == 0));

            // The roll may land on the total (this seed draws 1 first): the last allowed entry takes it.
            UnityEngine.Random.InitState(1077281552);
            Assert.Equal(2, table.WeightedRandom(index => true));
        }

        [Fact]
        public void PermutationsFindTheBestRingAlignment()
        {
            // The second ring is the first ring rotated, so the best alignment matches all 3
            // positions. The search reports this through both MaxMatches and the Complete event,
            // and it leaves the first ring in place.
            var rings = new[] { new[] { 1, 2, 3 }, new[] { 3, 1, 2 } };
            var perm = new Permutations<int>();
            int completeMatches = -1;
            perm.Complete += (matches, permutes) => completeMatches = matches;
            perm.Permute(rings);
            Assert.Equal(3, perm.MaxMatches);
            Assert.Equal(3, completeMatches);
            Assert.Equal(18, perm.Permutes);
            Assert.Equal(new[] { 1, 2, 3 }, rings[0]);

            // Rotating by -1 turns 3,1,2 into 1,2,3, so a negative step shifts elements toward
            // lower indices.
            Permutations<int>.RotateRing(rings, 1, -1);
            Assert.Equal(new[] { 1, 2, 3 }, rings[1]);
        }

        [Fact]
        public void AThreadedTaskThatThrowsLeavesItsWorkerRunningTheNextTask()
        {
            Host.Reset();
            var queue = new ThreadedTasksQueue(1);
            var done = new System.Threading.ManualResetEventSlim();
            // The only worker's first task throws. The second task signalling within five seconds
            // shows the worker survived the exception.
            queue.AddTask(() => { throw new InvalidOperationException("no board"); });
            queue.AddTask(done.Set);
            Assert.True(done.Wait(5000));
            queue.CloseNow();
        }
    }

    // A table's weights are set in the scene before its Awake runs.
    public class WeightDistributionTableHolder : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake, which AddComponent runs at once on an active object.
        /// </summary>
        public WeightDistributionTable Table;

        private void Awake()
        {
            var go = new GameObject("weights");
            // Keeping the object inactive defers the table's Awake until reactivation, after its
            // weights are assigned.
            go.SetActive(false);
            Table = go.AddComponent<WeightDistributionTable>();
            Table.weights = new[] { 0f, 5f, 2f };
            go.SetActive(true);
        }
    }
}
