/*
 * Debug modes, channel orders, a complex sample and callback signatures for FMOD. These include
 * the asynchronous read request that reports back through its done delegate.
 */
using System;

namespace FMOD
{
	public enum DEBUG_MODE
	{
		TTY,
		FILE,
		CALLBACK
	}


	public enum CHANNELORDER
	{
		DEFAULT,
		WAVEFORMAT,
		PROTOOLS,
		ALLMONO,
		ALLSTEREO,
		ALSA,
		MAX
	}


	public struct COMPLEX
	{
		public float real;

		public float imag;
	}


	public delegate RESULT DEBUG_CALLBACK(DEBUG_FLAGS flags, string file, int line, string func, string message);


	public delegate RESULT ASYNCREADINFO_DONE_CALLBACK(IntPtr info, RESULT result);

	/// <summary>
	/// One asynchronous read: handle, offset, sizebytes and priority describe the request, buffer
	/// and bytesread hold its outcome, and done takes the info pointer plus a RESULT.
	/// </summary>
	public struct ASYNCREADINFO
	{
		public IntPtr handle;

		public uint offset;

		public uint sizebytes;

		public int priority;

		public IntPtr userdata;

		public IntPtr buffer;

		public uint bytesread;

		public ASYNCREADINFO_DONE_CALLBACK done;
	}



	public delegate RESULT CHANNEL_CALLBACK(IntPtr channelraw, CHANNELCONTROL_TYPE controltype, CHANNELCONTROL_CALLBACK_TYPE type, IntPtr commanddata1, IntPtr commanddata2);


	public delegate float CB_3D_ROLLOFFCALLBACK(IntPtr channelraw, float distance);
}
