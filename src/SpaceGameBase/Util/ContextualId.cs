using System;

namespace SpaceGameBase.Util
{
	/// <summary>
	/// An id within a context, such as a module's id: written "context:id". The default value means unset.
	/// </summary>
	public struct ContextualId : IEquatable< ContextualId >
	{
		private readonly string context;
		private readonly string id;

		public ContextualId( string context, string id )
		{
			this.context = context;
			this.id = id;
		}

		/// <summary>
		/// Splits at the first colon; a string without one is not an id.
		/// </summary>
		public ContextualId( string contextualId )
		{
			int separator = contextualId.IndexOf( ':' );
			if ( separator < 0 )
				throw new FormatException( "Not a contextual id (context:id): " + contextualId );
			context = contextualId.Substring( 0, separator );
			id = contextualId.Substring( separator + 1 );
		}

		public override string ToString() => context + ":" + id;

		public bool Equals( ContextualId other ) => context == other.context && id == other.id;
		public override bool Equals( object obj ) => obj is ContextualId other && Equals( other );
		public override int GetHashCode() => HashCode.Combine( context, id );

		public static bool operator ==( ContextualId a, ContextualId b ) => a.Equals( b );
		public static bool operator !=( ContextualId a, ContextualId b ) => !a.Equals( b );
	}
}
