/*
 * Holds the difficulty table for the elemental cube task as a Unity component that can be edited
 * in the inspector. Each level gives a square grid size and the number of cubes in each layer. The
 * static DefaultTable supplies the built-in values, and each instance starts from a copy of it.
 * Ticking resetToDefaults in the inspector makes OnValidate clear the flag and rebuild the
 * instance table from DefaultTable. Unity's own Reset message does the same rebuild.
 */
using System;
using UnityEngine;

namespace Galtenor.Metagames.Heroes.CogTasks.Elemental
{
   public class Difficulties : MonoBehaviour
   {
      #region static

      /// <summary>
      /// There are 100 built-in levels, ordered by GridSize from 2 up to 6, and within one grid
      /// size the rows with fewer layers come first. They run from { 02, 02 } on a 2 grid (4 cubes)
      /// to { 18, 18, 18, 18 } on a 6 grid (72 cubes). In every row, no layer holds more cubes than
      /// the one before it or more than GridSize * GridSize cells. For example, { 06, 05, 04, 03 }
      /// on a 3 grid uses 6 of the 9 cells in its first layer and 18 cubes in all.
      /// </summary>
      private static DifficultyLevel[] DefaultTable = new[]
      {
         new DifficultyLevel() { GridSize = 2, CubesInLayers = new[] { 02, 02 } },
         new DifficultyLevel() { GridSize = 2, CubesInLayers = new[] { 03, 03 } },
         new DifficultyLevel() { GridSize = 3, CubesInLayers = new[] { 04, 04 } },
         new DifficultyLevel() { GridSize = 3, CubesInLayers = new[] { 05, 05 } },
         new DifficultyLevel() { GridSize = 3, CubesInLayers = new[] { 06, 05 } },
         new DifficultyLevel() { GridSize = 3, CubesInLayers = new[] { 03, 03, 02 } },
         new DifficultyLevel() { GridSize = 3, CubesInLayers = new[] { 04, 04, 02 } },
         new DifficultyLevel() { GridSize = 3, CubesInLayers = new[] { 05, 04, 02 } },
         new DifficultyLevel() { GridSize = 3, CubesInLayers = new[] { 05, 03, 03 } },
         new DifficultyLevel() { GridSize = 3, CubesInLayers = new[] { 04, 04, 03 } },
         new DifficultyLevel() { GridSize = 3, CubesInLayers = new[] { 05, 04, 03 } },
         new DifficultyLevel() { GridSize = 3, CubesInLayers = new[] { 05, 05, 03 } },
         new DifficultyLevel() { GridSize = 3, CubesInLayers = new[] { 06, 05, 04 } },
         new DifficultyLevel() { GridSize = 3, CubesInLayers = new[] { 06, 05, 05 } },
         new DifficultyLevel() { GridSize = 3, CubesInLayers = new[] { 05, 05, 04 } },
         new DifficultyLevel() { GridSize = 3, CubesInLayers = new[] { 05, 05, 05 } },
         new DifficultyLevel() { GridSize = 3, CubesInLayers = new[] { 03, 03, 02, 02 } },
         new DifficultyLevel() { GridSize = 3, CubesInLayers = new[] { 03, 03, 03, 02 } },
         new DifficultyLevel() { GridSize = 3, CubesInLayers = new[] { 03, 03, 03, 03 } },
         new DifficultyLevel() { GridSize = 3, CubesInLayers = new[] { 04, 03, 03, 03 } },
         new DifficultyLevel() { GridSize = 3, CubesInLayers = new[] { 04, 04, 03, 03 } },
         new DifficultyLevel() { GridSize = 3, CubesInLayers = new[] { 05, 04, 03, 03 } },
         new DifficultyLevel() { GridSize = 3, CubesInLayers = new[] { 06, 04, 04, 03 } },
         new DifficultyLevel() { GridSize = 3, CubesInLayers = new[] { 06, 05, 04, 03 } },
         new DifficultyLevel() { GridSize = 3, CubesInLayers = new[] { 06, 06, 04, 04 } },
         new DifficultyLevel() { GridSize = 3, CubesInLayers = new[] { 04, 04, 04, 03 } },
         new DifficultyLevel() { GridSize = 3, CubesInLayers = new[] { 05, 04, 04, 03 } },
         new DifficultyLevel() { GridSize = 3, CubesInLayers = new[] { 06, 04, 04, 04 } },
         new DifficultyLevel() { GridSize = 3, CubesInLayers = new[] { 06, 05, 04, 04 } },
         new DifficultyLevel() { GridSize = 3, CubesInLayers = new[] { 06, 05, 05, 05 } },
         new DifficultyLevel() { GridSize = 3, CubesInLayers = new[] { 04, 04, 04, 04 } },
         new DifficultyLevel() { GridSize = 3, CubesInLayers = new[] { 05, 04, 04, 04 } },
         new DifficultyLevel() { GridSize = 3, CubesInLayers = new[] { 05, 05, 04, 04 } },
         new DifficultyLevel() { GridSize = 3, CubesInLayers = new[] { 05, 05, 05, 04 } },
         new DifficultyLevel() { GridSize = 3, CubesInLayers = new[] { 05, 05, 05, 05 } },
         
         new DifficultyLevel() { GridSize = 4, CubesInLayers = new[] { 12, 04, 03 } },
         new DifficultyLevel() { GridSize = 4, CubesInLayers = new[] { 11, 04, 03 } },
         new DifficultyLevel() { GridSize = 4, CubesInLayers = new[] { 10, 04, 03 } },
         
         new DifficultyLevel() { GridSize = 4, CubesInLayers = new[] { 09, 04, 03 } },
         new DifficultyLevel() { GridSize = 4, CubesInLayers = new[] { 09, 04, 04 } },
         new DifficultyLevel() { GridSize = 4, CubesInLayers = new[] { 09, 05, 04 } },
         new DifficultyLevel() { GridSize = 4, CubesInLayers = new[] { 08, 05, 04 } },
         new DifficultyLevel() { GridSize = 4, CubesInLayers = new[] { 08, 06, 04 } },
         new DifficultyLevel() { GridSize = 4, CubesInLayers = new[] { 08, 05, 05 } },
         new DifficultyLevel() { GridSize = 4, CubesInLayers = new[] { 08, 07, 04 } },
         new DifficultyLevel() { GridSize = 4, CubesInLayers = new[] { 08, 07, 05 } },
         new DifficultyLevel() { GridSize = 4, CubesInLayers = new[] { 08, 07, 06 } },
         new DifficultyLevel() { GridSize = 4, CubesInLayers = new[] { 09, 07, 07 } },
         new DifficultyLevel() { GridSize = 4, CubesInLayers = new[] { 08, 07, 07 } },
         new DifficultyLevel() { GridSize = 4, CubesInLayers = new[] { 08, 08, 07 } },
         new DifficultyLevel() { GridSize = 4, CubesInLayers = new[] { 09, 08, 08 } },
         new DifficultyLevel() { GridSize = 4, CubesInLayers = new[] { 08, 08, 08 } },
         
         new DifficultyLevel() { GridSize = 4, CubesInLayers = new[] { 10, 05, 04, 03 } },
         new DifficultyLevel() { GridSize = 4, CubesInLayers = new[] { 10, 05, 04, 04 } },
         new DifficultyLevel() { GridSize = 4, CubesInLayers = new[] { 09, 05, 04, 04 } },
         new DifficultyLevel() { GridSize = 4, CubesInLayers = new[] { 10, 06, 04, 04 } },
         new DifficultyLevel() { GridSize = 4, CubesInLayers = new[] { 10, 07, 04, 04 } },
         new DifficultyLevel() { GridSize = 4, CubesInLayers = new[] { 09, 05, 05, 04 } },
         new DifficultyLevel() { GridSize = 4, CubesInLayers = new[] { 07, 07, 04, 04 } },
         new DifficultyLevel() { GridSize = 4, CubesInLayers = new[] { 10, 06, 05, 04 } },
         new DifficultyLevel() { GridSize = 4, CubesInLayers = new[] { 10, 06, 05, 04 } },
         new DifficultyLevel() { GridSize = 4, CubesInLayers = new[] { 09, 08, 07, 03 } },
         new DifficultyLevel() { GridSize = 4, CubesInLayers = new[] { 08, 08, 08, 03 } },
         
         new DifficultyLevel() { GridSize = 4, CubesInLayers = new[] { 06, 06, 06, 06 } },
         new DifficultyLevel() { GridSize = 4, CubesInLayers = new[] { 08, 07, 06, 06 } },
         new DifficultyLevel() { GridSize = 4, CubesInLayers = new[] { 08, 07, 07, 06 } },
         new DifficultyLevel() { GridSize = 4, CubesInLayers = new[] { 08, 08, 08, 06 } },
         new DifficultyLevel() { GridSize = 4, CubesInLayers = new[] { 08, 08, 08, 07 } },
         new DifficultyLevel() { GridSize = 4, CubesInLayers = new[] { 08, 08, 08, 08 } },

         new DifficultyLevel() { GridSize = 5, CubesInLayers = new[] { 15, 09, 04 } },
         new DifficultyLevel() { GridSize = 5, CubesInLayers = new[] { 13, 09, 04 } },
         new DifficultyLevel() { GridSize = 5, CubesInLayers = new[] { 13, 08, 05 } },

         new DifficultyLevel() { GridSize = 5, CubesInLayers = new[] { 16, 05, 03, 03 } },
         new DifficultyLevel() { GridSize = 5, CubesInLayers = new[] { 16, 04, 04, 03 } },
         new DifficultyLevel() { GridSize = 5, CubesInLayers = new[] { 16, 05, 03, 03 } },
         new DifficultyLevel() { GridSize = 5, CubesInLayers = new[] { 17, 05, 04, 03 } },
         new DifficultyLevel() { GridSize = 5, CubesInLayers = new[] { 14, 05, 04, 03 } },
         new DifficultyLevel() { GridSize = 5, CubesInLayers = new[] { 13, 06, 03, 03 } },
         new DifficultyLevel() { GridSize = 5, CubesInLayers = new[] { 12, 06, 04, 03 } },
         new DifficultyLevel() { GridSize = 5, CubesInLayers = new[] { 12, 06, 04, 04 } },
         new DifficultyLevel() { GridSize = 5, CubesInLayers = new[] { 12, 07, 04, 04 } },
         new DifficultyLevel() { GridSize = 5, CubesInLayers = new[] { 11, 08, 04, 04 } },
         new DifficultyLevel() { GridSize = 5, CubesInLayers = new[] { 11, 08, 05, 04 } },
         new DifficultyLevel() { GridSize = 5, CubesInLayers = new[] { 11, 07, 07, 04 } },
         new DifficultyLevel() { GridSize = 5, CubesInLayers = new[] { 10, 08, 08, 04 } },
         new DifficultyLevel() { GridSize = 5, CubesInLayers = new[] { 09, 09, 08, 04 } },
         new DifficultyLevel() { GridSize = 5, CubesInLayers = new[] { 13, 10, 08, 05 } },
         new DifficultyLevel() { GridSize = 5, CubesInLayers = new[] { 13, 10, 07, 07 } },
         new DifficultyLevel() { GridSize = 5, CubesInLayers = new[] { 13, 11, 08, 08 } },
         new DifficultyLevel() { GridSize = 5, CubesInLayers = new[] { 13, 12, 09, 08 } },
         new DifficultyLevel() { GridSize = 5, CubesInLayers = new[] { 13, 13, 13, 13 } },
         
         new DifficultyLevel() { GridSize = 6, CubesInLayers = new[] { 18, 11, 10 } },
         
         new DifficultyLevel() { GridSize = 6, CubesInLayers = new[] { 19, 12, 12 } },
         new DifficultyLevel() { GridSize = 6, CubesInLayers = new[] { 22, 08, 08, 06 } },
         new DifficultyLevel() { GridSize = 6, CubesInLayers = new[] { 21, 10, 09, 06 } },
         new DifficultyLevel() { GridSize = 6, CubesInLayers = new[] { 20, 12, 10, 07 } },
         new DifficultyLevel() { GridSize = 6, CubesInLayers = new[] { 19, 13, 10, 10 } },
         new DifficultyLevel() { GridSize = 6, CubesInLayers = new[] { 18, 15, 14, 11 } },
         new DifficultyLevel() { GridSize = 6, CubesInLayers = new[] { 17, 16, 15, 12 } },
         new DifficultyLevel() { GridSize = 6, CubesInLayers = new[] { 18, 18, 18, 18 } },
      };

