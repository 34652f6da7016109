/*
 * Checks the engine's base pieces: matrix and orientation maths, camera projection and frustum
 * planes, polygon clipping, buffer and packet serialisation, file-backed buffers, saved settings
 * and keyboard input. Most tests build values, transform or write them, and compare the result
 * with a round trip or a hand-computed answer. Settings.Default is shared across the process, so
 * its test restores every value it changes in a finally block. The input test needs a real X
 * display: it sends synthetic key events to a shown form, pumps messages, and then calls
 * Input.Process, which the assertions treat as one frame.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Valvilio.Properties;
using Xunit;

namespace Valvilio.Tests
{
	public class FoundationTests
	{
		/// <summary>
		/// Converts both matrices to double arrays and compares all 16 elements with an absolute
		/// tolerance of 1e-9.
		/// </summary>
		static void Near(Mat4 expected, Mat4 actual)
		{
			double[] e = expected, a = actual;
			for (int i = 0; i < 16; i++)
				Assert.True(Math.Abs(e[i] - a[i]) < 1e-9, "element " + i + ": expected\n" + expected + "\nactual\n" + actual);
		}

		static void Near(Vec3 expected, Vec3 actual, double tolerance = 1e-6)
		{
			// Compares the distance between the vectors, not each component, against the
			// tolerance.
			Assert.True((expected - actual).Magnitude < tolerance, "expected " + expected + ", actual " + actual);
		}

		[Fact]
		public void MatrixProductsAndInverseAgreeWithMat34DAndOrient()
		{
			Orient o = new Orient(20, 30, -40);
			// Roll first, then pitch, then yaw about world Z; yaw 90 turns forward (+Y) to -X.
			Near(Mat4.RotationY(MathLib.ToRad(-40)) * Mat4.RotationX(MathLib.ToRad(20)) * Mat4.RotationZ(MathLib.ToRad(30)), o.Matrix);
			Near(new Vec3(-1, 0, 0), new Orient(0, 90, 0).Forward);
			// An axis of length 2 gives the same matrix as RotationZ, so the axis length does not
			// scale the angle.
			Near(Mat4.RotationZ(0.7), Mat4.RotationAroundAxis(new Vec3(0, 0, 2), 0.7));

			// In a * b, a acts first; Mat34D.PostMultiplied(m) lets m act first.
			Mat34D a = Mat34D.Build(new Vec3(10, 20, 30), new Vec3(1, 2, 3));
			Mat34D b = Mat34D.Build(new Vec3(-50, 5, 80), new Vec3(-4, 0, 6));
			Near(b.Mat4 * a.Mat4, a.PostMultiplied(b).Mat4);
			// For a matrix from Build, the orthonormal shortcut inverse must match the general
			// Inverse.
			Near(a.InvertedOrtho.Mat4, a.Mat4.Inverse);

			// The general inverse undoes scaling too.
			Mat4 m = Mat4.Scaling(new Vec3(2, 3, 0.5)) * o.Matrix * Mat4.Translation(7, -8, 9);
			// Scaling by 2, 3 and 0.5 makes the matrix non-orthonormal, so only the general
			// inverse can give identity here.
			Near(Mat4.Identity, m * m.Inverse);
			Vec3 p = new Vec3(1, -2, 5);
			Near(p, p.Transformed(m).Transformed(m.Inverse));
		}

		[Fact]
		public void CameraProjectsUnprojectsAndClipsByItsPlanes()
		{
			Orient ori = new Orient(10, 40, 0);
			Vec3 pos = new Vec3(10, -5, 2);
			Camera cam = new Camera(pos, ori, 800, 600, 60, 0.1, 100);
			Vec3 ahead = pos + ori.Forward * 10;
			// A point 10 units straight ahead lands at the centre of the 800×600 viewport.
			Vec2 centre = cam.Project2D(ahead);
			Assert.Equal(400, centre.x, 6);
			Assert.Equal(300, centre.y, 6);
			// GUI pixels with y down; the field of view is vertical.
			Vec2 topRight = cam.Project2D(ahead + ori.Up * (10 * Math.Tan(MathLib.ToRad(30))) + ori.Right * (10 * Math.Tan(MathLib.ToRad(30)) * 800 / 600));
			Assert.Equal(800, topRight.x, 6);
			Assert.Equal(0, topRight.y, 6);

			// A pick ray through a projected point, as GetPickRay builds it, passes through the point.
			Vec3 point = ahead + ori.Right * 2 + ori.Up;
			Vec2 s = cam.Project2D(point);
			// Unproject measures y upward, so 600 − s.y flips the GUI row; depths −1 and 1 give
			// points on the near and far planes.
			Vec3 near = cam.Unproject(new Vec3(s.x, 600 - s.y, -1)), far = cam.Unproject(new Vec3(s.x, 600 - s.y, 1));
			// The cross product with the unit ray direction has the point's distance from the ray
			// as its magnitude.
			Assert.True(((point - near) ^ (far - near).Unit).Magnitude < 1e-6);
			// The near plane is at 0.1 and the far plane at 100, so the endpoints sit just beyond
			// those distances.
			Assert.True(near.DistanceTo(pos) < 0.2 && far.DistanceTo(pos) > 99);

			// Halfspace is positive inside, so the point ahead must be inside every listed plane.
			Plane3[] planes = { cam.LeftPlane, cam.RightPlane, cam.TopPlane, cam.BottomPlane, cam.NearPlane };
			Assert.All(planes, pl => Assert.True(pl.Halfspace(ahead) > 0));
			Assert.True(cam.NearPlane.Halfspace(pos - ori.Forward) < 0);
			Assert.True(cam.LeftPlane.Halfspace(ahead - ori.Right * 100) < 0);
			Assert.True(cam.RightPlane.Halfspace(ahead + ori.Right * 100) < 0);
			Assert.True(cam.TopPlane.Halfspace(ahead + ori.Up * 100) < 0);
			Assert.True(cam.BottomPlane.Halfspace(ahead - ori.Up * 100) < 0);

			// Clipping keeps the last vertex once when the closing edge is kept.
			Poly3 square = new Poly3(new[] { new Vec3(0, 0, 0), new Vec3(2, 0, 0), new Vec3(2, 2, 0), new Vec3(0, 2, 0) });
			// The kept side is x ≤ 1. Edge (0,0)→(2,0) yields the crossing (1,0), edge (2,2)→(0,2)
			// yields (1,2), and the output begins with (0,2,0).
			Assert.Equal(new[] { new Vec3(0, 2, 0), new Vec3(0, 0, 0), new Vec3(1, 0, 0), new Vec3(1, 2, 0) }, new Plane3(new Vec3(-1, 0, 0), -1).Clip(square));
		}

		[Fact]
		public void ZipUtilRoundTripsEveryTypedValueLittleEndianWithoutPadding()
		{
			Mat4 mat = Mat4.RotationPYR(new Orient(1, 2, 3)) * Mat4.Translation(4, 5, 6);
			ZipBuffer w = new ZipBuffer();
			w.WriteInt(0x01020304);
			w.WriteBool(true); w.WriteByte(200); w.WriteUInt(0xFFFFFFFE); w.WriteFloat(1.5f); w.WriteDouble(-2.25);
			w.WriteString("wall é"); w.WriteString(null);
			w.WriteVec2(new Vec2(1, 2)); w.WriteVec3(new Vec3(3, 4, 5)); w.WriteVec3Float(new Vec3(6, 7, 8));
			w.WriteOrient(new Orient(9, 10, 11)); w.WriteOrientFloat(new Orient(12, 13, 14));
			w.WriteMat4(mat); w.WriteColor4(new Color4(0.1, 0.2, 0.3, 0.4));
			w.WriteBuffer(new byte[] { 0xFF, 0xFF, (byte)'a', (byte)'b', 0, 7 });
			byte[] bytes = w.Buffer;
			Assert.Equal(new byte[] { 4, 3, 2, 1 }, bytes.Take(4));
			// "wall é" costs a 4-byte length plus 7 bytes because é takes two. The null string
			// writes only its 4-byte length. Float forms use 4 bytes per value, doubles 8, Mat4
			// 128 and Color4 32. WriteBuffer adds its 6 bytes with no length prefix.
			Assert.Equal(4 + 1 + 1 + 4 + 4 + 8 + (4 + 7) + 4 + 16 + 24 + 12 + 24 + 12 + 128 + 32 + 6, bytes.Length);

			ZipBuffer r = new ZipBuffer(bytes);
			Assert.Equal(0x01020304, r.ReadInt());
			Assert.True(r.ReadBool());
			Assert.Equal(200, r.ReadByte());
			Assert.Equal(0xFFFFFFFE, r.ReadUInt());
			Assert.Equal(1.5f, r.ReadFloat());
			Assert.Equal(-2.25, r.ReadDouble());
			Assert.Equal("wall é", r.ReadString());
			Assert.Null(r.ReadString());
			Assert.Equal(new Vec2(1, 2), r.ReadVec2());
			Assert.Equal(new Vec3(3, 4, 5), r.ReadVec3());
			Assert.Equal(new Vec3(6, 7, 8), r.ReadVec3Float());
			Assert.Equal(new Orient(9, 10, 11), r.ReadOrient());
			Assert.Equal(new Orient(12, 13, 14), r.ReadOrientFloat());
			Assert.Equal(mat, r.ReadMat4());
			Assert.Equal(new Color4(0.1, 0.2, 0.3, 0.4), r.ReadColor4());
			// Saves the position so the raw tail can be read twice, once by fields and once whole.
			int rest = r.Position;
			// The .3DS reader's forms: an unsigned 16-bit short and a NUL-terminated string.
			Assert.Equal(0xFFFF, r.ReadShort());
			Assert.Equal("ab", r.ReadStringSZ());
			Assert.Equal(7, r.ReadByte());
			// Reading past the end returns 0 instead of throwing.
			Assert.Equal(0, r.ReadInt());
			r.Position = rest;
			// ReadBuffer returns every byte from the current position to the end.
			Assert.Equal(new byte[] { 0xFF, 0xFF, (byte)'a', (byte)'b', 0, 7 }, r.ReadBuffer());
		}

		[Fact]
		public void NetMessageRoundTripsThroughItsPacket()
		{
			Net.MsgLoadLevel sent = new Net.MsgLoadLevel(null, "level.gob", @"jkl\01narshadda.jkl", Episode.EpisodeType.CaptureTheFlag);
			Net.Packet p = new Net.Packet { TransactionID = 0xFEDCBA98, TotalPackets = 1, Buffer = sent.ToBuffer() };
			// The checksum is set on the payload before GeneratePacketBuffer writes the wire
			// bytes.
			p.Checksum = Net.Packet.GenerateChecksum(p.Buffer);
			Net.Packet got = Net.Packet.RecoverPacket(p.GeneratePacketBuffer());
			Assert.Equal(0xFEDCBA98, got.TransactionID);
			// FromBuffer chooses the message type from the bytes, so the type check proves the
			// type survived.
			Net.MsgLoadLevel received = Assert.IsType<Net.MsgLoadLevel>(Net.Msg.FromBuffer(null, got.Buffer));
			Assert.Equal("level.gob", received.GOB);
			Assert.Equal(@"jkl\01narshadda.jkl", received.JKLFile);
			Assert.Equal(Episode.EpisodeType.CaptureTheFlag, received.EpisodeType);
		}

		[Fact]
		public void ZipUtilFileWritesAndReadsAFile()
		{
			// A unique name keeps concurrent runs from sharing the file.
			string path = Path.Combine(Path.GetTempPath(), "valvilio-test-" + Guid.NewGuid().ToString("N") + ".tga");
			try
			{
				// Pre-filling 64 bytes shows that Create truncates: afterwards the file holds only
				// the 5 written bytes.
				File.WriteAllBytes(path, new byte[64]);
				ZipUtil_File w = new ZipUtil_File(path, ZipUtil_File.Mode.Create);
				Assert.True(w.IsValid);
				w.WriteByte(0); w.WriteByte(2); w.WriteBuffer(new byte[] { 1, 2, 3 });
				w.Close();
				Assert.Equal(new byte[] { 0, 2, 1, 2, 3 }, File.ReadAllBytes(path));
				ZipUtil_File r = new ZipUtil_File(path, ZipUtil_File.Mode.Open);
				Assert.Equal(5, r.Length);
				r.Position = 1;
				Assert.Equal(new byte[] { 2, 1, 2, 3 }, r.ReadBuffer());
				r.Close();
			}
			finally
			{
				File.Delete(path);
			}
			// The file was deleted in finally, so Open yields an invalid object whose reads return
			// 0.
			ZipUtil_File missing = new ZipUtil_File(path, ZipUtil_File.Mode.Open);
			Assert.False(missing.IsValid);
			Assert.Equal(0, missing.ReadInt());
		}

		[Fact]
		public void SettingsAreSavedAndReadBack()
		{
			Settings s = Settings.Default;
			bool oldMouse = s.MouseInverted, oldMusic = s.AllowMusic;
			DateTime oldStamp = s.VRRequestTimestamp;
			StringCollection oldNed = s.NED;
			try
			{
				DateTime stamp = new DateTime(2020, 5, 6, 7, 8, 9);
				s.MouseInverted = !oldMouse;
				s.AllowMusic = !oldMusic;
				s.VRRequestTimestamp = stamp;
				s.NED = new StringCollection { @"c:\proj\level.jed", "second" };
				s.Save();
				// A fresh instance is used so the asserts check what Save stored, not Default's
				// values in memory.
				Settings read = new Settings();
				Assert.Equal(!oldMouse, read.MouseInverted);
				Assert.Equal(!oldMusic, read.AllowMusic);
				Assert.Equal(stamp, read.VRRequestTimestamp);
				Assert.Equal(new[] { @"c:\proj\level.jed", "second" }, read.NED.Cast<string>());
			}
			finally
			{
				s.MouseInverted = oldMouse;
				s.AllowMusic = oldMusic;
				s.VRRequestTimestamp = oldStamp;
				s.NED = oldNed;
				s.Save();
			}
		}

		/// <summary>
		/// Xlib is called directly; XOpenDisplay(IntPtr.Zero) opens the default display.
		/// </summary>
		[DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(IntPtr name);
		[DllImport("libX11.so.6")] static extern int XCloseDisplay(IntPtr display);
		[DllImport("libX11.so.6")] static extern int XKeysymToKeycode(IntPtr display, IntPtr keysym);
		[DllImport("libX11.so.6")] static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr eventMask, byte[] xevent);
		[DllImport("libX11.so.6")] static extern int XFlush(IntPtr display);

		/// <summary>
		/// Sends an X KeyPress or KeyRelease for a keysym to the form, then pumps messages as the
		/// game loop does under Mono.
		/// </summary>
		static void XKey(IntPtr display, Form form, int keysym, bool down)
		{
			// XKeyEvent (64-bit): type, serial, send_event, display, window, root, subwindow, time,
			// x, y, x_root, y_root, state, keycode at 84, same_screen at 88.
			byte[] e = new byte[192];
			// In X11, 2 is KeyPress and 3 is KeyRelease; the display pointer goes at offset 24 and
			// the window at 32.
			BitConverter.GetBytes(down ? 2 : 3).CopyTo(e, 0);
			BitConverter.GetBytes(display.ToInt64()).CopyTo(e, 24);
			BitConverter.GetBytes(form.Handle.ToInt64()).CopyTo(e, 32);
			BitConverter.GetBytes(XKeysymToKeycode(display, (IntPtr)keysym)).CopyTo(e, 84);
			BitConverter.GetBytes(1).CopyTo(e, 88);
			// Mask 3 is KeyPressMask | KeyReleaseMask.
			XSendEvent(display, form.Handle, true, (IntPtr)3, e);
			XFlush(display);
			Pump();
		}

		static void Pump()
		{
			// About 100 ms of DoEvents gives the X server time to deliver the events to the form's
			// handlers.
			for (int i = 0; i < 20; i++)
			{
				Application.DoEvents();
				Thread.Sleep(5);
			}
		}

		[Fact]
		public void InputReportsKeyTransitionsOncePerFrame()
		{
			const int XK_w = 0x77, XK_Shift_R = 0xFFE2;
			Input.JKKey w = Input.VK_to_JK((Input.VirtualKey)'W'), rshift = Input.JKKey.DIK_RSHIFT;
			Assert.Equal(Input.JKKey.DIK_W, w);
			// These are Windows virtual-key codes: 0xA0 is VK_LSHIFT, 'f' (0x66) is VK_NUMPAD6 and
			// 'k' (0x6B) is VK_ADD.
			Assert.Equal(Input.JKKey.DIK_LSHIFT, Input.VK_to_JK((Input.VirtualKey)'\u00A0'));
			Assert.Equal(Input.JKKey.DIK_NUMPAD6, Input.VK_to_JK((Input.VirtualKey)'f'));
			Assert.Equal(Input.JKKey.DIK_ADD, Input.VK_to_JK((Input.VirtualKey)'k'));

			Input.Init();
			IntPtr display = XOpenDisplay(IntPtr.Zero);
			using (Form form = new Form())
			{
				form.Show();
				Pump();
				// A frame with no events sets the baseline before any key is sent.
				Input.Process(0, 0);

				XKey(display, form, XK_w, true);
				Input.Process(0.01, 0.01);
				Assert.True(Input.IsKeyDown(w) && Input.WasKeyPressed(w) && !Input.WasKeyReleased(w));
				// Held with auto-repeat: down, but no new press.
				XKey(display, form, XK_w, true);
				Input.Process(0.01, 0.01);
				Assert.True(Input.IsKeyDown(w) && !Input.WasKeyPressed(w));
				XKey(display, form, XK_w, false);
				Input.Process(0.01, 0.01);
				Assert.True(!Input.IsKeyDown(w) && Input.WasKeyReleased(w));

				// A tap between two frames counts as down, pressed and released in the next one; the
				// right Shift key keeps its own scan code.
				XKey(display, form, XK_Shift_R, true);
				XKey(display, form, XK_Shift_R, false);
				Input.Process(0.01, 0.01);
				Assert.True(Input.IsKeyDown(rshift) && Input.WasKeyPressed(rshift) && Input.WasKeyReleased(rshift));
				Assert.False(Input.IsKeyDown(Input.JKKey.DIK_LSHIFT));
				Input.Process(0.01, 0.01);
				// A frame with no new events clears every press and release flag, including w's
				// release from an earlier frame.
				Assert.False(Input.IsKeyDown(rshift) || Input.WasKeyPressed(rshift) || Input.WasKeyReleased(rshift) || Input.WasKeyReleased(w));
			}
			// The display is closed only after the form is disposed.
			XCloseDisplay(display);
		}
	}
}
