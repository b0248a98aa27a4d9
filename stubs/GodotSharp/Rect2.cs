// Stand-in for Godot 3.5's own C# API: Rect2. Written from its callers and Godot's documented behaviour.
namespace Godot
{
    public struct Rect2
    {
        public Vector2 position;
        public Vector2 size;

        public Rect2(Vector2 position, Vector2 size)
        {
            this.position = position;
            this.size = size;
        }

        public Rect2(float x, float y, float width, float height)
        {
            position = new Vector2(x, y);
            size = new Vector2(width, height);
        }

        // The start edges are inside, the end edges are not.
        public bool HasPoint(Vector2 point)
        {
            return point.x >= position.x && point.y >= position.y
                && point.x < position.x + size.x && point.y < position.y + size.y;
        }
    }
}
