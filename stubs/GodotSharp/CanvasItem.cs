// Stand-in for Godot 3.5's own C# API: CanvasItem, Node2D, Control and the controls the game uses, Font.
// Written from its callers and Godot's documented behaviour; no engine source. Nothing is rendered: drawing calls
// draw nothing, and a control's rect is what was set on it.
namespace Godot
{
    public class CanvasItem : Node
    {
        [System.NonSerialized] private bool drawRequested = true;

        public bool Visible { get; set; } = true;

        public virtual void _Draw()
        {
        }

        public void Update() => drawRequested = true;

        internal void DrawIfRequested()
        {
            if (drawRequested && Visible)
            {
                drawRequested = false;
                _Draw();
            }
        }

        internal override void MadeByLookup() => Visible = false;

        /// <summary>
        /// Draws nothing in this stub, as with the two draw methods below; Godot's CanvasItem adds
        /// the shape or text to what the item shows on screen.
        /// </summary>
        public void DrawCircle(Vector2 position, float radius, Color color)
        {
        }

        public void DrawLine(Vector2 from, Vector2 to, Color color, float width = 1, bool antialiased = false)
        {
        }

        public void DrawString(Font font, Vector2 position, string text, Color? modulate = null, int clipW = -1)
        {
        }
    }

    public class Node2D : CanvasItem
    {
        public Vector2 Position { get; set; }

        public Vector2 GlobalPosition => GetParent() is Node2D parent ? parent.GlobalPosition + Position : Position;
    }

    public class Font : Resource
    {
        /// <summary>
        /// Every character is 8 wide and every string 16 high in this stub; Godot measures the
        /// font's own glyphs.
        /// </summary>
        public Vector2 GetStringSize(string @string) => new Vector2((@string?.Length ?? 0) * 8, 16);
    }

    public class Control : CanvasItem
    {
        public const int NotificationMouseEnter = 41;
        public const int NotificationMouseExit = 42;

        public Vector2 RectPosition { get; set; }

        public Vector2 RectSize { get; set; }

        public Vector2 RectMinSize { get; set; }

        public float AnchorLeft { get; set; }

        public float AnchorTop { get; set; }

        public float AnchorRight { get; set; }

        public float AnchorBottom { get; set; }

        public float MarginLeft { get; set; }

        public virtual void _GuiInput(InputEvent @event)
        {
        }

        public void SetPosition(Vector2 position, bool keepMargins = false) => RectPosition = position;

        public Rect2 GetGlobalRect()
        {
            Vector2 position = RectPosition;
            for (var parent = GetParent() as Control; parent != null; parent = parent.GetParent() as Control)
                position += parent.RectPosition;
            return new Rect2(position, RectSize);
        }

        /// <summary>
        /// Ignores name and type and always loads one font resource, unlike Godot, which looks the
        /// font up in the control's theme.
        /// </summary>
        public Font GetFont(string name, string type = "") => GD.Load<Font>("res://default_font.tres");
    }

    public class BaseButton : Control
    {
        public bool Disabled { get; set; }
    }

    public class Button : BaseButton
    {
        public string Text { get; set; } = "";

        public Texture Icon { get; set; }

        public bool ExpandIcon { get; set; }

        public bool Flat { get; set; }
    }

    public class Label : Control
    {
        public string Text { get; set; } = "";
    }

    public class TextureRect : Control
    {
    }

    public class PanelContainer : Control
    {
    }

    public class VBoxContainer : Control
    {
    }

    public class ScrollContainer : Control
    {
        // As in Godot 3, the two scroll bars are the container's first children, hidden until needed.
        public ScrollContainer()
        {
            AddChild(new Control { Name = "_h_scroll", Visible = false });
            AddChild(new Control { Name = "_v_scroll", Visible = false });
        }

        public int ScrollHorizontal { get; set; }

        public int ScrollVertical { get; set; }
    }

    public class ViewportContainer : Control
    {
        public bool Stretch { get; set; }

        public int StretchShrink { get; set; } = 1;
    }
}
