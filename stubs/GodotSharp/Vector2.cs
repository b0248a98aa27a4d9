// Stand-in for Godot 3.5's own C# API: Vector2. Written from its callers and Godot's documented behaviour.
namespace Godot
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 Zero => new Vector2(0, 0);

        public float Length()
        {
            return Mathf.Sqrt(x * x + y * y);
        }

        public float LengthSquared()
        {
            return x * x + y * y;
        }

        public Vector2 Normalized()
        {
            float lengthSq = LengthSquared();
            if (lengthSq == 0)
            {
                return Zero;
            }
            return this / Mathf.Sqrt(lengthSq);
        }

        public Vector2 Rotated(float phi)
        {
            float sin = Mathf.Sin(phi);
            float cos = Mathf.Cos(phi);
            return new Vector2(x * cos - y * sin, x * sin + y * cos);
        }

        public float Angle()
        {
            return Mathf.Atan2(y, x);
        }

        public float Dot(Vector2 with)
        {
            return x * with.x + y * with.y;
        }

        public float DistanceTo(Vector2 to)
        {
            return (to - this).Length();
        }

        public Vector2 LinearInterpolate(Vector2 to, float weight)
        {
            return new Vector2(Mathf.Lerp(x, to.x, weight), Mathf.Lerp(y, to.y, weight));
        }

        public static Vector2 operator +(Vector2 a, Vector2 b)
        {
            return new Vector2(a.x + b.x, a.y + b.y);
        }

        public static Vector2 operator -(Vector2 a, Vector2 b)
        {
            return new Vector2(a.x - b.x, a.y - b.y);
        }

        public static Vector2 operator -(Vector2 v)
        {
            return new Vector2(-v.x, -v.y);
        }

        public static Vector2 operator *(Vector2 v, float s)
        {
            return new Vector2(v.x * s, v.y * s);
        }

        public static Vector2 operator *(float s, Vector2 v)
        {
            return new Vector2(v.x * s, v.y * s);
        }

        public static Vector2 operator *(Vector2 a, Vector2 b)
        {
            return new Vector2(a.x * b.x, a.y * b.y);
        }

        public static Vector2 operator /(Vector2 v, float s)
        {
            return new Vector2(v.x / s, v.y / s);
        }

        public override string ToString()
        {
            return $"({x}, {y})";
        }
    }
}
