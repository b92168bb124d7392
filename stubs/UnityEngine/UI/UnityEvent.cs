// Stand-in for UnityEngine.Events (UnityEvent, UnityEvent<T>, UnityAction): an event with the
// listeners a scene or prefab wires ("persistent" calls: a target object and a method name,
// which Instantiate points into the copy) and the listeners code adds at run time.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>A call wired by the scene: a method of the target by name, with an optional fixed argument.</summary>
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public object argument;
        public bool hasArgument;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        List<PersistentCall> persistentCalls = new List<PersistentCall>();
        // Run-time listeners are kept outside the instance: as in Unity, a copy made by Instantiate
        // has the scene's listeners only.
        static readonly ConditionalWeakTable<UnityEventBase, List<Delegate>> runtimeTable = new ConditionalWeakTable<UnityEventBase, List<Delegate>>();
        List<Delegate> runtimeCalls { get { return runtimeTable.GetOrCreateValue(this); } }

        public int GetPersistentEventCount() { return persistentCalls.Count; }

        /// <summary>Host's part: wires a listener as the scene file would (Unity's editor does it).</summary>
        public void AddPersistentListener(Object target, string methodName)
        {
            persistentCalls.Add(new PersistentCall { target = target, methodName = methodName });
        }
        /// <summary>Host's part: wires a listener with a fixed argument, as the scene file would.</summary>
        public void AddPersistentListener(Object target, string methodName, object argument)
        {
            persistentCalls.Add(new PersistentCall { target = target, methodName = methodName, argument = argument, hasArgument = true });
        }

        protected void AddCall(Delegate call) { runtimeCalls.Add(call); }

        /// <summary>Calls the scene's listeners, then the run-time ones, in the order added.</summary>
        protected void InvokeAll(object[] args)
        {
            foreach (PersistentCall call in persistentCalls.ToList())
            {
                if (!call.target || string.IsNullOrEmpty(call.methodName)) continue;
                InvokePersistent(call, args);
            }
            foreach (Delegate call in runtimeCalls.ToList())
            {
                try { call.DynamicInvoke(args); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            }
        }

        static void InvokePersistent(PersistentCall call, object[] eventArgs)
        {
            object[] args = call.hasArgument ? new[] { call.argument } : eventArgs;
            MethodInfo[] candidates = call.target.GetType()
                .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(m => m.Name == call.methodName && !m.IsGenericMethod).ToArray();
            foreach (MethodInfo m in candidates.OrderByDescending(m => m.GetParameters().Length == args.Length))
            {
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == 0) { Call(m, call.target, null); return; }
                if (ps.Length != args.Length) continue;
                object[] converted = new object[args.Length];
                bool fits = true;
                for (int i = 0; i < ps.Length && fits; i++) fits = Convert(args[i], ps[i].ParameterType, out converted[i]);
                if (fits) { Call(m, call.target, converted); return; }
            }
            throw new MissingMethodException(call.target.GetType().Name, call.methodName);
        }

        static bool Convert(object value, Type t, out object result)
        {
            result = value;
            if (value == null) return !t.IsValueType;
            if (t.IsInstanceOfType(value)) return true;
            if (!(value is IConvertible) || !(t.IsPrimitive || t.IsEnum)) return false;
            result = t.IsEnum ? Enum.ToObject(t, value) : System.Convert.ChangeType(value, t);
            return true;
        }

        static void Call(MethodInfo m, object target, object[] args)
        {
            try { m.Invoke(target, args); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddCall(call); }
        public void Invoke() { InvokeAll(new object[0]); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddCall(call); }
        public void Invoke(T0 arg0) { InvokeAll(new object[] { arg0 }); }
    }
}
