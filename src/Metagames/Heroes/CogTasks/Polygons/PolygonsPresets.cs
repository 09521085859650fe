/*
 * Turns a figure type and a symbol count into randomized symbol layouts for the Polygons task.
 * Each preset is a hand-written array of slot numbers between 1 and its symbol count, 4 long for
 * Tetrahedron, 5 for Pyramid and 6 for Cube and Hexahedron. GetRandomSymbols filters the presets
 * by figure type and symbol count and draws one random ordering of the ids 0 to 6. For each
 * stimulus it then picks an unused layout and maps its slot numbers through that ordering. Because
 * the ordering is drawn once per call, equal slot numbers become the same id in every stimulus of
 * that call.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Galtenor.Metagames.Heroes.CogTasks.Polygons
{

    public static class PolygonsPresets
    {
        /// <summary>
        /// Size of the id permutation. Every preset value must lie between 1 and this value,
        /// because SelectIndexes reads indexes[value - 1] and a larger value would throw
        /// IndexOutOfRangeException.
        /// </summary>
        private const int SYMBOLS_MAX = 7;

        /// <summary>
        /// Entries with the same figure type and symbol count form one pool for GetRandomSymbols,
        /// and each draw is uniform over that pool. The same array can appear more than once: in
        /// the six-symbol Cube group, two layouts are listed twice. Each copy doubles that layout's
        /// chance on the first draw, and the removal after a draw takes out all copies together.
        /// </summary>
        private static readonly List<SymbolsPreset> presets = new List<SymbolsPreset>{
            new SymbolsPreset(PolygonsTask.FigureType.Tetrahedron, 4, new[]{4, 2, 1, 3}),
            new SymbolsPreset(PolygonsTask.FigureType.Tetrahedron, 4, new[]{3, 2, 1, 4}),

            new SymbolsPreset(PolygonsTask.FigureType.Pyramid, 5, new[]{2, 4, 3, 1, 5}),
            new SymbolsPreset(PolygonsTask.FigureType.Pyramid, 5, new[]{3, 4, 2, 1, 5}),
            new SymbolsPreset(PolygonsTask.FigureType.Pyramid, 5, new[]{3, 2, 4, 1, 5}),
            new SymbolsPreset(PolygonsTask.FigureType.Pyramid, 5, new[]{4, 2, 3, 1, 5}),
            new SymbolsPreset(PolygonsTask.FigureType.Pyramid, 5, new[]{4, 3, 2, 1, 5}),
            new SymbolsPreset(PolygonsTask.FigureType.Pyramid, 5, new[]{2, 3, 4, 1, 5}),

            new SymbolsPreset(PolygonsTask.FigureType.Cube, 4, new[]{2, 4, 3, 3, 4, 1}),
            new SymbolsPreset(PolygonsTask.FigureType.Cube, 4, new[]{4, 4, 3, 3, 2, 1}),
            new SymbolsPreset(PolygonsTask.FigureType.Cube, 4, new[]{2, 4, 3, 4, 3, 1}),
            new SymbolsPreset(PolygonsTask.FigureType.Cube, 4, new[]{4, 2, 3, 4, 3, 1}),
            new SymbolsPreset(PolygonsTask.FigureType.Cube, 4, new[]{3, 2, 4, 3, 4, 1}),

            new SymbolsPreset(PolygonsTask.FigureType.Cube, 5, new[]{4, 5, 2, 3, 5, 1}),
            new SymbolsPreset(PolygonsTask.FigureType.Cube, 5, new[]{4, 5, 3, 2, 5, 1}),
            new SymbolsPreset(PolygonsTask.FigureType.Cube, 5, new[]{5, 4, 1, 2, 3, 5}),
            new SymbolsPreset(PolygonsTask.FigureType.Cube, 5, new[]{5, 3, 1, 2, 4, 5}),
            new SymbolsPreset(PolygonsTask.FigureType.Cube, 5, new[]{5, 1, 3, 2, 4, 5}),

            new SymbolsPreset(PolygonsTask.FigureType.Cube, 6, new[]{2, 6, 3, 4, 5, 1}),
            new SymbolsPreset(PolygonsTask.FigureType.Cube, 6, new[]{2, 5, 3, 4, 6, 1}),
            new SymbolsPreset(PolygonsTask.FigureType.Cube, 6, new[]{2, 6, 3, 5, 4, 1}),
            new SymbolsPreset(PolygonsTask.FigureType.Cube, 6, new[]{2, 4, 3, 5, 6, 1}),
            new SymbolsPreset(PolygonsTask.FigureType.Cube, 6, new[]{2, 6, 3, 4, 5, 1}),
            new SymbolsPreset(PolygonsTask.FigureType.Cube, 6, new[]{2, 5, 3, 4, 6, 1}),

            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 3, new[]{2, 3, 1, 2, 3, 1}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 3, new[]{2, 3, 1, 2, 1, 3}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 3, new[]{2, 3, 1, 1, 3, 2}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 3, new[]{2, 3, 1, 3, 1, 2}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 3, new[]{2, 2, 1, 3, 1, 3}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 3, new[]{2, 2, 3, 1, 1, 3}),

            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 4, new[]{3, 2, 1, 4, 2, 1}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 4, new[]{3, 2, 1, 4, 1, 2}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 4, new[]{3, 4, 1, 2, 2, 1}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 4, new[]{3, 4, 1, 2, 1, 2}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 4, new[]{3, 2, 2, 1, 4, 1}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 4, new[]{3, 1, 1, 4, 2, 2}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 4, new[]{3, 2, 2, 4, 1, 1}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 4, new[]{3, 1, 1, 2, 4, 2}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 4, new[]{3, 1, 1, 2, 2, 4}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 4, new[]{3, 2, 2, 1, 1, 4}),

            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 5, new[]{2, 1, 1, 3, 5, 4}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 5, new[]{2, 1, 1, 3, 4, 5}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 5, new[]{2, 1, 1, 4, 5, 3}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 5, new[]{2, 1, 1, 4, 3, 5}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 5, new[]{2, 1, 1, 5, 4, 3}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 5, new[]{2, 1, 1, 5, 3, 4}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 5, new[]{2, 3, 1, 4, 5, 1}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 5, new[]{2, 1, 4, 3, 5, 1}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 5, new[]{2, 4, 3, 1, 5, 1}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 5, new[]{2, 3, 1, 4, 1, 5}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 5, new[]{2, 1, 4, 3, 1, 5}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 5, new[]{2, 4, 3, 1, 1, 5}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 5, new[]{2, 3, 1, 5, 4, 1}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 5, new[]{2, 1, 5, 3, 4, 1}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 5, new[]{2, 5, 3, 1, 4, 1}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 5, new[]{2, 3, 1, 5, 1, 4}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 5, new[]{2, 1, 5, 3, 1, 4}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 5, new[]{2, 5, 3, 1, 1, 4}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 5, new[]{2, 4, 1, 5, 3, 1}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 5, new[]{2, 1, 5, 4, 3, 1}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 5, new[]{2, 5, 4, 1, 3, 1}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 5, new[]{2, 4, 1, 5, 1, 3}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 5, new[]{2, 1, 5, 4, 1, 3}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 5, new[]{2, 5, 4, 1, 1, 3}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 5, new[]{2, 4, 3, 5, 1, 1}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 5, new[]{2, 3, 5, 4, 1, 1}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 5, new[]{2, 5, 4, 3, 1, 1}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 5, new[]{2, 5, 3, 4, 1, 1}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 5, new[]{2, 3, 4, 5, 1, 1}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 5, new[]{2, 4, 5, 3, 1, 1}),

            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 6, new[]{2, 3, 1, 5, 6, 4}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 6, new[]{2, 3, 1, 5, 4, 6}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 6, new[]{2, 5, 1, 3, 4, 6}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 6, new[]{2, 5, 1, 3, 6, 4}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 6, new[]{2, 5, 1, 6, 4, 3}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 6, new[]{2, 5, 1, 6, 3, 4}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 6, new[]{2, 6, 1, 5, 4, 3}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 6, new[]{2, 6, 1, 5, 3, 4}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 6, new[]{2, 3, 1, 4, 6, 5}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 6, new[]{2, 3, 1, 4, 5, 6}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 6, new[]{2, 4, 1, 3, 5, 6}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 6, new[]{2, 4, 1, 3, 6, 5}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 6, new[]{2, 4, 3, 5, 6, 1}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 6, new[]{2, 4, 3, 5, 1, 6}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 6, new[]{2, 5, 3, 4, 6, 1}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 6, new[]{2, 5, 3, 4, 1, 6}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 6, new[]{2, 3, 1, 6, 5, 4}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 6, new[]{2, 3, 1, 6, 4, 5}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 6, new[]{2, 6, 1, 3, 5, 4}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 6, new[]{2, 6, 1, 3, 4, 5}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 6, new[]{2, 4, 3, 6, 5, 1}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 6, new[]{2, 4, 3, 6, 1, 5}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 6, new[]{2, 6, 3, 4, 5, 1}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 6, new[]{2, 6, 3, 4, 1, 5}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 6, new[]{2, 4, 1, 5, 6, 3}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 6, new[]{2, 4, 1, 5, 3, 6}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 6, new[]{2, 5, 1, 4, 6, 3}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 6, new[]{2, 5, 1, 4, 3, 6}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 6, new[]{2, 5, 3, 6, 4, 1}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 6, new[]{2, 5, 3, 6, 1, 4}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 6, new[]{2, 6, 3, 5, 4, 1}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 6, new[]{2, 6, 3, 5, 1, 4}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 6, new[]{2, 4, 1, 6, 5, 3}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 6, new[]{2, 4, 1, 6, 3, 5}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 6, new[]{2, 6, 1, 4, 5, 3}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 6, new[]{2, 6, 1, 4, 3, 5}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 6, new[]{2, 5, 4, 6, 3, 1}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 6, new[]{2, 5, 4, 6, 1, 3}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 6, new[]{2, 6, 4, 5, 3, 1}),
            new SymbolsPreset(PolygonsTask.FigureType.Hexahedron, 6, new[]{2, 6, 4, 5, 1, 3})
        };

        /// <summary>
        /// Pairs a layout array with the figure type and symbol count it belongs to. The
        /// constructor stores the array reference as given and Preset returns that same reference,
        /// so lists built from Preset share the table's arrays; the code here only reads them.
        /// </summary>
        private struct SymbolsPreset
        {
            int[] preset;
            int numSymbols;
            PolygonsTask.FigureType figureType;

            public SymbolsPreset(PolygonsTask.FigureType figureType, int numSymbols, int[] preset)
            {
                this.preset = preset;
                this.numSymbols = numSymbols;
                this.figureType = figureType;
            }

            public int[] Preset { get { return preset; } private set { preset = value; } }
            public int NumSymbols { get { return numSymbols; } private set { numSymbols = value; } }
            public PolygonsTask.FigureType FigureType { get { return figureType; } private set { figureType = value; } }
        }

        /// <summary>
        /// Returns numStimuli arrays of symbol ids in 0 to 6, one per stimulus, each as long as the
        /// matching presets. numStimuli must not exceed the number of distinct layouts for this
        /// figure type and symbol count: once the pool is empty, indexing the empty list throws
        /// ArgumentOutOfRangeException. A numStimuli of 0 returns an empty array.
        /// </summary>
        public static int[][] GetRandomSymbols(PolygonsTask.FigureType figureType, int numSymbols, int numStimuli)
        {
            // This list is built fresh on each call, so removing drawn layouts from it never
            // touches the shared presets list.
            List<int[]> suitablePresets = new List<int[]>();
            foreach (var p in presets)
            {
                // Both values must match. A figure type with no preset for this symbol count
                // leaves the pool empty, and the first draw then throws.
                if (p.NumSymbols == numSymbols && p.FigureType == figureType)
                {
                    suitablePresets.Add(p.Preset);
                }
            }
            // One permutation serves every stimulus of this call, so slot number k maps to the
            // same id in all of them; each new call draws a fresh permutation.
            int[] indexes = RandomizeIndexes();
            int[][] res = new int[numStimuli][];
            for (int i = 0; i < numStimuli; ++i)
            {
                // Random.Range with int bounds excludes the upper bound, so the pick is uniform
                // over the layouts still in the pool.
                int[] preset = suitablePresets[Random.Range(0, suitablePresets.Count)];
                // Removing every array equal to the chosen one means the next draw cannot return
                // the same layout again.
                suitablePresets.RemoveAll(layout => layout.SequenceEqual(preset));
                // SelectIndexes returns a new array, so a caller that changes a result does not
                // alter the preset it came from.
                res[i] = SelectIndexes(indexes, preset);
            }
            return res;
        }

        /// <summary>
        /// Maps each one-based slot number in preset to an id through the permutation indexes.
        /// Because indexes holds distinct values, distinct slot numbers give distinct ids and equal
        /// ones give equal ids. Example: indexes {5, 0, 3, 6, 1, 4, 2} and preset {2, 3, 1, 2, 3,
        /// 1} give {0, 3, 5, 0, 3, 5}.
        /// </summary>
        private static int[] SelectIndexes(int[] indexes, int[] preset)
        {
            int[] res = new int[preset.Length];
            for (int i = 0; i < preset.Length; ++i)
            {
                // Shifts the one-based slot number to a zero-based position; a preset value of 0
                // would give -1 and throw.
                int index = preset[i] - 1;
                res[i] = indexes[index];
            }
            return res;
        }

        /// <summary>
        /// Builds a uniform random ordering of 0 to SYMBOLS_MAX - 1 by rejection: each slot redraws
        /// until it gets a value not yet taken. With probability one it ends with every value used
        /// exactly once. The slot filled after k values are taken needs SYMBOLS_MAX / (SYMBOLS_MAX
        /// - k) draws on average, about 18 draws in total for 7 values (7 × (1 + 1/2 + … + 1/7) ≈
        /// 18.15).
        /// </summary>
        private static int[] RandomizeIndexes()
        {
            List<int> indexes = new List<int>();
            for (int i = 0; i < SYMBOLS_MAX; ++i)
            {
                int index;
                do
                {
                    // IndexOf in the loop condition is a linear scan, which stays cheap because
                    // the list never holds more than seven entries.
                    index = Random.Range(0, SYMBOLS_MAX);
                } while (indexes.IndexOf(index) >= 0);
                indexes.Add(index);
            }
            return indexes.ToArray();
        }
    }

}
