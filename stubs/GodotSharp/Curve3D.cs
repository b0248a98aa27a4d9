// Stand-in for Godot 3.5's own C# API: Curve3D. Written from its callers and Godot's documented behaviour.
using System;
using System.Collections.Generic;

namespace Godot
{
    // The curve is straight lines between its points; in/out handles are not used.
    // Every array here is replaced, never changed in place, so a memberwise copy shares nothing
    // that either copy can alter for the other.
    public class Curve3D : Resource
    {
        private Vector3[] _positions = Array.Empty<Vector3>();
        private float _bakeInterval = 0.2f;

        private bool _bakeDirty = true;
        private Vector3[] _baked = Array.Empty<Vector3>();
        private float[] _bakedOffsets = Array.Empty<float>();

        public float BakeInterval
        {
            get => _bakeInterval;
            set
            {
                _bakeInterval = value;
                _bakeDirty = true;
            }
        }

        public void AddPoint(Vector3 position, Vector3 @in = default, Vector3 @out = default, int atPosition = -1)
        {
            int index = atPosition >= 0 && atPosition < _positions.Length ? atPosition : _positions.Length;
            _positions = Inserted(_positions, index, position);
            _bakeDirty = true;
        }

        public Vector3[] GetBakedPoints()
        {
            Bake();
            return (Vector3[])_baked.Clone();
        }

        /// <summary>
        /// Every up vector is Vector3.Up in this stub, whatever the curve's shape; Godot derives
        /// them from the curve's direction and its points' tilts.
        /// </summary>
        public Vector3[] GetBakedUpVectors()
        {
            Bake();
            var ups = new Vector3[_baked.Length];
            Array.Fill(ups, Vector3.Up);
            return ups;
        }

        public float GetBakedLength()
        {
            Bake();
            return _bakedOffsets.Length == 0 ? 0 : _bakedOffsets[_bakedOffsets.Length - 1];
        }

        public float GetClosestOffset(Vector3 toPoint)
        {
            Bake();
            float bestOffset = 0;
            float bestDistSq = -1;
            for (int i = 0; i < _baked.Length - 1; i++)
            {
                Vector3 start = _baked[i];
                Vector3 seg = _baked[i + 1] - start;
                float segLength = _bakedOffsets[i + 1] - _bakedOffsets[i];
                float along = 0;
                if (segLength > 0)
                {
                    along = Mathf.Clamp((toPoint - start).Dot(seg) / segLength, 0, segLength);
                }
                Vector3 closest = segLength > 0 ? start + seg * (along / segLength) : start;
                float distSq = (toPoint - closest).LengthSquared();
                if (bestDistSq < 0 || distSq < bestDistSq)
                {
                    bestDistSq = distSq;
                    bestOffset = _bakedOffsets[i] + along;
                }
            }
            return bestOffset;
        }

        // Linear between baked points; cubic is accepted and ignored.
        public Vector3 InterpolateBaked(float offset, bool cubic = false)
        {
            Bake();
            if (_baked.Length == 0)
            {
                return Vector3.Zero;
            }
            offset = Mathf.Clamp(offset, 0, _bakedOffsets[_bakedOffsets.Length - 1]);
            for (int i = 0; i < _baked.Length - 1; i++)
            {
                float segLength = _bakedOffsets[i + 1] - _bakedOffsets[i];
                if (offset <= _bakedOffsets[i + 1] && segLength > 0)
                {
                    return _baked[i].LinearInterpolate(_baked[i + 1], (offset - _bakedOffsets[i]) / segLength);
                }
            }
            return _baked[_baked.Length - 1];
        }

        private static Vector3[] Inserted(Vector3[] array, int index, Vector3 value)
        {
            var result = new Vector3[array.Length + 1];
            Array.Copy(array, 0, result, 0, index);
            result[index] = value;
            Array.Copy(array, index, result, index + 1, array.Length - index);
            return result;
        }

        // Samples the polyline every BakeInterval of distance along it, from the first point, and
        // ends with the last point. Offsets are the running distances between baked points.
        private void Bake()
        {
            if (!_bakeDirty)
            {
                return;
            }
            _bakeDirty = false;

            Vector3[] points = _positions;
            var baked = new List<Vector3>();
            if (_bakeInterval <= 0)
            {
                baked.AddRange(points);
            }
            else if (points.Length > 0)
            {
                baked.Add(points[0]);
                float segStart = 0;
                int k = 1;
                for (int i = 0; i < points.Length - 1; i++)
                {
                    float segLength = points[i].DistanceTo(points[i + 1]);
                    for (; k * _bakeInterval < segStart + segLength; k++)
                    {
                        float t = (k * _bakeInterval - segStart) / segLength;
                        baked.Add(points[i].LinearInterpolate(points[i + 1], t));
                    }
                    segStart += segLength;
                }
                // A sample that falls on the very end gives way to the exact last point.
                if (baked.Count > 1 && segStart - (k - 1) * _bakeInterval < 1e-4f * _bakeInterval)
                {
                    baked.RemoveAt(baked.Count - 1);
                }
                if (points.Length > 1)
                {
                    baked.Add(points[points.Length - 1]);
                }
            }

            var offsets = new float[baked.Count];
            for (int i = 1; i < baked.Count; i++)
            {
                offsets[i] = offsets[i - 1] + baked[i - 1].DistanceTo(baked[i]);
            }
            _baked = baked.ToArray();
            _bakedOffsets = offsets;
        }
    }
}
