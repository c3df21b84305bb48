// Stand-in for UnityEngine.Events (Unity is not available here).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    // Persistent calls (serialized in prefabs: a method of a component with no argument or a constant one) survive
    // RemoveAllListeners and are copied by Instantiate; runtime listeners are neither.
    public abstract class UnityEventBase : ICloneableStandIn
    {
        sealed class PersistentCall
        {
            public Object target; public MethodInfo method; public object[] args;
        }

        List<PersistentCall> persistent = new List<PersistentCall>();
        protected readonly List<UnityAction> runtime = new List<UnityAction>();

        internal void AddPersistentListener(Object target, MethodInfo method, object[] args) =>
            persistent.Add(new PersistentCall { target = target, method = method, args = args });

        public void RemoveAllListeners() => runtime.Clear();

        object ICloneableStandIn.CloneFor(Func<Object, Object> remap)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            copy.persistent = persistent.Select(p => new PersistentCall { target = remap(p.target), method = p.method, args = p.args }).ToList();
            return copy;
        }

        protected void InvokePersistent()
        {
            foreach (var call in persistent.ToArray())
            {
                if (call.target == null) continue;
                try { call.method.Invoke(call.target, call.args); }
                catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            }
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => runtime.Add(call);
        public void Invoke()
        {
            InvokePersistent();
            foreach (var d in runtime.ToArray()) d();
        }
    }

    // Only persistent calls: nothing adds a runtime listener, and none takes the event's value.
    public class UnityEvent<T0> : UnityEventBase
    {
        public void Invoke(T0 arg0) => InvokePersistent();
    }
}
