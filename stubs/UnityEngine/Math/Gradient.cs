// Stand-in for the Unity engine: colour gradient with blended colour and alpha keys (exact math).
using System.Linq;
using System;

namespace UnityEngine
{
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    [Serializable]
    public class Gradient
    {
        GradientColorKey[] m_ColorKeys;
        GradientAlphaKey[] m_AlphaKeys;

        // White and opaque from 0 to 1.
        public Gradient()
        {
            m_ColorKeys = new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
            m_AlphaKeys = new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        }

        public GradientColorKey[] colorKeys
        {
            get { return (GradientColorKey[])m_ColorKeys.Clone(); }
            set { m_ColorKeys = SortedColorKeys(value); }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get { return (GradientAlphaKey[])m_AlphaKeys.Clone(); }
            set { m_AlphaKeys = SortedAlphaKeys(value); }
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            m_ColorKeys = SortedColorKeys(colorKeys);
            m_AlphaKeys = SortedAlphaKeys(alphaKeys);
        }

        // RGB from the colour keys and alpha from the alpha keys, each blended linearly between the
        // surrounding keys and held constant before the first and after the last key.
        public Color Evaluate(float time)
        {
            Color c = Color.white;
            GradientColorKey[] ck = m_ColorKeys;
            if (ck.Length > 0)
            {
                int i;
                float t;
                Locate(ck.Length, k => ck[k].time, time, out i, out t);
                c = i + 1 < ck.Length ? Color.Lerp(ck[i].color, ck[i + 1].color, t) : ck[i].color;
            }
            float alpha = 1f;
            GradientAlphaKey[] ak = m_AlphaKeys;
            if (ak.Length > 0)
            {
                int i;
                float t;
                Locate(ak.Length, k => ak[k].time, time, out i, out t);
                alpha = i + 1 < ak.Length ? Mathf.Lerp(ak[i].alpha, ak[i + 1].alpha, t) : ak[i].alpha;
            }
            return new Color(c.r, c.g, c.b, alpha);
        }

        // Finds key i and fraction t so the value is lerp(key i, key i + 1, t), or key i alone when i is last.
        static void Locate(int count, Func<int, float> timeOf, float time, out int index, out float t)
        {
            t = 0f;
            if (time <= timeOf(0))
            {
                index = 0;
                return;
            }
            for (int i = 0; i + 1 < count; i++)
            {
                float t1 = timeOf(i + 1);
                if (time <= t1)
                {
                    float t0 = timeOf(i);
                    index = i;
                    t = t1 > t0 ? (time - t0) / (t1 - t0) : 1f;
                    return;
                }
            }
            index = count - 1;
        }

        static GradientColorKey[] SortedColorKeys(GradientColorKey[] keys)
        {
            return keys == null ? new GradientColorKey[0] : keys.OrderBy(k => k.time).ToArray();
        }

        static GradientAlphaKey[] SortedAlphaKeys(GradientAlphaKey[] keys)
        {
            return keys == null ? new GradientAlphaKey[0] : keys.OrderBy(k => k.time).ToArray();
        }
    }
}
