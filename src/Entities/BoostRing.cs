/*
 * Gives any Vehicle entering the area an impulse along the ring's z axis, scaled by the vehicle's
 * top flying speed, its boost factor and BoostMultiplier.
 */
using Godot;
using PetKar.Entities;
using static SpaceGameBase.Log;

namespace PetKar.Entities
{
    public class BoostRing : Area
    {
        [Export]
        public float BoostMultiplier { get; set; } = 5;

        public override void _Ready()
        {
            base._Ready();
            Connect("body_entered", this, nameof(BodyEntered));
        }

        public void BodyEntered(Node node)
        {
            Vehicle v = node as Vehicle;
            if (v != null)
            {
                Vector3 dir = GlobalTransform.basis.z.Normalized();
                // A negative dot product means the vehicle faces against the ring's z axis, so the
                // push is reversed to stay with its heading.
                if (dir.Dot(v.GlobalTransform.basis.z.Normalized()) < 0) dir = -dir;

                var boost = dir * v.FlyingStats.TopSpeed * v.BasicStats.BoostFactor * BoostMultiplier;

                v.Boost(boost);
                Debug("Boosted vehicle " + v + " by " + boost);
            }
        }
    }
}
