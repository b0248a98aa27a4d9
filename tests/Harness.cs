/*
 * Builds standalone scene trees and drives them by hand: each tree gets a Game node, frames
 * advance by calling the physics and idle steps directly, and pad input goes through the
 * process-wide Input singleton. StartedGame loads the game once through its loading scene. The
 * Game collection shares that one instance with each test class that joins it, and with
 * parallelization off the tests run one after another.
 */
using System;
using System.Threading;
using Godot;
using PetKar.Scenes;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PetKar.Tests
{
    /// <summary>
    /// The game started once as Godot would start it: registries and events are process-wide, so every test runs
    /// in this one collection, one at a time, after it.
    /// </summary>
    public class StartedGame
    {
        public SceneTree Tree { get; } = Harness.NewTree();

        public StartedGame()
        {
            // Pad 0 is connected before anything loads, since the tests send their input as device
            // 0.
            Input.JoyConnectionChanged(0, true, "Pad 0", "");
            var loading = GD.Load<PackedScene>("res://Scenes/LoadingScene.tscn").Instance();
            Tree.Root.AddChild(loading);
            Tree.CurrentScene = loading;
            Harness.FramesUntil(Tree, () => Tree.CurrentScene is MenusScene);
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<StartedGame>
    {
    }

    public static class Harness
    {
        /// <summary>
        /// One step is 1/60 s, so 60 frames are one second of game time.
        /// </summary>
        public const float Frame = 1 / 60f;

        public static SceneTree NewTree()
        {
            var tree = new SceneTree();
            tree._Initialize();
            // Tests reach the cursors through the node path Game, so this name must match.
            tree.Root.AddChild(new Game { Name = "Game" });
            return tree;
        }

        public static void Frames(SceneTree tree, int count)
        {
            for (int i = 0; i < count; i++)
            {
                // Each frame runs the physics step first and then idle, both with the fixed 1/60
                // s.
                tree._Iteration(Frame);
                tree._Idle(Frame);
            }
        }

        public static void FramesUntil(SceneTree tree, Func<bool> done)
        {
            for (int i = 0; !done(); i++)
            {
                // Gives up after 1000 frames, about 17 s of game time plus at least 5 s spent
                // sleeping.
                Assert.True(i < 1000, "timed out");
                Frames(tree, 1);
                Thread.Sleep(5);
            }
        }

        public static void Button(int device, int button, bool pressed) =>
            Input.ParseInputEvent(new InputEventJoypadButton { Device = device, ButtonIndex = button, Pressed = pressed });

        public static void Axis(int device, int axis, float value) =>
            Input.ParseInputEvent(new InputEventJoypadMotion { Device = device, Axis = axis, AxisValue = value });

        /// <summary>
        /// A menus scene made current, as the loading scene hands it on.
        /// </summary>
        public static MenusScene Menus(SceneTree tree)
        {
            var menus = GD.Load<PackedScene>("res://Scenes/MenusScene.tscn").Instance<MenusScene>();
            menus.PrepareMenus();
            tree.Root.AddChild(menus);
            tree.CurrentScene = menus;
            return menus;
        }
    }
}
