// Stand-in for the Unity engine's own per-frame work on its built-in components (the animators' state machines, the
// navigation agents' motion): EngineLoop runs it after the scripts' Update and coroutines, before LateUpdate.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal interface IFrameStep
    {
        void Step(float deltaTime);
    }

    internal static class FrameSteps
    {
        static readonly List<Behaviour> s_Stepped = new List<Behaviour>();

        internal static void Added(Component c)
        {
            if (c is IFrameStep && c is Behaviour b)
                s_Stepped.Add(b);
        }

        // Steps every enabled component on an active object; an error is logged and the others go on.
        internal static void Run()
        {
            s_Stepped.RemoveAll(b => b.m_Destroyed);
            foreach (Behaviour b in s_Stepped.ToArray())
            {
                if (b.m_Destroyed || !b.isActiveAndEnabled)
                    continue;
                try
                {
                    ((IFrameStep)b).Step(Time.deltaTime);
                }
                catch (Exception e)
                {
                    Debug.LogException(e, b);
                }
            }
        }
    }
}
