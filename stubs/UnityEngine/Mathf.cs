// Stand-in for Unity's UnityEngine.Mathf and UnityEngine.Random: real math and a random source.
namespace UnityEngine
{
    using System;

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI / 180f;
        public const float Rad2Deg = 180f / PI;

        public static float Sin(float f) { return (float)Math.Sin(f); }
        public static float Abs(float f) { return Math.Abs(f); }
        public static float Min(float a, float b) { return a < b ? a : b; }
        public static float Min(params float[] values) { float m = values.Length > 0 ? values[0] : 0f; foreach (float v in values) m = v < m ? v : m; return m; }
        public static int Min(int a, int b) { return a < b ? a : b; }
        public static float Max(float a, float b) { return a > b ? a : b; }
        public static int Max(int a, int b) { return a > b ? a : b; }
        public static float Log(float f) { return (float)Math.Log(f); }
        public static float Log(float f, float p) { return (float)Math.Log(f, p); }

        public static float Clamp(float value, float min, float max) { return value < min ? min : value > max ? max : value; }
        public static int Clamp(int value, int min, int max) { return value < min ? min : value > max ? max : value; }
        public static float Clamp01(float value) { return value < 0f ? 0f : value > 1f ? 1f : value; }

        public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
        public static float LerpUnclamped(float a, float b, float t) { return a + (b - a) * t; }
    }

    public static class Random
    {
        private static readonly System.Random source = new System.Random();

        // Both ends included, as Unity's float Range.
        public static float Range(float min, float max)
        {
            // NextDouble is always below 1, so max itself is never returned here unless min equals
            // max, while Unity's float Range can return either end.
            return min + (float)source.NextDouble() * (max - min);
        }

        // Max excluded (unless min == max), as Unity's int Range.
        public static int Range(int min, int max)
        {
            return max > min ? source.Next(min, max) : min;
        }
    }
}
