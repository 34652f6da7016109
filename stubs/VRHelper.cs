// Stand-in for the outside VR runtime (the VRHelper bridge to the headset runtime), which can't
// be had here. Only the members the code uses. By default it reports no headset: Init() is false
// and nothing is tracked. A fake headset (tracked, fixed pose, 800x600 per eye) can be asked for
// by setting FakeHeadset = true, or the environment variable VALVILIO_FAKE_HMD=1, before Init().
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

	/// <summary>Pretend a headset is present (asked for by tests or VALVILIO_FAKE_HMD=1).</summary>
	public static bool FakeHeadset = Environment.GetEnvironmentVariable( "VALVILIO_FAKE_HMD" ) == "1";

	/// <summary>Per-eye render target size reported (never 0 x 0, which VRSys treats as no camera).</summary>
	public const int TargetWidth = 800;
	public const int TargetHeight = 600;

	/// <summary>Half the distance between the fake headset's eyes, in metres.</summary>
	const float HalfEyeSeparation = 0.032f;
	/// <summary>Vertical field of view of the fake headset's projection, in degrees.</summary>
	const double FieldOfView = 100.0;

	static bool initialized = false;
	static int submittedFrames = 0;

	public static int SubmittedFrames
	{
		get { return submittedFrames; }
	}

	public static bool Init()
	{
		initialized = FakeHeadset;
		submittedFrames = 0;
		return initialized;
	}

	public static void Shutdown()
	{
		initialized = false;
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
		return initialized;
	}

	public static bool Submit( uint leftTex, uint rightTex )
	{
		submittedFrames++;
		return true;
	}

	public static void RenderTargetSize( out int width, out int height )
	{
		width = TargetWidth;
		height = TargetHeight;
	}

	/// <summary>Eye-to-head transform: identity, shifted sideways by half the eye distance for a fake headset.</summary>
	public static void GetEyeMatrix( IntPtr mat34, bool rightEye )
	{
		float[] m = Identity34();
		if ( initialized )
			m[ 3 ] = rightEye ? HalfEyeSeparation : -HalfEyeSeparation;
		Marshal.Copy( m, 0, mat34, m.Length );
	}

	/// <summary>Head pose: identity (the headset at the origin, looking ahead).</summary>
	public static void GetHeadMatrix( IntPtr mat34 )
	{
		float[] m = Identity34();
		Marshal.Copy( m, 0, mat34, m.Length );
	}

	/// <summary>Controller pose: identity, and never valid (no controllers).</summary>
	public static void GetControllerMatrix( IntPtr mat34, out bool valid, bool rightHand )
	{
		float[] m = Identity34();
		Marshal.Copy( m, 0, mat34, m.Length );
		valid = false;
	}

	/// <summary>
	/// Row-major projection: identity without a headset; for a fake headset a symmetric
	/// perspective (right-handed, clip depth 0..1) for the given near and far planes.
	/// </summary>
	public static void GetProjectionMatrix( IntPtr mat44, bool rightEye, double near, double far )
	{
		float[] m = new float[ 16 ];
		if ( initialized && far > near && near > 0 ) {
			double f = 1.0 / Math.Tan( FieldOfView * Math.PI / 360.0 );
			double aspect = ( double )TargetWidth / TargetHeight;
			m[ 0 ] = ( float )( f / aspect );
			m[ 5 ] = ( float )f;
			m[ 10 ] = ( float )( far / ( near - far ) );
			m[ 11 ] = ( float )( near * far / ( near - far ) );
			m[ 14 ] = -1.0f;
		} else {
			m[ 0 ] = m[ 5 ] = m[ 10 ] = m[ 15 ] = 1.0f;
		}
		Marshal.Copy( m, 0, mat44, m.Length );
	}

	static float[] Identity34()
	{
		float[] m = new float[ 12 ];
		m[ 0 ] = m[ 5 ] = m[ 10 ] = 1.0f;
		return m;
	}
}
