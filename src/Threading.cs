/*
 * Builds threads whose body is wrapped so that an exception thrown by the delegate is logged to
 * Unity's console instead of escaping the thread.
 */
using System.Threading;
using UnityEngine;

namespace Galtenor
{
    public static class Threading
    {
        public static Thread CreateThread(ThreadStart threadStart)
        {
            Thread thread = new Thread(() =>
                {
                    try
                    {
                        threadStart();
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
                );
            // The thread is returned unstarted; the caller must call Start, or Start(arg) for the
            // parameterized form.
            return thread;
        }

        public static Thread CreateThread(ParameterizedThreadStart threadStart)
        {
            Thread thread = new Thread((arg) =>
                {
                    try
                    {
                        threadStart(arg);
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
                );
            return thread;
        }
    }
}
