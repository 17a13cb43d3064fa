// Stand-in for the Unity engine's Mathf and Debug: float maths and the console log.
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public static float Min(float a, float b)
        {
            return a < b ? a : b;
        }

        public static float Max(float a, float b)
        {
            return a > b ? a : b;
        }

        public static float Abs(float f)
        {
            return Math.Abs(f);
        }

        public static float Pow(float f, float p)
        {
            return (float)Math.Pow(f, p);
        }

        public static float Sqrt(float f)
        {
            return (float)Math.Sqrt(f);
        }

        public static float Log(float f)
        {
            return (float)Math.Log(f);
        }

        /// <summary>
        /// 1 for zero and for positive values, -1 for negative ones.
        /// </summary>
        public static float Sign(float f)
        {
            return f >= 0 ? 1 : -1;
        }

        /// <summary>
        /// True when a and b differ by less than a millionth of the larger, or by a few of the
        /// smallest floats near zero.
        /// </summary>
        public static bool Approximately(float a, float b)
        {
            return Math.Abs(b - a) < Math.Max(1E-06f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8);
        }

        public static float Clamp01(float value)
        {
            return value < 0 ? 0 : value > 1 ? 1 : value;
        }

        /// <summary>
        /// Halves go to the even neighbour.
        /// </summary>
        public static int RoundToInt(float f)
        {
            return (int)Math.Round(f);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }
}
