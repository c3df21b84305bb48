// Stand-in for UnityEngine.Events (Unity is not available here).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // Persistent calls (serialized in prefabs) survive RemoveAllListeners and are copied by Instantiate;
    // runtime listeners are neither.
    public abstract class UnityEventBase : ICloneableStandIn
    {
        sealed class PersistentCall
        {
            public Object target; public string method; public object argument; public bool hasArgument;
        }

        List<PersistentCall> persistent = new List<PersistentCall>();
        protected readonly List<Delegate> runtime = new List<Delegate>();

        internal void AddPersistentListener(Object target, string methodName, object argument, bool hasArgument)
        {
            persistent.Add(new PersistentCall { target = target, method = methodName, argument = argument, hasArgument = hasArgument });
        }

        public void RemoveAllListeners() => runtime.Clear();

        object ICloneableStandIn.CloneFor(Func<Object, Object> remap)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            copy.persistent = persistent.Select(p => new PersistentCall
            {
                target = remap(p.target), method = p.method, argument = p.argument, hasArgument = p.hasArgument
            }).ToList();
            return copy;
        }

        protected void InvokePersistent(object[] args)
        {
            foreach (var call in persistent.ToArray())
            {
                if (call.target == null) continue;
                var methods = call.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(m => m.Name == call.method).ToArray();
                int want = call.hasArgument || args.Length == 1 ? 1 : 0;
                var method = methods.FirstOrDefault(m => m.GetParameters().Length == want) ?? methods.FirstOrDefault(m => m.GetParameters().Length == 0);
                if (method == null) throw new MissingMethodException(call.target.GetType().Name, call.method);
                var ps = method.GetParameters();
                object[] callArgs = ps.Length == 0 ? Array.Empty<object>()
                    : new[] { Convert(call.hasArgument ? call.argument : args[0], ps[0].ParameterType) };
                try { method.Invoke(method.IsStatic ? null : call.target, callArgs); }
                catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            }
        }

        static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value)) return value;
            if (type.IsEnum) return Enum.ToObject(type, System.Convert.ToInt32(value, System.Globalization.CultureInfo.InvariantCulture));
            return System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => runtime.Add(call);
        public void Invoke()
        {
            InvokePersistent(Array.Empty<object>());
            foreach (UnityAction d in runtime.ToArray()) d();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (UnityAction<T0> d in runtime.ToArray()) d(arg0);
        }
    }
}
