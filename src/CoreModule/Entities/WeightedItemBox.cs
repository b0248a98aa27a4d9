/*
 * An item box whose health and contents are rolled when it enters the tree. Health is a uniform
 * whole number between the min and max inclusive. The item count starts at MinItems and grows by
 * one with ExtraItemChance per roll, up to MaxItems. Contents are instanced in _Ready but only
 * enter the tree, at the box's position, when the box breaks. Damage fades the box from cyan
 * toward blue.
 */
using System;
using Godot;
using PetKar.Entities;
using PetKar.Util;

namespace PetKar.CoreModule.Entities
{
    public class WeightedItemBox : ItemBox
    {
        [Export]
        public int MinStartingHealth = 5;
        [Export]
        public int MaxStartingHealth = 8;
        [Export]
        public int MinItems = 1;
        [Export]
        public int MaxItems = 5;
        [Export]
        public float ExtraItemChance = 0.5f;

        [Export]
        public WeightedScene[] PotentialContents
        {
            get => _potentialContents;
            set
            {
                _potentialContents = value;
            }
        }
        public Spatial[] Contents { get; set; }

        private static Random contentsRand = new Random();

        private WeightedScene[] _potentialContents;

        public override void _Ready()
        {
            base._Ready();

            // Random.Next excludes its upper bound, hence the +1; the defaults give 5, 6, 7 or 8.
            MaxHealth = Health = contentsRand.Next(MinStartingHealth, MaxStartingHealth + 1);
            int numItems = MinItems;
            // The count grows like a series of coin flips: with chance 0.5 and bounds 1–5, exactly
            // 1 item has probability 1/2, 2 items 1/4, 3 items 1/8, and 4 and 5 items 1/16 each.
            while (numItems < MaxItems && contentsRand.NextDouble() < ExtraItemChance)
            {
                numItems++;
            }
            Contents = new Spatial[numItems];
            for (int i = 0; i < numItems; i++)
            {
                // Instanced now but kept out of the tree until OnBroken adds them.
                Contents[i] = (Spatial)PotentialContents.Choose(contentsRand).Contents.Instance();
            }
        }

        public override void OnDamaged()
        {
            float dmgPerc = (float)Health / MaxHealth;
            MeshInstance meshHolder = GetNode<MeshInstance>("MeshInstance");
            Material originalMaterial = meshHolder.Mesh.SurfaceGetMaterial(0);
            SpatialMaterial overrideMat = (SpatialMaterial)originalMaterial.Duplicate(true);
            // Full health gives cyan (0, 1, 1), and the colour moves toward blue (0, 0, 1) as
            // health drops.
            overrideMat.AlbedoColor = new Color(0, dmgPerc, 1, 1);
            meshHolder.MaterialOverride = overrideMat;
        }

        public override void OnBroken()
        {
            foreach (var content in Contents)
            {
                // Each item gets the box's transform and is added to the box's parent.
                content.GlobalTransform = GlobalTransform;
                GetParent().AddChild(content);
            }
        }
    }
}
