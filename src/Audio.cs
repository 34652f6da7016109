/*
 * Wraps one FMOD system in a static facade that loads sounds from resource files or memory, plays
 * them on tracked channels and sequences background music. Loaded sounds are cached in a shared
 * list keyed by name, dimension mode and looping, and each channel from PlaySound is added to a
 * shared channel list that Update prunes once the channel stops. Process is meant to run each
 * frame: it advances the music playlist, pushes the camera as the 3D listener, steps any timed
 * reverb blend, then calls Update. Init creates the system after tearing down any previous one,
 * and many calls use fmod without a null check, so Init must succeed first. Level surfaces can be
 * loaded as FMOD occlusion geometry, with per-material occlusion values read from a materials
 * database.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using FMOD;
namespace Valvilio
{
	public static class Audio
	{
		/// <summary>
		/// _2D plays without position; _3DPositional creates a 3D sound with linear rolloff;
		/// _3DRelative also adds head-relative mode, and PlaySound pins such channels at the origin
		/// with a 0 to 1 distance range.
		/// </summary>
		public enum DimensionMode
		{
			_2D = 0,
			_3DPositional = 1,
			_3DRelative = 2,
		}

		#region Variables & Constants

		/// <summary>
		/// When false, PlaySound on an FMOD sound and both song starters return null without
		/// playing anything.
		/// </summary>
		public static bool AllowSound = true;
		static double _MasterVolume = 1.0;
		/// <summary>
		/// The setter only acts on a real change, then pushes the new value to every tracked
		/// channel; each channel multiplies its own clamped volume by it, so channel volume 0.5
		/// with master 0.8 sends 0.4 to FMOD.
		/// </summary>
		public static double MasterVolume
		{
			get
			{
				return _MasterVolume;
			}
			set {
				if ( _MasterVolume != value ) {
					_MasterVolume = value;
					foreach( Channel c in Channels ) {
						c.UpdateMasterVolume();
					}
				}
			}
		}
		/// <summary>
		/// Null until Init succeeds and again after Shutdown; every FMOD object in this class is
		/// created through it.
		/// </summary>
		public static FMOD.System fmod = null;

		/// <summary>
		/// Every sound built by the buffer overload of GetSound is added here and stays until
		/// CleanupSound removes it; lookups by name and Channel.Sound both search this list.
		/// </summary>
		static List<Sound> Sounds = new List<Sound>();
		/// <summary>
		/// Filled by the FMOD-sound overload of PlaySound; entries leave through Update when they
		/// stop, ForgetChannel or StopAllSounds.
		/// </summary>
		static List<Channel> Channels = new List<Channel>();

		/// <summary>
		/// A fresh list is built on each read, so callers can change it without affecting later
		/// reads; entries are upper-case with a leading dot.
		/// </summary>
		public static List<string> AcceptableAudioExtensions {
			get {
				return new List<string>( new string[] { ".WAV", ".MP3" } );
			}
		}
		/// <summary>
		/// Normalizes before the lookup: "mp3", ".Mp3" and ".MP3" all become ".MP3" and match; null
		/// or empty input returns false.
		/// </summary>
		public static bool IsAcceptableExtension( string ext )
		{
			if ( string.IsNullOrEmpty( ext ) )
				return false;
			if ( ext[ 0 ] != '.' )
				ext = "." + ext;
			ext = ext.ToUpperInvariant();
			return AcceptableAudioExtensions.Contains( ext );
		}
		#endregion
		#region Reverb interpolation

		/// <summary>
		/// Each of the twelve listed fields goes through MathLib.InterpolateLinear with the same t,
		/// converted to float; fields not listed keep the values of a fresh struct.
		/// </summary>
		public static FMOD.REVERB_PROPERTIES InterpolateReverb( FMOD.REVERB_PROPERTIES a, FMOD.REVERB_PROPERTIES b, double _t )
		{
			FMOD.REVERB_PROPERTIES ret;
			ret = new FMOD.REVERB_PROPERTIES();
			float t = (float)_t;

			ret.DecayTime = MathLib.InterpolateLinear( a.DecayTime, b.DecayTime, t );
			ret.EarlyDelay = MathLib.InterpolateLinear( a.EarlyDelay, b.EarlyDelay, t );
			ret.LateDelay = MathLib.InterpolateLinear( a.LateDelay, b.LateDelay, t );
			ret.HFReference = MathLib.InterpolateLinear( a.HFReference, b.HFReference, t );
			ret.HFDecayRatio = MathLib.InterpolateLinear( a.HFDecayRatio, b.HFDecayRatio, t );
			ret.Diffusion = MathLib.InterpolateLinear( a.Diffusion, b.Diffusion, t );
			ret.Density = MathLib.InterpolateLinear( a.Density, b.Density, t );
			ret.LowShelfFrequency = MathLib.InterpolateLinear( a.LowShelfFrequency, b.LowShelfFrequency, t );
			ret.LowShelfGain = MathLib.InterpolateLinear( a.LowShelfGain, b.LowShelfGain, t );
			ret.HighCut = MathLib.InterpolateLinear( a.HighCut, b.HighCut, t );
			ret.EarlyLateMix = MathLib.InterpolateLinear( a.EarlyLateMix, b.EarlyLateMix, t );
			ret.WetLevel = MathLib.InterpolateLinear( a.WetLevel, b.WetLevel, t );

			return ret;
		}

		/// <summary>
		/// Exact float comparison of the same twelve fields that InterpolateReverb blends; a
		/// difference in any one returns false.
		/// </summary>
		public static bool ReverbEquals( FMOD.REVERB_PROPERTIES a, FMOD.REVERB_PROPERTIES b )
		{
			if (
				a.DecayTime != b.DecayTime ||
				a.EarlyDelay != b.EarlyDelay ||
				a.LateDelay != b.LateDelay ||
				a.HFReference != b.HFReference ||
				a.HFDecayRatio != b.HFDecayRatio ||
				a.Diffusion != b.Diffusion ||
				a.Density != b.Density ||
				a.LowShelfFrequency != b.LowShelfFrequency ||
				a.LowShelfGain != b.LowShelfGain ||
				a.HighCut != b.HighCut ||
				a.EarlyLateMix != b.EarlyLateMix ||
				a.WetLevel != b.WetLevel
				) {
				return false;
			}
			return true;
		}
		#endregion
		#region Streaming sounds

		/// <summary>
		/// Called with the byte count FMOD asks for; the returned bytes are copied straight into
		/// FMOD's buffer.
		/// </summary>
		public delegate byte[] GetStreamSamples( int maxlen );
		/// <summary>
		/// Holds the callback from the most recent CreateStream call; it is static, so every stream
		/// made here reads from that one source.
		/// </summary>
		static GetStreamSamples gss = null;

		/// <summary>
		/// The returned array's length, not datalen, decides how many bytes are copied, so the
		/// delegate must not return more than datalen bytes.
		/// </summary>
		public static FMOD.RESULT PCMReadCallback( IntPtr soundraw, IntPtr data, uint datalen )
		{
			FMOD.Sound snd = new FMOD.Sound( soundraw );
			IntPtr ptr;
			snd.getUserData( out ptr );
			byte[] newdat = gss( ( int )datalen );
			Marshal.Copy( newdat, 0, data, newdat.Length );
			return FMOD.RESULT.OK;
		}
		/// <summary>
		/// Starts the stream unpaused on the default group; the channel is not wrapped or added to
		/// Channels, so Update, MasterVolume and StopAllSounds leave it alone.
		/// </summary>
		public static FMOD.Channel PlayStream( FMOD.Sound sound )
		{
			FMOD.Channel chan;
			fmod.playSound( sound, null, false, out chan );
			return chan;
		}

		/// <summary>
		/// Held in a static field so the delegate handed to native code stays reachable for the
		/// garbage collector while FMOD may still call it.
		/// </summary>
		public static SOUND_PCMREADCALLBACK PCMReadCallbackDelegate = new SOUND_PCMREADCALLBACK( PCMReadCallback );
		/// <summary>
		/// Creates a user-opened PCM stream whose total length follows from duration; FMOD then
		/// pulls samples through PCMReadCallback, which forwards each request to callback.
		/// </summary>
		public static FMOD.Sound CreateStream( GetStreamSamples callback, double duration, double fps, int buflen, int numChannels, int bitDepth, int rate )
		{
			gss = callback;
			FMOD.RESULT result;

			FMOD.Sound snd;

			FMOD.CREATESOUNDEXINFO exinfo;
			exinfo = new FMOD.CREATESOUNDEXINFO();

			exinfo.cbsize = Marshal.SizeOf( typeof( FMOD.CREATESOUNDEXINFO ) );

			// bitDepth/8 is used as the bytes per sample here. Example: 2 channels, bitDepth 16,
			// 44100 Hz gives 2 * 2 * 44100 = 176400.
			int bytesPerSecond = numChannels * (bitDepth/8) * rate;
			int bytesPerFrame = ( int )Math.Ceiling( bytesPerSecond / fps );

			// The total stream length in bytes is rounded up. Example: 176400 bytes/s over 2.5 s
			// gives 441000.
			exinfo.length = ( uint )Math.Ceiling( bytesPerSecond * duration );
			exinfo.fileoffset = 0;
			exinfo.numchannels = numChannels;
			exinfo.defaultfrequency = rate;
			// Only 8 and 16 bit depths map to a PCM format; other depths set NONE.
			switch ( bitDepth ) {
				case 8: exinfo.format = FMOD.SOUND_FORMAT.PCM8; break;
				case 16: exinfo.format = FMOD.SOUND_FORMAT.PCM16; break;
				default: exinfo.format = FMOD.SOUND_FORMAT.NONE; break;
			}
			// buflen goes to FMOD as the decode buffer size for the stream.
			exinfo.decodebuffersize = ( uint )buflen;
			exinfo.initialsubsound = 0;
			exinfo.numsubsounds = 0;
			exinfo.inclusionlist = IntPtr.Zero;
			exinfo.inclusionlistnum = 0;
			exinfo.pcmreadcallback = PCMReadCallbackDelegate;
			exinfo.pcmsetposcallback = null;
			exinfo.nonblockcallback = null;
			exinfo.dlsname = IntPtr.Zero;
			exinfo.encryptionkey = IntPtr.Zero;
			exinfo.maxpolyphony = 0;
			exinfo.userdata = IntPtr.Zero;
			exinfo.fileuseropen = null;
			exinfo.fileuserclose = null;
			exinfo.fileuserread = null;
			exinfo.fileuserseek = null;
			exinfo.fileuserasyncread = null;
			exinfo.fileuserasynccancel = null;
			exinfo.fileuserdata = IntPtr.Zero;
			exinfo.filebuffersize = 0;
			exinfo.channelorder = FMOD.CHANNELORDER.DEFAULT;
			exinfo.channelmask = 0;
			exinfo.initialsoundgroup = IntPtr.Zero;
			exinfo.initialseekposition = 0;
			exinfo.initialseekpostype = default( FMOD.TIMEUNIT );
			exinfo.ignoresetfilesystem = 0;
			exinfo.audioqueuepolicy = 0;
			exinfo.minmidigranularity = 0;
			exinfo.nonblockthreadid = 0;
			exinfo.fsbguid = IntPtr.Zero;

			// A null name with OPENUSER means the data comes from the read callback rather than a
			// file; on failure the error is logged and null returned.
			result = fmod.createStream( ( string )null, FMOD.MODE._2D | FMOD.MODE.CREATESTREAM | FMOD.MODE.OPENUSER, ref exinfo, out snd );
			if ( result != FMOD.RESULT.OK || snd == null ) {
				Log.Error( "Failed to create sound: " + result );
				return null;
			}
			return snd;
		}

		/// <summary>
		/// Wraps headerless PCM bytes already in memory as a non-looping 2D sample; the result is
		/// neither wrapped in a Sound nor added to the cache.
		/// </summary>
		public static FMOD.Sound GetRawSound( byte[] buf, int channels, int bitDepth, int rate )
		{
			FMOD.RESULT result;

			FMOD.Sound snd;

			FMOD.CREATESOUNDEXINFO exinfo;
			exinfo = new FMOD.CREATESOUNDEXINFO();

			exinfo.cbsize = Marshal.SizeOf( typeof( FMOD.CREATESOUNDEXINFO ) );
			exinfo.length = ( uint )buf.Length;
			exinfo.fileoffset = 0;
			exinfo.numchannels = channels;
			exinfo.defaultfrequency = rate;
			switch ( bitDepth ) {
				case 8: exinfo.format = FMOD.SOUND_FORMAT.PCM8; break;
				case 16: exinfo.format = FMOD.SOUND_FORMAT.PCM16; break;
				default: exinfo.format = FMOD.SOUND_FORMAT.NONE; break;
			}
			exinfo.decodebuffersize = 0;
			exinfo.initialsubsound = 0;
			exinfo.numsubsounds = 0;
			exinfo.inclusionlist = IntPtr.Zero;
			exinfo.inclusionlistnum = 0;
			exinfo.pcmreadcallback = null;
			exinfo.pcmsetposcallback = null;
			exinfo.nonblockcallback = null;
			exinfo.dlsname = IntPtr.Zero;
			exinfo.encryptionkey = IntPtr.Zero;
			exinfo.maxpolyphony = 0;
			exinfo.userdata = IntPtr.Zero;
			exinfo.fileuseropen = null;
			exinfo.fileuserclose = null;
			exinfo.fileuserread = null;
			exinfo.fileuserseek = null;
			exinfo.fileuserasyncread = null;
			exinfo.fileuserasynccancel = null;
			exinfo.fileuserdata = IntPtr.Zero;
			exinfo.filebuffersize = 0;
			exinfo.channelorder = FMOD.CHANNELORDER.DEFAULT;
			exinfo.channelmask = 0;
			exinfo.initialsoundgroup = IntPtr.Zero;
			exinfo.initialseekposition = 0;
			exinfo.initialseekpostype = default( FMOD.TIMEUNIT );
			exinfo.ignoresetfilesystem = 0;
			exinfo.audioqueuepolicy = 0;
			exinfo.minmidigranularity = 0;
			exinfo.nonblockthreadid = 0;
			exinfo.fsbguid = IntPtr.Zero;

			// OPENRAW makes FMOD read buf as raw PCM, using the channel count, rate and format set
			// above instead of a file header.
			FMOD.MODE mode = FMOD.MODE.LOOP_OFF | FMOD.MODE._2D | FMOD.MODE.CREATESAMPLE | FMOD.MODE.OPENMEMORY | FMOD.MODE.OPENRAW;

			result = fmod.createSound( buf, mode, ref exinfo, out snd );
			if ( result != FMOD.RESULT.OK || snd == null ) {
				Log.Error( "Failed to create sound: " + result );
				return null;
			}
			return snd;
		}
		#endregion
		#region Loading sounds

		/// <summary>
		/// Decodes an encoded audio file held in memory; channels, rate and format are left zero or
		/// NONE so FMOD reads them from the data. No cache lookup happens here, so each call adds a
		/// new entry to Sounds.
		/// </summary>
		public static Sound GetSound( string name, byte[] buf, DimensionMode is3d, bool looping )
		{
			FMOD.RESULT result;

			FMOD.Sound snd;

			FMOD.CREATESOUNDEXINFO exinfo;
			exinfo = new FMOD.CREATESOUNDEXINFO();

			exinfo.cbsize = Marshal.SizeOf( typeof( FMOD.CREATESOUNDEXINFO ) );
			exinfo.length = ( uint )buf.Length;
			exinfo.fileoffset = 0;
			exinfo.numchannels = 0;
			exinfo.defaultfrequency = 0;
			exinfo.format = FMOD.SOUND_FORMAT.NONE;
			exinfo.decodebuffersize = 0;
			exinfo.initialsubsound = 0;
			exinfo.numsubsounds = 0;
			exinfo.inclusionlist = IntPtr.Zero;
			exinfo.inclusionlistnum = 0;
			exinfo.pcmreadcallback = null;
			exinfo.pcmsetposcallback = null;
			exinfo.nonblockcallback = null;
			exinfo.dlsname = IntPtr.Zero;
			exinfo.encryptionkey = IntPtr.Zero;
			exinfo.maxpolyphony = 0;
			exinfo.userdata = IntPtr.Zero;
			exinfo.fileuseropen = null;
			exinfo.fileuserclose = null;
			exinfo.fileuserread = null;
			exinfo.fileuserseek = null;
			exinfo.fileuserasyncread = null;
			exinfo.fileuserasynccancel = null;
			exinfo.fileuserdata = IntPtr.Zero;
			exinfo.filebuffersize = 0;
			exinfo.channelorder = FMOD.CHANNELORDER.DEFAULT;
			exinfo.channelmask = 0;
			exinfo.initialsoundgroup = IntPtr.Zero;
			exinfo.initialseekposition = 0;
			exinfo.initialseekpostype = default( FMOD.TIMEUNIT );
			exinfo.ignoresetfilesystem = 0;
			exinfo.audioqueuepolicy = 0;
			exinfo.minmidigranularity = 0;
			exinfo.nonblockthreadid = 0;
			exinfo.fsbguid = IntPtr.Zero;

			// For example, _3DRelative with looping gives CREATESAMPLE, LOOP_NORMAL,
			// _3D_HEADRELATIVE, _3D, _3D_LINEARROLLOFF and OPENMEMORY; _3DPositional puts DEFAULT
			// where head-relative would go, and _2D adds only _2D.
			FMOD.MODE mode
				=
				   FMOD.MODE.CREATESAMPLE
				| ( looping ? FMOD.MODE.LOOP_NORMAL : FMOD.MODE.LOOP_OFF )
				| ( is3d != DimensionMode._2D
					? ( is3d == DimensionMode._3DRelative ? FMOD.MODE._3D_HEADRELATIVE : FMOD.MODE.DEFAULT ) | FMOD.MODE._3D | FMOD.MODE._3D_LINEARROLLOFF
					: FMOD.MODE._2D )
				| FMOD.MODE.OPENMEMORY
			;

			result = fmod.createSound( buf, mode, ref exinfo, out snd );
			if ( result != FMOD.RESULT.OK || snd == null ) {
				Log.Error( "Failed to create sound: " + result );
				return null;
			}
			Sound sound = new Sound();
			sound.Name = name;
			sound.Is3D = is3d;
			sound.Looping = looping;
			sound.sound = snd;
			Sounds.Add( sound );
			return sound;
		}

		/// <summary>
		/// Loads a sound file by name from the resources
		/// </summary>
		public static Sound GetSound( string name, DimensionMode is3d, bool looping = false )
		{
			// Reducing to a lower-case file name makes "Sounds/Foo.WAV" and "foo.wav" share one
			// cache entry and one resource lookup.
			name = Path.GetFileName( name );
			name = name.ToLower();
			// A name made only of '+' characters returns null.
			if ( name.IndexOf( '+' ) != -1 ) {
				bool foundnonplus = false;
				foreach ( char c in name ) {
					if ( c != '+' ) {
						foundnonplus = true;
						break;
					}
				}
				if ( !foundnonplus )
					return null;
			}
			// An empty name or "0" means no sound, as does a missing FMOD system.
			if ( string.IsNullOrEmpty( name ) || name == "0" ) {
				return null;
			}
			if ( fmod == null )
				return null;
			// A cache hit needs name, mode and looping to match, so one file can be cached up to
			// six times (three modes by two looping states).
			foreach ( Sound sound in Sounds ) {
				if ( sound.Name.Equals( name, StringComparison.InvariantCultureIgnoreCase ) &&
					sound.Is3D == is3d &&
					sound.Looping == looping
					) {
					return sound;
				}
			}
			Stream strm = null;
			if ( strm == null ) {
				strm = Resource.GetFile( name );
				if ( strm == null || strm.Length == 0 ) {
					// Each missing name is logged once per run; later misses return null quietly.
					if ( !alreadyGripedAboutSounds.Contains( name ) ) {
						alreadyGripedAboutSounds.Add( name );
						Log.Error( "Could not play " + name + ", file not found" );
					}
					return null;
				}
			}
			// The whole stream is read in one Read call and closed before decoding.
			byte[] buf = new byte[ strm.Length ];
			strm.Read( buf, 0, ( int )strm.Length );
			strm.Close();
			strm.Dispose();
			return GetSound( name, buf, is3d, looping );
		}
		/// <summary>
		/// Names already reported as missing, checked before logging.
		/// </summary>
		static List<string> alreadyGripedAboutSounds = new List<string>();
		#endregion

		#region Playing songs
		/// <summary>
		/// The channel of the current music track; Process starts the next track once it stops
		/// playing.
		/// </summary>
		public static Channel Song = null;

		static List<int> FailedTracks = new List<int>();

		/// <summary>
		/// The later of this and lastsongnamerequest decides whether the numbered or the named
		/// playlist is active.
		/// </summary>
		static DateTime lastsongrequest = new DateTime();
		/// <summary>
		/// Numbered playlist: Process increments cursong after each track and wraps to loopinto
		/// once it reaches endtrack.
		/// </summary>
		static int cursong = 0;
		static int endtrack = 0;
		static int loopinto = 0;

		/// <summary>
		/// Named playlist; songnameint counts how many times Process has advanced it, up to one.
		/// </summary>
		static DateTime lastsongnamerequest = new DateTime();
		static string cursongname = null;
		static string endtrackname = null;
		static string loopintoname = null;
		static int songnameint = 0;

		public static bool AllowMusic = true;
		static double _MusicVol = 0.8;
		/// <summary>
		/// Reads as 0 while AllowMusic is false; the value is applied only when PlaySong starts a
		/// track, not to one already playing.
		/// </summary>
		public static double MusicVol
		{
			get {
				if ( !AllowMusic )
					return 0;
				return _MusicVol;
			}
			set {
				_MusicVol = value;
			}
		}

		/// <summary>
		/// Clears the numbered playlist bounds; the named playlist fields are left as they were.
		/// </summary>
		public static void StopSong()
		{
			if ( Song != null ) {
				Song.Stop();
				Song = null;
			}
			endtrack = 0;
			loopinto = 0;
		}
		/// <summary>
		/// True when the name request is at least as recent as the numbered one; both start at the
		/// default DateTime, so before any request this is true.
		/// </summary>
		private static bool IsPlayingSongname {
			get {
				DateTime now = DateTime.UtcNow;
				TimeSpan trackt = now.Subtract( lastsongrequest );
				TimeSpan namet = now.Subtract( lastsongnamerequest );
				return namet.CompareTo( trackt ) <= 0;
			}
		}
		/// <summary>
		/// In numbered mode cursong is formatted with two digits, so 3 gives "Track03.ogg" and 12
		/// gives "Track12.ogg". The track starts paused and is unpaused only after MusicVol is
		/// applied.
		/// </summary>
		private static Channel PlaySong()
		{
			string track;
			if ( !IsPlayingSongname ) {
				track
					=
					   "Track"
					+ cursong.ToString( "00" )
					+ ".ogg"
				;
			} else {
				track = cursongname;
			}
			Log.Info( "Attempting to play song " + track );
			// Never looping; Process notices the end and picks the next track.
			Song = PlaySound( track, DimensionMode._2D, false, true );
			if ( Song == null ) {
				Log.Error( "Failed to play track " + track );
				return null;
			}
			Song.Volume = MusicVol;
			Song.Paused = false;
			return Song;
		}

		/// <summary>
		/// Stamping lastsongrequest makes the numbered playlist win over any earlier named request.
		/// </summary>
		public static Channel PlaySong( int starttrack, int _endtrack, int _loopinto )
		{
			StopSong();
			if ( !AllowSound )
				return null;
			if ( !AllowMusic )
				return null;
			lastsongrequest = DateTime.UtcNow;
			cursong = starttrack;
			endtrack = _endtrack;
			loopinto = _loopinto;
			return PlaySong();
		}
		/// <summary>
		/// Order of play: starttrack, then _loopinto once, then _endtrack each time a track ends.
		/// </summary>
		public static Channel PlayMusic( string starttrack, string _endtrack, string _loopinto )
		{
			StopSong();
			if ( !AllowSound )
				return null;
			if ( !AllowMusic )
				return null;
			lastsongnamerequest = DateTime.UtcNow;
			cursongname = starttrack;
			endtrackname = _endtrack;
			loopintoname = _loopinto;
			songnameint = 0;
			return PlaySong();
		}

		#endregion

		#region Playing sounds

		/// <summary>
		/// Goes through the cached GetSound, so the same file is not decoded twice for the same
		/// mode and looping.
		/// </summary>
		public static Channel PlaySound( string name, DimensionMode is3d, bool looping = false, bool paused = false, int channelID = -1 )
		{
			Sound snd = GetSound( name, is3d, looping );
			if ( snd == null )
				return null;
			return PlaySound( snd, paused, channelID );
		}
		public static Channel PlaySound( Sound sound, bool paused = false, int channelID = -1 )
		{
			if ( sound == null )
				return null;
			return PlaySound( sound.sound, sound.Is3D, sound.Looping, paused, channelID );
		}
		/// <summary>
		/// Returns null while sound is disabled or Game.IsPlayingRecording is set. The channel
		/// starts paused so position and reverb can be set before the requested paused state is
		/// applied.
		/// </summary>
		public static Channel PlaySound( FMOD.Sound sound, DimensionMode is3d, bool looping, bool paused = false, int channelID = -1 )
		{
			if ( sound == null )
				return null;
			if ( !AllowSound ||
				Game.IsPlayingRecording
				) {
				return null;
			}
			FMOD.Channel chan;
			FMOD.RESULT result = fmod.playSound( sound, null, true, out chan );
			if ( result != FMOD.RESULT.OK || chan == null ) {
				Log.Error( "Could not play sound : " + result );
				return null;
			}
			// The Channel is registered before setup, so a later failure still leaves it tracked.
			Channel channel = new Channel( looping );
			channel.channel = chan;
			Channels.Add( channel );

			// Head-relative sounds sit at the listener with a 0 to 1 distance range.
			if ( is3d == DimensionMode._3DRelative ) {
				channel.SetMinMaxDistance( 0, 1 );
				channel.SetPosition( Vec3.Zero, Vec3.Zero );
			}

			MODE mode;
			sound.getMode( out mode );
			// Wet level 1 on reverb instance 0 for sounds created in 3D mode and 0 for 2D ones, so
			// 2D sounds stay dry.
			chan.setReverbProperties(
				0,
				( mode & MODE._3D ) != 0 ? 1.0f : 0.0f
			);

			channel.Paused = paused;

			// IDs of 65535 and up are mapped to the local FMOD channel index; GetChannelById
			// translates them back.
			if ( channelID >= 65535 ) {
				MPChannelIDMap[ channelID ] = channel.ID;
			}

			return channel;
		}
		/// <summary>
		/// IDs below 65535 are compared directly with FMOD channel indexes; a high ID with no
		/// mapping is also compared as is.
		/// </summary>
		public static Channel GetChannelById( int id )
		{
			if ( id >= 65535 ) {
				int val;
				if ( MPChannelIDMap.TryGetValue( id, out val ) ) {
					id = val;
				}
			}
			foreach ( Channel chan in Channels ) {
				if ( chan.ID == id ) {
					return chan;
				}
			}
			return null;
		}
		/// <summary>
		/// Entries are overwritten when an ID is reused and are not removed by this class.
		/// </summary>
		static Dictionary<int, int> MPChannelIDMap = new Dictionary<int, int>();
		#endregion
		#region Stopping sounds

		/// <summary>
		/// Acts only on tracked channels: stops the channel, releases its FFT DSP and drops it from
		/// the list.
		/// </summary>
		public static void ForgetChannel( Channel channel )
		{
			if ( channel == null )
				return;
			if ( Channels.Contains( channel ) ) {
				if ( channel.IsPlaying )
					channel.Stop();
				channel.EnableFFT = false;
				Channels.Remove( channel );
			}
		}

		/// <summary>
		/// Keeps StartupSplash.musicchan playing; with killEnvironmentEffect the reverb jumps to
		/// the OFF preset at once, cancelling any running blend.
		/// </summary>
		public static void StopAllSounds( bool killEnvironmentEffect = true )
		{
			StopAllSounds( StartupSplash.musicchan );
			if ( killEnvironmentEffect ) {
				SetTargetEnvironment( FMOD.PRESET.OFF(), 0 );
			}
		}

		public static void StopAllSounds( Channel channelToSkip )
		{
			StopAllSounds( new Channel[] { channelToSkip } );
		}
		/// <summary>
		/// Channels are compared by reference. Removing during the loop needs the i-- so the
		/// element that slides into slot i is checked too.
		/// </summary>
		public static void StopAllSounds( IEnumerable<Channel> channelsToSkip )
		{
			for ( int i = 0; i < Channels.Count; i++ ) {
				bool foundChannel = false;
				foreach ( Channel chan in channelsToSkip ) {
					if ( chan == Channels[ i ] ) {
						foundChannel = true;
						break;
					}
				}
				if ( !foundChannel ) {
					if ( Channels[ i ].IsPlaying )
						Channels[ i ].Stop();
					Channels[ i ].EnableFFT = false;
					Channels.RemoveAt( i );
					i--;
				}
			}
		}

		#endregion

		#region Reverb environment

		/// <summary>
		/// Blend state: startReverb is where the blend began, targetReverb is non-null only while
		/// one runs, targetReverbTime counts elapsed seconds out of targetReverbTransitionLen, and
		/// lastReverb is the value last sent to FMOD.
		/// </summary>
		static REVERB_PROPERTIES startReverb = FMOD.PRESET.OFF();
		static REVERB_PROPERTIES? targetReverb = null;
		static double targetReverbTime = 0;
		static double targetReverbTransitionLen = 0;
		static REVERB_PROPERTIES lastReverb = FMOD.PRESET.OFF();

		/// <summary>
		/// A time of zero or less cancels any blend and applies reverb at once; otherwise a blend
		/// starts from FMOD's current instance-0 reverb and Process steps it.
		/// </summary>
		public static void SetTargetEnvironment( FMOD.REVERB_PROPERTIES reverb, double time = 0 )
		{
			if ( fmod == null )
				return;
			if ( time <= 0 ) {
				ClearTargetEnvironment( false );
				SetEnvironment( reverb );
				return;
			}
			// Repeating the same target and length leaves progress alone, so calling this every
			// frame still lets the blend finish.
			if ( targetReverb.HasValue && time == targetReverbTransitionLen && ReverbEquals( reverb, targetReverb.Value ) ) {
				// already going there, we dont need to totally restart it
				return;
			}
			FMOD.REVERB_PROPERTIES current;
			fmod.getReverbProperties( 0, out current );
			// Skips only when no blend is running and FMOD already holds this reverb.
			if ( !targetReverb.HasValue && ReverbEquals( current, reverb ) ) {
				// already there, dont need to worry about anything else
				return;
			}
			startReverb = current;
			targetReverb = reverb;
			targetReverbTime = 0;
			targetReverbTransitionLen = time;
		}
		/// <summary>
		/// Stops the target environment 
		/// </summary>
		/// <param name="jumpThereNow">If true, will jump to the new environment instantly.</param>
		public static void ClearTargetEnvironment( bool jumpThereNow )
		{
			if ( !targetReverb.HasValue )
				return;
			if ( jumpThereNow ) {
				SetEnvironment( targetReverb.Value );
			}
			targetReverb = null;
			targetReverbTime = 0;
		}

		/// <summary>
		/// Skips the FMOD call when the value equals the last one sent; lastReverb only tracks
		/// values sent through here.
		/// </summary>
		private static void SetEnvironment( FMOD.REVERB_PROPERTIES reverb )
		{
			if (
				reverb.DecayTime == lastReverb.DecayTime &&
				reverb.EarlyDelay == lastReverb.EarlyDelay &&
				reverb.LateDelay == lastReverb.LateDelay &&
				reverb.HFReference == lastReverb.HFReference &&
				reverb.HFDecayRatio == lastReverb.HFDecayRatio &&
				reverb.Diffusion == lastReverb.Diffusion &&
				reverb.Density == lastReverb.Density &&
				reverb.LowShelfFrequency == lastReverb.LowShelfFrequency &&
				reverb.LowShelfGain == lastReverb.LowShelfGain &&
				reverb.HighCut == lastReverb.HighCut &&
				reverb.EarlyLateMix == lastReverb.EarlyLateMix &&
				reverb.WetLevel == lastReverb.WetLevel
			) {
				// no point in changing
				return;
			}
			lastReverb = reverb;
			fmod.setReverbProperties( 0, ref reverb );
		}
		#endregion
		#region Main processes

		public static void Process(
			double dt,
			double truedt,
			Vec3 camPos,
			Vec3 camVel,
			Vec3 camUp,
			Vec3 camLook
		)
		{
			// Numbered example: PlaySong(1, 4, 2) plays 1, 2, 3; ending 3 makes cursong 4, which
			// reaches endtrack and wraps to 2, so 2 and 3 then repeat.
			if ( Song != null && !Song.IsPlaying ) {
				if ( !IsPlayingSongname ) {
					cursong++;
					if ( cursong >= endtrack ) {
						cursong = loopinto;
					}
				} else {
					// First track end switches to loopintoname and bumps the counter; every later
					// end plays endtrackname again.
					switch ( songnameint ) {
						case 0:
							cursongname = loopintoname;
							songnameint++;
							break;
						case 1:
							cursongname = endtrackname;
							break;
					}
				}

				// If the next track fails, Song becomes null and the playlist stops until a new
				// request.
				PlaySong();
			}
			VECTOR pos;
			pos = new VECTOR();
			pos.x = ( float )camPos.x;
			pos.y = ( float )camPos.y;
			pos.z = ( float )camPos.z;
			VECTOR vel;
			vel = new VECTOR();
			// With doppler off the listener velocity is zero, so FMOD applies no doppler shift
			// from camera motion.
			if ( Program.MainForm.audioDoppler.Checked ) {
				vel.x = ( float )camVel.x;
				vel.y = ( float )camVel.y;
				vel.z = ( float )camVel.z;
			} else {
				vel.x = 0;
				vel.y = 0;
				vel.z = 0;
			}

			VECTOR forward;
			forward = new VECTOR();
			forward.x = ( float )camLook.x;
			forward.y = ( float )camLook.y;
			forward.z = ( float )camLook.z;
			VECTOR up;
			up = new VECTOR();
			up.x = ( float )camUp.x;
			up.y = ( float )camUp.y;
			up.z = ( float )camUp.z;
			fmod.set3DListenerAttributes( 0, ref pos, ref vel, ref forward, ref up );

			// Progress is elapsed over length: a 2 s blend after 0.5 s passes 0.25; once elapsed
			// reaches the length the target is applied and the blend cleared.
			if ( targetReverb.HasValue ) {
				targetReverbTime += dt;
				if ( targetReverbTime >= targetReverbTransitionLen ) {
					ClearTargetEnvironment( true );
				} else {
					SetEnvironment(
						InterpolateReverb(
							startReverb,
							targetReverb.Value,
							targetReverbTime / targetReverbTransitionLen
						)
					);
				}
			}

			Update( dt, truedt );
		}
		/// <summary>
		/// Updates without being smart about it.
		/// </summary>
		public static void DumbUpdate()
		{
			DateTime now = DateTime.UtcNow;
			double d = Math.Min( 0.05, lastdumbupdate == default ( DateTime ) ? double.MaxValue : now.Subtract( lastdumbupdate ).TotalMilliseconds / 1000.0 );
			lastdumbupdate = now;
			Update( d, d );
		}
		static DateTime lastdumbupdate = new DateTime();
		/// <summary>
		/// Calls fmod.update, then steps each channel's fades; stopped channels lose their FFT DSP
		/// and are removed, with i-- keeping the index on the next element.
		/// </summary>
		public static void Update( double dt, double truedt )
		{
			fmod.update();
			for ( int i = 0; i < Channels.Count; i++ ) {
				Channel chan = Channels[ i ];
				chan.Process( dt, truedt );
				if ( !chan.IsPlaying ) {
					chan.EnableFFT = false;
					Channels.RemoveAt( i );
					i--;
				}
			}
		}
		/// <summary>
		/// Listener attributes captured in Init right after setup, restored by
		/// ResetListenerToNativeOrigin.
		/// </summary>
		private static VECTOR defaultListenPos;
		private static VECTOR defaultListenVel;
		private static VECTOR defaultListenForward;
		private static VECTOR defaultListenUp;
		public static void ResetListenerToNativeOrigin()
		{
			if ( fmod == null )
				return;
			fmod.set3DListenerAttributes(
				0,
				ref defaultListenPos,
				ref defaultListenVel,
				ref defaultListenForward,
				ref defaultListenUp
			);
		}

		#endregion
		#region Cleanup/Setup/Shutdown
		static FMOD.Geometry geo = null;
		public static NED.MaterialAttributeEditor.MaterialDB materialsDB = null;
		/// <summary>
		/// Releases current geometry and drops the material database; by default it then installs a
		/// one-triangle geometry built by Poly3.At at Vec3.Infinite with zero direct and reverb
		/// occlusion.
		/// </summary>
		public static void CleanupGeometry( bool replaceWithFakeGeo = true )
		{
			if ( geo != null ) {
				geo.release();
				geo = null;
			}
			materialsDB = null;
			if ( fmod != null ) {
				if ( replaceWithFakeGeo ) {
					fmod.setGeometrySettings( 1.0f );
					fmod.createGeometry( 1, 3, out geo );
					VECTOR[] verts = Poly3ToFMOD( Poly3.At( Vec3.Infinite, 1, Vec3.PosX, 3, Vec3.PosZ, false ) );
					int index;
					geo.addPolygon( 0, 0, false, 3, verts, out index );
				}
			}
		}
		/// <summary>
		/// Copies each vertex into an FMOD vector, narrowing doubles to floats.
		/// </summary>
		private static VECTOR[] Poly3ToFMOD( Poly3 p )
		{
			VECTOR[] verts = new VECTOR[ p.Count ];
			for ( int x = 0; x < p.Count; x++ ) {
				verts[ x ].x = ( float )p[ x ].x;
				verts[ x ].y = ( float )p[ x ].y;
				verts[ x ].z = ( float )p[ x ].z;
			}
			return verts;
		}
		/// <summary>
		/// One occluding polygon with its direct and reverb occlusion, collected so FMOD geometry
		/// can be sized before any polygon is added.
		/// </summary>
		class PolyEntry
		{
			public Poly3 poly;
			public double directOcclusion;
			public double reverbOcclusion;
		}
		/// <summary>
		/// Skips surfaces whose adjoin allows sound and horizon or ceiling surfaces. maxDist, the
		/// largest vertex distance from the origin, becomes FMOD's world size. Materials missing
		/// from materials.db get direct occlusion 0.8 and reverb 0.4.
		/// </summary>
		public static void LoadGeometry( JKL jkl )
		{
			CleanupGeometry();
			materialsDB = new NED.MaterialAttributeEditor.MaterialDB();
			materialsDB.Load( "materials.db" );
			List<PolyEntry> polys = new List<PolyEntry>();
			int totalVerts = 0;
			double maxDist = 0.0;
			foreach ( Surface surface in jkl.Surfaces ) {
				// Both bounds are checked before indexing Adjoins, so a negative or too large
				// AdjoinId just keeps the surface.
				if ( surface.AdjoinId >= 0 &&
					surface.AdjoinId < jkl.Adjoins.Count &&
					( jkl.Adjoins[ surface.AdjoinId ].Flags & ( Adjoin.Flag.AllowsSound ) ) != 0
					) {
					continue;
				}
				if ( ( surface.Flags & ( Surface.Flag.Horizon | Surface.Flag.Ceiling ) ) != 0 ) {
					continue;
				}
				Poly3 poly = new Poly3();
				foreach ( Surface.Vertex sv in surface.Vertices ) {
					Vec3 vert = jkl.Vertices[ sv.VertexId ];
					maxDist = Math.Max( maxDist, vert.Magnitude );
					poly.Add( vert );
				}
				PolyEntry pe = new PolyEntry();
				pe.poly = poly;
				// material info
				NED.MaterialAttributeEditor.MatAttributes attribs = null;
				if ( materialsDB != null ) {
					NED.MaterialAttributeEditor.MatEntry me = materialsDB.GetMat( surface.MaterialName );
					if ( me != null ) {
						attribs = materialsDB.GetClass( me.Class );
					}
				}
				if ( attribs != null ) {
					pe.directOcclusion = attribs.DirectOcclusion;
					pe.reverbOcclusion = attribs.ReverbOcclusion;
				} else {
					pe.directOcclusion = 0.8;
					pe.reverbOcclusion = 0.4;
				}
				polys.Add( pe );
				totalVerts += poly.Count;
			}
			fmod.setGeometrySettings( ( float )maxDist );
			// createGeometry takes the polygon and vertex totals up front, which is why all
			// polygons are collected first.
			fmod.createGeometry( polys.Count, totalVerts, out geo );
			foreach ( PolyEntry pe in polys ) {
				int index;
				VECTOR[] fmodV = Poly3ToFMOD( pe.poly );
				geo.addPolygon(
					( float )pe.directOcclusion,
					( float )pe.reverbOcclusion,
					false,
					pe.poly.Count,
					fmodV,
					out index
				);
			}
		}
		/// <summary>
		/// Returns false if the system cannot be created or initialised. THREAD_UNSAFE turns off
		/// FMOD's internal locking, so calls must come from one thread.
		/// </summary>
		public static bool Init()
		{
			Shutdown();
			FMOD.RESULT result;

			result = FMOD.Factory.System_Create( out fmod );
			if ( fmod == null || result != FMOD.RESULT.OK ) {
				return false;
			}

			result = fmod.init(
				  64 // max sounds
				, FMOD.INITFLAGS._3D_RIGHTHANDED | FMOD.INITFLAGS.THREAD_UNSAFE
				, IntPtr.Zero
			);
			if ( result != FMOD.RESULT.OK ) {
				return false;
			}

			// Failures here and in the listener count only log a warning; Init still returns true.
			result = fmod.set3DSettings(
				  0.375f // doppler scale [0-1]
				, 0.1f // distance factor
				, 1.0f // rolloff scale [0-10]
			);

			if ( result != FMOD.RESULT.OK )
				Log.Warning( "Could not set FMOD 3d settings" );

			result = fmod.set3DNumListeners( 1 );
			if ( result != FMOD.RESULT.OK )
				Log.Warning( "Could not set FMOD 3d listener count" );

			// Stores the listener state FMOD reports after setup for later resets.
			fmod.get3DListenerAttributes(
				0, out defaultListenPos,
				out defaultListenVel,
				out defaultListenForward,
				out defaultListenUp
			);

			return true;
		}
		/// <summary>
		/// A null channel becomes an empty skip list, so every channel stops and every cached sound
		/// is released.
		/// </summary>
		public static void CleanupAllSounds( Channel channelToSkip = null )
		{
			CleanupAllSounds( channelToSkip == null ? new Channel[] { } : new Channel[] { channelToSkip } );
		}
		/// <summary>
		/// Stops every channel not skipped, then releases every cached sound except those the
		/// skipped channels are playing.
		/// </summary>
		public static void CleanupAllSounds( IEnumerable<Channel> channelsToSkip )
		{
			StopAllSounds( channelsToSkip );
			List<Sound> blacklist = new List<Sound>();
			foreach ( Channel chan in channelsToSkip ) {
				blacklist.Add( chan.Sound );
			}
			// Iterates a copy because CleanupSound removes entries from Sounds.
			foreach ( Sound snd in Sounds.ToArray() ) {
				if ( !blacklist.Contains( snd ) ) {
					CleanupSound( snd );
				}
			}
		}
		/// <summary>
		/// Releases the native sound and drops it from the cache; channels are not stopped here.
		/// </summary>
		public static void CleanupSound( Sound snd )
		{
			if ( snd == null || snd.sound == null )
				return;
			snd.sound.release();
			Sounds.Remove( snd );
		}
		/// <summary>
		/// Releases sounds, then geometry, then closes and releases the system and nulls fmod; safe
		/// order for a repeated Init, which calls this first.
		/// </summary>
		public static void Shutdown()
		{
			CleanupAllSounds();
			CleanupGeometry();
			if ( fmod != null ) {
				fmod.close();
				fmod.release();
				fmod = null;
			}
		}

		#endregion

		#region Channel Modifications

		/// <summary>
		/// Wraps one FMOD channel, keeping the requested volume apart from the master-scaled value
		/// and running timed volume and pitch fades from Process.
		/// </summary>
		public class Channel
		{
			public FMOD.Channel channel;
			FMOD.DSP fft;
			/// <summary>
			/// Setting the current state again does nothing; enabling creates an FFT DSP at index 0
			/// of the chain, disabling removes and releases it.
			/// </summary>
			public bool EnableFFT {
				get {
					return fft != null;
				}
				set {
					if ( ( fft != null ) == value )
						return;
					if ( !value ) {
						if ( fft != null ) {
							channel.removeDSP( fft );
							fft.release();
							fft = null;
						}
					} else {
						FMOD.RESULT result;
						result = fmod.createDSPByType( FMOD.DSP_TYPE.FFT, out fft );
						channel.addDSP( 0, fft );
					}
				}
			}
			double[] bdat;
			/// <summary>
			/// Splits the lower half of the FFT bins into bins equal ranges, widens each about its
			/// midpoint, sums magnitudes over all channels, weights by bin index and smooths over
			/// time. Returns an empty array with no FFT or no data.
			/// </summary>
			public double[] GetSpectrum( double dt, int bins )
			{
				if ( fft == null )
					return new double[ 0 ];
				FMOD.RESULT result;
				IntPtr pval;
				uint len;
				result = fft.getParameterData(
					  ( int )DSP_FFT.SPECTRUMDATA
					, out pval
					, out len
				);
				DSP_PARAMETER_FFT data = ( DSP_PARAMETER_FFT )Marshal.PtrToStructure( pval, typeof( DSP_PARAMETER_FFT ) );
				float[][] specs = data.spectrum;
				if ( data.numchannels <= 0 || data.length <= 0 ) {
					return new double[ 0 ];
				}
				// bdat persists between calls and is returned directly, so callers hold the same
				// array; changing bins replaces it and loses the smoothing history.
				if ( bdat == null || bdat.Length != bins ) {
					bdat = new double[ bins ];
					for ( int x = 0; x < bins; x++ ) {
						bdat[ x ] = 0;
					}
				}
				for ( int bin = 0; bin < bins; bin++ ) {
					int startSpec = bin * ( data.length / 2 ) / bins;
					int endSpec = ( bin + 1 ) * ( data.length / 2 ) / bins;
					int midSpec = ( startSpec + endSpec ) / 2;
					// Widening uses the updated start: length 1024 with 16 bins gives bin 1 the
					// range 32 to 64, midpoint 48, start 48 - 44 = 4, end 48 + (int)(60 * 1.4) =
					// 132.
					startSpec = Math.Max( 0, midSpec - ( int )( ( endSpec - startSpec ) * 1.4 ) );
					endSpec = Math.Min( data.length / 2 - 1, midSpec + ( int )( ( endSpec - startSpec ) * 1.4 ) );
					double max = 0;
					for ( int chan = 0; chan < data.numchannels; chan++ ) {
						for ( int i = startSpec; i < endSpec; i++ ) {
							max += specs[ chan ][ i ];
						}
					}
					// The integer weight part grows with bin: bin 1 gives 5 * 0.016 * 0.875 =
					// 0.07.
					max *= ( 4 + bin * 3 / 2 ) * ( ( 15 + bin ) * 0.001 ) * 0.875;
					// Each call pulls the value toward zero by 2.45 * dt of itself and adds the
					// new weighted sum.
					bdat[ bin ] += ( 0 - bdat[ bin ] ) * 2.45 * dt + max;
				}
				return bdat;
			}

			/// <summary>
			/// Set from the creation request; it does not read FMOD's loop mode.
			/// </summary>
			public readonly bool Looping;

			/// <summary>
			/// FMOD reports milliseconds; the setter truncates to whole milliseconds.
			/// </summary>
			public double Time {
				get {
					uint Position;
					channel.getPosition( out Position, FMOD.TIMEUNIT.MS );
					return Position / 1000.0;
				}
				set {
					channel.setPosition( ( uint )( value * 1000 ), FMOD.TIMEUNIT.MS );
				}
			}
			/// <summary>
			/// FMOD's channel index; GetChannelById and MPChannelIDMap match against this value.
			/// </summary>
			public int ID {
				get {
					int index;
					channel.getIndex( out index );
					return index;
				}
			}

			/// <summary>
			/// Any FMOD error reads as not playing, so a channel whose handle fails is pruned by
			/// Update.
			/// </summary>
			public bool IsPlaying {
				get {
					bool val;
					if ( channel.isPlaying( out val ) != FMOD.RESULT.OK ) {
						return false;
					}
					return val;
				}
			}
			public void Stop()
			{
				channel.stop();
			}

			public bool Paused {
				get {
					bool val;
					channel.getPaused( out val );
					return val;
				}
				set {
					channel.setPaused( value );
				}
			}

			/// <summary>
			/// Matches the native handle of the channel's current sound against the cache; sounds
			/// from GetRawSound or streams yield null.
			/// </summary>
			public Sound Sound {
				get {
					FMOD.Sound val;
					channel.getCurrentSound( out val );
					foreach ( Sound snd in Sounds ) {
						if ( snd.sound.getRaw() == val.getRaw() ) {
							return snd;
						}
					}
					return null;
				}
			}

			public Channel( bool _Looping )
			{
				Looping = _Looping;
			}

			double StartVolume;
			double TargetVolume;
			double TargetVolumeTimer;
			double TargetVolumeDuration;
			/// <summary>
			/// Time of zero or less applies vol now and cancels any fade; otherwise the fade starts
			/// from the current requested volume and Process moves it over time seconds.
			/// </summary>
			public void SetTargetVolume( double vol, double time )
			{
				if ( time <= 0 ) {
					StartVolume = vol;
					TargetVolume = vol;
					TargetVolumeTimer = 0;
					TargetVolumeDuration = 0;
					Volume = vol;
					return;
				}
				StartVolume = Volume;
				TargetVolume = vol;
				TargetVolumeTimer = 0;
				TargetVolumeDuration = time;
			}

			double StartPitch;
			double TargetPitch;
			double TargetPitchTimer;
			double TargetPitchDuration;
			/// <summary>
			/// Same scheme as SetTargetVolume, applied to pitch.
			/// </summary>
			public void SetTargetPitch( double pitch, double time )
			{
				if ( time <= 0 ) {
					StartPitch = pitch;
					TargetPitch = pitch;
					TargetPitchTimer = 0;
					TargetPitchDuration = 0;
					Pitch = pitch;
					return;
				}
				StartPitch = Pitch;
				TargetPitch = pitch;
				TargetPitchTimer = 0;
				TargetPitchDuration = time;
			}

			/// <summary>
			/// Fades advance by dt, not truedt. Timer over duration is the blend fraction, so 0.5 s
			/// into a 2 s fade passes 0.25; at 1.0 or more the target is applied and the fade state
			/// reset.
			/// </summary>
			public void Process( double dt, double truedt )
			{
				if ( TargetVolumeDuration > 0 ) {
					TargetVolumeTimer += dt;
					if ( TargetVolumeTimer / TargetVolumeDuration >= 1.0 ) {
						Volume = TargetVolume;
						TargetVolume = 0;
						TargetVolumeTimer = 0;
						TargetVolumeDuration = 0;
					} else {
						Volume = MathLib.InterpolateLinear( StartVolume, TargetVolume, TargetVolumeTimer / TargetVolumeDuration );
					}
				}

				if ( TargetPitchDuration > 0 ) {
					TargetPitchTimer += dt;
					if ( TargetPitchTimer / TargetPitchDuration >= 1.0 ) {
						Pitch = TargetPitch;
						TargetPitch = 0;
						TargetPitchTimer = 0;
						TargetPitchDuration = 0;
						return;
					} else {
						Pitch = MathLib.InterpolateLinear( StartPitch, TargetPitch, TargetPitchTimer / TargetPitchDuration );
					}
				}
			}
			public void Play()
			{
				channel.setPaused( false );
			}
			/// <summary>
			/// The third FMOD vector is a zero value. Velocity is zeroed when doppler is off or
			/// there is no main form; a failed call only logs a warning.
			/// </summary>
			public void SetPosition( Vec3 position, Vec3 velocity )
			{
				VECTOR pos;
				pos = new VECTOR();
				pos.x = ( float )position.x;
				pos.y = ( float )position.y;
				pos.z = ( float )position.z;

				VECTOR vel;
				vel = new VECTOR();
				if ( Program.MainForm != null && Program.MainForm.audioDoppler.Checked ) {
					vel.x = ( float )velocity.x;
					vel.y = ( float )velocity.y;
					vel.z = ( float )velocity.z;
				} else {
					vel.x = 0;
					vel.y = 0;
					vel.z = 0;
				}
				VECTOR zero;
				zero = new VECTOR();
				zero.x = 0;
				zero.y = 0;
				zero.z = 0;

				FMOD.RESULT result;
				result = channel.set3DAttributes( ref pos, ref vel, ref zero );
				if ( result != FMOD.RESULT.OK ) {
					Log.Warning( "Couldn't set audio channel 3d attributes " + result );
				}
			}
			/// <summary>
			/// Reads FMOD's float position and velocity and widens them into Vec3 values.
			/// </summary>
			public void GetPosition( out Vec3 position, out Vec3 velocity )
			{
				VECTOR pos;
				pos = new VECTOR();
				VECTOR vel;
				vel = new VECTOR();
				VECTOR zero;
				zero = new VECTOR();
				channel.get3DAttributes( out pos, out vel, out zero );
				position = new Vec3( pos.x, pos.y, pos.z );
				velocity = new Vec3( vel.x, vel.y, vel.z );
				return;
			}

			/// <summary>
			/// Stored unclamped; each assignment clamps to 0..1 and multiplies by MasterVolume, so
			/// Volume 1.5 with master 0.5 sends 0.5 to FMOD.
			/// </summary>
			double DesiredVolume = 1.0;
			public void UpdateMasterVolume()
			{
				AssignVolume( DesiredVolume );
			}
			private void AssignVolume( double vol )
			{
				channel.setVolume( ( float )( MathLib.Clamp( vol, 0, 1 ) * MasterVolume ) );
			}
			public double Volume  // channel volume
			{
				get {
					return DesiredVolume;
				}
				set {
					DesiredVolume = value;
					AssignVolume( value );
				}
			}

			/// <summary>
			/// Negative distances are replaced with 1 for the minimum and 4 for the maximum before
			/// FMOD receives them as floats.
			/// </summary>
			public void SetMinMaxDistance( double mindist, double maxdist )
			{
				if ( mindist < 0 )
					mindist = 1;
				if ( maxdist < 0 )
					maxdist = 4;
				mindist /= 1;
				maxdist /= 1;
				channel.set3DMinMaxDistance(
					( float )mindist,
					( float )maxdist
				);

				FMOD.MODE mode;
				channel.getMode( out mode );
			}
			/// <summary>
			/// Read and written straight through to FMOD.
			/// </summary>
			public double Pitch {
				get {
					float val;
					channel.getPitch( out val );
					return val;
				}
				set {
					channel.setPitch( ( float )value );
				}
			}
		}

		#endregion

		#region Sounds

		/// <summary>
		/// A cached sound: Name, Is3D and Looping form the cache key that GetSound matches, and
		/// Length converts FMOD's milliseconds to seconds.
		/// </summary>
		public class Sound
		{
			public DimensionMode Is3D;
			public bool Looping;
			public FMOD.Sound sound;
			public double Length {
				get {
					uint val;
					sound.getLength( out val, FMOD.TIMEUNIT.MS );
					return val / 1000.0;
				}
			}
			public string Name = string.Empty;
		}

		#endregion
	}
}
