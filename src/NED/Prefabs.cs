using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Valvilio.NED
{
	/// <summary>
	/// The sector shapes new sectors are made from; index 0 is "Cube".
	/// The shapes file (JedData\shapes.tpl) is text:
	/// <code>
	/// SHAPE "name"
	/// VERTICES n
	/// x y z          (n lines)
	/// SURFACES m
	/// k i0 i1 ...    (m lines: vertex count, then vertex indices)
	/// END
	/// </code>
	/// Lines starting with '#' are comments. The built-in cube is always the first shape and is
	/// not written to the file.
	/// </summary>
	public static class Prefabs
	{
		/// <summary>One shape: vertex positions and the vertex indices of each surface.</summary>
		class Shape
		{
			public string name;
			public List<Vec3> vertices = new List<Vec3>();
			public List<int[]> surfaces = new List<int[]>();
		}

		public const string CubeName = "Cube";

		public static List<string> list = new List<string>();
		static List<Shape> shapes = new List<Shape>();

		static Prefabs()
		{
			Reset();
		}

		/// <summary>Leaves only the built-in cube.</summary>
		static void Reset()
		{
			shapes.Clear();
			list.Clear();
			shapes.Add(MakeCube());
			list.Add(CubeName);
		}

		/// <summary>
		/// A 1x1x1 cube from (0,0,0) to (1,1,1), its surfaces facing inwards (the faces of a
		/// sector are seen from inside), the floor first.
		/// </summary>
		static Shape MakeCube()
		{
			var s = new Shape();
			s.name = CubeName;
			s.vertices.Add(new Vec3(0, 1, 0));
			s.vertices.Add(new Vec3(0, 0, 0));
			s.vertices.Add(new Vec3(1, 0, 0));
			s.vertices.Add(new Vec3(1, 1, 0));
			s.vertices.Add(new Vec3(0, 1, 1));
			s.vertices.Add(new Vec3(1, 1, 1));
			s.vertices.Add(new Vec3(1, 0, 1));
			s.vertices.Add(new Vec3(0, 0, 1));
			// The same vertex order and surfaces as the starter sector of NedMain.NewProject.
			s.surfaces.Add(new[] { 0, 1, 2, 3 });
			s.surfaces.Add(new[] { 4, 5, 6, 7 });
			s.surfaces.Add(new[] { 2, 6, 5, 3 });
			s.surfaces.Add(new[] { 1, 7, 6, 2 });
			s.surfaces.Add(new[] { 0, 4, 7, 1 });
			s.surfaces.Add(new[] { 3, 5, 4, 0 });
			return s;
		}

		/// <summary>
		/// Loads the shapes after the built-in cube. name is looked up like every JedData file
		/// (Jeddata.GetFile: project folder, the jeddata folder beside the program, the assets);
		/// a full path is read directly. A missing file leaves only the cube.
		/// </summary>
		public static void LoadPrefabs(string name)
		{
			Reset();
			Stream st = null;
			try
			{
				string path = name.Replace('\\', Path.DirectorySeparatorChar);
				if (Path.IsPathRooted(path))
					st = File.Exists(path) ? File.OpenRead(path) : null;
				else
					st = Jeddata.GetFile(path);
				if (st == null)
					return;
				using (var sr = new StreamReader(st))
					Parse(sr);
			}
			catch (Exception ex)
			{
				Log.Warning("Can't read the shapes file " + name + ": " + ex.Message);
			}
			finally
			{
				if (st != null)
					st.Dispose();
			}
		}

		static string NextLine(TextReader r)
		{
			string l;
			while ((l = r.ReadLine()) != null)
			{
				int c = l.IndexOf('#');
				if (c != -1)
					l = l.Substring(0, c);
				l = l.Trim();
				if (l.Length != 0)
					return l;
			}
			return null;
		}

		static string[] Split(string l)
		{
			return l.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
		}

		static void Parse(TextReader r)
		{
			CultureInfo ci = CultureInfo.InvariantCulture;
			string l;
			while ((l = NextLine(r)) != null)
			{
				if (!l.StartsWith("SHAPE", StringComparison.InvariantCultureIgnoreCase))
					continue;
				var s = new Shape();
				s.name = l.Substring(5).Trim().Trim('"');
				try
				{
					string[] t = Split(NextLine(r));
					int nv = int.Parse(t[1], ci);
					for (int i = 0; i < nv; i++)
					{
						t = Split(NextLine(r));
						s.vertices.Add(new Vec3(double.Parse(t[0], ci), double.Parse(t[1], ci), double.Parse(t[2], ci)));
					}
					t = Split(NextLine(r));
					int ns = int.Parse(t[1], ci);
					for (int i = 0; i < ns; i++)
					{
						t = Split(NextLine(r));
						int k = int.Parse(t[0], ci);
						var idx = new int[k];
						for (int j = 0; j < k; j++)
						{
							idx[j] = int.Parse(t[j + 1], ci);
							if (idx[j] < 0 || idx[j] >= nv)
								throw new FormatException("vertex index " + idx[j] + " out of range");
						}
						s.surfaces.Add(idx);
					}
				}
				catch (Exception ex)
				{
					Log.Warning("Shape \"" + s.name + "\" is broken and skipped: " + ex.Message);
					continue;
				}
				if (s.name.Length == 0 || s.vertices.Count < 4 || s.surfaces.Count < 4 || list.IndexOf(s.name) != -1)
					continue;
				shapes.Add(s);
				list.Add(s.name);
			}
		}

		/// <summary>
		/// Writes all shapes but the built-in cube. A missing folder is made; on Linux an existing
		/// folder whose name differs only by case is used, so "JedData" finds "jeddata".
		/// </summary>
		public static void SavePrefabs(string name)
		{
			string path = name.Replace('\\', Path.DirectorySeparatorChar);
			string dir = Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
			{
				string parent = Path.GetDirectoryName(dir);
				string found = Options.FindInDir(parent, Path.GetFileName(dir));
				if (found != null && Directory.Exists(found))
					dir = found;
				else
				{
					// Lower case: the name Jeddata.GetFile looks for.
					dir = Path.Combine(parent ?? string.Empty, Path.GetFileName(dir).ToLowerInvariant());
					Directory.CreateDirectory(dir);
				}
				path = Path.Combine(dir, Path.GetFileName(path));
			}
			CultureInfo ci = CultureInfo.InvariantCulture;
			var sb = new StringBuilder();
			sb.Append("# NED sector shapes\r\n");
			for (int n = 1; n < shapes.Count; n++)
			{
				Shape s = shapes[n];
				sb.Append("\r\nSHAPE \"").Append(s.name).Append("\"\r\n");
				sb.Append("VERTICES ").Append(s.vertices.Count.ToString(ci)).Append("\r\n");
				foreach (Vec3 v in s.vertices)
					sb.Append(v.x.ToString("R", ci)).Append(' ').Append(v.y.ToString("R", ci)).Append(' ').Append(v.z.ToString("R", ci)).Append("\r\n");
				sb.Append("SURFACES ").Append(s.surfaces.Count.ToString(ci)).Append("\r\n");
				foreach (int[] f in s.surfaces)
				{
					sb.Append(f.Length.ToString(ci));
					foreach (int i in f)
						sb.Append(' ').Append(i.ToString(ci));
					sb.Append("\r\n");
				}
				sb.Append("END\r\n");
			}
			try
			{
				File.WriteAllText(path, sb.ToString());
			}
			catch (Exception ex)
			{
				Utils.PanMessage(Utils.MessageType.Error, "Can't save the shapes to " + path + ": " + ex.Message);
			}
		}

		/// <summary>
		/// A new sector (not in any level's list) with the shape's vertices and surfaces, its
		/// surfaces recalculated; the cube for an index out of range.
		/// </summary>
		public static JKSector GetPrefab(int n)
		{
			Shape s = n >= 0 && n < shapes.Count ? shapes[n] : shapes[0];
			var sec = new JKSector(GlobalVars.Level);
			foreach (Vec3 v in s.vertices)
				sec.NewVertex(v);
			foreach (int[] f in s.surfaces)
			{
				JKSurface surf = sec.NewSurface();
				sec.surfaces.Add(surf);
				surf.AddVertices(sec.GetVertices(f));
			}
			sec.Renumber();
			foreach (JKSurface surf in sec.surfaces)
				surf.RecalcAll();
			return sec;
		}

		/// <summary>
		/// Adds the geometry of sec as a shape, moved so its lowest corner is at (0,0,0). A shape
		/// of the same name is replaced (the cube never).
		/// </summary>
		public static void AddPrefab(string name, JKSector sec)
		{
			name = (name ?? string.Empty).Trim().Replace("\"", "'");
			if (name.Length == 0 || sec == null || sec.vertices.Count == 0)
				return;
			var s = new Shape();
			s.name = name;
			Box3 bb = Box3.Expandable;
			foreach (JKVertex v in sec.vertices)
				bb.Expand(v.v);
			foreach (JKVertex v in sec.vertices)
				s.vertices.Add(v.v - bb.Min);
			foreach (JKSurface surf in sec.surfaces)
			{
				var idx = new int[surf.vertices.Count];
				for (int i = 0; i < idx.Length; i++)
					idx[i] = sec.vertices.IndexOf((JKVertex)surf.vertices[i]);
				s.surfaces.Add(idx);
			}
			int old = list.FindIndex(x => x.Equals(name, StringComparison.InvariantCultureIgnoreCase));
			if (old == 0)
				return;
			if (old > 0)
			{
				shapes[old] = s;
				list[old] = name;
			}
			else
			{
				shapes.Add(s);
				list.Add(name);
			}
		}

		/// <summary>Removes shape n; the cube (0) and indices out of range are kept.</summary>
		public static void DeletePrefab(int n)
		{
			if (n < 1 || n >= shapes.Count)
				return;
			shapes.RemoveAt(n);
			list.RemoveAt(n);
		}
	}
}
