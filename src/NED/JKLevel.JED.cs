using System;
using System.Collections.Generic;
using System.IO;

namespace Valvilio.NED
{
	// The JED project file: the level in binary through ZipUtil (see ZipUtil for the encoding of
	// each field), in this order:
	//   string "NEDJED", int version (1)
	//   bool mots, double ppUnit, string masterCMP, string layerVisString
	//   header: int version, double gravity, ceilingskyZ, horDistance, horPixelsPerRev,
	//           Vec2 horSkyOff, ceilingSkyOff, int n + n doubles mipMapDist, int n + n doubles
	//           LODDist, double perspDist, gouraudDist
	//   int count + strings: layers
	//   int count + sectors: JKSector.SerializeValTo, JKVertices.SerializeTo, then per surface
	//           JKSurface.SerializeValTo and SerializeVerticesTo
	//   int count + things: JKThing.SerializeTo
	//   int count + lights: int layer, JedLight.SerializeTo
	//   int count + cogs: string name, int count + values: string name, int cogType, int vType,
	//           bool local, string desc, uint mask, string COGValue.AsJedString
	//   int count + strings: cog groups
	//   int count + hierarchy nodes: string nodename, int nmesh, parent, ntype, Vec3 pos,
	//           Orient orient, Vec3 pivot
	public partial class JKLevel
	{
		public const string JEDMagic = "NEDJED";
		public const int JEDVersion = 1;

		void WriteJED(ZipUtil zip)
		{
			RenumSecs();
			RenumThings();
			foreach (JKSector sec in sectors)
				sec.Renumber();

			zip.WriteString(JEDMagic);
			zip.WriteInt(JEDVersion);
			zip.WriteBool(mots);
			zip.WriteDouble(ppUnit);
			zip.WriteString(masterCMP ?? string.Empty);
			zip.WriteString(layerVisString ?? string.Empty);

			zip.WriteInt(header.version);
			zip.WriteDouble(header.gravity);
			zip.WriteDouble(header.ceilingskyZ);
			zip.WriteDouble(header.horDistance);
			zip.WriteDouble(header.horPixelsPerRev);
			zip.WriteVec2(header.horSkyOff);
			zip.WriteVec2(header.ceilingSkyOff);
			WriteDoubles(zip, header.mipMapDist);
			WriteDoubles(zip, header.LODDist);
			zip.WriteDouble(header.perspDist);
			zip.WriteDouble(header.gouraudDist);

			zip.WriteInt(layers.Count);
			foreach (string layer in layers)
				zip.WriteString(layer);

			zip.WriteInt(sectors.Count);
			foreach (JKSector sec in sectors)
			{
				sec.SerializeValTo(zip);
				sec.vertices.SerializeTo(zip);
				foreach (JKSurface surf in sec.surfaces)
				{
					surf.SerializeValTo(zip);
					surf.SerializeVerticesTo(zip);
				}
			}

			zip.WriteInt(things.Count);
			foreach (JKThing thing in things)
				thing.SerializeTo(zip);

			zip.WriteInt(lights.Count);
			foreach (JedLight light in lights)
			{
				zip.WriteInt(light.layer);
				light.SerializeTo(zip);
			}

			zip.WriteInt(cogs.Count);
			foreach (JKCOG cog in cogs)
			{
				zip.WriteString(cog.name);
				zip.WriteInt(cog.vals.Count);
				foreach (COGValue val in cog.vals)
				{
					zip.WriteString(val.name);
					zip.WriteInt((int)val.cogType);
					zip.WriteInt((int)val.vType);
					zip.WriteBool(val.local);
					zip.WriteString(val.desc);
					zip.WriteUInt(val.mask);
					zip.WriteString(val.AsJedString);
				}
			}

			zip.WriteInt(coggroups.Count);
			foreach (CogGroup group in coggroups)
				zip.WriteString(group.Name);

			zip.WriteInt(hnodes.Count);
			foreach (JKModel.HNode node in hnodes)
			{
				zip.WriteString(node.nodename);
				zip.WriteInt(node.nmesh);
				zip.WriteInt(node.parent);
				zip.WriteInt(node.ntype);
				zip.WriteVec3(node.pos);
				zip.WriteOrient(node.orient);
				zip.WriteVec3(node.pivot);
			}
		}

