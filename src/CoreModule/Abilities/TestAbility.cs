/*
 * Handles the hit area and fade effect of an ability. A Character body entering the ability's Area
 * is checked: if its parent is a Vehicle, that vehicle takes 7 damage. In every case past the
 * checks, the mesh turns fully opaque and then fades to 10% alpha over one second.
 */
using Godot;
using PetKar.Entities;

namespace PetKar.CoreModule.Abilities
{
    public class TestAbility : Ability
    {
        private SceneTreeTween lastTween = null;

        public override void _Ready()
        {
            GetNode("Area").Connect("body_entered", this, "BodyEntered");

            MeshInstance mesh = GetNode<MeshInstance>("MeshInstance");
            // Deep-duplicating the active material gives this instance its own copy, so the alpha
            // tween below doesn't change other meshes that share the material.
            mesh.MaterialOverride = (Material)mesh.GetActiveMaterial(0).Duplicate(true);
        }

        public void BodyEntered(Node node)
        {
            SpaceGameBase.Log.Debug($"Someone ({node}) entered test ability");
            if (!(node is Character))
                return;
            // The ability's grandparent node is ignored, so a Character at that place in the tree
            // never triggers the damage or the flash.
            if (node == GetParent().GetParent())
                return;
            if (node.GetParent() is Vehicle vehicle)
            {
                SpaceGameBase.Log.Debug("Hurting vehicle...");
                vehicle.Damage(7);
            }

            SpatialMaterial mat = GetNode<MeshInstance>("MeshInstance").MaterialOverride as SpatialMaterial;
            // Alpha is reset to 1 first, so every hit restarts the fade from fully opaque down to
            // 0.1.
            mat.AlbedoColor = new Color(mat.AlbedoColor, 1);

            SceneTreeTween tween = CreateTween();
            tween.TweenProperty(mat, "albedo_color:a", 0.1f, 1);

            // Stopping the previous tween keeps two tweens from driving the same alpha at once
            // when hits come quickly.
            lastTween?.Stop();
            lastTween = tween;
        }
    }
}
