// The start: does the host's part that Godot would do, on the engine stand-in (stubs/GodotSharp). It loads the
// autoload Game and the main scene LoadingScene, hands on its command line, and reads the gamepads from standard
// input, a command a line: connect D | button D B 1|0 | axis D A V | frames N | tree
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using Godot;
using PetKar;

const float FrameTime = 1 / 60f;

OS.SetCmdlineArgs(args);
var tree = new SceneTree();
tree._Initialize();
tree.Root.AddChild(new Game { Name = "Game" });
var mainScene = GD.Load<PackedScene>("res://Scenes/LoadingScene.tscn").Instance();
tree.Root.AddChild(mainScene);
tree.CurrentScene = mainScene;

string line;
while ((line = Console.ReadLine()) != null)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
        continue;
    int Arg(int i) => int.Parse(words[i]);
    switch (words[0])
    {
        case "connect":
            Input.JoyConnectionChanged(Arg(1), true, "Gamepad " + Arg(1), "");
            break;
        case "button":
            Input.ParseInputEvent(new InputEventJoypadButton { Device = Arg(1), ButtonIndex = Arg(2), Pressed = words[3] == "1" });
            break;
        case "axis":
            Input.ParseInputEvent(new InputEventJoypadMotion { Device = Arg(1), Axis = Arg(2), AxisValue = float.Parse(words[3], CultureInfo.InvariantCulture) });
            break;
        case "frames":
            for (int i = 0; i < Arg(1); i++)
            {
                var clock = Stopwatch.StartNew();
                tree._Iteration(FrameTime);
                tree._Idle(FrameTime);
                var left = TimeSpan.FromSeconds(FrameTime) - clock.Elapsed;
                if (left > TimeSpan.Zero)
                    Thread.Sleep(left);
            }
            break;
        case "tree":
            PrintTree(tree.Root, 0);
            break;
        default:
            Console.Error.WriteLine("Unknown command: " + line);
            break;
    }
}

static void PrintTree(Node node, int depth)
{
    Console.WriteLine(new string(' ', depth * 2) + node.Name + " (" + node.GetType().Name + ")");
    foreach (Node child in node.GetChildren())
        PrintTree(child, depth + 1);
}
