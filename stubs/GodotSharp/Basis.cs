// Stand-in for Godot 3.5's own C# API: Basis. Written from its callers and Godot's documented behaviour.
using System;

namespace Godot
{
    // Stored as its three columns; element (row r, column c) is component r of column c.
    public struct Basis
    {
        public Vector3 x { get; set; }
        public Vector3 y { get; set; }
        public Vector3 z { get; set; }

        public Basis(Vector3 column0, Vector3 column1, Vector3 column2)
        {
            x = column0;
            y = column1;
            z = column2;
        }

        // Rotation of phi radians about axis (right-handed, axis expected normalized).
        public Basis(Vector3 axis, float phi)
        {
            float s = Mathf.Sin(phi);
            float c = Mathf.Cos(phi);
            float t = 1 - c;
            x = new Vector3(c + t * axis.x * axis.x, t * axis.x * axis.y + s * axis.z, t * axis.x * axis.z - s * axis.y);
            y = new Vector3(t * axis.x * axis.y - s * axis.z, c + t * axis.y * axis.y, t * axis.y * axis.z + s * axis.x);
            z = new Vector3(t * axis.x * axis.z + s * axis.y, t * axis.y * axis.z - s * axis.x, c + t * axis.z * axis.z);
        }

        // Euler angles in YXZ order: the matrix is Ry * Rx * Rz.
        public Basis(Vector3 eulerYXZ)
        {
            float sx = Mathf.Sin(eulerYXZ.x), cx = Mathf.Cos(eulerYXZ.x);
            float sy = Mathf.Sin(eulerYXZ.y), cy = Mathf.Cos(eulerYXZ.y);
            float sz = Mathf.Sin(eulerYXZ.z), cz = Mathf.Cos(eulerYXZ.z);
            x = new Vector3(cy * cz + sy * sx * sz, cx * sz, cy * sx * sz - sy * cz);
            y = new Vector3(sy * sx * cz - cy * sz, cx * cz, sy * sz + cy * sx * cz);
            z = new Vector3(sy * cx, -sx, cy * cx);
        }

        public static Basis Identity => new Basis(new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, 0, 1));

        // Column lengths; all negated when the determinant is negative, as Godot does.
        public Vector3 Scale
        {
            get
            {
                float sign = x.Dot(y.Cross(z)) < 0 ? -1 : 1;
                return new Vector3(x.Length(), y.Length(), z.Length()) * sign;
            }
        }

        public Vector3 Xform(Vector3 v)
        {
            return x * v.x + y * v.y + z * v.z;
        }

        public Basis Transposed()
        {
            return new Basis(new Vector3(x.x, y.x, z.x), new Vector3(x.y, y.y, z.y), new Vector3(x.z, y.z, z.z));
        }

        public Basis Inverse()
        {
            float det = x.Dot(y.Cross(z));
            if (det == 0)
            {
                throw new InvalidOperationException("Matrix determinant is zero and cannot be inverted.");
            }
            // The rows of the inverse are the cross products of the columns over the determinant.
            return new Basis(y.Cross(z) / det, z.Cross(x) / det, x.Cross(y) / det).Transposed();
        }

        public Basis Orthonormalized()
        {
            Vector3 cx = x.Normalized();
            Vector3 cy = (y - cx * cx.Dot(y)).Normalized();
            Vector3 cz = (z - cx * cx.Dot(z) - cy * cy.Dot(z)).Normalized();
            return new Basis(cx, cy, cz);
        }

        // Rotation about a global axis: Basis(axis, phi) * this.
        public Basis Rotated(Vector3 axis, float phi)
        {
            return new Basis(axis, phi) * this;
        }

        // YXZ euler angles of the orthonormalized basis, the inverse of the euler constructor.
        public Vector3 GetEuler()
        {
            Basis m = Orthonormalized();
            float m12 = m.z.y;
            const float Edge = 1 - 1e-05f;
            if (m12 >= Edge)
            {
                // x is -90 degrees: only y + z is known, so z is taken as 0.
                return new Vector3(-Mathf.Pi / 2, Mathf.Atan2(-m.y.x, m.x.x), 0);
            }
            if (m12 <= -Edge)
            {
                // x is +90 degrees: only y - z is known, so z is taken as 0.
                return new Vector3(Mathf.Pi / 2, Mathf.Atan2(m.y.x, m.x.x), 0);
            }
            if (m.x.y == 0 && m.y.x == 0 && m.z.x == 0 && m.x.z == 0 && m.x.x == 1)
            {
                // A pure rotation about X keeps its full angle instead of flipping y and z by pi.
                return new Vector3(Mathf.Atan2(-m12, m.y.y), 0, 0);
            }
            return new Vector3(MathF.Asin(-m12), Mathf.Atan2(m.z.x, m.z.z), Mathf.Atan2(m.x.y, m.y.y));
        }

        public static Basis operator *(Basis a, Basis b)
        {
            return new Basis(a.Xform(b.x), a.Xform(b.y), a.Xform(b.z));
        }
    }
}
