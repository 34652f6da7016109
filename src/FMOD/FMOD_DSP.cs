/*
 * Enums and delegate signatures for FMOD DSP connections, built-in effect parameter indices and
 * DSP callbacks. Members without explicit values count up from zero in declaration order. Their
 * order therefore fixes the integer each one stands for, and reordering them changes those
 * numbers.
 */
using System;

namespace FMOD
{
	public enum DSPCONNECTION_TYPE
	{
		STANDARD,
		SIDECHAIN,
		SEND,
		SEND_SIDECHAIN,
		MAX
	}

	public enum DSP_DISTORTION
	{
		LEVEL
	}


	public enum DSP_FADER
	{
		GAIN
	}


	public enum DSP_ECHO
	{
		DELAY,
		FEEDBACK,
		DRYLEVEL,
		WETLEVEL
	}


	public enum DSP_CHORUS
	{
		MIX,
		RATE,
		DEPTH
	}


	public enum DSP_COMPRESSOR
	{
		THRESHOLD,
		RATIO,
		ATTACK,
		RELEASE,
		GAINMAKEUP,
		USESIDECHAIN,
		LINKED
	}


	public enum DSP_CONVOLUTION_REVERB
	{
		IR,
		WET,
		DRY,
		LINKED
	}


	public delegate RESULT DSP_CREATECALLBACK(ref DSP_STATE dsp_state);

	public enum DSP_CHANNELMIX_OUTPUT
	{
		DEFAULT,
		ALLMONO,
		ALLSTEREO,
		ALLQUAD,
		ALL5POINT1,
		ALL7POINT1,
		ALLLFE
	}


	public enum DSP_ENVELOPEFOLLOWER
	{
		ATTACK,
		RELEASE,
		ENVELOPE,
		USESIDECHAIN
	}


	public delegate RESULT DSP_DFT_FFTREAL_FUNC(ref DSP_STATE dsp_state, int size, IntPtr signal, IntPtr dft, IntPtr window, int signalhop);

	public delegate RESULT DSP_DFT_IFFTREAL_FUNC(ref DSP_STATE dsp_state, int size, IntPtr dft, IntPtr signal, IntPtr window, int signalhop);


	public delegate IntPtr DSP_ALLOC_FUNC(uint size, MEMORY_TYPE type, StringWrapper sourcestr);

	/// <summary>
	/// Parallel arrays: entry i of buffernumchannels, bufferchannelmask and buffers all describe
	/// buffer i, and numbuffers is kept apart from the array lengths.
	/// </summary>
	public struct DSP_BUFFER_ARRAY
	{
		public int numbuffers;
		public int[] buffernumchannels;
		public CHANNELMASK[] bufferchannelmask;

		public IntPtr[] buffers;

		public SPEAKERMODE speakermode;
	}
}
