/*
 * Runs the play scene and its stage pieces on fresh trees and drives players through pad input on
 * device 0. Play builds a PlayScene on the test stage with one config per flag: a vehicle for
 * true, on foot for false. Controller finds a slot's PlayerController inside its viewport
 * container. Dispose releases buttons and centres axes 0 to 3 after each test, because Input state
 * is shared by the whole process and a held input would carry into the next test. Rails and
 * movement zones are built in code and triggered by emitting their body signals.
 */
using System;
using System.Linq;
using Godot;
using PetKar.CoreModule;
using PetKar.CoreModule.Abilities;
using PetKar.CoreModule.Stages;
using PetKar.Entities;
using PetKar.Scenes;
using SpaceGameBase.Util;
using Xunit;

namespace PetKar.Tests
{
    [Collection("Game")]
    public class PlayTests : IDisposable
    {
        public PlayTests(StartedGame game)
        {
        }

        public void Dispose()
        {
            for (int i = 0; i < 4; i++)
            {
                Harness.Button(0, i, false);
                Harness.Axis(0, i, 0);
            }
        }

        private static ContextualId Id(string name) => new ContextualId(ModuleConstants.Id, name);

        internal static PlayScene Play(params bool[] vehicles)
        {
            var tree = Harness.NewTree();
            var scene = GD.Load<PackedScene>("res://Scenes/PlayScene.tscn").Instance<PlayScene>();
            // A false flag leaves Vehicle at its default, so that slot starts on foot.
            scene.playerConfig = vehicles.Select(v => new PlayConfig
            {
                Character = Id("TestPlayer"),
                Vehicle = v ? Id("TestVehicle") : default,
            }).ToArray();
            scene.StageId = Id("TestStage");
            tree.Root.AddChild(scene);
            tree.CurrentScene = scene;
            return scene;
        }

        /// <summary>
        /// Slot n is the n-th ViewportContainer among the scene's direct children.
        /// </summary>
        private static PlayerController Controller(PlayScene scene, int slot) =>
            scene.GetChildren().OfType<ViewportContainer>().ElementAt(slot).GetNode<PlayerController>("PlayerController");

        internal static Vehicle Ridden(SceneTree tree, Vehicle vehicle = null)
        {
            vehicle ??= GD.Load<PackedScene>(Vehicle.Registry.Get(Id("TestVehicle")).ScenePath).Instance<Vehicle>();
            tree.Root.AddChild(vehicle);
            // Gives the vehicle a rider without loading a player scene.
            vehicle.Rider = new Player();
            return vehicle;
        }

        // At (10, 0, 0), along its Path from (0, 1, 0) to (0, 1, 4), turned by the Path's turn about y: 4 baked segments.
        internal static Rail NewRail(SceneTree tree, bool bidirectional, float turn = 0)
        {
            var curve = new Curve3D { BakeInterval = 1 };
            curve.AddPoint(new Vector3(0, 1, 0));
            curve.AddPoint(new Vector3(0, 1, 4));
            var rail = new Rail { Bidirectional = bidirectional, Translation = new Vector3(10, 0, 0) };
            rail.AddChild(new Path { Name = "Path", Curve = curve, Rotation = new Vector3(0, turn, 0) });
            // The rail test later expects an ArrayMesh on this node.
            rail.AddChild(new MeshInstance { Name = "_railMeshDisplay" });
            tree.Root.AddChild(rail);
            return rail;
        }

        internal static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-3f) =>
            Assert.True(expected.DistanceTo(actual) < tolerance, $"{expected} != {actual}");

        private static string Hud(PlayerController controller, string box) =>
            controller.GetNode<Label>("PlayerHUD/HUD/" + box + "Container/Label").Text;

        [Fact]
        public void PlayLoadsTheStageAndSpawnsEachPlayerWithAView()
        {
            var scene = Play(false, true);

            Assert.IsType<TestStage>(scene.Stage);
            Assert.Same(scene, scene.Stage.GetParent());
            var players = new[] { 0, 1 }.Select(i => Controller(scene, i).ActivePlayer).ToArray();
            // Slot order matches PlayerIndex: the on-foot player sits in the stage, and the rider
            // sits in a vehicle in the stage.
            Assert.Equal(new[] { 0, 1 }, players.Select(p => p.PlayerIndex));
            Assert.Same(scene.Stage, players[0].GetParent());
            Assert.Same(scene.Stage, Assert.IsType<Vehicle>(players[1].GetParent()).GetParent());
        }

