/*
 * Adapts a Stream to ZipUtil's pointer-based reads and writes by copying through a temporary
 * managed array. When the stream is null, every member does nothing and returns 0.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Valvilio
{
	public class ZipUtil_Stream : ZipUtil
	{
		protected Stream stream;
		public override bool IsValid {
			get {
				return stream != null;
			}
		}

		public override int Position {
			get {
				if( !IsValid ) return 0;
				return (int)stream.Position;
			}
			set {
				if( !IsValid ) return;
				stream.Position = value;
			}
		}

		public Stream Stream {
			get {
				return stream;
			}
		}
		public override int Length {
			get {
				if( !IsValid ) return 0;
				return (int)( stream.Length );
			}
		}

		public ZipUtil_Stream( Stream _stream )
		{
			stream = _stream;
		}

		/// <summary>
		/// Swallows flush errors and drops the reference without disposing it, so the stream's
		/// creator must dispose it, as ZipUtil_File does.
		/// </summary>
		public override void Close()
		{
			if( IsValid ) {
				try {
					stream.Flush();
				} catch {
				}
				stream = null;
			}
		}

		public override int Write( IntPtr ptr, int bytes )
		{
			if( !IsValid ) return 0;
			byte[] pData = new byte[bytes];
			Marshal.Copy( ptr, pData, 0, bytes );
			stream.Write( pData, 0, bytes );
			return bytes;
		}
		public override int Read( IntPtr ptr, int bytes )
		{
			if( !IsValid ) return 0;
			byte[] pData = new byte[bytes];
			// The stream can return fewer bytes than requested, so only count bytes are copied and
			// returned.
			int count = stream.Read( pData, 0, bytes );
			Marshal.Copy( pData, 0, ptr, count );
			return count;
		}
	}
}
