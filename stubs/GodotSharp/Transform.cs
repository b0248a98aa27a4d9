// Stand-in for Godot 3.5's own C# API: Transform. Written from its callers and Godot's documented behaviour.
namespace Godot
{
    public struct Transform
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

        public bool IsEqualApprox(Transform other)
        {
            return basis.x.IsEqualApprox(other.basis.x) && basis.y.IsEqualApprox(other.basis.y)
                && basis.z.IsEqualApprox(other.basis.z) && origin.IsEqualApprox(other.origin);
        }

        public static Transform operator *(Transform a, Transform b)
        {
            return new Transform(a.basis * b.basis, a.Xform(b.origin));
        }
    }
}
