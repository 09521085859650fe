/*
 * Grows a connected cluster of num cubes in a 30x30x30 bool grid, starting at the centre cell (15,
 * 15, 15). Each new cube is attached to a free face of an existing one. AddCube picks an existing
 * cube with a curve biased toward recent additions, then picks a random free side from sideOffs.
 * Spawn clears the grid and the list first, so every Generate call starts over and returns the
 * same coordsList instance in placement order.
 */
using System;
using System.Collections.Generic;
using Galtenor.Tools;
using UnityEngine;

namespace Galtenor.Metagames.Heroes.CogTasks.GolemSoul
{ 
    public class GolemSoulSequentialGeneratorOld : IGolemSoulCubesGenerator
    {
        /// <summary>
        /// The order matches sideOffs, so (int)Side indexes it, and Back + 1 = 6 is the side count
        /// passed to the picker.
        /// </summary>
        enum Side
        {
            Left,
            Right,
            Top,
            Bottom,
            Forward,
            Back
        };

        private CubicCoords cCenter;

        private CubicCoords[] sideOffs = new CubicCoords[] {
            new CubicCoords(-1,0,0),
            new CubicCoords(1,0,0),
            new CubicCoords(0,1,0),
            new CubicCoords(0,-1,0),
            new CubicCoords(0,0,1),
            new CubicCoords(0,0,-1),
        };

        /// <summary>
        /// A true cell is occupied; Spawn clears all 27,000 cells on every call.
        /// </summary>
        private bool[,,] cubesFill = new bool[30, 30, 30];

        private FastList<CubicCoords> coordsList = new FastList<CubicCoords>(32);

        public GolemSoulSequentialGeneratorOld()
        {

        }

        private void Spawn(int num)
        {
            coordsList.Clear();

            cCenter.i = cubesFill.GetLength(0) / 2;
            cCenter.j = cubesFill.GetLength(1) / 2;
            cCenter.k = cubesFill.GetLength(2) / 2;

            for (int i = 0; i < cubesFill.GetLength(0); i++)
            {
                for (int j = 0; j < cubesFill.GetLength(1); j++)
                {
                    for (int k = 0; k < cubesFill.GetLength(2); k++)
                    {
                        cubesFill[i,j,k] = false;
                    }
                }
            }

            int numLeft = num;

            PutCube(cCenter);
            numLeft--;

            // The centre cube is placed before this loop, so num of 0 or less still yields one
            // cube.
            for (; numLeft > 0; numLeft--)
            {
                AddCube(false, SquareDistribution);
            }
        }

        /// <summary>
        /// A side is available only if the offset cell lies inside the grid and is not already
        /// filled, so cubes on the grid edge offer fewer sides.
        /// </summary>
        private bool SideAvailable(CubicCoords c0, int iSide)
        {
            CubicCoords offs = sideOffs[iSide];
            CubicCoords c = c0 + offs;
            
            //not in bounds
            if(c.i < 0 || c.i >= cubesFill.GetLength(0))
                return false;

            if(c.j < 0 || c.j >= cubesFill.GetLength(1))
                return false;

            if(c.k < 0 || c.k >= cubesFill.GetLength(2))
                return false;
            
            //already set
            return !c.Get(cubesFill);
        }

        private int RandomSide(CubicCoords c)
        {
            // A negative result from the picker means no side is free, and AddCube then picks
            // another cube.
            return RandomIndexPicker.PickRandomIndex((int) Side.Back + 1, i => SideAvailable(c, i));
        }

        /// <summary>
        /// Computes 2r - r², so r = 0.5 becomes 0.75 and later entries of coordsList are picked
        /// more often.
        /// </summary>
        static float SquareDistribution(float rnd)
        {
            return -rnd*(rnd - 2);
        }
        
        private void PutCube(CubicCoords c)
        {
            c.Set(cubesFill, true);
            coordsList.Add(c);
        }

        private void AddCube(bool isAdded, Func<float, float> rndDistributionFunc)
        {
            CubicCoords c0;
            int side;

            // The loop ends only after it finds a cube with a free side.
            while (true)
            {
                //pick cube
                float rnd = UnityEngine.Random.value;
                rnd = Mathf.Clamp01(rndDistributionFunc(rnd));

                // The Min guards against a scaled value of exactly 1 indexing past the end of
                // coordsList.
                int i = Mathf.Min(Mathf.FloorToInt(rnd*coordsList.Count), coordsList.Count - 1);
                c0 = coordsList[i];

                //pick side
                side = RandomSide(c0);
                if (side < 0)
                    continue; //pick another cube

                
                break;
            }

            CubicCoords offs = sideOffs[side];
            CubicCoords cNew = c0 + offs;

            PutCube(cNew);
        }

        public IList<CubicCoords> Generate(int num)
        {
            Spawn(num);

            return coordsList;
        }

        public CubicArray GetCubes()
        {
            throw new NotSupportedException();
        }
    }
}
