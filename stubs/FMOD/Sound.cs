// Stand-in for the outside FMOD audio engine (its managed wrapper and native library), which
// can't be had here. A sound is a fake native handle; its state (mode, length, stream source)
// lives in a table keyed by that handle, so a wrapper made from the raw handle sees the same
// sound, as with the real wrapper. No audio is decoded or played.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FMOD
{
	public class Sound
	{
		/// <summary>
		/// What the stand-in knows about one created sound.
		/// </summary>
		internal class State
		{
			public MODE Mode;
			public uint LengthMs;
			public IntPtr UserData;
			// User streams (OPENUSER with a PCM read callback) are pulled while they play.
			public SOUND_PCMREADCALLBACK PcmReadCallback;
			public uint LengthBytes;
			public uint DecodeBufferSize;
			public double BytesPerSecond;
			public IntPtr DecodeBuffer;
		}

		/// <summary>A sound whose length can't be read (compressed formats) counts as this long.</summary>
		internal const uint UnknownLengthMs = 60000;

		static readonly Dictionary<IntPtr, State> states = new Dictionary<IntPtr, State>();
		static long nextRaw = 0x10000;

		readonly IntPtr rawPtr;

		public Sound( IntPtr raw )
		{
			rawPtr = raw;
		}

		internal static Sound Create( State state )
		{
			IntPtr raw;
			lock ( states ) {
				nextRaw += 0x10;
				raw = new IntPtr( nextRaw );
				states[ raw ] = state;
			}
			return new Sound( raw );
		}

		internal State GetState()
		{
			State s;
			lock ( states ) {
				states.TryGetValue( rawPtr, out s );
			}
			return s;
		}

		public IntPtr getRaw()
		{
			return rawPtr;
		}

		public RESULT getUserData( out IntPtr userdata )
		{
			State s = GetState();
			userdata = s != null ? s.UserData : IntPtr.Zero;
			return s != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
		}

		public RESULT getMode( out MODE mode )
		{
			State s = GetState();
			mode = s != null ? s.Mode : MODE.DEFAULT;
			return s != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
		}

		public RESULT getLength( out uint length, TIMEUNIT lengthtype )
		{
			State s = GetState();
			length = s != null ? s.LengthMs : 0;
			return s != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
		}

		public RESULT release()
		{
			State s;
			lock ( states ) {
				if ( !states.TryGetValue( rawPtr, out s ) )
					return RESULT.ERR_INVALID_HANDLE;
				states.Remove( rawPtr );
			}
			if ( s.DecodeBuffer != IntPtr.Zero ) {
				Marshal.FreeHGlobal( s.DecodeBuffer );
				s.DecodeBuffer = IntPtr.Zero;
			}
			return RESULT.OK;
		}

		/// <summary>
		/// Length in milliseconds of a RIFF/WAVE image (byte rate from "fmt ", size of "data"),
		/// or 0 when the bytes are not a readable WAV.
		/// </summary>
		internal static uint WavLengthMs( byte[] data, int count )
		{
			if ( data == null || count < 12 || count > data.Length )
				return 0;
			if ( data[ 0 ] != 'R' || data[ 1 ] != 'I' || data[ 2 ] != 'F' || data[ 3 ] != 'F' ||
				data[ 8 ] != 'W' || data[ 9 ] != 'A' || data[ 10 ] != 'V' || data[ 11 ] != 'E' )
				return 0;
			uint byteRate = 0;
			long dataSize = -1;
			int pos = 12;
			while ( pos + 8 <= count ) {
				uint size = BitConverter.ToUInt32( data, pos + 4 );
				bool isFmt = data[ pos ] == 'f' && data[ pos + 1 ] == 'm' && data[ pos + 2 ] == 't' && data[ pos + 3 ] == ' ';
				bool isData = data[ pos ] == 'd' && data[ pos + 1 ] == 'a' && data[ pos + 2 ] == 't' && data[ pos + 3 ] == 'a';
				if ( isFmt && pos + 8 + 12 <= count )
					byteRate = BitConverter.ToUInt32( data, pos + 8 + 8 );
				if ( isData )
					dataSize = Math.Min( size, ( long )( count - pos - 8 ) );
				pos += 8 + ( int )Math.Min( size + ( size & 1 ), ( uint )int.MaxValue - 16 );
			}
			if ( byteRate == 0 || dataSize < 0 )
				return 0;
			return ( uint )( dataSize * 1000 / byteRate );
		}

		/// <summary>
		/// Bytes per second of headerless PCM described by exinfo (16-bit when no format is given),
		/// or 0 when channels or rate are missing.
		/// </summary>
		internal static double RawBytesPerSecond( ref CREATESOUNDEXINFO exinfo )
		{
			int bytesPerSample = exinfo.format == SOUND_FORMAT.PCM8 ? 1 : 2;
			if ( exinfo.numchannels <= 0 || exinfo.defaultfrequency <= 0 )
				return 0;
			return ( double )exinfo.numchannels * bytesPerSample * exinfo.defaultfrequency;
		}
	}
}
