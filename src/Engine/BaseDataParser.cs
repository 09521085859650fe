/*
 * Holds one data object of type T that is read from a JSON string and written back as JSON through
 * the manager callbacks. Parse falls back to the subclass's default data when the string is empty
 * or fails to deserialize. Flush needs Init to have supplied the callbacks first.
 */
using System;
using Galtenor.Engine.Metagames;
using Newtonsoft.Json;
using UnityEngine;

namespace Galtenor.Engine
{
    public abstract class BaseDataParser<T> : IMetagameDataParser
    {
        public T Data { get; private set; }

        protected IMetagameDataManagerCallbacks callbacks;

        public void Init(IMetagameDataManagerCallbacks callbacks)
        {
            this.callbacks = callbacks;
        }

        public virtual void Parse(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                Data = GetDefaultData();
                return;
            }

            try
            {
                Data = JsonConvert.DeserializeObject<T>(data);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Data = GetDefaultData();
            }
        }

        protected abstract T GetDefaultData();

        public virtual void Flush()
        {
            callbacks.Update(Encode());
        }

        protected string Encode()
        {
            return JsonConvert.SerializeObject(Data);
        }
    }
}
