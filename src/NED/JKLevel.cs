using System;
using System.Collections.Generic;
using System.IO;

namespace Valvilio.NED
{
	/// <summary>
	/// The editor's level model (GlobalVars.Level): sectors, things, lights, cogs, header, layers and
	/// the 3DO hierarchy, with the JKL text and JED project readers and writers.
	/// </summary>
	public partial class JKLevel
	{
		public JKSectors sectors = new JKSectors();
		public JKThings things = new JKThings();
		public JedLights lights = new JedLights();
		public JKCOGS cogs = new JKCOGS();
		public CogGroupList coggroups = new CogGroupList();
		public JKLHeader header = new JKLHeader();
		public List<string> layers = new List<string>();
		public JKModel.HNodes hnodes = new JKModel.HNodes();
		/// <summary>
		/// World units to texture pixels (GlobalVars.PixelsPerUnit).
		/// </summary>
		public double ppUnit = 320.0;
		public string masterCMP = string.Empty;
		public bool mots;
		/// <summary>
		/// Layer visibility as kept by the toolbar (Toolbar.GetLVISString), saved with the project.
		/// </summary>
		public string layerVisString = string.Empty;

		/// <summary>
		/// Source of the ID fields of new sectors, things and lights; never reset, so an ID is
		/// unique for the life of the level object.
		/// </summary>
		private int nextID = 1;
		/// <summary>
		/// Set by LoadFromJKL: the cog values hold object numbers that JKLPostLoad must resolve.
		/// JED values are resolved while loading.
		/// </summary>
		private bool cogsNeedResolve;

		public const string DefaultLayerName = "Default";
		public const string DefaultCMP = "dflt.cmp";

		public JKLevel()
		{
			SetDefaultHeader();
		}

		/// <summary>
		/// Empties every list and resets the header. Touches no UI (it runs from the NedMain
		/// constructor). mots is left as it is.
		/// </summary>
		public void Clear()
		{
			sectors.Clear();
			things.Clear();
			lights.Clear();
			cogs.Clear();
			coggroups.Clear();
			layers.Clear();
			hnodes.Clear();
			masterCMP = string.Empty;
			layerVisString = string.Empty;
			cogsNeedResolve = false;
			SetDefaultHeader();
		}

		/// <summary>
		/// The usual values of a new level's header, and 320 texture pixels per world unit.
		/// </summary>
		public void SetDefaultHeader()
		{
			header = new JKLHeader();
			header.version = 1;
			header.gravity = 4.0;
			header.ceilingskyZ = 15.0;
			header.horDistance = 100.0;
			header.horPixelsPerRev = 768.0;
			header.horSkyOff = Vec2.Zero;
			header.ceilingSkyOff = Vec2.Zero;
			header.mipMapDist = new double[] { 1.0, 2.0, 3.0, 4.0 };
			header.LODDist = new double[] { 0.3, 0.6, 0.9, 1.2 };
			header.perspDist = 2.0;
			header.gouraudDist = 2.0;
			ppUnit = 320.0;
		}

		/// <summary>
		/// A new sector of this level, numbered as if appended; not added to sectors (callers add it).
		/// </summary>
		public JKSector NewSector()
		{
			JKSector sec = new JKSector(this);
			sec.ID = nextID++;
			sec.num = sectors.Count;
			return sec;
		}

		/// <summary>
		/// A new thing of this level, numbered as if appended; not added to things.
		/// </summary>
		public JKThing NewThing()
		{
			JKThing thing = new JKThing(this);
			thing.ID = nextID++;
			thing.num = things.Count;
			return thing;
		}

		/// <summary>
		/// A new light; not added to lights.
		/// </summary>
		public JedLight NewLight()
		{
			JedLight light = new JedLight();
			light.ID = nextID++;
			return light;
		}

		/// <summary>
		/// A new hierarchy node with no mesh and no parent; not added to hnodes.
		/// </summary>
		public JKModel.HNode New3DONode()
		{
			return new JKModel.HNode();
		}

