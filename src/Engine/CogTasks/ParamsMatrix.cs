namespace Galtenor.Engine.CogTasks
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// Square matrix with one row and one column per parameter, addressed either by position or by
    /// ParamDefinition through indexMap.
    /// </summary>
    public class ParamsMatrix
    {
        private Dictionary<ParamDefinition, int> indexMap;
        private int size;
        private double[,] matrix;

        /// <summary>
        /// Row and column order follow the vector's enumeration order, and the matrix starts as the
        /// identity.
        /// </summary>
        public ParamsMatrix(ParamsVector vector)
        {
            this.size = vector.Size;
            this.indexMap = new Dictionary<ParamDefinition, int>(this.size);
            int num = 0;
            foreach (KeyValuePair<ParamDefinition, double> pair in vector)
            {
                this.indexMap.Add(pair.Key, num);
                num++;
            }
            this.matrix = new double[this.size, this.size];
            this.MakeIdentity();
        }

        /// <summary>
        /// Used only by Clone and Deserialize, which fill every field themselves.
        /// </summary>
        private ParamsMatrix()
        {
        }

        public ParamsMatrix Clone()
        {
            // The index map and the array are copied, so editing the clone leaves this matrix
            // unchanged; the ParamDefinition keys are shared.
            return new ParamsMatrix { indexMap = new Dictionary<ParamDefinition, int>(this.indexMap), size = this.size, matrix = this.matrix.Clone() as double[,] };
        }

        public bool ContainsParam(ParamDefinition param)
        {
            return this.indexMap.ContainsKey(param);
        }

        public double Get(ParamDefinition i, ParamDefinition j)
        {
            int num;
            int num2;
            if ((this.indexMap.TryGetValue(i, out num) && this.indexMap.TryGetValue(j, out num2)))
            {
                return this.matrix[num, num2];
            }
            // An unknown parameter throws, unlike Deserialize, which returns null on bad input.
            throw new IndexOutOfRangeException("ParamDefinition index not found in matrix");
        }

        public double GetAt(int i, int j)
        {
            return this.matrix[i, j];
        }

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
            int num;
            int num2;
            if ((this.indexMap.TryGetValue(i, out num) && this.indexMap.TryGetValue(j, out num2)))
            {
                this.matrix[num, num2] = val;
            }
            else
            {
                throw new IndexOutOfRangeException("ParamDefinition index not found in matrix");
            }
        }

        /// <summary>
        /// Expects {"indices":[names],"values":[[row],...]}. Any parse or shape error gives null
        /// rather than an exception.
        /// </summary>
        public static ParamsMatrix Deserialize(string jsonString)
        {
            JObject matrix;
            try
            {
                matrix = JObject.Parse(jsonString);
            }
            catch (Exception)
            {
                return null;
            }
            JArray array = matrix["indices"] as JArray;
            JArray array2 = matrix["values"] as JArray;
            if ((array == null) || (array2 == null))
            {
                return null;
            }
            ParamsMatrix matrix2 = new ParamsMatrix();
            matrix2.indexMap = new Dictionary<ParamDefinition, int>(array.Count);
            // Size comes from the index list; values must then be exactly size by size.
            matrix2.size = array.Count;
            for (int i = 0; i < matrix2.size; i++)
            {
                JToken toke = array[i];
                if (toke.Type != JTokenType.String)
                {
                    return null;
                }
                string str = toke.Value<string>();
                ParamDefinition key = ParamDefinition.FromDefinitionString(str);
                // A repeated name throws from Dictionary.Add instead of returning null.
                matrix2.indexMap.Add(key, i);
            }
            matrix2.matrix = new double[matrix2.size, matrix2.size];
            if (array2.Count != matrix2.size)
            {
                return null;
            }
            for (int j = 0; j < matrix2.size; j++)
            {
                JArray array3 = array2[j] as JArray;
                if ((array3 == null) || (array3.Count != matrix2.size))
                {
                    return null;
                }
                for (int k = 0; k < matrix2.size; k++)
                {
                    JValue value = array3[k] as JValue;
                    // Only JSON float tokens are accepted, so an integer such as 1 instead of 1.0
                    // makes the whole matrix null.
                    if ((value == null) || (value.Type != JTokenType.Float))
                    {
                        return null;
                    }
                    matrix2.matrix[j, k] = (double) value.Value;
                }
            }
            return matrix2;
        }

        public string Serialize()
        {
            // Names are placed by their stored index, so the output order matches rows and
            // columns, not dictionary order.
            string[] indices = new string[this.indexMap.Count];
            foreach (KeyValuePair<ParamDefinition, int> pair in this.indexMap)
            {
                indices[pair.Value] = pair.Key.ToDefinitionString();
            }
            JObject obj2 = new JObject();
            obj2.Add("indices", new JArray(indices));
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
            obj2.Add("values", values);
            return obj2.ToString(Formatting.None, new JsonConverter[0]);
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
            // A negative width pads names on the left side; with a longest name of 8 this gives
            // "{0,-8} | ".
            string rowFormat = string.Format("{{0,{0}}} | ", -maxLength);
            for (int i = 0; i < this.size; i++)
            {
                builder.AppendFormat(rowFormat, names[i]);
                for (int j = 0; j < this.size; j++)
                {
                    // Values show two decimals, so 0.005 appears as "0.01" (or "0.00" under
                    // banker's rounding), which is fine for display only.
                    builder.AppendFormat("{0:0.00} ", this.matrix[i, j]);
                }
                builder.Append("|\n");
            }
            return builder.ToString();
        }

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
