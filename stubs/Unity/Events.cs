// Stand-in for the Unity engine's UnityEngine.Events: UnityEvent (0 to 4 arguments) with runtime listeners and
// persistent (scene-wired) ones; persistent calls run first, then runtime listeners, as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    public abstract class UnityEventBase
    {
        sealed class PersistentCall { public Object target; public string method; public bool fixedArg; public object arg; }

        List<PersistentCall> persistent = new List<PersistentCall>();
        internal List<Delegate> calls = new List<Delegate>();

        // What the scene's inspector wiring held: call target.method with the event's arguments ...
        public void AddPersistentListener(Object target, string method) =>
            persistent.Add(new PersistentCall { target = target, method = method });
        // ... or with a fixed argument (SetActive(true)).
        public void AddPersistentListener(Object target, string method, object argument) =>
            persistent.Add(new PersistentCall { target = target, method = method, fixedArg = true, arg = argument });

        internal UnityEventBase Copy(Func<object, object> remap)
        {
            var e = (UnityEventBase)Activator.CreateInstance(GetType());
            e.persistent = persistent.Select(p => new PersistentCall { target = (Object)remap(p.target), method = p.method, fixedArg = p.fixedArg, arg = p.arg }).ToList();
            return e;
        }

        protected void Run(object[] args, Action<Delegate> call)
        {
            foreach (PersistentCall p in persistent.ToList())
            {
                if (!p.target) continue;
                object[] a = p.fixedArg ? new[] { p.arg } : args;
                MethodInfo m = p.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                    .Where(x => x.Name == p.method).OrderByDescending(x => x.GetParameters().Length)
                    .FirstOrDefault(x => x.GetParameters().Length == 0 || (x.GetParameters().Length == a.Length
                        && x.GetParameters().Zip(a, (q, v) => v == null || q.ParameterType.IsInstanceOfType(v)).All(ok => ok)));
                if (m == null) { Debug.LogError($"Persistent listener {p.target.name}.{p.method} not found"); continue; }
                try { m.Invoke(p.target, m.GetParameters().Length == 0 ? null : a); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            }
            foreach (Delegate d in calls.ToList()) call(d);
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => calls.Add(call);
        /// <summary>
        /// Here and in the generic events below, List.Remove drops only the first equal delegate,
        /// so a listener added twice still runs once after one RemoveListener; Unity removes every
        /// matching runtime listener.
        /// </summary>
        public void RemoveListener(UnityAction call) => calls.Remove(call);
        public void Invoke() => Run(new object[0], d => ((UnityAction)d)());
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
        public void Invoke(T0 a) => Run(new object[] { a }, d => ((UnityAction<T0>)d)(a));
    }

    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => calls.Remove(call);
        public void Invoke(T0 a, T1 b) => Run(new object[] { a, b }, d => ((UnityAction<T0, T1>)d)(a, b));
    }

    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => calls.Remove(call);
        public void Invoke(T0 a, T1 b, T2 c) => Run(new object[] { a, b, c }, d => ((UnityAction<T0, T1, T2>)d)(a, b, c));
    }

    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2, T3> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) => calls.Remove(call);
        public void Invoke(T0 a, T1 b, T2 c, T3 d) => Run(new object[] { a, b, c, d }, x => ((UnityAction<T0, T1, T2, T3>)x)(a, b, c, d));
    }
}