		public void RenumSecs()
		{
			for (int i = 0; i < sectors.Count; i++)
				sectors[i].num = i;
		}

		public void RenumThings()
		{
			for (int i = 0; i < things.Count; i++)
				things[i].num = i;
		}

		/// <summary>
		/// Index of the layer of this name (case ignored), appending it when there is none. The
		/// layer count grows only for a new name (MapSettings.AddLayer relies on this).
		/// </summary>
		public int AddLayer(string name)
		{
			if (name == null)
				name = string.Empty;
			name = name.Trim();
			for (int i = 0; i < layers.Count; i++)
				if (layers[i].Equals(name, StringComparison.InvariantCultureIgnoreCase))
					return i;
			layers.Add(name);
			return layers.Count - 1;
		}

		/// <summary>
		/// Names every layer index used by a sector, thing or light that has no name yet, so
		/// there is always at least one layer. Negative layer numbers become 0.
		/// </summary>
		public void AddMissingLayers()
		{
			int max = 0;
			foreach (JKSector sec in sectors)
			{
				if (sec.layer < 0)
					sec.layer = 0;
				max = Math.Max(max, sec.layer);
			}
			foreach (JKThing thing in things)
			{
				if (thing.layer < 0)
					thing.layer = 0;
				max = Math.Max(max, thing.layer);
			}
			foreach (JedLight light in lights)
			{
				if (light.layer < 0)
					light.layer = 0;
				max = Math.Max(max, light.layer);
			}
			while (layers.Count <= max)
				layers.Add(layers.Count == 0 ? DefaultLayerName : "Layer" + layers.Count.ToString());
		}

		/// <summary>
		/// The layer's name; a number with no name gives "Layer" and the number.
		/// </summary>
		public string GetLayerName(int n)
		{
			if (n >= 0 && n < layers.Count)
				return layers[n];
			return "Layer" + n.ToString();
		}

		/// <summary>
		/// The level's master colormap, or dflt.cmp when none is set.
		/// </summary>
		public string GetMasterCMP()
		{
			if (string.IsNullOrEmpty(masterCMP))
				return DefaultCMP;
			return masterCMP;
		}

		/// <summary>
		/// Runs after a JKL or JED load: numbers sectors, surfaces, vertices and things, resolves
		/// the cog values a JKL gave as numbers, recalculates surface normals and names missing
		/// layers.
		/// </summary>
		public void JKLPostLoad()
		{
			RenumSecs();
			RenumThings();
			foreach (JKSector sec in sectors)
			{
				sec.Renumber();
				foreach (JKSurface surf in sec.surfaces)
				{
					if (surf.vertices.Count >= 3)
						surf.Recalc();
				}
			}
			if (cogsNeedResolve)
			{
				JKLevel old = GlobalVars.LevelOverride;
				// COGValue.Resolve looks objects up in GlobalVars.Level.
				if (GlobalVars.Level != this)
					GlobalVars.LevelOverride = this;
				try
				{
					foreach (JKCOG cog in cogs)
						foreach (COGValue val in cog.vals)
							val.Resolve();
				}
				finally
				{
					GlobalVars.LevelOverride = old;
				}
				cogsNeedResolve = false;
			}
			AddMissingLayers();
		}

		/// <summary>
		/// Reads a project file written by SaveToJED (path may be "container&gt;path"). Replaces
		/// the whole level; throws on a file that is not a JED project.
		/// </summary>
		public void LoadFromJED(string name)
		{
			using (BaseFile f = FileOperations.OpenFileRead(name))
			{
				ZipUtil_Stream zip = new ZipUtil_Stream(f.GetStream());
				try
				{
					ReadJED(zip);
				}
				finally
				{
					zip.Close();
				}
			}
		}

		/// <summary>
		/// Writes the level as level text (JKL) with its resource lists; staticOnly writes only
		/// the header, resource lists and templates (see ClassSaveToJKL.Save).
		/// </summary>
		public void SaveToJKL(string name, bool staticOnly)
		{
			using (StreamWriter writer = new StreamWriter(File.Create(name), new System.Text.UTF8Encoding(false)))
			{
				ClassSaveToJKL saver = new ClassSaveToJKL(this, writer);
				saver.Save(staticOnly, true, null);
			}
		}

