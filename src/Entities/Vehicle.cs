using System.Collections.Generic;
using System.Linq;
using Godot;
using SpaceGameBase.Util;

namespace PetKar.Entities
{
    /// <summary>
    /// A vehicle a player rides. It faces its local +Z and keeps its horizontal velocity along that facing;
    /// the rider's stick turns it, braking charges a boost that is let go on release.
    /// </summary>
    public class Vehicle : KinematicBody
    {
        public static readonly Registry<VehicleInfo> Registry = new Registry<VehicleInfo>("vehicles");

        private const float Gravity = 1;
        private const float RailLeaveCooldown = 0.5f;

        public Vector3 Velocity { get; set; }
        public Vector3 TemporaryVelocity { get; set; }

        /// <summary>
        /// The stats this frame: the base stats as changed by the rider's modifiers.
        /// </summary>
        public BasicVehicleStats BasicStats { get; private set; } = new BasicVehicleStats();
        public FlightVehicleStats FlyingStats { get; private set; } = new FlightVehicleStats();

        protected BasicVehicleStats BaseBasicStats { get; } = new BasicVehicleStats();
        protected FlightVehicleStats BaseFlyingStats { get; } = new FlightVehicleStats();

        /// <summary>
        /// The charge from braking, from 0 to 1.
        /// </summary>
        public float boostPercent = 0;
        public float HealthPercent { get; private set; } = 1;

        public Rail RailBeingRidden { get; set; }
        public int RailDirection { get; set; } = 1;
        /// <summary>
        /// The offset along the rail's Path curve.
        /// </summary>
        public float RailDistance { get; set; }
        public float RailCooldown { get; set; }

        private Player rider;
        private bool wasBraking = false;
        private float glideTimeLeft = 0;
        private readonly List<BoostArea> activeBoostAreas = new List<BoostArea>();

        /// <summary>
        /// The rider becomes a child at the vehicle's origin; a rider that is replaced or cleared goes to the
        /// vehicle's parent, keeping its global transform.
        /// </summary>
        public Player Rider
        {
            get => rider;
            set
            {
                if (rider == value)
                    return;
                if (rider != null && rider.GetParent() == this)
                {
                    Transform t = rider.GlobalTransform;
                    RemoveChild(rider);
                    GetParent()?.AddChild(rider);
                    rider.GlobalTransform = t;
                }

                rider = value;
                if (rider != null)
                {
                    rider.GetParent()?.RemoveChild(rider);
                    AddChild(rider);
                    rider.Transform = Transform.Identity;
                }
            }
        }

        public void Damage(float amount)
        {
            // With the default Defense of 10 the damage is taken as it comes.
            HealthPercent = Mathf.Max(HealthPercent - amount / BasicStats.MaxHealth * 10 / BasicStats.Defense, 0);
        }

        public void Boost(Vector3 boost)
        {
            Velocity += boost;
        }

        public void AddActiveBoostArea(BoostArea area)
        {
            if (!activeBoostAreas.Contains(area))
                activeBoostAreas.Add(area);
        }

        public void RemoveActiveBoostArea(BoostArea area)
        {
            activeBoostAreas.Remove(area);
        }

