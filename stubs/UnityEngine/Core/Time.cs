// Stand-in for the Unity engine's Time: advanced by EngineLoop.RunFrame. The real-time clock follows the frames that
// run (their unscaled lengths), so that a run that goes faster than real time behaves as it would in real time.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        static float s_LastFrameRealtime, s_Realtime;
        static float s_Time, s_DeltaTime, s_UnscaledTime, s_UnscaledDeltaTime, s_FixedTime;
        static bool s_InFixedStep;

        public static float time => s_InFixedStep ? s_FixedTime : s_Time;

        public static float deltaTime => s_InFixedStep ? fixedDeltaTime : s_DeltaTime;

        public static float unscaledTime => s_UnscaledTime;

        public static float unscaledDeltaTime => s_UnscaledDeltaTime;

        public static float fixedTime => s_FixedTime;

        public static float fixedDeltaTime { get; set; } = 0.02f;

        // The longest frame the clocks advance by.
        const float MaximumDeltaTime = 1f / 3f;

        public static float timeScale { get; set; } = 1f;

        public static int frameCount { get; private set; }

        public static float realtimeSinceStartup => s_Realtime;

        // The wall clock's time since the last frame, for a frame that runs as long as real time has passed.
        internal static float RealtimeSinceLastFrame()
        {
            float now = (float)s_Clock.Elapsed.TotalSeconds;
            float delta = now - s_LastFrameRealtime;
            s_LastFrameRealtime = now;
            return delta;
        }

        internal static void BeginFrame(float unscaledDelta)
        {
            s_Realtime += unscaledDelta;
            if (unscaledDelta > MaximumDeltaTime)
                unscaledDelta = MaximumDeltaTime;
            frameCount++;
            s_UnscaledDeltaTime = unscaledDelta;
            s_UnscaledTime += unscaledDelta;
            s_DeltaTime = unscaledDelta * timeScale;
            s_Time += s_DeltaTime;
        }

        // Steps the fixed clock towards the frame's time; false once it has caught up.
        internal static bool NextFixedStep()
        {
            if (fixedDeltaTime <= 0f || s_FixedTime + fixedDeltaTime > s_Time)
                return s_InFixedStep = false;
            s_FixedTime += fixedDeltaTime;
            return s_InFixedStep = true;
        }

        internal static void EndFixedSteps() => s_InFixedStep = false;
    }
}
