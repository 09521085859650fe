/*
 * Grows a connected cluster of num cubes inside a 7x7x7 CubicArray. It starts from the centre cell
 * and attaches each new cube to an empty face neighbour of an existing one. Existing cubes are
 * chosen through a curve that favours later entries in coordsList. Generate returns coordsList in
 * placement order, and every call clears and reuses the same list and grid.
 */
using System;
using System.Collections.Generic;
using Galtenor.Tools;
using UnityEngine;

namespace Galtenor.Metagames.Heroes.CogTasks.GolemSoul
{ 
    public class GolemSoulSequentialGenerator : IGolemSoulCubesGenerator
    {
        private CubicCoords cCenter;

        CubicArray cubes = new CubicArray(7);

        private FastList<CubicCoords> coordsList = new FastList<CubicCoords>(32);

        public GolemSoulSequentialGenerator()
        {

        }

        private void Spawn(int num)
        {
            coordsList.Clear();

            cubes.Fill(new CubeItem(CubeState.Empty, 0));

            // The centre is 7/2 = 3 on each axis. Even for num 0 or less the centre cube is
            // placed, giving one cube.
            cCenter.i = cCenter.j = cCenter.k = cubes.Size/2;
            int i = num;

            PutCube(cCenter);
            i--;

            for (; i > 0; i--)
            {
                AddCube(false, SquareDistribution);
            }
        }

        /// <summary>
        /// Maps r in [0, 1] to 2r - r², which stays in [0, 1] but leans high. For example, r = 0.5
        /// gives 0.75, so with 4 listed cubes the index is floor(3.0) = 3, the newest.
        /// </summary>
        static float SquareDistribution(float rnd)
        {
            return -rnd*(rnd - 2);
        }
        
        private void PutCube(CubicCoords c)
        {
            cubes.SetState(c, CubeState.Presents);
            coordsList.Add(c);
        }

        private CubicCoords RandomNeighbor(CubicCoords c)
        {
            int index;
            // A negative index from the picker means the cube has no empty face neighbour; that
            // case returns CubicCoords.Invalid.
            CubicCoords p = RandomPicker<CubicCoords>.PickRandomElement(cubes.GetSideNeighbors(c), cc => cubes.GetState(cc) == CubeState.Empty, out index);

            return index >= 0 ? p : CubicCoords.Invalid;
        }

        private void AddCube(bool isAdded, Func<float, float> rndDistributionFunc)
        {
            CubicCoords c0;
            CubicCoords neighbor;

            // Repeats until the chosen cube has an empty face neighbour; the loop has no other
            // exit.
            while (true)
            {
                //pick cube
                float rnd = UnityEngine.Random.value;
                rnd = Mathf.Clamp01(rndDistributionFunc(rnd));

                // The Min keeps a scaled value of exactly 1 from indexing past the end of
                // coordsList.
                int i = Mathf.Min(Mathf.FloorToInt(rnd*coordsList.Count), coordsList.Count - 1);
                c0 = coordsList[i];

                neighbor = RandomNeighbor(c0);

                if (neighbor.IsInvalid)
                    continue; //pick another cube

                
                break;
            }

            PutCube(neighbor);
        }

        public IList<CubicCoords> Generate(int num)
        {
            Spawn(num);

            return coordsList;
        }

        public CubicArray GetCubes()
        {
            return cubes;
        }
    }
}
