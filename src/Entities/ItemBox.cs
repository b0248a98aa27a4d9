/*
 * A breakable box whose Health drops when a vehicle hits it faster than 5. Subclasses react
 * through OnDamaged and OnBroken, which _Ready also calls once.
 */
using Godot;

namespace PetKar.Entities
{
    public class ItemBox : RigidBody
    {
        public int MaxHealth { get; set; } = 10;
        public int Health { get; set; } = 10;

        public override void _Ready()
        {
            OnDamaged();
        }

        public void OnCollide(Vehicle vehicle, Vector3 hitWithVelocity)
        {
            if (hitWithVelocity.Length() > 5)
            {
                // Damage is (speed - 5) / 10 * Strength, truncated to an int. For example, speed 7
                // with Strength 30 gives 6.
                var dmg = (hitWithVelocity.Length() - 5) / 10 * vehicle.BasicStats.Strength;
                if (dmg > 0)
                {
                    Health -= (int) dmg;
                    OnDamaged();

                    if (Health <= 0)
                    {
                        OnBroken();
                        QueueFree();
                    }
                }
            }
        }

        public virtual void OnDamaged()
        {
        }

        public virtual void OnBroken()
        {
        }
    }
}
