// Stand-in for the Unity engine's AnimationCurve (this machine has no Unity): the members the project calls, with Unity's semantics.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationCurve
    {
        private readonly List<Keyframe> m_Keys = new List<Keyframe>();

        public AnimationCurve(params Keyframe[] keys) { SetKeys(keys); }

        public Keyframe[] keys
        {
            get => m_Keys.ToArray();
            set => SetKeys(value);
        }

        public int length => m_Keys.Count;

        private void SetKeys(Keyframe[] keys)
        {
            m_Keys.Clear();
            if (keys == null) return;
            // Stable sort by time.
            for (int i = 0; i < keys.Length; i++)
            {
                int at = m_Keys.Count;
                while (at > 0 && m_Keys[at - 1].time > keys[i].time) at--;
                m_Keys.Insert(at, keys[i]);
            }
        }

        // Adds a key with smooth tangents; returns its index, or -1 if a key already exists at that time.
        public int AddKey(float time, float value)
        {
            int at = 0;
            while (at < m_Keys.Count && m_Keys[at].time < time) at++;
            if (at < m_Keys.Count && m_Keys[at].time == time) return -1;
            m_Keys.Insert(at, new Keyframe(time, value));
            SmoothTangents(at);
            return at;
        }

        private void SmoothTangents(int i)
        {
            if (m_Keys.Count < 2) return;
            Keyframe k = m_Keys[i];
            float slope;
            if (i == 0) slope = Slope(m_Keys[0], m_Keys[1]);
            else if (i == m_Keys.Count - 1) slope = Slope(m_Keys[i - 1], m_Keys[i]);
            else slope = 0.5f * (Slope(m_Keys[i - 1], k) + Slope(k, m_Keys[i + 1]));
            k.inTangent = slope;
            k.outTangent = slope;
            m_Keys[i] = k;
        }

        private static float Slope(Keyframe a, Keyframe b)
        {
            float dt = b.time - a.time;
            return dt != 0f ? (b.value - a.value) / dt : 0f;
        }

        public float Evaluate(float time)
        {
            int n = m_Keys.Count;
            if (n == 0) return 0f;
            if (time <= m_Keys[0].time) return m_Keys[0].value;
            if (time >= m_Keys[n - 1].time) return m_Keys[n - 1].value;
            int i = 0;
            while (i < n - 2 && time >= m_Keys[i + 1].time) i++;
            Keyframe k0 = m_Keys[i], k1 = m_Keys[i + 1];
            float dt = k1.time - k0.time;
            if (dt <= 0f) return k1.value;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
            float t = (time - k0.time) / dt;
            float t2 = t * t, t3 = t2 * t;
            float m0 = k0.outTangent * dt, m1 = k1.inTangent * dt;
            return (2f * t3 - 3f * t2 + 1f) * k0.value + (t3 - 2f * t2 + t) * m0
                 + (-2f * t3 + 3f * t2) * k1.value + (t3 - t2) * m1;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
        }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value)
            => new AnimationCurve(new Keyframe(timeStart, value, 0f, 0f), new Keyframe(timeEnd, value, 0f, 0f));
    }
}
