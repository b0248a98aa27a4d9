/*
 * A tool script that turns the curve of its child Path into a rail. It builds a flat strip mesh on
 * the child MeshInstance and one Area with a cylinder collider per baked segment. Both are built
 * on ready and rebuilt when BakeMe is set in the inspector. When a ridden Vehicle enters a
 * segment, the vehicle gets this rail, a travel direction and its offset along the curve. This
 * happens only if the vehicle is not on another rail and its rail cooldown is over.
 */
using Godot;
using System;
using PetKar.Entities;
using static SpaceGameBase.Log;

namespace PetKar.Entities
{
    [Tool]
    public class Rail : Spatial
    {
        /// <summary>
        /// Child names the rail looks up. Generated segment areas are recognized by their prefix
        /// when rebuilding.
        /// </summary>
        public const string RailPathName = "Path";
        private const string RailMeshDisplayName = "_railMeshDisplay";
        private const string SegmentColliderPrefix = "_segment_";

        [Export] 
        public bool Bidirectional { get; set; } = false;
        
        /// <summary>
        /// A trigger for the inspector. Reading always gives false, and setting true while in the
        /// tree rebuilds the mesh and colliders.
        /// </summary>
        [Export]
        public bool BakeMe
        {
            get => false;
            set
            {
                if (value && IsInsideTree())
                {
                    BuildGeometry();
                    BuildColliders();
                }
            }
        }

        private Material _railMaterial = null;
        [Export]
        public Material RailMaterial
        {
            get => _railMaterial;
            set
            {
                _railMaterial = value;
                // Outside the tree the material is only stored, and BuildGeometry applies it
                // later.
                if (IsInsideTree())
                    ((GeometryInstance) GetNode<MeshInstance>(RailMeshDisplayName)).MaterialOverride =
                        _railMaterial;
            }
        }

        private float _thickness = 0.1f;
        [Export]
        public float Thickness
        {
            get => _thickness;
            set { _thickness = value; }
        }

        private ArrayMesh railMesh;

        public override void _Ready()
        {
            base._Ready();
            BuildGeometry();
            BuildColliders();
        }

        public void BodyEnteredRailSegment(Node body, int segmentNum)
        {
            if (!(body is Vehicle v)) return;
            if (v.Rider == null) return;
            // A vehicle already on this rail may enter again. One riding a different rail is
            // ignored.
            if (v.RailBeingRidden != null && v.RailBeingRidden != this) return;
            var p = GetNode<Godot.Path>(RailPathName);
            Curve3D c = p.Curve;
            if (c == null) return;
            if (v.RailCooldown <= 0)
            {
                if (v.RailBeingRidden == null)
                {
                    if (Bidirectional)
                    {
                        if (segmentNum == c.GetBakedPoints().Length - 1)
                        {
                            v.RailDirection = (Math.Abs(v.Velocity.Normalized().AngleTo(p.GlobalTransform.basis.Xform(c.GetBakedPoints()[segmentNum] - c.GetBakedPoints()[segmentNum-1]))) > Math.PI/2) ? 1 : -1;
                        }
                        else
                        {
                            // This vector runs from the next baked point back to this one, turned
                            // by the Path's basis only since it is a direction. If the velocity is
                            // more than 90 degrees from it, the vehicle is moving toward
                            // increasing offset, giving direction 1; otherwise -1.
                            v.RailDirection = (Math.Abs(v.Velocity.Normalized().AngleTo(p.GlobalTransform.basis.Xform(c.GetBakedPoints()[segmentNum] - c.GetBakedPoints()[segmentNum+1]))) > Math.PI/2) ? 1 : -1;
                        }
                    }
                    else v.RailDirection = 1;
                }
                
                // Also set for a vehicle already on this rail, so entering any later segment
                // resyncs its distance.
                v.RailBeingRidden = this;
                // The offset is measured in the Path's own frame.
                v.RailDistance = c.GetClosestOffset(p.ToLocal(v.GlobalTransform.origin));
            }
        }
        
