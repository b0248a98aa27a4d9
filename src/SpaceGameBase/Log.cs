namespace SpaceGameBase
{
	/// <summary>
	/// The game's log, printed through Godot with its level in front.
	/// </summary>
	public static class Log
	{
		public static void Verbose( string message ) => Write( "VERBOSE", message );
		public static void Debug( string message ) => Write( "DEBUG", message );
		public static void Info( string message ) => Write( "INFO", message );
		public static void Error( string message ) => Write( "ERROR", message );

		private static void Write( string level, string message ) => Godot.GD.Print( "[", level, "] ", message );
	}
}
