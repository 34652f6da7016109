// Stand-in for the outside VR runtime (the VRHelper bridge to the headset runtime), which can't
// be had here. Only the members the code uses. It reports no headset: Init() is false, nothing is
// tracked, every pose is the identity and the render target has a fixed size.
using System;
using System.Runtime.InteropServices;

public partial class VRHelper
{
	[StructLayout( LayoutKind.Sequential )]
	public struct HmdMatrix34_t
	{
		public float m0, m1, m2, m3;
		public float m4, m5, m6, m7;
		public float m8, m9, m10, m11;
	}

	[StructLayout( LayoutKind.Sequential )]
	public struct HmdMatrix44_t
	{
		public float m0, m1, m2, m3;
		public float m4, m5, m6, m7;
		public float m8, m9, m10, m11;
		public float m12, m13, m14, m15;
	}

	/// <summary>Per-eye render target size reported (never 0 x 0, which VRSys treats as no camera).</summary>
	public const int TargetWidth = 800;
	public const int TargetHeight = 600;

	public static bool Init()
	{
		return false;
	}

	public static void Shutdown()
	{
	}

	public static void Process()
	{
	}

	public static void ResetPose()
	{
	}

	public static void FinishFrame()
	{
	}

	public static bool IsHeadsetTracking()
	{
		return false;
	}

	public static bool Submit( uint leftTex, uint rightTex )
	{
		return true;
	}

	public static void RenderTargetSize( out int width, out int height )
	{
		width = TargetWidth;
		height = TargetHeight;
	}

	public static void GetEyeMatrix( IntPtr mat34, bool rightEye )
	{
		Marshal.Copy( Identity( 12 ), 0, mat34, 12 );
	}

	public static void GetHeadMatrix( IntPtr mat34 )
	{
		Marshal.Copy( Identity( 12 ), 0, mat34, 12 );
	}

	/// <summary>Controller pose: identity, and never valid (no controllers).</summary>
	public static void GetControllerMatrix( IntPtr mat34, out bool valid, bool rightHand )
	{
		Marshal.Copy( Identity( 12 ), 0, mat34, 12 );
		valid = false;
	}

	public static void GetProjectionMatrix( IntPtr mat44, bool rightEye, double near, double far )
	{
		Marshal.Copy( Identity( 16 ), 0, mat44, 16 );
	}

	/// <summary>Row-major identity of a 3x4 (12) or 4x4 (16) matrix.</summary>
	static float[] Identity( int count )
	{
		float[] m = new float[ count ];
		m[ 0 ] = m[ 5 ] = m[ 10 ] = 1.0f;
		if ( count == 16 )
			m[ 15 ] = 1.0f;
		return m;
	}
}
