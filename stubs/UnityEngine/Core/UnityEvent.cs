// Stand-in for the Unity engine's UnityEvent and UnityAction: events that run their listeners in order.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        readonly List<Delegate> m_Listeners = new List<Delegate>();

        private protected void Add(Delegate call) => m_Listeners.Add(call);

        /// <summary>
        /// Removes only the first matching listener in this stub, while Unity's RemoveListener
        /// drops every runtime call with the same target and method.
        /// </summary>
        private protected void Remove(Delegate call) => m_Listeners.Remove(call);

        public void RemoveAllListeners() => m_Listeners.Clear();

        private protected void InvokeAll(params object[] args)
        {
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

        public void Invoke() => InvokeAll();
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);

        public void RemoveListener(UnityAction<T0> call) => Remove(call);

        public void Invoke(T0 arg0) => InvokeAll(arg0);
    }
}
