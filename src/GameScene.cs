using Godot;

namespace PetKar
{
	/// <summary>
	/// A scene that can be the current one; the virtual cursors hand their movement, scrolling and clicks to it.
	/// </summary>
	public class GameScene : Node
	{
		public virtual void HandleVirtualMovement( VirtualCursor cursor, Vector2 oldPos ) {}
		public virtual void HandleVirtualScroll( VirtualCursor cursor, Vector2 scrollAmt ) {}
		public virtual void HandleVirtualClick( VirtualCursor cursor ) {}
	}
}
