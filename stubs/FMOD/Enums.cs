// Stand-in for the outside FMOD audio engine (its managed wrapper and native library), which
// can't be had here. Only the enums the code uses, with only the members it names.
using System;

namespace FMOD
{
	public enum RESULT
	{
		OK,
		ERR_BADCOMMAND,
		ERR_FORMAT,
		ERR_INVALID_HANDLE,
		ERR_INVALID_PARAM,
		ERR_NOTREADY,
	}

	[Flags]
	public enum MODE : uint
	{
		DEFAULT = 0x00000000,
		LOOP_OFF = 0x00000001,
		LOOP_NORMAL = 0x00000002,
		_2D = 0x00000008,
		_3D = 0x00000010,
		CREATESTREAM = 0x00000080,
		CREATESAMPLE = 0x00000100,
		OPENUSER = 0x00000400,
		OPENMEMORY = 0x00000800,
		OPENRAW = 0x00001000,
		_3D_HEADRELATIVE = 0x00040000,
		_3D_LINEARROLLOFF = 0x00200000,
	}

	[Flags]
	public enum INITFLAGS : uint
	{
		NORMAL = 0x00000000,
		THREAD_UNSAFE = 0x00000008,
		_3D_RIGHTHANDED = 0x00000004,
	}

	[Flags]
	public enum TIMEUNIT : uint
	{
		MS = 0x00000001,
	}

	public enum SOUND_FORMAT
	{
		NONE,
		PCM8,
		PCM16,
	}

	public enum DSP_TYPE
	{
		UNKNOWN,
		FFT,
		SFXREVERB,
	}

	public enum DSP_FFT
	{
		WINDOWSIZE,
		WINDOWTYPE,
		SPECTRUMDATA,
		DOMINANT_FREQ,
	}

	[Flags]
	public enum MEMORY_TYPE : uint
	{
		NORMAL = 0x00000000,
	}

	[Flags]
	public enum DEBUG_FLAGS : uint
	{
		NONE = 0x00000000,
	}

	[Flags]
	public enum CHANNELMASK : uint
	{
		NONE = 0x00000000,
	}

	public enum SPEAKERMODE
	{
		DEFAULT,
	}
}
