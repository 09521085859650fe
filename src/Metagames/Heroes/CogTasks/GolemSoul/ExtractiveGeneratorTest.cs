/*
 * An inspector-driven viewer that steps through the Test sequence of a
 * GolemSoulExtractiveGenerator on a size-5 cube and draws every non-empty cell with
 * Graphics.DrawMesh each frame. Stepping with Space or moveNext, or running to the end with solve,
 * first saves a clone of the state on screen. history picks which saved snapshot is drawn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Galtenor.Tools;
using UnityEngine;

namespace Galtenor.Metagames.Heroes.CogTasks.GolemSoul
{
    public class ExtractiveGeneratorTest : MonoBehaviour
    {
        [Header("Assets")]
        public Mesh mesh;
        public Material mat;

        UnityEngine.Material[] mats;

        [Header("Controls")]
        public bool moveNext;
        public int drawLayer;
        public int history;
        public bool solve;

        [Header("Appearance")]
        public float cubesDistance = 1.1f;

        [Header("Params")]
        public int numCubes = 20;
        
        GolemSoulExtractiveGenerator gen;
        FastList<CubicArray> histList = new FastList<CubicArray>(200);
        CubicArray cubes;
        IEnumerator<CubicArray> en;

        void Start()
        {
            gen = new GolemSoulExtractiveGenerator(5);
            // Two copies of mat are made, so tinting them leaves the shared asset unchanged. Draw
            // picks one by the numeric value of a cell's state, so only states 0 and 1 have a
            // material.
            mats = new Material[] {
                new Material(mat),
                new Material(mat)
            };
            mats[0].color = Color.white;
            mats[1].color = Color.yellow;
            en = gen.Test(numCubes);
            // The first MoveNext produces the starting array before any step is taken.
            en.MoveNext();
            cubes = en.Current;
        }

        void AddToHistory()
        {
            histList.Add(cubes.Clone());
        }

        void Draw()
        {
            // history is clamped to 0..Count: 0 draws the live array and n draws the nth most
            // recent snapshot, so 1 is the state just before the last step.
            if (history > histList.Count)
                history = histList.Count;
            if (history < 0)
                history = 0;
            var arr = history == 0 ? cubes : histList[histList.Count - history];            
            
            int xSize = arr.Size;
            int ySize = arr.Size;
            int zSize = arr.Size;
            // Shifts by half the size on each axis so the cube is centred at the origin, for
            // example -2.5 for size 5.
            Vector3 minBound = -new Vector3 (((float)xSize) * 0.5f, ((float)ySize) * 0.5f, ((float)zSize) * 0.5f);

            // drawLayer peels off outer shells: on size 5 a value of 1 draws only indices 1 to 3
            // on every axis.
            int minLayer = Mathf.Max(drawLayer, 0);
            int xMax = xSize - minLayer; 
            int yMax = ySize - minLayer; 
            int zMax = zSize - minLayer; 
            
            for (int x = minLayer; x < xMax; x++)
            {
                for (int y = minLayer; y < yMax; y++)
                {
                    for (int z = minLayer; z < zMax; z++)
                    {
                        var st = arr.GetState(new CubicCoords(x, y, z));
                        if (st != CubeState.Empty)
                        {
                            cubesDistance = 1.1f;
                            Vector3 offset = new Vector3(x * cubesDistance, y * cubesDistance, z * cubesDistance);
                            Material m = mats[(byte)st];
                            // DrawMesh draws for a single frame only, which is why Draw runs on
                            // every Update.
                            Graphics.DrawMesh(mesh, minBound + offset, Quaternion.identity, m, 0);
                        }
                    }
                }
            }
        }

        void Update()
        {
            if (cubes != null)
                Draw();
            if (solve)
            {
                solve = false;
                AddToHistory();
                // Each intermediate state is saved, so history can walk back through the whole
                // run.
                while (en.MoveNext())
                {
                    cubes = en.Current;
                    AddToHistory();
                }
            }
            if (Input.GetKeyDown (KeyCode.Space) || moveNext) {
                moveNext = false;
                AddToHistory();
                if (en.MoveNext())
                {
                    cubes = en.Current;
                }
                else
                {
                    en.Dispose();
                    en = null;
                }
            }
        }
    }
}