        public override void _PhysicsProcess(float delta)
        {
            BasicStats = BaseBasicStats.Clone();
            FlyingStats = BaseFlyingStats.Clone();
            rider?.ModifyStats(BasicStats);
            rider?.ModifyStats(FlyingStats);

            RailCooldown = Mathf.Max(RailCooldown - delta, 0);
            if (RailBeingRidden != null)
            {
                RideRail(delta);
                return;
            }

            bool onFloor = IsOnFloor();
            if (onFloor)
                glideTimeLeft = FlyingStats.GlideTime;
            bool gliding = !onFloor && !BasicStats.IsGroundVehicle && glideTimeLeft > 0;
            BaseVehicleStats stats = onFloor || BasicStats.IsGroundVehicle ? (BaseVehicleStats)BasicStats : FlyingStats;

            Vector3 forward = GlobalTransform.basis.z.Normalized();
            float speed = Mathf.Max(new Vector3(Velocity.x, 0, Velocity.z).Dot(forward), 0);

            if (rider == null)
            {
                speed = Mathf.MoveToward(speed, 0, stats.Deacceleration * delta);
                wasBraking = false;
            }
            else
            {
                float turnRate = stats is BasicVehicleStats basic && Mathf.IsZeroApprox(speed) ? basic.TurnRateStopped : stats.TurnRate;
                RotateY(Mathf.Deg2Rad(rider.WalkVector.x * turnRate * delta));

                if (rider.VehicleBraking)
                {
                    speed = Mathf.MoveToward(speed, 0, BasicStats.BrakeStrength * delta);
                    boostPercent = Mathf.Min(boostPercent + BasicStats.ChargeRate * delta, 1);
                }
                else
                {
                    // Above the top speed, after a boost, it slows back down to it.
                    if (speed < stats.TopSpeed)
                        speed = Mathf.Min(speed + stats.Acceleration * delta, stats.TopSpeed);
                    else
                        speed = Mathf.Max(speed - stats.Deacceleration * delta, stats.TopSpeed);
                    if (wasBraking)
                    {
                        speed += BasicStats.TopSpeed * BasicStats.BoostFactor * boostPercent;
                        boostPercent = 0;
                    }
                }
                wasBraking = rider.VehicleBraking;
            }

            float vertical = Velocity.y;
            if (gliding)
            {
                // While gliding it holds its height, climbs with the stick pulled back and drops while braking.
                glideTimeLeft -= delta;
                if (rider != null && rider.VehicleBraking)
                    vertical = -FlyingStats.ForceDescendRate;
                else if (rider != null && rider.WalkVector.y < 0)
                    vertical = Mathf.Min(Mathf.Max(vertical, 0) + FlyingStats.AscendRate * delta, FlyingStats.MaxAscendRate);
                else
                    vertical = 0;
            }
            else
                vertical -= Gravity;

            forward = GlobalTransform.basis.z.Normalized();
            Velocity = new Vector3(forward.x * speed, vertical, forward.z * speed);

            foreach (var area in activeBoostAreas)
                Velocity += BoostDirection(area) * stats.Acceleration * area.BoostMultiplier * delta;

            MoveAndSlide(TemporaryVelocity, Vector3.Up);
            TemporaryVelocity = Vector3.Zero;

            Vector3 hitVelocity = Velocity;
            Velocity = MoveAndSlide(Velocity, Vector3.Up);
            for (int i = 0; i < GetSlideCount(); ++i)
            {
                if (GetSlideCollision(i).Collider is ItemBox box)
                    box.OnCollide(this, hitVelocity);
            }
        }

        /// <summary>
        /// OneWay pushes along the area's +Z; TwoWay and FourWay along whichever of their axes lies closest to the
        /// vehicle's facing.
        /// </summary>
        private Vector3 BoostDirection(BoostArea area)
        {
            Basis b = area.GlobalTransform.basis;
            Vector3[] directions;
            switch (area.BoostType)
            {
                case BoostArea.Type.TwoWay:
                    directions = new[] { b.z, -b.z };
                    break;
                case BoostArea.Type.FourWay:
                    directions = new[] { b.z, -b.z, b.x, -b.x };
                    break;
                default:
                    directions = new[] { b.z };
                    break;
            }
            Vector3 facing = GlobalTransform.basis.z.Normalized();
            return directions.Select(d => d.Normalized()).OrderByDescending(d => d.Dot(facing)).First();
        }

        /// <summary>
        /// Follows the rail's curve, which is laid out in the Path's frame, and leaves it past either end.
        /// </summary>
        private void RideRail(float delta)
        {
            var path = RailBeingRidden.GetNode<Godot.Path>(Rail.RailPathName);
            Curve3D curve = path.Curve;
            float length = curve.GetBakedLength();
            float speed = Velocity.Length();

            RailDistance += speed * RailDirection * delta;
            if (RailDistance < 0 || RailDistance > length)
            {
                RailBeingRidden = null;
                RailCooldown = RailLeaveCooldown;
                return;
            }

            Vector3 along = path.GlobalTransform.basis.Xform(curve.InterpolateBaked(Mathf.Min(RailDistance + 0.1f, length))
                - curve.InterpolateBaked(Mathf.Max(RailDistance - 0.1f, 0))).Normalized();
            Velocity = along * RailDirection * speed;

            Transform t = GlobalTransform;
            t.origin = path.ToGlobal(curve.InterpolateBaked(RailDistance));
            GlobalTransform = t;
        }
    }
}
