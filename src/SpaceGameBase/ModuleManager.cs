/*
 * Logs each module's manifest id and version, then calls its AfterModulesLoaded, in list order.
 */
using System.Collections.Generic;

namespace SpaceGameBase
{
	public class ModuleManager
	{
		public List< Module > modules = new List< Module >();

		public void Initialize()
		{
			foreach ( var module in modules )
			{
				Log.Info( "Module loaded: " + module.Manifest.Id + " " + module.Manifest.Version );
				module.AfterModulesLoaded();
			}
		}
	}
}
