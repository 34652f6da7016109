using System;
using System.IO;

namespace Valvilio
{
	public class ZipUtil_File : ZipUtil_Stream
	{
		public enum Mode
		{
			Create,
			Open
		}

		/// <summary>
		/// Create writes a new file, truncating any existing one, with no sharing; Open reads an
		/// existing file and lets others read it. A failed open leaves IsValid false and every call
		/// returns 0.
		/// </summary>
		public ZipUtil_File( string filepath, Mode mode ) : base( null )
		{
			try {
				if( mode == Mode.Create )
					stream = new FileStream( filepath, FileMode.Create, FileAccess.Write, FileShare.None );
				else
					stream = new FileStream( filepath, FileMode.Open, FileAccess.Read, FileShare.Read );
			} catch( Exception ) {
				stream = null;
			}
		}

		public override void Close()
		{
			Stream s = stream;
			base.Close();
			if( s != null ) s.Dispose();
		}
	}
}
