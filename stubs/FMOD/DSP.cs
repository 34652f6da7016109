// Stand-in for the outside FMOD audio engine (its managed wrapper and native library), which
// can't be had here. A DSP keeps its settings; the FFT's spectrum data is always empty.
using System;
using System.Runtime.InteropServices;

namespace FMOD
{
	public class DSP
	{
		static IntPtr emptyParameterData = IntPtr.Zero;
		static int emptyParameterDataSize;

		public readonly DSP_TYPE Type;
		float prewet = 1, postwet = 1, dry = 0;
		internal bool Released { get; private set; }

		internal DSP( DSP_TYPE type )
		{
			Type = type;
		}

		public RESULT setWetDryMix( float prewet, float postwet, float dry )
		{
			this.prewet = prewet;
			this.postwet = postwet;
			this.dry = dry;
			return RESULT.OK;
		}

		/// <summary>
		/// Points at one shared, zeroed block as large as a DSP_PARAMETER_FFT, so an FFT reads
		/// as having no channels and no length.
		/// </summary>
		public RESULT getParameterData( int index, out IntPtr data, out uint length )
		{
			if ( emptyParameterData == IntPtr.Zero ) {
				emptyParameterDataSize = Marshal.SizeOf( typeof( DSP_PARAMETER_FFT ) );
				IntPtr block = Marshal.AllocHGlobal( emptyParameterDataSize );
				Marshal.Copy( new byte[ emptyParameterDataSize ], 0, block, emptyParameterDataSize );
				emptyParameterData = block;
			}
			data = emptyParameterData;
			length = ( uint )emptyParameterDataSize;
			return RESULT.OK;
		}

		public RESULT release()
		{
			Released = true;
			return RESULT.OK;
		}
	}
}
