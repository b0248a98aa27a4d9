/*
 * Stage is the spatial root of a level. PlayScene looks up StageInfo entries in the static
 * "stages" registry to get the scene path it instantiates.
 */
using Godot;

using SpaceGameBase.Util; using System.Linq;

namespace PetKar
{
	public struct StageInfo 
	{
		public string Mode { get; set; }
		public bool Debug { get; set; }
		public string BaseTranslationKey { get; set; }
		public string ScenePath { get; set; }
	}

	public class Stage : Spatial
	{
		public static readonly Registry< StageInfo > Registry = new Registry< StageInfo >( "stages" );
	}
}
