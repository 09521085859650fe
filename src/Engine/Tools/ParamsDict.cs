/*
 * A string-keyed Dictionary wrapped as an enumerable set of parameters. Reading a missing key
 * gives default(T) instead of throwing, and the whole set round-trips through Newtonsoft JSON. The
 * public copy constructor and Clone both build a new dictionary from the source entries. The
 * private constructor takes the dictionary it is given as is, and it is used for Clone's new copy
 * and for Deserialize's parsed result.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Galtenor.Engine.Tools
{
    public class ParamsDict<T> : IEnumerable<KeyValuePair<string, T>>
    {
        private Dictionary<string, T> dict;

        public ParamsDict()
        {
            dict = new Dictionary<string, T>();                      
        }

        public ParamsDict(ParamsDict<T> sourceDict)
        {
            dict = new Dictionary<string, T>(sourceDict.dict);
        }

        private ParamsDict(Dictionary<string, T> dict)
        {
            this.dict = dict;
        }

        IEnumerator<KeyValuePair<string, T>> IEnumerable<KeyValuePair<string, T>>.GetEnumerator()
        {
            return dict.GetEnumerator();   
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return dict.GetEnumerator();
        }

        public ParamsDict<T> Clone()
        {
            return new ParamsDict<T>(new Dictionary<string, T>(this.dict));
        }

        public int Count
        {
            get
            {
                return dict.Count;
            }
        }

        /// <summary>
        /// The getter returns default(T) for an absent key, so a missing key and a stored default
        /// read the same; ContainsKey tells them apart. The setter adds a new key or overwrites an
        /// existing one.
        /// </summary>
        public T this[string key]
        {
            get
            {
                T value;
                if (dict.TryGetValue(key, out value))
                {
                    return value;
                }
                                
                return default(T);
            }
            set
            {
                dict[key] = value;
            }
        }

        public T Get(string key)
        {
            return this[key];
        }

        public void Set(string key, T value)
        {
            this[key] = value;
        }

        public bool ContainsKey(string key)
        {
            return dict.ContainsKey(key);
        }

        public bool Remove(string key)
        {
            return dict.Remove(key);
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(dict);
        }

        /// <summary>
        /// Any exception during parsing returns null instead of being thrown to the caller.
        /// </summary>
        public static ParamsDict<T> Deserialize(string jsonString)
        {
            try
            {
                var parsedDict = JsonConvert.DeserializeObject<Dictionary<string, T>>(jsonString);
                return new ParamsDict<T>(parsedDict);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public override string ToString()
        {
            StringBuilder bld = new StringBuilder(1024);
            foreach(KeyValuePair<string, T> pair in this)
            {
                // Writes one line per entry in the form key => 'value'.
                bld.AppendFormat("{0} => '{1}'\n", pair.Key, pair.Value.ToString()); 
            }

            return bld.ToString();
        }
    }
}
