/*
 * Holds one square layer of ElementalCube instances taken from a PrefabsPool, and builds, turns
 * and compares such layers. Generate fills a layer with a random edge-connected patch. Build
 * places each cube in the scene at (i, 0, j) plus an offset. RotateCW, RotateCCW and Randomize
 * turn the grid in place, and Recycle hands the cubes back to the pool. The static helpers work on
 * arrays of layers: StackMaps lets cubes fall toward index 0, CopyMaps rebuilds chosen layers with
 * fresh cubes, and Compare counts the cells filled in both of two layer sets, so every layer in
 * one array is expected to share the same GridSize.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Galtenor.Tools;
using UnityEngine;

namespace Galtenor.Metagames.Heroes.CogTasks.Elemental
{
    public class LayerMap
    {
        public enum BuildMode
        {
            Layers,
            Figure,
            Stack,
        }

        PrefabsPool Pool;
        int GridSize;
        /// <summary>
        /// Build places Map[i, j] at (i, 0, j), so the first index runs along x and the second
        /// along z; null marks an empty cell.
        /// </summary>
        public ElementalCube[,] Map
        {
            get;
            private set;
        }

        public LayerMap(int gridSize, PrefabsPool pool)
        {
            Pool = pool;
            GridSize = gridSize;
            Map = new ElementalCube[gridSize, gridSize];
        }

        /// <summary>
        /// Copies only occupancy: each filled cell of other gets a new cube spawned from the pool
        /// and tagged with layer, so the two maps share no instances. Cells that are empty in other
        /// keep whatever this map already held. It returns this, so CopyMaps can chain it right
        /// after the constructor.
        /// </summary>
        public LayerMap CopyMap(LayerMap other, int layer)
        {
            for (int i = 0; i < GridSize; i++) 
            {
                for (int j = 0; j < GridSize; j++) 
                {
                    if (other.Map[i, j] != null)
                        Map[i, j] = CreateCube(new Vector2(i, j), layer);
                }
            }
            return this;
        }        

        /// <summary>
        /// Grows one edge-connected patch: the first cell is random, and every later cell is drawn
        /// from the neighbours of cells already placed, so the patch stays in one piece. Cells
        /// outside the patch are not cleared.
        /// </summary>
        public void Generate(int cubesInLayer, int layer)
        {
            // The clamp keeps the loop from asking for more distinct cells than the grid has,
            // since the retry loop could then never finish; a count of 0 or less adds nothing.
            cubesInLayer = Mathf.Clamp(cubesInLayer, 0, GridSize * GridSize);

            var added = new FastList<Vector2>();
            var neighbours = new FastList<Vector2>();

            while (cubesInLayer > 0)
            {
                cubesInLayer--;

                Vector2 cube;
                // neighbours never drops cells that were later added, so a pick may land on an
                // occupied cell and is retried. While the patch is smaller than the grid it always
                // has an unused neighbour, so the retry ends.
                do 
                {
                    if (neighbours.Count == 0)
                        cube = new Vector2(UnityEngine.Random.Range(0, GridSize), UnityEngine.Random.Range(0, GridSize));
                    else
                        cube = neighbours[UnityEngine.Random.Range(0, neighbours.Count)];
                } while(added.IndexOf(cube) >= 0);
                added.Add(cube);

                int x = (int)cube.x;
                int y = (int)cube.y;
                // Only in-grid, edge-adjacent cells are offered: on a 4x4 grid, cell (0, 3) adds
                // only (1, 3) and (0, 2).
                if (x > 0) 
                    AddNeighbour(new Vector2(x - 1, y), ref neighbours);
                if (x < GridSize - 1) 
                    AddNeighbour(new Vector2(x + 1, y), ref neighbours);

                if (y > 0) 
                    AddNeighbour(new Vector2(x, y - 1), ref neighbours);
                if (y < GridSize - 1) 
                    AddNeighbour(new Vector2(x, y + 1), ref neighbours);                

                Map[x, y] = CreateCube(cube, layer);
            }
        }

        private void AddNeighbour(Vector2 cube, ref FastList<Vector2> list)
        {
            if (list.IndexOf(cube) < 0)
                list.Add(cube);
        }

        /// <summary>
        /// The pool picks the prefab at random, so two copies of the same layout can look
        /// different.
        /// </summary>
        ElementalCube CreateCube(Vector2 position, int layer)
        {
            var res = Pool.SpawnRandomOne<ElementalCube>();
            res.Init(position, layer);
            return res;
        }

        /// <summary>
        /// Drops each cube of layer index toward index 0. At each step the cube moves one layer
        /// lower while the slot below is empty, and StackTo gets its new layer; it stops at the
        /// first occupied slot or at layer 0. With index 2 and the cell empty in layers 1 and 0,
        /// the cube ends in layer 0 after two moves; layer 0 never moves.
        /// </summary>
        void Stack(int index, ref LayerMap[] maps)
        {
            for (int i = 0; i < GridSize; i++)
            {
                for (int j = 0; j < GridSize; j++)
                {
                    int up = 1;
                    int down = 0;
                    // up is always down + 1, so index - up is the slot just below the cube's
                    // current one and never goes under 0.
                    while (up < index + 1)
                    {
                        ElementalCube downCube = maps[index - down].Map[i, j];
                        ElementalCube upCube = maps[index - up].Map[i, j];
                        if (downCube != null && upCube == null)
                        {
                            maps[index - up].Map[i, j] = downCube;
                            maps[index - down].Map[i, j] = null;
                            downCube.StackTo(index - up);
                        }
                        else
                        {
                            break;
                        }
                        up++; down++;
                    }
                }
            }
        }

        public void Build(Material material, Transform parent, Vector3 offset, float rotation = 0f)
        {
            for (int i = 0; i < GridSize; i++)
            {
                for (int j = 0; j < GridSize; j++)
                {
                    var pos = new Vector3(i, 0, j);
                    var cube = Map[i, j];
                    if (cube != null)
                        cube.Build(material, parent, pos + offset, rotation);
                }
            }
        }

        /// <summary>
        /// Turns the square a quarter in place by cycling four cells at a time, ring by ring from
        /// the border inward; for odd GridSize the centre cell stays put. RotateCCW applies the
        /// inverse cycle, so one call of each restores the map.
        /// </summary>
        public void RotateCW()
        {
            for (int i = 0; i < GridSize / 2; i++)
            {
                for (int j = i; j < GridSize - i - 1; j++)
                {
                    var temp = Map[i, j];
                    Map[i, j] = Map[GridSize - j - 1, i];
                    Map[GridSize - j - 1, i] = Map[GridSize - i - 1, GridSize - j - 1];
                    Map[GridSize - i - 1, GridSize - j - 1] = Map[j, GridSize - i - 1];
                    Map[j, GridSize - i - 1] = temp;
                }
            }
        }

        public void RotateCCW()
        {
            for (int i = 0; i < GridSize / 2; i++)
            {
                for (int j = i; j < GridSize - i - 1; j++)
                {
                    var temp = Map[i, j];
                    Map[i, j] = Map[j, GridSize - i - 1];
                    Map[j, GridSize - i - 1] = Map[GridSize - i - 1, GridSize - j - 1];
                    Map[GridSize - i - 1, GridSize - j - 1] = Map[GridSize - j - 1, i];
                    Map[GridSize - j - 1, i] = temp;
                }
            }
        }

        /// <summary>
        /// Applies 1 to 3 quarter turns with a random direction each, so opposite turns can cancel
        /// and leave the layout unchanged.
        /// </summary>
        public void Randomize()
        {
            int times = UnityEngine.Random.Range(1, 4);
            while (times > 0)
            {
                times--;
                var counterClockwise = UnityEngine.Random.value > 0.5f;
                if (counterClockwise)
                    RotateCCW();
                else
                    RotateCW();
            }
        }

        /// <summary>
        /// Returns every cube to the pool; Map still holds the same references afterwards.
        /// </summary>
        public void Recycle()
        {
            for (int i = 0; i < GridSize; i++)
            {
                for (int j = 0; j < GridSize; j++)
                {
                    var cube = Map[i, j];
                    if (cube != null)
                        Pool.Recycle(cube);
                }   
            }
        }

        /// <summary>
        /// Counts the cells filled in both maps, whatever cubes fill them; other must be at least
        /// GridSize on each side.
        /// </summary>
        public int Compare(LayerMap other)
        {
            int count = 0;
            for (int i = 0; i < GridSize; i++)
            {
                for (int j = 0; j < GridSize; j++)
                {
                    if (other.Map[i, j] != null && Map[i, j] != null)
                        count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Sums the per-layer overlap over the first cap layers, so both arrays need at least cap
        /// entries.
        /// </summary>
        public static int Compare(LayerMap[] x, LayerMap[] y, int cap)
        {
            int result = 0;
            for (int i = 0; i < cap; i++)
            {
                result += x[i].Compare(y[i]);
            }
            return result;
        }

        /// <summary>
        /// Runs from layer 0 upward, so lower layers have already settled when a higher one falls
        /// onto them.
        /// </summary>
        public static void StackMaps(LayerMap[] maps)
        {
            for (int indLayer = 0; indLayer < maps.Length; indLayer++)
            {
                maps[indLayer].Stack(indLayer, ref maps);
            }
        }

        /// <summary>
        /// result[i] mirrors the occupancy of maps[layers[i]], and its cubes carry that source
        /// layer number; the same source may be listed more than once.
        /// </summary>
        public static LayerMap[] CopyMaps(LayerMap[] maps, int[] layers, int gridSize, PrefabsPool pool)
        {
            var result = new LayerMap[layers.Length];
            for (int i = 0; i < layers.Length; i++)
            {
                int sourceLayer = layers[i];
                result[i] = new LayerMap(gridSize, pool).CopyMap(maps[sourceLayer], sourceLayer);
            }
            return result;
        }
    }
}
