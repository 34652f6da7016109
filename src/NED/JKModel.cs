using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;

namespace Valvilio.NED
{
	/// <summary>
	/// The editor's 3DO model: materials, meshes of shared vertices and faces, and the node hierarchy.
	/// Used to import a 3DO/3DS as a level, to export sectors as 3DO/OBJ and to preview things.
	/// Only the first geoset of a 3DO is kept.
	/// </summary>
	public class JKModel
	{
		public enum OBJTextureOutput
		{
			None, Bmp, Png, Tga
		}

		/// <summary>
		/// Scale applied to coordinates when writing OBJ files.
		/// </summary>
		public static double OBJScale = 1.0;

		public List<Mesh> meshes = new List<Mesh>();
		public List<string> mats = new List<string>();
		public HNodes hnodes = new HNodes();

		static readonly CultureInfo inv = CultureInfo.InvariantCulture;

		public JKModel()
		{
		}

		/// <summary>
		/// Loads a 3DO: a disk path, a "container&gt;path", or a name looked up as a game file.
		/// Throws when it can't be found or read.
		/// </summary>
		public JKModel(string name)
		{
			byte[] data;
			BaseFile f;
			if (name.IndexOf('>') != -1 || File.Exists(name))
				f = FileOperations.OpenFileRead(name);
			else
				f = FileOperations.OpenGameFile(name);
			if (f == null)
				throw new FileNotFoundException("Can't find 3DO " + name, name);
			using (f)
			{
				f.Position = 0;
				data = f.Read(f.Length);
			}
			using (StreamReader reader = new StreamReader(new MemoryStream(data)))
				Parse(reader);
		}

		/// <summary>
		/// Loads a 3DO (as the constructor); null when it can't be found or read.
		/// </summary>
		public static JKModel Load3DO(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			try
			{
				return new JKModel(name);
			}
			catch (Exception e)
			{
				Utils.PanMessage(Utils.MessageType.Warning, "Can't load 3DO " + name + ": " + e.Message);
				return null;
			}
		}

		public string GetMat(int n)
		{
			if (n < 0 || n >= mats.Count)
				return string.Empty;
			return mats[n];
		}

		#region 3DO text

