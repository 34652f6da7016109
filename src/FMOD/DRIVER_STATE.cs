/*
 * Bit flags for an audio driver's state; members can be combined.
 */
using System;

namespace FMOD
{
	[Flags]
	public enum DRIVER_STATE : uint
	{
		CONNECTED = 1u,
		DEFAULT = 2u
	}
}
