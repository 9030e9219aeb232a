// Stand-in for the DreamscapeEngine's math helpers (the maker's own engine, not in this repository).
using System;
using Microsoft.Xna.Framework;

namespace DreamscapeEngine
{
    public static class DreamMath
    {
        /// <summary>A value that swings between min and max as time passes, at the given speed (radians per second).</summary>
        public static float Pulsate(float time, float speed, float min = 0.0f, float max = 1.0f)
        {
            return min + (max - min) * 0.5f * (1.0f + (float)Math.Sin(time * speed));
        }

        public static Vector2 Rotate(Vector2 v, float radians) { return Vector2.Transform(v, Matrix.CreateRotationZ(radians)); }
        public static void RotateVector(ref Vector2 v, float radians) { v = Rotate(v, radians); }
        public static Vector2 RotationToVector(float radians) { return new Vector2((float)Math.Cos(radians), (float)Math.Sin(radians)); }

        /// <summary>The index wrapped into 0..length-1.</summary>
        public static int WrapIndex(int length, int index) { return ((index % length) + length) % length; }
    }

    public static class DreamRandom
    {
        /// <summary>Tests set a seeded one, so random platforms and drops repeat from run to run.</summary>
        internal static Random s_random = new Random();

        public static float Float() { lock (s_random) return (float)s_random.NextDouble(); }
        public static float Float(float min, float max) { return min + Float() * (max - min); }
        /// <summary>A whole number from min up to, not including, max.</summary>
        public static int Integer(int min, int max) { lock (s_random) return s_random.Next(min, max); }
    }
}
