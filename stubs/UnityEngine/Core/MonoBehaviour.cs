// Stand-in for the Unity engine's MonoBehaviour.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_Live, m_Started;
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();
        internal readonly List<Invocation> m_Invokes = new List<Invocation>();

        internal sealed class Invocation
        {
            internal string m_Method;
            internal float m_Time, m_Repeat;
        }

        public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.Start(this, routine, null);

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo mi = Messages.FindWithArgument(GetType(), methodName, value);
            if (mi == null)
            {
                Debug.LogError($"Coroutine '{methodName}' couldn't be started!");
                return null;
            }
            var routine = (IEnumerator)mi.Invoke(this, mi.GetParameters().Length == 0 ? null : new[] { value });
            return Coroutines.Start(this, routine, methodName);
        }

        public void StopCoroutine(IEnumerator routine) =>
            Coroutines.StopWhere(this, c => c.m_Routine == routine);

        public void StopCoroutine(Coroutine routine) => Coroutines.StopWhere(this, c => c == routine);

        public void StopCoroutine(string methodName) => Coroutines.StopWhere(this, c => c.m_MethodName == methodName);

        public void StopAllCoroutines() => Coroutines.StopWhere(this, c => true);

        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, -1f);

        /// <summary>
        /// Any repeat rate is accepted here, unlike Unity, which throws when repeatRate is at or
        /// below a small positive minimum.
        /// </summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            m_Invokes.Add(new Invocation { m_Method = methodName, m_Time = Time.time + time, m_Repeat = repeatRate });

        public void CancelInvoke() => m_Invokes.Clear();

        public static void print(object message) => Debug.Log(message);
    }
}
