// Stand-in for the Unity engine's ParticleSystem. No particles are simulated or drawn: the system keeps its
// module settings (the modules are handles onto the system, as in Unity) and is playing from Play until Stop
// or Pause.
namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace
    {
        Local = 0,
        World = 1,
        Custom = 2,
    }

    public class ParticleSystem : Component
    {
        bool m_Loop = true;
        bool m_PlayOnAwake = true;
        bool m_Prewarm;
        MinMaxGradient m_StartColor = Color.white;
        MinMaxCurve m_RateOverTime = 10f;
        MinMaxCurve m_NoiseStrength = 1f;
        bool m_ForceEnabled;
        MinMaxCurve m_ForceX, m_ForceY, m_ForceZ;
        ParticleSystemSimulationSpace m_ForceSpace;

        /// <summary>
        /// This starts false and is changed only by Play, Stop and Pause. playOnAwake is only
        /// stored here, unlike Unity, where a system with it set begins playing when it wakes.
        /// </summary>
        public bool isPlaying { get; private set; }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public NoiseModule noise => new NoiseModule(this);
        public ForceOverLifetimeModule forceOverLifetime => new ForceOverLifetimeModule(this);

        public void Play() => Play(true);

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren))
                system.isPlaying = true;
        }

        public void Stop() => Stop(true);

        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren))
                system.isPlaying = false;
        }

        public void Pause()
        {
            foreach (ParticleSystem system in Systems(true))
                system.isPlaying = false;
        }

        // No particles are kept, so there are none to clear.
        public void Clear() { }

        ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        // No particles are kept, so emitting adds none.
        public void Emit(int count) { }

        /// <summary>
        /// This also adds no particles, and its parameters are ignored.
        /// </summary>
        public void Emit(EmitParams emitParams, int count) { }

        /// <summary>
        /// This keeps a single constant only. Unity's MinMaxCurve also holds a mode, a minimum
        /// constant and curves.
        /// </summary>
        public struct MinMaxCurve
        {
            float m_ConstantMax;

            public MinMaxCurve(float constant) { m_ConstantMax = constant; }

            public float constantMax { get { return m_ConstantMax; } set { m_ConstantMax = value; } }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        /// <summary>
        /// This keeps one color only. Unity's MinMaxGradient also holds a mode, a second color and
        /// gradients.
        /// </summary>
        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color) { this.color = color; }

            public Color color { get; set; }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public Vector3 rotation3D { get; set; }
        }

        public struct MainModule
        {
            readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system) { m_System = system; }

            public bool loop { get { return m_System.m_Loop; } set { m_System.m_Loop = value; } }
            public bool playOnAwake { get { return m_System.m_PlayOnAwake; } set { m_System.m_PlayOnAwake = value; } }
            public bool prewarm { get { return m_System.m_Prewarm; } set { m_System.m_Prewarm = value; } }
            public MinMaxGradient startColor { get { return m_System.m_StartColor; } set { m_System.m_StartColor = value; } }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem m_System;

            internal EmissionModule(ParticleSystem system) { m_System = system; }

            public MinMaxCurve rateOverTime { get { return m_System.m_RateOverTime; } set { m_System.m_RateOverTime = value; } }
        }

        public struct NoiseModule
        {
            readonly ParticleSystem m_System;

            internal NoiseModule(ParticleSystem system) { m_System = system; }

            public MinMaxCurve strength { get { return m_System.m_NoiseStrength; } set { m_System.m_NoiseStrength = value; } }
        }

        public struct ForceOverLifetimeModule
        {
            readonly ParticleSystem m_System;

            internal ForceOverLifetimeModule(ParticleSystem system) { m_System = system; }

            public bool enabled { get { return m_System.m_ForceEnabled; } set { m_System.m_ForceEnabled = value; } }
            public MinMaxCurve x { get { return m_System.m_ForceX; } set { m_System.m_ForceX = value; } }
            public MinMaxCurve y { get { return m_System.m_ForceY; } set { m_System.m_ForceY = value; } }
            public MinMaxCurve z { get { return m_System.m_ForceZ; } set { m_System.m_ForceZ = value; } }
            public float xMultiplier { get { return m_System.m_ForceX.constantMax; } set { m_System.m_ForceX.constantMax = value; } }
            public float zMultiplier { get { return m_System.m_ForceZ.constantMax; } set { m_System.m_ForceZ.constantMax = value; } }
            public ParticleSystemSimulationSpace space { get { return m_System.m_ForceSpace; } set { m_System.m_ForceSpace = value; } }
        }
    }
}
