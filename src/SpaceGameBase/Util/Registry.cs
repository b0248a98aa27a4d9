using System.Collections.Generic;

namespace SpaceGameBase.Util
{
	/// <summary>
	/// Named table of what the modules register, kept in the order it was added.
	/// </summary>
	public class Registry< T >
	{
		private readonly string name;

		private readonly Dictionary< ContextualId, T > entries = new Dictionary< ContextualId, T >();
		private readonly List< ContextualId > order = new List< ContextualId >();

		public Registry( string name )
		{
			this.name = name;
		}

		/// <summary>
		/// An id can be registered once; a second Add of it throws.
		/// </summary>
		public void Add( ContextualId id, T info )
		{
			entries.Add( id, info );
			order.Add( id );
		}

		public T Get( ContextualId id )
		{
			if ( !entries.TryGetValue( id, out var info ) )
				throw new KeyNotFoundException( "Nothing registered in " + name + " as " + id );
			return info;
		}

		public ContextualId[] GetAll() => order.ToArray();
	}
}
