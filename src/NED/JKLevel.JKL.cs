using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Valvilio.NED
{
	// Reading a level text (JKL) into the editor's model. The line syntax is the one the game's
	// loader (Valvilio.JKL) reads and ClassSaveToJKL writes:
	//   HEADER       "Version n", "World Gravity x", "Ceiling Sky Z x", "Horizon Distance x",
	//                "Horizon Pixels per Rev x", "Horizon Sky Offset x y", "Ceiling Sky Offset x y",
	//                "MipMap Distances a b c d", "LOD Distances a b c d", "Perspective distance x",
	//                "Gouraud distance x"
	//   MATERIALS    "World materials N", "idx: name.mat xtile ytile" ..., "end"
	//   GEORESOURCE  "World Colormaps N" + "idx: name.cmp"; "World vertices N" + "idx: x y z";
	//                "World texture vertices N" + "idx: u v"; "World adjoins N" + "idx: flags mirror
	//                distance"; "World surfaces N" + "idx: mat surfflags faceflags geo light tex
	//                adjoin extralight nverts v,tv ... intensities" (one or four (l r g b) a vertex),
	//                then one "idx: nx ny nz" normal a surface
	//   SECTORS      "World sectors N", then "SECTOR idx" and FLAGS, AMBIENT LIGHT, EXTRA LIGHT,
	//                COLORMAP, TINT, BOUNDBOX, COLLIDEBOX, SOUND, THRUST, CENTER, RADIUS, "VERTICES
	//                n" + n "i: vertexid" lines, "SURFACES start count"
	//   TEMPLATES    "World templates N", "name parent key=value ..." lines, "end"
	//   THINGS       "World things N", "idx: template name x y z pitch yaw roll sector key=value
	//                ...", "end"
	//   COGS         "World cogs N", "idx: script.cog value ...", "end"
	// '#' starts a comment. The editor keeps no sector thrust or collide box: those are dropped.
	public partial class JKLevel
	{
		/// <summary>
		/// A section of the level text; an empty list when the file has no such section.
		/// </summary>
		static List<string> JKLSection(JKL.LevelText text, string name)
		{
			return text.Get(name) ?? new List<string>();
		}

		static bool JKLIsEnd(string line)
		{
			return line.Equals("end", StringComparison.InvariantCultureIgnoreCase);
		}

		static bool JKLIsWorldLine(string line)
		{
			return line.StartsWith("world", StringComparison.InvariantCultureIgnoreCase)
				&& (line.Length == 5 || line[5] == ' ' || line[5] == '\t');
		}

		/// <summary>
		/// One surface of the geometry section, before it is given to its sector.
		/// </summary>
		class JKLSurfaceLine
		{
			public int mat;
			public uint surfaceFlags;
			public uint faceFlags;
			public int geo;
			public int light;
			public int tex;
			public int adjoin;
			public double extraLight;
			public int[] vx;
			public int[] tvx;
			public double[] intensity;
			public double[] r;
			public double[] g;
			public double[] b;
			public Vec3? normal;
		}

		struct JKLAdjoinLine
		{
			public uint flags;
			public int mirror;
		}

		/// <summary>
		/// Reads a level text (path may be "container&gt;path") into this level, replacing it.
		/// Templates the level defines that the editor does not know are added to Templates. Cog
		/// values that name sectors, surfaces and things are resolved by JKLPostLoad.
		/// </summary>
		public void LoadFromJKL(string name)
		{
			JKL.LevelText text;
			using (BaseFile f = FileOperations.OpenFileRead(name))
				text = new JKL.LevelText(new MemoryStream(f.Read(f.Length)));
			LoadFromJKLText(text);
		}

		internal void LoadFromJKLText(JKL.LevelText text)
		{
			Clear();
			mots = GlobalVars.IsMOTS;

			JKLReadHeader(JKLSection(text, "header"));
			List<string> materials = JKLReadMaterials(JKLSection(text, "materials"));

			List<string> colormaps = new List<string>();
			List<Vec3> vertices = new List<Vec3>();
			List<Vec2> texVertices = new List<Vec2>();
			List<JKLAdjoinLine> adjoins = new List<JKLAdjoinLine>();
			List<JKLSurfaceLine> surfaces = new List<JKLSurfaceLine>();
			JKLReadGeoresource(JKLSection(text, "georesource"), colormaps, vertices, texVertices, adjoins, surfaces);
			if (colormaps.Count > 0)
				masterCMP = colormaps[0];

			// Surface (global number) of each adjoin, to resolve mirrors.
			JKSurface[] surfaceOfAdjoin = new JKSurface[adjoins.Count];
			JKSurface[] globalSurfaces = new JKSurface[surfaces.Count];
			JKLReadSectors(JKLSection(text, "sectors"), materials, colormaps, vertices, texVertices, surfaces, surfaceOfAdjoin, globalSurfaces);

			for (int i = 0; i < globalSurfaces.Length; i++)
			{
				JKSurface surf = globalSurfaces[i];
				if (surf == null)
					continue;
				int a = surfaces[i].adjoin;
				if (a < 0 || a >= adjoins.Count)
					continue;
				surf.adjoinFlags = (Adjoin.Flag)adjoins[a].flags;
				int mirror = adjoins[a].mirror;
				if (mirror >= 0 && mirror < surfaceOfAdjoin.Length)
					surf.adjoin = surfaceOfAdjoin[mirror];
			}

			JKLReadTemplates(JKLSection(text, "templates"));
			JKLReadThings(JKLSection(text, "things"));
			JKLReadCOGs(JKLSection(text, "cogs"));
			cogsNeedResolve = true;
			RenumSecs();
			RenumThings();
		}

		void JKLReadHeader(List<string> lines)
		{
			foreach (string line in lines)
			{
				double[] n = JKL.TrailingNumbers(line);
				if (n.Length == 0)
					continue;
				if (JKL.StartsWithWords(line, "Version"))
					header.version = (int)n[0];
				else if (JKL.StartsWithWords(line, "World Gravity"))
					header.gravity = n[0];
				else if (JKL.StartsWithWords(line, "Ceiling Sky Z"))
					header.ceilingskyZ = n[0];
				else if (JKL.StartsWithWords(line, "Horizon Distance"))
					header.horDistance = n[0];
				else if (JKL.StartsWithWords(line, "Horizon Pixels per Rev"))
					header.horPixelsPerRev = n[0];
				else if (JKL.StartsWithWords(line, "Horizon Sky Offset") && n.Length >= 2)
					header.horSkyOff = new Vec2(n[n.Length - 2], n[n.Length - 1]);
				else if (JKL.StartsWithWords(line, "Ceiling Sky Offset") && n.Length >= 2)
					header.ceilingSkyOff = new Vec2(n[n.Length - 2], n[n.Length - 1]);
				else if (JKL.StartsWithWords(line, "MipMap Distances") && n.Length >= 4)
					header.mipMapDist = new double[] { n[n.Length - 4], n[n.Length - 3], n[n.Length - 2], n[n.Length - 1] };
				else if (JKL.StartsWithWords(line, "LOD Distances") && n.Length >= 4)
					header.LODDist = new double[] { n[n.Length - 4], n[n.Length - 3], n[n.Length - 2], n[n.Length - 1] };
				else if (JKL.StartsWithWords(line, "Perspective distance"))
					header.perspDist = n[0];
				else if (JKL.StartsWithWords(line, "Gouraud distance"))
					header.gouraudDist = n[0];
			}
		}

		static List<string> JKLReadMaterials(List<string> lines)
		{
			List<string> names = new List<string>();
			foreach (string line in lines)
			{
				if (JKLIsEnd(line))
					break;
				if (JKLIsWorldLine(line))
					continue;
				string[] parts = JKL.SplitWords(line);
				int index;
				string mat;
				if (parts.Length >= 2)
				{
					index = JKL.ParseIndexLabel(parts[0]);
					mat = parts[1];
				}
				else
				{
					index = names.Count;
					mat = parts[0];
				}
				if (index < 0)
					continue;
				while (names.Count <= index)
					names.Add(string.Empty);
				names[index] = mat;
			}
			return names;
		}

		static void JKLReadGeoresource(List<string> lines, List<string> colormaps, List<Vec3> vertices, List<Vec2> texVertices,
			List<JKLAdjoinLine> adjoins, List<JKLSurfaceLine> surfaces)
		{
			int i = 0;
			while (i < lines.Count)
			{
				string line = lines[i++];
				if (JKL.StartsWithWords(line, "World Colormaps"))
				{
					int count = JKL.ParseCountLine(line);
					for (int c = 0; c < count && i < lines.Count; c++)
					{
						string[] parts = JKL.SplitWords(lines[i++]);
						colormaps.Add(parts[parts.Length - 1]);
					}
				}
				else if (JKL.StartsWithWords(line, "World vertices"))
				{
					int count = JKL.ParseCountLine(line);
					for (int c = 0; c < count && i < lines.Count; c++)
					{
						string[] parts = JKL.SplitGeometry(lines[i++]);
						vertices.Add(new Vec3(JKL.ParseDouble(parts[1]), JKL.ParseDouble(parts[2]), JKL.ParseDouble(parts[3])));
					}
				}
				else if (JKL.StartsWithWords(line, "World texture vertices"))
				{
					int count = JKL.ParseCountLine(line);
					for (int c = 0; c < count && i < lines.Count; c++)
					{
						string[] parts = JKL.SplitGeometry(lines[i++]);
						texVertices.Add(new Vec2(JKL.ParseDouble(parts[1]), JKL.ParseDouble(parts[2])));
					}
				}
				else if (JKL.StartsWithWords(line, "World adjoins"))
				{
					int count = JKL.ParseCountLine(line);
					for (int c = 0; c < count && i < lines.Count; c++)
					{
						string[] parts = JKL.SplitGeometry(lines[i++]);
						JKLAdjoinLine adjoin = new JKLAdjoinLine();
						adjoin.flags = JK.ParseFlags(parts[1]);
						adjoin.mirror = JKL.ParseInt(parts[2]);
						adjoins.Add(adjoin);
					}
				}
				else if (JKL.StartsWithWords(line, "World surfaces"))
				{
					int count = JKL.ParseCountLine(line);
					for (int c = 0; c < count && i < lines.Count; c++)
						surfaces.Add(JKLReadSurface(lines[i++]));
					for (int c = 0; c < count && i < lines.Count; c++)
					{
						string[] parts = JKL.SplitGeometry(lines[i]);
						if (parts.Length < 4 || !parts[0].EndsWith(":"))
							break;
						i++;
						int index = JKL.ParseIndexLabel(parts[0]);
						if (index >= 0 && index < surfaces.Count)
							surfaces[index].normal = new Vec3(JKL.ParseDouble(parts[1]), JKL.ParseDouble(parts[2]), JKL.ParseDouble(parts[3]));
					}
				}
			}
		}

		static JKLSurfaceLine JKLReadSurface(string line)
		{
			string[] parts = JKL.SplitGeometry(line);
			JKLSurfaceLine s = new JKLSurfaceLine();
			s.mat = JKL.ParseInt(parts[1]);
			s.surfaceFlags = JK.ParseFlags(parts[2]);
			s.faceFlags = JK.ParseFlags(parts[3]);
			s.geo = JKL.ParseInt(parts[4]);
			s.light = JKL.ParseInt(parts[5]);
			s.tex = JKL.ParseInt(parts[6]);
			s.adjoin = JKL.ParseInt(parts[7]);
			s.extraLight = JKL.ParseDouble(parts[8]);
			int n = JKL.ParseInt(parts[9]);
			int p = 10;
			s.vx = new int[n];
			s.tvx = new int[n];
			s.intensity = new double[n];
			s.r = new double[n];
			s.g = new double[n];
			s.b = new double[n];
			for (int v = 0; v < n; v++)
			{
				s.vx[v] = JKL.ParseInt(parts[p++]);
				s.tvx[v] = JKL.ParseInt(parts[p++]);
			}
			bool colored = parts.Length - p >= n * 4;
			for (int v = 0; v < n; v++)
			{
				if (colored)
				{
					s.intensity[v] = JKL.ParseDouble(parts[p++]);
					s.r[v] = JKL.ParseDouble(parts[p++]);
					s.g[v] = JKL.ParseDouble(parts[p++]);
					s.b[v] = JKL.ParseDouble(parts[p++]);
				}
				else
				{
					double l = p < parts.Length ? JKL.ParseDouble(parts[p++]) : 0.0;
					s.intensity[v] = s.r[v] = s.g[v] = s.b[v] = l;
				}
			}
			return s;
		}

		/// <summary>
		/// Builds the sectors: each gets its own copy of the vertices it lists (and of any vertex
		/// one of its surfaces uses without listing it), and the surfaces start..start+count-1.
		/// </summary>
		void JKLReadSectors(List<string> lines, List<string> materials, List<string> colormaps, List<Vec3> vertices, List<Vec2> texVertices,
			List<JKLSurfaceLine> surfaces, JKSurface[] surfaceOfAdjoin, JKSurface[] globalSurfaces)
		{
			JKSector sec = null;
			Dictionary<int, JKVertex> local = null;
			for (int i = 0; i < lines.Count; i++)
			{
				string[] parts = JKL.SplitWords(lines[i]);
				switch (parts[0].ToUpperInvariant())
				{
					case "WORLD":
						break;
					case "SECTOR":
						sec = NewSector();
						sectors.Add(sec);
						local = new Dictionary<int, JKVertex>();
						break;
					case "FLAGS":
						if (sec != null && parts.Length >= 2)
							sec.flags = (Sector.Flag)JK.ParseFlags(parts[1]);
						break;
					case "AMBIENT":
						if (sec != null)
							sec.ambient = JKL.ParseDouble(parts[parts.Length - 1]);
						break;
					case "EXTRA":
						if (sec != null)
							sec.extra = JKL.ParseDouble(parts[parts.Length - 1]);
						break;
					case "COLORMAP":
						if (sec != null && parts.Length >= 2)
						{
							int cmp = JKL.ParseInt(parts[1]);
							sec.colormap = cmp >= 0 && cmp < colormaps.Count ? colormaps[cmp] : GetMasterCMP();
						}
						break;
					case "TINT":
						if (sec != null && parts.Length >= 4)
							sec.tint = new Color4(JKL.ParseDouble(parts[1]), JKL.ParseDouble(parts[2]), JKL.ParseDouble(parts[3]));
						break;
					case "SOUND":
						if (sec != null && parts.Length >= 2)
						{
							sec.sound = parts[1];
							if (parts.Length >= 3)
								sec.snd_vol = JKL.ParseDouble(parts[2]);
						}
						break;
					case "VERTICES":
						{
							int count = JKL.ParseInt(parts[1]);
							for (int c = 0; c < count && i + 1 < lines.Count; c++)
							{
								string[] vparts = JKL.SplitGeometry(lines[i + 1]);
								if (vparts.Length < 2 || !vparts[0].EndsWith(":"))
									break;
								i++;
								int id = JKL.ParseInt(vparts[1]);
								if (sec != null && id >= 0 && id < vertices.Count && !local.ContainsKey(id))
									local[id] = sec.NewVertex(vertices[id]);
							}
						}
						break;
					case "SURFACES":
						if (sec != null && parts.Length >= 3)
						{
							int start = JKL.ParseInt(parts[1]);
							int count = JKL.ParseInt(parts[2]);
							for (int n = start; n < start + count && n < surfaces.Count; n++)
							{
								if (n < 0 || globalSurfaces[n] != null)
									continue;
								JKSurface surf = JKLMakeSurface(sec, local, surfaces[n], materials, vertices, texVertices);
								globalSurfaces[n] = surf;
								int a = surfaces[n].adjoin;
								if (a >= 0 && a < surfaceOfAdjoin.Length)
									surfaceOfAdjoin[a] = surf;
							}
						}
						break;
					case "BOUNDBOX":
					case "COLLIDEBOX":
					case "CENTER":
					case "RADIUS":
					case "THRUST":
						// Computed from the geometry when saved / not kept by the editor.
						break;
					default:
						Utils.PanMessage(Utils.MessageType.Warning, "JKL: unknown sector line \"" + lines[i] + "\"");
						break;
				}
			}
		}

		JKSurface JKLMakeSurface(JKSector sec, Dictionary<int, JKVertex> local, JKLSurfaceLine s, List<string> materials, List<Vec3> vertices, List<Vec2> texVertices)
		{
			JKSurface surf = sec.NewSurface();
			sec.surfaces.Add(surf);
			surf.num = sec.surfaces.Count - 1;
			surf.material = s.mat >= 0 && s.mat < materials.Count ? materials[s.mat] : string.Empty;
			surf.surfaceFlags = (Surface.Flag)s.surfaceFlags;
			surf.faceFlags = (Surface.FaceFlag)s.faceFlags;
			surf.SetGeo("LoadFromJKL", (Surface.GeoModeType)s.geo);
			surf.light = (Surface.LightModeType)s.light;
			surf.tex = (Surface.TextureModeType)s.tex;
			surf.extraLight = s.extraLight;
			surf.adjoin = null;
			// The level text lists a surface's vertices clockwise seen from its front (the order
			// the game draws); the editor keeps them counter-clockwise, so they are read backwards.
			for (int v = s.vx.Length - 1; v >= 0; v--)
			{
				int id = s.vx[v];
				JKVertex vx;
				if (!local.TryGetValue(id, out vx))
				{
					vx = sec.NewVertex(id >= 0 && id < vertices.Count ? vertices[id] : Vec3.Zero);
					local[id] = vx;
				}
				int n = surf.AddVertex(vx);
				TexVertex tv = surf.texvertices[n];
				int t = s.tvx[v];
				tv.v = t >= 0 && t < texVertices.Count ? texVertices[t] : Vec2.Zero;
				tv.intensity = s.intensity[v];
				tv.r = s.r[v];
				tv.g = s.g[v];
				tv.b = s.b[v];
			}
			if (surf.vertices.Count >= 3)
				surf.Recalc();
			if (s.normal.HasValue && surf.vertices.Count < 3)
				surf.normal = s.normal.Value;
			return surf;
		}

		/// <summary>
		/// Adds the level's templates that the editor does not know yet; known ones keep the
		/// editor's definition.
		/// </summary>
		static void JKLReadTemplates(List<string> lines)
		{
			foreach (string line in lines)
			{
				if (JKLIsEnd(line))
					break;
				if (JKLIsWorldLine(line))
					continue;
				string[] parts = JKL.SplitWords(line);
				if (parts.Length < 2 || Templates.IndexOfName(parts[0]) != -1)
					continue;
				Templates.AddFromString(line);
			}
		}

		void JKLReadThings(List<string> lines)
		{
			foreach (string line in lines)
			{
				if (JKLIsEnd(line))
					break;
				if (JKLIsWorldLine(line))
					continue;
				string[] parts = JKL.SplitWords(line);
				if (parts.Length < 10)
				{
					Utils.PanMessage(Utils.MessageType.Warning, "JKL: short thing line \"" + line + "\"");
					continue;
				}
				JKThing thing = NewThing();
				things.Add(thing);
				thing.name = parts[1];
				thing.pos = new Vec3(JKL.ParseDouble(parts[3]), JKL.ParseDouble(parts[4]), JKL.ParseDouble(parts[5]));
				thing.orient = new Orient(JKL.ParseDouble(parts[6]), JKL.ParseDouble(parts[7]), JKL.ParseDouble(parts[8]));
				thing.sec = GetSectorN(JKL.ParseInt(parts[9]));
				for (int a = 10; a < parts.Length; a++)
				{
					int eq = parts[a].IndexOf('=');
					if (eq <= 0)
						continue;
					thing.AddValue(parts[a].Substring(0, eq), parts[a].Substring(eq + 1));
				}
			}
		}

		/// <summary>
		/// Each cog takes its parameters from its script (as the cog panel does); the level's
		/// values fill them in order. Without the script the values are kept as text.
		/// </summary>
		void JKLReadCOGs(List<string> lines)
		{
			foreach (string line in lines)
			{
				if (JKLIsEnd(line))
					break;
				if (JKLIsWorldLine(line))
					continue;
				string[] parts = JKL.SplitWords(line);
				if (parts.Length < 2)
					continue;
				JKCOG cog = new JKCOG();
				cog.name = parts[1];
				cogs.Add(cog);
				CogFile file = new CogFile();
				try
				{
					file.LoadNoLocals(cog.name);
				}
				catch (Exception e)
				{
					Utils.PanMessage(Utils.MessageType.Warning, "JKL: can't read cog " + cog.name + ": " + e.Message);
				}
				for (int j = 0; j < file.Count; j++)
				{
					COGValue val = new COGValue();
					val.Assign(file[j]);
					val.Val(file[j].AsString);
					cog.vals.Add(val);
				}
				for (int v = 2; v < parts.Length; v++)
				{
					int n = v - 2;
					if (n >= cog.vals.Count)
					{
						COGValue extra = new COGValue();
						extra.name = "unknown" + n.ToString();
						extra.cogType = COGType.Unknown;
						extra.vType = VType.Unknown;
						cog.vals.Add(extra);
					}
					cog.vals[n].Val(parts[v]);
				}
			}
		}
	}
}
