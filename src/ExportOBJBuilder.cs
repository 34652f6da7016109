using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Valvilio
{
	/// <summary>
	/// Collects polygons for the OBJ export. Positions are transformed by the current matrix of a
	/// push/pop stack (MultMatrix pre-multiplies, so a vertex ends up as v * innermost * ... *
	/// outermost); normals by its inverse transpose. Positions, texture coordinates and normals
	/// are pooled into deduplicated lists (equal to 6 decimals), and each polygon keeps zero-based
	/// indices into them.
	/// </summary>
	public class ExportOBJBuilder
	{
		public class MaterialEntry
		{
			public string MaterialName, ColormapName, MTLName;
			public int CelIndex;
			public double Alpha;
			public bool IsLevel;
		}
		public class PolyEntry
		{
			public int[] PolyVerts, PolyTex, PolyNorms;
			public string ObjectName, GroupName, MTLName;
		}
		/// <summary>
		/// Polygons in the order they were added; the name lists are distinct, in order of first use.
		/// </summary>
		public class PolyEntryList : IEnumerable<PolyEntry>
		{
			readonly List<PolyEntry> entries;
			public PolyEntryList(IEnumerable<PolyEntry> e) { entries = new List<PolyEntry>(e); }
			public void Add(PolyEntry e) { entries.Add(e); }
			public int Count => entries.Count;

			public IEnumerable<string> ObjectNames => entries.Select(e => e.ObjectName).Distinct();
			public IEnumerable<string> GroupNames => entries.Select(e => e.GroupName).Distinct();
			public IEnumerable<string> MTLNames => entries.Select(e => e.MTLName).Distinct();
			public PolyEntryList ExtractObject(string name) { return new PolyEntryList(entries.Where(e => e.ObjectName == name)); }
			public PolyEntryList ExtractGroup(string name) { return new PolyEntryList(entries.Where(e => e.GroupName == name)); }
			public IEnumerable<PolyEntry> ExtractMTL(string name) { return entries.Where(e => e.MTLName == name); }
			public IEnumerator<PolyEntry> GetEnumerator() { return entries.GetEnumerator(); }
			IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
		}

		/// <summary>
		/// A deduplicating list of points, keyed on the values rounded to 6 decimals.
		/// </summary>
		class Pool<T>
		{
			public readonly List<T> Items = new List<T>();
			readonly Dictionary<(double, double, double), int> index = new Dictionary<(double, double, double), int>();
			public int Add(T item, double a, double b, double c = 0)
			{
				var key = (Math.Round(a, 6), Math.Round(b, 6), Math.Round(c, 6));
				int i;
				if (!index.TryGetValue(key, out i))
				{
					i = Items.Count;
					Items.Add(item);
					index.Add(key, i);
				}
				return i;
			}
		}

		readonly Pool<Vec3> vertices = new Pool<Vec3>(), normals = new Pool<Vec3>();
		readonly Pool<Vec2> texVertices = new Pool<Vec2>();
		readonly Stack<Mat4> stack = new Stack<Mat4>();
		Mat4 current = Mat4.Identity;
		readonly Dictionary<string, MaterialEntry> materialsByKey = new Dictionary<string, MaterialEntry>();

		public List<MaterialEntry> Materials = new List<MaterialEntry>();
		public IEnumerable<Vec3> UniqueVertices => vertices.Items;
		public IEnumerable<Vec3> UniqueNormals => normals.Items;
		public IEnumerable<Vec2> UniqueTexVertices => texVertices.Items;
		public PolyEntryList PolyEntries { get; } = new PolyEntryList(new PolyEntry[0]);

		public void PushMatrix() { stack.Push(current); }
		public void PopMatrix() { current = stack.Count > 0 ? stack.Pop() : Mat4.Identity; }
		public void MultMatrix(Mat4 m) { current = m * current; }

		/// <summary>
		/// Adds one polygon. Texture vertices are in texels and are written as the renderer's UVs:
		/// divided by the material's size, at most 256 a side (IJIF's pass as they are). A texture
		/// vertex of Vec2.Infinity (none) is written as (0,0).
		/// </summary>
		public void AddPolygon(List<Vec3> verts, List<Vec3> normals, List<Vec2> uvs, bool isLevel, string objectName, string groupName, string materialName, string colormapName, int cel, double alpha)
		{
			Mat4 inv = current.Inverse;
			Material mat = string.IsNullOrEmpty(materialName) ? null : Resource.GetMaterial(materialName);
			Vec2 divby = mat == null || JK.GameType == GameType.IJIF ? Vec2.One : new Vec2(Math.Min(mat.Width, 256), Math.Min(mat.Height, 256));
			PolyEntry p = new PolyEntry
			{
				PolyVerts = new int[verts.Count], PolyTex = new int[verts.Count], PolyNorms = new int[verts.Count],
				ObjectName = objectName, GroupName = groupName, MTLName = GetMaterial(isLevel, materialName, colormapName, cel, alpha).MTLName
			};
			for (int i = 0; i < verts.Count; i++)
			{
				Vec3 v = verts[i].Transformed(current);
				Vec3 n = i < normals.Count ? normals[i] : Vec3.Zero;
				// Row-vector normal times the inverse transpose: n'_j = sum_i n_i * inv[j][i].
				n = new Vec3(n.x * inv._11 + n.y * inv._12 + n.z * inv._13, n.x * inv._21 + n.y * inv._22 + n.z * inv._23, n.x * inv._31 + n.y * inv._32 + n.z * inv._33);
				if (n.Magnitude > 0)
					n = n / n.Magnitude;
				Vec2 t = i < uvs.Count && uvs[i] != Vec2.Infinity ? uvs[i].DivComps(divby) : new Vec2(0.0, 0.0);
				p.PolyVerts[i] = vertices.Add(v, v.x, v.y, v.z);
				p.PolyNorms[i] = this.normals.Add(n, n.x, n.y, n.z);
				p.PolyTex[i] = texVertices.Add(t, t.x, t.y);
			}
			PolyEntries.Add(p);
		}

		/// <summary>
		/// One entry per material, colormap, cel, alpha and level/thing use; its MTLName is unique
		/// and safe as a file name.
		/// </summary>
		MaterialEntry GetMaterial(bool isLevel, string materialName, string colormapName, int cel, double alpha)
		{
			string key = (materialName ?? "").ToLowerInvariant() + "|" + (colormapName ?? "").ToLowerInvariant() + "|" + cel + "|" + alpha.ToString("R") + "|" + isLevel;
			MaterialEntry m;
			if (materialsByKey.TryGetValue(key, out m))
				return m;
			StringBuilder sb = new StringBuilder(Path.GetFileNameWithoutExtension(materialName ?? "none") + "_" + Path.GetFileNameWithoutExtension(colormapName ?? "none") + "_" + cel);
			if (alpha < 1) sb.Append("_a" + (int)Math.Round(alpha * 100));
			if (!isLevel) sb.Append("_t");
			for (int i = 0; i < sb.Length; i++)
				if (!char.IsLetterOrDigit(sb[i]) && sb[i] != '_' && sb[i] != '-') sb[i] = '_';
			string name = sb.ToString();
			for (int n = 2; Materials.Exists(e => e.MTLName.Equals(name, StringComparison.OrdinalIgnoreCase)); n++)
				name = sb + "_" + n;
			m = new MaterialEntry { MaterialName = materialName, ColormapName = colormapName, MTLName = name, CelIndex = cel, Alpha = alpha, IsLevel = isLevel };
			materialsByKey.Add(key, m);
			Materials.Add(m);
			return m;
		}
	}
}