        public void BuildGeometry()
        {
            MeshInstance mi = GetNode<MeshInstance>(RailMeshDisplayName);
            Godot.Path p = GetNode<Godot.Path>(RailPathName);

            Curve3D c = p.Curve;
            if (c == null)
            {
                mi.Mesh = null;
                return;
            }

            // Baked points are in the Path's local space. p.Transform moves them into the rail's
            // space, where the mesh lives.
            Vector3[] points = c.GetBakedPoints();
            Vector3[] ups = c.GetBakedUpVectors();

            SurfaceTool surfaceTool = new SurfaceTool();
            surfaceTool.Begin(Godot.Mesh.PrimitiveType.Triangles);

            for (int i = 0; i < points.Length - 1; ++i)
            {
                Vector3 trueP1 = p.Transform.Xform(points[i]);
                Vector3 trueP2 = p.Transform.Xform(points[i + 1]);

                Vector3 segDir = (trueP2 - trueP1).Normalized();
                Vector3 globalUp = Vector3.Up;
                Vector3 segUp = ups[i];

                // Each segment end is widened sideways by Thickness by turning the direction 90
                // degrees about the baked up vector at the segment start. This gives a flat strip
                // twice Thickness wide.
                Vector3 p1_l = trueP1 + segDir.Rotated(segUp, Mathf.Pi / 2) * Thickness;
                Vector3 p1_r = trueP1 + segDir.Rotated(segUp, -Mathf.Pi / 2) * Thickness;
                Vector3 p2_l = trueP2 + segDir.Rotated(segUp, Mathf.Pi / 2) * Thickness;
                Vector3 p2_r = trueP2 + segDir.Rotated(segUp, -Mathf.Pi / 2) * Thickness;

                // Each quad is emitted twice with opposite winding, so the strip shows from both
                // sides.
                surfaceTool.AddVertex(p2_l);
                surfaceTool.AddVertex(p1_r);
                surfaceTool.AddVertex(p1_l);

                surfaceTool.AddVertex(p2_l);
                surfaceTool.AddVertex(p1_l);
                surfaceTool.AddVertex(p1_r);

                surfaceTool.AddVertex(p2_l);
                surfaceTool.AddVertex(p1_r);
                surfaceTool.AddVertex(p2_r);

                surfaceTool.AddVertex(p2_l);
                surfaceTool.AddVertex(p2_r);
                surfaceTool.AddVertex(p1_r);
            }

            surfaceTool.GenerateNormals();
            railMesh = surfaceTool.Commit();
            mi.Mesh = railMesh;
            mi.MaterialOverride = RailMaterial;
        }

        public void BuildColliders()
        {
            // Deletes earlier segment areas, going backward so each removal leaves unvisited
            // indices in place. Free deletes at once, so the new areas can take the same names.
            for (int i = GetChildCount() - 1; i >= 0; --i)
            {
                Node n = GetChild(i);
                if (n.Name.StartsWith(SegmentColliderPrefix))
                {
                    RemoveChild(n);
                    n.Free();
                }
            }

            var p = GetNode<Godot.Path>(RailPathName);
            Curve3D c = p.Curve;
            if (c == null) return;

            Vector3[] points = c.GetBakedPoints();
            Vector3[] ups = c.GetBakedUpVectors();
            for (int i = 0; i < points.Length - 1; ++i)
            {
                Vector3 trueP1 = p.Transform.Xform(points[i]);
                Vector3 trueP2 = p.Transform.Xform(points[i + 1]);

                Vector3 segDir = (trueP2 - trueP1).Normalized();
                Vector3 xAxis = new Vector3(segDir.x, 0, segDir.z).Normalized();
                Vector3 upAxis = Vector3.Up;
                Vector3 segUp = upAxis;

                // The extra 0.025 makes neighbouring cylinders overlap slightly at their joints.
                var shape = new CylinderShape()
                {
                    Radius = Thickness,
                    Height = (trueP2 - trueP1).Length() + 0.025f
                };

                var collision = new CollisionShape()
                {
                    Shape = shape,
                };
                // The cylinder, vertical by default, is centered on the segment midpoint and
                // turned toward the segment. The last rotation tilts it by the angle between the
                // segment and its horizontal projection.
                collision.Translate((trueP1 + trueP2) / 2);
                collision.Rotate(xAxis, Mathf.Pi / 2);
                collision.Rotate(segUp, Mathf.Pi / 2);
                collision.Rotate((xAxis.Cross(segUp)), segDir.AngleTo(xAxis));

                // Not monitorable, so other areas cannot detect it, but it still reports bodies
                // entering.
                var area = new Area()
                {
                    Monitorable = false,
                };
                area.AddChild(collision);
                area.Name = SegmentColliderPrefix + i;
                AddChild(area);

                // The segment index is bound as an extra signal argument and arrives as
                // segmentNum.
                area.Connect("body_entered", this, nameof(BodyEnteredRailSegment), new Godot.Collections.Array()
                {
                    i
                });
            }
        }
    }
}
