// Stand-in for Godot 3.5's own C# API: Color, Colors. Written from its callers and Godot's documented behaviour.
using System;

namespace Godot
{
    public struct Color : IEquatable<Color>
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public Color(Color c, float a)
        {
            r = c.r;
            g = c.g;
            b = c.b;
            this.a = a;
        }

        public static bool operator ==(Color left, Color right)
        {
            return left.r == right.r && left.g == right.g && left.b == right.b && left.a == right.a;
        }

        public static bool operator !=(Color left, Color right)
        {
            return !(left == right);
        }

        public bool Equals(Color other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Color other && this == other;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(r, g, b, a);
        }

        public override string ToString()
        {
            return $"({r}, {g}, {b}, {a})";
        }
    }

    // Values as listed in Godot 3.5's Color constants documentation.
    public static class Colors
    {
        public static Color White => new Color(1, 1, 1);
        public static Color Black => new Color(0, 0, 0);
        public static Color Red => new Color(1, 0, 0);
        public static Color Green => new Color(0, 1, 0);
        public static Color Blue => new Color(0, 0, 1);
        public static Color Yellow => new Color(1, 1, 0);
        public static Color Magenta => new Color(1, 0, 1);
        public static Color Cyan => new Color(0, 1, 1);
        public static Color Orange => new Color(1, 0.65f, 0);
        public static Color Brown => new Color(0.65f, 0.16f, 0.16f);
    }
}
