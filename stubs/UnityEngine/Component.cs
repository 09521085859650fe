// Stand-in for UnityEngine.Component and UnityEngine.Behaviour (Unity's parts of a GameObject).
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject
        {
            get { return owner; }
        }

        public Transform transform
        {
            get { return owner == null ? null : owner.transform; }
        }

        internal override string GetName()
        {
            return owner == null ? base.GetName() : owner.name;
        }

        internal override void SetName(string value)
        {
            if (owner == null)
            {
                base.SetName(value);
            }
            else
            {
                owner.name = value;
            }
        }

        public T GetComponent<T>()
        {
            return owner.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return owner.GetComponent(type);
        }

        public T GetComponentInChildren<T>()
        {
            T[] found = owner.GetComponentsInChildren<T>(false);
            return found.Length > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return owner.GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return owner.GetComponentsInChildren<T>(includeInactive);
        }

        // Lifecycle hooks for MonoBehaviour: follow the object's activity, and being destroyed.
        internal virtual void Refresh()
        {
        }

        internal virtual void Dispose()
        {
        }

        // Destroy(component) at the end of the frame.
        internal void DestroyNow()
        {
            // A Transform is skipped silently; Unity logs an error instead of destroying it.
            if (destroyed || this is Transform)
            {
                return;
            }
            Dispose();
            if (owner != null)
            {
                owner.components.Remove(this);
            }
            destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledValue = true;

        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (enabledValue != value)
                {
                    enabledValue = value;
                    Refresh();
                }
            }
        }
    }
}
