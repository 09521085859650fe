// Stand-in for UnityEngine.Object (Unity's base of engine objects): identity, null semantics, Destroy, Instantiate, Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        private static int lastId;
        private int id = Interlocked.Increment(ref lastId);
        private string objectName;
        internal bool destroyed;

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        public HideFlags hideFlags { get; set; }

        internal virtual string GetName()
        {
            return objectName;
        }

        internal virtual void SetName(string value)
        {
            objectName = value;
        }

        public int GetInstanceID()
        {
            return id;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a);
            bool bNull = IsNull(b);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        private static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.destroyed;
        }

        // Destroyed at the end of the frame.
        public static void Destroy(Object obj)
        {
            if (!IsNull(obj))
            {
                Host.PendingDestroy.Add(obj);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // The flag is set on whatever game object is reached, child or root, with no warning,
            // whereas Unity applies DontDestroyOnLoad only to root objects and logs a warning for
            // others.
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                go.keepOnLoad = true;
            }
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (Object o in FindActive(typeof(T)))
            {
                return (T)o;
            }
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (Object o in FindActive(typeof(T)))
            {
                found.Add((T)o);
            }
            return found.ToArray();
        }

        private static IEnumerable<Object> FindActive(Type type)
        {
            foreach (GameObject go in Host.Objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                }
                foreach (Component c in go.components.ToArray())
                {
                    if (type.IsInstanceOfType(c))
                    {
                        yield return c;
                    }
                }
            }
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Clone(original, false, Vector3.zero, Quaternion.identity);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Clone(original, true, position, rotation);
        }

        // A GameObject (or a component's GameObject) is copied with its components and children;
        // references among the copied objects are pointed at the copies. Awake/OnEnable run after.
        private static Object Clone(Object original, bool place, Vector3 position, Quaternion rotation)
        {
            if (IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                // An object that is neither a GameObject nor a component is a shallow
                // MemberwiseClone here, so arrays and lists in its fields are shared with the
                // original, whereas Unity copies such an object through serialization and gives
                // the copy its own.
                Object copy = (Object)original.MemberwiseClone();
                copy.id = Interlocked.Increment(ref lastId);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject root = CloneTree(source, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component from)
                {
                    CopyFields(from, (Component)pair.Value, map);
                }
            }
            root.name = source.name + "(Clone)";
            if (place)
            {
                root.transform.position = position;
                root.transform.rotation = rotation;
            }
            root.RefreshTree();
            return map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name);
            copy.activeSelfValue = source.activeSelf;
            copy.layer = source.layer;
            copy.hideFlags = source.hideFlags;
            map[source] = copy;
            if (source.transform is RectTransform)
            {
                copy.ReplaceTransform(new RectTransform());
            }
            Transform from = source.transform;
            Transform to = copy.transform;
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            map[from] = to;
            foreach (Component c in source.components)
            {
                if (c is Transform)
                {
                    continue;
                }
                var componentCopy = (Component)Activator.CreateInstance(c.GetType());
                copy.Attach(componentCopy);
                map[c] = componentCopy;
            }
            foreach (Transform child in from.children)
            {
                CloneTree(child.gameObject, map).transform.Reparent(to);
            }
            return copy;
        }

        private static bool IsCoreType(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
                || t == typeof(MonoBehaviour) || t == typeof(Transform);
        }

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            to.hideFlags = from.hideFlags;
            if (from is Behaviour b)
            {
                ((Behaviour)to).enabledValue = b.enabledValue;
            }
            // Every instance field is copied, private and non-serialized ones included, whereas
            // Unity's Instantiate copies only serialized fields and leaves the rest at what the
            // constructor set.
            const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type t = from.GetType(); t != null && !IsCoreType(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(flags))
                {
                    object value;
                    if (CopyValue(f.GetValue(from), map, out value))
                    {
                        f.SetValue(to, value);
                    }
                }
            }
        }

        // Objects are remapped, arrays and List<T> copied; delegates and other collections are not
        // copied (the copy keeps what its constructor made); anything else is copied as it is.
        private static bool CopyValue(object value, Dictionary<Object, Object> map, out object result)
        {
            result = value;
            if (value == null || value is string || value.GetType().IsValueType)
            {
                return true;
            }
            if (value is Object o)
            {
                Object mapped;
                if (map.TryGetValue(o, out mapped))
                {
                    result = mapped;
                }
                return true;
            }
            if (value is Delegate)
            {
                return false;
            }
            if (value is Array array)
            {
                if (array.Rank != 1)
                {
                    result = array.Clone();
                    return true;
                }
                Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    object element;
                    copy.SetValue(CopyValue(array.GetValue(i), map, out element) ? element : array.GetValue(i), i);
                }
                result = copy;
                return true;
            }
            Type type = value.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    object element;
                    copy.Add(CopyValue(item, map, out element) ? element : item);
                }
                result = copy;
                return true;
            }
            // Instances of other reference types stay shared between original and copy here,
            // whereas Unity gives a serialized [Serializable] class field its own copy in the
            // clone.
            return !(value is IEnumerable);
        }
    }
}
