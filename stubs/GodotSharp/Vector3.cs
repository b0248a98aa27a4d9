// Stand-in for Godot 3.5's own C# API: Vector3. Written from its callers and Godot's documented behaviour.
using System;

namespace Godot
{
    public struct Vector3 : IEquatable<Vector3>
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 Zero => new Vector3(0, 0, 0);
        public static Vector3 Up => new Vector3(0, 1, 0);

        public float Length()
        {
            return Mathf.Sqrt(x * x + y * y + z * z);
        }

        public float LengthSquared()
        {
            return x * x + y * y + z * z;
        }

        public Vector3 Normalized()
        {
            float lengthSq = LengthSquared();
            if (lengthSq == 0)
            {
                return Zero;
            }
            return this / Mathf.Sqrt(lengthSq);
        }

        public float Dot(Vector3 with)
        {
            return x * with.x + y * with.y + z * with.z;
        }

        public Vector3 Cross(Vector3 with)
        {
            return new Vector3(y * with.z - z * with.y, z * with.x - x * with.z, x * with.y - y * with.x);
        }

        public float AngleTo(Vector3 to)
        {
            return Mathf.Atan2(Cross(to).Length(), Dot(to));
        }

        // The axis should be normalized, as in Godot; it is used as given.
        public Vector3 Rotated(Vector3 axis, float phi)
        {
            return new Basis(axis, phi).Xform(this);
        }

        public float DistanceTo(Vector3 to)
        {
            return (to - this).Length();
        }

        public Vector3 LinearInterpolate(Vector3 to, float weight)
        {
            return new Vector3(Mathf.Lerp(x, to.x, weight), Mathf.Lerp(y, to.y, weight), Mathf.Lerp(z, to.z, weight));
        }

        public bool IsEqualApprox(Vector3 other)
        {
            return Mathf.IsEqualApprox(x, other.x) && Mathf.IsEqualApprox(y, other.y) && Mathf.IsEqualApprox(z, other.z);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static Vector3 operator -(Vector3 v)
        {
            return new Vector3(-v.x, -v.y, -v.z);
        }

        public static Vector3 operator *(Vector3 v, float s)
        {
            return new Vector3(v.x * s, v.y * s, v.z * s);
        }

        public static Vector3 operator *(float s, Vector3 v)
        {
            return new Vector3(v.x * s, v.y * s, v.z * s);
        }

        public static Vector3 operator /(Vector3 v, float s)
        {
            return new Vector3(v.x / s, v.y / s, v.z / s);
        }

        public static bool operator ==(Vector3 a, Vector3 b)
        {
            return a.x == b.x && a.y == b.y && a.z == b.z;
        }

        public static bool operator !=(Vector3 a, Vector3 b)
        {
            return !(a == b);
        }

        public bool Equals(Vector3 other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Vector3 other && this == other;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(x, y, z);
        }

        public override string ToString()
        {
            return $"({x}, {y}, {z})";
        }
    }
}
