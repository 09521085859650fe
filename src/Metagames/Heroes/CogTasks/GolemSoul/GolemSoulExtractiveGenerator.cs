/*
 * Carves a shape out of a full block of cubes by deleting one exposed cube per step until a target
 * count remains. Prepare marks the outer shell Removable and the inside Presents. Each Pass then
 * deletes one random Removable cube and rescans the grid, promoting cubes to Removable and pinning
 * any cube that is the only face neighbour of another. Test drives the steps: it calls Prepare
 * once and then Pass until Pass returns false. The fields arry, numLeft and numTarget carry the
 * state between passes, and GetCubes hands out that same array.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Galtenor.Tools;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Galtenor.Metagames.Heroes.CogTasks.GolemSoul
{
    public class GolemSoulExtractiveGenerator :IGolemSoulCubesGenerator
    {

        private CubicArray arry;

        private int numLeft;
        private int numTarget;

        private FastList<CubicCoords> list;

        public GolemSoulExtractiveGenerator(int size = 5)
        {
            arry = new CubicArray(size);
            // Pre-sizes the scratch list that PickRandomRemovable refills. With integer
            // arithmetic, the default size 5 gives 5*5*5*2/3 = 250/3 = 83.
            int capacity = size * size * size * 2 / 3;
            list = new FastList<CubicCoords>(capacity);
        }


        CubeItem Item(CubeState state)
        {
            return new CubeItem(state, 0);
        }

        /// <summary>
        /// A cube touching any of the six outer faces starts Removable, and anything else starts
        /// Presents. For size 5 that is 98 shell cubes around a 3x3x3 core of 27.
        /// </summary>
        private CubeItem SetInitial(CubicCoords c)
        {
            int isize = arry.Size - 1;

            if (c.i == 0 || c.i == isize)
            {
                return Item(CubeState.Removable);
            }

            if (c.j == 0 || c.j == isize)
            {
                return Item(CubeState.Removable);
            }

            if (c.k == 0 || c.k == isize)
            {
                return Item(CubeState.Removable);
            }

            //center
            return Item(CubeState.Presents);
        }

        /// <summary>
        /// Refills the grid from SetInitial so a new Test run starts from a full block, then counts
        /// down from arry.Length toward num.
        /// </summary>
        void Prepare(int num)
        {
            arry.Fill(SetInitial);
            numLeft = arry.Length;
            numTarget = num;
        }

        /// <summary>
        /// Rebuilds the candidate list from the grid on every call. When nothing is Removable it
        /// returns new CubicCoords(-1), and Pass treats a negative i as that case.
        /// </summary>
        private CubicCoords PickRandomRemovable()
        {
            list.Clear();
            list.AddRange(arry.GetWithState(CubeState.Removable));
            if(list.Count <= 0)
                return new CubicCoords(-1);

            // Unity's integer Random.Range excludes its upper bound, so i stays within 0 to Count
            // - 1.
            int i = Random.Range(0, list.Count);
            return list[i];
        }

        IEnumerable<CubicCoords> GetRaycastableNeighbors(CubicCoords coords)
        {
            CubicCoords[] neis = arry.GetAllNeighbors(coords).ToArray();
            foreach (CubicCoords cubicCoordse in neis)
            {
                if (arry.GetState(cubicCoordse) != CubeState.Empty && arry.Raycast(cubicCoordse))
                {
                    yield return cubicCoordse;
                }
            }
        }

        private void TraverseSingle(CubicCoords nei)
        {
            CubicCoords[] neis = arry.GetSideNeighbors(nei).ToArray();
            foreach (CubicCoords cubicCoordse in neis)
            {
                CubeItem ci = arry[cubicCoordse];
                if(ci.state == CubeState.Empty)
                    continue;
                if (ci.num > 0)
                    continue;

                ci.num = 1;
                arry[cubicCoordse] = ci;

                TraverseSingle(cubicCoordse);
            }

        }

        private bool TraverseNeighbors(CubicCoords c)
        {
            CubicCoords[] side = arry.GetSideNeighbors(c).ToArray();
            foreach (CubicCoords cubicCoords in side)
            {
                arry.ResetNums();
                CubeState state = arry.GetState(cubicCoords);
                arry.SetState(cubicCoords, CubeState.Empty);

                TraverseSingle(cubicCoords);

                int numInvalid = arry.Count(ci => ci.state != CubeState.Empty && ci.num <= 0);

                if (numInvalid > 0)
                    return false;

                arry.SetState(cubicCoords, state);
            }
            return true;
        }


        /// <summary>
        /// Counts the non-empty face neighbours of c. nei ends up as the last one found, which is
        /// the only one when the count is 1.
        /// </summary>
        int CalcNumLinks(CubicCoords c, out CubicCoords nei)
        {
            return CalcNumLinks(c, out nei, new CubicCoords(-1));
        }

        int CalcNumLinks(CubicCoords c, out CubicCoords nei, CubicCoords except)
        {
            int num = 0;
            nei = new CubicCoords(-1);
            foreach (CubicCoords cubicCoords in arry.GetSideNeighbors(c))
            {
                if(cubicCoords == except)
                    continue;

                if (arry.GetState(cubicCoords) != CubeState.Empty)
                {
                    num++;
                    nei = cubicCoords;
                }
            }
            return num;
        }

        /// <summary>
        /// Returns false once numLeft has reached numTarget, which ends Test; otherwise it removes
        /// one cube and returns true. It throws if no cube is Removable while the count is still
        /// above the target.
        /// </summary>
        private bool Pass()
        {
            if(numLeft <= numTarget)
                return false;

            CubicCoords rem = PickRandomRemovable();
            if(rem.i < 0)
                throw new Exception("nothing to remove");


            // Each pass removes exactly one cube. Starting from 125 cubes with num 20, Test runs
            // 105 passes.
            arry[rem] = new CubeItem(CubeState.Empty, 0);
            numLeft--;
            
            int numInvalid = 0;
            int numValid = 0;
            // Holds the coordinates pinned so far in this scan. A cube pinned through an
            // earlier-scanned neighbour is not marked Removable again when the scan reaches it.
            List<CubicCoords> pinned = new List<CubicCoords>();
            Stopwatch sw = new Stopwatch();
            sw.Start();

            foreach (CubicCoords cubicCoordse in arry.GetAllCoords())
            {
                CubeItem item = arry[cubicCoordse];
                if(item.state == CubeState.Empty)
                    continue;

                
                // Any non-empty cube for which arry.Raycast is true becomes Removable, including
                // cubes that were Presents. Within a pass, a Removable cube only turns back to
                // Presents through the pinning below.
                if (arry.Raycast(cubicCoordse) && !pinned.Exists(p => p == cubicCoordse))
                {
                    arry.SetState(cubicCoordse, CubeState.Removable);
                }

                //count neighbors
                CubicCoords nei;
                // A cube with a single non-empty face neighbour would be cut off if that neighbour
                // went. That neighbour is therefore forced to Presents and pinned, which also
                // overrides a Removable mark it received earlier in the same scan.
                int numN = CalcNumLinks(cubicCoordse, out nei);
                if (numN == 1)
                {
                    arry.SetState(nei, CubeState.Presents);
                    pinned.Add(nei);
                }
            }


            // Times the rescan and logs the elapsed milliseconds after each pass.
            sw.Stop();
            UnityEngine.Debug.LogFormat("num {0} valid {1} time {2}ms", numInvalid, numValid,
                sw.Elapsed.TotalMilliseconds);

            return true;
        }


        public IEnumerator<CubicArray> Test(int num)
        {

            Prepare(num);

            yield return arry;

            while (Pass())
            {
                yield return arry;
            }
        }

        public IList<CubicCoords> Generate(int num)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the live grid, the same instance Test yields, so a held reference reflects later
        /// passes.
        /// </summary>
        public CubicArray GetCubes()
        {
            return arry;
        }
    }
}