        [Fact]
        public void OnFootTheSticksWalkTurnAndTiltAndButton2Jumps()
        {
            var scene = Play(false);
            var tree = scene.GetTree();
            var controller = Controller(scene, 0);
            var player = controller.ActivePlayer;
            // Waits for landing so the walk starts from the floor.
            Harness.FramesUntil(tree, player.IsOnFloor);

            // Axis 2 at -1 for 30 frames (0.5 s) turns the player to 90 degrees, so axis 1 at -1
            // then moves it along +x with no z drift.
            Harness.Axis(0, 2, -1);
            Harness.Frames(tree, 30);
            Harness.Axis(0, 2, 0);
            Assert.Equal(90, player.RotationDegrees.y, 0.1);
            Vector3 start = player.Translation;
            Harness.Axis(0, 1, -1);
            Harness.Frames(tree, 30);
            Harness.Axis(0, 1, 0);
            Vector3 moved = player.Translation - start;
            Assert.True(moved.x > 1 && Mathf.Abs(moved.z) < 1e-3f, moved.ToString());

            // Button 2 held for 10 frames lifts the player above y 1.
            Harness.Button(0, 2, true);
            Harness.Frames(tree, 10);
            Harness.Button(0, 2, false);
            Assert.True(player.Translation.y > 1);

            var arm = player.GetNode<SpringArm>("CameraArm");
            // Axis 3 held for 40 frames each way takes the camera arm to -90 degrees of pitch and
            // back to 0.
            Harness.Axis(0, 3, 1);
            Harness.Frames(tree, 40);
            Assert.Equal(-90, arm.RotationDegrees.x, 0.1);
            Harness.Axis(0, 3, -1);
            Harness.Frames(tree, 40);
            Assert.Equal(0, arm.RotationDegrees.x, 0.1);
            // On foot the HUD shows no speed, charge or health.
            Assert.Equal("Speed: n/a\nCharge: n/a", Hud(controller, "Speed"));
            Assert.Equal("Health: n/a", Hud(controller, "Health"));
        }

        [Fact]
        public void AVehicleSpeedsUpTurnsChargesBoostsAndIsLeft()
        {
            var scene = Play(true);
            var tree = scene.GetTree();
            var controller = Controller(scene, 0);
            var player = controller.ActivePlayer;
            var vehicle = (Vehicle)player.GetParent();

            // 240 frames, 4 s, bring the HUD to a speed of 30 at full health.
            Harness.Frames(tree, 240);
            Assert.Equal("Speed: 30\nCharge: 0%", Hud(controller, "Speed"));
            Assert.Equal("Health: 100/100", Hud(controller, "Health"));
            // Axis 0 at -1 for 61 frames turns the vehicle to 50 degrees.
            Harness.Axis(0, 0, -1);
            Harness.Frames(tree, 61);
            Harness.Axis(0, 0, 0);
            Assert.Equal(50, vehicle.RotationDegrees.y, 0.1);

            // Holding button 1 for 62 frames slows the vehicle to 10 and charges to 76%. Two
            // frames after release the charge is spent and the speed is 44.
            Harness.Button(0, 1, true);
            Harness.Frames(tree, 62);
            Assert.Equal("Speed: 10\nCharge: 76%", Hud(controller, "Speed"));
            Harness.Button(0, 1, false);
            Harness.Frames(tree, 2);
            Assert.Equal("Speed: 44\nCharge: 0%", Hud(controller, "Speed"));

            // Button 2 on a vehicle gets off: within a frame the player moves back into the stage
            // and the vehicle is freed.
            Harness.Button(0, 2, true);
            Harness.Frames(tree, 1);
            Assert.Same(scene.Stage, player.GetParent());
            Assert.False(Godot.Object.IsInstanceValid(vehicle));
        }

        /// <summary>
        /// Counts how often activation starts and ends.
        /// </summary>
        private class CountingAbility : Ability
        {
            public int Starts, Ends;

            public override void OnActivationStart() => Starts++;

            public override void OnActivationEnd() => Ends++;
        }

        [Fact]
        public void AbilitiesActivateHurtTheRiddenVehicleAndRunOut()
        {
            var scene = Play(true, true);
            var tree = scene.GetTree();
            var player = Controller(scene, 0).ActivePlayer;
            var vehicle = (Vehicle)player.GetParent();
            var other = Controller(scene, 1).ActivePlayer;
            Harness.Frames(tree, 1);
            var anchor = player.GetNode("AbilityAnchor");
            var test = Assert.IsType<TestAbility>(Assert.Single(anchor.GetChildren()));

            var counting = new CountingAbility();
            anchor.AddChild(counting);
            // Button 0 held for 3 frames gives the added ability exactly one start and one end.
            Harness.Button(0, 0, true);
            Harness.Frames(tree, 3);
            Harness.Button(0, 0, false);
            Harness.Frames(tree, 1);
            Assert.Equal((1, 1), (counting.Starts, counting.Ends));

            // The player's own contact leaves its vehicle at full health, while the other rider's
            // vehicle drops to 0.93.
            test.GetNode("Area").EmitSignal("body_entered", player);
            test.GetNode("Area").EmitSignal("body_entered", other);
            Assert.Equal(0.93f, ((Vehicle)other.GetParent()).HealthPercent, 4);
            Assert.Equal(1, vehicle.HealthPercent);
            var material = (SpatialMaterial)test.GetNode<MeshInstance>("MeshInstance").MaterialOverride;
            // After 61 frames the ability's mesh alpha is 0.1.
            Harness.Frames(tree, 61);
            Assert.Equal(0.1f, material.AlbedoColor.a, 4);

            // A Lifetime of 0.5 s is 30 frames, and one frame later the node has been freed.
            var lasting = new CountingAbility { Lifetime = 0.5f };
            tree.Root.AddChild(lasting);
            Harness.Frames(tree, 31);
            Assert.False(Godot.Object.IsInstanceValid(lasting));
        }

