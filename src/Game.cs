/*
 * Keeps one on-screen virtual cursor per connected gamepad. At _Ready it creates cursors for pads
 * already connected, then follows the joy_connection_changed signal. Each event first drops that
 * device's old cursor, so reconnecting replaces it and an id never holds two. The shown or hidden
 * choice is stored, so cursors made later match it. It also holds the module manager.
 */
using System.Collections.Generic;
using System.Linq;
using Godot;
using SpaceGameBase;

namespace PetKar
{
	/// <summary>
	/// The autoload named "Game": holds the module manager and one virtual cursor per connected gamepad.
	/// </summary>
	public class Game : Node
	{
		public ModuleManager moduleManager = new ModuleManager();

		private readonly List< VirtualCursor > cursors = new List< VirtualCursor >();
		private bool cursorsShown = true;

		public override void _Ready()
		{
			Input.Singleton.Connect( "joy_connection_changed", this, nameof( JoyConnectionChanged ) );
			foreach ( int device in Input.GetConnectedJoypads() )
				JoyConnectionChanged( device, true );
		}

		public void JoyConnectionChanged( int device, bool connected )
		{
			var old = cursors.Find( c => c.GamepadId == device );
			if ( old != null )
			{
				cursors.Remove( old );
				old.QueueFree();
			}
			if ( !connected )
				return;

			// Device 0 gets the label P1 and a colour picked by its index, and it starts at the
			// centre of the window.
			var cursor = new VirtualCursor
			{
				GamepadId = device,
				Text = "P" + ( device + 1 ),
				Color = VirtualCursor.GetColorForIndex( device ),
				Position = OS.WindowSize / 2,
				Visible = cursorsShown,
			};
			cursors.Add( cursor );
			AddChild( cursor );
		}

		/// <summary>
		/// Ordered by gamepad id, as the player setup expects.
		/// </summary>
		public List< VirtualCursor > GetCursors() => cursors.OrderBy( c => c.GamepadId ).ToList();

		public void ShowCursors() => SetCursorsShown( true );
		public void HideCursors() => SetCursorsShown( false );

		private void SetCursorsShown( bool shown )
		{
			cursorsShown = shown;
			foreach ( var cursor in cursors )
				cursor.Visible = shown;
		}
	}
}
