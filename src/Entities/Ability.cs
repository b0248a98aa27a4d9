/*
 * The base class for abilities. Each frame it subtracts the frame time from Lifetime and frees
 * itself once that reaches zero. OnFinished runs when the node leaves the tree, whether it expired
 * or was removed some other way.
 */
using Godot;

namespace PetKar.Entities
{
    public class Ability : Spatial
    {
        /// <summary>
        /// Seconds left before the ability frees itself.
        /// </summary>
        public float Lifetime = 10;

        public override void _Ready()
        {
            // tree_exiting fires for every way the node leaves the tree, so OnFinished also runs
            // when a parent removes it.
            Connect("tree_exiting", this, nameof(OnFinished));
        }
        public override void _Process(float delta)
        {
            Lifetime -= delta;
            if (Lifetime <= 0)
            {
                QueueFree();
            }
        }

        public virtual void OnActivationStart() { }
        public virtual void OnActivationEnd() { }
        public virtual void OnFinished() { }
    }
}
