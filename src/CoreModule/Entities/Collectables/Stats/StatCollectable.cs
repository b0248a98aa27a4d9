/*
 * A pickup that shows one stat's icon and, when collected, moves the player's count for that stat
 * up or down by one, within plus or minus StatCap. Stat picks the icon's cell from a shared atlas,
 * and Negative darkens the sprite for pickups that lower the stat.
 */
using System;
using Godot;
using PetKar.Entities;

namespace PetKar.CoreModule.Entities.Collectables.Stats
{
    [Tool]
    public class StatCollectable : Collectable
    {
        private StatType _stat;
        [Export]
        public StatType Stat
        {
            get => _stat;
            set
            {
                _stat = value;
                // Both setters need the Sprite3D child, which a loading scene adds only after the
                // exported values are set, so _Ready applies them again.
                if (!IsInsideTree())
                    return;
                Sprite3D sp3d = GetNode<Sprite3D>("Sprite3D");
                // Each StatType value picks a 64×64 cell along the atlas's top row; for example, a
                // value of 2 gives the region starting at x = 128.
                sp3d.Texture = new AtlasTexture
                {
                    Atlas = tex,
                    Region = new Rect2((int)value * 64, 0, 64, 64)
                };
            }
        }

        private bool _negative = false;
        [Export]
        public bool Negative
        {
            get => _negative;
            set
            {
                _negative = value;
                if (!IsInsideTree())
                    return;
                Sprite3D sp3d = GetNode<Sprite3D>("Sprite3D");
                sp3d.Modulate = value ? new Color(0.2f, 0.2f, 0.2f, 1) : Colors.White;
            }
        }

        public override void _Ready()
        {
            base._Ready();
            Stat = _stat;
            Negative = _negative;
        }

        /// <summary>
        /// A static field, so the atlas is loaded once, when the class is first used, and shared by
        /// every instance's AtlasTexture.
        /// </summary>
        private static Texture tex = GD.Load<Texture>($"res://module/{ModuleConstants.Id}/Entities/Collectables/Stats/stats.png");

        protected override void OnCollected(Player player)
        {
            var playerStats = player.GetCollectedStats();

            // A stat the player has never collected starts at 0, so the step below has a value to
            // add to.
            if (!playerStats.ContainsKey(Stat))
                playerStats.Add(Stat, 0);

            // The new count is clamped to [-StatCap, StatCap]; for example, with a cap of 3 and a
            // count of 3, a positive pickup leaves it at 3 and a negative one drops it to 2.
            playerStats[Stat] = Math.Max(-ModuleConstants.StatCap,
                    Math.Min(playerStats[Stat] + (Negative ? -1 : 1), ModuleConstants.StatCap));
        }
    }
}