      #endregion

      /// <summary>
      /// Works as an inspector button: ticking it triggers OnValidate, which clears it and calls
      /// Reset.
      /// </summary>
      public bool resetToDefaults = false;
      /// <summary>
      /// Array.Clone copies only the array, so each slot still refers to the same DifficultyLevel
      /// object as DefaultTable until Reset replaces them with per-level clones.
      /// </summary>
      public DifficultyLevel[] DifficultyTable = DefaultTable.Clone() as DifficultyLevel[];

      /// <summary>
      /// Serializable lets Unity store and show each level inside DifficultyTable in the inspector.
      /// </summary>
      [Serializable]
      public class DifficultyLevel
      {
         /// <summary>
         /// Side length of the square grid; it ranges from 2 to 6 in the default table.
         /// </summary>
         public int GridSize;
         /// <summary>
         /// Cube count for each layer in order; the array's length is the number of layers, 2 to 4
         /// in the default table.
         /// </summary>
         public int[] CubesInLayers;

         /// <summary>
         /// Deep copy: CubesInLayers is an int array, so its Clone copies every value, and later
         /// edits to the copy leave the source untouched. A null CubesInLayers makes this throw a
         /// NullReferenceException.
         /// </summary>
         public DifficultyLevel Clone ()
         {
            return new DifficultyLevel()
            {
               GridSize = this.GridSize,
               CubesInLayers = this.CubesInLayers.Clone() as int[]
            };
         }
      }

      /// <summary>
      /// Unity calls OnValidate in the editor whenever a serialized value changes, including edits
      /// to DifficultyTable itself.
      /// </summary>
      private void OnValidate ()
      {
         // Acts only while the flag is set, so ordinary inspector edits leave the table as it is.
         if ( resetToDefaults )
         {
            // The flag is cleared before Reset, so one tick of the box causes exactly one rebuild.
            this.resetToDefaults = false;
            this.Reset ();
         }
      }

      /// <summary>
      /// Unity also runs this when the component is reset or first added. It builds a new array the
      /// length of DefaultTable and fills it with a clone of each default level, so later inspector
      /// edits to the instance do not reach the shared static table.
      /// </summary>
      private void Reset ()
      {
         DifficultyTable = new DifficultyLevel[DefaultTable.Length];
         for ( int i = 0; i < DefaultTable.Length; i++ )
         {
            DifficultyTable[i] = DefaultTable[i].Clone ();
         }
      }
   }
}
