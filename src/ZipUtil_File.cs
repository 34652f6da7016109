using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Valvilio
{
	public class ZipUtil_File : ZipUtil
	{
		/// <summary>
		/// CreateFile returns this on failure, so a failed open leaves IsValid false and every call
		/// returns 0.
		/// </summary>
		const uint INVALID_HANDLE_VALUE = 0xffffffff;

		[DllImport( "kernel32.dll", EntryPoint = "CreateFileA", CharSet = CharSet.Ansi )]
		static extern uint CreateFile
		(
		  string lpFileName,
		  uint dwDesiredAccess,
		  uint dwShareMode,
		  IntPtr lpSecurityAttributes,
		  uint dwCreationDisposition,
		  uint dwFlagsAndAttributes,
		  IntPtr hTemplateFile
		);
		[DllImport( "kernel32.dll", CharSet = CharSet.Ansi )]
		static extern uint CloseHandle
		(
		  uint hObject
		);
		[DllImport( "kernel32.dll", CharSet = CharSet.Ansi )]
		static extern uint ReadFile
		(
			uint hFile,
			IntPtr lpBuffer,
			uint nNumberOfBytesToRead,
			out uint lpNumberOfBytesRead,
			IntPtr lpOverlapped
		);
		[DllImport( "kernel32.dll", CharSet = CharSet.Ansi )]
		static extern uint WriteFile
		(
			uint hFile,
			IntPtr lpBuffer,
		  uint nNumberOfBytesToWrite,
		  out uint lpNumberOfBytesWritten,
		  IntPtr lpOverlapped
		);
		[DllImport( "kernel32.dll", CharSet = CharSet.Ansi )]
		static extern uint SetFilePointer
		(
		  uint hFile,
		  int lDistanceToMove,
		  IntPtr lpDistanceToMoveHigh,
		  uint dwMoveMethod
		);
		[DllImport( "kernel32.dll", CharSet = CharSet.Ansi )]
		static extern uint GetFileSize
		(
		  uint hFile,
		  IntPtr lpFileSizeHigh
		);
		uint hFile = INVALID_HANDLE_VALUE;

		public enum Mode
		{
			Create,
			Open
		}

		public override bool IsValid {
			get {
				return hFile != INVALID_HANDLE_VALUE;
			}
		}
		public override int Position {
			// Unfortunately it looks like DotNet doesn't provide a function to get the position of the file pointer.
			// So i have to use winapi to get it. This will slow things down a bit.
			get {
				if( !IsValid ) return 0;
				// Move method 1 counts from the current position, so moving by 0 just reports the
				// offset.
				return (int)SetFilePointer( hFile, 0, IntPtr.Zero, 1 );
			}
			set {
				if( !IsValid ) return;
				// Move method 0 counts from the start of the file.
				SetFilePointer( hFile, value, IntPtr.Zero, 0 );
			}
		}

		public IntPtr FileHandle {
			get {
				return new IntPtr( (int)hFile );
			}
		}
		public override int Length {
			get {
				if( !IsValid ) return 0;
				// With no high-part pointer, only the low 32 bits of the size come back.
				return (int)GetFileSize( hFile, IntPtr.Zero );
			}
		}
		public ZipUtil_File( string filepath, Mode mode )
		{
			uint access = 0;
			uint disp = 0;
			uint share = 0;
			// Create asks for write access and always creates, truncating any existing file, with
			// no sharing. Open asks for read access on an existing file and lets others read it.
			// 128 is the normal file attribute.
			if( mode == Mode.Create ) {
				access = 0x40000000;
				disp = 2;
			} else {
				access = 0x80000000;
				disp = 3;
				share = 0x1;
			}
			hFile = CreateFile( filepath, access, share, IntPtr.Zero, disp, 128, IntPtr.Zero );
		}

		public override void Close()
		{
			if( IsValid ) {
				CloseHandle( hFile );
				hFile = INVALID_HANDLE_VALUE;
			}
		}

		public override int Write( IntPtr ptr, int bytes )
		{
			if( !IsValid ) return 0;
			uint r;
			WriteFile( hFile, ptr, (uint)bytes, out r, IntPtr.Zero );
			return (int)r;
		}

		public override int Read( IntPtr ptr, int bytes )
		{
			if( !IsValid ) return 0;
			uint r;
			ReadFile( hFile, ptr, (uint)bytes, out r, IntPtr.Zero );
			return (int)r;
		}
	}
}
