/*
 * A rigid pickup that, in game, flies off in a random horizontal direction with a random upward
 * part. When a vehicle ridden by a Player touches its child Area, the pickup is handed to that
 * player and freed.
 */
using System;
using Godot;
using PetKar.Events;

namespace PetKar.Entities
{
    public class Collectable : RigidBody
    {
        private static readonly Random velRand = new Random();

        public override void _Ready()
        {
            // Skipped in the editor so the edited scene gets no velocity or signal connection.
            if (Engine.EditorHint) return;
            
            var rand = (float) (velRand.NextDouble() * Math.PI * 2);
            LinearVelocity = new Vector3(Mathf.Cos(rand), (float) velRand.NextDouble(), Mathf.Sin(rand)) * 5;
            
            GetNode<Area>("Area").Connect("body_entered", this, nameof(OnEntered));
        }

        public void OnEntered(Node body)
        {
            if (body is Vehicle v)
            {
                if (v.Rider is Player p)
                {
                    OnCollected(p);
                    p.Collect(this);
                    QueueFree();
                }
            }
        }

        protected virtual void OnCollected(Player player)
        {
        }
    }
}
