// Stand-in for Unity's UnityEvent family: runtime listeners (delegates) plus persistent calls (target object,
// method name, optional argument) that layouts declare and that are invoked by reflection. Instantiate re-points
// persistent targets into the copy through ICloneRemap; runtime listeners are not copied, as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public bool hasArgument;
        public object argument;
    }

    public abstract class UnityEventBase : ICloneRemap
    {
        [SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        // Stand-in only: what a layout's {"target", "component", "method", "arg"} entry becomes.
        public void AddPersistentListener(Object target, string methodName, bool hasArgument = false, object argument = null)
            => m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName, hasArgument = hasArgument, argument = argument });

        public abstract void RemoveAllListeners();

        public object CloneRemap(Func<Object, Object> map)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (var c in m_PersistentCalls)
                copy.m_PersistentCalls.Add(new PersistentCall
                {
                    target = c.target == null ? c.target : map(c.target),
                    methodName = c.methodName, hasArgument = c.hasArgument,
                    argument = c.argument is Object o && o != null ? map(o) : c.argument
                });
            return copy;
        }

        // Persistent calls run first, then runtime listeners. A method with one parameter gets the fixed argument,
        // else the event's own argument; a method without parameters is called bare.
        protected void InvokePersistent(Type eventArgType, object eventArg)
        {
            foreach (var c in m_PersistentCalls.ToArray())
            {
                if (c.target == null) continue;
                var methods = c.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(m => m.Name == c.methodName).ToArray();
                MethodInfo one = methods.FirstOrDefault(m => m.GetParameters().Length == 1 &&
                    (c.hasArgument ? Accepts(m.GetParameters()[0].ParameterType, c.argument)
                                   : eventArgType != null && m.GetParameters()[0].ParameterType.IsAssignableFrom(eventArgType)));
                MethodInfo none = methods.FirstOrDefault(m => m.GetParameters().Length == 0);
                // A call that matches no method throws MissingMethodException here, and the later
                // persistent calls and runtime listeners are not run. Unity leaves out persistent
                // calls it cannot bind.
                if (one != null)
                    one.Invoke(c.target, BindingFlags.DoNotWrapExceptions, null,
                        new[] { c.hasArgument ? Convert(c.argument, one.GetParameters()[0].ParameterType) : eventArg }, null);
                else if (none != null)
                    none.Invoke(c.target, BindingFlags.DoNotWrapExceptions, null, null, null);
                else
                    throw new MissingMethodException(c.target.GetType().Name, c.methodName);
            }
        }

        static bool Accepts(Type t, object arg)
        {
            if (arg == null) return !t.IsValueType;
            if (t.IsInstanceOfType(arg)) return true;
            if (arg is string) return t.IsEnum || t == typeof(string);
            return t.IsPrimitive || t.IsEnum;
        }

        static object Convert(object arg, Type t)
        {
            if (arg == null || t.IsInstanceOfType(arg)) return arg;
            if (t.IsEnum) return arg is string s ? Enum.Parse(t, s, true) : Enum.ToObject(t, arg);
            return System.Convert.ChangeType(arg, t, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] readonly List<UnityAction> _listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => _listeners.Add(call);
        public override void RemoveAllListeners() => _listeners.Clear();
        public void Invoke()
        {
            InvokePersistent(null, null);
            foreach (var l in _listeners.ToArray()) l();
        }
    }

    /// <summary>
    /// Unlike Unity's UnityEvent&lt;T0&gt;, this class has no AddListener. Its listener list stays
    /// empty, so Invoke runs only the persistent calls.
    /// </summary>
    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] readonly List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();
        public override void RemoveAllListeners() => _listeners.Clear();
        public void Invoke(T0 arg0)
        {
            InvokePersistent(typeof(T0), arg0);
            foreach (var l in _listeners.ToArray()) l(arg0);
        }
    }
}
