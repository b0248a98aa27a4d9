using System.Collections.Generic;

namespace PetKar.Scenes
{
	/// <summary>
	/// A menu that takes arguments from the one that opened it, before it enters the tree.
	/// </summary>
	public interface IPreparedMenu
	{
		void Prepare( Dictionary< string, object > args );
	}
}
