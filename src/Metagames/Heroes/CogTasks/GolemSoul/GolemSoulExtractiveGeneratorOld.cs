/*
 * Carves a shape from a full size-cubed block of CubeState cells by repeatedly deleting a random
 * Removable cube. The Test enumerator yields the grid after every deletion. The removable list is
 * updated alongside the grid by SetCubes, CheckAll, CheckAlmostAlone and EntractOne. After each
 * deletion, CheckAll marks every Presents cube that has a clear axis line to the boundary as
 * Removable. It then follows chains of cubes that have a single face neighbour and forces those
 * neighbours to Presents, so a removal cannot leave a cube unattached. The grid Test yields is the
 * same array every time.
 */
using System;
using System.Collections.Generic;
using Galtenor.Tools;
using UnityEngine;

namespace Galtenor.Metagames.Heroes.CogTasks.GolemSoul
{
    public partial class GolemSoulExtractiveGeneratorOld : IGolemSoulCubesGenerator
    {
        private int size;
        private CubeState[,,] cubes;
        private FastList<CubicCoords> removable; 

        private FastList<CubicCoords> list = new FastList<CubicCoords>(64);

        public GolemSoulExtractiveGeneratorOld(int size = 5)
        {
            this.size = size;
            cubes = new CubeState[size,size,size];
            // Initial capacity for the removable list. For the default size 5 it is 25*2 + 5*4*2 +
            // 4*4*2 = 50 + 40 + 32 = 122.
            int capacity = size * size * 2 + size * (size - 1) * 2 + (size - 1) * (size - 1) * 2;
            removable = new FastList<CubicCoords>(capacity);
            Debug.LogFormat("launch capacity = {0}", capacity);
        }

        /// <summary>
        /// Holds the six face-neighbour offsets, one per axis direction. Neighbours are found only
        /// through these, so diagonal cubes never count as linked.
        /// </summary>
        private static readonly CubicCoords[] s_SideOffs = new[] {
            new CubicCoords(-1,0,0),
            new CubicCoords(1,0,0),
            new CubicCoords(0,1,0),
            new CubicCoords(0,-1,0),
            new CubicCoords(0,0,1),
            new CubicCoords(0,0,-1),
        };

