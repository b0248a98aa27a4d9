/*
 * Steps vehicles through whole frames to check the braking boost, gliding and falling, leaving
 * rails, damage, mounting, boost areas and the play scene's split screen. Most tests build a fresh
 * tree, get a ridden vehicle from PlayTests.Ridden, set the rider's inputs and run frames, so each
 * expected number depends on the frames run before it.
 */
using System;
using System.Linq;
using Godot;
using PetKar.Entities;
using Xunit;

namespace PetKar.Tests
{
    [Collection("Game")]
    public class VehicleTests
    {
        public VehicleTests(StartedGame game)
        {
        }

        private class TestVehicle : Vehicle
        {
            /// <summary>
            /// Applies the given change to BaseBasicStats in the constructor, before the vehicle is
            /// added to a tree.
            /// </summary>
            public TestVehicle(Action<BasicVehicleStats> set) => set(BaseBasicStats);
        }

        private static float Speed(Vehicle vehicle) => vehicle.Velocity.Length();

        [Fact]
        public void BrakingChargesAndTheReleaseBoostsAboveTopSpeed()
        {
            var tree = Harness.NewTree();
            var vehicle = PlayTests.Ridden(tree);
            var rider = vehicle.Rider;

            rider.VehicleBraking = true;
            // Forty frames of braking charge the boost to half.
            Harness.Frames(tree, 40);
            Assert.Equal(0.5f, vehicle.boostPercent, 4);
            rider.VehicleBraking = false;
            // The boost is spent on release: at half charge the expected speed is 10/60 + 30 * 1.5
            // * 0.5, about 22.67, and the charge drops to 0.
            Harness.Frames(tree, 1);
            Assert.Equal(10 / 60f + 30 * 1.5f * 0.5f, Speed(vehicle), 3);
            Assert.Equal(0, vehicle.boostPercent);

            rider.VehicleBraking = true;
            // A hundred frames stop the vehicle and cap the charge at 1.
            Harness.Frames(tree, 100);
            Assert.Equal(0, Speed(vehicle));
            Assert.Equal(1, vehicle.boostPercent);
            rider.VehicleBraking = false;
            // With full charge, 31 frames after release the expected speed is 10/60 + 45 - 7.5,
            // about 37.67, and 60 frames later it is 30.
            Harness.Frames(tree, 31);
            Assert.Equal(10 / 60f + 45 - 15 * 30 / 60f, Speed(vehicle), 3);
            Harness.Frames(tree, 60);
            Assert.Equal(30, Speed(vehicle), 3);
        }

        [Fact]
        public void OffTheFloorAFlyingVehicleGlidesForAWhileAndAGroundOneFalls()
        {
            var tree = Harness.NewTree();
            var vehicle = PlayTests.Ridden(tree);
            var rider = vehicle.Rider;
            Harness.Frames(tree, 1);
            vehicle.Translation = new Vector3(0, 10, 0);
            // Lifted to height 10, a vehicle not marked as a ground vehicle holds its height for
            // 30 frames.
            Harness.Frames(tree, 1);
            float height = vehicle.Translation.y;
            Harness.Frames(tree, 30);
            Assert.Equal(height, vehicle.Translation.y);

            // Walking with (0, -1) for 60 frames gives an upward velocity of 20, and one frame of
            // braking turns it into a downward 45.
            rider.WalkVector = new Vector2(0, -1);
            Harness.Frames(tree, 60);
            Assert.Equal(20, vehicle.Velocity.y, 4);
            rider.WalkVector = Vector2.Zero;
            rider.VehicleBraking = true;
            Harness.Frames(tree, 1);
            Assert.Equal(-45, vehicle.Velocity.y);
            rider.VehicleBraking = false;
            // After 1100 frames the vertical velocity is back to 0, and 20 frames later it falls
            // faster than 5, so the glide has a limit.
            Harness.Frames(tree, 1100);
            Assert.Equal(0, vehicle.Velocity.y);
            Harness.Frames(tree, 20);
            Assert.True(vehicle.Velocity.y < -5);

            // With IsGroundVehicle set, the same lift gives a downward velocity of 10 after 10
            // frames.
            var ground = PlayTests.Ridden(tree, new TestVehicle(s => s.IsGroundVehicle = true));
            Harness.Frames(tree, 1);
            ground.Translation = new Vector3(0, 10, 0);
            Harness.Frames(tree, 10);
            Assert.Equal(-10, ground.Velocity.y);
        }

