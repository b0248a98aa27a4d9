using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace SpaceGameBase
{
	/// <summary>
	/// Texts for translation keys, read from the data file shipped inside the game's assembly.
	/// </summary>
	public static class LocalizationManager
	{
		private static readonly Dictionary< string, string > strings = LoadStrings();

		/// <summary>
		/// A key without an entry comes back as it is, so a missing text shows its key.
		/// </summary>
		public static string GetStringTranslation( string key ) => strings.TryGetValue( key, out var text ) ? text : key;

		private static Dictionary< string, string > LoadStrings()
		{
			using ( var reader = new StreamReader( typeof( LocalizationManager ).Assembly.GetManifestResourceStream( "en.json" ) ) )
				return JsonConvert.DeserializeObject< Dictionary< string, string > >( reader.ReadToEnd() );
		}
	}
}
