using Godot;

namespace PetKar
{
	public static class EngineConstants
	{
		/// <summary>
		/// True in debug builds, which also show the debug stages, characters and vehicles.
		/// </summary>
		public static readonly bool Debug = OS.IsDebugBuild();
	}
}
