/*
 * Supplies a fixed table of ten colors and builds one material per color from a template. Each
 * instance starts with its own copy of the table in the editable colors field. GetColor reads the
 * shared static table directly, so edits to an instance's colors don't reach it.
 */
using UnityEngine;

namespace Galtenor.Tools
{
    // Some colors started for Galtenor games 002, 003, 004
    public class ColorsProvider : MonoBehaviour
    {
        /// <summary>
        /// C# initializes static fields before any instance, so the table exists here. Clone gives
        /// each component its own array, so editing one instance's colors leaves the static table
        /// and other instances untouched.
        /// </summary>
        public Color[] colors = (c_ColorsTable.Clone() as Color[]);

        //------ Private ------
        
        private static readonly Color[] c_ColorsTable = new Color[]
        {
            RGB(252, 84 , 50 ),
            RGB(57 , 181, 74 ),
            RGB(76 , 142, 242),
            RGB(254, 217, 87 ),
            RGB(254, 70 , 243),
            RGB(50 , 233, 255),
            RGB(249, 127, 133),
            RGB(196, 223, 155),
            RGB(198, 136, 255),
            RGB(255, 250, 192)
        };


        // Instantiate various materials from a template
        public Material[] GenerateColoredMaterials(int numColors, Material templateMaterial)
        {
            // Asking for fewer materials than colors is allowed; the first numColors entries are
            // used in order.
            if (numColors > colors.Length)
            {
                throw new System.ArgumentException("numColors too high : not enough colors in table");
            }

            var materials = new Material[numColors];
            for (int i = 0; i < numColors; ++i)
            {
                // new Material copies the template, so setting the color below leaves the template
                // unchanged.
                var mat = new Material(templateMaterial);
                mat.color = colors[i];
                materials[i] = mat;
            }

            return materials;
        }

        public static Color GetColor(int index)
        {
            // An index outside 0..9 throws IndexOutOfRangeException.
            return c_ColorsTable[index];
        }


        public static void AssignColoredMaterials(GameObject gameObject, Material templateMaterial, out Material[] materials)
        {
            // When the component is missing, a new one is added, and its colors come from a fresh
            // copy of the table.
            var colorProvider = gameObject.GetComponent<ColorsProvider>();
            if (colorProvider == null)
            {
                colorProvider = gameObject.AddComponent<ColorsProvider>();
            }
            // Requests exactly colors.Length materials, so the length check in
            // GenerateColoredMaterials cannot throw on this path.
            materials = colorProvider.GenerateColoredMaterials(colorProvider.colors.Length, templateMaterial);
        }


        //======================== [Private] ========================

        // check rgb color pickers for faster access
        static Color RGB(byte r, byte g, byte b)
        {
            // Alpha is fixed at 255, and the Color32 converts implicitly to Color, which maps
            // 0..255 to 0..1.
            return new Color32(r, g, b, 255);
        }
    }
}
