using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Valvilio.NED
{
	/// <summary>
	/// The editor's helpers: messages and prompts, maths, queries and the edits of the level geometry.
	/// </summary>
	public static class Utils
	{
		public enum MessageType { Info, Warning, Error }

		/// <summary>Digits after the point that JKRound keeps (the level file's precision).</summary>
		public const int XYZDecimals = 6;

		/// <summary>Digits after the point that UVRound keeps.</summary>
		public const int UVDecimals = 2;

		/// <summary>
		/// Shows msg in the editor's status bar and appends it to the Messages tab, and writes it to the
		/// log. Info and warnings reach the editor only while GlobalVars.ShowInfo / ShowWarnings are set;
		/// errors always do. May be called from any thread and while no editor exists (log only).
		/// </summary>
		public static void PanMessage(MessageType type, string msg)
		{
			msg = msg ?? string.Empty;
			switch (type)
			{
			case MessageType.Error: Log.Error(msg); break;
			case MessageType.Warning: Log.Warning(msg); break;
			default: Log.Info(msg); break;
			}
			if (type == MessageType.Info && !GlobalVars.ShowInfo)
				return;
			if (type == MessageType.Warning && !GlobalVars.ShowWarnings)
				return;

			var mf = GlobalVars.MsgForm;
			if (mf != null && !mf.IsDisposed)
				mf.AddMessage(type, msg);

			var main = GlobalVars.NedMain;
			if (main == null || main.IsDisposed || main.PMsg == null)
				return;
			Action show = () =>
			{
				main.PMsg.ForeColor = type == MessageType.Error ? Color.Red : type == MessageType.Warning ? Color.DarkOrange : SystemColors.ControlText;
				main.PMsg.Text = msg;
			};
			if (main.InvokeRequired)
				main.BeginInvoke(show);
			else
				show();
		}

		/// <summary>
		/// Asks for one line of text in a modal box. value gives the default text and, on OK, receives the
		/// answer; on Cancel it is left as it was.
		/// </summary>
		public static DialogResult InputBox(string caption, string prompt, ref string value)
		{
			using (var f = new Form())
			using (var label = new Label())
			using (var edit = new TextBox())
			using (var ok = new Button())
			using (var cancel = new Button())
			{
				f.Text = caption;
				f.FormBorderStyle = FormBorderStyle.FixedDialog;
				f.MinimizeBox = false;
				f.MaximizeBox = false;
				f.ShowInTaskbar = false;
				f.StartPosition = FormStartPosition.CenterParent;
				f.ClientSize = new Size(360, 98);

				label.Text = prompt;
				label.AutoEllipsis = true;
				label.Location = new Point(10, 10);
				label.Size = new Size(340, 18);

				edit.Text = value ?? string.Empty;
				edit.Location = new Point(10, 32);
				edit.Size = new Size(340, 20);
				edit.Name = "EBValue";

				ok.Text = "OK";
				ok.DialogResult = DialogResult.OK;
				ok.Location = new Point(194, 64);
				ok.Size = new Size(75, 23);

				cancel.Text = "Cancel";
				cancel.DialogResult = DialogResult.Cancel;
				cancel.Location = new Point(275, 64);
				cancel.Size = new Size(75, 23);

				f.Controls.AddRange(new Control[] { label, edit, ok, cancel });
				f.AcceptButton = ok;
				f.CancelButton = cancel;
				f.Shown += (s, e) => { edit.Focus(); edit.SelectAll(); };

				Form owner = GlobalVars.NedMain;
				DialogResult res = owner != null && !owner.IsDisposed && owner.Visible ? f.ShowDialog(owner) : f.ShowDialog();
				if (res == DialogResult.OK)
					value = edit.Text;
				return res;
			}
		}

		/// <summary>
		/// Rotates v right-handedly by angles in degrees: first by pch about X, then by rol about Z, then by
		/// yaw about Y. These are the editor's view axes (X right, Y up, Z out of the screen), the ones
		/// NedMain.SetRendFromPYR turns by and NedMain.sysGetPYR reads back; one call equals the three
		/// calls RotateVector(v, pch, 0, 0), (v, 0, rol, 0), (v, 0, 0, yaw).
		/// </summary>
		public static void RotateVector(ref Vec3 v, double pch, double rol, double yaw)
		{
			if (pch != 0)
			{
				double c = Math.Cos(MathLib.ToRad(pch)), s = Math.Sin(MathLib.ToRad(pch));
				v = new Vec3(v.x, c * v.y - s * v.z, s * v.y + c * v.z);
			}
			if (rol != 0)
			{
				double c = Math.Cos(MathLib.ToRad(rol)), s = Math.Sin(MathLib.ToRad(rol));
				v = new Vec3(c * v.x - s * v.y, s * v.x + c * v.y, v.z);
			}
			if (yaw != 0)
			{
				double c = Math.Cos(MathLib.ToRad(yaw)), s = Math.Sin(MathLib.ToRad(yaw));
				v = new Vec3(c * v.x + s * v.z, v.y, -s * v.x + c * v.z);
			}
		}

		/// <summary>
		/// The rotation of a thing with this orientation (degrees, the game's convention: roll about the
		/// forward Y axis, then pitch about X, then yaw about Z); its rows are the images of X, Y and Z.
		/// </summary>
		public static Mat4 CreateRotMatrix(double pch, double yaw, double rol)
		{
			return Mat4.RotationPYR(new Orient(pch, yaw, rol));
		}

		/// <summary>
		/// The orientation (pitch, yaw, roll in degrees, each in -180..180) whose CreateRotMatrix sends X,
		/// Y and Z to the orthonormal axes x, y and z.
		/// </summary>
		public static Orient GetJKPYR(Vec3 x, Vec3 y, Vec3 z)
		{
			// CreateRotMatrix(p, y, r) sends Y to (-sin yaw cos p, cos yaw cos p, sin p), X to a vector
			// whose z is -sin r cos p and Z to one whose z is cos r cos p; this reads the angles back.
			Orient res = Orient.Zero;
			double sp = MathLib.Clamp(y.z, -1.0, 1.0);
			res.pitch = MathLib.ToDeg(Math.Asin(sp));
			if (Math.Sqrt(y.x * y.x + y.y * y.y) > 1e-9)
			{
				res.yaw = MathLib.ToDeg(Math.Atan2(-y.x, y.y));
				res.roll = MathLib.ToDeg(Math.Atan2(-x.z, z.z));
			}
			else
			{
				// Looking straight up or down: yaw and roll turn about the same axis, so roll is 0 and
				// yaw is read from the x axis.
				res.yaw = MathLib.ToDeg(Math.Atan2(x.y, x.x));
			}
			res.pitch = CleanAngle(res.pitch);
			res.yaw = CleanAngle(res.yaw);
			res.roll = CleanAngle(res.roll);
			return res;
		}

		/// <summary>Rounds away float noise, so 1e-15 and -0 become 0.</summary>
		static double CleanAngle(double a)
		{
			a = Math.Round(a, 6);
			return a == 0 ? 0 : a;
		}

		/// <summary>d with exactly decimals digits after the point, invariant culture, never "-0.000".</summary>
		public static string dstr(double d, int decimals)
		{
			return Format(Math.Round(d, Math.Max(0, Math.Min(15, decimals))), "F" + Math.Max(0, decimals));
		}

		/// <summary>As dstr: d with exactly decimals digits after the point, invariant culture (OBJ output).</summary>
		public static string ostr(double d, int decimals)
		{
			return dstr(d, decimals);
		}

		static string Format(double d, string format)
		{
			string res = d.ToString(format, CultureInfo.InvariantCulture);
			// A negative number that rounds to zero prints as "-0..."; the sign is dropped.
			if (res.StartsWith("-") && res.TrimStart('-').Trim('0', '.').Length == 0)
				res = res.Substring(1);
			return res;
		}

		/// <summary>i + 1, wrapping to 0 at count (0 when count is 0).</summary>
		public static int NextIdx(int i, int count)
		{
			if (count <= 0)
				return 0;
			int n = (i + 1) % count;
			return n < 0 ? n + count : n;
		}

		/// <summary>A texture coordinate (pixels) rounded to UVDecimals digits, as the level file keeps it.</summary>
		public static double UVRound(double d)
		{
			double r = Math.Round(d, UVDecimals);
			return r == 0 ? 0 : r;
		}

		/// <summary>Rounds each coordinate to XYZDecimals digits, as the level file keeps it.</summary>
		public static void JKRound(ref Vec3 v)
		{
			v.x = Math.Round(v.x, XYZDecimals);
			v.y = Math.Round(v.y, XYZDecimals);
			v.z = Math.Round(v.z, XYZDecimals);
			if (v.x == 0) v.x = 0;
			if (v.y == 0) v.y = 0;
			if (v.z == 0) v.z = 0;
		}

		/// <summary>
		/// Intersection x of the (endless) line through p0 and p1 with the plane n*x = d; false, with x = p0,
		/// if the line is parallel to the plane.
		/// </summary>
		public static bool PlaneLineXn(Vec3 n, double d, Vec3 p0, Vec3 p1, out Vec3 x)
		{
			Vec3 dir = p1 - p0;
			double denom = n * dir;
			if (Math.Abs(denom) < 1e-12)
			{
				x = p0;
				return false;
			}
			double t = (d - n * p0) / denom;
			x = p0 + dir * t;
			return true;
		}

		/// <summary>Intersection x of the line through p0 and p1 with the plane through p with normal n; false if they are parallel.</summary>
		public static bool PlaneLineXnNew(Vec3 n, Vec3 p, Vec3 p0, Vec3 p1, out Vec3 x)
		{
			return PlaneLineXn(n, n * p, p0, p1, out x);
		}

		/// <summary>Parses "x y z" (blanks or commas between); null unless the text is exactly three numbers.</summary>
		public static Vec3? ValVector(string s)
		{
			double[] d = ParseNumbers(s, 3);
			if (d == null)
				return null;
			return new Vec3(d[0], d[1], d[2]);
		}

		/// <summary>Parses "pitch yaw roll" (blanks or commas between); null unless the text is exactly three numbers.</summary>
		public static Orient? ValOrient(string s)
		{
			double[] d = ParseNumbers(s, 3);
			if (d == null)
				return null;
			return new Orient(d[0], d[1], d[2]);
		}

		static double[] ParseNumbers(string s, int count)
		{
			if (s == null)
				return null;
			string[] parts = s.Split(new char[] { ' ', '\t', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length != count)
				return null;
			double[] res = new double[count];
			for (int i = 0; i < count; i++)
				if (!double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out res[i])
					|| double.IsNaN(res[i]) || double.IsInfinity(res[i]))
					return null;
			return res;
		}

		/// <summary>Turns v, relative to the hierarchy node, into a model position.</summary>
		public static void OffsetByNode(JKLevel level, int node, ref Vec3 v)
		{
			throw new NotImplementedException();
		}

		/// <summary>Turns the model position v into a position relative to the hierarchy node.</summary>
		public static void UnOffsetByNode(JKLevel level, int node, ref Vec3 v)
		{
			throw new NotImplementedException();
		}

		/// <summary>Snaps v to the nearest sector vertex within maxDist; false if there is none.</summary>
		public static bool GetNearestVX(JKLevel level, ref Vec3 v, double maxDist)
		{
			throw new NotImplementedException();
		}

		/// <summary>The box around the sector's vertices; Box3.Empty for a sector without vertices.</summary>
		public static Box3 FindBBox(JKSector sec)
		{
			if (sec.vertices.Count == 0)
				return Box3.Empty;
			Vec3 min = sec.vertices[0].v, max = min;
			foreach (JKVertex vx in sec.vertices)
			{
				min = new Vec3(Math.Min(min.x, vx.v.x), Math.Min(min.y, vx.v.y), Math.Min(min.z, vx.v.z));
				max = new Vec3(Math.Max(max.x, vx.v.x), Math.Max(max.y, vx.v.y), Math.Max(max.z, vx.v.z));
			}
			return new Box3(min, max);
		}

		/// <summary>The centre of the sector's bounding box.</summary>
		public static Vec3 FindCenter(JKSector sec)
		{
			return FindBBox(sec).Center;
		}

		/// <summary>The mean of the surface's vertices.</summary>
		public static Vec3 CalcSurfCenter(JKSurface surf)
		{
			return surf.Centroid;
		}

		/// <summary>Index of the sector the thing is in, -1 if none.</summary>
		public static int FindSectorForThing(JKThing thing)
		{
			throw new NotImplementedException();
		}

		/// <summary>True for a "container>path" name of a file inside a GOB/GOO.</summary>
		public static bool IsInContainer(string file)
		{
			return FileOperations.IsInContainer(file);
		}

		public static void TranslateSectors(JKLevel level, SCMultiSel sel, int sc, Vec3 d)
		{
			throw new NotImplementedException();
		}

		public static void TranslateSurfaces(JKLevel level, SFMultiSel sel, int sc, int sf, Vec3 d)
		{
			throw new NotImplementedException();
		}

		public static void TranslateVertices(JKLevel level, VXMultiSel sel, int sc, int vx, Vec3 d)
		{
			throw new NotImplementedException();
		}

		public static void TranslateEdges(JKLevel level, EDMultiSel sel, int sc, int sf, int ed, Vec3 d)
		{
			throw new NotImplementedException();
		}

		public static void TranslateThings(JKLevel level, THMultiSel sel, int th, Vec3 d, bool moveFrames)
		{
			throw new NotImplementedException();
		}

		public static void TranslateThingKeepFrame(JKLevel level, int th, Vec3 d)
		{
			throw new NotImplementedException();
		}

		public static void TranslateFrames(JKLevel level, FRMultiSel sel, int th, int fr, Vec3 d)
		{
			throw new NotImplementedException();
		}

		public static void TranslateLights(JKLevel level, LTMultiSel sel, int lt, Vec3 d)
		{
			throw new NotImplementedException();
		}

		public static bool MakeAdjoin(JKSurface surf)
		{
			throw new NotImplementedException();
		}

		public static bool MakeAdjoinSCUP(JKSurface surf, int firstSector)
		{
			throw new NotImplementedException();
		}

		public static bool Unadjoin(JKSurface surf)
		{
			throw new NotImplementedException();
		}

		public static bool AdjoinSectors(JKSector sec1, JKSector sec2)
		{
			throw new NotImplementedException();
		}

		public static bool UnadjoinSectors(JKSector sec1, JKSector sec2)
		{
			throw new NotImplementedException();
		}

		public static bool ConnectSectors(JKSector sec1, JKSector sec2)
		{
			throw new NotImplementedException();
		}

		public static bool ConnectSurfaces(JKSurface surf1, JKSurface surf2)
		{
			throw new NotImplementedException();
		}

		public static void StitchSurfaces(JKSurface surf1, JKSurface surf2)
		{
			throw new NotImplementedException();
		}

		public static void FlipSurfaces(JKLevel level, SFMultiSel sel)
		{
			throw new NotImplementedException();
		}

		public static void DuplicateSector(JKSector src, JKSector dst, Vec3 org, Vec3 x, Vec3 y, Vec3 z, Vec3 dest)
		{
			throw new NotImplementedException();
		}

		public static void ExtrudeSurface(JKSurface surf, double by)
		{
			throw new NotImplementedException();
		}

		public static void CleaveSector(JKSector sec, Vec3 n, Vec3 p)
		{
			throw new NotImplementedException();
		}

		public static void CleaveSurface(JKSurface surf, Vec3 n, Vec3 p)
		{
			throw new NotImplementedException();
		}

		public static void CleaveEdge(JKSurface surf, int ed, Vec3 n, Vec3 p)
		{
			throw new NotImplementedException();
		}

		/// <summary>The merged sector, null if they were not merged.</summary>
		public static JKSector MergeSectors(JKSector sec1, JKSector sec2)
		{
			throw new NotImplementedException();
		}

		/// <summary>The merged surface, null if they were not merged.</summary>
		public static JKSurface MergeSurfaces(JKSurface surf1, JKSurface surf2)
		{
			throw new NotImplementedException();
		}

		public static bool MergeSurfacesAt(JKSurface surf, int ed)
		{
			throw new NotImplementedException();
		}

		public static int MergeVertices(JKLevel level, VXMultiSel sel)
		{
			throw new NotImplementedException();
		}

		public static void DeleteSector(JKLevel level, int sc)
		{
			throw new NotImplementedException();
		}

		public static void DeleteThing(JKLevel level, int th)
		{
			throw new NotImplementedException();
		}

		public static void DeleteLight(JKLevel level, int lt)
		{
			throw new NotImplementedException();
		}

		public static bool DeleteVertex(JKSector sec, int vx, bool multi)
		{
			throw new NotImplementedException();
		}

		public static void DeleteCOG(JKLevel level, int n)
		{
			throw new NotImplementedException();
		}

		public static void CalcLighting(JKLevel level, SCMultiSel sel, bool threaded)
		{
			throw new NotImplementedException();
		}

		public static void CalcLightingNew(JKLevel level, SCMultiSel sel, bool threaded)
		{
			throw new NotImplementedException();
		}
	}
}
