// Stand-in for the Unity engine: animation curve with cubic Hermite keys (exact math).
using System;

namespace UnityEngine
{
    public struct Keyframe
    {
        float m_Time;
        float m_Value;
        float m_InTangent;
        float m_OutTangent;

        public Keyframe(float time, float value)
        {
            m_Time = time;
            m_Value = value;
            m_InTangent = 0f;
            m_OutTangent = 0f;
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time;
            m_Value = value;
            m_InTangent = inTangent;
            m_OutTangent = outTangent;
        }

        public float time { get { return m_Time; } set { m_Time = value; } }
        public float value { get { return m_Value; } set { m_Value = value; } }
        public float inTangent { get { return m_InTangent; } set { m_InTangent = value; } }
        public float outTangent { get { return m_OutTangent; } set { m_OutTangent = value; } }
    }

    [Serializable]
    public class AnimationCurve
    {
        Keyframe[] m_Keys;

        public AnimationCurve()
        {
            m_Keys = new Keyframe[0];
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        // A copy, sorted by time; assigning stores a sorted copy.
        public Keyframe[] keys
        {
            get
            {
                return (Keyframe[])m_Keys.Clone();
            }
            set
            {
                Keyframe[] copy = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                for (int i = 1; i < copy.Length; i++)
                {
                    Keyframe key = copy[i];
                    int j = i - 1;
                    while (j >= 0 && copy[j].time > key.time)
                    {
                        copy[j + 1] = copy[j];
                        j--;
                    }
                    copy[j + 1] = key;
                }
                m_Keys = copy;
            }
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
            {
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            }
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
            {
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            }
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
        }

        // Clamped outside the key range; between keys a cubic Hermite spline using the keys' out and in
        // tangents (value per time unit). An infinite tangent makes the segment hold the left key's value.
        public float Evaluate(float time)
        {
            Keyframe[] k = m_Keys;
            if (k.Length == 0)
            {
                return 0f;
            }
            if (time <= k[0].time || k.Length == 1)
            {
                return k[0].value;
            }
            if (time >= k[k.Length - 1].time)
            {
                return k[k.Length - 1].value;
            }
            int i = 0;
            while (time >= k[i + 1].time)
            {
                i++;
            }
            Keyframe a = k[i], b = k[i + 1];
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent))
            {
                return a.value;
            }
            float dt = b.time - a.time;
            float s = (time - a.time) / dt;
            float s2 = s * s;
            float s3 = s2 * s;
            float h00 = 2f * s3 - 3f * s2 + 1f;
            float h10 = s3 - 2f * s2 + s;
            float h01 = -2f * s3 + 3f * s2;
            float h11 = s3 - s2;
            return h00 * a.value + h10 * dt * a.outTangent + h01 * b.value + h11 * dt * b.inTangent;
        }
    }
}
