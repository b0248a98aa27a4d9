// Stand-in for Godot 3.5's own C# API: Spatial and the 3D nodes the game uses, KinematicBody's movement.
// Written from its callers and Godot's documented behaviour; no engine source. There is no collision world: a
// kinematic body moves over a flat floor at global y = 0 and meets nothing else; areas are told of bodies by the host.
namespace Godot
{
    public class Spatial : Node
    {
        public Transform Transform { get; set; } = Transform.Identity;

        public bool Visible { get; set; } = true;

        internal override void MadeByLookup() => Visible = false;

        public Transform GlobalTransform
        {
            get => GetParent() is Spatial parent ? parent.GlobalTransform * Transform : Transform;
            set => Transform = GetParent() is Spatial parent ? parent.GlobalTransform.AffineInverse() * value : value;
        }

        public Vector3 Translation
        {
            get => Transform.origin;
            set => Transform = new Transform(Transform.basis, value);
        }

        public Vector3 Rotation
        {
            get => Transform.basis.Orthonormalized().GetEuler();
            set
            {
                // The scale stays along the local axes, as Godot keeps it.
                Basis r = new Basis(value);
                Vector3 s = Transform.basis.Scale;
                Transform = new Transform(new Basis(r.x * s.x, r.y * s.y, r.z * s.z), Transform.origin);
            }
        }

        public Vector3 RotationDegrees
        {
            get => Rotation * Mathf.Rad2Deg(1);
            set => Rotation = value * Mathf.Deg2Rad(1);
        }

        public void Translate(Vector3 offset) => Transform = Transform.Translated(offset);

        public void TranslateObjectLocal(Vector3 offset) => Transform = Transform.Translated(offset);

        public void Rotate(Vector3 axis, float angle) => Transform = new Transform(Transform.basis.Rotated(axis, angle), Transform.origin);

        public void RotateY(float angle) => Rotate(Vector3.Up, angle);

        public Vector3 ToLocal(Vector3 globalPoint) => GlobalTransform.AffineInverse().Xform(globalPoint);

        public Vector3 ToGlobal(Vector3 localPoint) => GlobalTransform.Xform(localPoint);
    }

    public class GeometryInstance : Spatial
    {
        public Material MaterialOverride { get; set; }
    }

    public class MeshInstance : GeometryInstance
    {
        public Mesh Mesh { get; set; }

        internal override void MadeByLookup()
        {
            base.MadeByLookup();
            Mesh = new ArrayMesh();
            ((ArrayMesh)Mesh).SurfaceMaterials.Add(new SpatialMaterial());
        }

        public Material GetActiveMaterial(int surface) => MaterialOverride ?? Mesh?.SurfaceGetMaterial(surface);
    }

    public class Sprite3D : GeometryInstance
    {
        public Texture Texture { get; set; }

        public Color Modulate { get; set; } = new Color(1, 1, 1, 1);
    }

    /// <summary>
    /// Every drawing call in this stub does nothing, so nothing is built or drawn; Godot builds
    /// geometry from these calls.
    /// </summary>
    public class ImmediateGeometry : GeometryInstance
    {
        public void Clear()
        {
        }

        public void Begin(Mesh.PrimitiveType primitive, Texture texture = null)
        {
        }

        public void SetColor(Color color)
        {
        }

        public void AddVertex(Vector3 position)
        {
        }

        public void End()
        {
        }
    }

    public class Area : Spatial
    {
        public bool Monitorable { get; set; } = true;
    }

    public class CollisionShape : Spatial
    {
        public Shape Shape { get; set; }
    }

    public class Path : Spatial
    {
        public Curve3D Curve { get; set; }
    }

    public class RayCast : Spatial
    {
        public Object GetCollider() => null;
    }

    public class SpringArm : Spatial
    {
    }

    public class RemoteTransform : Spatial
    {
        public NodePath RemotePath { get; set; }
    }

    public class RigidBody : Spatial
    {
        public Vector3 LinearVelocity { get; set; }
    }

    public class KinematicCollision : Reference
    {
        public Object Collider { get; }
    }

    public class KinematicBody : Spatial
    {
        private bool onFloor;

        public bool IsOnFloor() => onFloor;

        public int GetSlideCount() => 0;

        public KinematicCollision GetSlideCollision(int slideIdx) => null;

        /// <summary>
        /// Only the velocity is used in this stub; the up direction and the slope and slide
        /// arguments are ignored, so the floor check works even with no up direction given, whereas
        /// in Godot every hit then counts as a wall and IsOnFloor stays false.
        /// </summary>
        public Vector3 MoveAndSlide(Vector3 linearVelocity, Vector3? upDirection = null, bool stopOnSlope = false, int maxSlides = 4,
            float floorMaxAngle = 0.785398f, bool infiniteInertia = true)
        {
            var global = GlobalTransform;
            global.origin += linearVelocity * SceneTree.PhysicsDelta;
            onFloor = global.origin.y < 0;
            if (onFloor)
            {
                global.origin.y = 0;
                linearVelocity.y = Mathf.Max(linearVelocity.y, 0);
            }
            GlobalTransform = global;
            return linearVelocity;
        }

        public Vector3 MoveAndSlideWithSnap(Vector3 linearVelocity, Vector3 snap, Vector3? upDirection = null, bool stopOnSlope = false,
            int maxSlides = 4, float floorMaxAngle = 0.785398f, bool infiniteInertia = true)
            => MoveAndSlide(linearVelocity, upDirection, stopOnSlope, maxSlides, floorMaxAngle, infiniteInertia);
    }
}
