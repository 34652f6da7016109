using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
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

		/// <summary>
		/// Turns v, given in the frame of the hierarchy node, into a model position: the node's
		/// rotation and position, then its parent's, up to the root (as JKModel places meshes).
		/// </summary>
		public static void OffsetByNode(JKLevel level, int node, ref Vec3 v)
		{
			foreach (JKModel.HNode h in NodeChain(level, node))
				v = v.Transformed(h.orient.Matrix) + h.pos;
		}

		/// <summary>Turns the model position v into a position in the frame of the hierarchy node (the inverse of OffsetByNode).</summary>
		public static void UnOffsetByNode(JKLevel level, int node, ref Vec3 v)
		{
			List<JKModel.HNode> chain = NodeChain(level, node);
			for (int i = chain.Count - 1; i >= 0; i--)
				v = (v - chain[i].pos).Transformed(chain[i].orient.Matrix.Inverse);
		}

		/// <summary>The node and its ancestors, nearest first; a parent loop ends the chain.</summary>
		static List<JKModel.HNode> NodeChain(JKLevel level, int node)
		{
			List<JKModel.HNode> chain = new List<JKModel.HNode>();
			while (node >= 0 && node < level.hnodes.Count && chain.Count < level.hnodes.Count)
			{
				chain.Add(level.hnodes[node]);
				node = level.hnodes[node].parent;
			}
			return chain;
		}

		/// <summary>Snaps v to the nearest sector vertex within maxDist; false, with v unchanged, if there is none.</summary>
		public static bool GetNearestVX(JKLevel level, ref Vec3 v, double maxDist)
		{
			double best = maxDist;
			Vec3? found = null;
			foreach (JKSector sec in level.sectors)
				foreach (JKVertex vx in sec.vertices)
				{
					double d = (vx.v - v).Magnitude;
					if (d <= best)
					{
						best = d;
						found = vx.v;
					}
				}
			if (found == null)
				return false;
			v = found.Value;
			return true;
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

		/// <summary>Index of the sector the thing is in (its own sector first), -1 if none.</summary>
		public static int FindSectorForThing(JKThing thing)
		{
			JKLevel level = thing.level ?? GlobalVars.Level;
			if (thing.sec != null && IsInSector(thing.sec, thing.pos) && level.sectors.Contains(thing.sec))
				return level.sectors.IndexOf(thing.sec);
			return SectorAt(level, thing.pos);
		}

		/// <summary>Index of the first sector containing p, -1 if none.</summary>
		public static int SectorAt(JKLevel level, Vec3 p)
		{
			for (int i = 0; i < level.sectors.Count; i++)
				if (IsInSector(level.sectors[i], p))
					return i;
			return -1;
		}

		/// <summary>
		/// True when p is on the inner side of (or on) every surface of the sector, whose normals
		/// point inwards; a sector of fewer than four surfaces contains nothing.
		/// </summary>
		public static bool IsInSector(JKSector sec, Vec3 p)
		{
			int planes = 0;
			foreach (JKSurface surf in sec.surfaces)
			{
				if (surf.vertices.Count < 3 || surf.normal * surf.normal < 0.5)
					continue;
				if (surf.normal * (p - surf.vertices[0].v) < -Eps)
					return false;
				planes++;
			}
			return planes >= 4;
		}

		/// <summary>True for a "container>path" name of a file inside a GOB/GOO.</summary>
		public static bool IsInContainer(string file)
		{
			return FileOperations.IsInContainer(file);
		}

		#region Helpers of the edits

		/// <summary>Points closer than this are one vertex; a vertex closer than this to a plane lies on it.</summary>
		public const double Eps = 1e-4;

		/// <summary>Light intensity that gives a vertex at the light's centre full brightness (1).</summary>
		public const double LightScale = 10.0;

		static bool SamePos(Vec3 a, Vec3 b)
		{
			return (a - b).Magnitude < Eps;
		}

		static bool Same(Vertex a, Vertex b)
		{
			return a == b || SamePos(a.v, b.v);
		}

		static int Wrap(int i, int n)
		{
			return ((i % n) + n) % n;
		}

		static void Changed(JKSector sec, bool lights = true)
		{
			GlobalVars.NedMain?.SectorChanged(sec, lights);
		}

		static void Recalc(JKSector sec)
		{
			foreach (JKSurface surf in sec.surfaces)
				if (surf.vertices.Count >= 3)
					surf.Recalc();
		}

		static JKSurface GetSurf(JKLevel level, int sc, int sf)
		{
			if (sc < 0 || sc >= level.sectors.Count || sf < 0 || sf >= level.sectors[sc].surfaces.Count)
				return null;
			return level.sectors[sc].surfaces[sf];
		}

		/// <summary>The current index (when valid) and the selected ones, each once.</summary>
		static List<int> SelPlus(MultiSel sel, int cur, int count)
		{
			List<int> res = new List<int>();
			if (cur >= 0 && cur < count)
				res.Add(cur);
			for (int i = 0; i < sel.Count; i++)
				if (sel[i] >= 0 && sel[i] < count && !res.Contains(sel[i]))
					res.Add(sel[i]);
			return res;
		}

		/// <summary>Copies what a surface looks like (not its vertices or adjoin).</summary>
		static void CopySurfaceProps(JKSurface from, JKSurface to)
		{
			to.adjoinFlags = from.adjoinFlags;
			to.material = from.material;
			to.surfaceFlags = from.surfaceFlags;
			to.faceFlags = from.faceFlags;
			if (to.geo != from.geo)
				to.SetGeo("Copy", from.geo);
			to.light = from.light;
			to.tex = from.tex;
			to.extraLight = from.extraLight;
			to.texScale = from.texScale;
		}

		static void AddVertex(JKSurface surf, Vertex v, TexVertex tv)
		{
			int i = surf.AddVertex(v);
			if (tv != null)
				surf.texvertices[i].Assign(tv);
		}

		/// <summary>b is a's mirror: the same corners walked the other way (the two sides of one opening).</summary>
		public static bool IsMirror(JKSurface a, JKSurface b)
		{
			int n = a.vertices.Count;
			if (n < 3 || b.vertices.Count != n)
				return false;
			for (int k = 0; k < n; k++)
			{
				int i = 0;
				while (i < n && SamePos(a.vertices[i].v, b.vertices[Wrap(k - i, n)].v))
					i++;
				if (i == n)
					return true;
			}
			return false;
		}

		/// <summary>Adjoins a and b to each other; a new opening (open) loses its materials, lets things pass and is not drawn.</summary>
		static void Link(JKSurface a, JKSurface b, bool open)
		{
			a.adjoin = b;
			b.adjoin = a;
			if (open)
			{
				a.material = string.Empty;
				b.material = string.Empty;
				a.surfaceFlags &= ~Surface.Flag.Impassible;
				b.surfaceFlags &= ~Surface.Flag.Impassible;
				a.SetGeo("Link", Surface.GeoModeType.NotRendered);
				b.SetGeo("Link", Surface.GeoModeType.NotRendered);
			}
		}

		/// <summary>Ends the surface's adjoin on both sides; an opening that becomes a wall is made a wall again (MakeWall).</summary>
		static void Unlink(JKSurface surf)
		{
			JKSurface other = surf.adjoin;
			surf.adjoin = null;
			MakeWall(surf);
			if (other != null && other.adjoin == surf)
			{
				other.adjoin = null;
				MakeWall(other);
			}
		}

		/// <summary>
		/// An opening made a wall again stops things and is drawn; without material it takes the
		/// first material of its sector's walls, else dflt.mat.
		/// </summary>
		static void MakeWall(JKSurface surf)
		{
			surf.surfaceFlags |= Surface.Flag.Impassible;
			if (surf.geo == Surface.GeoModeType.NotRendered)
				surf.SetGeo("MakeWall", Surface.GeoModeType.Textured);
			if (!string.IsNullOrEmpty(surf.material))
				return;
			JKSurface wall = surf.sector.surfaces.FirstOrDefault(s => s.adjoin == null && !string.IsNullOrEmpty(s.material));
			surf.material = wall != null ? wall.material : "dflt.mat";
		}

		/// <summary>Points the cog values that refer to a matching object at another (null: at none).</summary>
		static void ReplaceCogRefs(JKLevel level, Func<object, bool> match, object with)
		{
			foreach (JKCOG cog in level.cogs)
				foreach (COGValue val in cog.vals)
					if (val.obj != null && match(val.obj))
					{
						Undo.SaveCogRefUndo(val);
						val.obj = with;
					}
		}

		/// <summary>Removes a surface from its sector, with its adjoin and the cog references to it.</summary>
		static void RemoveSurface(JKSurface surf)
		{
			if (surf.adjoin != null)
			{
				Undo.SaveSecUndo(surf.adjoin.sector, Undo.Change.Changed, Undo.SectorChange.Both);
				Changed(surf.adjoin.sector);
				Unlink(surf);
			}
			ReplaceCogRefs(surf.sector.level, o => o == surf, null);
			surf.sector.surfaces.Remove(surf);
		}

		/// <summary>Drops the vertices no surface of the sector uses and renumbers.</summary>
		static void PackVertices(JKSector sec)
		{
			HashSet<Vertex> used = new HashSet<Vertex>();
			foreach (JKSurface surf in sec.surfaces)
				foreach (Vertex v in surf.vertices)
					used.Add(v);
			sec.vertices.RemoveAll(v => !used.Contains(v));
			sec.Renumber();
		}

		/// <summary>
		/// The texture's gradients on the surface: u(p) = u(vertex 0) + gu*(p - vertex 0), the same
		/// for v. False for a surface without a proper triangle.
		/// </summary>
		static bool UVGradients(JKSurface s, out Vec3 gu, out Vec3 gv)
		{
			gu = gv = Vec3.Zero;
			int i1, i2;
			if (s.vertices.Count < 3 || !s.FindTri(0, out i1, out i2))
				return false;
			Vec3 d1 = s.vertices[i1].v - s.vertices[0].v, d2 = s.vertices[i2].v - s.vertices[0].v;
			double a = d1 * d1, b = d1 * d2, c = d2 * d2, det = a * c - b * b;
			if (Math.Abs(det) < 1e-12)
				return false;
			Vec2 t1 = s.texvertices[i1].v - s.texvertices[0].v, t2 = s.texvertices[i2].v - s.texvertices[0].v;
			gu = d1 * ((c * t1.x - b * t2.x) / det) + d2 * ((a * t2.x - b * t1.x) / det);
			gv = d1 * ((c * t1.y - b * t2.y) / det) + d2 * ((a * t2.y - b * t1.y) / det);
			return true;
		}

		static Vec2 UVAt(Vec3 gu, Vec3 gv, Vec3 refp, Vec2 reft, Vec3 p)
		{
			return new Vec2(UVRound(reft.x + gu * (p - refp)), UVRound(reft.y + gv * (p - refp)));
		}

		static TexVertex Lerp(TexVertex a, TexVertex b, double t)
		{
			TexVertex r = new TexVertex();
			r.v = new Vec2(UVRound(a.v.x + (b.v.x - a.v.x) * t), UVRound(a.v.y + (b.v.y - a.v.y) * t));
			r.intensity = a.intensity + (b.intensity - a.intensity) * t;
			r.r = a.r + (b.r - a.r) * t;
			r.g = a.g + (b.g - a.g) * t;
			r.b = a.b + (b.b - a.b) * t;
			return r;
		}

		#endregion

		#region Moving

		public static void TranslateSectors(JKLevel level, SCMultiSel sel, int sc, Vec3 d)
		{
			List<Vertex> vxs = new List<Vertex>();
			foreach (int n in SelPlus(sel, sc, level.sectors.Count))
				vxs.AddRange(level.sectors[n].vertices);
			MoveVertices(vxs, d);
		}

		public static void TranslateSurfaces(JKLevel level, SFMultiSel sel, int sc, int sf, Vec3 d)
		{
			List<Vertex> vxs = new List<Vertex>();
			JKSurface surf = GetSurf(level, sc, sf);
			if (surf != null)
				vxs.AddRange(surf.vertices);
			for (int i = 0; i < sel.Count; i++)
			{
				sel.GetSCSF(i, out sc, out sf);
				if ((surf = GetSurf(level, sc, sf)) != null)
					vxs.AddRange(surf.vertices);
			}
			MoveVertices(vxs, d);
		}

		public static void TranslateVertices(JKLevel level, VXMultiSel sel, int sc, int vx, Vec3 d)
		{
			List<Vertex> vxs = new List<Vertex>();
			for (int i = -1; i < sel.Count; i++)
			{
				if (i >= 0)
					sel.GetSCVX(i, out sc, out vx);
				if (sc >= 0 && sc < level.sectors.Count && vx >= 0 && vx < level.sectors[sc].vertices.Count)
					vxs.Add(level.sectors[sc].vertices[vx]);
			}
			MoveVertices(vxs, d);
		}

		public static void TranslateEdges(JKLevel level, EDMultiSel sel, int sc, int sf, int ed, Vec3 d)
		{
			List<Vertex> vxs = new List<Vertex>();
			for (int i = -1; i < sel.Count; i++)
			{
				if (i >= 0)
					sel.GetSCSFED(i, out sc, out sf, out ed);
				JKSurface surf = GetSurf(level, sc, sf);
				if (surf != null && ed >= 0 && ed < surf.vertices.Count)
				{
					vxs.Add(surf.vertices[ed]);
					vxs.Add(surf.vertices[surf.NextVX(ed)]);
				}
			}
			MoveVertices(vxs, d);
		}

		/// <summary>Moves the vertices (each once) by d, see ShiftVertices.</summary>
		static void MoveVertices(IEnumerable<Vertex> vxs, Vec3 d)
		{
			Dictionary<Vertex, Vec3> moves = new Dictionary<Vertex, Vec3>();
			foreach (Vertex v in vxs)
				moves[v] = d;
			ShiftVertices(moves);
		}

		/// <summary>
		/// Moves each vertex by its offset. The vertices of adjoined sectors at the same place move
		/// with it, so openings stay matched and neighbours keep their shared corners. Surfaces
		/// that move only in part keep their texture where it was (laid out from a vertex that stays);
		/// surfaces that move whole take their texture along. Saves undo for every sector touched.
		/// </summary>
		static void ShiftVertices(Dictionary<Vertex, Vec3> moves)
		{
			Queue<Vertex> queue = new Queue<Vertex>(moves.Keys);
			while (queue.Count > 0)
			{
				JKVertex v = queue.Dequeue() as JKVertex;
				if (v == null || v.Sector == null)
					continue;
				foreach (JKSurface surf in v.Sector.surfaces)
				{
					if (surf.adjoin == null || !surf.vertices.Contains(v))
						continue;
					foreach (Vertex w in surf.adjoin.vertices)
						if (!moves.ContainsKey(w) && SamePos(w.v, v.v))
						{
							moves[w] = moves[v];
							queue.Enqueue(w);
						}
				}
			}
			HashSet<JKSector> secs = new HashSet<JKSector>(moves.Keys.OfType<JKVertex>().Select(v => v.Sector).Where(s => s != null));
			var relay = new List<Tuple<JKSurface, Vertex, Vec2, Vec3, Vec3>>();
			foreach (JKSector sec in secs)
			{
				Undo.SaveSecUndo(sec, Undo.Change.Changed, Undo.SectorChange.Geo);
				foreach (JKSurface surf in sec.surfaces)
				{
					int stay = surf.vertices.FindIndex(v => !moves.ContainsKey(v));
					Vec3 gu, gv;
					if (stay != -1 && surf.vertices.Any(moves.ContainsKey) && UVGradients(surf, out gu, out gv))
						relay.Add(Tuple.Create(surf, surf.vertices[stay], surf.texvertices[stay].v, gu, gv));
				}
			}
			foreach (KeyValuePair<Vertex, Vec3> m in moves)
				m.Key.v += m.Value;
			foreach (var r in relay)
				for (int i = 0; i < r.Item1.vertices.Count; i++)
					r.Item1.texvertices[i].v = UVAt(r.Item4, r.Item5, r.Item2.v, r.Item3, r.Item1.vertices[i].v);
			foreach (JKSector sec in secs)
			{
				Recalc(sec);
				Changed(sec);
			}
		}

		public static void TranslateThings(JKLevel level, THMultiSel sel, int th, Vec3 d, bool moveFrames)
		{
			foreach (int n in SelPlus(sel, th, level.things.Count))
			{
				JKThing thing = level.things[n];
				Undo.SaveThingUndo(thing, Undo.Change.Changed);
				thing.pos += d;
				if (moveFrames)
					for (int i = 0; i < thing.vals.Count; i++)
						MoveFrame(thing, i, d);
				PlaceThing(level, thing);
			}
		}

		/// <summary>Moves the thing; its frames stay where they are.</summary>
		public static void TranslateThingKeepFrame(JKLevel level, int th, Vec3 d)
		{
			if (th < 0 || th >= level.things.Count)
				return;
			JKThing thing = level.things[th];
			Undo.SaveThingUndo(thing, Undo.Change.Changed);
			thing.pos += d;
			PlaceThing(level, thing);
		}

		/// <summary>Moves the selected frames and the current one (fr is an index into the thing's values; -1 moves the thing).</summary>
		public static void TranslateFrames(JKLevel level, FRMultiSel sel, int th, int fr, Vec3 d)
		{
			List<int> done = new List<int>();
			for (int i = -1; i < sel.Count; i++)
			{
				if (i >= 0)
					sel.GetTHFR(i, out th, out fr);
				if (th < 0 || th >= level.things.Count || done.Contains(JKLevel.FRtoInt(th, fr)))
					continue;
				done.Add(JKLevel.FRtoInt(th, fr));
				if (fr == -1)
				{
					TranslateThingKeepFrame(level, th, d);
					continue;
				}
				JKThing thing = level.things[th];
				Undo.SaveThingUndo(thing, Undo.Change.Changed);
				MoveFrame(thing, fr, d);
				GlobalVars.NedMain?.ThingChanged(thing);
			}
		}

		static void MoveFrame(JKThing thing, int n, Vec3 d)
		{
			if (n < 0 || n >= thing.vals.Count || !thing.vals[n].name.Equals("frame", StringComparison.InvariantCultureIgnoreCase))
				return;
			Vec3 p;
			Orient o;
			thing.vals[n].GetFrame(out p, out o);
			thing.vals[n].SetFrame(p + d, o);
		}

		/// <summary>Puts the thing into the sector it now is in (none when outside all).</summary>
		static void PlaceThing(JKLevel level, JKThing thing)
		{
			int sc = FindSectorForThing(thing);
			thing.sec = sc == -1 ? null : level.sectors[sc];
			GlobalVars.NedMain?.ThingChanged(thing);
		}

		public static void TranslateLights(JKLevel level, LTMultiSel sel, int lt, Vec3 d)
		{
			foreach (int n in SelPlus(sel, lt, level.lights.Count))
			{
				Undo.SaveLightUndo(level, level.lights[n], Undo.Change.Changed);
				level.lights[n].Pos += d;
			}
			GlobalVars.NedMain?.LevelChanged(true);
		}

		#endregion

		#region Adjoins

		/// <summary>Adjoins the surface to the mirror surface of another sector; false if there is none free.</summary>
		public static bool MakeAdjoin(JKSurface surf)
		{
			return AdjoinToAny(surf, 0, true);
		}

		/// <summary>
		/// As MakeAdjoin, among the sectors from firstSector on only (the copies CopySectorsAt just
		/// made, whose surfaces DuplicateSector marked with nadj 1); the copies keep their materials.
		/// </summary>
		public static bool MakeAdjoinSCUP(JKSurface surf, int firstSector)
		{
			surf.nadj = 0;
			return AdjoinToAny(surf, firstSector, false);
		}

		static bool AdjoinToAny(JKSurface surf, int first, bool open)
		{
			if (surf.adjoin != null)
				return false;
			JKLevel level = surf.sector.level;
			for (int i = Math.Max(0, first); i < level.sectors.Count; i++)
			{
				if (level.sectors[i] == surf.sector)
					continue;
				foreach (JKSurface s in level.sectors[i].surfaces)
					if (s.adjoin == null && IsMirror(surf, s))
					{
						SaveLink(surf, s, open);
						return true;
					}
			}
			return false;
		}

		static void SaveLink(JKSurface a, JKSurface b, bool open)
		{
			Undo.SaveSecUndo(a.sector, Undo.Change.Changed, Undo.SectorChange.Val);
			Undo.SaveSecUndo(b.sector, Undo.Change.Changed, Undo.SectorChange.Val);
			Link(a, b, open);
			Changed(a.sector);
			Changed(b.sector);
		}

		/// <summary>Ends the surface's adjoin (on both sides); false if it had none.</summary>
		public static bool Unadjoin(JKSurface surf)
		{
			if (surf.adjoin == null)
				return false;
			JKSurface other = surf.adjoin;
			Undo.SaveSecUndo(surf.sector, Undo.Change.Changed, Undo.SectorChange.Val);
			Undo.SaveSecUndo(other.sector, Undo.Change.Changed, Undo.SectorChange.Val);
			Unlink(surf);
			Changed(surf.sector);
			Changed(other.sector);
			return true;
		}

		/// <summary>Adjoins every free surface of sec1 to its free mirror in sec2; false if none was formed.</summary>
		public static bool AdjoinSectors(JKSector sec1, JKSector sec2)
		{
			bool any = false;
			if (sec1 == sec2)
				return false;
			foreach (JKSurface a in sec1.surfaces)
			{
				if (a.adjoin != null)
					continue;
				JKSurface b = sec2.surfaces.FirstOrDefault(s => s.adjoin == null && IsMirror(a, s));
				if (b != null)
				{
					SaveLink(a, b, true);
					any = true;
				}
			}
			return any;
		}

		/// <summary>Ends every adjoin between the two sectors; false if there was none.</summary>
		public static bool UnadjoinSectors(JKSector sec1, JKSector sec2)
		{
			bool any = false;
			foreach (JKSurface a in sec1.surfaces.Concat(sec2.surfaces).ToList())
				if (a.adjoin != null && a.adjoin.sector == (a.sector == sec1 ? sec2 : sec1))
					any |= Unadjoin(a);
			return any;
		}

		/// <summary>Connects the closest pair of facing free surfaces of the two sectors with the same number of vertices (see ConnectSurfaces).</summary>
		public static bool ConnectSectors(JKSector sec1, JKSector sec2)
		{
			JKSurface b1 = null, b2 = null;
			double best = double.MaxValue;
			foreach (JKSurface a in sec1.surfaces)
				foreach (JKSurface b in sec2.surfaces)
				{
					if (a.adjoin != null || b.adjoin != null || a.vertices.Count < 3 || a.vertices.Count != b.vertices.Count || a.normal * b.normal > -0.9)
						continue;
					double d = (a.Centroid - b.Centroid).Magnitude;
					if (d < best)
					{
						best = d;
						b1 = a;
						b2 = b;
					}
				}
			if (sec1 == sec2 || b1 == null)
			{
				PanMessage(MessageType.Warning, "The sectors have no facing surfaces with the same number of vertices");
				return false;
			}
			return ConnectSurfaces(b1, b2);
		}

		/// <summary>
		/// Moves the corners of surf2 onto those of surf1 (paired the way that moves them least;
		/// vertices of sectors adjoined to surf2's sector move along) and adjoins the two.
		/// </summary>
		public static bool ConnectSurfaces(JKSurface surf1, JKSurface surf2)
		{
			int n = surf1.vertices.Count;
			if (surf1.sector == surf2.sector || n < 3 || surf2.vertices.Count != n || surf1.adjoin != null || surf2.adjoin != null)
			{
				PanMessage(MessageType.Warning, "Only free surfaces of two sectors with the same number of vertices can be connected");
				return false;
			}
			int best = 0;
			double bestd = double.MaxValue;
			for (int k = 0; k < n; k++)
			{
				double d = 0;
				for (int i = 0; i < n; i++)
					d += (surf1.vertices[i].v - surf2.vertices[Wrap(k - i, n)].v).Magnitude;
				if (d < bestd)
				{
					bestd = d;
					best = k;
				}
			}
			Dictionary<Vertex, Vec3> moves = new Dictionary<Vertex, Vec3>();
			for (int i = 0; i < n; i++)
			{
				Vertex w = surf2.vertices[Wrap(best - i, n)];
				moves[w] = surf1.vertices[i].v - w.v;
			}
			ShiftVertices(moves);
			SaveLink(surf1, surf2, true);
			return true;
		}

		/// <summary>
		/// Lays surf2's texture out as the continuation of surf1's: across the edge they share it
		/// folds from surf1's plane into surf2's; without a shared edge it is projected, from a
		/// shared corner or else from surf1's first vertex.
		/// </summary>
		public static void StitchSurfaces(JKSurface surf1, JKSurface surf2)
		{
			Vec3 gu, gv;
			if (surf1 == surf2 || surf2.vertices.Count < 3 || !UVGradients(surf1, out gu, out gv))
				return;
			Vec3 n2 = surf2.normal;
			Vec3 refp = surf1.vertices[0].v;
			Vec2 reft = surf1.texvertices[0].v;
			Vec3 gu2 = gu - n2 * (gu * n2), gv2 = gv - n2 * (gv * n2);
			for (int i = 0; i < surf1.vertices.Count; i++)
			{
				Vec3 a = surf1.vertices[i].v, b = surf1.vertices[surf1.NextVX(i)].v;
				if (!surf2.vertices.Any(v => SamePos(v.v, a)))
					continue;
				refp = a;
				reft = surf1.texvertices[i].v;
				if (!surf2.vertices.Any(v => SamePos(v.v, b)))
					continue;
				Vec3 e = (b - a).Unit;
				Vec3 p1 = (e ^ surf1.normal).Unit, p2 = (e ^ n2).Unit;
				if (p1 * (surf1.Centroid - a) > 0)
					p1 = -p1;
				if (p2 * (surf2.Centroid - a) < 0)
					p2 = -p2;
				gu2 = e * (gu * e) + p2 * (gu * p1);
				gv2 = e * (gv * e) + p2 * (gv * p1);
				break;
			}
			Undo.SaveSecUndo(surf2.sector, Undo.Change.Changed, Undo.SectorChange.Geo);
			for (int i = 0; i < surf2.vertices.Count; i++)
				surf2.texvertices[i].v = UVAt(gu2, gv2, refp, reft, surf2.vertices[i].v);
			surf2.texScale = surf1.texScale;
			Changed(surf2.sector, false);
		}

		/// <summary>Reverses the vertex order (and so the normal) of the selected surfaces; one undo record.</summary>
		public static void FlipSurfaces(JKLevel level, SFMultiSel sel)
		{
			Undo.StartUndoRec("Flip surface(s)");
			for (int i = 0; i < sel.Count; i++)
			{
				int sc, sf;
				sel.GetSCSF(i, out sc, out sf);
				JKSurface surf = GetSurf(level, sc, sf);
				if (surf == null)
					continue;
				Undo.SaveSecUndo(surf.sector, Undo.Change.Changed, Undo.SectorChange.Geo);
				surf.vertices.Reverse();
				surf.texvertices.Reverse();
				if (surf.vertices.Count >= 3)
					surf.Recalc();
				Changed(surf.sector);
			}
		}

		#endregion

		#region Building

		/// <summary>
		/// Makes dst a copy of src (values, vertices, surfaces with their textures; adjoins are not
		/// copied, but each surface that had one gets nadj 1 for MakeAdjoinSCUP). Each vertex v
		/// goes to org + dest + x*r.x + y*r.y + z*r.z with r = v - org: the shape is laid into the
		/// axes x, y, z about org and moved by dest (CopySectorsAt passes the grid axes and the
		/// offset to the clicked point; a new sector from a shape passes org 0, the scaled axes of
		/// the drag and its end point). A mirroring basis reverses the surfaces so they still face
		/// inwards; a scaling one lays the textures out anew.
		/// </summary>
		public static void DuplicateSector(JKSector src, JKSector dst, Vec3 org, Vec3 x, Vec3 y, Vec3 z, Vec3 dest)
		{
			dst.Assign(src);
			dst.vertices.Clear();
			dst.surfaces.Clear();
			Func<Vec3, Vec3> place = v => { Vec3 r = v - org; return org + dest + x * r.x + y * r.y + z * r.z; };
			bool mirrored = (x ^ y) * z < 0;
			bool rigid = Math.Abs(x.Magnitude - 1) < MathLib.ScalarComparisonThreshold && Math.Abs(y.Magnitude - 1) < MathLib.ScalarComparisonThreshold && Math.Abs(z.Magnitude - 1) < MathLib.ScalarComparisonThreshold
				&& Math.Abs(x * y) < MathLib.ScalarComparisonThreshold && Math.Abs(y * z) < MathLib.ScalarComparisonThreshold && Math.Abs(x * z) < MathLib.ScalarComparisonThreshold;
			Dictionary<Vertex, JKVertex> map = new Dictionary<Vertex, JKVertex>();
			foreach (JKVertex v in src.vertices)
				map[v] = dst.NewVertex(place(v.v));
			foreach (JKSurface s in src.surfaces)
			{
				JKSurface ns = dst.NewSurface();
				CopySurfaceProps(s, ns);
				for (int i = 0; i < s.vertices.Count; i++)
				{
					JKVertex v;
					if (!map.TryGetValue(s.vertices[i], out v))
						map[s.vertices[i]] = v = dst.NewVertex(place(s.vertices[i].v));
					AddVertex(ns, v, s.texvertices[i]);
				}
				if (mirrored)
				{
					ns.vertices.Reverse();
					ns.texvertices.Reverse();
				}
				ns.nadj = s.adjoin != null ? 1 : 0;
				dst.surfaces.Add(ns);
				if (ns.vertices.Count < 3)
					continue;
				if (rigid)
					ns.Recalc();
				else
					ns.NewRecalcAll();
			}
			dst.Renumber();
		}

		/// <summary>
		/// Builds a new sector of depth by out of the surface (against its normal) and adjoins it to
		/// the surface. Its far end shows the surface's texture, its sides are laid out anew. A
		/// surface that already has an adjoin is left alone.
		/// </summary>
		public static void ExtrudeSurface(JKSurface surf, double by)
		{
			JKSector sec = surf.sector;
			JKLevel level = sec.level;
			if (surf.adjoin != null)
			{
				PanMessage(MessageType.Warning, "The surface already has an adjoin and was not extruded");
				return;
			}
			int n = surf.vertices.Count;
			if (n < 3 || by <= 0)
				return;
			Undo.SaveSecUndo(sec, Undo.Change.Changed, Undo.SectorChange.Both);
			surf.Recalc();
			Vec3 off = -surf.normal * by;
			JKSector ns = level.NewSector();
			ns.Assign(sec);
			JKVertex[] near = new JKVertex[n], far = new JKVertex[n];
			for (int i = 0; i < n; i++)
				near[i] = ns.NewVertex(surf.vertices[i].v);
			for (int i = 0; i < n; i++)
				far[i] = ns.NewVertex(surf.vertices[i].v + off);
			JKSurface bs = ns.NewSurface(), cap = ns.NewSurface();
			CopySurfaceProps(surf, bs);
			CopySurfaceProps(surf, cap);
			for (int i = n - 1; i >= 0; i--)
				AddVertex(bs, near[i], surf.texvertices[i]);
			for (int i = 0; i < n; i++)
				AddVertex(cap, far[i], surf.texvertices[i]);
			ns.surfaces.Add(bs);
			for (int i = 0; i < n; i++)
			{
				int j = (i + 1) % n;
				JKSurface side = ns.NewSurface();
				CopySurfaceProps(surf, side);
				side.AddVertices(new JKVertex[] { near[i], near[j], far[j], far[i] });
				ns.surfaces.Add(side);
				side.NewRecalcAll();
			}
			ns.surfaces.Add(cap);
			bs.Recalc();
			cap.Recalc();
			cap.CheckIfFloor();
			Link(surf, bs, true);
			level.sectors.Add(ns);
			level.RenumSecs();
			ns.Renumber();
			Undo.SaveSecUndo(ns, Undo.Change.Added, Undo.SectorChange.Both);
			GlobalVars.NedMain?.SectorAdded(ns);
			Changed(sec);
		}

		#endregion

		#region Cleaving

		static bool Straddles(IEnumerable<Vertex> vxs, Vec3 n, Vec3 p)
		{
			bool pos = false, neg = false;
			foreach (Vertex v in vxs)
			{
				double d = n * (v.v - p);
				pos |= d > Eps;
				neg |= d < -Eps;
			}
			return pos && neg;
		}

		/// <summary>
		/// Puts a vertex at x into the edge a-b of every surface of the sector that has it, and so on
		/// through the adjoins of those surfaces, so sectors stay closed and openings matched. The
		/// new corners get interpolated texture and light. Returns the sector's new vertex (null if
		/// no surface has the edge).
		/// </summary>
		static JKVertex SplitEdgeAt(JKSector sec, Vertex a, Vertex b, Vec3 x)
		{
			JKVertex nv = null;
			List<JKSurface> touched = new List<JKSurface>();
			foreach (JKSurface s in sec.surfaces)
				for (int i = 0; i < s.vertices.Count; i++)
				{
					Vertex vi = s.vertices[i], vj = s.vertices[s.NextVX(i)];
					if (!(Same(vi, a) && Same(vj, b)) && !(Same(vi, b) && Same(vj, a)))
						continue;
					if (nv == null)
					{
						Undo.SaveSecUndo(sec, Undo.Change.Changed, Undo.SectorChange.Geo);
						nv = sec.NewVertex(x);
					}
					TexVertex tv = Lerp(s.texvertices[i], s.texvertices[s.NextVX(i)], (x - vi.v).Magnitude / (vj.v - vi.v).Magnitude);
					s.InsertVertex(i + 1, nv);
					s.texvertices[i + 1].Assign(tv);
					touched.Add(s);
					break;
				}
			foreach (JKSurface s in touched)
				if (s.adjoin != null)
				{
					Vertex a2 = s.adjoin.vertices.FirstOrDefault(v => SamePos(v.v, a.v));
					Vertex b2 = s.adjoin.vertices.FirstOrDefault(v => SamePos(v.v, b.v));
					if (a2 != null && b2 != null)
						SplitEdgeAt(s.adjoin.sector, a2, b2, x);
				}
			return nv;
		}

		/// <summary>Splits every edge of the surfaces that crosses the plane at the crossing (see SplitEdgeAt).</summary>
		static void SplitCrossingEdges(JKSector sec, IEnumerable<JKSurface> surfs, Vec3 n, Vec3 p)
		{
			List<Vertex[]> edges = new List<Vertex[]>();
			foreach (JKSurface s in surfs)
				for (int i = 0; i < s.vertices.Count; i++)
				{
					Vertex a = s.vertices[i], b = s.vertices[s.NextVX(i)];
					double da = n * (a.v - p), db = n * (b.v - p);
					if ((da > Eps && db < -Eps || da < -Eps && db > Eps) && !edges.Any(e => e[0] == b && e[1] == a || e[0] == a && e[1] == b))
						edges.Add(new Vertex[] { a, b });
				}
			foreach (Vertex[] e in edges)
			{
				double da = n * (e[0].v - p), db = n * (e[1].v - p);
				SplitEdgeAt(sec, e[0], e[1], e[0].v + (e[1].v - e[0].v) * (da / (da - db)));
			}
		}

		/// <summary>
		/// Cuts a surface whose crossing edges are already split: it keeps its corners on the
		/// plane's front (n) side, the returned new surface of the same sector (not yet in its list)
		/// gets those on the back side. Null, with the surface unchanged, if it is not cut.
		/// </summary>
		static JKSurface SplitSurface(JKSurface s, Vec3 n, Vec3 p)
		{
			List<int> front = new List<int>(), back = new List<int>();
			for (int i = 0; i < s.vertices.Count; i++)
			{
				double d = n * (s.vertices[i].v - p);
				if (d >= -Eps)
					front.Add(i);
				if (d <= Eps)
					back.Add(i);
			}
			if (front.Count < 3 || back.Count < 3 || front.Count == s.vertices.Count || back.Count == s.vertices.Count)
				return null;
			JKSurface s2 = s.sector.NewSurface();
			CopySurfaceProps(s, s2);
			foreach (int i in back)
				AddVertex(s2, s.vertices[i], s.texvertices[i]);
			Vertex[] vs = front.Select(i => s.vertices[i]).ToArray();
			TexVertex[] tvs = front.Select(i => s.texvertices[i]).ToArray();
			s.vertices.Clear();
			s.texvertices.Clear();
			s.vertices.AddRange(vs);
			s.texvertices.AddRange(tvs);
			s.Recalc();
			s2.Recalc();
			return s2;
		}

		/// <summary>Re-pairs the adjoins of two cut surfaces (s, s2) and their cut mirrors (a, a2).</summary>
		static void Relink(JKSurface s, JKSurface s2, JKSurface a, JKSurface a2)
		{
			s.adjoin = s2.adjoin = a.adjoin = a2.adjoin = null;
			if (IsMirror(s, a2) || IsMirror(s2, a))
			{
				Link(s, a2, false);
				Link(s2, a, false);
			}
			else
			{
				Link(s, a, false);
				Link(s2, a2, false);
			}
		}

		/// <summary>Cuts an adjoined surface's mirror the same way and re-pairs the pieces.</summary>
		static void CleaveMirror(JKSurface s, JKSurface s2, JKSurface a, Vec3 n, Vec3 p)
		{
			Undo.SaveSecUndo(a.sector, Undo.Change.Changed, Undo.SectorChange.Both);
			SplitCrossingEdges(a.sector, new JKSurface[] { a }, n, p);
			JKSurface a2 = SplitSurface(a, n, p);
			if (a2 == null)
				return;
			a.sector.surfaces.Add(a2);
			a.sector.Renumber();
			Relink(s, s2, a, a2);
			Changed(a.sector);
		}

		/// <summary>
		/// Cuts the sector in two by the plane through p with normal n: the sector keeps the part in
		/// front (n side), a new sector (appended to the level) gets the part behind, and the cut is
		/// closed on both sides by a pair of adjoined surfaces. Surfaces of neighbours that the cut
		/// crosses are cut as well, so adjoins stay matched. Things behind the plane move into the
		/// new sector.
		/// </summary>
		public static void CleaveSector(JKSector sec, Vec3 n, Vec3 p)
		{
			JKLevel level = sec.level;
			if (n.Magnitude < 1e-9 || !Straddles(sec.surfaces.SelectMany(s => s.vertices), n = n.Unit, p))
			{
				PanMessage(MessageType.Info, "Sector " + sec.num.ToString() + " is not cut by the plane");
				return;
			}
			Undo.SaveSecUndo(sec, Undo.Change.Changed, Undo.SectorChange.Both);
			SplitCrossingEdges(sec, sec.surfaces.ToList(), n, p);
			// The corners on the plane outline the cut.
			List<Vertex> ring = new List<Vertex>();
			foreach (Vertex v in sec.surfaces.SelectMany(s => s.vertices))
				if (Math.Abs(n * (v.v - p)) <= Eps && !ring.Any(r => Same(r, v)))
					ring.Add(v);
			if (ring.Count < 3)
				return;
			Vec3 c = ring.Aggregate(Vec3.Zero, (acc, v) => acc + v.v) / ring.Count;
			Vec3 u = (ring[0].v - c).Unit, w = n ^ u;
			ring = ring.OrderBy(v => Math.Atan2(w * (v.v - c), u * (v.v - c))).ToList();

			JKSector ns = level.NewSector();
			ns.Assign(sec);
			List<JKSurface> keep = new List<JKSurface>(), moved = new List<JKSurface>();
			List<JKSurface[]> cutAdjoins = new List<JKSurface[]>();
			foreach (JKSurface s in sec.surfaces)
			{
				bool front = s.vertices.Any(v => n * (v.v - p) > Eps), back = s.vertices.Any(v => n * (v.v - p) < -Eps);
				JKSurface s2 = front && back ? SplitSurface(s, n, p) : null;
				if (s2 != null)
				{
					keep.Add(s);
					moved.Add(s2);
					if (s.adjoin != null)
						cutAdjoins.Add(new JKSurface[] { s, s2, s.adjoin });
				}
				else if (back)
					moved.Add(s);
				else
					keep.Add(s);
			}
			JKSurface cap1 = sec.NewSurface(), cap2 = ns.NewSurface();
			JKSurface look = sec.surfaces.FirstOrDefault(s => s.adjoin == null) ?? sec.surfaces[0];
			CopySurfaceProps(look, cap1);
			CopySurfaceProps(look, cap2);
			foreach (Vertex v in ring)
				cap1.AddVertex(v);
			// The new sector gets its own vertices.
			Dictionary<Vertex, JKVertex> map = new Dictionary<Vertex, JKVertex>();
			Func<Vertex, JKVertex> copy = v =>
			{
				JKVertex nv;
				if (!map.TryGetValue(v, out nv))
					map[v] = nv = ns.NewVertex(v.v);
				return nv;
			};
			foreach (JKSurface s in moved)
			{
				for (int i = 0; i < s.vertices.Count; i++)
					s.vertices[i] = copy(s.vertices[i]);
				s.sector = ns;
				ns.surfaces.Add(s);
			}
			for (int i = ring.Count - 1; i >= 0; i--)
				cap2.AddVertex(copy(ring[i]));
			ns.surfaces.Add(cap2);
			sec.surfaces.Clear();
			sec.surfaces.AddRange(keep);
			sec.surfaces.Add(cap1);
			Link(cap1, cap2, true);
			cap1.NewRecalcAll();
			cap2.NewRecalcAll();
			PackVertices(sec);
			foreach (JKSurface[] ca in cutAdjoins)
				CleaveMirror(ca[0], ca[1], ca[2], n, p);
			foreach (JKThing th in level.things)
				if (th.sec == sec && n * (th.pos - p) < 0)
				{
					Undo.SaveThingUndo(th, Undo.Change.Changed);
					th.sec = ns;
				}
			level.sectors.Add(ns);
			level.RenumSecs();
			ns.Renumber();
			Recalc(sec);
			Recalc(ns);
			Undo.SaveSecUndo(ns, Undo.Change.Added, Undo.SectorChange.Both);
			Changed(sec);
			GlobalVars.NedMain?.SectorAdded(ns);
		}

		/// <summary>
		/// Cuts the surface in two by the plane (the new piece, behind the plane, is appended to the
		/// sector); an adjoined surface's mirror is cut too and the pieces re-paired.
		/// </summary>
		public static void CleaveSurface(JKSurface surf, Vec3 n, Vec3 p)
		{
			JKSector sec = surf.sector;
			if (n.Magnitude < 1e-9 || !Straddles(surf.vertices, n = n.Unit, p))
			{
				PanMessage(MessageType.Info, "Surface " + surf.num.ToString() + " of sector " + sec.num.ToString() + " is not cut by the plane");
				return;
			}
			Undo.SaveSecUndo(sec, Undo.Change.Changed, Undo.SectorChange.Geo);
			SplitCrossingEdges(sec, new JKSurface[] { surf }, n, p);
			JKSurface s2 = SplitSurface(surf, n, p);
			if (s2 != null)
			{
				sec.surfaces.Add(s2);
				if (surf.adjoin != null)
					CleaveMirror(surf, s2, surf.adjoin, n, p);
			}
			sec.Renumber();
			Changed(sec);
		}

		/// <summary>Puts a vertex into edge ed of the surface where the plane crosses it (into its neighbours and mirror too).</summary>
		public static void CleaveEdge(JKSurface surf, int ed, Vec3 n, Vec3 p)
		{
			if (ed < 0 || ed >= surf.vertices.Count)
				return;
			Vertex a = surf.vertices[ed], b = surf.vertices[surf.NextVX(ed)];
			double da = n * (a.v - p), db = n * (b.v - p);
			double len = n.Magnitude;
			if (len < 1e-9 || !(da > Eps * len && db < -Eps * len || da < -Eps * len && db > Eps * len))
			{
				PanMessage(MessageType.Info, "The edge is not cut by the plane");
				return;
			}
			SplitEdgeAt(surf.sector, a, b, a.v + (b.v - a.v) * (da / (da - db)));
			surf.sector.Renumber();
			Changed(surf.sector);
		}

		#endregion

		#region Merging and deleting

		/// <summary>
		/// Joins sec2 into sec1 across the adjoins between them (those surface pairs go) and deletes
		/// sec2; things and cog references move to sec1. Null, with nothing changed, if the two are
		/// not adjoined.
		/// </summary>
		public static JKSector MergeSectors(JKSector sec1, JKSector sec2)
		{
			JKLevel level = sec1.level;
			if (sec1 == sec2 || sec2.level != level || !sec1.surfaces.Any(s => s.adjoin != null && s.adjoin.sector == sec2))
				return null;
			Undo.SaveSecUndo(sec1, Undo.Change.Changed, Undo.SectorChange.Both);
			Undo.SaveSecUndo(sec2, Undo.Change.Changed, Undo.SectorChange.Both);
			List<JKSurface> gone = sec1.surfaces.Where(s => s.adjoin != null && s.adjoin.sector == sec2)
				.Concat(sec2.surfaces.Where(s => s.adjoin != null && s.adjoin.sector == sec1)).ToList();
			ReplaceCogRefs(level, o => gone.Contains(o), null);
			foreach (JKSurface s in gone)
				s.sector.surfaces.Remove(s);
			Dictionary<Vertex, JKVertex> map = new Dictionary<Vertex, JKVertex>();
			foreach (JKSurface s in sec2.surfaces)
			{
				for (int i = 0; i < s.vertices.Count; i++)
				{
					Vertex v = s.vertices[i];
					JKVertex nv;
					if (!map.TryGetValue(v, out nv))
						map[v] = nv = sec1.vertices.FirstOrDefault(w => SamePos(w.v, v.v)) ?? sec1.NewVertex(v.v);
					s.vertices[i] = nv;
				}
				s.sector = sec1;
				sec1.surfaces.Add(s);
			}
			sec2.surfaces.Clear();
			PackVertices(sec1);
			Recalc(sec1);
			foreach (JKThing th in level.things)
				if (th.sec == sec2)
				{
					Undo.SaveThingUndo(th, Undo.Change.Changed);
					th.sec = sec1;
				}
			ReplaceCogRefs(level, o => o == sec2, sec1);
			DeleteSector(level, level.sectors.IndexOf(sec2));
			Changed(sec1);
			return sec1;
		}

		class Edge
		{
			public Vertex a, b;
			public TexVertex ta;
			public bool first;
		}

		/// <summary>
		/// Joins surf2 into surf1 (same sector, same plane, sharing at least one edge, neither
		/// adjoined, the result convex); surf1 keeps its texture, continued over surf2's part.
		/// Corners that end up in the middle of a straight edge and that no other surface uses go.
		/// Null, with nothing changed, if they can't be merged.
		/// </summary>
		public static JKSurface MergeSurfaces(JKSurface surf1, JKSurface surf2)
		{
			JKSector sec = surf1.sector;
			if (surf1 == surf2 || surf2.sector != sec || surf1.adjoin != null || surf2.adjoin != null || surf1.vertices.Count < 3 || surf2.vertices.Count < 3
				|| surf1.normal * surf2.normal < 0.999 || Math.Abs(surf1.normal * (surf2.vertices[0].v - surf1.vertices[0].v)) > Eps)
				return null;
			List<Edge> edges = new List<Edge>();
			foreach (JKSurface s in new JKSurface[] { surf1, surf2 })
				for (int i = 0; i < s.vertices.Count; i++)
					edges.Add(new Edge { a = s.vertices[i], b = s.vertices[s.NextVX(i)], ta = s.texvertices[i], first = s == surf1 });
			int shared = 0;
			foreach (Edge e in edges.Where(e => e.first).ToList())
			{
				Edge f = edges.FirstOrDefault(g => !g.first && Same(g.a, e.b) && Same(g.b, e.a));
				if (f != null)
				{
					edges.Remove(e);
					edges.Remove(f);
					shared++;
				}
			}
			if (shared == 0 || edges.Count < 3)
				return null;
			// Walk the remaining edges round the outline.
			List<Edge> loop = new List<Edge>();
			Edge cur = edges[0];
			while (cur != null && !loop.Contains(cur))
			{
				loop.Add(cur);
				Edge from = cur;
				cur = edges.FirstOrDefault(g => !loop.Contains(g) && Same(g.a, from.b)) ?? (Same(edges[0].a, from.b) ? edges[0] : null);
			}
			if (cur != edges[0] || loop.Count != edges.Count)
				return null;
			Func<int, Vec3> at = i => loop[Wrap(i, loop.Count)].a.v;
			for (int i = 0; i < loop.Count && loop.Count > 3; i++)
				if (((at(i) - at(i - 1)) ^ (at(i + 1) - at(i))).Magnitude < Eps * Eps
					&& !sec.surfaces.Any(s => s != surf1 && s != surf2 && s.vertices.Contains(loop[i].a)))
					loop.RemoveAt(i--);
			for (int i = 0; i < loop.Count; i++)
				if (((at(i) - at(i - 1)) ^ (at(i + 1) - at(i))) * surf1.normal < -Eps)
					return null;
			Vec3 gu, gv;
			bool grad = UVGradients(surf1, out gu, out gv);
			Vec3 refp = surf1.vertices[0].v;
			Vec2 reft = surf1.texvertices[0].v;
			Undo.SaveSecUndo(sec, Undo.Change.Changed, Undo.SectorChange.Geo);
			surf1.vertices.Clear();
			surf1.texvertices.Clear();
			foreach (Edge e in loop)
			{
				AddVertex(surf1, e.a, e.ta);
				if (!e.first && grad)
					surf1.texvertices[surf1.texvertices.Count - 1].v = UVAt(gu, gv, refp, reft, e.a.v);
			}
			sec.surfaces.Remove(surf2);
			ReplaceCogRefs(sec.level, o => o == surf2, surf1);
			PackVertices(sec);
			surf1.Recalc();
			Changed(sec);
			return surf1;
		}

		/// <summary>Merges the surface with the one of its sector across edge ed (see MergeSurfaces).</summary>
		public static bool MergeSurfacesAt(JKSurface surf, int ed)
		{
			if (ed < 0 || ed >= surf.vertices.Count)
				return false;
			Vertex a = surf.vertices[ed], b = surf.vertices[surf.NextVX(ed)];
			JKSurface other = surf.sector.surfaces.FirstOrDefault(s => s != surf
				&& Enumerable.Range(0, s.vertices.Count).Any(i => Same(s.vertices[i], b) && Same(s.vertices[s.NextVX(i)], a)));
			return other != null && MergeSurfaces(surf, other) != null;
		}

		/// <summary>
		/// Welds the selected vertices of each sector into its lowest-numbered selected one (which
		/// stays where it is); surfaces left with fewer than 3 corners go. One undo record. Returns
		/// how many vertices went.
		/// </summary>
		public static int MergeVertices(JKLevel level, VXMultiSel sel)
		{
			SortedDictionary<int, List<int>> groups = new SortedDictionary<int, List<int>>();
			for (int i = 0; i < sel.Count; i++)
			{
				int sc, vx;
				sel.GetSCVX(i, out sc, out vx);
				if (sc < 0 || sc >= level.sectors.Count || vx < 0 || vx >= level.sectors[sc].vertices.Count)
					continue;
				if (!groups.ContainsKey(sc))
					groups[sc] = new List<int>();
				if (!groups[sc].Contains(vx))
					groups[sc].Add(vx);
			}
			Undo.StartUndoRec("Merge vertices");
			int merged = 0;
			foreach (KeyValuePair<int, List<int>> g in groups)
			{
				if (g.Value.Count < 2)
					continue;
				JKSector sec = level.sectors[g.Key];
				g.Value.Sort();
				JKVertex keep = sec.vertices[g.Value[0]];
				List<JKVertex> gone = g.Value.Skip(1).Select(i => sec.vertices[i]).ToList();
				Undo.SaveSecUndo(sec, Undo.Change.Changed, Undo.SectorChange.Geo);
				foreach (JKSurface s in sec.surfaces.ToList())
				{
					for (int i = 0; i < s.vertices.Count; i++)
						if (gone.Contains(s.vertices[i]))
							s.vertices[i] = keep;
					for (int i = s.vertices.Count - 1; i >= 0 && s.vertices.Count > 1; i--)
						if (s.vertices[i] == s.vertices[s.PrevVX(i)])
							s.DeleteVertex(i);
					if (s.vertices.Count < 3)
						RemoveSurface(s);
					else
						s.Recalc();
				}
				sec.vertices.RemoveAll(gone.Contains);
				sec.Renumber();
				merged += gone.Count;
				Changed(sec);
			}
			return merged;
		}

		/// <summary>
		/// Deletes sector sc: its neighbours' openings into it become walls, its things are left
		/// without sector and cog references to it or its surfaces are cleared; the sectors after it
		/// are renumbered.
		/// </summary>
		public static void DeleteSector(JKLevel level, int sc)
		{
			if (sc < 0 || sc >= level.sectors.Count)
				return;
			JKSector sec = level.sectors[sc];
			foreach (JKSector other in level.sectors)
				foreach (JKSurface s in other.surfaces)
					if (other != sec && s.adjoin != null && s.adjoin.sector == sec)
					{
						Undo.SaveSecUndo(other, Undo.Change.Changed, Undo.SectorChange.Both);
						s.adjoin = null;
						MakeWall(s);
						Changed(other);
					}
			foreach (JKThing th in level.things)
				if (th.sec == sec)
				{
					Undo.SaveThingUndo(th, Undo.Change.Changed);
					th.sec = null;
				}
			ReplaceCogRefs(level, o => o == sec || (o is JKSurface && ((JKSurface)o).sector == sec), null);
			Undo.SaveSecUndo(sec, Undo.Change.Deleted, Undo.SectorChange.Both);
			level.sectors.RemoveAt(sc);
			level.RenumSecs();
			GlobalVars.NedMain?.SectorDeleted(sec);
		}

		/// <summary>Deletes thing th; cog references to it are cleared and the things after it renumbered.</summary>
		public static void DeleteThing(JKLevel level, int th)
		{
			if (th < 0 || th >= level.things.Count)
				return;
			JKThing thing = level.things[th];
			ReplaceCogRefs(level, o => o == thing, null);
			Undo.SaveThingUndo(thing, Undo.Change.Deleted);
			level.things.RemoveAt(th);
			level.RenumThings();
			GlobalVars.NedMain?.ThingDeleted(thing);
		}

		public static void DeleteLight(JKLevel level, int lt)
		{
			if (lt < 0 || lt >= level.lights.Count)
				return;
			Undo.SaveLightUndo(level, level.lights[lt], Undo.Change.Deleted);
			level.lights.RemoveAt(lt);
			GlobalVars.NedMain?.LevelChanged(true);
		}

		/// <summary>
		/// Takes the vertex out of the sector's surfaces. Where it was a real corner the hole left
		/// is closed by a new surface. Refused (false; a message unless multi) for a vertex of an
		/// adjoined surface or of a triangle.
		/// </summary>
		public static bool DeleteVertex(JKSector sec, int vx, bool multi)
		{
			if (vx < 0 || vx >= sec.vertices.Count)
				return false;
			JKVertex v = sec.vertices[vx];
			List<JKSurface> users = sec.surfaces.Where(s => s.vertices.Contains(v)).ToList();
			string why = users.Any(s => s.adjoin != null) ? "it is a corner of an adjoined surface"
				: users.Any(s => s.vertices.Count <= 3) ? "it is a corner of a triangle" : null;
			if (why != null)
			{
				if (!multi)
					PanMessage(MessageType.Warning, "Vertex " + vx.ToString() + " of sector " + sec.num.ToString() + " was not deleted: " + why);
				return false;
			}
			Undo.SaveSecUndo(sec, Undo.Change.Changed, Undo.SectorChange.Geo);
			// The edges prev-next the surfaces get instead; one that another surface walks the
			// other way is closed, the rest outline the hole.
			List<Vertex[]> open = new List<Vertex[]>();
			foreach (JKSurface s in users)
			{
				int i = s.vertices.IndexOf(v);
				open.Add(new Vertex[] { s.vertices[s.PrevVX(i)], s.vertices[s.NextVX(i)] });
				s.DeleteVertex(i);
				s.Recalc();
			}
			List<Vertex[]> hole = open.Where(e => !open.Any(f => Same(f[0], e[1]) && Same(f[1], e[0]))).ToList();
			if (hole.Count >= 3)
			{
				JKSurface cap = sec.NewSurface();
				CopySurfaceProps(users[0], cap);
				Vertex start = hole[0][1], cur = start;
				do
				{
					cap.AddVertex(cur);
					Vertex[] e = hole.FirstOrDefault(f => Same(f[1], cur));
					cur = e == null ? null : e[0];
				}
				while (cur != null && !Same(cur, start) && cap.vertices.Count < hole.Count);
				if (cap.vertices.Count == hole.Count && cur != null && Same(cur, start))
				{
					sec.surfaces.Add(cap);
					cap.NewRecalcAll();
				}
			}
			sec.vertices.Remove(v);
			sec.Renumber();
			Changed(sec);
			return true;
		}

		/// <summary>Deletes cog n (one undo record) and refreshes the cog panel.</summary>
		public static void DeleteCOG(JKLevel level, int n)
		{
			if (n < 0 || n >= level.cogs.Count)
				return;
			Undo.StartUndoRec("Delete COG");
			Undo.SaveCogUndo(level, level.cogs[n], Undo.Change.Deleted);
			level.cogs.RemoveAt(n);
			if (level == GlobalVars.Level)
				GlobalVars.CogForm?.RefreshList();
		}

		#endregion

		#region Lighting

		/// <summary>
		/// Lights the vertices of the sectors: each light adds intensity/LightScale at its centre,
		/// falling off linearly to nothing at its range (MOTS: rgbintensity, clr and rgbrange for
		/// r, g, b); the sum is clamped to 0..1. Sector and surface extra light are not baked in (the
		/// game adds them). With threaded, the pass reports progress to the editor and stops when
		/// it wants the calculation cancelled.
		/// </summary>
		public static void CalcLighting(JKLevel level, SCMultiSel sel, bool threaded)
		{
			Light(level, sel, threaded, false);
		}

		/// <summary>
		/// As CalcLighting, but a light reaches a vertex only from the front of its surface, by the
		/// cosine of its angle, and only when the way from the light passes through adjoins.
		/// </summary>
		public static void CalcLightingNew(JKLevel level, SCMultiSel sel, bool threaded)
		{
			Light(level, sel, threaded, true);
		}

		static void Light(JKLevel level, SCMultiSel sel, bool threaded, bool shade)
		{
			NedMain ned = threaded ? GlobalVars.NedMain : null;
			try
			{
				JedLight[] lights = level.lights.Where(l => l.range > 0).ToArray();
				int[] lsec = lights.Select(l => SectorAt(level, l.Pos)).ToArray();
				List<JKSector> secs = new List<JKSector>();
				for (int i = 0; i < sel.Count; i++)
					if (sel[i] >= 0 && sel[i] < level.sectors.Count)
						secs.Add(level.sectors[sel[i]]);
				for (int k = 0; k < secs.Count; k++)
				{
					if (ned != null)
					{
						if (ned.WantLightCalcCancel)
							return;
						ned.calcLightProgress = k * 100 / secs.Count;
					}
					foreach (JKSurface surf in secs[k].surfaces.ToArray())
						for (int i = 0; i < surf.vertices.Count; i++)
						{
							Vec3 p = surf.vertices[i].v;
							double w = 0, r = 0, g = 0, b = 0;
							for (int l = 0; l < lights.Length; l++)
							{
								JedLight lt = lights[l];
								Vec3 dir = lt.Pos - p;
								double dist = dir.Magnitude, f = 1;
								if (shade)
								{
									f = dist < Eps ? 1 : surf.normal * dir / dist;
									if (f <= 0 || dist >= Math.Max(lt.range, lt.rgbrange) || !Visible(level, lsec[l], lt.Pos, p, secs[k]))
										continue;
								}
								w += f * Falloff(lt.intensity, lt.range, dist);
								double c = f * Falloff(lt.rgbintensity, lt.rgbrange > 0 ? lt.rgbrange : lt.range, dist);
								r += c * lt.clr.r;
								g += c * lt.clr.g;
								b += c * lt.clr.b;
							}
							TexVertex tv = surf.texvertices[i];
							tv.intensity = Math.Min(1, w);
							tv.r = level.mots ? Math.Min(1, r) : tv.intensity;
							tv.g = level.mots ? Math.Min(1, g) : tv.intensity;
							tv.b = level.mots ? Math.Min(1, b) : tv.intensity;
						}
				}
			}
			catch (Exception e) when (threaded && (e is ArgumentException || e is IndexOutOfRangeException || e is InvalidOperationException || e is NullReferenceException))
			{
				// The level changed under the pass; the light thread runs another.
			}
		}

		static double Falloff(double intensity, double range, double dist)
		{
			if (range <= 0 || dist >= range || intensity <= 0)
				return 0;
			return intensity / LightScale * (1 - dist / range);
		}

		/// <summary>
		/// True when the way from the light (in sector sc, -1: outside all, taken as seen) to the
		/// point on sector target's boundary leaves each sector on it through an adjoin.
		/// </summary>
		static bool Visible(JKLevel level, int sc, Vec3 from, Vec3 to, JKSector target)
		{
			if (sc == -1)
				return true;
			JKSector cur = level.sectors[sc];
			for (int steps = 0; steps <= level.sectors.Count; steps++)
			{
				if (cur == target)
					return true;
				JKSurface exit = null;
				double best = double.MaxValue;
				foreach (JKSurface s in cur.surfaces)
				{
					if (s.vertices.Count < 3)
						continue;
					double d0 = s.normal * (from - s.vertices[0].v), d1 = s.normal * (to - s.vertices[0].v);
					if (d1 >= -Eps || d0 < -Eps)
						continue;
					double t = d0 / (d0 - d1);
					if (t < best)
					{
						best = t;
						exit = s;
					}
				}
				if (exit == null)
					return true;
				if (exit.adjoin == null)
					return false;
				cur = exit.adjoin.sector;
			}
			return false;
		}

		#endregion
	}
}
