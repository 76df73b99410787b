// Stand-in for Unity's UnityEngine.Object: names, Unity's null semantics (a destroyed object compares
// equal to null and is false as a bool), Instantiate, Destroy (deferred to the end of the frame)
// and FindObjectOfType(s).
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    // Implemented by field values that hold object references Instantiate must re-point (UnityEvent).
    public interface ICloneRemap { object CloneRemap(Func<Object, Object> map); }

    public class Object
    {
        static int s_NextId;
        internal int m_InstanceId = Interlocked.Increment(ref s_NextId);
        internal bool m_Destroyed;
        string m_Name = "";

        public virtual string name { get => m_Name; set => m_Name = value ?? ""; }
        public override string ToString() => name + " (" + GetType().FullName + ")";
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => m_InstanceId;

        static bool IsNull(Object o) => o is null || o.m_Destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        // Copy of a non-GameObject asset (Material overrides it with its copy constructor).
        internal virtual Object CloneAsset()
        {
            // Memberwise copy takes every field, serialized or not, and shares lists, arrays and
            // other referenced objects with the original; Unity's copy takes only serialized
            // fields, each as its own copy.
            var o = (Object)MemberwiseClone();
            o.m_InstanceId = Interlocked.Increment(ref s_NextId);
            o.m_Destroyed = false;
            o.m_Name = m_Name + "(Clone)";
            return o;
        }

        public static Object Instantiate(Object original) => Cloner.Clone(original, null, false, false, default, default);
        public static Object Instantiate(Object original, Transform parent) => Cloner.Clone(original, parent, false, false, default, default);
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (obj is null || obj.m_Destroyed) return;
            EngineLoop.ScheduleDestroy(obj, t);
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T), false);
        public static Object FindObjectOfType(Type type, bool includeInactive)
        {
            foreach (var o in EngineLoop.FindAll(type, includeInactive)) return o;
            return null;
        }
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var list = new List<T>();
            foreach (var o in EngineLoop.FindAll(typeof(T), includeInactive)) list.Add((T)o);
            return list.ToArray();
        }
    }
}