		static string[] Split(string line)
		{
			return line.Split(new char[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries);
		}

		static double D(string s)
		{
			if (s.EndsWith("f", StringComparison.InvariantCultureIgnoreCase))
				s = s.Substring(0, s.Length - 1);
			return double.Parse(s, NumberStyles.Float, inv);
		}

		static int I(string s)
		{
			int i;
			if (int.TryParse(s, NumberStyles.Integer, inv, out i))
				return i;
			return (int)JK.ParseFlags(s);
		}

		static bool Starts(string line, string words)
		{
			return string.Join(" ", line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
				.StartsWith(words, StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// The count or value after a keyword line such as "VERTICES 8".
		/// </summary>
		static string Last(string line)
		{
			string[] p = Split(line);
			return p[p.Length - 1];
		}

		void Parse(TextReader reader)
		{
			List<string> lines = new List<string>();
			string raw;
			while ((raw = reader.ReadLine()) != null)
			{
				int hash = raw.IndexOf('#');
				string line = (hash == -1 ? raw : raw.Substring(0, hash)).Trim();
				if (line.Length > 0)
					lines.Add(line);
			}

			string section = string.Empty;
			int geoset = -1;
			Mesh mesh = null;
			for (int i = 0; i < lines.Count; i++)
			{
				string line = lines[i];
				if (line.StartsWith("section:", StringComparison.InvariantCultureIgnoreCase))
				{
					section = line.Substring(8).Trim().ToLowerInvariant();
					continue;
				}
				if (section == "modelresource" && Starts(line, "MATERIALS"))
				{
					int n = I(Last(line));
					for (int m = 0; m < n && i + 1 < lines.Count; m++)
					{
						string[] p = Split(lines[i + 1]);
						if (!p[0].EndsWith(":"))
							break;
						i++;
						mats.Add(p.Length > 1 ? p[1] : string.Empty);
					}
				}
				else if (section == "geometrydef")
				{
					if (Starts(line, "GEOSET ") && !Starts(line, "GEOSETS"))
					{
						geoset++;
						mesh = null;
					}
					else if (geoset != 0)
						continue;
					else if (Starts(line, "MESH ") && !Starts(line, "MESHES"))
					{
						mesh = new Mesh();
						meshes.Add(mesh);
					}
					else if (mesh == null)
						continue;
					else if (Starts(line, "NAME"))
					{
						string[] p = line.Split(new char[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
						mesh.name = p.Length > 1 ? p[1].Trim() : string.Empty;
						if (mesh.name.Length == 0)
							mesh.name = "UNNAMED" + (meshes.Count - 1).ToString(inv);
					}
					else if (Starts(line, "GEOMETRYMODE"))
						mesh.geo = I(Last(line));
					else if (Starts(line, "LIGHTINGMODE"))
						mesh.light = I(Last(line));
					else if (Starts(line, "TEXTUREMODE"))
						mesh.tex = I(Last(line));
					else if (Starts(line, "VERTICES"))
					{
						int n = I(Last(line));
						for (int v = 0; v < n && i + 1 < lines.Count; v++)
						{
							string[] p = Split(lines[++i]);
							Vertex vx = new Vertex();
							vx.v = new Vec3(D(p[1]), D(p[2]), D(p[3]));
							vx.num = mesh.vertices.Count;
							mesh.vertices.Add(vx);
							mesh.vertexLight.Add(p.Length > 4 ? D(p[4]) : 0.0);
						}
					}
					else if (Starts(line, "TEXTURE VERTICES"))
					{
						int n = I(Last(line));
						for (int v = 0; v < n && i + 1 < lines.Count; v++)
						{
							string[] p = Split(lines[++i]);
							mesh.texVertices.Add(new Vec2(D(p[1]), D(p[2])));
						}
					}
					else if (Starts(line, "VERTEX NORMALS"))
					{
						for (int v = 0; v < mesh.vertices.Count && i + 1 < lines.Count; v++)
						{
							string[] p = Split(lines[i + 1]);
							if (p.Length < 4 || !p[0].EndsWith(":"))
								break;
							i++;
							mesh.vertexNormals.Add(new Vec3(D(p[1]), D(p[2]), D(p[3])));
						}
					}
					else if (Starts(line, "FACES"))
					{
						int n = I(Last(line));
						for (int f = 0; f < n && i + 1 < lines.Count; f++)
							mesh.faces.Add(ParseFace(mesh, Split(lines[++i])));
					}
					else if (Starts(line, "FACE NORMALS"))
					{
						for (int f = 0; f < mesh.faces.Count && i + 1 < lines.Count; f++)
						{
							string[] p = Split(lines[i + 1]);
							if (p.Length < 4 || !p[0].EndsWith(":"))
								break;
							i++;
							mesh.faces[f].normal = new Vec3(D(p[1]), D(p[2]), D(p[3]));
						}
					}
				}
				else if (section == "hierarchydef" && Starts(line, "HIERARCHY NODES"))
				{
					int n = I(Last(line));
					for (int h = 0; h < n && i + 1 < lines.Count; h++)
					{
						HNode node = new HNode();
						node.FromString(lines[++i]);
						hnodes.Add(node);
					}
				}
			}
		}

		/// <summary>
		/// "num: material type geo light tex extralight nverts v,tv ...".
		/// </summary>
		static Face ParseFace(Mesh mesh, string[] p)
		{
			Face f = new Face();
			f.imat = I(p[1]);
			f.ftype = I(p[2]);
			f.geo = I(p[3]);
			f.light = I(p[4]);
			f.tex = I(p[5]);
			f.extra_l = D(p[6]);
			int n = I(p[7]);
			int k = 8;
			for (int v = 0; v < n; v++)
			{
				int vi = I(p[k++]);
				int ti = k < p.Length ? I(p[k++]) : -1;
				int nn = f.AddVertex(mesh.vertices[vi]);
				TexVertex tv = f.texvertices[nn];
				tv.v = ti >= 0 && ti < mesh.texVertices.Count ? mesh.texVertices[ti] : Vec2.Zero;
				tv.intensity = mesh.vertexLight[vi];
				if (vi < mesh.vertexNormals.Count)
					f.vertNormals.Add(mesh.vertexNormals[vi]);
			}
			return f;
		}

		static string F(double d)
		{
			return d.ToString("0.000000", inv);
		}

		/// <summary>
		/// Fills each node's child, sibling and child count from the parent numbers (the form the
		/// game walks): the first child of a node is its lowest-numbered child, and each child
		/// links to the next one.
		/// </summary>
		public void RecalcHierarchyLinks()
		{
			foreach (HNode node in hnodes)
			{
				node.child = -1;
				node.sibling = -1;
				node.numChildren = 0;
			}
			int[] last = new int[hnodes.Count];
			for (int i = 0; i < hnodes.Count; i++)
				last[i] = -1;
			for (int i = 0; i < hnodes.Count; i++)
			{
				int parent = hnodes[i].parent;
				if (parent < 0 || parent >= hnodes.Count || parent == i)
					continue;
				HNode p = hnodes[parent];
				if (p.child == -1)
					p.child = i;
				else
					hnodes[last[parent]].sibling = i;
				last[parent] = i;
				p.numChildren++;
			}
			// Root nodes after the first are siblings of it, so a walk from node 0 reaches them.
			int prevRoot = -1;
			for (int i = 0; i < hnodes.Count; i++)
			{
				int parent = hnodes[i].parent;
				if (parent >= 0 && parent < hnodes.Count && parent != i)
					continue;
				if (prevRoot != -1)
					hnodes[prevRoot].sibling = i;
				prevRoot = i;
			}
		}

		/// <summary>
		/// Writes the model as 3DO text (version 2.1, one geoset). Vertex normals are the average
		/// of the face normals around each vertex; texture vertices are shared when equal.
		/// </summary>
		public void SaveTo3DO(string path)
		{
			if (hnodes.Count == 0)
			{
				for (int i = 0; i < meshes.Count; i++)
				{
					HNode node = new HNode();
					node.nodename = meshes[i].name;
					node.nmesh = i;
					hnodes.Add(node);
				}
			}
			RecalcHierarchyLinks();
			StringBuilder sb = new StringBuilder();
			string name = Path.GetFileName(path);
			sb.Append("# MODEL ").Append(name).Append(" written by Ned\r\n\r\n");
			sb.Append("SECTION: HEADER\r\n3DO 2.1\r\n\r\n");
			sb.Append("SECTION: MODELRESOURCE\r\n# Materials list\r\nMATERIALS ").Append(mats.Count).Append("\r\n\r\n");
			for (int i = 0; i < mats.Count; i++)
				sb.Append(i.ToString(inv)).Append(":\t").Append(mats[i]).Append("\r\n");
			sb.Append("\r\n\r\nSECTION: GEOMETRYDEF\r\n\r\n");
			sb.Append("# Object radius\r\nRADIUS ").Append(F(FindRadius())).Append("\r\n\r\n");
			sb.Append("# Insertion offset\r\nINSERT OFFSET 0.000000 0.000000 0.000000\r\n\r\n");
			sb.Append("# Number of Geometry Sets\r\nGEOSETS 1\r\n\r\n");
			sb.Append("# Geometry Set definition\r\nGEOSET 0\r\n\r\n");
			sb.Append("# Number of Meshes\r\nMESHES ").Append(meshes.Count).Append("\r\n\r\n");
			for (int m = 0; m < meshes.Count; m++)
			{
				Mesh mesh = meshes[m];
				for (int i = 0; i < mesh.vertices.Count; i++)
					mesh.vertices[i].num = i;
				double radius = 0;
				foreach (Vertex v in mesh.vertices)
					radius = Math.Max(radius, v.v.Magnitude);
				List<Vec2> tvs = new List<Vec2>();
				Dictionary<Vec2, int> tvIndex = new Dictionary<Vec2, int>();
				Vec3[] vnormals = new Vec3[mesh.vertices.Count];
				foreach (Polygon p in mesh.faces)
				{
					if (p.vertices.Count >= 3)
						p.Recalc();
					for (int v = 0; v < p.vertices.Count; v++)
					{
						if (!tvIndex.ContainsKey(p.texvertices[v].v))
						{
							tvIndex[p.texvertices[v].v] = tvs.Count;
							tvs.Add(p.texvertices[v].v);
						}
						int n = p.vertices[v].num;
						if (n >= 0 && n < vnormals.Length)
							vnormals[n] += p.normal;
					}
				}
				sb.Append("MESH ").Append(m).Append("\r\n\r\n");
				sb.Append("NAME ").Append(mesh.name).Append("\r\n\r\n");
				sb.Append("RADIUS ").Append(F(radius)).Append("\r\n\r\n");
				sb.Append("GEOMETRYMODE\t").Append(mesh.geo).Append("\r\n");
				sb.Append("LIGHTINGMODE\t").Append(mesh.light).Append("\r\n");
				sb.Append("TEXTUREMODE\t").Append(mesh.tex).Append("\r\n\r\n");
				sb.Append("VERTICES ").Append(mesh.vertices.Count).Append("\r\n\r\n# num:     x:         y:         z:         i: \r\n");
				for (int i = 0; i < mesh.vertices.Count; i++)
				{
					Vec3 v = mesh.vertices[i].v;
					double l = i < mesh.vertexLight.Count ? mesh.vertexLight[i] : 0.0;
					sb.Append(i.ToString(inv)).Append(":\t").Append(F(v.x)).Append('\t').Append(F(v.y)).Append('\t').Append(F(v.z)).Append('\t').Append(F(l)).Append("\r\n");
				}
				sb.Append("\r\nTEXTURE VERTICES ").Append(tvs.Count).Append("\r\n\r\n");
				for (int i = 0; i < tvs.Count; i++)
					sb.Append(i.ToString(inv)).Append(":\t").Append(F(tvs[i].x)).Append('\t').Append(F(tvs[i].y)).Append("\r\n");
				sb.Append("\r\nVERTEX NORMALS\r\n\r\n# num:     x:         y:         z:\r\n");
				for (int i = 0; i < vnormals.Length; i++)
				{
					Vec3 n = vnormals[i].Magnitude > 0 ? vnormals[i].Unit : Vec3.Zero;
					sb.Append(i.ToString(inv)).Append(":\t").Append(F(n.x)).Append('\t').Append(F(n.y)).Append('\t').Append(F(n.z)).Append("\r\n");
				}
				sb.Append("\r\nFACES ").Append(mesh.faces.Count).Append("\r\n\r\n#  num:  material:   type:  geo:  light:   tex:  extralight:  verts:\r\n");
				for (int i = 0; i < mesh.faces.Count; i++)
				{
					Polygon p = mesh.faces[i];
					Face f = p as Face ?? new Face();
					sb.Append(i.ToString(inv)).Append(":\t").Append(f.imat).Append("\t0x").Append(f.ftype.ToString("x4", inv))
						.Append('\t').Append(f.geo).Append('\t').Append(f.light).Append('\t').Append(f.tex)
						.Append('\t').Append(f.extra_l.ToString("0.0000", inv)).Append('\t').Append(p.vertices.Count);
					for (int v = 0; v < p.vertices.Count; v++)
						sb.Append('\t').Append(p.vertices[v].num).Append(", ").Append(tvIndex[p.texvertices[v].v]);
					sb.Append("\r\n");
				}
				sb.Append("\r\nFACE NORMALS\r\n\r\n# num:     x:         y:         z:\r\n");
				for (int i = 0; i < mesh.faces.Count; i++)
				{
					Vec3 n = mesh.faces[i].normal;
					sb.Append(i.ToString(inv)).Append(":\t").Append(F(n.x)).Append('\t').Append(F(n.y)).Append('\t').Append(F(n.z)).Append("\r\n");
				}
				sb.Append("\r\n\r\n");
			}
			sb.Append("SECTION: HIERARCHYDEF\r\n\r\n# Hierarchy node list\r\nHIERARCHY NODES ").Append(hnodes.Count).Append("\r\n\r\n");
			sb.Append("#  num:   flags:   type:    mesh:  parent:  child:  sibling:  numChildren:        x:         y:         z:     pitch:       yaw:      roll:    pivotx:    pivoty:    pivotz:  hnodename:\r\n");
			for (int i = 0; i < hnodes.Count; i++)
				sb.Append(hnodes[i].ToString(i)).Append("\r\n");
			File.WriteAllText(path, sb.ToString(), Encoding.ASCII);
		}

		#endregion

		#region Geometry

		/// <summary>
		/// The model-space matrix of each node (its rotation, then its position, then its
		/// parent's), as the game places the hierarchy; identity for a node in a parent loop.
		/// </summary>
		public Mat4[] NodeMatrices()
		{
			Mat4[] m = new Mat4[hnodes.Count];
			bool[] done = new bool[hnodes.Count];
			for (int i = 0; i < hnodes.Count; i++)
				NodeMatrix(i, m, done, 0);
			return m;
		}

		Mat4 NodeMatrix(int i, Mat4[] m, bool[] done, int depth)
		{
			if (done[i])
				return m[i];
			HNode node = hnodes[i];
			Mat4 local = node.orient.Matrix * Mat4.Translation(node.pos);
			if (node.parent >= 0 && node.parent < hnodes.Count && node.parent != i && depth < hnodes.Count)
				local = local * NodeMatrix(node.parent, m, done, depth + 1);
			m[i] = local;
			done[i] = true;
			return local;
		}

		/// <summary>
		/// Every mesh vertex placed by the hierarchy (the node's pivot, then the node matrix).
		/// Meshes no node uses, or all meshes when there is no hierarchy, are taken as they are.
		/// </summary>
		public List<Vec3> PlacedVertices()
		{
			List<Vec3> result = new List<Vec3>();
			bool[] placed = new bool[meshes.Count];
			Mat4[] m = NodeMatrices();
			for (int i = 0; i < hnodes.Count; i++)
			{
				int mi = hnodes[i].nmesh;
				if (mi < 0 || mi >= meshes.Count)
					continue;
				placed[mi] = true;
				Mat4 mat = Mat4.Translation(hnodes[i].pivot) * m[i];
				foreach (Vertex v in meshes[mi].vertices)
					result.Add(v.v.Transformed(mat));
			}
			for (int mi = 0; mi < meshes.Count; mi++)
				if (!placed[mi])
					foreach (Vertex v in meshes[mi].vertices)
						result.Add(v.v);
			return result;
		}

		/// <summary>
		/// The box around every placed vertex; an empty box for a model without vertices.
		/// </summary>
		public Box3 GetBBox()
		{
			List<Vec3> pts = PlacedVertices();
			if (pts.Count == 0)
				return Box3.Empty;
			Vec3 min = pts[0], max = pts[0];
			foreach (Vec3 p in pts)
			{
				min = new Vec3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
				max = new Vec3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
			}
			return new Box3(min, max);
		}

		/// <summary>
		/// The largest distance of a placed vertex from the model's origin.
		/// </summary>
		public double FindRadius()
		{
			double r = 0;
			foreach (Vec3 p in PlacedVertices())
				r = Math.Max(r, p.Magnitude);
			return r;
		}

		#endregion

		#region OBJ

		/// <summary>
		/// Writes a Wavefront OBJ (one object a mesh) and its MTL beside it, coordinates times
		/// scale. applyHierarchy places each mesh by its hierarchy node (a model or a level made
		/// from a model); otherwise the coordinates are written as they are. Textures are written
		/// beside the OBJ in the chosen format, lit by the colormap cmp; a material that can't be
		/// read gets a plain MTL entry.
		/// </summary>
		public void SaveToOBJ(string path, double scale, bool applyHierarchy, string cmp, OBJTextureOutput textureOutput)
		{
			string dir = Path.GetDirectoryName(Path.GetFullPath(path));
			string mtlName = Path.GetFileNameWithoutExtension(path) + ".mtl";
			Mat4[] nodeMats = applyHierarchy ? NodeMatrices() : new Mat4[0];
			StringBuilder obj = new StringBuilder();
			obj.Append("# written by Ned\r\nmtllib ").Append(mtlName).Append("\r\n");
			int vbase = 1, tbase = 1, nbase = 1;
			HashSet<int> usedMats = new HashSet<int>();
			Colormap colormap = textureOutput == OBJTextureOutput.None ? null : LoadColormap(cmp);
			Dictionary<int, Vec2> texSize = new Dictionary<int, Vec2>();
			for (int mi = 0; mi < meshes.Count; mi++)
			{
				Mesh mesh = meshes[mi];
				Mat4 mat = Mat4.Identity;
				if (applyHierarchy)
				{
					for (int i = 0; i < hnodes.Count; i++)
						if (hnodes[i].nmesh == mi)
						{
							mat = Mat4.Translation(hnodes[i].pivot) * nodeMats[i];
							break;
						}
				}
				for (int i = 0; i < mesh.vertices.Count; i++)
					mesh.vertices[i].num = i;
				obj.Append("o ").Append(string.IsNullOrEmpty(mesh.name) ? "mesh" + mi.ToString(inv) : mesh.name).Append("\r\n");
				foreach (Vertex v in mesh.vertices)
				{
					Vec3 p = v.v.Transformed(mat) * scale;
					// OBJ is Y-up; the level is Z-up.
					obj.Append("v ").Append(F(p.x)).Append(' ').Append(F(p.z)).Append(' ').Append(F(-p.y)).Append("\r\n");
				}
				int nt = 0, nn = 0;
				StringBuilder faces = new StringBuilder();
				int lastMat = int.MinValue;
				foreach (Polygon poly in mesh.faces)
				{
					Face f = poly as Face;
					int imat = f != null ? f.imat : -1;
					if (poly.vertices.Count >= 3)
						poly.Recalc();
					Vec3 n = (poly.normal.Transformed(mat) - Vec3.Zero.Transformed(mat));
					n = n.Magnitude > 0 ? n.Unit : Vec3.PosZ;
					obj.Append("vn ").Append(F(n.x)).Append(' ').Append(F(n.z)).Append(' ').Append(F(-n.y)).Append("\r\n");
					Vec2 size = TextureSize(imat, texSize);
					foreach (TexVertex tv in poly.texvertices)
						obj.Append("vt ").Append(F(tv.v.x / size.x)).Append(' ').Append(F(1.0 - tv.v.y / size.y)).Append("\r\n");
					if (imat != lastMat)
					{
						faces.Append("usemtl ").Append(MtlName(imat)).Append("\r\n");
						lastMat = imat;
					}
					usedMats.Add(imat);
					faces.Append('f');
					for (int v = 0; v < poly.vertices.Count; v++)
						faces.Append(' ').Append(vbase + poly.vertices[v].num).Append('/').Append(tbase + nt + v).Append('/').Append(nbase + nn);
					faces.Append("\r\n");
					nt += poly.texvertices.Count;
					nn++;
				}
				obj.Append(faces);
				vbase += mesh.vertices.Count;
				tbase += nt;
				nbase += nn;
			}
			File.WriteAllText(path, obj.ToString(), Encoding.ASCII);

			StringBuilder mtl = new StringBuilder();
			mtl.Append("# written by Ned\r\n");
			foreach (int imat in usedMats)
			{
				mtl.Append("newmtl ").Append(MtlName(imat)).Append("\r\nKa 1.000000 1.000000 1.000000\r\nKd 1.000000 1.000000 1.000000\r\n");
				string tex = textureOutput == OBJTextureOutput.None ? null : WriteTexture(dir, GetMat(imat), colormap, textureOutput);
				if (tex != null)
					mtl.Append("map_Kd ").Append(tex).Append("\r\n");
				mtl.Append("\r\n");
			}
			File.WriteAllText(Path.Combine(dir, mtlName), mtl.ToString(), Encoding.ASCII);
		}

		string MtlName(int imat)
		{
			string m = GetMat(imat);
			return string.IsNullOrEmpty(m) ? "none" : Path.GetFileNameWithoutExtension(m);
		}

		/// <summary>
		/// Texture size of a material in pixels (texture vertices are in pixels); 64 x 64 when it
		/// can't be read.
		/// </summary>
		Vec2 TextureSize(int imat, Dictionary<int, Vec2> cache)
		{
			Vec2 size;
			if (cache.TryGetValue(imat, out size))
				return size;
			size = new Vec2(64, 64);
			Material m = LoadMaterial(GetMat(imat));
			if (m != null && m.Width > 0 && m.Height > 0)
				size = new Vec2(m.Width, m.Height);
			cache[imat] = size;
			return size;
		}

		static Material LoadMaterial(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			try
			{
				using (BaseFile f = FileOperations.OpenGameFile(name))
				{
					if (f == null)
						return null;
					f.Position = 0;
					return new Material(name, new MemoryStream(f.Read(f.Length)), false);
				}
			}
			catch (Exception)
			{
				return null;
			}
		}

		static Colormap LoadColormap(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			try
			{
				using (BaseFile f = FileOperations.OpenGameFile(name))
				{
					if (f == null)
						return null;
					f.Position = 0;
					return new Colormap(name, new MemoryStream(f.Read(f.Length)));
				}
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Writes the material's first cel beside the OBJ; the file name, or null when the
		/// material can't be read.
		/// </summary>
		static string WriteTexture(string dir, string mat, Colormap cmp, OBJTextureOutput format)
		{
			Material m = LoadMaterial(mat);
			if (m == null)
			{
				Utils.PanMessage(Utils.MessageType.Warning, "OBJ: can't read material " + mat);
				return null;
			}
			string ext = format == OBJTextureOutput.Bmp ? ".bmp" : format == OBJTextureOutput.Png ? ".png" : ".tga";
			string file = Path.GetFileNameWithoutExtension(mat) + ext;
			Bitmap bmp, emissive;
			m.GenerateBitmap(out bmp, out emissive, cmp, 0);
			try
			{
				string full = Path.Combine(dir, file);
				if (format == OBJTextureOutput.Bmp)
					bmp.Save(full, ImageFormat.Bmp);
				else if (format == OBJTextureOutput.Png)
					bmp.Save(full, ImageFormat.Png);
				else
					WriteTGA(bmp, full);
			}
			finally
			{
				bmp.Dispose();
				if (emissive != null)
					emissive.Dispose();
			}
			return file;
		}

		/// <summary>
		/// An uncompressed 32-bit TGA, rows bottom to top.
		/// </summary>
		static void WriteTGA(Bitmap bmp, string path)
		{
			using (FileStream fs = File.Create(path))
			using (BinaryWriter bw = new BinaryWriter(fs))
			{
				bw.Write((byte)0);
				bw.Write((byte)0);
				bw.Write((byte)2);
				bw.Write(new byte[5]);
				bw.Write((short)0);
				bw.Write((short)0);
				bw.Write((short)bmp.Width);
				bw.Write((short)bmp.Height);
				bw.Write((byte)32);
				bw.Write((byte)8);
				for (int y = bmp.Height - 1; y >= 0; y--)
					for (int x = 0; x < bmp.Width; x++)
					{
						Color c = bmp.GetPixel(x, y);
						bw.Write(c.B);
						bw.Write(c.G);
						bw.Write(c.R);
						bw.Write(c.A);
					}
			}
		}

		#endregion

		public class Mesh
		{
			public string name = string.Empty;
			public Vertices vertices = new Vertices();
			public Polygons faces = new Polygons();
			/// <summary>
			/// The mesh's modes as a 3DO gives them (textured, gouraud, perspective by default).
			/// </summary>
			public int geo = (int)Face.GeometryMode.TEXTURE0;
			public int light = (int)Face.LightingMode.GOURAUD;
			public int tex = (int)Face.TextureMode.PERSPECTIVE;
			/// <summary>
			/// Per vertex: the 3DO's extra light column, its texture vertices and normals as read
			/// (faces hold their own copies).
			/// </summary>
			public List<double> vertexLight = new List<double>();
			public List<Vec2> texVertices = new List<Vec2>();
			public List<Vec3> vertexNormals = new List<Vec3>();

			/// <summary>
			/// Returns the index of a vertex at exactly this position, adding one if there is none.
			/// </summary>
			public int AddVertex(Vec3 v)
			{
				int i = vertices.Find(v);
				if (i != -1)
					return i;
				Vertex vx = new Vertex();
				vx.v = v;
				vx.num = vertices.Count;
				vertexLight.Add(0.0);
				return vertices.Add(vx);
			}
		}

		public class Face : Polygon
		{
			public enum FaceType
			{
				// Bits of a 3DO face's type field: 1 two-sided, 2 translucent; a plain textured face is 0.
				TEXTURED = 0, TWOSIDED = 1, TRANSLUCENT = 2
			}
			public enum GeometryMode
			{
				// Same numbers as Surface.GeoModeType.
				NOTDRAWN = 0, POINTS = 1, WIREFRAME = 2, SOLID = 3, TEXTURE0 = 4, TEXTURE = 5
			}
			public enum LightingMode
			{
				FULLYLIT = 0, NOTLIT = 1, DIFFUSE = 2, GOURAUD = 3
			}
			public enum TextureMode
			{
				AFFINE = 0, PERSPECTIVE = 1
			}

			public int imat;
			public int ftype;
			public int geo = (int)GeometryMode.TEXTURE0;
			public int light = (int)LightingMode.GOURAUD;
			public int tex = (int)TextureMode.PERSPECTIVE;
			public double extra_l;
			public List<Vec3> vertNormals = new List<Vec3>();
		}

		public class HNode
		{
			public string nodename = string.Empty;
			public int nmesh = -1;
			public int parent = -1;
			public int ntype;
			public Vec3 pos;
			public Orient orient;
			public Vec3 pivot;
			/// <summary>
			/// The 3DO's links (first child, next sibling, child count): as read, and refilled
			/// from the parent numbers by JKModel.RecalcHierarchyLinks before a 3DO is written.
			/// </summary>
			public int child = -1;
			public int sibling = -1;
			public int numChildren;

			public void Assign(HNode node)
			{
				nodename = node.nodename;
				nmesh = node.nmesh;
				parent = node.parent;
				ntype = node.ntype;
				pos = node.pos;
				orient = node.orient;
				pivot = node.pivot;
				child = node.child;
				sibling = node.sibling;
				numChildren = node.numChildren;
			}

			/// <summary>
			/// One hierarchy line of a .3dh/3DO file, numbered index: "num: flags type mesh parent
			/// child sibling numChildren x y z pitch yaw roll pivotx pivoty pivotz name".
			/// </summary>
			public string ToString(int index)
			{
				return index.ToString(inv) + ":  0x0000 0x" + ntype.ToString("x5", inv)
					+ "\t" + nmesh.ToString(inv) + "\t" + parent.ToString(inv) + "\t" + child.ToString(inv)
					+ "\t" + sibling.ToString(inv) + "\t" + numChildren.ToString(inv)
					+ "\t" + F(pos.x) + "\t" + F(pos.y) + "\t" + F(pos.z)
					+ "\t" + F(orient.pitch) + "\t" + F(orient.yaw) + "\t" + F(orient.roll)
					+ "\t" + F(pivot.x) + "\t" + F(pivot.y) + "\t" + F(pivot.z)
					+ "\t" + nodename;
			}

			/// <summary>
			/// Reads one hierarchy line as written by ToString(int); the name is the rest of the
			/// line after the pivot. Throws on a short or malformed line.
			/// </summary>
			public void FromString(string line)
			{
				int hash = line.IndexOf('#');
				if (hash != -1)
					line = line.Substring(0, hash);
				string[] p = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (p.Length < 17)
					throw new FormatException("Short hierarchy line: " + line);
				ntype = (int)JK.ParseFlags(p[2]);
				nmesh = I(p[3]);
				parent = I(p[4]);
				child = I(p[5]);
				sibling = I(p[6]);
				numChildren = I(p[7]);
				pos = new Vec3(D(p[8]), D(p[9]), D(p[10]));
				orient = new Orient(D(p[11]), D(p[12]), D(p[13]));
				pivot = new Vec3(D(p[14]), D(p[15]), D(p[16]));
				nodename = p.Length > 17 ? string.Join(" ", p, 17, p.Length - 17) : string.Empty;
			}
		}

		public class HNodes : List<HNode>
		{
		}
	}
}
