namespace SpaceGameBase
{
	public class Manifest
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public string Author { get; set; }
		public string Version { get; set; }
	}

	public abstract class Module
	{
		public ModuleManager ModuleManager { get; set; }
		public Manifest Manifest { get; set; }

		/// <summary>
		/// Runs once every module is in the manager, so a module can use what the others registered.
		/// </summary>
		public virtual void AfterModulesLoaded() {}
	}
}