        [Fact]
        public void ARailCatchesARiddenVehicleAndCarriesItToItsEnd()
        {
            var tree = Harness.NewTree();
            var rail = NewRail(tree, true);
            // A path of length 4 baked every 1 unit yields four segment areas, _segment_0 to
            // _segment_3.
            Assert.IsType<ArrayMesh>(rail.GetNode<MeshInstance>("_railMeshDisplay").Mesh);
            Assert.Equal(new[] { "_segment_0", "_segment_1", "_segment_2", "_segment_3" },
                rail.GetChildren().OfType<Area>().Select(a => a.Name));

            var vehicle = Ridden(tree);
            vehicle.Translation = new Vector3(10, 1, 2.5f);
            vehicle.Velocity = new Vector3(0, 0, -6);
            // At z 2.5, moving at -6 along z, segment 2 catches the vehicle running backward,
            // direction -1. 15 frames carry it 6 × 0.25 = 1.5 to z 1 with its velocity kept. 11
            // more frames would take it past z 0, and by then it has left the rail.
            rail.GetNode("_segment_2").EmitSignal("body_entered", vehicle);
            Assert.Equal(-1, vehicle.RailDirection);
            Harness.Frames(tree, 15);
            Near(new Vector3(10, 1, 1), vehicle.Translation);
            Near(new Vector3(0, 0, -6), vehicle.Velocity);
            Harness.Frames(tree, 11);
            Assert.Null(vehicle.RailBeingRidden);

            var turned = NewRail(Harness.NewTree(), true, Mathf.Pi);
            // Turned by pi, segment 2's shape sits at z -2.5. The same -6 z velocity now runs with
            // the path, giving distance 2.5 and direction +1, and 10 frames move it 1 to z -3.5.
            Near(new Vector3(0, 1, -2.5f), turned.GetNode("_segment_2").GetChild<CollisionShape>(0).Translation);
            vehicle = Ridden(turned.GetTree());
            vehicle.Translation = new Vector3(10, 1, -2.5f);
            vehicle.Velocity = new Vector3(0, 0, -6);
            turned.GetNode("_segment_2").EmitSignal("body_entered", vehicle);
            Assert.Equal((2.5f, 1), (vehicle.RailDistance, vehicle.RailDirection));
            Harness.Frames(turned.GetTree(), 10);
            Near(new Vector3(10, 1, -3.5f), vehicle.Translation);
            Near(new Vector3(0, 0, -6), vehicle.Velocity);
        }

        [Fact]
        public void MovingZonesPushBodiesInsideOneFrameAtATime()
        {
            var tree = Harness.NewTree();
            var adder = new MovementAdder();
            adder.RotateY(Mathf.Pi / 2);
            tree.Root.AddChild(adder);
            var circle = new CircleMovementAdder { Movement = 1, Translation = new Vector3(5, 0, 0) };
            tree.Root.AddChild(circle);
            var vehicle = new Vehicle();
            tree.Root.AddChild(vehicle);
            adder.EmitSignal("body_entered", vehicle);
            // Two frames inside, then exit before the third; the expected push is 2 × 2500/3600
            // along x.
            Harness.Frames(tree, 2);
            adder.EmitSignal("body_exited", vehicle);
            Harness.Frames(tree, 1);
            Near(new Vector3(2 * 2500 / 3600f, 0, 0), vehicle.Translation);

            // 16 from the circle's centre at (5, 0, 0).
            var body = new Character { Translation = new Vector3(21, 0, 0) };
            tree.Root.AddChild(body);
            circle.EmitSignal("body_entered", body);
            Harness.Frames(tree, 60);
            // After 60 frames the body has gone pi/8 round the centre toward -z at the same
            // radius, and has turned by pi/8 about y.
            float angle = Mathf.Pi / 8;
            Near(new Vector3(5 + 16 * Mathf.Cos(angle), 0, -16 * Mathf.Sin(angle)), body.Translation, 0.05f);
            Assert.Equal(angle, body.Rotation.y, 1e-3);
        }
    }
}
