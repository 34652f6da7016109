// Stand-in for the outside FMOD audio engine (its managed wrapper and native library), which
// can't be had here. The system object: every call succeeds, created sounds and channels keep
// their state (see Sound and Channel), listener and reverb settings are stored and read back.
// Nothing is heard.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace FMOD
{
	public class System
	{
		const int MaxReverbInstances = 4;
		const uint DefaultDecodeBufferSize = 4096;

		bool initialized;
		int maxChannels = 32;
		INITFLAGS initFlags;
		float dopplerScale = 1.0f, distanceFactor = 1.0f, rolloffScale = 1.0f;
		float maxWorldSize = 1000.0f;
		int numListeners = 1;
		readonly VECTOR[] listenerPos = new VECTOR[ 8 ];
		readonly VECTOR[] listenerVel = new VECTOR[ 8 ];
		readonly VECTOR[] listenerForward = new VECTOR[ 8 ];
		readonly VECTOR[] listenerUp = new VECTOR[ 8 ];
		readonly REVERB_PROPERTIES[] reverbs = new REVERB_PROPERTIES[ MaxReverbInstances ];
		readonly List<Channel> channels = new List<Channel>();
		readonly List<Geometry> geometries = new List<Geometry>();

		internal System()
		{
			for ( int i = 0; i < listenerForward.Length; i++ ) {
				listenerForward[ i ].z = 1.0f;
				listenerUp[ i ].y = 1.0f;
			}
			for ( int i = 0; i < reverbs.Length; i++ )
				reverbs[ i ] = PRESET.OFF();
		}

		public RESULT init( int maxchannels, INITFLAGS flags, IntPtr extradriverdata )
		{
			if ( maxchannels <= 0 )
				return RESULT.ERR_INVALID_PARAM;
			maxChannels = maxchannels;
			initFlags = flags;
			initialized = true;
			return RESULT.OK;
		}

		public RESULT close()
		{
			foreach ( Channel c in channels )
				c.stop();
			channels.Clear();
			initialized = false;
			return RESULT.OK;
		}

		public RESULT release()
		{
			close();
			foreach ( Geometry g in geometries )
				g.release();
			geometries.Clear();
			return RESULT.OK;
		}

		/// <summary>
		/// Drops finished channels and feeds the user streams that are playing: their PCM read
		/// callback is asked for the bytes up to the play position (one decode buffer ahead).
		/// </summary>
		public RESULT update()
		{
			channels.RemoveAll( c => c.Stopped );
			foreach ( Channel c in channels.ToArray() ) {
				Sound.State s = c.CurrentSound.GetState();
				if ( s == null || s.PcmReadCallback == null || s.DecodeBufferSize == 0 )
					continue;
				double due = Math.Min( s.LengthBytes, c.PositionMs * s.BytesPerSecond / 1000.0 + s.DecodeBufferSize );
				while ( c.DeliveredBytes < due ) {
					uint chunk = ( uint )Math.Min( s.DecodeBufferSize, s.LengthBytes - c.DeliveredBytes );
					if ( chunk == 0 )
						break;
					if ( s.DecodeBuffer == IntPtr.Zero )
						s.DecodeBuffer = Marshal.AllocHGlobal( ( int )s.DecodeBufferSize );
					RESULT r = s.PcmReadCallback( c.CurrentSound.getRaw(), s.DecodeBuffer, chunk );
					c.DeliveredBytes += chunk;
					if ( r != RESULT.OK )
						break;
				}
			}
			return RESULT.OK;
		}

		public RESULT set3DSettings( float dopplerscale, float distancefactor, float rolloffscale )
		{
			if ( dopplerscale < 0 || distancefactor <= 0 || rolloffscale < 0 )
				return RESULT.ERR_INVALID_PARAM;
			dopplerScale = dopplerscale;
			distanceFactor = distancefactor;
			rolloffScale = rolloffscale;
			return RESULT.OK;
		}

		public RESULT set3DNumListeners( int numlisteners )
		{
			if ( numlisteners < 1 || numlisteners > listenerPos.Length )
				return RESULT.ERR_INVALID_PARAM;
			numListeners = numlisteners;
			return RESULT.OK;
		}

		public RESULT get3DListenerAttributes( int listener, out VECTOR pos, out VECTOR vel, out VECTOR forward, out VECTOR up )
		{
			if ( listener < 0 || listener >= numListeners ) {
				pos = vel = forward = up = new VECTOR();
				return RESULT.ERR_INVALID_PARAM;
			}
			pos = listenerPos[ listener ];
			vel = listenerVel[ listener ];
			forward = listenerForward[ listener ];
			up = listenerUp[ listener ];
			return RESULT.OK;
		}

		public RESULT set3DListenerAttributes( int listener, ref VECTOR pos, ref VECTOR vel, ref VECTOR forward, ref VECTOR up )
		{
			if ( listener < 0 || listener >= numListeners )
				return RESULT.ERR_INVALID_PARAM;
			listenerPos[ listener ] = pos;
			listenerVel[ listener ] = vel;
			listenerForward[ listener ] = forward;
			listenerUp[ listener ] = up;
			return RESULT.OK;
		}

		public RESULT getReverbProperties( int instance, out REVERB_PROPERTIES prop )
		{
			if ( instance < 0 || instance >= MaxReverbInstances ) {
				prop = PRESET.OFF();
				return RESULT.ERR_INVALID_PARAM;
			}
			prop = reverbs[ instance ];
			return RESULT.OK;
		}

		public RESULT setReverbProperties( int instance, ref REVERB_PROPERTIES prop )
		{
			if ( instance < 0 || instance >= MaxReverbInstances )
				return RESULT.ERR_INVALID_PARAM;
			reverbs[ instance ] = prop;
			return RESULT.OK;
		}

		public RESULT setGeometrySettings( float maxworldsize )
		{
			if ( maxworldsize < 0 )
				return RESULT.ERR_INVALID_PARAM;
			maxWorldSize = maxworldsize;
			return RESULT.OK;
		}

		public RESULT createGeometry( int maxpolygons, int maxvertices, out Geometry geometry )
		{
			geometry = new Geometry( maxpolygons, maxvertices );
			geometries.RemoveAll( g => g.Released );
			geometries.Add( geometry );
			return RESULT.OK;
		}

		public RESULT createDSPByType( DSP_TYPE type, out DSP dsp )
		{
			dsp = new DSP( type );
			return RESULT.OK;
		}

		/// <summary>
		/// Makes a sound from a memory image (OPENMEMORY) or headerless PCM (OPENRAW, described by
		/// exinfo). A WAV image gets its real length; a format that can't be read counts as
		/// <see cref="Sound.UnknownLengthMs"/> long.
		/// </summary>
		public RESULT createSound( byte[] data, MODE mode, ref CREATESOUNDEXINFO exinfo, out Sound sound )
		{
			sound = null;
			if ( !initialized )
				return RESULT.ERR_NOTREADY;
			if ( data == null )
				return RESULT.ERR_INVALID_PARAM;
			int count = exinfo.length > 0 && exinfo.length <= data.Length ? ( int )exinfo.length : data.Length;
			Sound.State state = new Sound.State();
			state.Mode = mode;
			state.UserData = exinfo.userdata;
			if ( ( mode & MODE.OPENRAW ) != 0 ) {
				double bps = Sound.RawBytesPerSecond( ref exinfo );
				if ( bps <= 0 )
					return RESULT.ERR_FORMAT;
				state.LengthMs = ( uint )( count * 1000.0 / bps );
			} else {
				uint wav = Sound.WavLengthMs( data, count );
				state.LengthMs = wav > 0 ? wav : Sound.UnknownLengthMs;
			}
			sound = Sound.Create( state );
			return RESULT.OK;
		}

		/// <summary>
		/// Makes a stream. With OPENUSER and no name it is built from exinfo (length in bytes,
		/// channels, rate, format) and filled through exinfo.pcmreadcallback while it plays (see
		/// <see cref="update"/>); with a name the file is read like a memory image.
		/// </summary>
		public RESULT createStream( string name_or_data, MODE mode, ref CREATESOUNDEXINFO exinfo, out Sound sound )
		{
			sound = null;
			if ( !initialized )
				return RESULT.ERR_NOTREADY;
			if ( ( mode & MODE.OPENUSER ) != 0 ) {
				double bps = Sound.RawBytesPerSecond( ref exinfo );
				if ( bps <= 0 )
					return RESULT.ERR_FORMAT;
				Sound.State state = new Sound.State();
				state.Mode = mode;
				state.UserData = exinfo.userdata;
				state.LengthBytes = exinfo.length;
				state.BytesPerSecond = bps;
				state.LengthMs = ( uint )( exinfo.length * 1000.0 / bps );
				state.PcmReadCallback = exinfo.pcmreadcallback;
				state.DecodeBufferSize = exinfo.decodebuffersize > 0 ? exinfo.decodebuffersize : DefaultDecodeBufferSize;
				sound = Sound.Create( state );
				return RESULT.OK;
			}
			if ( name_or_data == null || !File.Exists( name_or_data ) )
				return RESULT.ERR_INVALID_PARAM;
			return createSound( File.ReadAllBytes( name_or_data ), mode, ref exinfo, out sound );
		}

		/// <summary>
		/// Starts a channel on the sound (paused if asked). The channel gets the lowest index that
		/// no playing channel holds.
		/// </summary>
		public RESULT playSound( Sound sound, ChannelGroup channelgroup, bool paused, out Channel channel )
		{
			channel = null;
			if ( !initialized )
				return RESULT.ERR_NOTREADY;
			if ( sound == null || sound.GetState() == null )
				return RESULT.ERR_INVALID_HANDLE;
			channels.RemoveAll( c => c.Stopped );
			int index = 0;
			while ( channels.Exists( c => c.Index == index ) )
				index++;
			channel = new Channel( this, sound, index, paused );
			channels.Add( channel );
			return RESULT.OK;
		}
	}
}
