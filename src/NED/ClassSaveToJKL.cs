/*
 * Writes a JKLevel as JKL text through a StreamWriter the caller supplies; only Save is public.
 * Save renumbers the level, collects the materials, templates and other resources it uses into
 * case-insensitive lists in first-use order, reports them to a UsedListMatrix, and then writes the
 * sections in a fixed order. Vertex, surface, adjoin and texture-vertex numbers are counters built
 * by walking sectors and then surfaces in list order. WriteGeoresource and WriteSectors each
 * repeat that walk, so the numbers they write agree only while both walks keep the same order.
 * Colormaps is rebuilt on each call and gives the same list each time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Valvilio.NED
{
	public partial class JKLevel
	{
		/// <summary>
		/// Writes a level as level text (JKL), in the syntax JKLevel.LoadFromJKL and the game's
		/// loader read (see JKLevel.JKL.cs). Vertices are written sector by sector, one texture
		/// vertex per distinct (u, v), one adjoin per adjoined surface (its mirror is the adjoin of
		/// the surface it leads to, -1 for a one-way adjoin). A surface with no material is written
		/// with material -1.
		/// </summary>
		public partial class ClassSaveToJKL
		{
			/// <summary>
			/// Set by the constructor and never replaced; Save reads and renumbers this level in
			/// place.
			/// </summary>
			private JKLevel level;
			/// <summary>
			/// The writer stays open after Save; Save flushes it but does not close it.
			/// </summary>
			private StreamWriter writer;

			/// <summary>
			/// Invariant culture keeps a '.' as the decimal point and avoids group separators,
			/// whatever the machine's locale.
			/// </summary>
			static readonly CultureInfo inv = CultureInfo.InvariantCulture;

			public ClassSaveToJKL(JKLevel _level, StreamWriter _writer)
			{
				level = _level;
				writer = _writer;
			}

			/// <summary>
			/// Always six decimals: 1.5 gives "1.000000"-style text "1.500000", and -0.25 gives
			/// "-0.250000".
			/// </summary>
			static string F(double d)
			{
				return d.ToString("0.000000", inv);
			}

			/// <summary>
			/// Lower-case hex with no padding: 255 gives "0xff". Callers cast signed flags to uint
			/// first, so -1 gives "0xffffffff".
			/// </summary>
			static string Hex(uint u)
			{
				return "0x" + u.ToString("x", inv);
			}

			void W(string line)
			{
				writer.WriteLine(line);
			}

			/// <summary>
			/// Writes the level. staticOnly: only the header, resource lists and templates (a
			/// "static" level text without geometry, things or cogs). resourceLists: also the
			/// lists of sounds, models, keyframes... that the level uses (the game reads them
			/// only as a preload hint). Each resource and template the level uses is added to ulm
			/// when one is given.
			/// </summary>
			public void Save(bool staticOnly, bool resourceLists, UsedListMatrix ulm)
			{
				// Renumbering comes first because every index written below (sector numbers, a
				// thing's sector, the sector-local vertex num) is read from these fields.
				level.RenumSecs();
				level.RenumThings();
				foreach (JKSector sec in level.sectors)
				{
					// Recalc runs only on surfaces with at least three vertices; smaller surfaces
					// keep whatever normal they already have.
					sec.Renumber();
					foreach (JKSurface surf in sec.surfaces)
						if (surf.vertices.Count >= 3)
							surf.Recalc();
				}

				// Resources used, collected once for the lists, the GOB and the template section.
				List<string> materials = new List<string>();
				Dictionary<string, int> matIndex = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
				if (!staticOnly)
				{
					foreach (JKSector sec in level.sectors)
						foreach (JKSurface surf in sec.surfaces)
							AddName(materials, matIndex, surf.material);
				}
				// Templates come first because their values feed res before the things' and cogs'
				// own values.
				List<string> templates = CollectTemplates(staticOnly);
				ResourceSet res = new ResourceSet();
				foreach (string tpl in templates)
				{
					JKTemplate t = Templates.Get(Templates.IndexOfName(tpl));
					if (t != null)
						foreach (TemplateValue val in t.vals)
							res.AddTemplateValue(val);
				}
				if (!staticOnly)
				{
					foreach (JKThing thing in level.things)
						foreach (TemplateValue val in thing.vals)
							res.AddTemplateValue(val);
					foreach (JKCOG cog in level.cogs)
					{
						res.Add(res.cogscripts, cog.name);
						foreach (COGValue val in cog.vals)
							res.AddCogValue(val);
					}
					foreach (JKSector sec in level.sectors)
						if (!string.IsNullOrEmpty(sec.sound))
							res.Add(res.sounds, sec.sound);
				}
				// AddName skips names already present, ignoring case, so a material that a surface
				// uses keeps its surface index.
				foreach (string m in res.materials)
					AddName(materials, matIndex, m);

				// ulm can receive a name more than once, because res.All also contains
				// res.materials.
				if (ulm != null)
				{
					foreach (string m in materials)
						ulm.AddFile(m);
					foreach (string tpl in templates)
						ulm.AddTemplate(tpl);
					foreach (List<string> list in res.All)
						foreach (string f in list)
							ulm.AddFile(f);
					foreach (string cmp in Colormaps())
						ulm.AddFile(cmp);
				}

				W("# Level written by Ned " + GlobalVars.JedVerNum);
				W("");
				W("SECTION: JK");
				W("");
				WriteHeader();
				// The sounds list is written before MATERIALS and the other lists after SECTORS;
				// the order of the sections below must stay as it is.
				if (resourceLists)
				{
					WriteList("sounds", res.sounds);
				}
				WriteMaterials(materials);
				if (!staticOnly)
					WriteGeoresource(matIndex);
				if (!staticOnly)
					WriteSectors();
				if (resourceLists)
				{
					WriteList("aiclass", res.aiclass);
					WriteList("models", res.models);
					WriteList("sprites", res.sprites);
					WriteList("keyframes", res.keyframes);
					WriteList("animclass", res.animclass);
					WriteList("soundclass", res.soundclass);
					WriteList("cogscripts", res.cogscripts);
				}
				if (!staticOnly)
					WriteCogs();
				WriteTemplates(templates);
				if (!staticOnly)
					WriteThings();
				// Flush only; closing or disposing the writer is left to the caller.
				writer.Flush();
			}

			/// <summary>
			/// The dictionary's comparer decides what counts as a duplicate: both callers pass
			/// InvariantCultureIgnoreCase, so "Wall.mat" and "WALL.MAT" share one entry, and the
			/// first spelling is kept.
			/// </summary>
			static void AddName(List<string> list, Dictionary<string, int> index, string name)
			{
				if (string.IsNullOrEmpty(name) || index.ContainsKey(name))
					return;
				index[name] = list.Count;
				list.Add(name);
			}

			/// <summary>
			/// The master colormap first, then every other colormap a sector uses.
			/// </summary>
			List<string> Colormaps()
			{
				List<string> cmps = new List<string>();
				Dictionary<string, int> index = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
				// An empty master name is skipped, and the first sector colormap then takes index
				// 0.
				AddName(cmps, index, level.GetMasterCMP());
				foreach (JKSector sec in level.sectors)
					AddName(cmps, index, sec.colormap);
				return cmps;
			}

			/// <summary>
			/// The templates of the things (all things' templates when not staticOnly), with every
			/// ancestor and every template a template value names (explode=, weapon=, ...) or a
			/// cog value names, parents before children.
			/// </summary>
			List<string> CollectTemplates(bool staticOnly)
			{
				List<string> result = new List<string>();
				HashSet<string> done = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
				// With staticOnly the list is empty, so WriteTemplates then writes a count of 0.
				if (staticOnly)
					return result;
				foreach (JKThing thing in level.things)
				{
					// thing.name is looked up as a template name; a name that Templates does not
					// know is skipped silently.
					AddTemplateChain(result, done, thing.name);
					foreach (TemplateValue val in thing.vals)
						if (val.adjType == AdjType.Template)
							AddTemplateChain(result, done, val.AsString);
				}
				foreach (JKCOG cog in level.cogs)
					foreach (COGValue val in cog.vals)
						if (val.cogType == COGType.Template)
							AddTemplateChain(result, done, val.AsString);
				return result;
			}

			static void AddTemplateChain(List<string> result, HashSet<string> done, string name)
			{
				// A name is marked done before its parent and values are followed, so a loop of
				// templates that name each other ends instead of recursing forever.
				if (string.IsNullOrEmpty(name) || done.Contains(name))
					return;
				int idx = Templates.IndexOfName(name);
				if (idx == -1)
					return;
				done.Add(name);
				JKTemplate tpl = Templates.All[idx];
				// Parents first, so a reader that links parents in one pass finds them.
				AddTemplateChain(result, done, tpl.Parent);
				// Templates that this template's values name come after it; only the parent is
				// guaranteed to come before.
				result.Add(tpl.Name);
				foreach (TemplateValue val in tpl.vals)
					if (val.adjType == AdjType.Template)
						AddTemplateChain(result, done, val.AsString);
			}

			void WriteHeader()
			{
				JKLHeader h = level.header;
				W("SECTION: HEADER");
				W("");
				W("Version " + h.version.ToString(inv));
				W("World Gravity " + F(h.gravity));
				W("Ceiling Sky Z " + F(h.ceilingskyZ));
				W("Horizon Distance " + F(h.horDistance));
				W("Horizon Pixels per Rev " + F(h.horPixelsPerRev));
				W("Horizon Sky Offset " + F(h.horSkyOff.x) + " " + F(h.horSkyOff.y));
				W("Ceiling Sky Offset " + F(h.ceilingSkyOff.x) + " " + F(h.ceilingSkyOff.y));
				W("MipMap Distances " + Four(h.mipMapDist));
				W("LOD Distances " + Four(h.LODDist));
				W("Perspective distance " + F(h.perspDist));
				W("Gouraud distance " + F(h.gouraudDist));
				W("");
			}

			/// <summary>
			/// Always four numbers: a null or short array is padded with 0, and elements past the
			/// fourth are ignored.
			/// </summary>
			static string Four(double[] d)
			{
				string s = string.Empty;
				for (int i = 0; i < 4; i++)
					s += (i == 0 ? "" : " ") + F(d != null && i < d.Length ? d[i] : 0.0);
				return s;
			}

			void WriteList(string section, List<string> names)
			{
				W("SECTION: " + section.ToUpperInvariant());
				W("");
				// Entries are numbered from 0 and terminated by "end".
				W("World " + section + " " + names.Count.ToString(inv));
				for (int i = 0; i < names.Count; i++)
					W(i.ToString(inv) + ":\t" + names[i]);
				W("end");
				W("");
			}

			void WriteMaterials(List<string> materials)
			{
				W("SECTION: MATERIALS");
				W("");
				W("World materials " + materials.Count.ToString(inv));
				for (int i = 0; i < materials.Count; i++)
					W(i.ToString(inv) + ":\t" + materials[i] + "\t1.000000\t1.000000");
				W("end");
				W("");
			}

			void WriteGeoresource(Dictionary<string, int> matIndex)
			{
				// The same list, in the same order, that WriteSectors searches for each sector's
				// COLORMAP index.
				List<string> cmps = Colormaps();
				W("SECTION: GEORESOURCE");
				W("");
				W("World Colormaps " + cmps.Count.ToString(inv));
				for (int i = 0; i < cmps.Count; i++)
					W(i.ToString(inv) + ":\t" + cmps[i]);
				W("");

				// Global vertex number of each sector's first vertex.
				int nvx = 0;
				// Global vertex numbers are sector by sector: a sector's vertex i becomes (number
				// of vertices in earlier sectors) + i.
				foreach (JKSector sec in level.sectors)
					nvx += sec.vertices.Count;
				W("World vertices " + nvx.ToString(inv));
				int n = 0;
				foreach (JKSector sec in level.sectors)
					foreach (JKVertex v in sec.vertices)
						W((n++).ToString(inv) + ":\t" + F(v.v.x) + "\t" + F(v.v.y) + "\t" + F(v.v.z));
				W("");

				List<Vec2> tvs = new List<Vec2>();
				// One entry per distinct Vec2 value as a dictionary key, so identical (u, v) pairs
				// on different surfaces share one texture vertex.
				Dictionary<Vec2, int> tvIndex = new Dictionary<Vec2, int>();
				foreach (JKSector sec in level.sectors)
					foreach (JKSurface surf in sec.surfaces)
						foreach (TexVertex tv in surf.texvertices)
							if (!tvIndex.ContainsKey(tv.v))
							{
								tvIndex[tv.v] = tvs.Count;
								tvs.Add(tv.v);
							}
				W("World texture vertices " + tvs.Count.ToString(inv));
				for (int i = 0; i < tvs.Count; i++)
					W(i.ToString(inv) + ":\t" + F(tvs[i].x) + "\t" + F(tvs[i].y));
				W("");

				// One adjoin per adjoined surface, numbered in surface order.
				Dictionary<JKSurface, int> adjoinOf = new Dictionary<JKSurface, int>();
				List<JKSurface> adjoined = new List<JKSurface>();
				foreach (JKSector sec in level.sectors)
					foreach (JKSurface surf in sec.surfaces)
						if (surf.adjoin != null)
						{
							// Adjoin numbers follow surface order. For example, if only surfaces 3
							// and 7 are adjoined, they get adjoins 0 and 1.
							adjoinOf[surf] = adjoined.Count;
							adjoined.Add(surf);
						}
				W("World adjoins " + adjoined.Count.ToString(inv));
				for (int i = 0; i < adjoined.Count; i++)
				{
					JKSurface surf = adjoined[i];
					int mirror;
					// The mirror is the adjoin number of the target surface. If that surface has
					// no adjoin of its own, it is not in adjoinOf and the mirror is -1. The last
					// field is always written as 0.
					if (!adjoinOf.TryGetValue(surf.adjoin, out mirror))
						mirror = -1;
					W(i.ToString(inv) + ":\t" + Hex((uint)surf.adjoinFlags) + "\t" + mirror.ToString(inv) + "\t" + F(0.0));
				}
				W("");

				int nsf = 0;
				foreach (JKSector sec in level.sectors)
					nsf += sec.surfaces.Count;
				W("World surfaces " + nsf.ToString(inv));
				n = 0;
				// Offset that turns a sector-local vertex num into a global vertex number; it
				// advances by the sector's vertex count after its surfaces are written.
				int firstVertex = 0;
				foreach (JKSector sec in level.sectors)
				{
					foreach (JKSurface surf in sec.surfaces)
					{
						int mat;
						// A material that is empty or missing from matIndex (never the case for
						// names gathered by the collection loop, unless staticOnly) is written as
						// -1.
						if (string.IsNullOrEmpty(surf.material) || !matIndex.TryGetValue(surf.material, out mat))
							mat = -1;
						int adj;
						if (!adjoinOf.TryGetValue(surf, out adj))
							adj = -1;
						System.Text.StringBuilder sb = new System.Text.StringBuilder();
						sb.Append(n.ToString(inv)).Append(":\t").Append(mat.ToString(inv))
							.Append('\t').Append(Hex((uint)surf.surfaceFlags))
							.Append('\t').Append(Hex((uint)surf.faceFlags))
							.Append('\t').Append(((int)surf.geo).ToString(inv))
							.Append('\t').Append(((int)surf.light).ToString(inv))
							.Append('\t').Append(((int)surf.tex).ToString(inv))
							.Append('\t').Append(adj.ToString(inv))
							.Append('\t').Append(F(surf.extraLight))
							.Append('\t').Append(surf.vertices.Count.ToString(inv));
						// Written backwards: clockwise seen from the front, as the level text keeps them.
						for (int v = surf.vertices.Count - 1; v >= 0; v--)
						{
							// num must be the vertex's index in its sector's vertex list, as set
							// by Renumber. The texture vertex at the same position v is assumed to
							// exist, so texvertices must have at least as many entries as
							// vertices.
							int vx = firstVertex + surf.vertices[v].num;
							sb.Append('\t').Append(vx.ToString(inv)).Append(',').Append(tvIndex[surf.texvertices[v].v].ToString(inv));
						}
						// Reversed like the vertices above, so each intensity stays next to its
						// vertex's position in the list.
						foreach (TexVertex tv in System.Linq.Enumerable.Reverse(surf.texvertices))
						{
							sb.Append('\t').Append(F(tv.intensity));
							// With mots, r, g and b follow each intensity, four numbers per vertex
							// instead of one.
							if (level.mots)
								sb.Append('\t').Append(F(tv.r)).Append('\t').Append(F(tv.g)).Append('\t').Append(F(tv.b));
						}
						W(sb.ToString());
						n++;
					}
					firstVertex += sec.vertices.Count;
				}
				W("");
				// The normals follow with no heading of their own, one per surface, in the same
				// surface order and numbering as above.
				n = 0;
				foreach (JKSector sec in level.sectors)
					foreach (JKSurface surf in sec.surfaces)
						W((n++).ToString(inv) + ":\t" + F(surf.normal.x) + "\t" + F(surf.normal.y) + "\t" + F(surf.normal.z));
				W("");
			}

			void WriteSectors()
			{
				List<string> cmps = Colormaps();
				W("SECTION: SECTORS");
				W("");
				W("World sectors " + level.sectors.Count.ToString(inv));
				int firstVertex = 0;
				int firstSurface = 0;
				foreach (JKSector sec in level.sectors)
				{
					W("SECTOR " + sec.num.ToString(inv));
					W("FLAGS " + Hex((uint)sec.flags));
					W("AMBIENT LIGHT " + F(sec.ambient));
					W("EXTRA LIGHT " + F(sec.extra));
					// An empty sector colormap means the master. A name that is not found gives
					// -1, which Math.Max turns into index 0.
					int cmp = cmps.FindIndex(c => c.Equals(string.IsNullOrEmpty(sec.colormap) ? level.GetMasterCMP() : sec.colormap, StringComparison.InvariantCultureIgnoreCase));
					W("COLORMAP " + Math.Max(0, cmp).ToString(inv));
					W("TINT " + F(sec.tint.r) + "\t" + F(sec.tint.g) + "\t" + F(sec.tint.b));
					if (sec.vertices.Count > 0)
					{
						// An axis-aligned box over the sector's own vertices; a sector with no
						// vertices writes no BOUNDBOX, CENTER or RADIUS.
						Vec3 min = sec.vertices[0].v, max = min;
						foreach (JKVertex v in sec.vertices)
						{
							min = new Vec3(Math.Min(min.x, v.v.x), Math.Min(min.y, v.v.y), Math.Min(min.z, v.v.z));
							max = new Vec3(Math.Max(max.x, v.v.x), Math.Max(max.y, v.v.y), Math.Max(max.z, v.v.z));
						}
						// The center is the middle of the box, not the average of the vertices.
						// Vertices (0,0,0) and (2,2,0) give center (1,1,0) and radius √2, written
						// as 1.414214.
						Vec3 center = (min + max) / 2;
						double radius = 0;
						foreach (JKVertex v in sec.vertices)
							radius = Math.Max(radius, (v.v - center).Magnitude);
						W("BOUNDBOX " + F(min.x) + " " + F(min.y) + " " + F(min.z) + " " + F(max.x) + " " + F(max.y) + " " + F(max.z));
						// SOUND comes after BOUNDBOX when there are vertices, and right after TINT
						// when there are none.
						if (!string.IsNullOrEmpty(sec.sound))
							W("SOUND " + sec.sound + " " + F(sec.snd_vol));
						W("CENTER " + F(center.x) + " " + F(center.y) + " " + F(center.z));
						W("RADIUS " + F(radius));
					}
					else if (!string.IsNullOrEmpty(sec.sound))
						W("SOUND " + sec.sound + " " + F(sec.snd_vol));
					W("VERTICES " + sec.vertices.Count.ToString(inv));
					for (int i = 0; i < sec.vertices.Count; i++)
						W(i.ToString(inv) + ":\t" + (firstVertex + i).ToString(inv));
					// The first surface number and the count; this relies on surfaces having been
					// numbered in the same sector order in WriteGeoresource.
					W("SURFACES " + firstSurface.ToString(inv) + "\t" + sec.surfaces.Count.ToString(inv));
					W("");
					firstVertex += sec.vertices.Count;
					firstSurface += sec.surfaces.Count;
				}
			}

			void WriteCogs()
			{
				W("SECTION: COGS");
				W("");
				W("World cogs " + level.cogs.Count.ToString(inv));
				for (int i = 0; i < level.cogs.Count; i++)
				{
					JKCOG cog = level.cogs[i];
					string line = i.ToString(inv) + ":\t" + cog.name;
					foreach (COGValue val in cog.vals)
					{
						string s = val.AsString;
						// An empty value is written as -1, so every value keeps its own
						// tab-separated column.
						line += "\t" + (string.IsNullOrEmpty(s) ? "-1" : s);
					}
					W(line);
				}
				W("end");
				W("");
			}

			void WriteTemplates(List<string> templates)
			{
				W("SECTION: TEMPLATES");
				W("");
				W("World templates " + templates.Count.ToString(inv));
				foreach (string name in templates)
				{
					JKTemplate tpl = Templates.Get(Templates.IndexOfName(name));
					if (tpl != null)
						W(tpl.AsString);
				}
				W("end");
				W("");
			}

			void WriteThings()
			{
				W("SECTION: THINGS");
				W("");
				W("World things " + level.things.Count.ToString(inv));
				for (int i = 0; i < level.things.Count; i++)
				{
					JKThing thing = level.things[i];
					// The thing's name is written twice, as its template and as its name; a thing
					// with no sector gets sector -1.
					string line = i.ToString(inv) + ":\t" + thing.name + "\t" + thing.name
						+ "\t" + F(thing.pos.x) + "\t" + F(thing.pos.y) + "\t" + F(thing.pos.z)
						+ "\t" + F(thing.orient.pitch) + "\t" + F(thing.orient.yaw) + "\t" + F(thing.orient.roll)
						+ "\t" + (thing.sec == null ? -1 : thing.sec.num).ToString(inv);
					foreach (TemplateValue val in thing.vals)
						line += "\t" + val.name + "=" + val.AsString;
					W(line);
				}
				W("end");
				W("");
			}

			/// <summary>
			/// Resource names by kind, each once (case ignored), in first-use order.
			/// </summary>
			class ResourceSet
			{
				public readonly List<string> sounds = new List<string>();
				public readonly List<string> materials = new List<string>();
				public readonly List<string> aiclass = new List<string>();
				public readonly List<string> models = new List<string>();
				public readonly List<string> sprites = new List<string>();
				public readonly List<string> keyframes = new List<string>();
				public readonly List<string> animclass = new List<string>();
				public readonly List<string> soundclass = new List<string>();
				public readonly List<string> cogscripts = new List<string>();

				public IEnumerable<List<string>> All
				{
					get { return new[] { sounds, materials, aiclass, models, sprites, keyframes, animclass, soundclass, cogscripts }; }
				}

				public void Add(List<string> list, string name)
				{
					// "none", "-1" and empty names mean no resource and are never listed.
					if (string.IsNullOrEmpty(name) || name.Equals("none", StringComparison.InvariantCultureIgnoreCase)
						|| name == "-1")
						return;
					// A linear, case-insensitive search, so the list keeps the first spelling of
					// each name.
					foreach (string s in list)
						if (s.Equals(name, StringComparison.InvariantCultureIgnoreCase))
							return;
					list.Add(name);
				}

				public void AddTemplateValue(TemplateValue val)
				{
					string s = val.AsString;
					switch (val.adjType)
					{
						case AdjType.MAT: Add(materials, s); break;
						case AdjType.COG: Add(cogscripts, s); break;
						case AdjType.SND: Add(soundclass, s); break;
						case AdjType.PUP: Add(animclass, s); break;
						case AdjType.SPR: Add(sprites, s); break;
						case AdjType.Model: Add(models, s); break;
						case AdjType.AI: Add(aiclass, s); break;
					}
				}

				public void AddCogValue(COGValue val)
				{
					string s = val.AsString;
					switch (val.cogType)
					{
						case COGType.AI: Add(aiclass, s); break;
						case COGType.KEY: Add(keyframes, s); break;
						case COGType.MAT: Add(materials, s); break;
						case COGType.Model: Add(models, s); break;
						// Value types not listed in either switch, such as Sector or Int, add
						// nothing.
						case COGType.Wav: Add(sounds, s); break;
					}
				}
			}
		}
	}
}
