/*
 * Holds a square matrix of doubles whose rows and columns are both keyed by ParamDefinition, with
 * indexMap turning each definition into its array position. The public constructor takes that
 * ordering from a ParamsVector's enumeration and starts from the identity. Deserialize rebuilds
 * both the map and the values from the JSON layout Serialize writes. Cells can be read and written
 * by definition, which looks up both indices and throws when either is absent, or directly by
 * integer position.
 */
namespace Galtenor.Engine.CogTasks
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Text;

    public class ParamsMatrix
    {
        /// <summary>
        /// Row and column index per definition; the values run from 0 to size-1 without gaps, which
        /// Serialize and ToMatrixString rely on to place each name at its own index.
        /// </summary>
        private Dictionary<ParamDefinition, int> indexMap;
        private int size;
        private double[,] matrix;

        public ParamsMatrix(ParamsVector vector)
        {
            this.size = vector.Size;
            this.indexMap = new Dictionary<ParamDefinition, int>(this.size);
            int index = 0;
            // Indices follow the vector's enumeration order, so position k here lines up with the
            // k-th pair that vector yields.
            foreach (KeyValuePair<ParamDefinition, double> pair in vector)
            {
                this.indexMap.Add(pair.Key, index);
                index++;
            }
            this.matrix = new double[this.size, this.size];
            // Starts as identity: each parameter depends fully on itself and not on any other.
            this.MakeIdentity();
        }

        /// <summary>
        /// Used by Clone and Deserialize, which assign every field themselves.
        /// </summary>
        private ParamsMatrix()
        {
        }

        public ParamsMatrix Clone()
        {
            // Both the map and the array are copied, so writing cells of the clone leaves this
            // matrix unchanged; the ParamDefinition keys themselves are shared.
            return new ParamsMatrix { indexMap = new Dictionary<ParamDefinition, int>(this.indexMap), size = this.size, matrix = this.matrix.Clone() as double[,] };
        }

        public bool ContainsParam(ParamDefinition param)
        {
            return this.indexMap.ContainsKey(param);
        }

        public double Get(ParamDefinition i, ParamDefinition j)
        {
            int row;
            int col;
            // Both lookups must succeed; the && stops at the first missing key and control falls
            // through to the throw.
            if ((this.indexMap.TryGetValue(i, out row) && this.indexMap.TryGetValue(j, out col)))
            {
                return this.matrix[row, col];
            }
            throw new IndexOutOfRangeException("ParamDefinition index not found in matrix");
        }

        public double GetAt(int i, int j)
        {
            return this.matrix[i, j];
        }

        /// <summary>
        /// Overwrites every cell, discarding any dependencies set earlier; with size 2 the result
        /// is [[1,0],[0,1]].
        /// </summary>
        public void MakeIdentity()
        {
            for (int i = 0; i < this.size; i++)
            {
                for (int j = 0; j < this.size; j++)
                {
                    this.matrix[i, j] = (i == j) ? 1.0 : 0.0;
                }
            }
        }

        public void SetAt(int i, int j, double val)
        {
            this.matrix[i, j] = val;
        }

        public void SetAt(ParamDefinition i, ParamDefinition j, double val)
        {
            int row;
            int col;
            if ((this.indexMap.TryGetValue(i, out row) && this.indexMap.TryGetValue(j, out col)))
            {
                this.matrix[row, col] = val;
            }
            else
            {
                throw new IndexOutOfRangeException("ParamDefinition index not found in matrix");
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the text is not valid JSON, when "indices" or
        /// "values" is missing or not an array, when an index entry is not a string, when the row
        /// count or any row length differs from the number of indices, or when any cell is not a
        /// JSON float.
        /// </summary>
        public static ParamsMatrix Deserialize(string jsonString)
        {
            JObject json;
            try
            {
                json = JObject.Parse(jsonString);
            }
            catch (Exception)
            {
                return null;
            }
            JArray indices = json["indices"] as JArray;
            JArray rows = json["values"] as JArray;
            if ((indices == null) || (rows == null))
            {
                return null;
            }
            ParamsMatrix result = new ParamsMatrix();
            result.indexMap = new Dictionary<ParamDefinition, int>(indices.Count);
            result.size = indices.Count;
            // Each definition's position in the indices array becomes its row and column index; a
            // definition string listed twice makes Dictionary.Add throw, and that exception is not
            // caught here.
            for (int i = 0; i < result.size; i++)
            {
                JToken token = indices[i];
                if (token.Type != JTokenType.String)
                {
                    return null;
                }
                string str = token.Value<string>();
                ParamDefinition key = ParamDefinition.FromDefinitionString(str);
                result.indexMap.Add(key, i);
            }
            result.matrix = new double[result.size, result.size];
            if (rows.Count != result.size)
            {
                return null;
            }
            for (int j = 0; j < result.size; j++)
            {
                JArray row = rows[j] as JArray;
                if ((row == null) || (row.Count != result.size))
                {
                    return null;
                }
                for (int k = 0; k < result.size; k++)
                {
                    JValue value = row[k] as JValue;
                    // JTokenType.Float is required, so an integer literal such as 1 is rejected
                    // while 1.0 is accepted.
                    if ((value == null) || (value.Type != JTokenType.Float))
                    {
                        return null;
                    }
                    result.matrix[j, k] = (double) value.Value;
                }
            }
            return result;
        }

        /// <summary>
        /// Writes {"indices":[...],"values":[[...],...]} with each definition string at its own
        /// index and the rows in index order, the layout Deserialize reads back. Cells are added as
        /// JValue built from double, which carry type Float and so pass Deserialize's type check.
        /// </summary>
        public string Serialize()
        {
            string[] indices = new string[this.indexMap.Count];
            foreach (KeyValuePair<ParamDefinition, int> pair in this.indexMap)
            {
                indices[pair.Value] = pair.Key.ToDefinitionString();
            }
            JObject json = new JObject();
            json.Add("indices", new JArray(indices));
            JArray values = new JArray();
            for (int i = 0; i < this.size; i++)
            {
                JArray row = new JArray();
                for (int j = 0; j < this.size; j++)
                {
                    row.Add(new JValue(this[i, j]));
                }
                values.Add(row);
            }
            json.Add("values", values);
            return json.ToString(Formatting.None, new JsonConverter[0]);
        }

        private ParamDefinition FindPdByIndex(int i)
        {
            foreach (KeyValuePair<ParamDefinition, int> pair in this.indexMap)
            {
                if (pair.Value == i)
                {
                    return pair.Key;
                }
            }
            throw new IndexOutOfRangeException();
        }

        /// <summary>
        /// Builds a plain-text table with one line per row: the row's definition string
        /// left-aligned to the longest name, then each cell to two decimals, and a closing "|".
        /// </summary>
        public string ToMatrixString()
        {
            StringBuilder builder = new StringBuilder(1024);
            int maxLength = 0;
            string[] names = new string[this.size];
            foreach (KeyValuePair<ParamDefinition, int> pair in this.indexMap)
            {
                string name = pair.Key.ToDefinitionString();
                if (maxLength < name.Length)
                {
                    maxLength = name.Length;
                }
                names[pair.Value] = name;
            }
            // Doubled braces escape to literal braces and the negated width left-aligns; with a
            // longest name of 5 characters this yields "{0,-5} | ".
            string rowFormat = string.Format("{{0,{0}}} | ", -maxLength);
            for (int i = 0; i < this.size; i++)
            {
                builder.AppendFormat(rowFormat, names[i]);
                for (int j = 0; j < this.size; j++)
                {
                    builder.AppendFormat("{0:0.00} ", this.matrix[i, j]);
                }
                builder.Append("|\n");
            }
            return builder.ToString();
        }

        /// <summary>
        /// Reads and writes the array directly, bypassing indexMap; a position outside 0..Size-1
        /// raises the array's IndexOutOfRangeException.
        /// </summary>
        public double this[int i, int j]
        {
            get
            {
                return this.matrix[i, j];
            }
            set
            {
                this.matrix[i, j] = value;
            }
        }

        /// <summary>
        /// Delegates to Get and SetAt, so an unknown definition throws IndexOutOfRangeException
        /// when reading and when writing.
        /// </summary>
        public double this[ParamDefinition i, ParamDefinition j]
        {
            get
            {
                return this.Get(i, j);
            }
            set
            {
                this.SetAt(i, j, value);
            }
        }

        /// <summary>
        /// Returns the live key view of indexMap rather than a copy, and it carries no positions.
        /// </summary>
        public ICollection<ParamDefinition> Params
        {
            get
            {
                return this.indexMap.Keys;
            }
        }

        public int Size
        {
            get
            {
                return this.size;
            }
        }
    }
}
