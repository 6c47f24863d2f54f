// Stand-in for the Unity engine's audio (this machine has no Unity, and plays no sound): an AudioSource
// keeps its clip, volume and play state; a sound lasts its clip's length in real time. The AudioListener
// (the scene's ears) hears nothing.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        public int samples { get; private set; }

        public int frequency { get; private set; }

        public int channels { get; private set; }

        /// <summary>
        /// No argument is checked and stream is ignored; Unity rejects a non-positive sample count,
        /// channel count or frequency, while this stub still makes a clip, with a length of 0 when
        /// the frequency is 0.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                length = frequency > 0 ? (float)lengthSamples / frequency : 0f,
            };
        }
    }

    public sealed class AudioSource : Behaviour
    {
        private float m_Volume = 1f;
        private bool m_Playing;
        private bool m_Paused;
        private float m_PlayedTime;
        private float m_PlayStart;
        private float m_OneShotEnd;

        public AudioClip clip;
        public bool loop;
        public bool playOnAwake = true;

        public float volume
        {
            get => m_Volume;
            set => m_Volume = Mathf.Clamp01(value);
        }

        /// <summary>Seconds into the clip (paused time does not count).</summary>
        public float time => m_Paused ? m_PlayedTime : m_Playing ? m_PlayedTime + Time.realtimeSinceStartup - m_PlayStart : 0f;

        public bool isPlaying
        {
            get
            {
                if (m_Paused) return false;
                var clipPlays = m_Playing && clip != null && (loop || time < clip.length);
                return clipPlays || Time.realtimeSinceStartup < m_OneShotEnd;
            }
        }

        internal override void OnEngineAwake()
        {
            if (playOnAwake && clip != null) Play();
        }

        public void Play()
        {
            m_Playing = true;
            m_Paused = false;
            m_PlayedTime = 0f;
            m_PlayStart = Time.realtimeSinceStartup;
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

        /// <summary>
        /// volumeScale is ignored here; Unity scales the one-shot's loudness by it.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            m_OneShotEnd = Mathf.Max(m_OneShotEnd, Time.realtimeSinceStartup + clip.length);
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
            m_PlayedTime = 0f;
            m_OneShotEnd = 0f;
        }

        public void Pause()
        {
            if (!m_Playing || m_Paused) return;
            m_PlayedTime = time;
            m_Paused = true;
        }

        public void UnPause()
        {
            if (!m_Paused) return;
            m_Paused = false;
            m_PlayStart = Time.realtimeSinceStartup;
        }
    }

    public sealed class AudioListener : Behaviour
    {
    }
}
