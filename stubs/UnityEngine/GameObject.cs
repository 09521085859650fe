// Stand-in for UnityEngine.GameObject (Unity's scene object): holds components, activity, messages.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool keepOnLoad;
        private Transform transformValue;

        public GameObject(string name)
        {
            this.name = name;
            transformValue = new Transform();
            Attach(transformValue);
            Host.Objects.Add(this);
        }

        public Transform transform
        {
            get { return transformValue; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>
        /// Any int is kept here; Unity accepts only layers 0 to 31 and logs an error for other
        /// values.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf
        {
            get { return activeSelfValue; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !activeSelfValue)
                {
                    return false;
                }
                Transform parent = transformValue.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfValue != value)
            {
                activeSelfValue = value;
                RefreshTree();
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        private Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (!type.IsInstanceOfType(transformValue))
                {
                    ReplaceTransform((Transform)Activator.CreateInstance(type));
                }
                return transformValue;
            }
            foreach (CustomAttributeData data in type.GetCustomAttributesData())
            {
                if (data.AttributeType.Name != "RequireComponent")
                {
                    continue;
                }
                foreach (CustomAttributeTypedArgument arg in data.ConstructorArguments)
                {
                    var required = arg.Value as Type;
                    if (required != null && GetComponent(required) == null)
                    {
                        AddComponent(required);
                    }
                }
            }
            var component = (Component)Activator.CreateInstance(type);
            Attach(component);
            component.Refresh();
            return component;
        }

        internal void Attach(Component component)
        {
            component.owner = this;
            components.Add(component);
        }

        // AddComponent<RectTransform>() turns the Transform into a RectTransform, as in Unity.
        internal void ReplaceTransform(Transform replacement)
        {
            Transform old = transformValue;
            replacement.TakeOver(old);
            components[components.IndexOf(old)] = replacement;
            replacement.owner = this;
            old.destroyed = true;
            transformValue = replacement;
        }

        internal Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            foreach (Component c in components)
            {
                if (c is T t)
                {
                    found.Add(t);
                }
            }
            return found.ToArray();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        internal T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            CollectInChildren(found, includeInactive);
            return found.ToArray();
        }

        private void CollectInChildren<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            foreach (Component c in components)
            {
                if (c is T t)
                {
                    found.Add(t);
                }
            }
            foreach (Transform child in transformValue.children)
            {
                child.gameObject.CollectInChildren(found, includeInactive);
            }
        }

        // Calls the method on every MonoBehaviour of this object.
        public void SendMessage(string methodName)
        {
            bool received = false;
            foreach (Component c in components.ToArray())
            {
                var mb = c as MonoBehaviour;
                if (mb != null && mb.Send(methodName))
                {
                    received = true;
                }
            }
            if (!received)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        // Brings every behaviour of this object and its children in line with its activity.
        internal void RefreshTree()
        {
            foreach (Component c in components.ToArray())
            {
                c.Refresh();
            }
            foreach (Transform child in transformValue.children.ToArray())
            {
                child.gameObject.RefreshTree();
            }
        }

        // Destroyed now: OnDisable and OnDestroy of its behaviours, then its children.
        internal void DestroyNow()
        {
            if (destroyed)
            {
                return;
            }
            foreach (Component c in components.ToArray())
            {
                c.Dispose();
            }
            foreach (Transform child in transformValue.children.ToArray())
            {
                child.gameObject.DestroyNow();
            }
            transformValue.Reparent(null);
            foreach (Component c in components)
            {
                c.destroyed = true;
            }
            destroyed = true;
            Host.Objects.Remove(this);
        }
    }
}
