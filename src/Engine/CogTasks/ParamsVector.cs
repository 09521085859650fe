/*
 * Stores named difficulty parameters as a dense double array plus a map from each ParamDefinition
 * to its slot, so a value can be reached by definition or by position. Slots are assigned in the
 * order the source pairs are enumerated, and enumerating the vector pairs each key of the map with
 * the array value current at that moment. The Normalized view wraps this same storage and converts
 * through each definition's Normalize and Unnormalize, so writes through it change this vector.
 * Serialize and Deserialize use definition strings as the JSON keys.
 */
namespace Galtenor.Engine.CogTasks
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    public class ParamsVector : IEnumerable, IEnumerable<KeyValuePair<ParamDefinition, double>>, IParamsVector
    {
        /// <summary>
        /// Slot per definition, with values from 0 to Count-1 each used once, matching the length
        /// of vector.
        /// </summary>
        private Dictionary<ParamDefinition, int> indexMap;
        private double[] vector;
        /// <summary>
        /// Created on first use of Normalized and reused afterwards; the copy constructor does not
        /// copy it, so a clone builds its own view over its own storage.
        /// </summary>
        private NormalizedVector normalized;

        /// <summary>
        /// Copies the map and clones the array, so the two vectors can be changed independently.
        /// </summary>
        public ParamsVector(ParamsVector sourceParams)
        {
            this.indexMap = new Dictionary<ParamDefinition, int>(sourceParams.indexMap);
            this.vector = sourceParams.vector.Clone() as double[];
        }

        public ParamsVector(IEnumerable<KeyValuePair<ParamDefinition, double>> sourceDict)
        {
            // Count walks the source once and the loop walks it again, so the source must yield
            // the same pairs both times; a repeated key makes Dictionary.Add throw
            // ArgumentException.
            int capacity = sourceDict.Count<KeyValuePair<ParamDefinition, double>>();
            this.indexMap = new Dictionary<ParamDefinition, int>(capacity);
            this.vector = new double[capacity];
            int index = 0;
            foreach (KeyValuePair<ParamDefinition, double> pair in sourceDict)
            {
                this.indexMap.Add(pair.Key, index);
                this.vector[index] = pair.Value;
                index++;
            }
        }

        public ParamsVector Clone()
        {
            return new ParamsVector(this);
        }

        public bool ContainsParam(ParamDefinition param)
        {
            return this.indexMap.ContainsKey(param);
        }

        /// <summary>
        /// Sums, over every parameter of the given task kind, how many whole increments its value
        /// holds. Example: a value of 2.5 with Increment 0.5 adds floor(2.5 * 2) = 5, and a second
        /// parameter at 3.0 with Increment 1.0 adds 3, giving a level of 8.
        /// </summary>
        public int GetDifficultyLevel(CogTaskKind taskKind)
        {
            int level = 0;
            foreach (KeyValuePair<ParamDefinition, int> pair in this.indexMap)
            {
                if (pair.Key.TaskKind == taskKind)
                {
                    double value = this.vector[pair.Value];
                    level += (int) Math.Floor(value * (1.0 / pair.Key.Increment));
                }
            }
            return level;
        }

        /// <summary>
        /// Throws ArgumentException naming the definition when it has no slot, whereas ParamsMatrix
        /// throws IndexOutOfRangeException for the same case.
        /// </summary>
        public double Get(ParamDefinition param)
        {
            int index;
            if (this.indexMap.TryGetValue(param, out index))
            {
                return this.vector[index];
            }
            throw new ArgumentException("ParamDefinition index not found in vector : " + param.ToDefinitionString());
        }

        public double GetAt(int index)
        {
            return this.vector[index];
        }

        /// <summary>
        /// Math.Floor rounds toward negative infinity, so -0.5 becomes -1 rather than 0.
        /// </summary>
        public int GetAsFloorToInt(ParamDefinition param)
        {
            return (int) Math.Floor(this.Get(param));
        }

        public float GetAsFloat(ParamDefinition param)
        {
            return (float) this.Get(param);
        }

        /// <summary>
        /// Math.Round without a mode sends halves to the nearest even integer: 2.5 gives 2 and 3.5
        /// gives 4.
        /// </summary>
        public int GetAsRoundToInt(ParamDefinition param)
        {
            return (int) Math.Round(this.Get(param));
        }

        /// <summary>
        /// Both interface enumerators return the same struct Enumerator, boxed.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return new Enumerator(this);
        }

        IEnumerator<KeyValuePair<ParamDefinition, double>> IEnumerable<KeyValuePair<ParamDefinition, double>>.GetEnumerator()
        {
            return new Enumerator(this);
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
        /// The set of keys is fixed after construction; a definition without a slot throws instead
        /// of being added.
        /// </summary>
        public void Set(ParamDefinition param, double val)
        {
            int index;
            if (this.indexMap.TryGetValue(param, out index))
            {
                this.vector[index] = val;
            }
            else
            {
                throw new ArgumentException("ParamDefinition index not found in vector : " + param.ToDefinitionString());
            }
        }

        public void SetAt(int index, double val)
        {
            this.vector[index] = val;
        }

        /// <summary>
        /// Keys are full definition strings, the form Deserialize hands to
        /// ParamDefinition.FromDefinitionString.
        /// </summary>
        public string Serialize()
        {
            JObject json = new JObject();
            foreach (KeyValuePair<ParamDefinition, double> pair in this)
            {
                json.Add(pair.Key.ToDefinitionString(), new JValue(pair.Value));
            }
            return json.ToString(Formatting.None, new JsonConverter[0]);
        }

        /// <summary>
        /// Keeps only parameters of the given kind and keys them by Name rather than by definition
        /// string, so this output is not the form Deserialize reads.
        /// </summary>
        public string SerializeParamsOfTask(CogTaskKind kind)
        {
            JObject json = new JObject();
            foreach (KeyValuePair<ParamDefinition, double> pair in this)
            {
                if (pair.Key.TaskKind == kind)
                {
                    json.Add(pair.Key.Name, new JValue(pair.Value));
                }
            }
            return json.ToString(Formatting.None, new JsonConverter[0]);
        }

        /// <summary>
        /// Returns null when the text cannot be read as an object of string keys to numbers; the
        /// slots then follow the enumeration order of the deserialized dictionary.
        /// </summary>
        public static ParamsVector Deserialize(string jsonString)
        {
            Dictionary<string, double> dictionary;
            try
            {
                dictionary = JsonConvert.DeserializeObject<Dictionary<string, double>>(jsonString);
            }
            catch (Exception)
            {
                return null;
            }
            List<KeyValuePair<ParamDefinition, double>> sourceDict = new List<KeyValuePair<ParamDefinition, double>>(dictionary.Count);
            foreach (KeyValuePair<string, double> pair in dictionary)
            {
                ParamDefinition key = ParamDefinition.FromDefinitionString(pair.Key);
                sourceDict.Add(new KeyValuePair<ParamDefinition, double>(key, pair.Value));
            }
            return new ParamsVector(sourceDict);
        }

        public IEnumerator<KeyValuePair<ParamDefinition, double>> GetEnumerator()
        {
            return new Enumerator(this);
        }

        public double this[int i]
        {
            get
            {
                return this.vector[i];
            }
            set
            {
                this.vector[i] = value;
            }
        }

        public double this[ParamDefinition i]
        {
            get
            {
                return this.Get(i);
            }
            set
            {
                this.Set(i, value);
            }
        }

        /// <summary>
        /// The first access creates the view and every later access returns that same instance.
        /// </summary>
        public IParamsVector Normalized
        {
            get
            {
                if (this.normalized != null)
                {
                    return this.normalized;
                }
                return (this.normalized = new NormalizedVector(this));
            }
        }

        public int Size
        {
            get
            {
                return this.indexMap.Count;
            }
        }

        /// <summary>
        /// Presents the owning vector's values in normalized form; it stores no values of its own,
        /// so reads reflect the owner's current contents and writes land directly in the owner.
        /// </summary>
        private class NormalizedVector : IParamsVector
        {
            private ParamsVector pv;

            public NormalizedVector(ParamsVector pv)
            {
                this.pv = pv;
            }

            public bool ContainsParam(ParamDefinition param)
            {
                return this.pv.ContainsParam(param);
            }

            private ParamDefinition FindPdByIndex(int i)
            {
                foreach (KeyValuePair<ParamDefinition, int> pair in this.pv.indexMap)
                {
                    if (pair.Value == i)
                    {
                        return pair.Key;
                    }
                }
                // A slot that no definition maps to throws IndexOutOfRangeException.
                throw new IndexOutOfRangeException();
            }

            public double Get(ParamDefinition param)
            {
                return param.Normalize(this.pv.Get(param));
            }

            public double GetAt(int index)
            {
                // Positional access needs the definition at that slot to convert the value, found
                // by a linear scan of the owner's map, so each call costs time proportional to
                // Size; SetAt pays the same.
                return this.FindPdByIndex(index).Normalize(this.pv.GetAt(index));
            }

            /// <summary>
            /// Restricts incoming normalized values to [0,1] before Unnormalize: -0.2 becomes 0 and
            /// 1.3 becomes 1.
            /// </summary>
            private double Clamp01(double val)
            {
                if (val < 0.0)
                {
                    return 0.0;
                }
                if (val > 1.0)
                {
                    return 1.0;
                }
                return val;
            }

            public void Set(ParamDefinition param, double value)
            {
                value = this.Clamp01(value);
                this.pv.Set(param, param.Unnormalize(value));
            }

            public void SetAt(int index, double value)
            {
                value = this.Clamp01(value);
                this.pv.SetAt(index, this.FindPdByIndex(index).Unnormalize(value));
            }

            public int Size
            {
                get
                {
                    return this.pv.Size;
                }
            }

            public double this[int i]
            {
                get
                {
                    return this.GetAt(i);
                }
                set
                {
                    this.SetAt(i, value);
                }
            }

            public double this[ParamDefinition i]
            {
                get
                {
                    return this.Get(i);
                }
                set
                {
                    this.Set(i, value);
                }
            }
        }

        /// <summary>
        /// Walks indexMap's enumerator and, on each Current, reads the slot's value from the owning
        /// vector at that moment, so values changed between steps are seen; order is the
        /// dictionary's enumeration order.
        /// </summary>
        private struct Enumerator : IEnumerator, IDisposable, IEnumerator<KeyValuePair<ParamDefinition, double>>
        {
            private ParamsVector v;
            private IEnumerator<KeyValuePair<ParamDefinition, int>> en;
            public Enumerator(ParamsVector v)
            {
                this.v = v;
                this.en = v.indexMap.GetEnumerator();
            }

            public bool MoveNext()
            {
                return this.en.MoveNext();
            }

            public void Reset()
            {
                this.en.Reset();
            }

            KeyValuePair<ParamDefinition, double> IEnumerator<KeyValuePair<ParamDefinition, double>>.Current
            {
                get
                {
                    KeyValuePair<ParamDefinition, int> current = this.en.Current;
                    return new KeyValuePair<ParamDefinition, double>(current.Key, this.v.vector[current.Value]);
                }
            }

            object IEnumerator.Current
            {
                get
                {
                    KeyValuePair<ParamDefinition, int> current = this.en.Current;
                    return new KeyValuePair<ParamDefinition, double>(current.Key, this.v.vector[current.Value]);
                }
            }

            /// <summary>
            /// Only clears the vector reference, after which reading Current fails.
            /// </summary>
            public void Dispose()
            {
                this.v = null;
            }
        }
    }
}
