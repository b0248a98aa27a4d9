/*
 * An item box with 3 health that turns from yellow toward red as it takes damage, and drops one
 * test collectable at its own position when broken.
 */
using Godot;
using PetKar.Entities;

namespace PetKar.CoreModule.Entities
{
    public class TestItemBox : ItemBox
    {
        private PackedScene TestCollectable_Scene = GD.Load<PackedScene>($"res://module/{ModuleConstants.Id}/Entities/Collectables/TestCollectable.tscn");
        public override void _Ready()
        {
            base._Ready();

            MaxHealth = Health = 3;
        }

        public override void OnDamaged()
        {
            // The fraction of health left sets the green channel: 3/3 gives yellow (1, 1, 0), and
            // 1/3 gives (1, 0.33, 0). Each hit duplicates the mesh's surface material, so the
            // shared mesh stays untinted.
            float dmgPerc = (float)Health / MaxHealth;
            MeshInstance meshHolder = GetNode<MeshInstance>("MeshInstance");
            Material originalMaterial = meshHolder.Mesh.SurfaceGetMaterial(0);
            SpatialMaterial overrideMat = (SpatialMaterial)originalMaterial.Duplicate(true);
            overrideMat.AlbedoColor = new Color(1, dmgPerc, 0, 1);
            meshHolder.MaterialOverride = overrideMat;
        }

        public override void OnBroken()
        {
            // The drop copies the box's transform and is added to the box's parent rather than to
            // the box.
            var collect = TestCollectable_Scene.Instance<Collectable>();
            collect.GlobalTransform = GlobalTransform;
            GetParent().AddChild(collect);
        }
    }
}