		/// <summary>
		/// Writes the level as a project file. Renumbers sectors, surfaces, vertices and things
		/// first, since the file refers to them by number.
		/// </summary>
		public void SaveToJED(string name)
		{
			ZipUtil_File zip = new ZipUtil_File(name, ZipUtil_File.Mode.Create);
			if (!zip.IsValid)
				throw new IOException("Can't create " + name);
			try
			{
				WriteJED(zip);
			}
			finally
			{
				zip.Close();
			}
		}

		/// <summary>
		/// Level-wide surface number as in a JKL file: the surfaces of the sectors before sc, in
		/// sector order, plus sf. -1 when sc or sf is out of range.
		/// </summary>
		public int GetGlobalSFN(int sc, int sf)
		{
			if (sc < 0 || sc >= sectors.Count || sf < 0 || sf >= sectors[sc].surfaces.Count)
				return -1;
			int n = 0;
			for (int i = 0; i < sc; i++)
				n += sectors[i].surfaces.Count;
			return n + sf;
		}

		/// <summary>
		/// Sector number n; null for -1 or out of range.
		/// </summary>
		public JKSector GetSectorN(int n)
		{
			if (n < 0 || n >= sectors.Count)
				return null;
			return sectors[n];
		}

		/// <summary>
		/// The surface of level-wide number n (the inverse of GetGlobalSFN); null for -1 or out of range.
		/// </summary>
		public JKSurface GetSurfaceN(int n)
		{
			if (n < 0)
				return null;
			foreach (JKSector sec in sectors)
			{
				if (n < sec.surfaces.Count)
					return sec.surfaces[n];
				n -= sec.surfaces.Count;
			}
			return null;
		}

		/// <summary>
		/// Thing number n; null for -1 or out of range.
		/// </summary>
		public JKThing GetThingN(int n)
		{
			if (n < 0 || n >= things.Count)
				return null;
			return things[n];
		}

		// Multi-selections keep each selected item as one int and sort those ints, so the packed
		// forms below put the major index in the high bits and stay non-negative:
		// surface and vertex: sector 15 bits, surface/vertex 16 bits;
		// edge: sector 13 bits, surface 11 bits, edge 7 bits;
		// frame: thing 15 bits, frame+1 16 bits (frame -1, "the thing itself", packs as 0).

		public static int SFtoInt(int sc, int sf)
		{
			return ((sc & 0x7FFF) << 16) | (sf & 0xFFFF);
		}

		public static int GetsfSC(int n)
		{
			return (n >> 16) & 0x7FFF;
		}

		public static int GetsfSF(int n)
		{
			return n & 0xFFFF;
		}

		public static int EDtoInt(int sc, int sf, int ed)
		{
			return ((sc & 0x1FFF) << 18) | ((sf & 0x7FF) << 7) | (ed & 0x7F);
		}

		public static int GetedSC(int n)
		{
			return (n >> 18) & 0x1FFF;
		}

		public static int GetedSF(int n)
		{
			return (n >> 7) & 0x7FF;
		}

		public static int GetedED(int n)
		{
			return n & 0x7F;
		}

		public static int VXtoInt(int sc, int vx)
		{
			return ((sc & 0x7FFF) << 16) | (vx & 0xFFFF);
		}

		public static int GetvxSC(int n)
		{
			return (n >> 16) & 0x7FFF;
		}

		public static int GetvxVX(int n)
		{
			return n & 0xFFFF;
		}

		public static int FRtoInt(int th, int fr)
		{
			return ((th & 0x7FFF) << 16) | ((fr + 1) & 0xFFFF);
		}

		public static int GetfrTH(int n)
		{
			return (n >> 16) & 0x7FFF;
		}

		public static int GetfrFR(int n)
		{
			return (n & 0xFFFF) - 1;
		}
	}
}
