// Stand-in for the Unity engine's UnityEvent and UnityAction: events that run their listeners in order.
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

    [Serializable]
    public abstract class UnityEventBase
    {
        // A listener kept with the event, as the engine keeps the ones set in the editor: a method of an object.
        [Serializable]
        sealed class PersistentCall
        {
            public Object m_Target;
            public string m_MethodName;
        }

        [SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        readonly List<Delegate> m_Listeners = new List<Delegate>();

        private protected void Add(Delegate call) => m_Listeners.Add(call);

        private protected void Remove(Delegate call) => m_Listeners.Remove(call);

        // For the start: a listener that is a method of an engine object (a component). It is copied with the
        // object that holds the event, and in the copy it calls the copy of its object if that was copied too.
        private protected void AddPersistent(Delegate call)
        {
            if (!(call.Target is Object target))
                throw new ArgumentException("A persistent listener is a method of an engine object.");
            m_PersistentCalls.Add(new PersistentCall { m_Target = target, m_MethodName = call.Method.Name });
        }

        public void RemoveAllListeners() => m_Listeners.Clear();

        private protected void InvokeAll(params object[] args)
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
            {
                if (!call.m_Target)
                    continue;
                MethodInfo[] methods = call.m_Target.GetType()
                    .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(m => m.Name == call.m_MethodName).ToArray();
                MethodInfo method = methods.FirstOrDefault(m => m.GetParameters().Length == args.Length)
                    ?? methods.First(m => m.GetParameters().Length == 0);
                Call(() => method.Invoke(call.m_Target, method.GetParameters().Length == 0 ? null : args));
            }
            foreach (Delegate d in m_Listeners.ToArray())
                Call(() => d.DynamicInvoke(args));
        }

        // Runs a call by reflection; what the listener throws comes out as itself.
        static void Call(Action call)
        {
            try
            {
                call();
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);

        public void RemoveListener(UnityAction call) => Remove(call);

        public void AddPersistentListener(UnityAction call) => AddPersistent(call);

        public void Invoke() => InvokeAll();
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);

        public void RemoveListener(UnityAction<T0> call) => Remove(call);

        public void AddPersistentListener(UnityAction<T0> call) => AddPersistent(call);

        public void Invoke(T0 arg0) => InvokeAll(arg0);
    }

    [Serializable]
    public abstract class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);

        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);

        public void AddPersistentListener(UnityAction<T0, T1> call) => AddPersistent(call);

        public void Invoke(T0 arg0, T1 arg1) => InvokeAll(arg0, arg1);
    }

    [Serializable]
    public abstract class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => Add(call);

        public void RemoveListener(UnityAction<T0, T1, T2> call) => Remove(call);

        public void AddPersistentListener(UnityAction<T0, T1, T2> call) => AddPersistent(call);

        public void Invoke(T0 arg0, T1 arg1, T2 arg2) => InvokeAll(arg0, arg1, arg2);
    }
}
