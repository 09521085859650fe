/*
 * Holds Polygons difficulty data that can be edited in the inspector: a list of rotation ranges,
 * and a list of levels that each set a figure type and counts of faces, symbols and stimuli. Both
 * lists start as copies of static default arrays. Ticking resetToDefaults makes OnValidate clear
 * the flag and copy the defaults back in.
 */
using UnityEngine;

namespace Galtenor.Metagames.Heroes.CogTasks.Polygons
{
    public class Difficulties : MonoBehaviour
    {
        public bool resetToDefaults;
        /// <summary>
        /// Clone copies only the array. Vector2 elements are structs and get copied, but the
        /// DifficultyLevel elements below are class instances shared with DefaultLevels, so editing
        /// one's fields also edits the default.
        /// </summary>
        public Vector2[] RotationRanges = DefaultRotationRanges.Clone() as Vector2[];
        public DifficultyLevel[] DifficultyLevels = DefaultLevels.Clone() as DifficultyLevel[];

        [System.Serializable]
        public class DifficultyLevel
        {
            public PolygonsTask.FigureType figureType;
            public int numFaces;
            public int numSymbols;
            public int numStimuli;
        }

        private static DifficultyLevel[] DefaultLevels = new DifficultyLevel[]{
            new DifficultyLevel{figureType = PolygonsTask.FigureType.Hexahedron, numFaces = 6, numSymbols = 3, numStimuli = 3},
            new DifficultyLevel{figureType = PolygonsTask.FigureType.Hexahedron, numFaces = 6, numSymbols = 4, numStimuli = 3},
            new DifficultyLevel{figureType = PolygonsTask.FigureType.Hexahedron, numFaces = 6, numSymbols = 5, numStimuli = 3},
            new DifficultyLevel{figureType = PolygonsTask.FigureType.Hexahedron, numFaces = 6, numSymbols = 6, numStimuli = 3},
            new DifficultyLevel{figureType = PolygonsTask.FigureType.Cube, numFaces = 6, numSymbols = 4, numStimuli = 3},
            new DifficultyLevel{figureType = PolygonsTask.FigureType.Cube, numFaces = 6, numSymbols = 5, numStimuli = 3},
            new DifficultyLevel{figureType = PolygonsTask.FigureType.Cube, numFaces = 6, numSymbols = 6, numStimuli = 3}
        };

        /// <summary>
        /// Each entry holds a lower and an upper bound in x and y. The first entry, (0, 0), allows
        /// no spread at all.
        /// </summary>
        private static Vector2[] DefaultRotationRanges = new Vector2[]{
            new Vector2(0, 0),
            new Vector2(-60f, 60f),
            new Vector2(-90f, 90f),
            new Vector2(-180f, 180f),
            new Vector2(-360f, 360f)
        };

        private void OnValidate()
        {
            if (resetToDefaults) {
                // Clearing the flag first makes the checkbox act as a one-shot button; otherwise
                // every later validation would reset again.
                resetToDefaults = false;
                Reset();
            }
        }

        /// <summary>
        /// Unity also calls Reset when the component is first added or reset from the inspector, so
        /// new components get the defaults as well.
        /// </summary>
        private void Reset()
        {
            RotationRanges = DefaultRotationRanges.Clone() as Vector2[];
            DifficultyLevels = DefaultLevels.Clone() as DifficultyLevel[];
        }
    }

}
