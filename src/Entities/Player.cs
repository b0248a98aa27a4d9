/*
 * Holds registry info for playable characters and defines the Player. The Player is a Character
 * that walks by an input-set WalkVector and mounts any Vehicle it slides into. While riding a
 * vehicle it skips its own physics. UsingPower forwards activation start and end to Ability
 * children of AbilityAnchor, and ModifyStats lets StateData entries that implement IStatModifier
 * alter vehicle stats.
 */
using PetKar.Events;
using Godot;
using PetKar.Interfaces;
using SpaceGameBase.Util;
using static SpaceGameBase.Log;

namespace PetKar.Entities
{
    public struct PlayerInfo
    {
        public bool Debug { get; set; }

        public string BaseTranslationKey { get; set; }

        public string CharacterSelectIcon { get; set; }

        public string ScenePath { get; set; }
    }

    public class Player : Character
    {
        /// <summary>
        /// Shared lookup of PlayerInfo entries under the "players" key.
        /// </summary>
        public static readonly Registry<PlayerInfo> Registry = new Registry<PlayerInfo>("players");

        public Vector2 WalkVector { get; set; }

        /// <summary>
        /// Stays int.MaxValue until an index is assigned. The controller reads it as the joypad
        /// device.
        /// </summary>
        public int PlayerIndex { get; set; } = int.MaxValue;
        public bool VehicleBraking { get; set; } = false;

        private bool _usingPower = false;

        public bool UsingPower
        {
            get => _usingPower;
            set
            {
                // Only a real change notifies abilities, so setting the same value again calls
                // nothing.
                if (!UsingPower && value)
                {
                    Node n = GetNode("AbilityAnchor");
                    foreach (var child in n.GetChildren())
                    {
                        if (child is Ability a)
                            a.OnActivationStart();
                    }
                }
                else if (UsingPower && !value)
                {
                    Node n = GetNode("AbilityAnchor");
                    foreach (var child in n.GetChildren())
                    {
                        if (child is Ability a)
                            a.OnActivationEnd();
                    }
                }

                _usingPower = value;
            }
        }

        public Player()
        {
            // Runs at construction, before the node is in the tree.
            PlayerEvents.InitializeEmptyPlayer.Invoke(this);
        }

        public override string ToString()
        {
            return "Player@" + PlayerIndex + "@" + base.ToString();
        }

        public override Vector2 GetWalkVector()
        {
            return WalkVector;
        }

        public void Collect(Collectable c)
        {
            Debug(string.Format("Player {0} collected {1}", PlayerIndex, c));
            // The duplicate sprite gets a new script and is then fetched again by its instance id,
            // so the reference matches the node with the new script attached.
            var s = (Sprite3D) c.GetNode("Sprite3D").Duplicate();
            var sid = s.GetInstanceId();
            s.SetScript((Script) GD.Load("res://CollectedSprite.cs"));
            s = (Sprite3D) GD.InstanceFromId(sid);
            AddChild(s);
            // The sprite becomes a child of the player and floats 5 units above it.
            s.TranslateObjectLocal(new Vector3(0, 5, 0));
        }

        public void ModifyStats(BaseVehicleStats stats)
        {
            foreach (var v in StateData.Values)
            {
                var mod = v as IStatModifier;
                if (mod != null) mod.Modify(stats);
            }
        }

        public override void _PhysicsProcess(float delta)
        {
            bool ridingVehicle = GetParent() is Vehicle;

            if (!ridingVehicle)
            {
                base._PhysicsProcess(delta);

                // Only the first vehicle hit in this frame's slides is mounted, and the walking
                // velocity is dropped before mounting.
                for (int i = 0; i < GetSlideCount(); ++i)
                {
                    var cc = GetSlideCollision(i);
                    if (cc.Collider is Vehicle v)
                    {
                        Velocity = Vector3.Zero;
                        v.Rider = this;
                        break;
                    }
                }
            }
        }
    }
}
