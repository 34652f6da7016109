/*
 * Holds the editor's level data model: sectors that own vertices and surfaces, things with
 * template values, lights, cogs and header settings. Most types pair Assign, which copies editable
 * properties, with SerializeTo/SerializeFrom methods that write and read fields through ZipUtil in
 * a fixed order, so each reader must mirror its writer exactly. Cross-references such as a thing's
 * sector or a surface's adjoin are written as numbers and come back as raw numbers (out
 * parameters, mark, nadj) for the caller to resolve. Collections are read into lists the caller
 * has already sized from the counts that the value serializers write. Surfaces also lay out
 * texture coordinates: FindTri picks a triangle, U/V direction vectors are derived from it, and
 * ArrangeTextureBy projects every vertex onto them.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
namespace Valvilio.NED
{
	public class JKVertex : Vertex
	{
		/// <summary>
		/// Owning sector; ToString reads its num, so it must be set before ToString is called.
		/// </summary>
		public JKSector Sector;
		public JKVertex(JKSector _Sector)
		{
			Sector = _Sector;
		}
		/// <summary>
		/// Copies only the position; sector and num stay as they were.
		/// </summary>
		public void Assign(JKVertex o)
		{
			v = o.v;
		}
		public override String ToString()
		{
			// For a vertex in sector 3 this gives "Sec3, " followed by the base text.
			return "Sec"+Sector.num.ToString()+", "+base.ToString();
		}
	
	}
	public class JedLight
	{
		public int ID;
		public Vec3 Pos;
		public int mark;
		public int layer;
		public LightFlag flags;
		public double rgbrange;

		/// <summary>
		/// Copies lighting values and layer only; ID, Pos, mark, flags and rgbrange are left
		/// untouched.
		/// </summary>
		public void Assign(JedLight l)
		{
			intensity = l.intensity;
			range = l.range;
			clr = l.clr;
			rgbintensity = l.rgbintensity;
			layer = l.layer;
		}
		public double intensity = 10.0;
		public double range = 2.0;
		public Color4 clr = Color4.white();
		public double rgbintensity = 10.0;
		/// <summary>
		/// ID, mark and layer are not stored, so they are not restored by SerializeFrom, which
		/// reads the same fields in the same order.
		/// </summary>
		public void SerializeTo(ZipUtil zip)
		{
			zip.WriteVec3(Pos);
			zip.WriteDouble(intensity);
			zip.WriteDouble(range);
			zip.WriteUInt((UInt32)flags);
			zip.WriteColor4(clr);
			zip.WriteDouble(rgbintensity);
			zip.WriteDouble(rgbrange);
		}
		public void SerializeFrom(ZipUtil zip)
		{
			Pos = zip.ReadVec3();
			intensity = zip.ReadDouble();
			range = zip.ReadDouble();
			flags = (LightFlag)zip.ReadUInt();
			clr = zip.ReadColor4();
			rgbintensity = zip.ReadDouble();
			rgbrange = zip.ReadDouble();
		}
	}
	public class JedLights:List<JedLight>
	{
	}
	public class JKVertices : List<JKVertex>
	{
		public void SerializeTo(ZipUtil zip)
		{
			foreach(JKVertex v in this)
			{
				zip.WriteVec3(v.v);
			}
		}
		/// <summary>
		/// Overwrites positions of vertices already in the list, one Vec3 each, so the list must
		/// hold exactly as many vertices as were written or the stream falls out of step.
		/// </summary>
		public void SerializeFrom(ZipUtil zip)
		{
			foreach(JKVertex v in this)
			{
				v.v = zip.ReadVec3();
			}
		}
	}
	public class JKLine
	{
		public JKVertex	v1;
		public JKVertex v2;
	}

	public class JKThing
	{
		public int ID;
		public JKLevel level;
		public int num;
		public JKSector sec;
		public Vec3 pos;
		public Orient orient;
		public int layer;
		public JKModel model;
		public Box3 box;
		public bool NEDDynamicLight;
		public String name = "walkplayer";
		public TemplateValues vals = new TemplateValues();

		public JKThing(JKLevel _level)
		{
			level = _level;
		}
		/// <summary>
		/// Appends copies of the source values without clearing vals first, so assigning into a
		/// thing that already has values accumulates them; ID, num, sec, model and box are not
		/// copied.
		/// </summary>
		public void Assign(JKThing thing)
		{
			name = thing.name;
			pos = thing.pos;
			orient = thing.orient;
			foreach(TemplateValue val in thing.vals)
			{
				TemplateValue m = new TemplateValue();
				m.Assign(val);
				vals.Add(m);
			}
			layer = thing.layer;
		}
		public void SerializeTo(ZipUtil zip) 
		{ 
			// A thing with no sector is written as -1.
			if(sec == null)
			{
				zip.WriteInt(-1); 
			}
			else
			{
				zip.WriteInt(sec.num); 
			}
			zip.WriteString(name);
			zip.WriteVec3(pos);
			zip.WriteOrient(orient);
			zip.WriteInt(layer);
			vals.SerializeTo(zip);
		}
		/// <summary>
		/// The sector comes back only as a number (-1 for none); the caller must look it up and set
		/// sec.
		/// </summary>
		public void SerializeFrom(ZipUtil zip, out int secnum)
		{
			secnum = zip.ReadInt();
			name = zip.ReadString();
			pos = zip.ReadVec3();
			orient = zip.ReadOrient();
			layer = zip.ReadInt();
			vals.SerializeFrom(zip);
		}
		/// <summary>
		/// Counts values named "frame" regardless of case; for vals [frame, x, frame] this is 2.
		/// </summary>
		public int nframes
		{
			get
			{
				int r = 0;
				foreach(TemplateValue val in vals)
				{
					if(val.name.Equals("frame", StringComparison.InvariantCultureIgnoreCase))r++;
				}
				return r;
			}
		}
		/// <summary>
		/// Returns the index in vals of the nearest "frame" strictly before n, or -1; with [frame,
		/// x, frame], PrevFrame(2) is 0 and PrevFrame(0) is -1.
		/// </summary>
		public int PrevFrame(int n)
		{
			n--;
			for(;n>=0;n--)
			{
				if(vals[n].name.Equals("frame", StringComparison.InvariantCultureIgnoreCase))return n;
			}
			return -1;
		}
		/// <summary>
		/// Same search forward; with [frame, x, frame], NextFrame(0) is 2 and NextFrame(2) is -1.
		/// </summary>
		public int NextFrame(int n)
		{
			n++;
			for(;n<vals.Count;n++)
			{
				if(vals[n].name.Equals("frame", StringComparison.InvariantCultureIgnoreCase))return n;
			}
			return -1;
		}
		public TemplateValue AddValue(string name, String s)
		{
			return InsertValue(vals.Count, name, s);
		}
		public TemplateValue InsertValue(int n, string name, String s)
		{
			TemplateValue val = new TemplateValue();
			val.name = name;
			// Both types are looked up from the name before Val parses s, so parsing sees the
			// right type.
			val.vType = Values.GetTPLVType(val.name);
			val.adjType = Values.GetTPLType(val.name);
			val.Val(s);
			vals.Insert(n, val);
			return val;
		}
	}
	public class JKThings : List<JKThing>
	{
	}
	public class JKSurface : Polygon
	{
		/// <summary>
		/// Each constructed surface takes the next value of a static counter shared by all
		/// surfaces, starting at 0.
		/// </summary>
		public readonly int uniqueID;
		private static int uniqueIDGen=0;
		public Adjoin.Flag adjoinFlags = Adjoin.Flag.RenderPastAdjoin|Adjoin.Flag.Passable|Adjoin.Flag.AllowsSound;
		public JKSurface adjoin;
		public String material = "dflt.mat";
		public Surface.Flag surfaceFlags = Surface.Flag.Impassible;
		public Surface.FaceFlag faceFlags = Surface.FaceFlag.Unknown;
		public JKSector sector;
		private Surface.GeoModeType _geo = Surface.GeoModeType.Textured;
		public class GeoChange
		{
			public String who;
			public Surface.GeoModeType geo;
			public GeoChange(String _who, Surface.GeoModeType _geo)
			{
				who = _who;
				geo = _geo;
			}
		}
		public List<GeoChange> geoChanges = new List<GeoChange>();
		/// <summary>
		/// Every geo change goes through here, because _geo is private, so geoChanges records each
		/// change with the caller's label.
		/// </summary>
		public void SetGeo(String who, Surface.GeoModeType __geo)
		{
			_geo = __geo;
			geoChanges.Add(new GeoChange(who, __geo));
		}
		public Surface.GeoModeType geo
		{
			get
			{
				return _geo;
			}
		}
		public Surface.LightModeType light = Surface.LightModeType.Gouraud;
		public Surface.TextureModeType tex = Surface.TextureModeType.Perspective;
		public double extraLight;
		public int mark;
		public int num;
		public int nadj;
		public int nmat;
		public int d3did = -1;
		public Vec2 texScale = Vec2.One;
		public List<Vec3> vertNormals = new List<Vec3>();
		public JKSurface(JKSector _Sector)
		{
			sector = _Sector;
			uniqueID = uniqueIDGen++;
		}
		/// <summary>
		/// Zero flags, an empty material and NotRendered geo count as unset and keep this surface's
		/// values; light, extraLight and texScale are always copied; adjoin, tex and vertices are
		/// not.
		/// </summary>
		public void Assign(JKSurface surf)
		{
			if(surf.adjoinFlags != 0)
			{
				adjoinFlags = surf.adjoinFlags;
			}
			if(string.IsNullOrEmpty(surf.material) == false)
			{
				material = surf.material;
			}
			if(surf.surfaceFlags != 0)
			{
				surfaceFlags = surf.surfaceFlags;
			}
			if(surf.faceFlags != 0)
			{
				faceFlags = surf.faceFlags;
			}
			if(surf.geo != Surface.GeoModeType.NotRendered)
			{
				SetGeo("Assign", surf.geo);
			}
			light = surf.light;
			extraLight = surf.extraLight;
			texScale = surf.texScale;
		}

		/// <summary>
		/// Each entry is the vertex's sector-local num, then texture coordinates and colour;
		/// texvertices must have at least as many entries as vertices.
		/// </summary>
		public void SerializeVerticesTo(ZipUtil zip)
		{
			for(int n=0; n<vertices.Count; n++)
			{
				Vertex vx = (Vertex)vertices[n];
				TexVertex tvx = texvertices[n];
				zip.WriteInt(vx.num);
				zip.WriteVec2(tvx.v);
				zip.WriteDouble(tvx.intensity);
				zip.WriteDouble(tvx.r);
				zip.WriteDouble(tvx.g);
				zip.WriteDouble(tvx.b);
			}
		}
		/// <summary>
		/// The numbers index sector.vertices, so the sector's vertices must already be loaded and
		/// both vertex lists sized from SerializeValFrom's count.
		/// </summary>
		public void SerializeVerticesFrom(ZipUtil zip)
		{
			for(int n=0; n<vertices.Count; n++)
			{
				int num = zip.ReadInt();
				vertices[n] = (Vertex)sector.vertices[num];
				TexVertex tv = texvertices[n];
				tv.v = zip.ReadVec2();
				tv.intensity = zip.ReadDouble();
				tv.r = zip.ReadDouble();
				tv.g = zip.ReadDouble();
				tv.b = zip.ReadDouble();
			}
		}

		public void SerializeValTo(ZipUtil zip)
		{
			// No adjoin is written as -1, 0, -1; otherwise adjoin sector num, adjoin surface num,
			// adjoin sector ID.
			if(adjoin == null)
			{
				zip.WriteInt(-1);
				zip.WriteInt(0);
				zip.WriteInt(-1);
			}
			else
			{
				zip.WriteInt(adjoin.sector.num);
				zip.WriteInt(adjoin.num);
				zip.WriteInt(adjoin.sector.ID);
			}
			zip.WriteUInt((UInt32)adjoinFlags);
			zip.WriteString(material);
			zip.WriteUInt((UInt32)surfaceFlags);
			zip.WriteUInt((UInt32)faceFlags);
			zip.WriteInt((int)geo);
			zip.WriteInt((int)light);
			zip.WriteInt((int)tex);
			zip.WriteDouble(extraLight);
			zip.WriteVec2(texScale);
			zip.WriteInt(vertices.Count);
		}
		public int SerializeValFrom(ZipUtil zip)
		{
			int sectornum = zip.ReadInt();
			int num = zip.ReadInt();
			int templatenum = zip.ReadInt();
			// Packs the adjoin sector and surface numbers for later resolution: sector 2, surface
			// 5 gives 2*65536+5 = 131077; no adjoin gives -65536.
			mark = sectornum*65536 + num;
			nadj = templatenum;
			adjoinFlags = (Adjoin.Flag)zip.ReadUInt();
			material = zip.ReadString();
			surfaceFlags = (Surface.Flag)zip.ReadUInt();
			faceFlags = (Surface.FaceFlag)zip.ReadUInt();
			SetGeo("SerializeValFrom", (Surface.GeoModeType)zip.ReadInt());
			light = (Surface.LightModeType)zip.ReadInt();
			tex = (Surface.TextureModeType)zip.ReadInt();
			extraLight = zip.ReadDouble();
			texScale = zip.ReadVec2();
			// Returns the vertex count; the caller sizes the vertex list with it before
			// SerializeVerticesFrom runs.
			return zip.ReadInt();
		}

		public int NextVX(int n)
		{
			return WrapIndex(n+1);
		}
		public int PrevVX(int n)
		{
			return WrapIndex(n-1);
		}
		public void AddVertices(JKVertex[] verts)
		{
			foreach(JKVertex v in verts)
			{
				AddVertex(v);
			}
		}
		/// <summary>
		/// If normal is a unit vector, dot is the cosine of its angle from +Z; anything tilted
		/// under 45 degrees, such as 30 degrees (0.866 &gt; 0.707), is flagged Floor, otherwise the
		/// flag is cleared.
		/// </summary>
		public void CheckIfFloor()
		{
			double dot = normal*Vec3.PosZ;
			if(dot<=1 && dot>Math.Cos(Math.PI/4))
			{
				surfaceFlags |= Surface.Flag.Floor;
			}
			else
			{
				surfaceFlags &= ~Surface.Flag.Floor;
			}
		}
		/// <summary>
		/// Null when there are fewer than two vertices or the first two coincide.
		/// </summary>
		public Vec3? RefVector
		{
			get
			{
				if(vertices.Count<2)
				{
					return null;
				}
				Vec3 v = (vertices[1].v - vertices[0].v).Unit;
				if(MathLib.CompareScalar(v.Magnitude, 0.0)==0)
				{
					return null;
				}
				return v;
			}
		}

		/// <summary>
		/// Lays out texture from the edge at vertex 0 and refreshes the Floor flag; RecalcAll
		/// instead derives axes from the existing coordinates, keeping the current mapping's
		/// orientation.
		/// </summary>
		public void NewRecalcAll()
		{
			Recalc();
			CalcUV(0);
			CheckIfFloor();
		}
		public void RecalcAll()
		{
			Recalc();
			Vec3 un,vn;
			CalcUVNormals(out un, out vn);
			ArrangeTexture(0, un, vn);
		}

		public void CalcUV(int org)
		{
			Vec3 un, vn;
			CalcDefaultUVNormals(org, out un, out vn);
			ArrangeTexture(org, un, vn);
		}
		/// <summary>
		/// Inverts ArrangeTextureBy: scale is UV change over projected distance in pixels. If a
		/// vertex lies 2 units along un with u 64 higher, texScale.x = 64/(2*PixelsPerUnit). When
		/// the first triangle vertex has the same u (or v), the other one is used.
		/// </summary>
		public void FindUVScales()
		{
			Vec3 un,vn;
			CalcUVNormals(out un, out vn);
			int nv1,nv2;
			if(!FindTri(0, out nv1, out nv2))
			{
				return;
			}
			Vertex v = vertices[0];
			TexVertex tv = texvertices[0];
			Vertex vn1 = vertices[nv1];
			double diff = texvertices[nv1].v.x - tv.v.x;
			if(diff==0)
			{
				vn1 = vertices[nv2];
				diff = texvertices[nv2].v.x - tv.v.x;
			}
			double discrete = un*(vn1.v-v.v)*GlobalVars.PixelsPerUnit;
			texScale.x = diff/discrete;

			vn1 = vertices[nv1];
			diff = texvertices[nv1].v.y - tv.v.y;
			if(diff==0)
			{
				vn1 = vertices[nv2];
				diff = texvertices[nv2].v.y - tv.v.y;
			}
			discrete = vn*(vn1.v-v.v)*GlobalVars.PixelsPerUnit;
			texScale.y = diff/discrete;
		}
		public void CalcUVNormals(out Vec3 un, out Vec3 vn)
		{
			CalcUVNormalsFromVX(0, out un, out vn);
		}
		public void CalcUVNormalsFrom(int nv1, int nv2, out Vec3 un, out Vec3 vn)
		{
			SysCalcUVNormalsFrom(nv1, out un, out vn);
		}
		public void CalcUVNormalsFromVX(int nvx, out Vec3 un, out Vec3 vn)
		{
			SysCalcUVNormalsFrom(nvx, out un, out vn);
		}
		/// <summary>
		/// U follows the edge from orgvx to the next vertex; V is un^normal.
		/// </summary>
		public void CalcDefaultUVNormals(int orgvx, out Vec3 un, out Vec3 vn)
		{
			Vec3 v1 = vertices[orgvx].v;
			Vec3 v2 = vertices[NextVX(orgvx)].v;
			un = (v2-v1).Unit;
			vn = un^normal;
		}
		/// <summary>
		/// Solves U/V directions from the triangle's position and UV differences, flipping signs to
		/// match the UV winding. un is normalised, falling back to del0's direction when
		/// degenerate, and vn is finally taken as normal^un. Both are zero when no triangle is
		/// found.
		/// </summary>
		private void SysCalcUVNormalsFrom(int nv1, out Vec3 un, out Vec3 vn)
		{
			int nv2,nv3;
			if(!FindTri(nv1, out nv2, out nv3))
			{
				un = Vec3.Zero;
				vn = Vec3.Zero;
				return;
			}
			Vec3 vv1 = vertices[nv1].v;
			Vec2 uv1 = texvertices[nv1].v;
			Vec3 vv2 = vertices[nv2].v;
			Vec2 uv2 = texvertices[nv2].v;
			Vec3 vv3 = vertices[nv3].v;
			Vec2 uv3 = texvertices[nv3].v;

			Vec3 del0 = vv1 - vv2;
			Vec3 del1 = vv3 - vv2;
			Vec2 udel0 = uv1-uv2;
			Vec2 udel1 = uv3-uv2;
			un = new Vec3(udel1.y*del0.x-udel0.y*del1.x, udel1.y*del0.y-udel0.y*del1.y, udel1.y*del0.z-udel0.y*del1.z);
			vn = new Vec3(udel1.x*del0.x-udel0.x*del1.x, udel1.x*del0.y-udel0.x*del1.y, udel1.x*del0.z-udel0.x*del1.z);
			if(udel1.y*udel0.x<udel0.y*udel1.x)
			{
				un = -un;
			}
			if(udel1.x*udel0.y<udel0.x*udel1.y)
			{
				vn = -vn;
			}
			un = un.Unit;
			if(MathLib.CompareScalar(un.Magnitude, 0.0)==0)
			{
				un = del0.Unit;
			}
			Vec3 v = normal^un;
			vn = v;

            UpdateSurfUVData(un, vn);
		}
        public void UpdateSurfUVData(Vec3 un, Vec3 vn)
        {
        }
		public void ArrangeTexture(int orgvx, Vec3 un, Vec3 vn)
		{
			ArrangeTextureBy(un, vn, vertices[orgvx].v, texvertices[orgvx].v);
		}
		/// <summary>
		/// For each vertex, u = reftv.x + (un*(vx-refv))*PixelsPerUnit*texScale.x, rounded by
		/// UVRound; v likewise with vn negated when Flipped. At refv the result is exactly reftv; a
		/// vertex 2 units along un with texScale.x 0.5 gets u = reftv.x + PixelsPerUnit.
		/// </summary>
		public void ArrangeTextureBy(Vec3 un, Vec3 vn, Vec3 refv, Vec2 reftv)
		{
			for(int n=0; n<vertices.Count; n++)
			{
				Vec3 vx = vertices[n].v;
				double u = Utils.UVRound(reftv.x+un*(vx-refv)*GlobalVars.PixelsPerUnit*texScale.x);
                double v = (this.surfaceFlags & Surface.Flag.Flipped) != 0 ? Utils.UVRound(reftv.y + -vn * (vx - refv) * GlobalVars.PixelsPerUnit * texScale.y) : Utils.UVRound(reftv.y + vn * (vx - refv) * GlobalVars.PixelsPerUnit * texScale.y);
				texvertices[n].v = new Vec2(u,v);
			}
		}
		/// <summary>
		/// nv2 is the first vertex after nv1 more than 0.0001 away, or the farthest checked; nv3 is
		/// the first after nv2 more than 0.0001 off the line v1-v2 within the plane, or the
		/// farthest. Returns false with under three vertices or no usable point.
		/// </summary>
		public bool FindTri(int nv1, out int nv2, out int nv3)
		{
			nv2 = -1;
			nv3 = -1;
			if(vertices.Count<3)
			{
				return false;
			}
			Vec3 v1 = vertices[nv1].v;
			int count = vertices.Count-1;
			int i = NextVX(nv1);
			double maxlen = -1;
			int maxlennv = -1;
			bool ok = false;
			Vec3 v2;
			Vec3 v3;
			// The loop raises n and lowers count together, so with 4 vertices (count 3) it checks
			// 2 vertices, and the second loop then runs on the reduced count.
			for(int n=0; n<count; n++,count--)
			{
				v2 = vertices[i].v;
				double len = (v2-v1).Magnitude;
				if(len>maxlen)
				{
					maxlennv = i;
					maxlen = len;
				}
				if(len>0.0001)
				{
					ok = true;
					nv2 = i;
					break;
				}
				i = NextVX(i);
			}
			if(!ok)
			{
				if(maxlennv == -1)
				{
					return false;
				}
				nv2 = maxlennv;
			}
			v2 = vertices[nv2].v;
			ok = false;
			i = NextVX(nv2);
			Vec3 uni = ((v2-v1)^normal).Unit;
			if(MathLib.CompareScalar(uni.Magnitude, 0.0)==0)
			{
				return false;
			}
			maxlen = -1;
			maxlennv = -1;
			for(int n=0; n<count; n++)
			{
				v3 = vertices[i].v;
				double len = Math.Abs(uni*(v3-v2));
				if(len>maxlen)
				{
					maxlennv = i;
					maxlen = len;
				}
				if(len>0.0001)
				{
					ok = true;
					nv3 = i;
					break;
				}
				i = NextVX(i);
			}
			if(!ok)
			{
				if(maxlennv == -1)
				{
					return false;
				}
				nv3 = maxlennv;
			}
			return true;
		}
	}
	public class JKSurfaces : List<JKSurface>
	{
        public Vertices verticies = new Vertices();
	}
	/// <summary>
	/// Owns its vertices and surfaces; vertex and surface num values are indices that serialized
	/// references depend on.
	/// </summary>
	public class JKSector
	{
		public int ID;
		public int num;
		public Sector.Flag flags;
		public double extra;
		public String colormap;
		public Color4 tint = Color4.black(); 
		public String sound = String.Empty;
		public double snd_vol;
		public JKLevel level;
		public int layer;
		public double ambient = 5.0;
		public JKSurfaces surfaces = new JKSurfaces();
		public JKVertices vertices = new JKVertices();
		public int mark;

		public JKSector(JKLevel _level)
		{
			level = _level;
			colormap = "dflt.cmp";
		}
		/// <summary>
		/// Copies properties only; geometry, ID, num and level stay.
		/// </summary>
		public void Assign(JKSector sec)
		{
			flags = sec.flags;
			ambient = sec.ambient;
			extra = sec.extra;
			colormap = sec.colormap;
			tint = sec.tint;
			sound = sec.sound;
			snd_vol = sec.snd_vol;
			layer = sec.layer;
		}
		public void SerializeValTo(ZipUtil zip)
		{
			zip.WriteUInt((UInt32)flags);
			zip.WriteDouble(ambient);
			zip.WriteDouble(extra);
			zip.WriteString(colormap);
			zip.WriteColor4(tint);
			zip.WriteString(sound);
			zip.WriteDouble(snd_vol);
			zip.WriteInt(layer);
			// Counts go last so the reader gets them from SerializeValFrom's out parameters and
			// can size the lists before reading them.
			zip.WriteInt(vertices.Count);
			zip.WriteInt(surfaces.Count);
		}
		public void SerializeValFrom(ZipUtil zip, out int cvx, out int csf)
		{
			flags = (Sector.Flag)zip.ReadUInt();
			ambient = zip.ReadDouble();
			extra = zip.ReadDouble();
			colormap = zip.ReadString();
			tint = zip.ReadColor4();
			sound = zip.ReadString();
			snd_vol = zip.ReadDouble();
			layer = zip.ReadInt();
			cvx = zip.ReadInt();
			csf = zip.ReadInt();
		}
		public JKVertex NewVertex()
		{
			JKVertex v = new JKVertex(this);
			// num equals the new index; after removals, Renumber restores num == index for
			// vertices and surfaces.
			v.num = vertices.Count;
			vertices.Add(v);
			return v;
		}
		public JKVertex NewVertex(Vec3 v)
		{
			JKVertex vx = NewVertex();
			vx.v = v;
			return vx;
		}
		public JKVertex NewVertex(double x, double y, double z)
		{
			return NewVertex(new Vec3(x, y, z));
		}
		/// <summary>
		/// The surface is bound to this sector but not added to surfaces; the caller must add it.
		/// </summary>
		public JKSurface NewSurface()
		{
			return new JKSurface(this);
		}
		public JKVertex[] GetVertices(params int[] indices)
		{
			List<JKVertex> verts = new List<JKVertex>();
			foreach(int n in indices)
			{
				verts.Add(vertices[n]);
			}
			return verts.ToArray();
		}
		public void Renumber()
		{
			for(int n=0; n<vertices.Count; n++)
			{
				vertices[n].num = n;
			}
			for(int n=0; n<surfaces.Count; n++)
			{
				surfaces[n].num = n;
			}
		}
		/// <summary>
		/// Exact Vec3 equality, no tolerance; -1 if absent.
		/// </summary>
		public int FindVX(Vec3 v)
		{
			for(int n=0; n<vertices.Count; n++)
			{
				if(vertices[n].v==v)
				{
					return n;
				}
			}
			return -1;
		}
		/// <summary>
		/// Reuses a vertex at exactly the same position, otherwise appends a new one, so exact
		/// duplicates are not created.
		/// </summary>
		public JKVertex AddVertex(Vec3 v)
		{
			JKVertex av = null;
			int i = FindVX(v);
			if(i!=-1)
			{
				av = vertices[i];
			}
			else
			{
				av = NewVertex();
			}
			av.v = v;
			return av;
		}
	}
	public class JKSectors : List<JKSector>
	{
	}
	public class JKCOG
	{
		public String name;
		public COGValues vals = new COGValues();
	}
	public class JKCOGS : List<JKCOG>
	{
	}
	public class JKLHeader
	{
		public int version;
		public double gravity;
		public double ceilingskyZ;
		public double horDistance;
		public double horPixelsPerRev;
		public Vec2 horSkyOff = Vec2.Zero;
		public Vec2 ceilingSkyOff = Vec2.Zero;
		/// <summary>
		/// Four entries each.
		/// </summary>
		public double[] mipMapDist = new double[4];
		public double[] LODDist = new double[4];
		public double perspDist;
		public double gouraudDist;
	}
	public class JKHierarchyNodes : List<Model.Node>
	{
	}
	public class CogGroup
	{
		public string Name;
		public CogGroup(string _Name)
		{
			Name = _Name;
		}
		public override string ToString()
		{
			return Name;
		}
	}
	public class CogGroupList:List<CogGroup>
	{
		/// <summary>
		/// First case-insensitive name match, or null.
		/// </summary>
		public CogGroup GetGroup(String nm)
		{
			foreach(CogGroup cg in this)
			{
				if(cg.Name.Equals(nm, StringComparison.InvariantCultureIgnoreCase))
				{
					return cg;
				}
			}
			return null;
		}
	}
}
