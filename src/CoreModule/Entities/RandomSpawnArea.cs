/*
 * Spawns randomly chosen scenes at random points inside a polygon drawn in this node's local XZ
 * plane, and removes each one after a random lifetime. In play, _Process counts down one spawn
 * timer and a lifetime per spawned node: it flickers nodes in their last two seconds, frees
 * expired ones, and spawns a new one when the timer runs out and the count is below MaxSpawned. In
 * the editor, _Process does nothing and the polygon is redrawn through the ImmediateGeometry child
 * whenever it changes.
 */
using System;
using System.Collections.Generic;
using Godot;
using PetKar.Util;

namespace PetKar.CoreModule.Entities
{
    [Tool]
    public class RandomSpawnArea : Spatial
    {
        [Export]
        public float MinSpawnInterval = 3f;
        [Export]
        public float MaxSpawnInterval = 5f;
        /// <summary>
        /// Caps the number of entries in despawnTimers, that is, spawned nodes that are still
        /// tracked.
        /// </summary>
        [Export]
        public int MaxSpawned = 4;
        /// <summary>
        /// At zero or below, lifetimes are never counted down, so spawns stay tracked until they
        /// are freed some other way.
        /// </summary>
        [Export]
        public float MinDespawnTime = 3f;
        [Export]
        public float MaxDespawnTime = 4f;

        [Export]
        public Vector2[] SpawnPolygon
        {
            get => _spawnPolygon;
            set
            {
                _spawnPolygon = value;
                // Redrawn only in the editor; in a running game, _Ready decides whether the
                // outline is drawn at all.
                if (Engine.EditorHint)
                    ShowSpawnPolygon();
            }
        }
        [Export]
        public WeightedScene[] PotentialSpawns
        {
            get => _potentialSpawns;
            set
            {
                _potentialSpawns = value;
                _potentialSpawnsSum = 0;
                foreach (var scene in _potentialSpawns)
                    _potentialSpawnsSum += scene.Weight;
            }
        }

        private float spawnCheckTimer = 0;
        /// <summary>
        /// Maps each spawned node to its remaining lifetime. The lifetime sits in a Holder, so it
        /// can be decremented during enumeration without writing to the dictionary, which would
        /// break the enumerator.
        /// </summary>
        private Dictionary<Spatial, Holder<float>> despawnTimers = new Dictionary<Spatial, Holder<float>>();

        private Vector2[] _spawnPolygon;
        private WeightedScene[] _potentialSpawns;
        private float _potentialSpawnsSum;

        /// <summary>
        /// Shared by every spawn area.
        /// </summary>
        private static System.Random spawnRand = new System.Random();
        private static readonly float DespawnFlickerTime = 2f;
        private static readonly float DespawnFlickerInterval = 0.25f;

        public override void _Ready()
        {
            // In a running game the outline is hidden, unless Debug is on, in which case it is
            // drawn once.
            if (!Engine.EditorHint && !EngineConstants.Debug)
                ((Spatial)GetNode("ImmediateGeometry")).Visible = false;
            else if (EngineConstants.Debug)
                ShowSpawnPolygon();
        }

        public override void _Process(float delta)
        {
            if (Engine.EditorHint)
                return;
            List<Spatial> removeKeys = new List<Spatial>();
            foreach (var pair in despawnTimers)
            {
                // Nodes freed elsewhere, or past their lifetime, are collected here and removed
                // after the loop, because removing entries inside the foreach would throw.
                if (!IsInstanceValid(pair.Key) || pair.Value.Value < 0)
                {
                    removeKeys.Add(pair.Key);
                    if (IsInstanceValid(pair.Key))
                        pair.Key.QueueFree();
                }
                else if (MinDespawnTime > 0)
                {
                    pair.Value.Value -= delta;
                    // In the last 2 seconds, visibility toggles every 0.25 s: a node is visible
                    // when the remaining time modulo 0.5 is at least 0.25. For example, 1.9 gives
                    // 0.4 (shown) and 1.6 gives 0.1 (hidden).
                    if (pair.Value.Value <= DespawnFlickerTime)
                    {
                        float dfI2 = DespawnFlickerInterval * 2;
                        float mod = pair.Value.Value % dfI2;
                        pair.Key.Visible = mod >= DespawnFlickerInterval;
                    }
                }
            }
            foreach (var key in removeKeys)
                despawnTimers.Remove(key);

            spawnCheckTimer -= delta;
            if (spawnCheckTimer <= 0)
            {
                // The next check comes after a uniform random time in [Min, Max); for example,
                // bounds of 3 and 5 with a draw of 0.5 give 4 seconds. The timer resets even when
                // the cap blocks a spawn.
                spawnCheckTimer = MinSpawnInterval + (float)spawnRand.NextDouble() * (MaxSpawnInterval - MinSpawnInterval);
                if (despawnTimers.Count < MaxSpawned)
                {
                    // The polygon is triangulated again for every spawn; the result holds vertex
                    // indices in groups of three, one group per triangle.
                    int[] triangles = Geometry.TriangulatePolygon(SpawnPolygon);
                    List<Triangle> weightedTris = new List<Triangle>();
                    for (int i = 0; i < triangles.Length / 3; i++)
                    {
                        weightedTris.Add(new Triangle
                        {
                            a = SpawnPolygon[triangles[i * 3]],
                            b = SpawnPolygon[triangles[i * 3 + 1]],
                            c = SpawnPolygon[triangles[i * 3 + 2]],
                        });
                    }
                    Triangle chosenTri = weightedTris.ToArray().Choose(spawnRand);
                    Vector2 randPoint = chosenTri.RandomPoint(spawnRand);
                    Spatial spawn = (Spatial)PotentialSpawns.Choose(spawnRand).Contents.Instance();
                    // Transform.Translated moves along the transform's own axes, so the point
                    // follows this node's rotation and scale, at local height 0.
                    spawn.GlobalTransform = GlobalTransform.Translated(new Vector3(randPoint.x, 0, randPoint.y));
                    // Spawns become siblings of this node, not children, so they aren't moved with
                    // it after they are placed.
                    GetParent().AddChild(spawn);
                    // Lifetime is uniform in [MinDespawnTime, MaxDespawnTime).
                    despawnTimers.Add(spawn, new Holder<float>(MinDespawnTime + (float)spawnRand.NextDouble() * (MaxDespawnTime - MinDespawnTime)));
                }
            }
        }

