/*
 * Holds the VR view state for each frame in static fields and turns it into cameras for each eye.
 * Process polls VRHelper, copies the head, eye and controller poses and both projections out of
 * one unmanaged buffer, and converts them to Mat4. GetCamera reads those fields, so Process must
 * run first in a frame. SerializeTo and SerializeFrom store and restore the same fields. Init and
 * Shutdown set or clear the Initialized and Valid flags together.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Valvilio
{
	public static class VRSys
	{
		public static bool Initialized {
			get {
				return _Initialized;
			}
		}
		public static bool Valid {
			get {
				return _Valid;
			}
		}
		static bool _Initialized = false;
		static bool _Valid = false;


		public static Vec3 CamPosition = Vec3.Zero;
		public static Orient CamOrient = Orient.Zero;
		public static Mat4 LeftEyeProjectionMatrix = Mat4.Identity;
		public static Mat4 RightEyeProjectionMatrix = Mat4.Identity;
		public static Mat4 LeftEyeMatrix = Mat4.Identity;
		public static Mat4 RightEyeMatrix = Mat4.Identity;
		public static Mat4 HeadMatrix = Mat4.Identity;
		public static Mat4 LeftControllerMatrix = Mat4.Identity;
		public static Mat4 RightControllerMatrix = Mat4.Identity;
		public static bool IsHeadsetTracking = false;

		

		/// <summary>
		/// With FakeVR on, builds a fixed 800x600 camera from the world camera and turns its second
		/// orientation component by -25 for the right eye and +25 for the left. Otherwise it uses
		/// the matrices last stored by Process.
		/// </summary>
		public static Camera GetCamera( bool rightEye )
		{
			if( Program.FakeVR ) {
				Camera ret = new Camera(
					Game.WorldRenderer.Camera.Position,
					Game.WorldRenderer.Camera.Orientation + new Orient( 0, rightEye? -25 : 25, 0 ),
					800, 600, 85, 0.01, 1000
				);
				return ret;
			}
			Size targetSize = RenderTargetSize;
			// Returns null only when both sides are 0; a size with one zero side still builds a
			// camera.
			if( targetSize.Width == 0 && targetSize.Height == 0 ) return null;
			Mat4 projmat = rightEye ? RightEyeProjectionMatrix : LeftEyeProjectionMatrix;
			Mat4 eyemat = rightEye ? RightEyeMatrix : LeftEyeMatrix;
			return new Camera( CamPosition, CamOrient, targetSize.Width, targetSize.Height, projmat, eyemat, HeadMatrix, 0.01, 1000 );
		}


		/// <summary>
		/// Writes ten values in this sequence. A new field has to be written here and read at the
		/// same position in SerializeFrom.
		/// </summary>
		public static void SerializeTo( ZipUtil zip )
		{
			zip.WriteVec3( CamPosition );
			zip.WriteOrient( CamOrient );
			zip.WriteBool( IsHeadsetTracking );
			zip.WriteMat4( LeftEyeProjectionMatrix );
			zip.WriteMat4( RightEyeProjectionMatrix );
			zip.WriteMat4( LeftEyeMatrix );
			zip.WriteMat4( RightEyeMatrix );
			zip.WriteMat4( HeadMatrix );
			zip.WriteMat4( LeftControllerMatrix );
			zip.WriteMat4( RightControllerMatrix );
		}
		public static void SerializeFrom( ZipUtil zip )
		{
			// Note that here the read order has to be exactly the same as the write order.
			CamPosition = zip.ReadVec3();
			CamOrient = zip.ReadOrient();
			IsHeadsetTracking = zip.ReadBool();
			LeftEyeProjectionMatrix = zip.ReadMat4();
			RightEyeProjectionMatrix = zip.ReadMat4();
			LeftEyeMatrix = zip.ReadMat4();
			RightEyeMatrix = zip.ReadMat4();
			HeadMatrix = zip.ReadMat4();
			LeftControllerMatrix = zip.ReadMat4();
			RightControllerMatrix = zip.ReadMat4();
		}
		#region Functions
		public static void Init( )
		{
			// Valid simply mirrors whether VRHelper.Init succeeded.
			_Initialized = VRHelper.Init( );
			_Valid = _Initialized;
		}

		/// <summary>
		/// Transposes the 3x4 source: element m(4r+c) lands in row c+1, column r+1. The translation
		/// (m3, m7, m11) becomes row 4, and column 4 is forced to 0,0,0,1. For example, s.m3 = 2
		/// gives m._41 = 2.
		/// </summary>
		static Mat4 FromSteamVRMatrix( VRHelper.HmdMatrix34_t s )
		{
			Mat4 m = Mat4.Identity;
			m._11 = s.m0;
			m._12 = s.m4;
			m._13 = s.m8;
			m._14 = 0;
			m._21 = s.m1;
			m._22 = s.m5;
			m._23 = s.m9;
			m._24 = 0;
			m._31 = s.m2;
			m._32 = s.m6;
			m._33 = s.m10;
			m._34 = 0;
			m._41 = s.m3;
			m._42 = s.m7;
			m._43 = s.m11;
			m._44 = 1;
			return m;
		}
		/// <summary>
		/// Same transpose as the 3x4 overload, but all sixteen values are copied and no row or
		/// column is forced.
		/// </summary>
		static Mat4 FromSteamVRMatrix( VRHelper.HmdMatrix44_t s )
		{
			Mat4 m = Mat4.Identity;
			m._11 = s.m0;
			m._12 = s.m4;
			m._13 = s.m8;
			m._14 = s.m12;
			m._21 = s.m1;
			m._22 = s.m5;
			m._23 = s.m9;
			m._24 = s.m13;
			m._31 = s.m2;
			m._32 = s.m6;
			m._33 = s.m10;
			m._34 = s.m14;
			m._41 = s.m3;
			m._42 = s.m7;
			m._43 = s.m11;
			m._44 = s.m15;
			return m;
		}

		/// <summary>
		/// Queries VRHelper on every read and does not cache the result.
		/// </summary>
		public static Size RenderTargetSize {
			get {
				int width, height;
				VRHelper.RenderTargetSize( out width, out height );
				return new Size( width, height );
			}
		}
		public static void Submit( uint leftTex, uint rightTex )
		{
			// FakeVR frames are never submitted, and a failed submit is only logged.
			if( Program.FakeVR ) return;
			if( !VRHelper.Submit( leftTex, rightTex ) ) {
				Log.Error( "Failed to submit eye textures" );
			}
		}

		public static void FinishFrame()
		{
			VRHelper.FinishFrame();
		}
		public static void ResetPose()
		{
			VRHelper.ResetPose();
		}

		public static void Process( double dt, double truedt, Vec3 camPosition, Orient camOrient, double near, double far )
		{
			VRHelper.Process();
			// During recording playback it returns after polling, so every pose field keeps the
			// value it already holds.
			if( Game.IsPlayingRecording ) return;
			IsHeadsetTracking = VRHelper.IsHeadsetTracking();
			CamPosition = camPosition;
			CamOrient = camOrient;


			// One buffer sized for a 3x4 matrix is reused for both eyes, the head and both
			// controllers, and each result is copied out before the next call overwrites it.
			IntPtr eyemat = Marshal.AllocHGlobal( Marshal.SizeOf( typeof(VRHelper.HmdMatrix34_t) ) );

			VRHelper.GetEyeMatrix( eyemat, false );
			LeftEyeMatrix = FromSteamVRMatrix( (VRHelper.HmdMatrix34_t)Marshal.PtrToStructure( eyemat, typeof( VRHelper.HmdMatrix34_t ) ) );
			VRHelper.GetEyeMatrix( eyemat, true );
			RightEyeMatrix = FromSteamVRMatrix( (VRHelper.HmdMatrix34_t)Marshal.PtrToStructure( eyemat, typeof( VRHelper.HmdMatrix34_t ) ) );

			VRHelper.GetHeadMatrix( eyemat );
			HeadMatrix = FromSteamVRMatrix( (VRHelper.HmdMatrix34_t)Marshal.PtrToStructure( eyemat, typeof( VRHelper.HmdMatrix34_t ) ) );

			bool valid;
			VRHelper.GetControllerMatrix( eyemat, out valid, false );
			// When a controller pose is invalid, its matrix is set to identity instead of keeping
			// the last pose.
			if( !valid ) {
				LeftControllerMatrix = Mat4.Identity;
			} else {
				LeftControllerMatrix = FromSteamVRMatrix( (VRHelper.HmdMatrix34_t)Marshal.PtrToStructure( eyemat, typeof( VRHelper.HmdMatrix34_t ) ) );
			}

			VRHelper.GetControllerMatrix( eyemat, out valid, true );
			if( !valid ) {
				RightControllerMatrix = Mat4.Identity;
			} else {
				RightControllerMatrix = FromSteamVRMatrix( (VRHelper.HmdMatrix34_t)Marshal.PtrToStructure( eyemat, typeof( VRHelper.HmdMatrix34_t ) ) );
			}

			Marshal.FreeHGlobal( eyemat );

			// Projections are 4x4, so a larger buffer is allocated once the 3x4 one has been
			// freed.
			eyemat = Marshal.AllocHGlobal( Marshal.SizeOf( typeof(VRHelper.HmdMatrix44_t) ) );

			VRHelper.GetProjectionMatrix( eyemat, false, near, far );
			LeftEyeProjectionMatrix = FromSteamVRMatrix( (VRHelper.HmdMatrix44_t)Marshal.PtrToStructure( eyemat, typeof( VRHelper.HmdMatrix44_t ) ) );
			VRHelper.GetProjectionMatrix( eyemat, true, near, far );
			RightEyeProjectionMatrix = FromSteamVRMatrix( (VRHelper.HmdMatrix44_t)Marshal.PtrToStructure( eyemat, typeof( VRHelper.HmdMatrix44_t ) ) );

			Marshal.FreeHGlobal( eyemat );
		}
		public static void Shutdown()
		{
			VRHelper.Shutdown( );
			_Initialized = false;
			_Valid = false;
		}
		#endregion
	}
}
