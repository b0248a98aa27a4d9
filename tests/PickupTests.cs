/*
 * Checks stat pickups, item boxes, spawn areas, weighted choice and boost zones against one tree
 * owned by the test class instance, and xUnit creates a new instance for each test. Collisions are
 * produced by emitting body_entered or by calling OnCollide directly. Frames are stepped with
 * Harness so that deferred frees, timers and physics run. Ridden pairs a registry-loaded test
 * vehicle with a test player as its rider, which is the case in which pickups take effect.
 */
using System;
using System.Linq;
using Godot;
using PetKar.CoreModule;
using PetKar.CoreModule.Entities;
using PetKar.CoreModule.Entities.Collectables.Stats;
using PetKar.Entities;
using PetKar.Util;
using SpaceGameBase.Util;
using Xunit;

namespace PetKar.Tests
{
    [Collection("Game")]
    public class PickupTests
    {
        private const string StatScene = "res://module/fenberex.PetKAR.CoreModule/Entities/Collectables/Stats/StatCollectable.tscn";

        /// <summary>
        /// Each test instance has its own tree, so nodes added here never meet other tests' nodes.
        /// </summary>
        private readonly SceneTree tree = Harness.NewTree();

        public PickupTests(StartedGame game)
        {
        }

        private static Vehicle NewVehicle() =>
            GD.Load<PackedScene>(Vehicle.Registry.Get(new ContextualId(ModuleConstants.Id, "TestVehicle")).ScenePath).Instance<Vehicle>();

        private Player NewPlayer()
        {
            var player = GD.Load<PackedScene>(Player.Registry.Get(new ContextualId(ModuleConstants.Id, "TestPlayer")).ScenePath).Instance<Player>();
            tree.Root.AddChild(player);
            return player;
        }

        private (Vehicle, Player) Ridden()
        {
            var vehicle = NewVehicle();
            tree.Root.AddChild(vehicle);
            var player = NewPlayer();
            vehicle.Rider = player;
            return (vehicle, player);
        }

        private StatCollectable Pickup(Node body, bool negative = false)
        {
            var pickup = new StatCollectable { Stat = StatType.TopSpeed, Negative = negative };
            tree.Root.AddChild(pickup);
            // Signalling the pickup's Area directly makes the contact happen at once, without a
            // physics step.
            pickup.GetNode("Area").EmitSignal("body_entered", body);
            return pickup;
        }

        /// <summary>
        /// One weighted entry per weight, each holding the stat collectable scene.
        /// </summary>
        private static WeightedScene[] Scenes(params float[] weights) =>
            weights.Select(w => new WeightedScene { Weight = w, Contents = GD.Load<PackedScene>(StatScene) }).ToArray();

        /// <summary>
        /// Returns Value from every NextDouble call, so a weighted choice lands on a chosen point.
        /// </summary>
        private class FixedRandom : Random
        {
            public double Value;

            public override double NextDouble() => Value;
        }

        [Fact]
        public void RiddenVehiclePicksUpAStatAndDrivesFaster()
        {
            var (vehicle, player) = Ridden();
            Harness.Frames(tree, 1);
            // Top speed is 30 before any pickup.
            Assert.Equal(30, vehicle.BasicStats.TopSpeed);

            var pickup = Pickup(vehicle);
            // The level is counted at contact; the pickup is freed and the speed of 33 shows only
            // after the next frame.
            Assert.Equal(1, player.GetCollectedStats()[StatType.TopSpeed]);
            Harness.Frames(tree, 1);
            Assert.False(Godot.Object.IsInstanceValid(pickup));
            Assert.Equal(33, vehicle.BasicStats.TopSpeed, 3);
            var sprite = Assert.Single(player.GetChildren().OfType<CollectedSprite>());
            // A CollectedSprite appears 5 above the player.
            Assert.Equal(new Vector3(0, 5, 0), sprite.Translation);

            // The sprite is still there 56 frames after the pickup and gone by 61, about one
            // second.
            Harness.Frames(tree, 55);
            Assert.True(Godot.Object.IsInstanceValid(sprite));
            Harness.Frames(tree, 5);
            Assert.False(Godot.Object.IsInstanceValid(sprite));
        }

        [Fact]
        public void EmptyVehiclesAndWalkersPassThroughPickups()
        {
            var player = NewPlayer();
            var empty = NewVehicle();
            tree.Root.AddChild(empty);
            var walkedInto = Pickup(player);
            var droveInto = Pickup(empty);
            Harness.Frames(tree, 1);
            Assert.True(Godot.Object.IsInstanceValid(walkedInto));
            Assert.True(Godot.Object.IsInstanceValid(droveInto));
            // Neither an empty vehicle nor a player on foot collects, so both pickups stay.
            Assert.Empty(player.GetCollectedStats());
        }

