/*
 * Keeps one disposable instance per runtime type in a static registry and ties their lifetime to a
 * hidden GameObject that survives scene loads. A singleton registers itself through
 * CreateInstance, which builds the holder object on first use. GetInstance looks an instance up,
 * Close<T> disposes and drops one entry, and destroying the holder disposes and clears them all.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Galtenor.Engine {
    namespace Tools {
        public class DisposableSingletonHolder : MonoBehaviour {
            static Dictionary<Type, IDisposable> s_InstancesDict = new Dictionary<Type, IDisposable>();
            static DisposableSingletonHolder s_Holder = null;
            public static T GetInstance<T>() where T : class, IDisposable {
                Type type = typeof(T);
                IDisposable result = null;
                
                // Lookup is by exact type, so an instance registered as a subclass is not found
                // through its base type; an unregistered type gives null.
                if (s_InstancesDict.TryGetValue(type, out result)) {
                    return result as T;
                }

                return null;
            }

            //call only from a singleton object
            public static DisposableSingletonHolder CreateInstance(IDisposable singletonObject) {
                var type = singletonObject.GetType();
                if (s_InstancesDict.ContainsKey(type)) {
                    throw new Exception(string.Format("DisposableSingletonHolder : trying to create multiple instances of {0} singleton", type.Name));
                }

                // One holder is shared by every registration; OnDestroy resets this field so that
                // the next registration builds a new holder.
                if (s_Holder == null) {
                    var holderGO = new GameObject("DisposableSingletonHolder");

                    DontDestroyOnLoad(holderGO);
                    holderGO.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.DontUnloadUnusedAsset;
                    s_Holder = holderGO.AddComponent<DisposableSingletonHolder>();
                }

                s_InstancesDict.Add(type, singletonObject);

                return s_Holder;
            }

            public static void Close<T>() {
                IDisposable obj = null;
                Type type = typeof(T);
                if(s_InstancesDict.TryGetValue(type, out obj)) {
                    obj.Dispose();
                    s_InstancesDict.Remove(type);
                    obj = null;
                }
            }

            void OnDestroy() {
                foreach (var disposableInstance in s_InstancesDict.Values) {
                    disposableInstance.Dispose();
                }
                s_InstancesDict.Clear();

                s_Holder = null;
            }
        }
    }
}
