using System;

namespace SpaceGameBase.Util
{
	/// <summary>
	/// A named, process-wide event that modules subscribe to and the game raises.
	/// </summary>
	public class PriorityEventHandler
	{
		private readonly string name;

		public event EventHandler Event;

		public PriorityEventHandler( string name )
		{
			this.name = name;
		}

		public void Invoke( object sender )
		{
			Log.Verbose( "Event " + name );
			Event?.Invoke( sender, EventArgs.Empty );
		}
	}
}
