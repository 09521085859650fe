/*
 * Stores a size x size x size cube of CubeItem cells in one flat array and answers spatial
 * questions about it. Cells start as Presents with num 0, and the accessors throw
 * IndexOutOfRangeException for coordinates outside the cube. The iterators hand out face
 * neighbours, the surrounding box of neighbours, all coordinates, or the coordinates in one state,
 * with k varying fastest. BoundOfSide finds the outermost non-empty layer toward a side, and
 * RaycastSides and Raycast tell along which axis directions a cell sees the border through Empty
 * cells only. Several helpers take a ref to a single field of a CubicCoords, so stepping that
 * field moves the probe.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Galtenor.Tools;

namespace Galtenor.Metagames.Heroes.CogTasks.GolemSoul
{
    public class CubicArray
    {
        public int Size { get { return size; } }
        public int Length { get { return length; } }
        int size;
        int length;
        CubeItem[] arry;

        public CubicArray(int size)
        {
            this.size = size;
            // The cell count grows as the cube of size: 5 gives 125 cells.
            length = size * size * size;
            arry = new CubeItem[length];
            Fill(new CubeItem(CubeState.Presents, 0));
        }

        CubicArray(){}

        /// <summary>
        /// CubeItem is a struct, so copying the elements gives an independent copy; later changes
        /// to either array do not reach the other.
        /// </summary>
        public CubicArray Clone()
        {
            var result = new CubicArray();
            result.size = size;
            result.length = length;
            result.arry = new CubeItem[length];
            for (int i = 0; i < length; i++)
                result.arry[i] = arry[i];
            return result;
        }

        /// <summary>
        /// Face offsets along ±i, ±j and ±k, used only for enumeration; their order is not tied to
        /// CubeSide.
        /// </summary>
        static readonly CubicCoords[] s_SideOffs = new CubicCoords[] {
            new CubicCoords(-1, 0, 0),
            new CubicCoords(1, 0, 0),
            new CubicCoords(0, 1, 0),
            new CubicCoords(0, -1, 0),
            new CubicCoords(0, 0, 1),
            new CubicCoords(0, 0, -1),
        };

        // CE: индексы в одномерном массиве для трёхмерного.
        int GetIndex(CubicCoords coords)
        {
            // Row-major layout with k fastest: on size 5, (1, 2, 3) maps to 25 + 10 + 3 = 38. The
            // value -1 flags any coordinate outside 0..size-1.
            if (coords.i < 0 || coords.i >= size ||
                coords.j < 0 || coords.j >= size ||
                coords.k < 0 || coords.k >= size)
            {
                return -1;
            }
            return coords.i * size * size + coords.j * size + coords.k;
        }

        public bool IsCoordsInRange(CubicCoords coords)
        {
            if (coords.i < 0 || coords.i >= size ||
                coords.j < 0 || coords.j >= size ||
                coords.k < 0 || coords.k >= size)
            {
                return false;
            }
            return true;
        }

        public CubeState GetState(CubicCoords coords)
        {
            int index = GetIndex(coords);
            if (index < 0)
                throw new IndexOutOfRangeException(coords.ToString());
            return arry[index].state;
        }

        public void SetState(CubicCoords coords, CubeState state)
        {
            int index = GetIndex(coords);
            if (index < 0)
                throw new IndexOutOfRangeException(coords.ToString());
            // CubeItem is a value type, so the item is read, changed and written back; changing
            // only the local copy would not reach the array.
            var item = arry[index];
            item.state = state;
            arry[index] = item;
        }

        public int GetNum(CubicCoords coords)
        {
            int index = GetIndex(coords);
            if (index < 0)
                throw new IndexOutOfRangeException(coords.ToString());
            return arry[index].num;
        }

        public CubeItem Get(CubicCoords coords)
        {
            int index = GetIndex(coords);
            if (index < 0)
                throw new IndexOutOfRangeException(coords.ToString());
            return arry[index];
        }

        public void Set(CubicCoords coords, CubeItem value)
        {
            int index = GetIndex(coords);
            if (index < 0)
                throw new IndexOutOfRangeException(coords.ToString());
            arry[index] = value;
        }

        public CubeItem this[CubicCoords coords]
        {
            get {
                return Get(coords);
            }
            set {
                Set(coords, value);
            }
        }

        /// <summary> Сцепка 1 уровня. Что можно поставить рядом с точкой
        /// </summary>
        public IEnumerable<CubicCoords> GetSideNeighbors(CubicCoords coords)
        {
            // Yields up to six face neighbours, fewer on the faces, edges and corners of the cube;
            // a corner cell gets three.
            foreach (var off in s_SideOffs)
            {
                var sc = coords + off;
                if (IsCoordsInRange(sc))
                    yield return sc;
            }
        }

        /// <summary> Координаты с соседями. Что с чем можно сцеплять
        /// </summary>
        public IEnumerable<CubicCoords> GetAllNeighbors(CubicCoords coords)
        {
            // The 3x3x3 box around coords is clipped to the grid and skips coords itself, so an
            // interior cell yields 26 coordinates and a corner cell 7.
            int min = 0;
            int max = size - 1;
            CubicCoords from = coords;
            from.i =   Math.Max(min, from.i - 1);
            from.j =   Math.Max(min, from.j - 1);
            from.k =   Math.Max(min, from.k - 1);
            CubicCoords cur = coords;
            cur.i = from.i;
            while (cur.i <= Math.Min(max, coords.i + 1))
            {
                cur.j = from.j;
                while (cur.j <= Math.Min(max, coords.j + 1))
                {
                    cur.k = from.k;
                    while (cur.k <= Math.Min(max, coords.k + 1))
                    {
                        if (cur != coords) // NB структура
                            yield return cur;
                        cur.k++;
                    }
                    cur.j++;
                }
                cur.i++;
            }
        }

        // CE: отдать координаты по по всей матрице
        public IEnumerable<CubicCoords> GetAllCoords()
        {
            // All three fields are set before the first yield, so this starting value never
            // reaches the caller; each yield hands out a copy of cur.
            CubicCoords skip = new CubicCoords(-1); // CE: структура
            CubicCoords cur = skip;
            cur.i = 0;
            while (cur.i < size)
            {
                cur.j = 0;
                while (cur.j < size)
                {
                    cur.k = 0;
                    while (cur.k < size)
                    {
                        yield return cur;
                        cur.k++;
                    }
                    cur.j++;
                }
                cur.i++;
            }
        }

        // CE: отдать координаты по по всей матрице по состоянию точки
        public IEnumerable<CubicCoords> GetWithState(CubeState state)
        {
            // Uses the same k-fastest order as GetAllCoords. States are read lazily as enumeration
            // proceeds, so changing cells mid-loop affects which later cells match.
            for (var cur = new CubicCoords(0); cur.i < size; cur.i++) // NB структура
            {
                for (cur.j = 0; cur.j < size; cur.j++)
                {
                    for (cur.k = 0; cur.k < size; cur.k++)
                    {
                        if (Get(cur).state == state)
                            yield return cur;
                    }
                }
            }
        }

        public int Count(Predicate<CubeItem> predicate)
        {
            int count = 0;
            for (int i = 0; i < arry.Length; i++)
                if (predicate(arry[i]))
                    count++;
            return count;
        }

        public void Fill(CubeItem fill)
        {
            for (int i = 0; i < length; i++)
                arry[i] = fill;
        }

        /// <summary>
        /// func sees each coordinate once in k-fastest order, and its result replaces the whole
        /// item, num included.
        /// </summary>
        public void Fill(Func<CubicCoords, CubeItem> func)
        {
            for (var cur = new CubicCoords(0); cur.i < size; cur.i++) // CE: структура
            {
                for (cur.j = 0; cur.j < size; cur.j++)
                {
                    for (cur.k = 0; cur.k < size; cur.k++)
                    {
                        var v = func(cur);
                        Set(cur, v);
                    }
                }
            }
        }

        public void ResetNums()
        {
            for (int i = 0; i < length; i++)
            {
                var item = arry[i];
                item.num = 0;
                arry[i] = item;
            }
        }

        /// <summary>
        /// Throws for coordinates outside the cube, as Get does.
        /// </summary>
        public void IncreaseNum(CubicCoords coords)
        {
            var item = Get(coords);
            item.num++;
            Set(coords, item);
        }

        /// <summary>
        /// i is a ref to one field of c, so stepping it moves the probe along that axis. It returns
        /// 1 when every cell strictly below c on that axis is Empty, including when c already sits
        /// at 0, and 0 at the first non-empty cell. c is left moved, which is why callers reset it
        /// before each cast.
        /// </summary>
        int CastNegative(ref CubicCoords c, ref int i)
        {
            if (i > 0)
            {
                i--;
                while (i >= 0) // от текущего положения прочёсываем вглубь
                {
                    if (GetState(c) != CubeState.Empty)
                        return 0;
                    i--;
                }
            }
            return 1;
        }
        /// <summary>
        /// Mirrors CastNegative toward size - 1: on size 5 a cell at 3 checks only 4, and a cell at
        /// 4 returns 1 at once.
        /// </summary>
        int CastPositive(ref CubicCoords c, ref int i)
        {
            if (i < size - 1)
            {
                i++; 
                while (i < size)
                {
                    if (GetState(c) != CubeState.Empty)
                        return 0;
                    i++;
                }
            }
            return 1;
        }

        /// <summary>
        /// seeker, u and v alias the three fields of c. seeker walks from seekerFrom to seekerTo
        /// inclusive, because seekerTo is pushed one step past the end first, and the whole u-v
        /// plane is scanned for each seeker value. It returns the first seeker value that has a
        /// non-empty cell, or -1 when none is found.
        /// </summary>
        int MinDist(ref CubicCoords c, ref int seeker, ref int u, ref int v, int seekerFrom, int seekerTo)
        {
            int sign = Math.Sign(seekerTo - seekerFrom);
            for (seeker = seekerFrom, seekerTo += sign; seeker != seekerTo; seeker += sign)
            {
                for (u = 0; u < size; u++)
                {
                    for (v = 0; v < size; v++)
                    {
                        if (GetState(c) != CubeState.Empty)
                            return seeker;
                    }

                }
            }
            return -1;
        }

        /// <summary>
        /// For Left the i layers are tried from 0 upward and for Right from size - 1 downward,
        /// likewise j for Bottom/Top and k for Back/Forward. On size 5 with filled cells only at i
        /// = 2 and 3, Left gives 2 and Right gives 3.
        /// </summary>
        public int BoundOfSide(CubeSide side)
        {
            // The starting value does not matter, because MinDist writes every field before
            // reading the cell.
            CubicCoords c = CubicCoords.Invalid; // NB структура
            
            switch (side)
            {
                case CubeSide.Left:
                    return MinDist(ref c, ref c.i, ref c.j, ref c.k, 0, size - 1);
                case CubeSide.Right:
                    return MinDist(ref c, ref c.i, ref c.j, ref c.k, size - 1, 0);
                case CubeSide.Bottom:
                    return MinDist(ref c, ref c.j, ref c.i, ref c.k, 0, size - 1);
                case CubeSide.Top:
                    return MinDist(ref c, ref c.j, ref c.i, ref c.k, size - 1, 0);
                case CubeSide.Back:
                    return MinDist(ref c, ref c.k, ref c.i, ref c.j, 0, size - 1);
                case CubeSide.Forward:
                    return MinDist(ref c, ref c.k, ref c.i, ref c.j, size - 1, 0);
                default:
                    throw new ArgumentException("side");
            }
        }

        /// <summary>
        /// Yields each side toward which coords reaches the border through Empty cells only; the
        /// state of coords itself is not checked.
        /// </summary>
        public IEnumerable<CubeSide> RaycastSides(CubicCoords coords)
        { // NB структура
            var c = coords;
            
            if (CastNegative(ref c, ref c.i) > 0) // ref i
                yield return CubeSide.Left;
            c = coords;
            if (CastPositive(ref c, ref c.i) > 0) // ref i
                yield return CubeSide.Right;
            c = coords;
            if (CastNegative(ref c, ref c.j) > 0) // ref j
                yield return CubeSide.Bottom;
            c = coords;
            if (CastPositive(ref c, ref c.j) > 0) // ref j
                yield return CubeSide.Top;
            c = coords;
            if (CastNegative(ref c, ref c.k) > 0) // ref k
                yield return CubeSide.Back;
            c = coords;
            if (CastPositive(ref c, ref c.k) > 0) // ref k
                yield return CubeSide.Forward;
        }

        /// <summary>
        /// True when at least one of the six axis directions is open, using the same casts as
        /// RaycastSides.
        /// </summary>
        public bool Raycast(CubicCoords coords)
        {
            int sum = 0;
            var c = coords;
            sum += CastNegative(ref c, ref c.i); // ref i
            c = coords;
            sum += CastPositive(ref c, ref c.i); // ref i
            c = coords;
            sum += CastNegative(ref c, ref c.j); // ref j
            c = coords;
            sum += CastPositive(ref c, ref c.j); // ref j
            c = coords;
            sum += CastNegative(ref c, ref c.k); // ref k
            c = coords;
            sum += CastPositive(ref c, ref c.k); // ref k;
            return sum > 0;
        }
    }
}