        [Fact]
        public void StatsStayWithinTheCapAndNegativesLowerThem()
        {
            var (vehicle, player) = Ridden();
            var stats = player.GetCollectedStats();
            // At the cap of 20 a further pickup changes nothing, and a negative one drops the
            // level to 19. At -20 another negative pickup also changes nothing.
            stats[StatType.TopSpeed] = ModuleConstants.StatCap;
            Pickup(vehicle);
            Assert.Equal(20, stats[StatType.TopSpeed]);
            Pickup(vehicle, true);
            Assert.Equal(19, stats[StatType.TopSpeed]);
            stats[StatType.TopSpeed] = -ModuleConstants.StatCap;
            Pickup(vehicle, true);
            Assert.Equal(-20, stats[StatType.TopSpeed]);
        }

        [Fact]
        public void StatLevelsScaleTheirVehicleStatsByTheirRates()
        {
            // Levels 3, -2 and 5 for top speed, acceleration and flight. The expectations are top
            // speed 39, acceleration 8 and brake 14, and 23, 27 and 30 for the flight stats. One
            // top-speed level earlier gave 33 from 30; three give 39 here.
            var holder = new StatsHolder { Stats = { [StatType.TopSpeed] = 3, [StatType.Acceleration] = -2, [StatType.Flight] = 5 } };
            var basic = new BasicVehicleStats();
            var flight = new FlightVehicleStats();
            holder.Modify(basic);
            holder.Modify(flight);
            Assert.Equal(39, basic.TopSpeed, 3);
            Assert.Equal(8, basic.Acceleration, 3);
            Assert.Equal(14, basic.BrakeStrength, 3);
            Assert.Equal(23, flight.MaxAscendRate, 3);
            Assert.Equal(27, flight.AscendRate, 3);
            Assert.Equal(30, flight.GlideTime, 3);
        }

        [Fact]
        public void HardHitsDamageAndBreakItemBoxes()
        {
            var vehicle = NewVehicle();
            var stage = new Stage();
            tree.Root.AddChild(stage);
            var box = new TestItemBox { Translation = new Vector3(4, 0, 2) };
            stage.AddChild(box);

            // A hit at speed 5.5 leaves Health 2 and tints the mesh; the second hit has length 15,
            // which breaks the box.
            box.OnCollide(vehicle, new Vector3(5.5f, 0, 0));
            Assert.Equal(2, box.Health);
            var colour = ((SpatialMaterial)box.GetNode<MeshInstance>("MeshInstance").MaterialOverride).AlbedoColor;
            Assert.Equal(new Color(1, 2 / 3f, 0), colour);

            box.OnCollide(vehicle, new Vector3(0, 0, -15));
            // The break shows after a frame: the box is freed and one collectable is left in the
            // stage at the box's position.
            Harness.Frames(tree, 1);
            Assert.False(Godot.Object.IsInstanceValid(box));
            var dropped = Assert.Single(stage.GetChildren().OfType<Collectable>());
            Assert.Equal(new Vector3(4, 0, 2), dropped.Translation);

            var weighted = new WeightedItemBox { PotentialContents = Scenes(1) };
            stage.AddChild(weighted);
            // A weighted box puts everything it drops under the same stage.
            weighted.OnCollide(vehicle, new Vector3(100, 0, 0));
            Assert.All(weighted.Contents, c => Assert.Same(stage, c.GetParent()));
        }

        [Fact]
        public void ItemBoxesTakeDamageAboveSpeed5AndBreakAtZero()
        {
            var vehicle = NewVehicle();
            var box = new TestItemBox();
            tree.Root.AddChild(box);
            // Hits at 5 and 5.3 leave Health at 3 and drop nothing; a hit at 6 breaks the box and
            // drops one collectable.
            box.OnCollide(vehicle, new Vector3(5, 0, 0));
            box.OnCollide(vehicle, new Vector3(5.3f, 0, 0));
            Assert.Equal(3, box.Health);
            Assert.Empty(tree.Root.GetChildren().OfType<Collectable>());
            box.OnCollide(vehicle, new Vector3(6, 0, 0));
            Assert.Single(tree.Root.GetChildren().OfType<Collectable>());
        }