        /// <summary>
        /// Applies setFunc to every cell and writes the result unless it is Skip. Whenever a cell
        /// moves into or out of Removable, the cell is added to or removed from removable. With
        /// checkSides set, an empty cell that would become Removable is left untouched when
        /// GetIsNeighborsAloneWithoutMe finds a neighbour that touches only that cell.
        /// </summary>
        void SetCubes(Func<CubicCoords, CubeState> setFunc, bool checkSides)
        {
            // c is a single mutable struct whose fields serve as the loop counters, so each
            // setFunc call sees the current coordinates.
            CubicCoords c = new CubicCoords();
            for (c.i = 0; c.i < size; c.i++)
            {
                for (c.j = 0; c.j < size; c.j++)
                {
                    for (c.k = 0; c.k < size; c.k++)
                    {
                        CubeState result = setFunc(c);
                        if (result != CubeState.Skip)
                        {
                            CubeState before = c.Get(cubes);
                            if (checkSides)
                                if (result == CubeState.Removable)
                                    if (before == CubeState.Empty)
                                        if (GetIsNeighborsAloneWithoutMe(c))
                                            continue;

                            if (before == CubeState.Removable && result != CubeState.Removable)
                            {
                                removable.Remove(c);
                            }else if (before != CubeState.Removable && result == CubeState.Removable)
                            {
                                removable.Add(c);
                            }

                            c.Set(cubes, result);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the in-range, non-empty face neighbours of c as a fresh list. Cells past the
        /// grid edge are dropped by InRange before the grid is read.
        /// </summary>
        IEnumerable<CubicCoords> GetCubeNeighbors(CubicCoords c)
        {
            FastList<CubicCoords> list = new FastList<CubicCoords>(s_SideOffs.Length);
            foreach (CubicCoords offs in s_SideOffs)
            {
                CubicCoords cc = c + offs;
                if (cc.InRange(size) && cc.Get(cubes) != CubeState.Empty)
                    list.Add(cc);
            }

            return list;
        }

        /// <summary>
        /// SetInitial never returns Skip, so SetCubes with it rewrites every cell. For size 5, the
        /// 98 shell cells start Removable and the 27 core cells start Presents.
        /// </summary>
        CubeState SetInitial(CubicCoords c)
        {
            int isize = size - 1;

            if (c.i == 0 || c.i == isize)
            {
                return CubeState.Removable;
            }

            if (c.j == 0 || c.j == isize)
            {
                return CubeState.Removable;
            }

            if (c.k == 0 || c.k == isize)
            {
                return CubeState.Removable;
            }

            //center
            return CubeState.Presents;
        }

        /// <summary>
        /// i is a ref to one field of c, so stepping i moves c along that axis. Returns 1 when
        /// every cell between c and index 0 is empty, including when c already sits on index 0, and
        /// returns 0 at the first non-empty cell.
        /// </summary>
        int CastNegative(ref CubicCoords c, ref int i)
        {
            if(i <= 0)
                return 1;

            for (i--; i >= 0; i--)
            {
                if(c.Get(cubes) != CubeState.Empty)
                    return 0;
            }
            return 1;
        }
        
        /// <summary>
        /// Mirrors CastNegative in the direction of index size - 1. For size 5 and i = 2 it checks
        /// indices 3 and 4, and returns 1 only if both are empty.
        /// </summary>
        int CastPositive(ref CubicCoords c, ref int i)
        {
            if (i >= size - 1)
                return 1;
            for (i++; i < size; i++)
            {
                if (c.Get(cubes) != CubeState.Empty)
                    return 0;
            }
            return 1;
        }

        /// <summary>
        /// True when at least one of the six axis-aligned lines from the cube to the boundary
        /// crosses only empty cells. c is reset to coords before each cast because every cast moves
        /// it. A cube on an outer face always passes, because its cast toward that face starts at
        /// the edge and returns 1.
        /// </summary>
        private bool Raycast(CubicCoords coords)
        {
            int hitPath = 0;

            CubicCoords c = coords;
            hitPath += CastNegative(ref c, ref c.i);

            c = coords;
            hitPath += CastPositive(ref c, ref c.i);

            c = coords;
            hitPath += CastNegative(ref c, ref c.j);

            c = coords;
            hitPath += CastPositive(ref c, ref c.j);

            c = coords;
            hitPath += CastNegative(ref c, ref c.k);

            c = coords;
            hitPath += CastPositive(ref c, ref c.k);

            return hitPath > 0;
        }

        void TestRange(CubicCoords c)
        {
            if(c.i < 0)
                throw new UnityException("WAT");
            if(c.j < 0)
                throw new UnityException("WAT");
            if(c.k < 0)
                throw new UnityException("WAT");
            if(c.i >= size)
                throw new UnityException("WAT");
            if(c.j >= size)
                throw new UnityException("WAT");
            if(c.k >= size)
                throw new UnityException("WAT");
        }

        /// <summary>
        /// Returns true when some non-empty face neighbour of cube has no other non-empty face
        /// neighbour, meaning that neighbour touches only cube. The inner loop stops at the first
        /// other link, so numNeis is only ever 0 or 1.
        /// </summary>
        private bool GetIsNeighborsAloneWithoutMe(CubicCoords cube)
        {
            foreach (CubicCoords nei in GetCubeNeighbors(cube))
            {
                int numNeis = 0;
                foreach (CubicCoords nnei in GetCubeNeighbors(nei))
                {
                    if(nnei == cube)
                        continue;
                    
                    numNeis++;
                    break;
                }

                if (numNeis <= 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Counts non-empty face neighbours other than except; nei ends up as the last one found.
        /// </summary>
        int CalcNumLinks(CubicCoords c, out CubicCoords nei, CubicCoords except)
        {
            int num = 0;
            nei = new CubicCoords(-1);
            foreach (CubicCoords cc in GetCubeNeighbors(c))
            {
                if (cc == except)
                    continue;

                num++;
                nei = cc;
            }
            return num;
        }

        /// <summary>
        /// If cube has exactly one non-empty face neighbour besides excludingCube, that neighbour
        /// is forced to Presents and dropped from removable. The check then repeats from the
        /// neighbour with cube excluded, following the chain until a cube has zero or several
        /// links. In a straight line A-B-C-D, starting at A pins B, then C, then D; D has no other
        /// link, so the chain ends there.
        /// </summary>
        private void CheckAlmostAlone(CubicCoords cube, CubicCoords excludingCube)
        {
            CubicCoords specialNei;
            int numNeis = CalcNumLinks(cube, out specialNei, excludingCube);

            if(numNeis == 1)
            {
                CubeState st = specialNei.Get(cubes);
                if (st != CubeState.Empty)
                {
                    specialNei.Set(cubes, CubeState.Presents);
                    removable.Remove(specialNei);
                }
                
                if (numNeis == 1)
                    CheckAlmostAlone(specialNei, cube);
            }
        }

        /// <summary>
        /// Runs after each deletion as two full sweeps, promoting first and pinning second. Because
        /// pinning runs last, it overrides any promotion made by the first sweep.
        /// </summary>
        private void CheckAll()
        {
            int i,j,k;
            CubicCoords cExcl = new CubicCoords(-1);
            for (i = 0; i < size; i++)
            {
                for (j = 0; j < size; j++)
                {
                    for (k = 0; k < size; k++)
                    {
                        CubicCoords c = new CubicCoords(i,j,k);
                        CubeState cube = c.Get(cubes);
                        if(cube == CubeState.Empty)
                            continue;

                        // Only Presents cubes are promoted here, so a cube already in removable is
                        // not added a second time by this sweep.
                        if (Raycast(c) && cube == CubeState.Presents)
                        {
                            cubes[i, j, k] = CubeState.Removable;
                            removable.Add(c);
                        }
                    }
                }
            }

            for (i = 0; i < size; i++)
            {
                for (j = 0; j < size; j++)
                {
                    for (k = 0; k < size; k++)
                    {
                        CubicCoords c = new CubicCoords(i,j,k);
                        CubeState cube = c.Get(cubes);
                        if(cube == CubeState.Empty)
                            continue;

                        CheckAlmostAlone(c, cExcl);
                    }
                }
            }
        }

        private void HitNeighbors(CubicCoords c)
        {
            for (int i = -1; i <= 1; i++)
            {
                for (int j = -1; j <= 1; j++)
                {
                    for (int k = -1; k <= 1; k++)
                    {
                        if (i == 0 && j == 0 && k == 0)
                            continue;  

                        CubicCoords cNei = new CubicCoords(i,j,k) + c;
                        if(!cNei.InRange(size))
                            continue;

                        CubeState nei = cNei.Get(cubes);
                        if(nei == CubeState.Empty)
                            continue;

                        if (Raycast(cNei))
                        {
                            if (GetIsNeighborsAloneWithoutMe(cNei))
                            {
                                if (nei == CubeState.Removable)
                                {
                                    cNei.Set(cubes, CubeState.Presents);
                                    removable.Remove(cNei);
                                }
                                
                            }
                            else if (nei != CubeState.Removable)
                            {
                                cNei.Set(cubes, CubeState.Removable);
                                removable.Add(cNei);
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Deletes one random entry from removable, updating the list and the grid together, then
        /// rebuilds the states with CheckAll. Throws when removable is empty, for example when
        /// pinning has left no Removable cube.
        /// </summary>
        private void EntractOne()
        {
            if (removable.Count <= 0)
                throw new Exception("removable.Count <= 0");

            // Unity's integer Random.Range excludes its upper bound, so i is a valid index into
            // removable.
            int i = UnityEngine.Random.Range(0, removable.Count);

            CubicCoords c = removable[i];
            removable.RemoveAt(i);

            c.Set(cubes, CubeState.Empty);
            CheckAll();
        }

        private void Spawn(int num)
        {
            SetCubes(SetInitial, false);

            int iMax = size * size * size;
            for (int i = iMax; i > num; i--)
            {
                EntractOne();
            }
        }


        /// <summary>
        /// Resets the whole grid to the full block, yields it once, then deletes one cube per step
        /// until num cubes remain. For size 5 and num 20 that is the initial grid plus 105 further
        /// yields. A num at or above size cubed yields only the initial grid.
        /// </summary>
        public IEnumerator<CubeState[,,]> Test(int num)
        {
            list.Clear();
            SetCubes(SetInitial, false);

            yield return cubes;

            int numCubes = size * size * size;
            while (numCubes > num)
            {
                EntractOne();
                numCubes--;
                yield return cubes;
            }
        }

        public IList<CubicCoords> Generate(int num)
        {
            list.Clear();

            Debug.LogFormat("post generate capacity = {0}", removable.Capacity);
            return list;
        }

        public CubicArray GetCubes()
        {
            throw new NotSupportedException();
        }
    }
}
