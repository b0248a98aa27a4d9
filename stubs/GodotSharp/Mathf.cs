// Stand-in for Godot 3.5's own C# API: Mathf. Written from its callers and Godot's documented behaviour.
using System;

namespace Godot
{
    public static class Mathf
    {
        public const float Pi = 3.14159274f;

        private const float Epsilon = 1e-06f;

        public static float Deg2Rad(float deg)
        {
            return deg * (Pi / 180f);
        }

        public static float Rad2Deg(float rad)
        {
            return rad * (180f / Pi);
        }

        public static float Sqrt(float s)
        {
            return MathF.Sqrt(s);
        }

        public static float Sin(float s)
        {
            return MathF.Sin(s);
        }

        public static float Cos(float s)
        {
            return MathF.Cos(s);
        }

        public static float Atan2(float y, float x)
        {
            return MathF.Atan2(y, x);
        }

        public static float Abs(float s)
        {
            return MathF.Abs(s);
        }

        public static float Min(float a, float b)
        {
            return a < b ? a : b;
        }

        public static float Max(float a, float b)
        {
            return a > b ? a : b;
        }

        public static float Clamp(float value, float min, float max)
        {
            return value < min ? min : value > max ? max : value;
        }

        // Godot's C# Round is Math.Round: halves go to the even neighbour.
        public static float Round(float s)
        {
            return MathF.Round(s);
        }

        public static bool IsZeroApprox(float s)
        {
            return Abs(s) < Epsilon;
        }

        public static bool IsEqualApprox(float a, float b)
        {
            if (a == b)
            {
                return true;
            }
            float tolerance = Max(Epsilon * Abs(a), Epsilon);
            return Abs(a - b) < tolerance;
        }

        public static float MoveToward(float from, float to, float delta)
        {
            if (Abs(to - from) <= delta)
            {
                return to;
            }
            return to > from ? from + delta : from - delta;
        }

        public static float Lerp(float from, float to, float weight)
        {
            return from + (to - from) * weight;
        }
    }
}
