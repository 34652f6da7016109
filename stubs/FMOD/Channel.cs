// Stand-in for the outside FMOD audio engine (its managed wrapper and native library), which
// can't be had here. A channel keeps the state the code sets (pause, volume, pitch, 3D position,
// DSPs) and a play position that runs with the clock: it plays until stop() or until its sound's
// length has passed (never for a looping sound); paused time does not count.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace FMOD
{
	public class Channel
	{
		internal readonly System Owner;
		internal readonly Sound CurrentSound;
		internal readonly int Index;
		internal double DeliveredBytes;

		readonly Stopwatch clock = Stopwatch.StartNew();
		double lastClockMs;
		double positionMs;
		bool stopped;
		bool paused;
		MODE mode;
		float volume = 1.0f;
		float pitch = 1.0f;
		VECTOR position3D, velocity3D, altPanPosition3D;
		float minDistance = 1.0f, maxDistance = 10000.0f;
		readonly float[] reverbWet = new float[ 4 ];
		readonly List<DSP> dsps = new List<DSP>();

		internal Channel( System owner, Sound sound, int index, bool startPaused )
		{
			Owner = owner;
			CurrentSound = sound;
			Index = index;
			paused = startPaused;
			sound.getMode( out mode );
		}

		uint LengthMs
		{
			get {
				Sound.State s = CurrentSound.GetState();
				return s != null ? s.LengthMs : 0;
			}
		}

		bool Looping
		{
			get { return ( mode & MODE.LOOP_NORMAL ) != 0; }
		}

		/// <summary>
		/// Moves the play position on by the time passed since the last call (scaled by pitch)
		/// and stops the channel at the end of a one-shot sound or when its sound was released.
		/// </summary>
		internal void Advance()
		{
			double now = clock.Elapsed.TotalMilliseconds;
			double elapsed = now - lastClockMs;
			lastClockMs = now;
			if ( stopped )
				return;
			if ( CurrentSound.GetState() == null ) {
				stopped = true;
				return;
			}
			if ( paused )
				return;
			positionMs += elapsed * Math.Max( 0.0f, pitch );
			uint length = LengthMs;
			if ( Looping ) {
				if ( length > 0 )
					positionMs %= length;
			} else if ( positionMs >= length ) {
				positionMs = length;
				stopped = true;
			}
		}

		internal bool Stopped
		{
			get {
				Advance();
				return stopped;
			}
		}

		internal double PositionMs
		{
			get {
				Advance();
				return positionMs;
			}
		}

		public RESULT stop()
		{
			Advance();
			stopped = true;
			return RESULT.OK;
		}

		public RESULT isPlaying( out bool isplaying )
		{
			Advance();
			isplaying = !stopped;
			return RESULT.OK;
		}

		public RESULT getPaused( out bool paused )
		{
			Advance();
			paused = this.paused;
			return RESULT.OK;
		}

		public RESULT setPaused( bool paused )
		{
			Advance();
			this.paused = paused;
			return RESULT.OK;
		}

		public RESULT getPosition( out uint position, TIMEUNIT postype )
		{
			Advance();
			position = ( uint )positionMs;
			return RESULT.OK;
		}

		public RESULT setPosition( uint position, TIMEUNIT postype )
		{
			Advance();
			uint length = LengthMs;
			if ( position > length )
				return RESULT.ERR_INVALID_PARAM;
			positionMs = position;
			return RESULT.OK;
		}

		public RESULT getIndex( out int index )
		{
			index = Index;
			return RESULT.OK;
		}

		public RESULT getCurrentSound( out Sound sound )
		{
			sound = new Sound( CurrentSound.getRaw() );
			return RESULT.OK;
		}

		public RESULT set3DAttributes( ref VECTOR pos, ref VECTOR vel, ref VECTOR alt_pan_pos )
		{
			position3D = pos;
			velocity3D = vel;
			altPanPosition3D = alt_pan_pos;
			return RESULT.OK;
		}

		public RESULT get3DAttributes( out VECTOR pos, out VECTOR vel, out VECTOR alt_pan_pos )
		{
			pos = position3D;
			vel = velocity3D;
			alt_pan_pos = altPanPosition3D;
			return RESULT.OK;
		}

		public RESULT setVolume( float volume )
		{
			this.volume = volume;
			return RESULT.OK;
		}

		public RESULT set3DMinMaxDistance( float mindistance, float maxdistance )
		{
			if ( mindistance < 0 || maxdistance < mindistance )
				return RESULT.ERR_INVALID_PARAM;
			minDistance = mindistance;
			maxDistance = maxdistance;
			return RESULT.OK;
		}

		public RESULT getMode( out MODE mode )
		{
			mode = this.mode;
			return RESULT.OK;
		}

		public RESULT getPitch( out float pitch )
		{
			pitch = this.pitch;
			return RESULT.OK;
		}

		public RESULT setPitch( float pitch )
		{
			Advance();
			this.pitch = pitch;
			return RESULT.OK;
		}

		public RESULT setReverbProperties( int instance, float wet )
		{
			if ( instance < 0 || instance >= reverbWet.Length )
				return RESULT.ERR_INVALID_PARAM;
			reverbWet[ instance ] = wet;
			return RESULT.OK;
		}

		public RESULT addDSP( int index, DSP dsp )
		{
			if ( dsp == null )
				return RESULT.ERR_INVALID_PARAM;
			dsps.Remove( dsp );
			dsps.Insert( Math.Max( 0, Math.Min( index, dsps.Count ) ), dsp );
			return RESULT.OK;
		}

		public RESULT removeDSP( DSP dsp )
		{
			return dsps.Remove( dsp ) ? RESULT.OK : RESULT.ERR_INVALID_PARAM;
		}
	}
}
