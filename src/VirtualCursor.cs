/*
 * A gamepad-driven on-screen cursor. In _Input, axes 0 and 1 set a movement vector and axes 2 and
 * 3 a scroll vector. _Process applies both each frame and reports them to the current GameScene. A
 * release of Button1 on the same gamepad becomes a click. Input and processing stop while the node
 * is hidden.
 */
using System;
using Godot;
using SpaceGameBase;

using SpaceGameBase.Util; using System.Linq;

namespace PetKar
{
	public class VirtualCursor : Godot.Node2D
	{
		/// <summary>
		/// Set only for the length of a HandleVirtualClick call, so code run by the click can see
		/// which cursor caused it.
		/// </summary>
		public static VirtualCursor LastClicked { get; private set; } = null;

		public int GamepadId { get; set; } = 0;

		private string _text;
		public string Text
		{
			get
			{
				return _text;
			}
			set
			{
				_text = value;
				Update();
			}
		}

		/// <summary>
		/// Starts with the default theme font, taken from a throwaway Control.
		/// </summary>
		private Font _font = new Godot.Control().GetFont( "font", "" );
		public Font Font
		{
			get
			{
				return _font;
			}
			set
			{
				_font = value;
				Update();
			}
		}

		private Godot.Color _color;
		public Godot.Color Color
		{
			get
			{
				return _color;
			}
			set
			{
				_color = value;
				Update();
			}
		}

		/// <summary>
		/// Written by HoverManager as the cursor moves.
		/// </summary>
		public Control CurrentlyOver { get; set; } = null;

		private Godot.Vector2 movement;
		private Godot.Vector2 scroll;
		private bool wasPressed = false;

		public override void _Input( InputEvent @event )
		{
			if( !Visible )
				return;

			// Stick values are stored, not applied, so motion continues every frame while the
			// stick is held. Only events from this cursor's gamepad are consumed.
			if( @event is InputEventJoypadMotion jm && jm.Device == GamepadId )
			{
				if( jm.Axis == ( int )JoystickList.Axis0 || jm.Axis == ( int )JoystickList.Axis1 )
				{
					GetTree().SetInputAsHandled();
					if( jm.Axis == ( int )JoystickList.Axis0 )
						movement.x = jm.AxisValue;
					else if( jm.Axis == ( int )JoystickList.Axis1 )
						movement.y = jm.AxisValue;
				}
				else if( jm.Axis == ( int )JoystickList.Axis2 || jm.Axis == ( int )JoystickList.Axis3 )
				{
					GetTree().SetInputAsHandled();
					if( jm.Axis == ( int )JoystickList.Axis2 )
						scroll.x = jm.AxisValue;
					else if( jm.Axis == ( int )JoystickList.Axis3 )
						scroll.y = jm.AxisValue;
				}
			}
		}

		public override void _UnhandledInput( InputEvent @event )
		{
			if( !Visible )
				return;

			if( @event is InputEventJoypadButton jb && jb.Device == GamepadId && jb.ButtonIndex == ( int )JoystickList.Button1 )
			{
				// A click fires on release after a press, not on the press itself. wasPressed
				// holds the last state seen for this button.
				if( wasPressed && !jb.Pressed )
				{
					GetTree().SetInputAsHandled();
					LastClicked = this;
					( GetTree().CurrentScene as GameScene ).HandleVirtualClick( this );
					LastClicked = null;
				}
				wasPressed = jb.Pressed;
			}
		}

		public override void _Process( float delta )
		{
			if( !Visible )
				return;

			// A deadzone of 0.1 applies to the stick's magnitude. Speed is in pixels per second at
			// full tilt, so a 0.5 tilt at 60 fps moves about 500×0.5/60 ≈ 4.2 pixels per frame.
			if( movement.Length() >= 0.1f )
			{
				var oldPos = this.Position;
				this.Position += movement * MovementSpeed * delta;
				( GetTree().CurrentScene as GameScene ).HandleVirtualMovement( this, oldPos );
			}

			if( scroll.Length() >= 0.1f )
			{
				( GetTree().CurrentScene as GameScene ).HandleVirtualScroll( this, scroll * ScrollSpeed );
			}
		}

		public override void _Draw()
		{
			DrawCircle( Vector2.Zero, Radius, Colors.White );
			float angle = 0;
			// Each segment joins two points AnglePerPoint apart on the radius, and the <= bound
			// draws CirclePoints + 1 segments.
			for( int i = 0; i <= CirclePoints; ++i )
			{
				var a = new Vector2( Mathf.Cos( angle ), Mathf.Sin( angle ) ) * Radius;
				var b = new Vector2( Mathf.Cos( angle + AnglePerPoint ), Mathf.Sin( angle + AnglePerPoint ) ) * Radius;
				DrawLine( a, b, Color, 2, true );
				angle += AnglePerPoint;
			}

			var size = Font.GetStringSize( Text );
			// The label is centred horizontally and nudged down by a quarter of its height.
			DrawString( Font, new Vector2( -size.x / 2, size.y / 4 ), Text, Color );
		}

		/// <summary>
		/// Fixed colours for up to eight gamepads; higher indices log an error and return black.
		/// </summary>
		public static Color GetColorForIndex( int index )
		{
			switch( index )
			{
			case 0: return Colors.Red;
			case 1: return Colors.Green;
			case 2: return Colors.Blue;
			case 3: return Colors.Yellow;
			case 4: return Colors.Magenta;
			case 5: return Colors.Cyan;
			case 6: return Colors.Orange;
			case 7: return Colors.Brown;

			default:
				Log.Error( "More joysticks connected than supported!" );
				return Colors.Black;
			}
		}

		private static readonly float Radius = 16;
		private static readonly float AnglePerPoint = Mathf.Deg2Rad( 15 );
		private static readonly int CirclePoints = ( int )( 2 * Math.PI / AnglePerPoint );

		private static readonly float MovementSpeed = 500;
		private static readonly float ScrollSpeed = 50;
	}
}