        private void ShowSpawnPolygon()
        {
            ImmediateGeometry geo = GetNode<ImmediateGeometry>("ImmediateGeometry");
            geo.Clear();
            // Draws the outline as a line loop first, then a half-transparent fill.
            geo.Begin(Mesh.PrimitiveType.LineLoop);
            geo.SetColor(new Color(0, 0.75f, 1, 1));
            foreach (var point in SpawnPolygon)
            {
                geo.AddVertex(new Vector3(point.x, 0, point.y));
            }
            geo.End();
            geo.Begin(Mesh.PrimitiveType.Triangles);
            geo.SetColor(new Color(0, 0.75f, 1, 0.5f));
            int[] triangles = Geometry.TriangulatePolygon(SpawnPolygon);
            for (int i = 0; i < triangles.Length / 3; i++)
            {
                geo.AddVertex(new Vector3(SpawnPolygon[triangles[i * 3]].x, 0, SpawnPolygon[triangles[i * 3]].y));
                geo.AddVertex(new Vector3(SpawnPolygon[triangles[i * 3 + 1]].x, 0, SpawnPolygon[triangles[i * 3 + 1]].y));
                geo.AddVertex(new Vector3(SpawnPolygon[triangles[i * 3 + 2]].x, 0, SpawnPolygon[triangles[i * 3 + 2]].y));
                
                // Each triangle is emitted again with reversed winding, so the fill shows from
                // both above and below.
                geo.AddVertex(new Vector3(SpawnPolygon[triangles[i * 3]].x, 0, SpawnPolygon[triangles[i * 3]].y));
                geo.AddVertex(new Vector3(SpawnPolygon[triangles[i * 3 + 2]].x, 0, SpawnPolygon[triangles[i * 3 + 2]].y));
                geo.AddVertex(new Vector3(SpawnPolygon[triangles[i * 3 + 1]].x, 0, SpawnPolygon[triangles[i * 3 + 1]].y));
            }
            geo.End();
        }

        private class Triangle : IWeighted
        {
            public Vector2 a, b, c;

            /// <summary>
            /// Heron's formula gives the triangle's area from its side lengths; for example, sides
            /// 3, 4 and 5 give s = 6 and an area of sqrt(6·3·2·1) = 6.
            /// </summary>
            public float Weight
            {
                get
                {
                    float lengthAB = a.DistanceTo(b);
                    float lengthBC = b.DistanceTo(c);
                    float lengthCA = c.DistanceTo(a);
                    float s = (lengthAB + lengthBC + lengthCA) / 2;
                    return Mathf.Sqrt(s * (s - lengthAB) * (s - lengthBC) * (s - lengthCA));
                }
            }

            /// <summary>
            /// Computes a + sqrt(r1) · ((b − a) + r2 · (c − b)). The square root spreads points
            /// evenly over the area instead of bunching them near a, and r2 picks the position
            /// across the edge from b to c. With r1 = 1 and r2 = 0 the result is b; with r1 = 0 it
            /// is a.
            /// </summary>
            public Vector2 RandomPoint(Random rand) => a + Mathf.Sqrt((float)rand.NextDouble()) * (-a + b + (float)rand.NextDouble() * (c - b));
        }
    }
}
