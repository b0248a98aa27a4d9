using Godot;

namespace PetKar
{
	/// <summary>
	/// The sprite of a collected item, shown over the player for a second.
	/// </summary>
	public class CollectedSprite : Sprite3D
	{
		private float lifetime = 1;

		public override void _Process( float delta )
		{
			lifetime -= delta;
			if ( lifetime <= 0 )
				QueueFree();
		}
	}
}
