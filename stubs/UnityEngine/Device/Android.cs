// Stand-in for Unity's Android bridge (AndroidJavaClass, AndroidJavaObject, AndroidJavaRunnable): the Java side is
// the parent activity as Phone describes it (UnityPlayer.currentActivity, its intent and its callbacks).
using System;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    public class AndroidJavaObject : IDisposable
    {
        protected readonly string _kind;

        internal AndroidJavaObject(string kind, bool _) { _kind = kind; }

        public void Call(string methodName, params object[] args) => Phone.JavaCall(_kind, methodName, args);
        public T Call<T>(string methodName, params object[] args) => (T)Phone.JavaCall(_kind, methodName, args);
        public T GetStatic<T>(string fieldName) => (T)Phone.JavaGetStatic(_kind, fieldName);
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, true) { }
    }
}
