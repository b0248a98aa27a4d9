/*
 * Property bags of vehicle tuning values. Shared movement values live in BaseVehicleStats, with
 * ground and flight values in the two subclasses. Clone makes a shallow copy, which is fully
 * independent here because every property is a float or a bool.
 */
using Godot;

namespace PetKar.Entities
{
    public class BaseVehicleStats
    {
        public float TopSpeed { get; set; } = 30;
        public float Acceleration { get; set; } = 10;
        public float Deacceleration { get; set; } = 15;
        public float TurnRate { get; set; } = 50;
    }

    public class BasicVehicleStats : BaseVehicleStats
    {
        public BasicVehicleStats Clone() => (BasicVehicleStats) MemberwiseClone();

        public float ChargeRate { get; set; } = 0.75f;
        public float BoostFactor { get; set; } = 1.5f;
        public float BrakeStrength { get; set; } = 20;
        public float TurnRateStopped { get; set; } = 150;

        public float MaxHealth { get; set; } = 100;
        public float Strength { get; set; } = 30;
        public float Defense { get; set; } = 10;

        public bool IsGroundVehicle { get; set; } = false;
    }

    public class FlightVehicleStats : BaseVehicleStats
    {
        public FlightVehicleStats Clone() => (FlightVehicleStats) MemberwiseClone();

        public float GlideTime { get; set; } = 20;
        public float ForceDescendRate { get; set; } = 45;
        public float AscendRate { get; set; } = 30;
        public float MaxAscendRate { get; set; } = 20;
    }
}
