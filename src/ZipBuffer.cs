/*
 * Runs ZipUtil reads and writes in memory, either on a growable stream or over a supplied array.
 */
using System;

namespace Valvilio
{
	public class ZipBuffer : ZipUtil_Stream
	{
		public ZipBuffer() : base(new System.IO.MemoryStream())
		{
		}
		public ZipBuffer(byte[] buffer) : base(new System.IO.MemoryStream(buffer, 0, buffer.Length, true, true))
		{
		}
		public byte[] Buffer {
			get {
				System.IO.MemoryStream ms = stream as System.IO.MemoryStream;
				// Copies only Length bytes, because GetBuffer can return spare capacity.
				byte[] pBuffer = new byte[ms.Length];
				Array.Copy(ms.GetBuffer(), pBuffer, ms.Length);
				return pBuffer;
			}
		}
	}
}
