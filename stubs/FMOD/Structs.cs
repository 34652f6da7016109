// Stand-in for the outside FMOD audio engine (its managed wrapper and native library), which
// can't be had here. Only the structs and delegates the code uses.
using System;
using System.Runtime.InteropServices;

namespace FMOD
{
	[StructLayout( LayoutKind.Sequential )]
	public struct VECTOR
	{
		public float x;
		public float y;
		public float z;
	}

	[StructLayout( LayoutKind.Sequential )]
	public struct REVERB_PROPERTIES
	{
		public float DecayTime;
		public float EarlyDelay;
		public float LateDelay;
		public float HFReference;
		public float HFDecayRatio;
		public float Diffusion;
		public float Density;
		public float LowShelfFrequency;
		public float LowShelfGain;
		public float HighCut;
		public float EarlyLateMix;
		public float WetLevel;

		public REVERB_PROPERTIES( float decayTime, float earlyDelay, float lateDelay, float hfReference,
			float hfDecayRatio, float diffusion, float density, float lowShelfFrequency, float lowShelfGain,
			float highCut, float earlyLateMix, float wetLevel )
		{
			DecayTime = decayTime;
			EarlyDelay = earlyDelay;
			LateDelay = lateDelay;
			HFReference = hfReference;
			HFDecayRatio = hfDecayRatio;
			Diffusion = diffusion;
			Density = density;
			LowShelfFrequency = lowShelfFrequency;
			LowShelfGain = lowShelfGain;
			HighCut = highCut;
			EarlyLateMix = earlyLateMix;
			WetLevel = wetLevel;
		}
	}

	/// <summary>
	/// Opaque state handed to DSP callbacks (named by the vendor delegates in src/FMOD).
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	public struct DSP_STATE
	{
		/// <summary>
		/// The library's DSP_STATE has further fields after these two, so this struct is shorter,
		/// and reading one from native memory gets only instance and plugindata.
		/// </summary>
		public IntPtr instance;
		public IntPtr plugindata;
	}

	/// <summary>
	/// A native UTF-8 string pointer (named by the vendor delegates in src/FMOD).
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	public struct StringWrapper
	{
		IntPtr nativeUtf8Ptr;

		public static implicit operator string( StringWrapper fstring )
		{
			// PtrToStringAnsi uses the system code page on Windows, so non-ASCII names can decode
			// differently here than in the library's wrapper, which decodes UTF-8.
			return fstring.nativeUtf8Ptr == IntPtr.Zero ? null : Marshal.PtrToStringAnsi( fstring.nativeUtf8Ptr );
		}
	}

	public delegate RESULT SOUND_PCMREADCALLBACK( IntPtr soundraw, IntPtr data, uint datalen );
	public delegate RESULT SOUND_PCMSETPOSCALLBACK( IntPtr soundraw, int subsound, uint position, TIMEUNIT postype );
	public delegate RESULT SOUND_NONBLOCKCALLBACK( IntPtr soundraw, RESULT result );
	public delegate RESULT FILE_OPENCALLBACK( StringWrapper name, ref uint filesize, ref IntPtr handle, IntPtr userdata );
	public delegate RESULT FILE_CLOSECALLBACK( IntPtr handle, IntPtr userdata );
	public delegate RESULT FILE_READCALLBACK( IntPtr handle, IntPtr buffer, uint sizebytes, ref uint bytesread, IntPtr userdata );
	public delegate RESULT FILE_SEEKCALLBACK( IntPtr handle, uint pos, IntPtr userdata );
	public delegate RESULT FILE_ASYNCREADCALLBACK( IntPtr info, IntPtr userdata );
	public delegate RESULT FILE_ASYNCCANCELCALLBACK( IntPtr info, IntPtr userdata );

	[StructLayout( LayoutKind.Sequential )]
	public struct CREATESOUNDEXINFO
	{
		public int cbsize;
		public uint length;
		public uint fileoffset;
		public int numchannels;
		public int defaultfrequency;
		public SOUND_FORMAT format;
		public uint decodebuffersize;
		public int initialsubsound;
		public int numsubsounds;
		public IntPtr inclusionlist;
		public int inclusionlistnum;
		public SOUND_PCMREADCALLBACK pcmreadcallback;
		public SOUND_PCMSETPOSCALLBACK pcmsetposcallback;
		public SOUND_NONBLOCKCALLBACK nonblockcallback;
		public IntPtr dlsname;
		public IntPtr encryptionkey;
		public int maxpolyphony;
		public IntPtr userdata;
		public FILE_OPENCALLBACK fileuseropen;
		public FILE_CLOSECALLBACK fileuserclose;
		public FILE_READCALLBACK fileuserread;
		public FILE_SEEKCALLBACK fileuserseek;
		public FILE_ASYNCREADCALLBACK fileuserasyncread;
		public FILE_ASYNCCANCELCALLBACK fileuserasynccancel;
		public IntPtr fileuserdata;
		public int filebuffersize;
		public CHANNELORDER channelorder;
		public CHANNELMASK channelmask;
		public IntPtr initialsoundgroup;
		public uint initialseekposition;
		public TIMEUNIT initialseekpostype;
		public int ignoresetfilesystem;
		public uint audioqueuepolicy;
		public uint minmidigranularity;
		public int nonblockthreadid;
		public IntPtr fsbguid;
	}

	/// <summary>
	/// FFT result as read with Marshal.PtrToStructure from DSP.getParameterData. With no channels
	/// the spectrum is an empty array.
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	public struct DSP_PARAMETER_FFT
	{
		public const int MaxChannels = 32;

		public int length;
		public int numchannels;

		[MarshalAs( UnmanagedType.ByValArray, SizeConst = MaxChannels )]
		IntPtr[] spectrum_internal;

		public float[][] spectrum
		{
			get
			{
				// Clamps numchannels to 0..32, and leaves a channel zero-filled when its pointer
				// is null. The library's getter uses numchannels and length unchecked, so bad
				// values throw there instead.
				int channels = Math.Max( 0, Math.Min( numchannels, MaxChannels ) );
				float[][] ret = new float[ channels ][];
				for ( int i = 0; i < channels; i++ ) {
					ret[ i ] = new float[ Math.Max( 0, length ) ];
					if ( spectrum_internal != null && spectrum_internal[ i ] != IntPtr.Zero && length > 0 )
						Marshal.Copy( spectrum_internal[ i ], ret[ i ], 0, length );
				}
				return ret;
			}
		}
	}
}
