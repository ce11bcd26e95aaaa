// Stand-in for the Unity engine's math types for curves and gradients (AnimationCurve, Gradient); not Unity's code.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's Keyframe, this one has no inWeight, outWeight or weightedMode, so Evaluate
    /// below always uses plain unweighted Hermite segments.
    /// </summary>
    public struct Keyframe
    {
        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        List<Keyframe> m_Keys = new List<Keyframe>();

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        // Copies in and out; assigned keys are sorted by time (stable, so equal times keep their order).
        public Keyframe[] keys
        {
            get { return m_Keys.ToArray(); }
            set
            {
                Keyframe[] src = value ?? new Keyframe[0];
                int n = 0;
                var indexed = new List<KeyValuePair<int, Keyframe>>(src.Length);
                foreach (Keyframe k in src) indexed.Add(new KeyValuePair<int, Keyframe>(n++, k));
                indexed.Sort((p, q) => { int c = p.Value.time.CompareTo(q.Value.time); return c != 0 ? c : p.Key.CompareTo(q.Key); });
                m_Keys = new List<Keyframe>(indexed.Count);
                foreach (var p in indexed) m_Keys.Add(p.Value);
            }
        }

        // Cubic Hermite between the surrounding keys; clamps to the first/last value outside the keys.
        public float Evaluate(float time)
        {
            // This curve has no preWrapMode or postWrapMode as Unity's does, so outside its keys
            // it only clamps, where a Unity curve could be set to loop or ping-pong.
            int n = m_Keys.Count;
            if (n == 0) return 0f;
            if (n == 1 || time <= m_Keys[0].time) return m_Keys[0].value;
            if (time >= m_Keys[n - 1].time) return m_Keys[n - 1].value;
            int i = 0;
            while (i < n - 2 && m_Keys[i + 1].time <= time) i++;
            Keyframe k0 = m_Keys[i], k1 = m_Keys[i + 1];
            float dt = k1.time - k0.time;
            if (dt <= 0f) return k1.value;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
            float s = (time - k0.time) / dt;
            float s2 = s * s, s3 = s2 * s;
            float h00 = 2f * s3 - 3f * s2 + 1f;
            float h10 = s3 - 2f * s2 + s;
            float h01 = -2f * s3 + 3f * s2;
            float h11 = s3 - s2;
            return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
        }

        // Sets in and out tangent to one blended slope of the neighbouring segments (weight 0 averages them).
        public void SmoothTangents(int index, float weight)
        {
            if (index < 0 || index >= m_Keys.Count) return;
            Keyframe k = m_Keys[index];
            bool hasIn = false, hasOut = false;
            float slopeIn = 0f, slopeOut = 0f;
            if (index > 0)
            {
                Keyframe p = m_Keys[index - 1];
                float dt = k.time - p.time;
                if (dt > 0f) { slopeIn = (k.value - p.value) / dt; hasIn = true; }
            }
            if (index < m_Keys.Count - 1)
            {
                Keyframe q = m_Keys[index + 1];
                float dt = q.time - k.time;
                if (dt > 0f) { slopeOut = (q.value - k.value) / dt; hasOut = true; }
            }
            float tangent;
            if (hasIn && hasOut) tangent = ((1f + weight) * slopeIn + (1f - weight) * slopeOut) * 0.5f;
            else if (hasIn) tangent = slopeIn;
            else if (hasOut) tangent = slopeOut;
            else tangent = 0f;
            k.inTangent = tangent;
            k.outTangent = tangent;
            m_Keys[index] = k;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float t = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, t), new Keyframe(timeEnd, valueEnd, t, 0f));
        }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    // A new gradient is opaque white. Colour and alpha are each interpolated linearly between their keys.
    [Serializable]
    public class Gradient
    {
        /// <summary>
        /// Unity's Gradient has colorKeys, alphaKeys, SetKeys and a mode; this stub has none, so no
        /// member of it can change these keys or switch to fixed, unblended colours.
        /// </summary>
        GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            int n = m_ColorKeys.Length;
            if (n > 0)
            {
                int i = Segment(n, k => m_ColorKeys[k].time, time, out float s);
                c = s <= 0f ? m_ColorKeys[i].color : Color.LerpUnclamped(m_ColorKeys[i].color, m_ColorKeys[i + 1].color, s);
            }
            float a = 1f;
            int m = m_AlphaKeys.Length;
            if (m > 0)
            {
                int i = Segment(m, k => m_AlphaKeys[k].time, time, out float s);
                a = s <= 0f ? m_AlphaKeys[i].alpha : Mathf.LerpUnclamped(m_AlphaKeys[i].alpha, m_AlphaKeys[i + 1].alpha, s);
            }
            c.a = a;
            return c;
        }

        // Index of the key starting the segment containing t, and the fraction s into it (0 when at/outside an end).
        static int Segment(int count, Func<int, float> timeOf, float t, out float s)
        {
            s = 0f;
            if (t <= timeOf(0)) return 0;
            if (t >= timeOf(count - 1)) return count - 1;
            int i = 0;
            while (i < count - 2 && timeOf(i + 1) <= t) i++;
            float dt = timeOf(i + 1) - timeOf(i);
            s = dt > 0f ? (t - timeOf(i)) / dt : 1f;
            return i;
        }
    }
}
