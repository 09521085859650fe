// Stand-in for UnityEngine.MonoBehaviour (Unity's scripts): messages found by reflection, coroutines, Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        private bool awoken;
        private bool live;
        private bool dying;
        internal bool started;

        internal bool IsLive
        {
            get { return live && !dying; }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("StartCoroutine on '" + name + "': its game object is inactive.");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            Host.Coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this)
            {
                routine.Finish();
            }
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in Host.Coroutines.ToArray())
            {
                if (c.owner == this && c.root == routine)
                {
                    c.Finish();
                }
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in Host.Coroutines.ToArray())
            {
                if (c.owner == this)
                {
                    c.Finish();
                }
            }
        }

        public void Invoke(string methodName, float time)
        {
            Host.Invokes.Add(new Host.PendingInvoke { target = this, method = methodName, due = Host.Now + time, frame = Host.Frame });
        }

        // Awake once the object is first active, OnEnable/OnDisable as activity and enabled change.
        // Coroutines stop when the object goes inactive.
        internal override void Refresh()
        {
            if (dying || destroyed || gameObject == null)
            {
                return;
            }
            bool active = gameObject.activeInHierarchy;
            if (active && !awoken)
            {
                awoken = true;
                Send("Awake");
                if (dying || destroyed)
                {
                    return;
                }
                active = gameObject.activeInHierarchy;
            }
            bool shouldLive = active && enabled;
            if (shouldLive && !live)
            {
                live = true;
                Send("OnEnable");
            }
            else if (!shouldLive && live)
            {
                live = false;
                Send("OnDisable");
            }
            if (!gameObject.activeInHierarchy)
            {
                StopAllCoroutines();
            }
        }

        internal override void Dispose()
        {
            if (dying)
            {
                return;
            }
            dying = true;
            if (live)
            {
                live = false;
                Send("OnDisable");
            }
            if (awoken)
            {
                Send("OnDestroy");
            }
            StopAllCoroutines();
        }

        // Calls this script's method of that name (private or inherited too); false when it has none.
        // An exception is logged, as Unity does; a returned IEnumerator runs as a coroutine.
        internal bool Send(string methodName, params object[] args)
        {
            MethodInfo method = FindMethod(GetType(), methodName, args.Length);
            if (method == null)
            {
                return false;
            }
            try
            {
                // Any message whose method returns an IEnumerator is started as a coroutine here,
                // Awake included, whereas Unity does not run Awake as a coroutine.
                var routine = method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null) as IEnumerator;
                if (routine != null)
                {
                    StartCoroutine(routine);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return true;
        }

        private static MethodInfo FindMethod(Type type, string methodName, int parameterCount)
        {
            var key = (type, methodName, parameterCount);
            MethodInfo found;
            if (methods.TryGetValue(key, out found))
            {
                return found;
            }
            const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(flags))
                {
                    if (m.Name == methodName && m.GetParameters().Length == parameterCount && !m.IsGenericMethodDefinition)
                    {
                        found = m;
                        break;
                    }
                }
            }
            methods[key] = found;
            return found;
        }
    }

    // A running coroutine: a stack of enumerators (a yielded IEnumerator runs nested) and what it waits for.
    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        private int stepFrame;
        private double resumeAt;
        private bool atEndOfFrame;
        private Coroutine waitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            root = routine;
            stack.Push(routine);
        }

        // Whether it runs on in this phase of the frame (after Updates, or at the end of the frame).
        internal bool Due(bool endOfFrame)
        {
            if (done || atEndOfFrame != endOfFrame)
            {
                return false;
            }
            if (atEndOfFrame)
            {
                return true;
            }
            if (waitFor != null)
            {
                return waitFor.done;
            }
            return Host.Frame > stepFrame && Host.Now + 1e-5 >= resumeAt;
        }

        internal void Step()
        {
            if (owner.destroyed || !owner.gameObject.activeInHierarchy)
            {
                Finish();
                return;
            }
            stepFrame = Host.Frame;
            resumeAt = 0;
            atEndOfFrame = false;
            waitFor = null;
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish();
                    return;
                }
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0)
                    {
                        Finish();
                    }
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                if (yielded is WaitForSeconds wait)
                {
                    resumeAt = Host.Now + wait.seconds;
                }
                else if (yielded is WaitForSecondsRealtime waitRealtime)
                {
                    // WaitForSecondsRealtime is timed on Host.Now, the same clock as
                    // WaitForSeconds in this stub, whereas Unity measures it in unscaled real time
                    // that Time.timeScale does not affect.
                    resumeAt = Host.Now + waitRealtime.seconds;
                }
                else if (yielded is WaitForEndOfFrame)
                {
                    atEndOfFrame = true;
                }
                else if (yielded is Coroutine other && !other.done)
                {
                    waitFor = other;
                }
                return;
            }
        }

        // Done or stopped; a coroutine waiting for this one goes on at once.
        internal void Finish()
        {
            if (done)
            {
                return;
            }
            done = true;
            Host.Coroutines.Remove(this);
            foreach (Coroutine c in Host.Coroutines.ToArray())
            {
                if (c.waitFor == this && !c.done)
                {
                    c.Step();
                }
            }
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForSecondsRealtime
    {
        internal readonly float seconds;

        public WaitForSecondsRealtime(float time)
        {
            seconds = time;
        }
    }

    public sealed class WaitForEndOfFrame
    {
    }
}
