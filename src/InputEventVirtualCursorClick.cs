/*
 * A mouse-button event that also records which gamepad produced it.
 */
using Godot;

using SpaceGameBase.Util; using System.Linq;

namespace PetKar
{
	public class InputEventVirtualCursorClick : Godot.InputEventMouseButton
	{
		public int WhichGamepad { get; set; } = 0;
	}
}
