// Stand-in for Godot 3.5's own C# API: Input, the input events, OS, Engine.
// Written from its callers and Godot's documented behaviour; no engine source. The host hands devices in as Godot's
// own platform code would: Input.ParseInputEvent and Input.JoyConnectionChanged.
using System.Collections.Generic;
using System.Linq;

namespace Godot
{
    public enum JoystickList
    {
        Button0 = 0,
        Button1 = 1,
        Start = 11,
        Axis0 = 0,
        Axis1 = 1,
        Axis2 = 2,
        Axis3 = 3,
    }

    public enum ButtonList
    {
        Left = 1,
        MaskLeft = 1,
    }

    public class InputEvent : Resource
    {
        public int Device { get; set; }
    }

    public class InputEventJoypadButton : InputEvent
    {
        public int ButtonIndex { get; set; }

        public bool Pressed { get; set; }
    }

    public class InputEventJoypadMotion : InputEvent
    {
        public int Axis { get; set; }

        public float AxisValue { get; set; }
    }

    public class InputEventMouse : InputEvent
    {
        public int ButtonMask { get; set; }

        public Vector2 GlobalPosition { get; set; }
    }

    public class InputEventMouseButton : InputEventMouse
    {
        public int ButtonIndex { get; set; }

        public bool Pressed { get; set; }
    }

    public class InputEventMouseMotion : InputEventMouse
    {
    }

    public static class Input
    {
        private static readonly object sync = new object();
        private static readonly HashSet<(int, int)> buttons = new HashSet<(int, int)>();
        private static readonly Dictionary<(int, int), float> axes = new Dictionary<(int, int), float>();
        private static readonly List<int> joypads = new List<int>();
        private static readonly List<InputEvent> pending = new List<InputEvent>();

        public static Object Singleton { get; } = new Object();

        public static void ParseInputEvent(InputEvent @event)
        {
            lock (sync)
            {
                if (@event is InputEventJoypadButton button)
                {
                    if (button.Pressed)
                        buttons.Add((button.Device, button.ButtonIndex));
                    else
                        buttons.Remove((button.Device, button.ButtonIndex));
                }
                else if (@event is InputEventJoypadMotion motion)
                    axes[(motion.Device, motion.Axis)] = motion.AxisValue;
                pending.Add(@event);
            }
        }

        internal static InputEvent[] TakeEvents()
        {
            lock (sync)
            {
                var events = pending.ToArray();
                pending.Clear();
                return events;
            }
        }

        public static bool IsJoyButtonPressed(int device, int button)
        {
            lock (sync)
                return buttons.Contains((device, button));
        }

        public static float GetJoyAxis(int device, int axis)
        {
            lock (sync)
                return axes.TryGetValue((device, axis), out var value) ? value : 0;
        }

        /// <summary>
        /// The name and guid are ignored here; Godot keeps them for the device's name and its
        /// controller mapping.
        /// </summary>
        public static void JoyConnectionChanged(int device, bool connected, string name, string guid)
        {
            lock (sync)
            {
                joypads.Remove(device);
                if (connected)
                    joypads.Add(device);
            }
            Singleton.EmitSignal("joy_connection_changed", device, connected);
        }

        public static Godot.Collections.Array GetConnectedJoypads()
        {
            lock (sync)
                return new Godot.Collections.Array(joypads.OrderBy(d => d).Cast<object>().ToArray());
        }
    }

    public static class OS
    {
        private static string[] cmdlineArgs = new string[0];

        /// <summary>
        /// Fixed in this stub; Godot gives the current size of the real window.
        /// </summary>
        public static Vector2 WindowSize { get; } = new Vector2(1024, 600);

        public static string[] GetCmdlineArgs() => cmdlineArgs;

        // Not Godot's: the host's way to hand on the arguments it was started with.
        public static void SetCmdlineArgs(string[] args) => cmdlineArgs = args;

        /// <summary>
        /// Always true here; Godot gives false in a release export.
        /// </summary>
        public static bool IsDebugBuild() => true;
    }

    public static class Engine
    {
        /// <summary>
        /// Always false here; Godot gives true when running in the editor.
        /// </summary>
        public static bool EditorHint => false;
    }
}
