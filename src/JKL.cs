using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Valvilio
{
	/// <summary>
	/// One loaded level: its geometry (vertices, surfaces, sectors, adjoins), its things and COGs,
	/// the geometry queries and the per-frame simulation. Game.Level is a JKL.
	/// </summary>
	public partial class JKL : IDisposable
	{
		/// <summary>
		/// True while a JKL constructor runs.
		/// </summary>
		public static bool LoadingJKL;

		public string Name;
		public bool ShuttingDown;

		public List<Vec3> Vertices = new List<Vec3>();
		public List<Vec2> TextureVertices = new List<Vec2>();
		public List<Adjoin> Adjoins = new List<Adjoin>();
		public List<Surface> Surfaces = new List<Surface>();
		public List<Sector> Sectors = new List<Sector>();
		public List<string> MaterialNames = new List<string>();
		public List<string> ColormapNames = new List<string>();

		public double Gravity;
		public double CeilingSky;
		public double HorizonDistance;
		public double HorizonPixelsPerRev;
		public Vec2 CeilingSkyOffset;
		public Vec2 HorizonSkyOffset;

		public InventoryBinSet StandardInventory;

		public List<COG> COGs = new List<COG>();
		public COG MasterCOG;
		public COG ActionCOG;
		public uint ActionCOGFunctionMask;

		[Flags]
		public enum MapModeFlag
		{
		}

		public MapModeFlag MapModeFlags;

		/// <summary>
		/// Level clock in seconds. A field: Game.RestoreFrame passes it as an out argument.
		/// </summary>
		public double TotalTime;
		public double TotalTrueTime;
		public long FrameCount;

		public bool Simulation;
		public bool SimCloneWorld;
		public List<DamageInfo> SimulatedDamages = new List<DamageInfo>();

		/// <summary>
		/// The backing list of Things; index = Thing.ID. Destroyed things stay in it.
		/// </summary>
		public List<Thing> _Things = new List<Thing>();
		Thing[] thingsCache;

		public Thing[] Things
		{
			get
			{
				if (thingsCache == null)
					thingsCache = _Things.ToArray();
				return thingsCache;
			}
		}

		public int NumThingIndices { get { return _Things.Count; } }

		public SectorBVH sectorBVH;
		public ThingBVH thingBVH = new ThingBVH();
		public bool BuildingBVH;
		public int BuildBVHPercent = 100;

		public List<DebugDrawableBase> DebugDrawables = new List<DebugDrawableBase>();
		public List<CollisionInstance> Collisions = new List<CollisionInstance>();

		/// <summary>
		/// The static level given to the constructor (resource lists shared by every level), or null.
		/// </summary>
		JKL StaticJKL;

		/// <summary>
		/// The header's four LOD distances, nearest first.
		/// </summary>
		double[] LODDistances = new double[] { 0.3, 0.6, 0.9, 1.2 };

		/// <summary>
		/// Reads the level text. Things are created with blockCreated set and no "startup" message
		/// is sent: WorldRenderer.Load does both once the level is in place. While this runs,
		/// LoadingJKL is true and Game.Level resolves to this level.
		/// </summary>
		public JKL(string name, Stream stream, InventoryBinSet standardInventory, Renderer renderer, JKL staticJkl)
		{
			if (stream == null)
				throw new ArgumentNullException(nameof(stream));

			Name = name;
			StandardInventory = standardInventory ?? new InventoryBinSet();
			StaticJKL = staticJkl;

			JKL previousOverride = Game.LoadingOverrideJKL;
			bool previousLoading = LoadingJKL;
			Game.LoadingOverrideJKL = this;
			LoadingJKL = true;
			try
			{
				Parse(stream, renderer);
			}
			finally
			{
				Game.LoadingOverrideJKL = previousOverride;
				LoadingJKL = previousLoading;
			}
		}

		public void Dispose()
		{
			foreach (var t in _Things)
			{
				if (t != null && !t.Destroyed)
					t.StopAllSounds(false);
			}
			foreach (var s in Surfaces)
				s.Dispose();
		}

		#region Level text parser

		/// <summary>
		/// The level text cut into sections: each section's lines with comments and blank lines
		/// removed, read front to back.
		/// </summary>
		internal class LevelText
		{
			public readonly Dictionary<string, List<string>> Sections = new Dictionary<string, List<string>>(StringComparer.InvariantCultureIgnoreCase);

			public LevelText(Stream stream)
			{
				List<string> current = null;
				using (var reader = new StreamReader(stream))
				{
					string raw;
					while ((raw = reader.ReadLine()) != null)
					{
						string line = StripComment(raw).Trim();
						if (line.Length == 0)
							continue;
						if (line.StartsWith("section:", StringComparison.InvariantCultureIgnoreCase))
						{
							string sectionName = line.Substring("section:".Length).Trim();
							if (!Sections.TryGetValue(sectionName, out current))
							{
								current = new List<string>();
								Sections[sectionName] = current;
							}
							continue;
						}
						if (current != null)
							current.Add(line);
					}
				}
			}

			/// <summary>
			/// '#' outside double quotes, or a leading "//", starts a comment.
			/// </summary>
			static string StripComment(string line)
			{
				bool insideQuotes = false;
				for (int i = 0; i < line.Length; i++)
				{
					char c = line[i];
					if (c == '"')
						insideQuotes = !insideQuotes;
					else if (c == '#' && !insideQuotes)
						return line.Substring(0, i);
				}
				if (line.TrimStart().StartsWith("//"))
					return string.Empty;
				return line;
			}

			public List<string> Get(string sectionName)
			{
				List<string> lines;
				if (Sections.TryGetValue(sectionName, out lines))
					return lines;
				return null;
			}
		}

		static readonly char[] GeometrySeparators = new char[] { ' ', '\t', ',' };
		static readonly char[] WordSeparators = new char[] { ' ', '\t' };

		internal static string[] SplitGeometry(string line)
		{
			return line.Split(GeometrySeparators, StringSplitOptions.RemoveEmptyEntries);
		}

		internal static string[] SplitWords(string line)
		{
			return line.Split(WordSeparators, StringSplitOptions.RemoveEmptyEntries);
		}

		internal static double ParseDouble(string s)
		{
			if (s.EndsWith("f", StringComparison.InvariantCultureIgnoreCase))
				s = s.Substring(0, s.Length - 1);
			double d;
			if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
				return d;
			Log.Error("JKL: expected a number, found \"" + s + "\"");
			return 0;
		}

		internal static int ParseInt(string s)
		{
			int i;
			if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
				return i;
			if (s.StartsWith("0x", StringComparison.InvariantCultureIgnoreCase))
				return (int)JK.ParseFlags(s);
			return (int)ParseDouble(s);
		}

		/// <summary>
		/// Strips a trailing ':' from an index label such as "12:".
		/// </summary>
		internal static int ParseIndexLabel(string s)
		{
			return ParseInt(s.TrimEnd(':'));
		}

		/// <summary>
		/// The count at the end of a line such as "World vertices 8".
		/// </summary>
		internal static int ParseCountLine(string line)
		{
			string[] parts = SplitWords(line);
			return parts.Length == 0 ? 0 : ParseInt(parts[parts.Length - 1]);
		}

		/// <summary>
		/// The numbers at the end of a header line, e.g. 0.3 0.6 0.9 1.2 from "LOD Distances 0.3 0.6 0.9 1.2".
		/// </summary>
		internal static double[] TrailingNumbers(string line)
		{
			string[] parts = SplitWords(line);
			var numbers = new List<double>();
			for (int i = parts.Length - 1; i >= 0; i--)
			{
				double d;
				string p = parts[i];
				if (p.EndsWith("f", StringComparison.InvariantCultureIgnoreCase))
					p = p.Substring(0, p.Length - 1);
				if (!double.TryParse(p, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
					break;
				numbers.Insert(0, d);
			}
			return numbers.ToArray();
		}

		internal static bool StartsWithWords(string line, string words)
		{
			return string.Join(" ", SplitWords(line)).StartsWith(words, StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Order: header, material list, geometry, sectors, templates, cogs, things, then the cogs
		/// are linked to their things, sectors and surfaces; the values the file does not give come
		/// with the geometry.
		/// </summary>
		void Parse(Stream stream, Renderer renderer)
		{
			var text = new LevelText(stream);

			ParseHeader(text.Get("header"));
			ParseMaterials(text.Get("materials"));
			ParseGeoresource(text.Get("georesource"));
			ParseSectors(text.Get("sectors"));
			ComputeDerivedGeometry();
			ParseTemplates(text.Get("templates"));
			var linkCounts = ParseCOGs(text.Get("cogs"));
			ParseThings(text.Get("things"), renderer);
			for (int i = 0; i < linkCounts.Count; i++)
				LinkCOG(COGs[i], linkCounts[i]);

			sectorBVH = new SectorBVH(this);
			thingBVH.Refit();
		}

		void ParseHeader(List<string> lines)
		{
			if (lines == null)
				return;
			foreach (var line in lines)
			{
				double[] n = TrailingNumbers(line);
				if (n.Length == 0)
					continue;
				if (StartsWithWords(line, "World Gravity"))
					Gravity = n[0];
				else if (StartsWithWords(line, "Ceiling Sky Z"))
					CeilingSky = n[0];
				else if (StartsWithWords(line, "Horizon Distance"))
					HorizonDistance = n[0];
				else if (StartsWithWords(line, "Horizon Pixels per Rev"))
					HorizonPixelsPerRev = n[0];
				else if (StartsWithWords(line, "Horizon Sky Offset") && n.Length >= 2)
					HorizonSkyOffset = new Vec2(n[n.Length - 2], n[n.Length - 1]);
				else if (StartsWithWords(line, "Ceiling Sky Offset") && n.Length >= 2)
					CeilingSkyOffset = new Vec2(n[n.Length - 2], n[n.Length - 1]);
				else if (StartsWithWords(line, "LOD Distances") && n.Length >= 4)
					LODDistances = new double[] { n[n.Length - 4], n[n.Length - 3], n[n.Length - 2], n[n.Length - 1] };
			}
		}

		/// <summary>
		/// "World materials N", then "idx: name.mat xscale yscale" lines until "end". The index
		/// label is the material's TextureId.
		/// </summary>
		void ParseMaterials(List<string> lines)
		{
			if (lines == null)
				return;
			for (int i = 0; i < lines.Count; i++)
			{
				string[] parts = SplitWords(lines[i]);
				if (parts[0].Equals("end", StringComparison.InvariantCultureIgnoreCase))
					break;
				if (parts[0].Equals("world", StringComparison.InvariantCultureIgnoreCase))
					continue;
				int index;
				string matName;
				if (parts.Length >= 2)
				{
					index = ParseIndexLabel(parts[0]);
					matName = parts[1];
				}
				else
				{
					index = MaterialNames.Count;
					matName = parts[0];
				}
				if (index < 0)
					continue;
				while (MaterialNames.Count <= index)
					MaterialNames.Add(string.Empty);
				MaterialNames[index] = matName;
			}
		}

		/// <summary>
		/// Colormaps, vertices, texture vertices, adjoins, surfaces and then one normal per
		/// surface, each list after its "World ... N" count line.
		/// </summary>
		void ParseGeoresource(List<string> lines)
		{
			if (lines == null)
				return;
			int i = 0;
			while (i < lines.Count)
			{
				string line = lines[i++];
				if (StartsWithWords(line, "World Colormaps"))
				{
					int count = ParseCountLine(line);
					for (int c = 0; c < count && i < lines.Count; c++)
					{
						string[] parts = SplitWords(lines[i++]);
						ColormapNames.Add(parts[parts.Length - 1]);
					}
				}
				else if (StartsWithWords(line, "World vertices"))
				{
					int count = ParseCountLine(line);
					for (int c = 0; c < count && i < lines.Count; c++)
					{
						string[] parts = SplitGeometry(lines[i++]);
						Vertices.Add(new Vec3(ParseDouble(parts[1]), ParseDouble(parts[2]), ParseDouble(parts[3])));
					}
				}
				else if (StartsWithWords(line, "World texture vertices"))
				{
					int count = ParseCountLine(line);
					for (int c = 0; c < count && i < lines.Count; c++)
					{
						string[] parts = SplitGeometry(lines[i++]);
						TextureVertices.Add(new Vec2(ParseDouble(parts[1]), ParseDouble(parts[2])));
					}
				}
				else if (StartsWithWords(line, "World adjoins"))
				{
					int count = ParseCountLine(line);
					for (int c = 0; c < count && i < lines.Count; c++)
					{
						string[] parts = SplitGeometry(lines[i++]);
						var adjoin = new Adjoin();
						adjoin.Flags = (Adjoin.Flag)JK.ParseFlags(parts[1]);
						adjoin.MirrorAdjoinId = ParseInt(parts[2]);
						if (parts.Length > 3)
							adjoin.Distance = ParseDouble(parts[3]);
						Adjoins.Add(adjoin);
					}
				}
				else if (StartsWithWords(line, "World surfaces"))
				{
					int count = ParseCountLine(line);
					for (int c = 0; c < count && i < lines.Count; c++)
						Surfaces.Add(ParseSurface(lines[i++]));
					// The surface normals follow, one "idx: nx ny nz" line per surface.
					for (int c = 0; c < count && i < lines.Count; c++)
					{
						string[] parts = SplitGeometry(lines[i]);
						if (parts.Length < 4 || !parts[0].EndsWith(":"))
							break;
						i++;
						int index = ParseIndexLabel(parts[0]);
						if (index >= 0 && index < Surfaces.Count)
							Surfaces[index].Normal = new Vec3(ParseDouble(parts[1]), ParseDouble(parts[2]), ParseDouble(parts[3]));
					}
				}
			}
		}

		/// <summary>
		/// "idx: mat surfflags faceflags geo light tex adjoin extralight nverts v,tv ... intensities".
		/// The intensities are one value a vertex, or four (light r g b) a vertex.
		/// </summary>
		Surface ParseSurface(string line)
		{
			string[] parts = SplitGeometry(line);
			var surface = new Surface(this);
			surface.TextureId = ParseInt(parts[1]);
			surface.Flags = (Surface.Flag)JK.ParseFlags(parts[2]);
			surface.FaceFlags = (Surface.FaceFlag)JK.ParseFlags(parts[3]);
			surface.GeoMode = (Surface.GeoModeType)ParseInt(parts[4]);
			surface.LightMode = (Surface.LightModeType)ParseInt(parts[5]);
			surface.TextureMode = (Surface.TextureModeType)ParseInt(parts[6]);
			surface.AdjoinId = ParseInt(parts[7]);
			surface.ExtraLight = ParseDouble(parts[8]);
			int numVertices = ParseInt(parts[9]);
			int p = 10;
			surface.Vertices = new Surface.Vertex[numVertices];
			for (int v = 0; v < numVertices; v++)
			{
				surface.Vertices[v].VertexId = ParseInt(parts[p++]);
				surface.Vertices[v].TexVertexId = ParseInt(parts[p++]);
			}
			int remaining = parts.Length - p;
			bool colored = remaining >= numVertices * 4;
			surface.Intensities = new Surface.VertexIntensity[numVertices];
			for (int v = 0; v < numVertices; v++)
			{
				var intensity = new Surface.VertexIntensity();
				if (colored)
				{
					intensity.Light = ParseDouble(parts[p++]);
					intensity.R = ParseDouble(parts[p++]);
					intensity.G = ParseDouble(parts[p++]);
					intensity.B = ParseDouble(parts[p++]);
				}
				else
				{
					double light = p < parts.Length ? ParseDouble(parts[p++]) : 0.0;
					intensity.Light = intensity.R = intensity.G = intensity.B = light;
				}
				surface.Intensities[v] = intensity;
			}
			return surface;
		}

		/// <summary>
		/// "World sectors N", then per sector "SECTOR idx" and keyword lines: FLAGS, AMBIENT LIGHT,
		/// EXTRA LIGHT, COLORMAP, TINT, BOUNDBOX, COLLIDEBOX, SOUND, THRUST, CENTER, RADIUS,
		/// VERTICES n (then n "i: vertexId" lines), SURFACES start count.
		/// </summary>
		void ParseSectors(List<string> lines)
		{
			if (lines == null)
				return;
			Sector sector = null;
			bool hasBoundBox = false;
			for (int i = 0; i < lines.Count; i++)
			{
				string[] parts = SplitWords(lines[i]);
				string key = parts[0].ToUpperInvariant();
				switch (key)
				{
				case "WORLD":
					break;
				case "SECTOR":
					FinishSector(sector, hasBoundBox);
					sector = new Sector();
					hasBoundBox = false;
					Sectors.Add(sector);
					break;
				case "FLAGS":
					sector?._AssignFlags((Sector.Flag)JK.ParseFlags(parts[1]));
					break;
				case "AMBIENT":
					if (sector != null) sector.AmbientLight = ParseDouble(parts[parts.Length - 1]);
					break;
				case "EXTRA":
					if (sector != null) sector.ExtraLight = ParseDouble(parts[parts.Length - 1]);
					break;
				case "COLORMAP":
					if (sector != null)
					{
						int colormap = ParseInt(parts[1]);
						sector.ColormapName = colormap >= 0 && colormap < ColormapNames.Count ? ColormapNames[colormap] : string.Empty;
					}
					break;
				case "TINT":
					if (sector != null && parts.Length >= 4) sector.Tint = new Color4(ParseDouble(parts[1]), ParseDouble(parts[2]), ParseDouble(parts[3]));
					break;
				case "BOUNDBOX":
					if (sector != null && parts.Length >= 7)
					{
						sector.BoundBox = ParseBox(parts);
						hasBoundBox = true;
					}
					break;
				case "COLLIDEBOX":
					if (sector != null && parts.Length >= 7)
					{
						sector.CollideBox = ParseBox(parts);
						sector._AssignFlags(sector.Flags | Sector.Flag.HasCollideBox);
					}
					break;
				case "SOUND":
					if (sector != null && parts.Length >= 2)
					{
						sector.SoundName = parts[1];
						if (parts.Length >= 3) sector.SoundVolume = ParseDouble(parts[2]);
					}
					break;
				case "THRUST":
					if (sector != null && parts.Length >= 4) sector.Thrust = new Vec3(ParseDouble(parts[1]), ParseDouble(parts[2]), ParseDouble(parts[3]));
					break;
				case "CENTER":
					if (sector != null && parts.Length >= 4) sector.Center = new Vec3(ParseDouble(parts[1]), ParseDouble(parts[2]), ParseDouble(parts[3]));
					break;
				case "RADIUS":
					if (sector != null) sector.Radius = ParseDouble(parts[1]);
					break;
				case "VERTICES":
					{
						int count = ParseInt(parts[1]);
						var ids = new List<int>();
						for (int c = 0; c < count && i + 1 < lines.Count; c++)
						{
							string[] vparts = SplitGeometry(lines[i + 1]);
							if (vparts.Length < 2 || !vparts[0].EndsWith(":"))
								break;
							i++;
							ids.Add(ParseInt(vparts[1]));
						}
						if (sector != null) sector.Vertices = ids.ToArray();
					}
					break;
				case "SURFACES":
					if (sector != null && parts.Length >= 3)
					{
						sector.SurfaceStart = ParseInt(parts[1]);
						sector.NumSurfaces = ParseInt(parts[2]);
					}
					break;
				default:
					Log.Warning("JKL: unknown sector line \"" + lines[i] + "\"");
					break;
				}
			}
			FinishSector(sector, hasBoundBox);
		}

		static Box3 ParseBox(string[] parts)
		{
			return new Box3(ParseDouble(parts[1]), ParseDouble(parts[2]), ParseDouble(parts[3]), ParseDouble(parts[4]), ParseDouble(parts[5]), ParseDouble(parts[6]));
		}

		/// <summary>
		/// Links the sector's surfaces and adjoins to it, and fills the bound box, center and
		/// radius from its vertices when the file gives none.
		/// </summary>
		void FinishSector(Sector sector, bool hasBoundBox)
		{
			if (sector == null)
				return;
			int sectorId = Sectors.IndexOf(sector);
			if (sector.Vertices == null)
				sector.Vertices = new int[0];
			for (int s = 0; s < sector.NumSurfaces; s++)
			{
				int surfaceId = sector.SurfaceStart + s;
				if (surfaceId < 0 || surfaceId >= Surfaces.Count)
				{
					Log.Error("JKL: sector " + sectorId + " names surface " + surfaceId + ", which does not exist");
					continue;
				}
				Surface surface = Surfaces[surfaceId];
				surface.Sector = sector;
				if (surface.AdjoinId >= 0 && surface.AdjoinId < Adjoins.Count)
					Adjoins[surface.AdjoinId].SectorId = sectorId;
			}

			var points = new List<Vec3>();
			foreach (int v in sector.Vertices)
				if (v >= 0 && v < Vertices.Count)
					points.Add(Vertices[v]);
			if (points.Count == 0)
			{
				for (int s = 0; s < sector.NumSurfaces; s++)
				{
					int surfaceId = sector.SurfaceStart + s;
					if (surfaceId < 0 || surfaceId >= Surfaces.Count)
						continue;
					foreach (var vertex in Surfaces[surfaceId].Vertices)
						if (vertex.VertexId >= 0 && vertex.VertexId < Vertices.Count)
							points.Add(Vertices[vertex.VertexId]);
				}
			}
			if (points.Count == 0)
				return;
			if (!hasBoundBox)
			{
				Box3 box = Box3.Expandable;
				foreach (var p in points)
					box.Expand(p);
				sector.BoundBox = box;
			}
			if (sector.Radius <= 0)
			{
				Vec3 center = sector.BoundBox.Center;
				double radius = 0;
				foreach (var p in points)
					radius = Math.Max(radius, (p - center).Magnitude);
				sector.Center = center;
				sector.Radius = radius;
			}
		}

		/// <summary>
		/// Surface centers and planes, and a normal from the winding where the file gives none.
		/// </summary>
		void ComputeDerivedGeometry()
		{
			foreach (var surface in Surfaces)
			{
				if (surface.Vertices == null || surface.Vertices.Length == 0)
					continue;
				Vec3 sum = Vec3.Zero;
				int n = 0;
				foreach (var v in surface.Vertices)
				{
					if (v.VertexId < 0 || v.VertexId >= Vertices.Count)
						continue;
					sum += Vertices[v.VertexId];
					n++;
				}
				if (n == 0)
					continue;
				surface.Center = sum / n;
				Vec3 first = Vertices[Math.Max(0, Math.Min(Vertices.Count - 1, surface.Vertices[0].VertexId))];
				if (surface.Normal.Magnitude < 1e-9 && surface.Vertices.Length >= 3)
				{
					// Newell's method: the normal of the vertex order by the right-hand rule.
					Vec3 normal = Vec3.Zero;
					for (int i = 0; i < surface.Vertices.Length; i++)
					{
						Vec3 a = Vertices[surface.Vertices[i].VertexId];
						Vec3 b = Vertices[surface.Vertices[(i + 1) % surface.Vertices.Length].VertexId];
						normal.x += (a.y - b.y) * (a.z + b.z);
						normal.y += (a.z - b.z) * (a.x + b.x);
						normal.z += (a.x - b.x) * (a.y + b.y);
					}
					if (normal.Magnitude > 1e-9)
						surface.Normal = normal.Unit;
				}
				surface.Plane = new Plane3(surface.Normal, first);
			}
		}

		/// <summary>
		/// "World templates N", then "name parent key=value ..." lines until "end". Parents are
		/// then relinked across every known template, because ParseTemplates links parents only
		/// within its own batch.
		/// </summary>
		void ParseTemplates(List<string> lines)
		{
			if (lines == null)
				return;
			// The count line gives a capacity, not the number of templates, so the templates
			// before "end" are counted here.
			int count = 0;
			var body = new StringBuilder();
			foreach (var line in lines)
			{
				if (line.Equals("end", StringComparison.InvariantCultureIgnoreCase))
					break;
				if (SplitWords(line)[0].Equals("world", StringComparison.InvariantCultureIgnoreCase))
					continue;
				body.Append(line).Append('\n');
				count++;
			}
			using (var tok = new Tokenizer(new MemoryStream(Encoding.UTF8.GetBytes(body.ToString()))))
				JK.AddTemplates(JK.ParseTemplates(tok, count));
			RelinkTemplates();
		}

		static void RelinkTemplates()
		{
			foreach (var t in JK.Templates)
				t.Children.Clear();
			foreach (var t in JK.Templates)
			{
				Template parent = null;
				if (!string.IsNullOrEmpty(t.ParentName) && !t.ParentName.Equals("none", StringComparison.InvariantCultureIgnoreCase))
				{
					parent = JK.GetTemplate(t.ParentName);
					// A template may not be its own ancestor: lookups recurse up the chain.
					for (var p = parent; p != null; p = p.Parent)
						if (p == t)
						{
							Log.Error("JKL: template " + t.Name + " is its own ancestor; parent dropped");
							parent = null;
							break;
						}
				}
				t.Parent = parent;
				if (parent != null)
					parent.Children.Add(t);
			}
		}

		/// <summary>
		/// "World things N", then "idx: template name x y z pitch yaw roll sector [key=value ...]"
		/// lines until "end". Things are created in file order, so each ID is its index in the file.
		/// </summary>
		void ParseThings(List<string> lines, Renderer renderer)
		{
			if (lines == null)
				return;
			for (int i = 0; i < lines.Count; i++)
			{
				string[] parts = SplitWords(lines[i]);
				if (parts[0].Equals("end", StringComparison.InvariantCultureIgnoreCase))
					break;
				if (parts[0].Equals("world", StringComparison.InvariantCultureIgnoreCase))
					continue;
				if (parts.Length < 10)
				{
					Log.Error("JKL: short thing line \"" + lines[i] + "\"");
					continue;
				}
				int index = ParseIndexLabel(parts[0]);
				if (index != _Things.Count)
					Log.Warning("JKL: thing " + index + " becomes thing " + _Things.Count);
				string template = parts[1];
				string thingName = parts[2];
				Vec3 pos = JK.ImportVec(new Vec3(ParseDouble(parts[3]), ParseDouble(parts[4]), ParseDouble(parts[5])));
				Orient orient = new Orient(ParseDouble(parts[6]), ParseDouble(parts[7]), ParseDouble(parts[8]));
				int sectorId = ParseInt(parts[9]);

				Thing thing = Thing.Create(null, this, sectorId, pos, orient, template, renderer, true, true, false, false);
				if (thing == null)
				{
					Log.Error("JKL: could not create thing " + index + " from template " + template);
					continue;
				}
				thing.Name = thingName;
				for (int a = 10; a < parts.Length; a++)
				{
					int eq = parts[a].IndexOf('=');
					if (eq <= 0)
						continue;
					thing.ParseArg(parts[a].Substring(0, eq), parts[a].Substring(eq + 1));
				}
			}
		}

		/// <summary>
		/// "World cogs N", then "idx: script.cog value value ..." lines until "end". A missing
		/// script still takes its slot, so COG ids stay the file's indices: the cogs are read before
		/// the things, whose own cogs come after them. Returns each cog's number of values, for
		/// LinkCOG once the things exist.
		/// </summary>
		List<int> ParseCOGs(List<string> lines)
		{
			var linkCounts = new List<int>();
			if (lines == null)
				return linkCounts;
			for (int i = 0; i < lines.Count; i++)
			{
				string[] parts = SplitWords(lines[i]);
				if (parts[0].Equals("end", StringComparison.InvariantCultureIgnoreCase))
					break;
				if (parts[0].Equals("world", StringComparison.InvariantCultureIgnoreCase))
					continue;
				if (parts.Length < 2)
					continue;
				string file = parts[1];
				var values = new Flex[parts.Length - 2];
				for (int v = 0; v < values.Length; v++)
					values[v] = Flex.From(parts[v + 2], Flex.NativeType.Auto);

				COG cog = null;
				Stream s = Resource.GetFile(file);
				if (s == null)
					Log.Error("JKL: could not find cog " + file);
				else
				{
					try
					{
						cog = new COG(file, s, COG.Flag.Global, values);
					}
					catch (Exception e)
					{
						Log.Error("JKL: could not load cog " + file + ": " + e.Message);
					}
				}
				if (cog == null)
					cog = new COG(file);
				COGs.Add(cog);
				linkCounts.Add(values.Length);
			}
			return linkCounts;
		}

		/// <summary>
		/// Adds the cog to CapturedCOGs of each thing, sector and surface that a linked symbol
		/// (one given a value by the level, without nolink) names.
		/// </summary>
		void LinkCOG(COG cog, int numValues)
		{
			int inputIndex = 0;
			foreach (var symbol in cog.Symbols)
			{
				if (symbol.Type.Equals("message", StringComparison.InvariantCultureIgnoreCase) || symbol.Local)
					continue;
				if (inputIndex++ >= numValues)
					break;
				if (symbol.LinkId == -1 || symbol.Value == null)
					continue;
				int id = symbol.Value.AsInt;
				switch (symbol.Type.ToLowerInvariant())
				{
				case "thing":
					{
						Thing t = GetThingByIndex(id);
						if (t != null && !t.CapturedCOGs.Contains(cog))
							t.CapturedCOGs.Add(cog);
					}
					break;
				case "sector":
					{
						Sector sec = GetSectorByIndex(id);
						if (sec != null && !sec.CapturedCOGs.Contains(cog))
							sec.CapturedCOGs.Add(cog);
					}
					break;
				case "surface":
					if (id >= 0 && id < Surfaces.Count && !Surfaces[id].CapturedCOGs.Contains(cog))
						Surfaces[id].CapturedCOGs.Add(cog);
					break;
				}
			}
		}

		#endregion

		public Sector GetSectorByIndex(int index)
		{
			if (index < 0 || index >= Sectors.Count)
				return null;
			return Sectors[index];
		}

		/// <summary>
		/// The first sector that holds p: p lies on the inner side (the normal's side) of every
		/// surface of the sector, within tolerance. Null when no sector holds it.
		/// </summary>
		public Sector GetSectorByPoint(Vec3 p, double tolerance = 0)
		{
			foreach (var sector in Sectors)
				if (SectorContains(sector, p, tolerance))
					return sector;
			return null;
		}

		bool SectorContains(Sector sector, Vec3 p, double tolerance)
		{
			if (sector.NumSurfaces <= 0)
				return false;
			Box3 box = sector.BoundBox;
			if (p.x < box.Left - tolerance || p.x > box.Right + tolerance ||
				p.y < box.Back - tolerance || p.y > box.Front + tolerance ||
				p.z < box.Bottom - tolerance || p.z > box.Top + tolerance)
				return false;
			for (int s = 0; s < sector.NumSurfaces; s++)
			{
				int surfaceId = sector.SurfaceStart + s;
				if (surfaceId < 0 || surfaceId >= Surfaces.Count)
					continue;
				Surface surface = Surfaces[surfaceId];
				if (surface.Vertices == null || surface.Vertices.Length == 0)
					continue;
				if ((p - Vertices[surface.Vertices[0].VertexId]) * surface.Normal < -tolerance)
					return false;
			}
			return true;
		}

		public Surface GetSurface(Flex f)
		{
			if (f == null)
				return null;
			int index = f.AsInt;
			if (index < 0 || index >= Surfaces.Count)
				return null;
			return Surfaces[index];
		}

		/// <summary>
		/// The index of the first header LOD distance beyond the given distance, at most 3.
		/// </summary>
		public int DetermineLOD(double distance)
		{
			for (int i = 0; i < 3; i++)
				if (distance < LODDistances[i])
					return i;
			return 3;
		}

		/// <summary>
		/// The id the next created thing gets. Reserves nothing: FulfillThingId appends.
		/// </summary>
		public int GenerateThingId()
		{
			return _Things.Count;
		}

		/// <summary>
		/// Appends the thing, whose ID must be the id GenerateThingId gave.
		/// </summary>
		public void FulfillThingId(Thing t)
		{
			if (t.ID != _Things.Count)
				Log.Warning("Thing id " + t.ID + " fulfilled at index " + _Things.Count);
			_Things.Add(t);
			thingsCache = null;
			thingBVH.DirtyThings.Add(t);
		}

		public Thing GetThingByIndex(int index)
		{
			if (index < 0 || index >= _Things.Count)
				return null;
			return _Things[index];
		}

		public Thing GetThingByUniqueID(int uniqueId)
		{
			foreach (var t in _Things)
				if (t != null && t.UniqueID == uniqueId)
					return t;
			return null;
		}

		/// <summary>
		/// The things within maxdist of pos, inside the cone of fov degrees (the full angle) around
		/// forward, whose type is in typeMask; nearest first. Destroyed and disabled things are left
		/// out. Line of sight is the callers' own check (HasLOS).
		/// </summary>
		public Thing[] GetThingsInView(Vec3 pos, Vec3 forward, double fov, double maxdist, Thing.ThingTypeFlag typeMask)
		{
			double minCos = Math.Cos(MathLib.ToRad(Math.Min(fov, 360.0) / 2));
			Vec3 fwd = forward.Unit;
			var result = new List<Thing>();
			foreach (var t in _Things)
			{
				if (t == null || t.Destroyed || t.Disabled || (t.ThingTypeFlags & typeMask) == 0)
					continue;
				Vec3 d = t.Position - pos;
				double dist = d.Magnitude;
				if (dist <= maxdist && (dist < 1e-9 || (d / dist) * fwd >= minCos))
					result.Add(t);
			}
			result.Sort((a, b) => (a.Position - pos).Magnitude.CompareTo((b.Position - pos).Magnitude));
			return result.ToArray();
		}

		#region Simulation

		/// <summary>
		/// How far a moving sphere is kept off the surfaces it meets.
		/// </summary>
		const double Skin = 1e-4;

		/// <summary>
		/// One step of the level. Clocks first; sectors and their surfaces (light fades, material
		/// animation, scrolling); then every live thing is prepared (PrepareForUpdate,
		/// StorePrecollisionState), moved by its own Process, collided (CollideThing), lets actors
		/// touch items, and is finalized (FinalizeUpdate: sector tracking with its entered, exited and
		/// crossed messages); last the thing boxes are refitted. While a recording plays back the
		/// things keep the state SerializeFrom restored and TotalTime the recorded time. A slomo
		/// clone leaves the shared sectors and surfaces alone.
		/// </summary>
		public void Process(Renderer r, double dt, double truedt)
		{
			bool playback = Game.IsPlayingRecording && !Simulation;
			if (!playback)
				TotalTime += dt;
			TotalTrueTime += truedt;
			FrameCount++;
			if (!Simulation)
				foreach (var sector in Sectors)
					sector.Process(r, dt);
			if (playback)
				return;

			Collisions.Clear();
			var things = new List<Thing>();
			foreach (var t in _Things)
				if (t != null && !t.Destroyed)
					things.Add(t);
			foreach (var t in things)
			{
				t.PrepareForUpdate();
				t.StorePrecollisionState();
				t.OverlapResolutions.Clear();
			}
			foreach (var t in things)
				if (!t.Destroyed)
					t.Process(dt, truedt);
			foreach (var t in things)
				if (!t.Destroyed)
					CollideThing(t, r);
			foreach (var t in things)
				if (t is Actor && !t.Destroyed && !t.Killed)
					foreach (var item in GetRoughThingsByBox(t.StaticCollideBox, 0, true, true, true, t))
						if (item is ItemThing && !item.Disabled && (item.Position - t.Position).Magnitude < item.Radius + t.Radius)
							((ItemThing)item).Touched((Actor)t);
			foreach (var t in things)
				t.FinalizeUpdate();
			thingBVH.Refit();
		}

		/// <summary>
		/// Collision of one physics thing for this step, which runs from its precollision position
		/// to where Thing.Process put it. A projectile hits the first solid surface or thing on that
		/// path (WeaponImpact). Anything else is swept as a sphere of its move size: at the first
		/// solid surface it stops and slides along it (bounces, with BounceOffSurface), at most four
		/// times; then it is pushed out of solid things and surfaces it still overlaps. Passable
		/// adjoins let it through. A falling thing that reaches a floor (or a CanStandOn thing) lands:
		/// it rests InsertOffsetZ above it and attaches to it.
		/// </summary>
		void CollideThing(Thing t, Renderer r)
		{
			if (t.Move != Thing.MoveType.Physics || t.Neo || t.Disabled || t.CollideType == Thing.Collide.None || t is ParticleThing || t is GhostThing)
				return;
			Vec3 start = t.PrecollisionPosition, end = t.Position;
			WeaponThing weapon = t as WeaponThing;
			if (weapon != null && (weapon.WeaponFlags & WeaponThing.WeaponFlag.InstantImpact) == 0 && start != end)
			{
				foreach (var hit in CastLine(null, start, end, false, false, false, false, true, true, true, false, true, true, weapon))
					if (!(hit.Thing is WeaponThing || hit.Thing is ItemThing || hit.Thing is ExplosionThing || hit.Thing is ParticleThing || hit.Thing is GhostThing))
					{
						WeaponImpact(weapon, hit, end - start, r);
						return;
					}
			}

			double radius = t.MoveSize > 0 ? t.MoveSize : Math.Max(t.Radius, Skin);
			Box3 box = Box3.Around(start, Vec3.One * 2 * radius).Expanded(Box3.Around(end, Vec3.One * 2 * radius));
			var surfaces = new List<Surface>();
			foreach (var s in GetRoughSurfacesByBox(box))
				if (BlocksThing(s, t))
					surfaces.Add(s);

			Vec3 p = SweepSphere(t, start, end, radius, surfaces);
			if (!(t is ItemThing) && weapon == null)
				foreach (var o in GetRoughThingsByBox(Box3.Around(p, Vec3.One * 2 * radius), 0, true, true, false, t))
				{
					if (o.Disabled || o.Killed || o == t.AttachedTo || o is ItemThing || o is WeaponThing || o is ExplosionThing || o is ParticleThing || o is GhostThing)
						continue;
					if (o.CollideType == Thing.Collide.Face)
					{
						if (o.StaticMeshCollisionSurfaces != null)
							foreach (var cs in o.StaticMeshCollisionSurfaces)
								p = PushOut(t, p, t.Radius, o, cs);
						continue;
					}
					Vec3 d = p - o.Position;
					double dist = d.Magnitude, overlap = t.Radius + o.Radius - dist;
					if (overlap <= 0)
						continue;
					Vec3 dir = dist > 1e-9 ? d / dist : Vec3.PosZ;
					p += dir * overlap;
					Resolve(t, o, dir, dir * overlap);
					Collisions.Add(new CollisionInstance { a = new CollisionCapsule { Capsule = t.DynamicCapsule(0) }, b = new CollisionCapsule { Capsule = o.DynamicCapsule(0) } });
				}
			bool onSurface = t.AttachedTo is Surface;
			foreach (var s in surfaces)
				if (s != t.AttachedTo && !(onSurface && Surface.CheckFloorAngle(s.Normal)))
					p = PushOut(t, p, radius, s, s.CollisionSurface);
			t.Position = p;

			Sector sector = GetSectorByPoint(p) ?? t.Sector;
			if (t.AttachedTo == null && t.Velocity.z <= 0 && sector != null && (sector.Flags & Sector.Flag.Underwater) == 0
				&& (t.PhysicsFlags & (Thing.PhysicsFlag.Gravity | Thing.PhysicsFlag.PartialGravity)) != 0 && (t.PhysicsFlags & Thing.PhysicsFlag.CanFly) == 0)
			{
				RaycastResult floor = CastLineClosest(sector, p, p - Vec3.PosZ * (Math.Max(t.InsertOffsetZ, radius) + 2 * Skin), true, false, false, false, false, true, false, false, true, false, t);
				if (floor != null && floor.CollisionSurface != null && Surface.CheckFloorAngle(floor.CollisionSurface.Plane.n))
				{
					t.Position = floor.IntersectionPoint + Vec3.PosZ * t.InsertOffsetZ;
					Vec3 up = floor.CollisionSurface.Plane.n;
					t.Velocity -= up * Math.Min(0, t.Velocity * up);
					t.Attach(floor.Surface != null ? (object)floor.Surface : floor.Thing);
				}
			}
		}

		/// <summary>
		/// Whether a level surface stops the thing: one without an adjoin, an adjoin that is not
		/// passable or whose surface is Impassible, or one closed to players or to AI.
		/// </summary>
		bool BlocksThing(Surface s, Thing t)
		{
			if (s.AdjoinId < 0 || s.AdjoinId >= Adjoins.Count || (s.Flags & Surface.Flag.Impassible) != 0)
				return true;
			Adjoin.Flag flags = Adjoins[s.AdjoinId].Flags;
			return (flags & Adjoin.Flag.Passable) == 0
				|| (t is Player && (flags & Adjoin.Flag.ImpassibleForPlayer) != 0)
				|| (t is Actor && !(t is Player) && (flags & Adjoin.Flag.ImpassibleForAI) != 0);
		}

		/// <summary>
		/// Moves a sphere from a to b and returns where it ends. At the first surface whose front it
		/// meets, the sphere stops Skin off it and the rest of the move (and the thing's velocity)
		/// loses its part into the surface, or bounces (Rebound). The thing's own floor is passed:
		/// staying on it is Thing.Process's work.
		/// </summary>
		Vec3 SweepSphere(Thing t, Vec3 a, Vec3 b, double radius, List<Surface> surfaces)
		{
			for (int iteration = 0; iteration < 4 && a != b; iteration++)
			{
				Surface first = null;
				double firstTime = 2;
				foreach (var s in surfaces)
				{
					if (s == t.AttachedTo)
						continue;
					CollisionSurface cs = s.CollisionSurface;
					double h0 = cs.Plane.Halfspace(a), h1 = cs.Plane.Halfspace(b);
					if (h0 < -Skin || h1 >= radius || h1 >= h0)
						continue;
					double time = Math.Max(0, (h0 - radius) / (h0 - h1));
					if (time < firstTime && cs.Polygon.HitTest(cs.Plane.NearestPointToPoint(a + (b - a) * time), 1e-6))
					{
						first = s;
						firstTime = time;
					}
				}
				if (first == null)
					break;
				Vec3 n = first.CollisionSurface.Plane.n;
				Vec3 contact = a + (b - a) * firstTime + n * Skin;
				Collisions.Add(new CollisionInstance { a = new CollisionCapsule { Capsule = new Cap3(a, contact, radius) }, b = first.CollisionSurface });
				Vec3 rest = b - contact;
				rest -= n * (Rebound(t, t.Velocity * n) * Math.Min(0, rest * n));
				Resolve(t, null, n, Vec3.Zero);
				a = contact;
				b = contact + rest;
			}
			return b;
		}

		/// <summary>
		/// Pushes a sphere at p out of one polygon it overlaps from the front and returns the new
		/// centre; the push is recorded as an overlap resolution from source.
		/// </summary>
		Vec3 PushOut(Thing t, Vec3 p, double radius, object source, CollisionSurface cs)
		{
			double h = cs.Plane.Halfspace(p);
			if (h < -Skin || h >= radius)
				return p;
			Vec3 d = p - cs.Polygon.ClosestPointToPoint(p);
			double dist = d.Magnitude;
			if (dist >= radius)
				return p;
			Vec3 dir = dist > 1e-9 ? d / dist : cs.Plane.n;
			Vec3 push = dir * (radius - dist + Skin);
			Resolve(t, source, dir, push);
			Collisions.Add(new CollisionInstance { a = new CollisionCapsule { Capsule = new Cap3(p, p + push, radius) }, b = cs });
			return p + push;
		}

		/// <summary>
		/// How much of a velocity part vn against a surface is taken away: 1 slides along it; a
		/// BounceOffSurface thing faster than 0.2 units a second into it bounces back at half that
		/// speed (1.5), so it comes to rest and can land.
		/// </summary>
		static double Rebound(Thing t, double vn)
		{
			return (t.PhysicsFlags & Thing.PhysicsFlag.BounceOffSurface) != 0 && vn < -0.2 ? 1.5 : 1;
		}

		/// <summary>
		/// Takes from the thing's velocity its part against n (Rebound) and records a non-zero push
		/// from source.
		/// </summary>
		static void Resolve(Thing t, object source, Vec3 n, Vec3 push)
		{
			double vn = t.Velocity * n;
			if (vn < 0)
				t.Velocity -= n * (Rebound(t, vn) * vn);
			if (push != Vec3.Zero)
				t.OverlapResolutions.Add(new Thing.OverlapResolution(source, push));
		}

		/// <summary>
		/// A projectile meets a surface or a thing. A thing takes the weapon's damage, credited to
		/// the weapon's owner. Then the projectile sticks (SticksToWalls, SticksToThings), bounces
		/// (ReflectsOnSurfaces on a surface, or BounceOffSurface without the matching
		/// explodes-when-hit flag), or ends: its FleshHitTemplate (for a hit actor that is no droid)
		/// or ExplodeThingTemplate is created at the hit point, and the projectile is destroyed.
		/// </summary>
		void WeaponImpact(WeaponThing w, RaycastResult hit, Vec3 move, Renderer r)
		{
			Vec3 n = hit.CollisionSurface != null ? hit.CollisionSurface.Plane.n : (hit.IntersectionPoint - hit.Thing.Position).Unit;
			Vec3 at = hit.IntersectionPoint - move.Unit * Skin;
			Collisions.Add(new CollisionInstance { a = new CollisionCapsule { Capsule = new Cap3(w.PrecollisionPosition, at, w.Radius) }, b = (CollisionObject)hit.CollisionSurface ?? new CollisionCapsule { Capsule = hit.Thing.DynamicCapsule(0) } });
			if (hit.Thing != null && w.Damage != 0)
				hit.Thing.Damage(new DamageInfo(w.Owner, w.Damage, w.DamageClass, TotalTime));
			WeaponThing.WeaponFlag f = w.WeaponFlags;
			bool bounce = (w.PhysicsFlags & Thing.PhysicsFlag.BounceOffSurface) != 0;
			if ((f & (hit.Thing == null ? WeaponThing.WeaponFlag.SticksToWalls : WeaponThing.WeaponFlag.SticksToThings)) != 0)
			{
				w.Position = at;
				w.Velocity = Vec3.Zero;
				w.Attach(hit.Thing ?? (object)hit.Surface);
			}
			else if (hit.Thing == null ? (f & WeaponThing.WeaponFlag.ReflectsOnSurfaces) != 0 || (bounce && (f & WeaponThing.WeaponFlag.ExplodesWhenHitSurfaceOrMaybeDebris) == 0)
				: bounce && (f & WeaponThing.WeaponFlag.ExplodesWhenHitsThingOrMaybeDebris) == 0)
			{
				w.Position = at;
				w.Velocity -= n * (2 * Math.Min(0, w.Velocity * n));
			}
			else
			{
				Actor actor = hit.Thing as Actor;
				string template = actor != null && (actor.ActorFlags & Actor.ActorFlag.Droid) == 0 && !string.IsNullOrEmpty(w.FleshHitTemplate) ? w.FleshHitTemplate : w.ExplodeThingTemplate;
				if (!string.IsNullOrEmpty(template) && !template.Equals("none", StringComparison.InvariantCultureIgnoreCase))
				{
					Sector sector = GetSectorByPoint(at) ?? w.Sector;
					w.explosionThing = Thing.Create(w.Owner, this, sector == null ? w.SectorId : sector.ID, at, w.Orientation, template, r, Simulation, false, false, false);
				}
				w.Destroy();
			}
		}

		#endregion

		/// <summary>
		/// A copy of the level for the slow-motion camera's look ahead. It shares the geometry
		/// lists, so sector and surface ids resolve alike against it while it is
		/// Game.SimulationOverrideJKL, and holds a copy of every thing with the same ID and UniqueID,
		/// so the thing to follow (keep) is found by GetThingByIndex(keep.ID). Simulation is set:
		/// COG messages, sounds and new projectiles are off, and kills are collected in
		/// SimulatedDamages. Puppets are copied with allowPuppet, for things that have them.
		/// </summary>
		public JKL CloneForSlomo(Thing keep, bool allowPuppet)
		{
			var clone = (JKL)MemberwiseClone();
			clone.Simulation = true;
			clone.SimCloneWorld = false;
			clone._Things = new List<Thing>();
			clone.thingsCache = null;
			clone.thingBVH = new ThingBVH { dt = thingBVH.dt };
			clone.COGs = new List<COG>(COGs);
			clone.SimulatedDamages = new List<DamageInfo>();
			clone.Collisions = new List<CollisionInstance>();
			clone.DebugDrawables = new List<DebugDrawableBase>();
			foreach (var t in _Things)
				clone._Things.Add(t.CloneForSlomo(clone, allowPuppet && t.RdPuppet != null && t.SithPuppet != null));
			// Thing.CloneForSlomo leaves out attachments to things (they point into this level).
			foreach (var t in _Things)
			{
				Thing target = t.AttachedTo as Thing;
				if (target != null && target.ID < clone._Things.Count)
				{
					clone._Things[t.ID].AttachedTo = clone._Things[target.ID];
					clone._Things[target.ID].AttachedThings.Add(clone._Things[t.ID]);
				}
			}
			if (keep != null && clone.GetThingByIndex(keep.ID) == null)
				Log.Warning("CloneForSlomo: thing " + keep.ID + " is not in the level");
			clone.thingBVH.Refit();
			return clone;
		}

		/// <summary>
		/// One frame of a recording: the adjoin, surface and sector state, then every thing
		/// (Thing.SerializeTo: its header, then its state; frameRecord adds the precollision state
		/// and overlap resolutions).
		/// </summary>
		public void SerializeTo(ZipUtil zip, bool frameRecord)
		{
			zip.WriteInt(Adjoins.Count);
			foreach (var a in Adjoins)
				a.SerializeTo(zip);
			zip.WriteInt(Surfaces.Count);
			foreach (var s in Surfaces)
				s.SerializeTo(zip);
			zip.WriteInt(Sectors.Count);
			foreach (var s in Sectors)
				s.SerializeTo(zip);
			zip.WriteInt(_Things.Count);
			foreach (var t in _Things)
				t.SerializeTo(zip, frameRecord);
		}

		/// <summary>
		/// Reads what SerializeTo wrote into this level, which must have the same geometry. A thing
		/// missing here is created from the header's template at its ID; things the frame did not
		/// have yet are marked destroyed for that frame.
		/// </summary>
		public void SerializeFrom(ZipUtil zip, bool frameRecord)
		{
			int count = zip.ReadInt();
			for (int i = 0; i < count; i++)
				(i < Adjoins.Count ? Adjoins[i] : new Adjoin()).SerializeFrom(zip);
			count = zip.ReadInt();
			for (int i = 0; i < count; i++)
				(i < Surfaces.Count ? Surfaces[i] : new Surface(this)).SerializeFrom(zip);
			count = zip.ReadInt();
			for (int i = 0; i < count; i++)
				(i < Sectors.Count ? Sectors[i] : new Sector()).SerializeFrom(zip);
			count = zip.ReadInt();
			for (int i = 0; i < count; i++)
			{
				string template = zip.ReadString();
				int id = zip.ReadInt();
				int sectorId = zip.ReadInt();
				Vec3 pos = zip.ReadVec3();
				Orient orient = zip.ReadOrient();
				Thing t = GetThingByIndex(id);
				if (t == null)
				{
					t = Thing._Create(null, this, id, sectorId, pos, orient, false, JK.GetTemplate(template), Game.Renderer);
					if (id == _Things.Count)
						FulfillThingId(t);
				}
				t._SerializeFrom(zip, frameRecord);
			}
			for (int i = count; i < _Things.Count; i++)
				_Things[i].Flags |= Thing.Flag.Destroyed;
			thingBVH.DirtyThings.UnionWith(_Things);
		}

		/// <summary>
		/// The result of a ray or line cast: the thing or surface hit, where, and how far along the line.
		/// </summary>
		public class RaycastResult
		{
			public Thing Thing;
			public Surface Surface;
			public CollisionSurface CollisionSurface;
			public Vec3 StartPoint;
			public Vec3 IntersectionPoint;
			public double Distance;
		}

		/// <summary>
		/// A ray from start along dir, as far as the level reaches (RayLength); the flags are
		/// CastLine's from noCollideThings on (a ray never asks for standableOnly).
		/// </summary>
		public RaycastResult CastRay(Sector s, Vec3 start, Vec3 dir, bool noCollideThings, bool anyThingByModel, bool backFaces, bool sphereThings, bool solidSurfaces, bool faceThings, bool portals, bool standableThings, bool skipOwned, Thing skip = null)
		{
			return CastLineClosest(s, start, start + dir.Unit * RayLength, false, noCollideThings, anyThingByModel, backFaces, sphereThings, solidSurfaces, faceThings, portals, standableThings, skipOwned, skip);
		}

		/// <summary>
		/// The length of CastRay's ray, in world units (10 units are 1 m).
		/// </summary>
		public const double RayLength = 10000;

		/// <summary>
		/// Every hit on the segment from start to end, nearest first. Surfaces are looked for in the
		/// sectors the segment reaches through adjoins from s (from the sector holding start when s
		/// is null, in every sector when no sector holds it); things anywhere. skip, destroyed and
		/// disabled things are never hit. The flags, as the callers use them, say what is a hit:
		/// standableOnly: only Floor surfaces and CanStandOn things (staying on the ground);
		/// noCollideThings: things that do not collide too, as spheres of their size (mouse pick);
		/// anyThingByModel: every thing, as a sphere of its model's radius (choosing a thing to animate);
		/// backFaces: surfaces and mesh faces are hit from behind as well (no caller sets it);
		/// sphereThings: things with sphere collision, as spheres of their size;
		/// solidSurfaces: surfaces that stop movement: no adjoin, or an adjoin that is not passable;
		/// faceThings: things with face collision, on their mesh faces;
		/// portals: adjoin surfaces, passable or not, crossed from their front (sector tracking);
		/// standableThings: face things that are ground (CanStandOn or PartOfWorldGeometry: lifts,
		/// doors, platforms), also without faceThings;
		/// skipOwned: skip's owner and the things skip owns are passed too (a shot, a shooter's view).
		/// </summary>
		public List<RaycastResult> CastLine(Sector s, Vec3 start, Vec3 end, bool standableOnly, bool noCollideThings, bool anyThingByModel, bool backFaces, bool sphereThings, bool solidSurfaces, bool faceThings, bool portals, bool standableThings, bool skipOwned, Thing skip = null)
		{
			var hits = new List<RaycastResult>();
			Vec3 hit = Vec3.Zero;
			if (solidSurfaces || portals)
				foreach (var sector in SectorsOnLine(s, start, end))
					for (int i = 0; i < sector.NumSurfaces; i++)
					{
						Surface surface = Surfaces[sector.SurfaceStart + i];
						bool adjoin = surface.AdjoinId >= 0 && surface.AdjoinId < Adjoins.Count;
						bool solid = !adjoin || (Adjoins[surface.AdjoinId].Flags & Adjoin.Flag.Passable) == 0;
						if (!((solid && solidSurfaces) || (adjoin && portals)) || (standableOnly && (surface.Flags & Surface.Flag.Floor) == 0))
							continue;
						if (surface.CollisionSurface.IntersectLine(start, end, ref hit, backFaces))
							hits.Add(new RaycastResult { Surface = surface, CollisionSurface = surface.CollisionSurface, StartPoint = start, IntersectionPoint = hit, Distance = (hit - start).Magnitude });
					}

			Vec3 line = end - start;
			double length = line.Magnitude;
			Thing skipOwner = skipOwned && skip != null ? skip.Owner : null;
			foreach (var t in _Things)
			{
				if (t == null || t == skip || t.Destroyed || t.Disabled || (standableOnly && (t.Flags & Thing.Flag.CanStandOn) == 0))
					continue;
				RaycastResult result = null;
				double radius = anyThingByModel ? (t.Model != null && t.Model.Radius > 0 ? t.Model.Radius : t.Radius)
					: (t.CollideType == Thing.Collide.Sphere && sphereThings) || (t.CollideType == Thing.Collide.None && noCollideThings) ? t.Radius : -1;
				if (radius > 0 && length > 1e-12)
				{
					double time;
					Vec3 q;
					if (RTCD.IntersectRaySphere(start, line / length, new RTCD.Sphere { c = t.Position, r = radius }, out time, out q) && time <= length)
						result = new RaycastResult { Thing = t, StartPoint = start, IntersectionPoint = q, Distance = time };
				}
				else if (radius < 0 && t.CollideType == Thing.Collide.Face && (faceThings || (standableThings && (t.Flags & (Thing.Flag.CanStandOn | Thing.Flag.PartOfWorldGeometry)) != 0))
					&& (t.Model == null || t.Model.Radius <= 0 || (MathLib.ClosestPointOnLineToPoint(t.Position, start, end) - t.Position).Magnitude <= 2 * t.Model.Radius + t.Radius)
					&& t.StaticMeshCollisionSurfaces != null)
				{
					foreach (var cs in t.StaticMeshCollisionSurfaces)
						if (cs.IntersectLine(start, end, ref hit, backFaces) && (result == null || (hit - start).Magnitude < result.Distance))
							result = new RaycastResult { Thing = t, CollisionSurface = cs, StartPoint = start, IntersectionPoint = hit, Distance = (hit - start).Magnitude };
				}
				if (result != null && !(skipOwned && skip != null && (t == skipOwner || t.Owner == skip)))
					hits.Add(result);
			}
			hits.Sort((a, b) => a.Distance.CompareTo(b.Distance));
			return hits;
		}

		/// <summary>
		/// The nearest of CastLine's hits, or null.
		/// </summary>
		public RaycastResult CastLineClosest(Sector s, Vec3 start, Vec3 end, bool standableOnly, bool noCollideThings, bool anyThingByModel, bool backFaces, bool sphereThings, bool solidSurfaces, bool faceThings, bool portals, bool standableThings, bool skipOwned, Thing skip = null)
		{
			List<RaycastResult> hits = CastLine(s, start, end, standableOnly, noCollideThings, anyThingByModel, backFaces, sphereThings, solidSurfaces, faceThings, portals, standableThings, skipOwned, skip);
			return hits.Count == 0 ? null : hits[0];
		}

		/// <summary>
		/// The sectors a segment reaches: the first one, then through every adjoin the segment
		/// crosses into the sector behind it.
		/// </summary>
		List<Sector> SectorsOnLine(Sector s, Vec3 start, Vec3 end)
		{
			Sector first = s ?? GetSectorByPoint(start);
			if (first == null)
				return Sectors;
			var reached = new List<Sector> { first };
			Vec3 hit = Vec3.Zero;
			for (int k = 0; k < reached.Count; k++)
				for (int i = 0; i < reached[k].NumSurfaces; i++)
				{
					Surface surface = Surfaces[reached[k].SurfaceStart + i];
					if (surface.AdjoinId < 0 || surface.AdjoinId >= Adjoins.Count)
						continue;
					int mirror = Adjoins[surface.AdjoinId].MirrorAdjoinId;
					Sector next = mirror >= 0 && mirror < Adjoins.Count ? GetSectorByIndex(Adjoins[mirror].SectorId) : null;
					if (next != null && !reached.Contains(next) && surface.CollisionSurface.IntersectLine(start, end, ref hit, true))
						reached.Add(next);
				}
			return reached;
		}

		/// <summary>
		/// The live things whose box, swept over dt (DynamicCollideBox), touches the box: those with
		/// sphere collision if sphereThings, with face collision if faceThings, the others (no
		/// collision) if otherThings. skip is left out.
		/// </summary>
		public Thing[] GetRoughThingsByBox(Box3 box, double dt, bool sphereThings, bool faceThings, bool otherThings, Thing skip = null)
		{
			var result = new List<Thing>();
			foreach (var t in _Things)
			{
				if (t == null || t == skip || t.Destroyed)
					continue;
				bool wanted = t.CollideType == Thing.Collide.Sphere ? sphereThings : t.CollideType == Thing.Collide.Face ? faceThings : otherThings;
				if (wanted && t.DynamicCollideBox(dt).Intersect(box))
					result.Add(t);
			}
			return result.ToArray();
		}

		/// <summary>
		/// The sectors whose bound box touches the box.
		/// </summary>
		public Sector[] GetRoughSectorsByBox(Box3 box)
		{
			var result = new List<Sector>();
			foreach (var sector in Sectors)
				if (sector.BoundBox.Intersect(box))
					result.Add(sector);
			return result.ToArray();
		}

		/// <summary>
		/// The surfaces, of the sectors that touch the box, whose own bounds touch the box.
		/// </summary>
		public Surface[] GetRoughSurfacesByBox(Box3 box)
		{
			var result = new List<Surface>();
			foreach (var sector in GetRoughSectorsByBox(box))
			{
				for (int s = 0; s < sector.NumSurfaces; s++)
				{
					int surfaceId = sector.SurfaceStart + s;
					if (surfaceId < 0 || surfaceId >= Surfaces.Count)
						continue;
					Surface surface = Surfaces[surfaceId];
					if (surface.Vertices == null || surface.Vertices.Length == 0)
						continue;
					Box3 bounds = Box3.Expandable;
					foreach (var v in surface.Vertices)
						bounds.Expand(Vertices[v.VertexId]);
					if (bounds.Intersect(box))
						result.Add(surface);
				}
			}
			return result.ToArray();
		}

		public void RenderL33tHax(Renderer r, double dt, Color4 clr)
		{
			foreach (var sector in Sectors)
				sector.RenderL33tHax(r, dt, clr);
		}

		/// <summary>
		/// Bounds of the level's sectors for box and point queries. This version keeps one flat
		/// list of sector bound boxes, built once after loading.
		/// </summary>
		public class SectorBVH
		{
			public static bool ClearBVHCache;
			public static bool EnableFileCache = true;

			readonly List<KeyValuePair<Sector, Box3>> entries = new List<KeyValuePair<Sector, Box3>>();

			public SectorBVH(JKL jkl)
			{
				foreach (var sector in jkl.Sectors)
					entries.Add(new KeyValuePair<Sector, Box3>(sector, sector.BoundBox));
			}

			public void RenderDebug(Renderer r)
			{
				foreach (var entry in entries)
					r.DebugDrawBox(entry.Value, Color4.cyan(0.3));
			}
		}

		/// <summary>
		/// Bounds of the level's things. A thing that moved marks itself in DirtyThings; Refit
		/// then updates its box (swept over dt) and clears the set. This version keeps one flat
		/// box per thing.
		/// </summary>
		public class ThingBVH
		{
			public double dt;
			public HashSet<Thing> DirtyThings = new HashSet<Thing>();

			readonly Dictionary<Thing, Box3> boxes = new Dictionary<Thing, Box3>();

			public void Refit()
			{
				foreach (var t in DirtyThings)
				{
					if (t.Destroyed)
						boxes.Remove(t);
					else
						boxes[t] = t.DynamicCollideBox(dt);
				}
				DirtyThings.Clear();
			}

			public void RenderDebug(Renderer r)
			{
				foreach (var entry in boxes)
					r.DebugDrawBox(entry.Value, Color4.yellow(0.3));
			}
		}

		public abstract class DebugDrawableBase
		{
			public bool permanent;

			public abstract void Render(Renderer r);
		}

		/// <summary>
		/// Sound header of the IJIF binary levels.
		/// </summary>
		public struct CNDSoundHeader
		{
			public int bitrate;
			public int bitspersample;
			public int channels;
		}
	}
}
