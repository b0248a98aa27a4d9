/*
 * Carries bodies in the area around its local y axis. Each frame it pushes them sideways to their
 * radius, with a strength that grows with their distance from the center. It also turns both their
 * heading and their stored velocity by the angle this push sweeps, so they keep facing along the
 * circle.
 */
using Godot;

namespace PetKar.Entities
{
    public class CircleMovementAdder : MovementAdder
    {
        [Export]
        public float Radius { get; set; } = 16;

        public override void ApplyMovement(Node node, float delta)
        {
            Vector3 nodePos = Vector3.Zero;

            if (node is Vehicle v)
                nodePos = ToLocal(v.GlobalTransform.origin);
            else if (node is Character c)
                nodePos = ToLocal(c.GlobalTransform.origin);

            Vector2 v2 = new Vector2(nodePos.x, nodePos.z);

            float len = v2.Length();
            float ang = v2.Angle();

            float angleAtNode = ang - Mathf.Pi / 2;

            // Grows with len / Radius, so a body exactly at the center (len 0) gets neither a push
            // nor a turn.
            float moveAngle = 2 * Mathf.Pi * (len / Radius) * Movement;

            Vector2 addDir = new Vector2(Mathf.Cos(angleAtNode), Mathf.Sin(angleAtNode));
            Vector3 addVector = GlobalTransform.basis.Xform(new Vector3(addDir.x, 0, addDir.y)) * moveAngle;

            Vector3 angleApproximationVec = ToLocal(ToGlobal(nodePos) + addVector * delta);
            // Estimates the turn by stepping the body's position one frame along the push and
            // measuring how much its polar angle changes.
            float angleChange = ang - new Vector2(angleApproximationVec.x, angleApproximationVec.z).Angle();

            if (node is Vehicle v2b)
            {
                v2b.Velocity = v2b.Velocity.Rotated(GlobalTransform.basis.y, angleChange);
                v2b.TemporaryVelocity += addVector;
                v2b.Rotate(GlobalTransform.basis.y, angleChange);
            }
            else if (node is Character c2)
            {
                c2.Velocity = c2.Velocity.Rotated(GlobalTransform.basis.y, angleChange);
                c2.TemporaryVelocity += addVector;
                c2.Rotate(GlobalTransform.basis.y, angleChange);
            }
        }
    }
}
