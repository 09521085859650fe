// Stand-in for UnityEngine's Android Java bridge (AndroidJNI, AndroidJavaClass/Object): no Java here, every call answers null, zero or false.
using System;

namespace UnityEngine
{
    public struct jvalue
    {
        public int i;
    }

    public static class AndroidJNI
    {
        public static bool CallBooleanMethod(IntPtr obj, IntPtr methodID, jvalue[] args)
        {
            return false;
        }

        public static int CallIntMethod(IntPtr obj, IntPtr methodID, jvalue[] args)
        {
            return 0;
        }
    }

    public static class AndroidJNIHelper
    {
        public static IntPtr GetMethodID(IntPtr javaClass, string methodName)
        {
            return IntPtr.Zero;
        }
    }

    public class AndroidJavaObject : IDisposable
    {
        public FieldType GetStatic<FieldType>(string fieldName)
        {
            return default(FieldType);
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            return default(ReturnType);
        }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            return default(ReturnType);
        }

        public IntPtr GetRawObject()
        {
            return IntPtr.Zero;
        }

        public IntPtr GetRawClass()
        {
            return IntPtr.Zero;
        }

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
        {
        }
    }
}
