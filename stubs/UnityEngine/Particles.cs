// Stand-in for UnityEngine.ParticleSystem (with its modules, MinMaxCurve, MinMaxGradient) and ParticleSystemRenderer:
// no particles are simulated; a system is playing from Play to Stop and its modules write through to it.
using System;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        bool m_Playing;
        MinMaxCurve m_StartSpeed = new MinMaxCurve(5f), m_StartSize = new MinMaxCurve(1f), m_RateOverTime = new MinMaxCurve(10f);
        MinMaxGradient m_StartColor = Color.white;
        Transform m_CustomSimulationSpace;

        // Play and Stop act on the child systems too, as Unity's default withChildren does.
        public void Play() { foreach (var ps in GetComponentsInChildren<ParticleSystem>(true)) ps.m_Playing = true; }
        public void Stop() { foreach (var ps in GetComponentsInChildren<ParticleSystem>(true)) ps.m_Playing = false; }

        public bool isPlaying { get { return m_Playing; } }
        public bool isEmitting { get { return m_Playing; } }

        /// <summary>
        /// With no particles simulated, alive here only means playing, so a stopped system is at
        /// once not alive; in Unity, IsAlive stays true after Stop until the emitted particles die
        /// out.
        /// </summary>
        public bool IsAlive(bool withChildren)
        {
            if (!withChildren) return m_Playing;
            foreach (var ps in GetComponentsInChildren<ParticleSystem>(true)) if (ps.m_Playing) return true;
            return false;
        }

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }

        public struct MainModule
        {
            readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system) { m_System = system; }

            public MinMaxCurve startSpeed { get { return m_System.m_StartSpeed; } set { m_System.m_StartSpeed = value; } }
            public MinMaxCurve startSize { get { return m_System.m_StartSize; } set { m_System.m_StartSize = value; } }
            public MinMaxGradient startColor { get { return m_System.m_StartColor; } set { m_System.m_StartColor = value; } }
            public Transform customSimulationSpace { get { return m_System.m_CustomSimulationSpace; } set { m_System.m_CustomSimulationSpace = value; } }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem m_System;

            internal EmissionModule(ParticleSystem system) { m_System = system; }

            public MinMaxCurve rateOverTime { get { return m_System.m_RateOverTime; } set { m_System.m_RateOverTime = value; } }
        }

        public struct MinMaxCurve
        {
            float m_ConstantMax;

            public MinMaxCurve(float constant) { m_ConstantMax = constant; }

            public float constant { get { return m_ConstantMax; } set { m_ConstantMax = value; } }
            public float constantMax { get { return m_ConstantMax; } }
        }

        public struct MinMaxGradient
        {
            Color m_Color;

            internal Color color { get { return m_Color; } }

            public static implicit operator MinMaxGradient(Color color) { MinMaxGradient g; g.m_Color = color; return g; }
        }
    }

    public class ParticleSystemRenderer : Renderer { }
}
