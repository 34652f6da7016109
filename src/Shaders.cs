/*
 * Loads an embedded resource by name and returns its whole contents as text, or null when no such
 * resource exists.
 */
using System.IO;

namespace Valvilio
{
	public static class Shaders
	{
		public static string Get( string filename )
		{
			Stream stream = Resource.GetFile( filename );
			if( stream == null )
				return null;

			using( StreamReader reader = new StreamReader( stream ) )
				return reader.ReadToEnd();
		}
	}
}
