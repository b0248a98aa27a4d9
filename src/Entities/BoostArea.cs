/*
 * A trigger area that registers itself with each Vehicle that enters it and unregisters on exit,
 * and carries a boost type and multiplier.
 */
using System;
using Godot;

namespace PetKar.Entities
{
    public class BoostArea : Area
    {
        [Export]
        public Type BoostType { get; set; } = Type.OneWay;
        [Export]
        public float BoostMultiplier { get; set; } = 5;

        public override void _Ready()
        {
            base._Ready();

            Connect("body_entered", this, nameof(BodyEntered));
            Connect("body_exited", this, nameof(BodyExited));
        }

        public void BodyEntered(Node node)
        {
            // Bodies that aren't Vehicles are ignored; entries and exits are paired so that each
            // vehicle's set matches what it overlaps.
            if (node is Vehicle veh)
                veh.AddActiveBoostArea(this);
        }
        public void BodyExited(Node node)
        {
            if (node is Vehicle veh)
                veh.RemoveActiveBoostArea(this);
        }

        public enum Type
        {
            OneWay,
            TwoWay, FourWay,
        }
    }
}
