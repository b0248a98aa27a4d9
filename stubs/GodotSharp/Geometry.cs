// Stand-in for Godot 3.5's own C# API: Geometry. Written from its callers and Godot's documented behaviour.
using System;
using System.Collections.Generic;

namespace Godot
{
    public static class Geometry
    {
        // Ear clipping. Returns three indices into polygon per triangle, every triangle wound with
        // positive signed area whatever the input winding; empty when the polygon can't be triangulated.
        public static int[] TriangulatePolygon(Vector2[] polygon)
        {
            if (polygon == null || polygon.Length < 3)
            {
                return Array.Empty<int>();
            }

            float area = 0;
            for (int i = 0; i < polygon.Length; i++)
            {
                Vector2 p = polygon[i];
                Vector2 q = polygon[(i + 1) % polygon.Length];
                area += p.x * q.y - q.x * p.y;
            }
            if (Mathf.IsZeroApprox(area))
            {
                return Array.Empty<int>();
            }

            // Remaining vertices, ordered so the polygon runs counter-clockwise (positive area).
            var left = new List<int>();
            for (int i = 0; i < polygon.Length; i++)
            {
                left.Add(area > 0 ? i : polygon.Length - 1 - i);
            }

            var result = new List<int>();
            while (left.Count > 3)
            {
                bool clipped = false;
                for (int i = 0; i < left.Count && !clipped; i++)
                {
                    int u = left[(i + left.Count - 1) % left.Count];
                    int v = left[i];
                    int w = left[(i + 1) % left.Count];
                    float cross = Cross(polygon[u], polygon[v], polygon[w]);
                    if (Mathf.IsZeroApprox(cross))
                    {
                        // A collinear vertex encloses no area: drop it without a triangle.
                        left.RemoveAt(i);
                        clipped = true;
                    }
                    else if (cross > 0 && IsEar(polygon, left, u, v, w))
                    {
                        result.Add(u);
                        result.Add(v);
                        result.Add(w);
                        left.RemoveAt(i);
                        clipped = true;
                    }
                }
                if (!clipped)
                {
                    return Array.Empty<int>();
                }
            }

            if (Cross(polygon[left[0]], polygon[left[1]], polygon[left[2]]) > 0)
            {
                result.AddRange(left);
            }
            return result.Count == 0 ? Array.Empty<int>() : result.ToArray();
        }

        private static float Cross(Vector2 a, Vector2 b, Vector2 c)
        {
            return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
        }

        // No other remaining vertex lies inside the triangle or on its edges.
        private static bool IsEar(Vector2[] polygon, List<int> left, int u, int v, int w)
        {
            Vector2 a = polygon[u], b = polygon[v], c = polygon[w];
            foreach (int k in left)
            {
                if (k == u || k == v || k == w)
                {
                    continue;
                }
                Vector2 p = polygon[k];
                if (Cross(a, b, p) >= 0 && Cross(b, c, p) >= 0 && Cross(c, a, p) >= 0)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
