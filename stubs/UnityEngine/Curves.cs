// Stand-in for Unity's UnityEngine.AnimationCurve, Keyframe and Gradient: real curve (hermite) and gradient evaluation.
namespace UnityEngine
{
    using System;
    using System.Collections.Generic;

    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    public class AnimationCurve
    {
        private readonly List<Keyframe> keyList = new List<Keyframe>();

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public Keyframe[] keys
        {
            get { return keyList.ToArray(); }
            set
            {
                keyList.Clear();
                keyList.AddRange(value);
                keyList.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        // Clamped outside the keys; cubic hermite between them using the keys' tangents.
        public float Evaluate(float time)
        {
            if (keyList.Count == 0)
            {
                return 0f;
            }
            if (time <= keyList[0].time)
            {
                return keyList[0].value;
            }
            Keyframe last = keyList[keyList.Count - 1];
            if (time >= last.time)
            {
                return last.value;
            }
            int i = 1;
            while (keyList[i].time < time)
            {
                i++;
            }
            Keyframe k0 = keyList[i - 1];
            Keyframe k1 = keyList[i];
            float dt = k1.time - k0.time;
            if (dt <= 0f)
            {
                return k1.value;
            }
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
            {
                return k0.value;
            }
            float t = (time - k0.time) / dt;
            float t2 = t * t;
            float t3 = t2 * t;
            float h00 = 2f * t3 - 3f * t2 + 1f;
            float h10 = t3 - 2f * t2 + t;
            float h01 = -2f * t3 + 3f * t2;
            float h11 = t3 - t2;
            return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
        }
    }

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

    public class Gradient
    {
        private GradientColorKey[] colorKeyArray = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };

        private GradientAlphaKey[] alphaKeyArray = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientColorKey[] colorKeys
        {
            get { return (GradientColorKey[])colorKeyArray.Clone(); }
            set { colorKeyArray = Sorted(value, k => k.time); }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get { return (GradientAlphaKey[])alphaKeyArray.Clone(); }
            set { alphaKeyArray = Sorted(value, k => k.time); }
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        private static T[] Sorted<T>(T[] keys, Func<T, float> time)
        {
            T[] copy = (T[])keys.Clone();
            Array.Sort(copy, (a, b) => time(a).CompareTo(time(b)));
            return copy;
        }

        public Color Evaluate(float time)
        {
            Color c = Sample(colorKeyArray, time, k => k.time, k => k.color, Color.white);
            float alpha = Sample(alphaKeyArray, time, k => k.time, k => new Color(k.alpha, 0f, 0f, 0f), new Color(1f, 0f, 0f, 0f)).r;
            return new Color(c.r, c.g, c.b, alpha);
        }

        private Color Sample<T>(T[] keys, float time, Func<T, float> keyTime, Func<T, Color> keyColor, Color fallback)
        {
            if (keys.Length == 0)
            {
                return fallback;
            }
            if (time <= keyTime(keys[0]))
            {
                return keyColor(keys[0]);
            }
            for (int i = 1; i < keys.Length; i++)
            {
                if (time <= keyTime(keys[i]))
                {
                    float span = keyTime(keys[i]) - keyTime(keys[i - 1]);
                    float t = span > 0f ? (time - keyTime(keys[i - 1])) / span : 1f;
                    return Color.LerpUnclamped(keyColor(keys[i - 1]), keyColor(keys[i]), t);
                }
            }
            return keyColor(keys[keys.Length - 1]);
        }
    }
}
