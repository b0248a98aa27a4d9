/*
 * Runs a CatPlayer in a scene tree of its own and checks, frame by frame, which clip its
 * AnimationPlayer plays: a chain of idles, sitting while riding a vehicle, a fall from a height, a
 * pace chosen from speed, and the model turning toward its travel. Clip builds each clip name from
 * a three-digit index and Playing reads that index back, so a range of indexes can stand for a
 * family of clips. Move sets the cat's velocity and walk vector and then steps one frame, which is
 * how the pace and turning tests drive it.
 */
using Godot;
using PetKar.CoreModule;
using PetKar.CoreModule.Entities.Players;
using PetKar.Entities;
using SpaceGameBase.Util;
using Xunit;

namespace PetKar.Tests
{
    [Collection("Game")]
    public class CatPlayerTests
    {
        private const int FallEdge = 45, FallHigh = 47, FallLand = 48, Idle1 = 56, Idle3 = 58, Idle4 = 59;
        private const int Run = 73, SitIdle1 = 80, Trot = 105, Walk = 129;

        private readonly SceneTree tree = Harness.NewTree();
        private readonly CatPlayer cat = new CatPlayer();
        private readonly AnimationPlayer anim;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with a fresh tree that
        /// holds the cat at its root.
        /// </summary>
        public CatPlayerTests(StartedGame game)
        {
            tree.Root.AddChild(cat);
            anim = cat.GetNode<AnimationPlayer>("cat/AnimationPlayer");
        }

        /// <summary>
        /// Clip(56) gives "Arm_Cat056|Unreal Take|Base Layer", because the format pads the index to
        /// three digits.
        /// </summary>
        private static string Clip(int index) => $"Arm_Cat{index:000}|Unreal Take|Base Layer";

        private bool Playing(int from, int to)
        {
            string current = anim.CurrentAnimation;
            // The three characters after "Arm_Cat" hold the index: "Arm_Cat058|…" gives 58, which
            // lies in 56 to 59, so the test is true. Names of ten characters or fewer give false.
            return current.Length > 10 && int.Parse(current.Substring(7, 3)) is int i && i >= from && i <= to;
        }

        // Moves the cat at a steady velocity for a frame: the walk vector holds it there.
        private void Move(float x, float z)
        {
            cat.Velocity = new Vector3(x, 0, z);
            cat.WalkVector = new Vector2(x, z) / cat.MaxSpeed;
            Harness.Frames(tree, 1);
        }

        [Fact]
        public void IdlesInAChainThenSitsOnAVehicle()
        {
            Assert.Equal(Clip(Idle1), anim.CurrentAnimation);
            for (int i = 0; i < 150; i++)
            {
                Harness.Frames(tree, 1);
                Assert.True(Playing(Idle1, Idle4), anim.CurrentAnimation);
            }
            anim.Play(Clip(Idle3));
            Harness.Frames(tree, 1);
            Assert.Equal(Clip(Idle3), anim.CurrentAnimation);

            var vehicle = GD.Load<PackedScene>(Vehicle.Registry.Get(new ContextualId(ModuleConstants.Id, "TestVehicle")).ScenePath).Instance<Vehicle>();
            tree.Root.AddChild(vehicle);
            vehicle.Rider = cat;
            Harness.Frames(tree, 1);
            Assert.Equal(Clip(SitIdle1), anim.CurrentAnimation);
            Harness.Frames(tree, 30);
            Assert.True(vehicle.Velocity.Length() > 1);
            // The expected playback speed is 1 + speed / 30, checked to four places, so a vehicle
            // moving at speed 3 would give 1.1.
            Assert.Equal(1 + vehicle.Velocity.Length() / 30, anim.PlaybackSpeed, 4);
        }

        [Fact]
        public void FallsFromTheEdgeThenHighAndLands()
        {
            cat.Translation = new Vector3(0, 100, 0);
            Harness.Frames(tree, 1);
            Assert.Equal(Clip(FallEdge), anim.CurrentAnimation);
            Harness.FramesUntil(tree, () => anim.CurrentAnimation != Clip(FallEdge));
            Assert.Equal(Clip(FallHigh), anim.CurrentAnimation);
            Harness.FramesUntil(tree, cat.IsOnFloor);
            Assert.Equal(Clip(FallLand), anim.CurrentAnimation);
            Harness.FramesUntil(tree, () => anim.CurrentAnimation != Clip(FallLand));
            Assert.Equal(Clip(Idle1), anim.CurrentAnimation);
        }

        [Fact]
        public void PaceFollowsSpeed()
        {
            Move(0, 0.05f);
            Assert.Equal(Clip(Idle1), anim.CurrentAnimation);
            Move(0, 3);
            Assert.Equal(Clip(Walk), anim.CurrentAnimation);
            Move(0, 5);
            Assert.Equal(Clip(Trot), anim.CurrentAnimation);
            Move(0, 9);
            Assert.Equal(Clip(Run), anim.CurrentAnimation);
        }

        [Fact]
        public void CatTurnsTowardItsTravel()
        {
            var model = cat.GetNode<Spatial>("cat");
            Move(-5, -5);
            Assert.Equal(Clip(Trot), anim.CurrentAnimation);
            // After one frame, the model's z axis must lie within 0.001 of (-0.7071, 0, -0.7071),
            // the direction of travel.
            Assert.True(model.Transform.basis.z.DistanceTo(new Vector3(-1, 0, -1).Normalized()) < 0.001f);
            Move(4, 0);
            Assert.Equal(Clip(Trot), anim.CurrentAnimation);
            // Speed 9 gave Run in PaceFollowsSpeed but must stay Trot here, so the pace depends on
            // more than the current frame's speed.
            Move(9, 0);
            Assert.Equal(Clip(Trot), anim.CurrentAnimation);
        }
    }
}
