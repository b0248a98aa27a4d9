/*
 * Tracks the bodies inside the area through the enter and exit signals. Every physics frame it
 * adds a push along the area's z axis to the TemporaryVelocity of each Vehicle or Character among
 * them. Subclasses change the push by overriding ApplyMovement.
 */
using System.Collections.Generic;
using Godot;

namespace PetKar.Entities
{
    public class MovementAdder : Area
    {
        [Export]
        public float Movement = 2500;

        private List<Node> entered = new List<Node>();

        public override void _Ready()
        {
            base._Ready();
            Connect("body_entered", this, nameof(BodyEntered));
            Connect("body_exited", this, nameof(BodyExited));
        }

        public override void _PhysicsProcess(float delta)
        {
            base._PhysicsProcess(delta);

            foreach (var v in entered)
            {
                ApplyMovement(v, delta);
            }
        }

        public void BodyEntered(Node node)
        {
            entered.Add(node);
        }

        public void BodyExited(Node node)
        {
            entered.Remove(node);
        }

        public virtual void ApplyMovement(Node node, float delta)
        {
            // Scaled by delta, so the default 2500 adds about 41 per frame at 60 frames per
            // second.
            Vector3 dir = GlobalTransform.basis.z * Movement * delta;
            if (node is Vehicle v)
                v.TemporaryVelocity += dir;
            else if (node is Character c)
                c.TemporaryVelocity += dir;
        }
    }
}
