// Part of the stand-in for the Unity engine: Keyframe and AnimationCurve, a Hermite curve through keys.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] List<Keyframe> m_Curve = new List<Keyframe>();

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public AnimationCurve() { }

        public Keyframe[] keys
        {
            get => m_Curve.ToArray();
            set
            {
                m_Curve = new List<Keyframe>(value ?? new Keyframe[0]);
                m_Curve.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        public int AddKey(float time, float value) => AddKey(new Keyframe(time, value));
        public int AddKey(Keyframe key)
        {
            int i = 0;
            while (i < m_Curve.Count && m_Curve[i].time < key.time) i++;
            if (i < m_Curve.Count && m_Curve[i].time == key.time) return -1;
            m_Curve.Insert(i, key);
            return i;
        }

        public float Evaluate(float time)
        {
            int n = m_Curve.Count;
            if (n == 0) return 0f;
            // Times before the first key or after the last always give that end key's value here;
            // Unity applies the curve's preWrapMode and postWrapMode, which clamp this way by
            // default.
            if (n == 1 || time <= m_Curve[0].time) return m_Curve[0].value;
            if (time >= m_Curve[n - 1].time) return m_Curve[n - 1].value;
            int i = 1;
            while (m_Curve[i].time < time) i++;
            Keyframe k0 = m_Curve[i - 1], k1 = m_Curve[i];
            float dt = k1.time - k0.time;
            if (dt <= 0f) return k1.value;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
            float s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
            float m0 = k0.outTangent * dt, m1 = k1.inTangent * dt;
            return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * m0 + (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * m1;
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            timeStart == timeEnd ? new AnimationCurve(new Keyframe(timeStart, valueStart))
                : new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
    }
}