		void ReadJED(ZipUtil zip)
		{
			string magic = zip.ReadString();
			if (magic != JEDMagic)
				throw new InvalidDataException("Not a JED project file");
			int version = zip.ReadInt();
			if (version < 1 || version > JEDVersion)
				throw new InvalidDataException("Unknown JED project version " + version.ToString());

			Clear();
			mots = zip.ReadBool();
			ppUnit = zip.ReadDouble();
			masterCMP = zip.ReadString() ?? string.Empty;
			layerVisString = zip.ReadString() ?? string.Empty;

			header.version = zip.ReadInt();
			header.gravity = zip.ReadDouble();
			header.ceilingskyZ = zip.ReadDouble();
			header.horDistance = zip.ReadDouble();
			header.horPixelsPerRev = zip.ReadDouble();
			header.horSkyOff = zip.ReadVec2();
			header.ceilingSkyOff = zip.ReadVec2();
			header.mipMapDist = ReadDoubles(zip);
			header.LODDist = ReadDoubles(zip);
			// The header editor shows four of each.
			if (header.mipMapDist.Length < 4)
				Array.Resize(ref header.mipMapDist, 4);
			if (header.LODDist.Length < 4)
				Array.Resize(ref header.LODDist, 4);
			header.perspDist = zip.ReadDouble();
			header.gouraudDist = zip.ReadDouble();

			int n = ReadCount(zip);
			for (int i = 0; i < n; i++)
				layers.Add(zip.ReadString() ?? string.Empty);

			n = ReadCount(zip);
			for (int i = 0; i < n; i++)
			{
				JKSector sec = NewSector();
				sectors.Add(sec);
				int cvx, csf;
				sec.SerializeValFrom(zip, out cvx, out csf);
				for (int v = 0; v < cvx; v++)
					sec.NewVertex();
				sec.vertices.SerializeFrom(zip);
				for (int sf = 0; sf < csf; sf++)
				{
					JKSurface surf = sec.NewSurface();
					sec.surfaces.Add(surf);
					surf.num = sf;
					int svx = surf.SerializeValFrom(zip);
					// Placeholders: SerializeVerticesFrom replaces each by the sector vertex it names.
					for (int v = 0; v < svx; v++)
						surf.AddVertex(null);
					surf.SerializeVerticesFrom(zip);
				}
			}
			// SerializeValFrom left each adjoin as mark = sector*65536 + surface (negative for none).
			foreach (JKSector sec in sectors)
			{
				foreach (JKSurface surf in sec.surfaces)
				{
					surf.adjoin = null;
					int mark = surf.mark;
					surf.mark = 0;
					if (mark < 0)
						continue;
					JKSector asec = GetSectorN(mark / 65536);
					int asf = mark % 65536;
					if (asec != null && asf < asec.surfaces.Count)
						surf.adjoin = asec.surfaces[asf];
				}
			}

			n = ReadCount(zip);
			for (int i = 0; i < n; i++)
			{
				JKThing thing = NewThing();
				things.Add(thing);
				int secnum;
				thing.SerializeFrom(zip, out secnum);
				thing.sec = GetSectorN(secnum);
			}

			n = ReadCount(zip);
			for (int i = 0; i < n; i++)
			{
				JedLight light = NewLight();
				lights.Add(light);
				light.layer = zip.ReadInt();
				light.SerializeFrom(zip);
			}

			JKLevel old = GlobalVars.LevelOverride;
			// COGValue.JedVal looks sectors and things up in GlobalVars.Level.
			if (GlobalVars.Level != this)
				GlobalVars.LevelOverride = this;
			try
			{
				n = ReadCount(zip);
				for (int i = 0; i < n; i++)
				{
					JKCOG cog = new JKCOG();
					cogs.Add(cog);
					cog.name = zip.ReadString();
					int nv = ReadCount(zip);
					for (int v = 0; v < nv; v++)
					{
						COGValue val = new COGValue();
						cog.vals.Add(val);
						val.name = zip.ReadString();
						val.cogType = (COGType)zip.ReadInt();
						val.vType = (VType)zip.ReadInt();
						val.local = zip.ReadBool();
						val.desc = zip.ReadString();
						val.mask = zip.ReadUInt();
						string text = zip.ReadString() ?? string.Empty;
						if (!val.JedVal(text))
							Utils.PanMessage(Utils.MessageType.Warning, "Cog " + cog.name + ": bad value " + val.name + "=" + text);
					}
				}
			}
			finally
			{
				GlobalVars.LevelOverride = old;
			}

			n = ReadCount(zip);
			for (int i = 0; i < n; i++)
				coggroups.Add(new CogGroup(zip.ReadString() ?? string.Empty));

			n = ReadCount(zip);
			for (int i = 0; i < n; i++)
			{
				JKModel.HNode node = New3DONode();
				hnodes.Add(node);
				node.nodename = zip.ReadString() ?? string.Empty;
				node.nmesh = zip.ReadInt();
				node.parent = zip.ReadInt();
				node.ntype = zip.ReadInt();
				node.pos = zip.ReadVec3();
				node.orient = zip.ReadOrient();
				node.pivot = zip.ReadVec3();
			}
			cogsNeedResolve = false;
		}

		static void WriteDoubles(ZipUtil zip, double[] d)
		{
			if (d == null)
				d = new double[0];
			zip.WriteInt(d.Length);
			foreach (double x in d)
				zip.WriteDouble(x);
		}

		static double[] ReadDoubles(ZipUtil zip)
		{
			double[] d = new double[ReadCount(zip)];
			for (int i = 0; i < d.Length; i++)
				d[i] = zip.ReadDouble();
			return d;
		}

		/// <summary>
		/// A list count; a negative or impossibly large one (a damaged file) throws instead of
		/// running away.
		/// </summary>
		static int ReadCount(ZipUtil zip)
		{
			int n = zip.ReadInt();
			if (n < 0 || n > zip.Length)
				throw new InvalidDataException("Damaged JED project file");
			return n;
		}
	}
}
