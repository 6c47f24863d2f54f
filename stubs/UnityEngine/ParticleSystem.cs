// Stand-in for the Unity engine's ParticleSystem (this machine has no Unity, and draws nothing): it keeps
// its main settings and whether it plays and emits.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        internal bool m_Loop = true;
        internal float m_Duration = 5f;
        internal bool m_PlayOnAwake = true;
        private bool m_Playing;
        private bool m_Emitting;
        private float m_StartTime;

        public MainModule main => new MainModule(this);

        /// <summary>
        /// With no particles to outlive emission, a non-looping system here stops playing once
        /// duration has passed since Play, while in Unity it plays on until its last particle dies.
        /// </summary>
        public bool isPlaying => m_Playing && (m_Loop || m_Emitting || Time.time - m_StartTime < m_Duration);

        public bool isEmitting => m_Emitting && (m_Loop || Time.time - m_StartTime < m_Duration);

        internal override void OnEngineAwake()
        {
            if (m_PlayOnAwake) Play();
        }

        public void Play() => Play(true);

        public void Play(bool withChildren)
        {
            m_Playing = true;
            m_Emitting = true;
            m_StartTime = Time.time;
            if (withChildren) ForChildren(p => p.Play(false));
        }

        public void Stop() => Stop(true);

        public void Stop(bool withChildren)
        {
            m_Emitting = false;
            if (withChildren) ForChildren(p => p.Stop(false));
        }

        private void ForChildren(System.Action<ParticleSystem> action)
        {
            foreach (var p in GetComponentsInChildren<ParticleSystem>(true))
            {
                if (p != this) action(p);
            }
        }

        public struct MainModule
        {
            private readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system)
            {
                m_System = system;
            }

            public bool loop
            {
                get => m_System.m_Loop;
                set => m_System.m_Loop = value;
            }

            public float duration
            {
                get => m_System.m_Duration;
                set => m_System.m_Duration = value;
            }
        }
    }
}