        [Fact]
        public void SpawnAreasSpawnInsideUpToTheirCapAndFlickerOut()
        {
            var stage = new Stage();
            tree.Root.AddChild(stage);
            // A triangle with corners (0,0), (6,0) and (6,2) in the area's x-z plane, with at most
            // two spawns, each despawning after exactly 11 s, which is 660 frames.
            var area = new RandomSpawnArea
            {
                Translation = new Vector3(10, 0, 0),
                SpawnPolygon = new[] { new Vector2(0, 0), new Vector2(6, 0), new Vector2(6, 2) },
                PotentialSpawns = Scenes(1),
                MaxSpawned = 2,
                MinDespawnTime = 11,
                MaxDespawnTime = 11,
            };
            stage.AddChild(area);
            Func<Collectable[]> spawned = () => stage.GetChildren().OfType<Collectable>().ToArray();

            Harness.Frames(tree, 1);
            var first = Assert.Single(spawned());
            var at = area.ToLocal(first.Translation);
            // Inside the triangle means x up to 6 and z from 0 up to the hypotenuse z = x/3, on
            // the area's plane.
            Assert.True(at.x <= 6 && at.z >= 0 && at.z <= at.x / 3 && at.y == 0, at.ToString());
            // There is still one spawn at frame 176 and there are two by frame 306, so the second
            // arrives somewhere between.
            Harness.Frames(tree, 175);
            Assert.Single(spawned());
            Harness.Frames(tree, 130);
            Assert.Equal(2, spawned().Length);

            bool flickered = false;
            // Frame numbers continue from the 306 already run. Through frame 540 (9 s) the first
            // spawn must stay visible; after that it must blink at least once. Both spawns stay
            // counted until it goes, and by frame 670, just past 660, it has been freed.
            for (int frame = 307; frame <= 650; frame++)
            {
                Harness.Frames(tree, 1);
                Assert.Equal(2, spawned().Length);
                Assert.True(first.Visible || frame > 540);
                flickered |= !first.Visible;
            }
            Assert.True(flickered);
            Harness.Frames(tree, 20);
            Assert.False(Godot.Object.IsInstanceValid(first));
        }

        [Fact]
        public void ChoiceIsProportionalToWeight()
        {
            var scenes = Scenes(0, 1, 3);
            // Weights 0, 1 and 3 total 4, so the boundary between the last two sits at a quarter.
            // A roll of 0.2499 picks weight 1, 0.25 picks weight 3, and 0 still skips the
            // zero-weight entry. An empty array yields null.
            var rand = new FixedRandom { Value = 0.2499 };
            Assert.Same(scenes[1], scenes.Choose(rand));
            rand.Value = 0.25;
            Assert.Same(scenes[2], scenes.Choose(rand));
            rand.Value = 0;
            Assert.Same(scenes[1], scenes.Choose(rand));
            Assert.Null(new WeightedScene[0].Choose(rand));
        }

        [Fact]
        public void RingsBoostAlongTheirAxisTheWayTheVehicleFaces()
        {
            var ring = new BoostRing();
            // After a quarter turn about y, the ring's axis lies along world x.
            ring.RotateY(Mathf.Pi / 2);
            tree.Root.AddChild(ring);
            var vehicle = NewVehicle();
            vehicle.RotateY(1);
            tree.Root.AddChild(vehicle);

            // The boost is 225 along the axis, signed by the way the vehicle faces; turning the
            // vehicle half round flips it to -225.
            ring.EmitSignal("body_entered", vehicle);
            Assert.True(vehicle.Velocity.DistanceTo(new Vector3(225, 0, 0)) < 0.01f, vehicle.Velocity.ToString());
            vehicle.Velocity = Vector3.Zero;
            vehicle.RotateY(Mathf.Pi);
            ring.EmitSignal("body_entered", vehicle);
            Assert.True(vehicle.Velocity.DistanceTo(new Vector3(-225, 0, 0)) < 0.01f, vehicle.Velocity.ToString());
        }

        [Fact]
        public void BoostAreasPushWhileTheVehicleIsInside()
        {
            var area = new BoostArea();
            tree.Root.AddChild(area);
            var vehicle = NewVehicle();
            tree.Root.AddChild(vehicle);

            area.EmitSignal("body_entered", vehicle);
            // Ten frames inside build z speed above 5 and move the vehicle more than 0.3. After it
            // leaves, 30 frames bring the z speed back to 0.
            Harness.Frames(tree, 10);
            Assert.True(vehicle.Velocity.z > 5 && vehicle.Translation.z > 0.3f, vehicle.Velocity.ToString());
            area.EmitSignal("body_exited", vehicle);
            Harness.Frames(tree, 30);
            Assert.Equal(0, vehicle.Velocity.z);
        }
    }
}
