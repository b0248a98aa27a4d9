// Stand-in for Godot 3.5's own C# API: Transform. Written from its callers and Godot's documented behaviour.
using System;

namespace Godot
{
    public struct Transform : IEquatable<Transform>
    {
        public Basis basis;
        public Vector3 origin;

        public Transform(Basis basis, Vector3 origin)
        {
            this.basis = basis;
            this.origin = origin;
        }

        public static Transform Identity => new Transform(Basis.Identity, Vector3.Zero);

        public Vector3 Xform(Vector3 v)
        {
            return basis.Xform(v) + origin;
        }

        // Uses the transposed basis, like Godot: exact only for orthonormal bases.
        public Vector3 XformInv(Vector3 v)
        {
            return basis.XformInv(v - origin);
        }

        public Transform AffineInverse()
        {
            Basis inv = basis.Inverse();
            return new Transform(inv, inv.Xform(-origin));
        }

        // Godot 3: the offset is in this transform's own (local) frame.
        public Transform Translated(Vector3 ofs)
        {
            return new Transform(basis, origin + basis.Xform(ofs));
        }

        // Rotation about a global axis through the parent origin.
        public Transform Rotated(Vector3 axis, float phi)
        {
            return new Transform(new Basis(axis, phi), Vector3.Zero) * this;
        }

        public bool IsEqualApprox(Transform other)
        {
            return basis.x.IsEqualApprox(other.basis.x) && basis.y.IsEqualApprox(other.basis.y)
                && basis.z.IsEqualApprox(other.basis.z) && origin.IsEqualApprox(other.origin);
        }

        public static Transform operator *(Transform a, Transform b)
        {
            return new Transform(a.basis * b.basis, a.Xform(b.origin));
        }

        public static bool operator ==(Transform a, Transform b)
        {
            return a.basis.x == b.basis.x && a.basis.y == b.basis.y && a.basis.z == b.basis.z && a.origin == b.origin;
        }

        public static bool operator !=(Transform a, Transform b)
        {
            return !(a == b);
        }

        public bool Equals(Transform other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Transform other && this == other;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(basis.x, basis.y, basis.z, origin);
        }
    }
}