        [Fact]
        public void PastARailsEndTheVehicleLeavesItForTheCooldown()
        {
            var tree = Harness.NewTree();
            var rail = PlayTests.NewRail(tree, false);
            var vehicle = PlayTests.Ridden(tree);
            vehicle.Translation = new Vector3(10, 1, 3.5f);
            vehicle.Velocity = new Vector3(0, 0, 6);
            var segment = rail.GetNode("_segment_3");
            // Moving along +z at 6, the vehicle rides from segment 3 past the rail's end, leaving
            // near z = 4 with a cooldown of 0.5.
            segment.EmitSignal("body_entered", vehicle);
            Harness.FramesUntil(tree, () => vehicle.RailBeingRidden == null);
            PlayTests.Near(new Vector3(10, 1, 4), vehicle.Translation, 0.11f);
            Assert.Equal(0.5f, vehicle.RailCooldown);

            // A new entry during the cooldown is ignored, and 31 frames later it attaches again.
            segment.EmitSignal("body_entered", vehicle);
            Assert.Null(vehicle.RailBeingRidden);
            Harness.Frames(tree, 31);
            segment.EmitSignal("body_entered", vehicle);
            Assert.Same(rail, vehicle.RailBeingRidden);
        }

        [Fact]
        public void DamageLowersHealthByMaxHealthAndDefenseDownToZero()
        {
            var tree = Harness.NewTree();
            var vehicle = new TestVehicle(s => (s.MaxHealth, s.Defense) = (50, 40));
            tree.Root.AddChild(vehicle);
            Harness.Frames(tree, 1);
            // With MaxHealth 50 and Defense 40, 30 damage leaves 85 percent, and a far larger hit
            // stops at 0.
            vehicle.Damage(30);
            Assert.Equal(0.85f, vehicle.HealthPercent, 4);
            vehicle.Damage(1000);
            Assert.Equal(0, vehicle.HealthPercent);
        }

        [Fact]
        public void MountingPutsTheRiderAtTheOriginAndLeavingKeepsItsPlace()
        {
            var stage = new Spatial { Translation = new Vector3(5, 0, 0) };
            var vehicle = new Vehicle { Transform = new Transform(new Basis(Vector3.Up, 1), new Vector3(1, 2, 3)) };
            stage.AddChild(vehicle);
            var elsewhere = new Spatial();
            var player = new Player { Translation = new Vector3(7, 7, 7) };
            elsewhere.AddChild(player);

            // Setting Rider moves the player under the vehicle with an identity local transform.
            vehicle.Rider = player;
            Assert.Same(vehicle, player.GetParent());
            Assert.Equal(Transform.Identity, player.Transform);
            player.Translation = new Vector3(0, 1, 0);
            Transform global = player.GlobalTransform;
            // Clearing Rider puts the player under the vehicle's parent, keeping its global
            // transform.
            vehicle.Rider = null;
            Assert.Same(stage, player.GetParent());
            Assert.True(global.IsEqualApprox(player.GlobalTransform));
        }

        [Fact]
        public void BoostAreasPushAlongTheirAxisClosestToTheFacing()
        {
            var tree = Harness.NewTree();
            var vehicle = new Vehicle();
            vehicle.RotateY(Mathf.Deg2Rad(100));
            tree.Root.AddChild(vehicle);
            var expected = new[]
            {
                (BoostArea.Type.OneWay, new Vector3(0, 0, 1)),
                (BoostArea.Type.TwoWay, new Vector3(0, 0, -1)),
                (BoostArea.Type.FourWay, new Vector3(1, 0, 0)),
            };
            foreach (var (type, direction) in expected)
            {
                var area = new BoostArea { BoostType = type };
                tree.Root.AddChild(area);
                area.EmitSignal("body_entered", vehicle);
                // Velocity is zeroed so the one frame inside shows only the push, expected as the
                // direction times 10 * 5 / 60, about 0.83.
                vehicle.Velocity = Vector3.Zero;
                Harness.Frames(tree, 1);
                area.EmitSignal("body_exited", vehicle);
                PlayTests.Near(direction * 10 * 5 / 60f, vehicle.Velocity);
            }
        }

        [Fact]
        public void PlaySceneSplitsTheScreenAndPutsPlayersOnFootAtTheirSpawnPoints()
        {
            // Anchors (left, top, right, bottom) for two, three and four players: stacked halves,
            // a full top over a split bottom, and quadrants.
            var layouts = new[]
            {
                new[] { (0f, 0f, 1f, .5f), (0f, .5f, 1f, 1f) },
                new[] { (0f, 0f, 1f, .5f), (0f, .5f, .5f, 1f), (.5f, .5f, 1f, 1f) },
                new[] { (0f, 0f, .5f, .5f), (.5f, 0f, 1f, .5f), (0f, .5f, .5f, 1f), (.5f, .5f, 1f, 1f) },
            };
            foreach (var layout in layouts)
            {
                var scene = PlayTests.Play(new bool[layout.Length]);
                var views = scene.GetChildren().OfType<ViewportContainer>().ToArray();
                Assert.Equal(layout, views.Select(v => (v.AnchorLeft, v.AnchorTop, v.AnchorRight, v.AnchorBottom)));
                var spots = views.Select(v => v.GetNode<PlayerController>("PlayerController").ActivePlayer.Translation);
                // Player i starts on foot at (i, 3, 0); positions are sorted by x, so the order of
                // views is not checked against the order of spawns.
                Assert.Equal(layout.Select((_, i) => new Vector3(i, 3, 0)), spots.OrderBy(p => p.x));
            }
        }
    }
}
