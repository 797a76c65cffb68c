// Stand-in for the Unity engine's coroutine scheduler and yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Steps each coroutine through its nested enumerators on one stack and holds it on what it
    /// yielded until Tick, called by the frame loop for each phase, finds the wait over; unlike the
    /// engine, there is no WaitWhile, and nothing resumes except through those Tick calls.
    /// </summary>
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal string m_MethodName;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Wait;
        internal int m_WaitFrame;
        internal float m_WaitUntil;
        internal bool m_Done;
        internal readonly List<Coroutine> m_Waiters = new List<Coroutine>();

        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds) => m_Seconds = seconds;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_Until = -1f;

        public WaitForSecondsRealtime(float time) => waitTime = time;

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (m_Until < 0f)
                    m_Until = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < m_Until;
                if (!wait)
                    m_Until = -1f;
                return wait;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;

        public WaitUntil(Func<bool> predicate) => m_Predicate = predicate;

        public override bool keepWaiting => !m_Predicate();
    }

    // Runs the coroutines of every MonoBehaviour; EngineLoop calls Tick at each point of the frame.
    internal static class Coroutines
    {
        internal enum Phase { Update, FixedUpdate, EndOfFrame }

        static readonly List<Coroutine> s_All = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null)
                return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName };
            c.m_Stack.Push(routine);
            owner.m_Coroutines.Add(c);
            s_All.Add(c);
            Resume(c);
            return c;
        }

        static void Resume(Coroutine c)
        {
            c.m_Wait = null;
            while (!c.m_Done)
            {
                IEnumerator top = c.m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, c.m_Owner);
                    Finish(c);
                    return;
                }
                if (c.m_Done)
                    return;
                if (!moved)
                {
                    c.m_Stack.Pop();
                    if (c.m_Stack.Count == 0)
                        Finish(c);
                    continue;
                }
                object current = top.Current;
                switch (current)
                {
                    case IEnumerator nested:
                        c.m_Stack.Push(nested);
                        continue;
                    case Coroutine other:
                        if (other.m_Done)
                            continue;
                        c.m_Wait = other;
                        other.m_Waiters.Add(c);
                        return;
                    case WaitForSeconds w:
                        c.m_WaitUntil = Time.time + w.m_Seconds;
                        break;
                }
                c.m_Wait = current;
                c.m_WaitFrame = Time.frameCount;
                return;
            }
        }

        static void Finish(Coroutine c)
        {
            if (c.m_Done)
                return;
            c.m_Done = true;
            c.m_Owner.m_Coroutines.Remove(c);
            foreach (Coroutine waiter in c.m_Waiters.ToArray())
                if (!waiter.m_Done && waiter.m_Wait == c)
                    Resume(waiter);
        }

        internal static void StopWhere(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine c in owner.m_Coroutines.ToArray())
                if (match(c))
                    Finish(c);
        }

        static bool Ready(Coroutine c, Phase phase)
        {
            switch (c.m_Wait)
            {
                case WaitForFixedUpdate _:
                    return phase == Phase.FixedUpdate;
                case WaitForEndOfFrame _:
                    return phase == Phase.EndOfFrame;
                case Coroutine _:
                    return false;
                case AsyncOperation op:
                    return phase == Phase.Update && op.isDone;
                case WaitForSeconds _:
                    return phase == Phase.Update && Time.frameCount > c.m_WaitFrame && Time.time >= c.m_WaitUntil;
                default:
                    return phase == Phase.Update && Time.frameCount > c.m_WaitFrame;
            }
        }

        internal static void Tick(Phase phase)
        {
            foreach (Coroutine c in s_All.ToArray())
                if (!c.m_Done && Ready(c, phase))
                    Resume(c);
            s_All.RemoveAll(c => c.m_Done);
        }
    }
}
