// Stand-in for Unity's Android JNI bridge (AndroidJNI, AndroidJavaObject, AndroidJavaClass, AndroidJavaProxy,
// AndroidJavaRunnable): there is no Java VM; every call does nothing and gives the default value of its type
// (a call for an AndroidJavaObject gives a fresh empty one, so chained calls go on).
using System;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    public static class AndroidJNI
    {
        public static IntPtr FindClass(string name) => IntPtr.Zero;
        public static IntPtr GetStaticFieldID(IntPtr clazz, string name, string sig) => IntPtr.Zero;
        public static int GetStaticIntField(IntPtr clazz, IntPtr fieldID) => 0;
        public static IntPtr GetFieldID(IntPtr clazz, string name, string sig) => IntPtr.Zero;
        public static IntPtr GetStaticMethodID(IntPtr clazz, string name, string sig) => IntPtr.Zero;
        public static IntPtr GetMethodID(IntPtr clazz, string name, string sig) => IntPtr.Zero;
        public static void DeleteLocalRef(IntPtr obj) { }
    }

    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { ClassName = className; }

        internal AndroidJavaObject() { ClassName = ""; }

        internal string ClassName { get; private set; }

        static ReturnType Default<ReturnType>()
        {
            if (typeof(ReturnType) == typeof(AndroidJavaObject)) return (ReturnType)(object)new AndroidJavaObject();
            if (typeof(ReturnType) == typeof(AndroidJavaClass)) return (ReturnType)(object)new AndroidJavaClass("");
            return default(ReturnType);
        }

        public void Call(string methodName, params object[] args) { }
        public ReturnType Call<ReturnType>(string methodName, params object[] args) => Default<ReturnType>();
        public void CallStatic(string methodName, params object[] args) { }
        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) => Default<ReturnType>();
        public FieldType Get<FieldType>(string fieldName) => Default<FieldType>();
        public void Set<FieldType>(string fieldName, FieldType val) { }
        public FieldType GetStatic<FieldType>(string fieldName) => Default<FieldType>();
        public void SetStatic<FieldType>(string fieldName, FieldType val) { }
        public IntPtr GetRawObject() => IntPtr.Zero;
        public IntPtr GetRawClass() => IntPtr.Zero;

        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public class AndroidJavaProxy
    {
        public readonly string javaInterface;

        public AndroidJavaProxy(string javaInterface) { this.javaInterface = javaInterface; }

        /// <summary>
        /// Gives null here, while Unity's Invoke looks up a C# method of that name on the proxy and
        /// calls it with the arguments.
        /// </summary>
        public virtual AndroidJavaObject Invoke(string methodName, object[] args) => null;
    }
}
