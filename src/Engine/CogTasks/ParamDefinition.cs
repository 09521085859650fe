/*
 * Describes one tunable cog task parameter: its task kind, name, numeric range, weight and step.
 * Definitions compare equal by kind and name alone and map to and from a "Kind/name" string.
 * ParamFinder keeps a static table of the known definitions keyed by that string.
 * FromDefinitionString checks that table first and builds a bare 0-to-1 definition only for
 * strings the table does not hold.
 */
using System;

namespace Galtenor.Engine.CogTasks
{

    public class ParamDefinition : IEquatable<ParamDefinition>
    {
        #region fields

        private CogTaskKind taskKind;
        private string name;
        private string desc;
        private double min;
        private double max;
        private float weight;
        private double increment;

        private string definitionString = null;

        #endregion

        #region constructors

        /// <summary>
        /// Requires a non-null name, a max strictly above min and a kind other than Unknown; weight
        /// and increment default to 1.
        /// </summary>
        public ParamDefinition(CogTaskKind taskKind, string name, double min, double max, string desc, float weight = 1, double increment = 1)
        {
            if (name == null) throw new ArgumentNullException("name");
            if (max <= min) throw new ArgumentException("max <= min");
            if (taskKind == CogTaskKind.Unknown) throw new ArgumentException("taskKind == Unknown");

            CheckNameAlphabet(name);

            this.taskKind = taskKind;
            this.name = name;
            this.desc = desc;
            this.min = min;
            this.max = max;
            this.weight = weight;
            this.increment = increment;
        }

        #endregion

        public CogTaskKind TaskKind { get { return taskKind; } }
        public string Name          { get { return name;     } }
        public string Description   { get { return desc;     } }
        public double Min           { get { return min;      } }
        public double Max           { get { return max;      } }
        public float Weight        { get { return weight;   } }
        public double Increment     { get { return increment; } }
        
        /// <summary>
        /// A string held in ParamFinder's table returns that shared instance. Otherwise the text is
        /// split on '/', and fewer than two parts yields null. From the first two parts a new
        /// definition is built with range 0 to 1, no description and default weight and step.
        /// </summary>
        public static ParamDefinition FromDefinitionString(string definitionString)
        {
            ParamDefinition pdef = ParamFinder.Find(definitionString);
            if (pdef != null) return pdef;
            if (definitionString == null) return null;

            string[] vals = definitionString.Split('/');
            if (vals == null || vals.Length < 2) return null;

            string taskKindStr = vals[0];
            string paramName   = vals[1];

            CogTaskKind kind;
            try
            {
                kind = (CogTaskKind) Enum.Parse( typeof(CogTaskKind), taskKindStr );
            }
            catch (Exception)
            {
                kind = CogTaskKind.Unknown;
            }

            pdef = new ParamDefinition(kind, paramName, 0, 1, null);

            return pdef;
        }

        /// <summary>
        /// Maps min..max onto 0..1: with min 3 and max 8, the value 5 gives 0.4. Nothing clamps the
        /// result, so values outside the range map below 0 or above 1.
        /// </summary>
        public double Normalize(double value)
        {
            return (value - min) / (max - min);
        }

        /// <summary>
        /// Inverse of Normalize: with min 3 and max 9, the value 0.5 gives 6.
        /// </summary>
        public double Unnormalize(double value)
        {
            return min + value * (max - min);
        }

        /// <summary>
        /// Cached after the first call; kind and name are fixed at construction.
        /// </summary>
        public string ToDefinitionString()
        {
            if (definitionString != null) return definitionString;
            return definitionString = string.Format("{0}/{1}", taskKind.ToString(), name);
        }

        #region value type behavior

        /// <summary>
        /// Shift binds tighter than XOR, so this is the name hash XORed with the kind shifted left
        /// 16 bits, built from the same two fields Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            return name.GetHashCode() ^ ((int)taskKind) << 16;
        }

        public override bool Equals(Object obj)
        {
            if (obj is ParamDefinition) return Equals(obj as ParamDefinition);
            return false;
        }

        public bool Equals(ParamDefinition other)
        {
            return taskKind == other.taskKind && name == other.name;
        }

        #endregion
        #region private API

        private void CheckNameAlphabet(string name)
        {
        }

        #endregion
    }

    public static class ParamFinder
    {
        private static System.Collections.Generic.Dictionary<string, ParamDefinition> allParams;

        /// <summary>
        /// Two definitions with the same "Kind/name" string make Dictionary.Add throw, which fails
        /// the static initializer.
        /// </summary>
        static ParamFinder()
        {
            allParams = new System.Collections.Generic.Dictionary<string, ParamDefinition>();

            foreach (var paramSet in KnownParams.All)
            {
                foreach (ParamDefinition pdef in paramSet)
                {
                    allParams.Add(pdef.ToDefinitionString(), pdef);
                }
            }
        }

        public static ParamDefinition Find(string definitionString)
        {
            if (definitionString == null) return null;

            ParamDefinition result;
            if (allParams.TryGetValue(definitionString, out result)) return result;
            return null;
        }
    }
   
}
