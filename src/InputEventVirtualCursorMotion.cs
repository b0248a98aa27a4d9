/*
 * A mouse-motion event that also records which gamepad produced it.
 */
using Godot;

using SpaceGameBase.Util; using System.Linq;

namespace PetKar
{
	public class InputEventVirtualCursorMotion : Godot.InputEventMouseMotion
	{
		public int WhichGamepad { get; set; } = 0;
	}
}
