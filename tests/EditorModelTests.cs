/*
 * These tests build a two-sector level with the editor's own New* methods, through MakeLevel and
 * AddBox. They save it as a JED project or a JKL level, load it back, and compare the two with
 * AssertSameLevel, or feed the JKL to the game's JKL loader. Other tests write a 3DO with JKModel
 * and read it with the game's Model, read a hand-built 3DS byte stream, and pack used resources
 * into GOBs. The rest cover template parent chains, renumbering after a sector is removed, and
 * packed selection numbers. The constructor swaps global editor state and writes door.cog into a
 * fresh temp project folder; Dispose restores the state and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Valvilio.NED;
using Xunit;

namespace Valvilio.Tests
{
	/// <summary>
	/// The editor's level model (JKLevel and its parts, JKModel, UsedListMatrix): built through
	/// its own New* methods, saved and loaded as the editor's File menu does, and read by the
	/// game's own loaders.
	/// </summary>
	public class EditorModelTests : IDisposable
	{
		readonly CultureInfo previousCulture = Thread.CurrentThread.CurrentCulture;
		readonly string previousProjectDir = GlobalVars.ProjectDir;
		readonly JKLevel previousOverride = GlobalVars.LevelOverride;
		/// <summary>
		/// Copies are taken because the constructor clears Templates, and Dispose refills these
		/// same lists in place.
		/// </summary>
		readonly List<JKTemplate> previousTemplates = new List<JKTemplate>(Templates.All);
		readonly List<Template> previousGameTemplates = new List<Template>(JK.Templates);
		readonly string dir = TestData.NewTempDir();

		/// <summary>
		/// The thing, surface, flex and sector symbols receive the values MakeLevel sets. The local
		/// material and sound are resources the mod GOB test expects door.cog to bring in.
		/// </summary>
		const string DoorCog =
			"# door\n" +
			"symbols\n" +
			"message startup\n" +
			"thing door\n" +
			"surface surf\n" +
			"flex speed=1.0\n" +
			"sector room\n" +
			"int count=0 local\n" +
			"material doormat=door.mat local\n" +
			"sound creak=creak.wav local\n" +
			"end\n" +
			"code\n" +
			"startup:\n" +
			"	return;\n" +
			"end\n";

		public EditorModelTests()
		{
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			// Resource files written by these tests go into this folder, which is where the GOB
			// tests find them.
			GlobalVars.ProjectDir = dir;
			GlobalVars.LevelOverride = null;
			Templates.Clear();
			// Each line gives a name, a parent ("none" or a template name) and key=value pairs.
			// tplayer inherits from _tactor, and its explode value names +tboom.
			Templates.AddFromString("_tactor none type=actor model3d=ky.3do soundclass=ky.snd puppet=ky.pup");
			Templates.AddFromString("tplayer _tactor type=player explode=+tboom");
			Templates.AddFromString("+tboom none type=explosion");
			Templates.AddFromString("tcrate none type=cog model3d=crate.3do");
			TestData.WriteFile(dir, "door.cog", Encoding.ASCII.GetBytes(DoorCog));
		}

		/// <summary>
		/// The resources the templates name, in the project folder, each holding its own name
		/// (the models, sound class and puppet in the forms their readers take).
		/// </summary>
		void WriteTemplateResources()
		{
			// ky.3do is placed under 3do/ while crate.3do sits at the project root. Both still
			// land in the GOB's 3do folder.
			TestData.WriteFile(dir, "3do/ky.3do", Encoding.ASCII.GetBytes("SECTION: MODELRESOURCE\nMATERIALS 1\n0: ky.mat\n"));
			TestData.WriteFile(dir, "crate.3do", Encoding.ASCII.GetBytes("SECTION: MODELRESOURCE\nMATERIALS 0\n"));
			// The sound class line names ky_step.wav and the puppet names ky_stand.key, so packing
			// follows these files one level further.
			TestData.WriteFile(dir, "ky.snd", Encoding.ASCII.GetBytes("# sounds\nstep ky_step.wav 0x0 1 4 1\n"));
			TestData.WriteFile(dir, "ky.pup", Encoding.ASCII.GetBytes("# puppet\nmode 0\n\tstand\tky_stand.key 0x0 1 1\nend\n"));
			// Each file holds its own name, so a packed copy can be checked by its content.
			foreach (string f in new[] { "mat/ky.mat", "ky_step.wav", "ky_stand.key" })
				TestData.WriteFile(dir, f, Encoding.ASCII.GetBytes(Path.GetFileName(f)));
		}

		public void Dispose()
		{
			Templates.All.Clear();
			Templates.All.AddRange(previousTemplates);
			// The game's loader adds the level's templates to JK.Templates.
			JK.Templates.Clear();
			JK.Templates.AddRange(previousGameTemplates);
			GlobalVars.ProjectDir = previousProjectDir;
			GlobalVars.LevelOverride = previousOverride;
			Thread.CurrentThread.CurrentCulture = previousCulture;
			try
			{
				// An IOException while deleting leaves the folder behind without failing the test.
				Directory.Delete(dir, true);
			}
			catch (IOException)
			{
			}
		}

		/// <summary>
		/// These are indexes into AddBox's eight corners. Face 0 lies at z=0 and face 1 at z=1.
		/// Face 2 is at x=+1, face 3 at y=-1, face 4 at x=-1 and face 5 at y=+1.
		/// </summary>
		static readonly int[][] BoxFaces =
		{
			new[] { 0, 1, 2, 3 }, new[] { 4, 5, 6, 7 }, new[] { 2, 6, 5, 3 },
			new[] { 1, 7, 6, 2 }, new[] { 0, 4, 7, 1 }, new[] { 3, 5, 4, 0 },
		};

		/// <summary>
		/// A 2x2x1 box sector at x offset dx, its six surfaces in BoxFaces order (2: the +x wall,
		/// 4: the -x wall).
		/// </summary>
		static JKSector AddBox(JKLevel level, double dx)
		{
			JKSector sec = level.NewSector();
			level.sectors.Add(sec);
			// The corners span x and y from -1 to 1 and z from 0 to 1. With dx = 2, a second box's
			// x=-1 face lies on the first box's x=+1 face, which is what lets MakeLevel adjoin
			// them.
			double[,] corners = { { -1, 1, 0 }, { -1, -1, 0 }, { 1, -1, 0 }, { 1, 1, 0 }, { -1, 1, 1 }, { 1, 1, 1 }, { 1, -1, 1 }, { -1, -1, 1 } };
			for (int i = 0; i < 8; i++)
				sec.NewVertex(corners[i, 0] + dx, corners[i, 1], corners[i, 2]);
			foreach (int[] f in BoxFaces)
			{
				JKSurface s = sec.NewSurface();
				sec.surfaces.Add(s);
				s.AddVertices(sec.GetVertices(f));
			}
			// Recalculation waits until every surface has its vertices.
			foreach (JKSurface s in sec.surfaces)
				s.RecalcAll();
			sec.Renumber();
			return sec;
		}

		/// <summary>
		/// Two box sectors joined through sector 0's +x wall and sector 1's -x wall, two things, a
		/// light on layer 1, a door cog with thing, surface, number and sector values.
		/// </summary>
		static JKLevel MakeLevel()
		{
			JKLevel level = new JKLevel();
			level.Clear();
			JKSector a = AddBox(level, 0);
			JKSector b = AddBox(level, 2);
			a.surfaces[0].surfaceFlags |= Surface.Flag.Floor;
			// The adjoin is set from both sides. The adjoined walls get an empty material, which
			// AssertSameLevel treats the same as null.
			a.surfaces[2].adjoin = b.surfaces[4];
			b.surfaces[4].adjoin = a.surfaces[2];
			a.surfaces[2].material = "";
			b.surfaces[4].material = "";
			b.surfaces[1].material = "ceil.mat";
			// The game loader reads this value back as intensity 2 of global surface 9 (6 + 3).
			b.surfaces[3].texvertices[1].intensity = 0.25;
			b.surfaces[3].texvertices[2].v = new Vec2(16, 32);
			b.colormap = "other.cmp";
			b.sound = "wind.wav";
			b.snd_vol = 0.5;
			b.layer = 1;
			b.flags = (Sector.Flag)0x4;
			b.ambient = 2;
			b.extra = 0.5;
			b.tint = new Color4(0.25, 0.5, 0.75);
			b.surfaces[4].adjoinFlags = Adjoin.Flag.RenderPastAdjoin | Adjoin.Flag.ImpassibleForAI;
			b.surfaces[5].faceFlags = Surface.FaceFlag.TwoSided;
			b.surfaces[5].extraLight = 0.75;
			b.surfaces[5].light = Surface.LightModeType.Diffuse;

			JKThing player = level.NewThing();
			level.things.Add(player);
			player.name = "tplayer";
			player.pos = new Vec3(0, 0, 0.1);
			player.orient = new Orient(0, 90, 0);
			player.sec = a;
			JKThing crate = level.NewThing();
			level.things.Add(crate);
			crate.name = "tcrate";
			crate.pos = new Vec3(2, 0.5, 0.5);
			crate.sec = b;
			crate.layer = 1;
			// The frame text matches the crate's position and is compared as text after a reload.
			crate.AddValue("frame", "(2.000000/0.500000/0.500000:0.000000/0.000000/0.000000)");

			JedLight light = level.NewLight();
			level.lights.Add(light);
			light.Pos = new Vec3(2, 0, 0.5);
			light.layer = 1;
			light.intensity = 3;
			light.range = 4;

			JKCOG cog = new JKCOG();
			cog.name = "door.cog";
			level.cogs.Add(cog);
			// Each value points at a level object. After a reload, AssertSameLevel checks that
			// they resolve to the matching loaded objects: things[1], sectors[1].surfaces[3] and
			// sectors[1].
			cog.vals.Add(CogValue("door", COGType.Thing, VType.Pointer, v => v.obj = crate));
			cog.vals.Add(CogValue("surf", COGType.Surface, VType.Pointer, v => v.obj = b.surfaces[3]));
			cog.vals.Add(CogValue("speed", COGType.Double, VType.Double, v => v.doubleval = 2.5));
			cog.vals.Add(CogValue("room", COGType.Sector, VType.Pointer, v => v.obj = b));
			level.coggroups.Add(new CogGroup("doors"));

			level.SetDefaultHeader();
			level.header.gravity = 3.5;
			level.masterCMP = "master.cmp";
			// Layer 1 is used by sector b, the crate and the light. Afterwards AddLayer hands out
			// 2 as the next new number, so layers 0 and 1 exist.
			level.AddMissingLayers();
			// Only the JED round trip checks this hierarchy node.
			JKModel.HNode node = level.New3DONode();
			node.nodename = "root";
			node.pos = new Vec3(1, 2, 3);
			level.hnodes.Add(node);
			return level;
		}

		/// <summary>
		/// The callback sets whichever value field matches vType, pointer or double.
		/// </summary>
		static COGValue CogValue(string name, COGType type, VType vType, Action<COGValue> set)
		{
			COGValue v = new COGValue();
			v.name = name;
			v.cogType = type;
			v.vType = vType;
			set(v);
			return v;
		}

		static void Near(Vec3 expected, Vec3 actual)
		{
			// Points match when the length of their difference is under 1e-5.
			Assert.True((expected - actual).Magnitude < 1e-5, expected + " != " + actual);
		}

		/// <summary>
		/// What both formats keep: geometry, surface modes and texturing, adjoins, sector values,
		/// things, header and cog values.
		/// </summary>
		static void AssertSameLevel(JKLevel a, JKLevel b)
		{
			Assert.Equal(a.sectors.Count, b.sectors.Count);
			for (int i = 0; i < a.sectors.Count; i++)
			{
				JKSector x = a.sectors[i], y = b.sectors[i];
				Assert.Equal(x.vertices.Count, y.vertices.Count);
				Assert.Equal(x.surfaces.Count, y.surfaces.Count);
				Assert.Equal(x.colormap, y.colormap, StringComparer.InvariantCultureIgnoreCase);
				Assert.Equal(x.sound, y.sound);
				Assert.Equal(x.snd_vol, y.snd_vol, 6);
				Assert.Equal(x.flags, y.flags);
				Assert.Equal(new[] { x.ambient, x.extra, x.tint.r, x.tint.g, x.tint.b }, new[] { y.ambient, y.extra, y.tint.r, y.tint.g, y.tint.b });
				for (int v = 0; v < x.vertices.Count; v++)
					Near(x.vertices[v].v, y.vertices[v].v);
				for (int s = 0; s < x.surfaces.Count; s++)
				{
					JKSurface p = x.surfaces[s], q = y.surfaces[s];
					Assert.Equal(p.vertices.Count, q.vertices.Count);
					for (int v = 0; v < p.vertices.Count; v++)
					{
						// The loaded surface must use the same object as the loaded sector's
						// vertex with the original's number, not a separate copy.
						Assert.Same(y.vertices[p.vertices[v].num], q.vertices[v]);
						// u, v and intensity are packed into a Vec3 so that one tolerance check
						// covers all three.
						Near(new Vec3(p.texvertices[v].v.x, p.texvertices[v].v.y, p.texvertices[v].intensity),
							new Vec3(q.texvertices[v].v.x, q.texvertices[v].v.y, q.texvertices[v].intensity));
					}
					Assert.Equal(p.adjoin == null, q.adjoin == null);
					if (p.adjoin != null)
						Assert.Same(b.sectors[p.adjoin.sector.num].surfaces[p.adjoin.num], q.adjoin);
					Assert.Equal(p.material ?? "", q.material ?? "");
					Assert.Equal(p.surfaceFlags, q.surfaceFlags);
					Assert.Equal(p.faceFlags, q.faceFlags);
					Assert.Equal(p.extraLight, q.extraLight, 6);
					// Adjoin flags are compared only on adjoined surfaces.
					if (p.adjoin != null)
						Assert.Equal(p.adjoinFlags, q.adjoinFlags);
					Assert.Equal(p.geo, q.geo);
					Assert.Equal(p.light, q.light);
					Assert.Equal(p.tex, q.tex);
					Near(p.normal, q.normal);
				}
			}
			Assert.Equal(a.things.Count, b.things.Count);
			for (int i = 0; i < a.things.Count; i++)
			{
				Assert.Equal(a.things[i].name, b.things[i].name);
				Near(a.things[i].pos, b.things[i].pos);
				Assert.Equal(a.things[i].orient.yaw, b.things[i].orient.yaw, 5);
				Assert.Same(b.sectors[a.things[i].sec.num], b.things[i].sec);
				// Thing values are compared as name=value text, in order.
				Assert.Equal(a.things[i].vals.Select(v => v.name + "=" + v.AsString), b.things[i].vals.Select(v => v.name + "=" + v.AsString));
			}
			Assert.Equal(a.header.gravity, b.header.gravity, 6);
			Assert.Equal(a.GetMasterCMP(), b.GetMasterCMP());

			Assert.Single(b.cogs);
			COGValues vals = b.cogs[0].vals;
			Assert.Equal("door.cog", b.cogs[0].name);
			Assert.Same(b.things[1], vals[vals.IndexOfName("door")].obj);
			Assert.Same(b.sectors[1].surfaces[3], vals[vals.IndexOfName("surf")].obj);
			Assert.Same(b.sectors[1], vals[vals.IndexOfName("room")].obj);
			Assert.Equal(2.5, vals[vals.IndexOfName("speed")].doubleval);
		}

		[Fact]
		public void JedProjectRoundTripKeepsLevelLayersLightsAndHierarchy()
		{
			JKLevel level = MakeLevel();
			// A layer name already in the list gives its existing number 0 instead of adding a
			// third layer.
			Assert.Equal(2, level.AddLayer("Doors"));
			Assert.Equal(0, level.AddLayer("DEFAULT"));
			string path = Path.Combine(dir, "t.jed");
			level.SaveToJED(path);

			JKLevel back = new JKLevel();
			back.LoadFromJED(path);
			// Each load in these tests is followed by JKLPostLoad before any comparison.
			back.JKLPostLoad();

			AssertSameLevel(level, back);
			// Layers, lights, cog groups and hierarchy nodes are checked here on top of what
			// AssertSameLevel covers.
			Assert.Equal(level.layers, back.layers);
			Assert.Equal(1, back.sectors[1].layer);
			Assert.Equal(1, back.things[1].layer);
			JedLight light = Assert.Single(back.lights);
			Assert.Equal(1, light.layer);
			Assert.Equal(3, light.intensity);
			Assert.Equal(4, light.range);
			Near(new Vec3(2, 0, 0.5), light.Pos);
			Assert.Equal("doors", Assert.Single(back.coggroups).Name);
			JKModel.HNode node = Assert.Single(back.hnodes);
			Assert.Equal("root", node.nodename);
			Near(new Vec3(1, 2, 3), node.pos);
		}

		[Fact]
		public void JklRoundTripKeepsLevelAndWritesTheSameText()
		{
			JKLevel level = MakeLevel();
			string path = Path.Combine(dir, "t.jkl");
			level.SaveToJKL(path, false);

			JKLevel back = new JKLevel();
			back.LoadFromJKL(path);
			back.JKLPostLoad();

			AssertSameLevel(level, back);
			string again = Path.Combine(dir, "t2.jkl");
			back.SaveToJKL(again, false);
			// Saving the reloaded level must give exactly the same text as the first save.
			Assert.Equal(File.ReadAllText(path), File.ReadAllText(again));
		}

		[Fact]
		public void GameLoaderReadsTheEditorsJkl()
		{
			JKLevel level = MakeLevel();
			string path = Path.Combine(dir, "t.jkl");
			level.SaveToJKL(path, false);

			JKL game;
			using (FileStream s = File.OpenRead(path))
				game = new JKL("t.jkl", s, null, null, null);

			Assert.Equal(2, game.Sectors.Count);
			// 2 sectors × 6 surfaces gives 12 surfaces, and 2 × 8 corners gives 16 vertices.
			Assert.Equal(12, game.Surfaces.Count);
			Assert.Equal(16, game.Vertices.Count);
			Assert.Equal(3.5, game.Gravity, 6);
			Assert.Equal(2, game.Adjoins.Count);
			// Global surface numbers run sector by sector: 2 is sector 0's +x wall, and 6 + 4 is
			// sector 1's -x wall.
			Surface door = game.Surfaces[2], back = game.Surfaces[6 + 4];
			Assert.Same(game.Sectors[0], door.Sector);
			Assert.Same(game.Sectors[1], back.Sector);
			// Each adjoin names the other as its mirror.
			Assert.Equal(back.AdjoinId, game.Adjoins[door.AdjoinId].MirrorAdjoinId);
			Assert.Equal(door.AdjoinId, game.Adjoins[back.AdjoinId].MirrorAdjoinId);
			Assert.Equal(0, game.Adjoins[door.AdjoinId].SectorId);
			Assert.Equal(1, game.Adjoins[back.AdjoinId].SectorId);
			Assert.Equal(-1, game.Surfaces[0].AdjoinId);
			Assert.Equal("master.cmp", game.ColormapNames[0]);
			// MakeLevel never set sector 0's colormap.
			Assert.Equal("dflt.cmp", game.Sectors[0].ColormapName);
			Assert.Equal("other.cmp", game.Sectors[1].ColormapName);
			Assert.Equal("wind.wav", game.Sectors[1].SoundName);
			// Global surface 7 is sector 1's face 1, the z=1 face given ceil.mat.
			Assert.Equal("ceil.mat", game.MaterialNames[game.Surfaces[7].TextureId]);
			// the level text lists a surface's vertices the other way round: editor vertex 1 of 4 is 2
			Assert.Equal(0.25, game.Surfaces[9].Intensities[2].Light, 6);
			// The normal of the x=+1 wall points back into its own sector.
			Near(new Vec3(-1, 0, 0), game.Surfaces[2].Normal);
			Assert.Equal(2, game.Things.Length);
			Assert.Same(game.Sectors[1], game.Things[1].Sector);
			Assert.Equal("tcrate", game.Things[1].Template.Name);
			Near(new Vec3(2, 0.5, 0.5), game.Things[1].Position);
			Assert.Single(game.COGs);
		}

		/// <summary>
		/// A wall extruded in the editor is an opening the game lets things through; unadjoined, it
		/// stops them again.
		/// </summary>
		[Fact]
		public void ExtrudedOpeningIsPassableInTheGameAndAWallAgainWhenUnadjoined()
		{
			JKLevel level = new JKLevel();
			level.Clear();
			JKSurface wall = AddBox(level, 0).surfaces[2];
			level.SetDefaultHeader();
			string path = Path.Combine(dir, "t.jkl");
			// This helper saves the level, loads the JKL with the game loader and returns global
			// surface 2, which is the wall being changed.
			Func<Surface> saved = () =>
			{
				level.SaveToJKL(path, false);
				using (FileStream s = File.OpenRead(path))
					return new JKL("t.jkl", s, null, null, null).Surfaces[2];
			};
			// After extrusion the wall is an adjoin that is neither impassible nor rendered.
			Utils.ExtrudeSurface(wall, 1);
			Surface opening = saved();
			Assert.True(opening.AdjoinId >= 0);
			Assert.Equal(0u, (uint)(opening.Flags & Surface.Flag.Impassible));
			Assert.Equal(Surface.GeoModeType.NotRendered, opening.GeoMode);
			// Unadjoin reports true, and the next save makes the wall impassible and textured
			// again.
			Assert.True(Utils.Unadjoin(wall));
			Surface again = saved();
			Assert.Equal(-1, again.AdjoinId);
			Assert.Equal(Surface.Flag.Impassible, again.Flags & Surface.Flag.Impassible);
			Assert.Equal(Surface.GeoModeType.Textured, again.GeoMode);
		}

		[Fact]
		public void SavedModelLoadsInTheGamesModelAndBack()
		{
			JKModel model = new JKModel();
			model.mats.Add("wall.mat");
			Vec3[] pts = { new Vec3(0, 0, 0), new Vec3(1, 0, 0), new Vec3(1, 1, 0), new Vec3(0, 1, 0) };
			foreach (string name in new[] { "box", "lid" })
			{
				JKModel.Mesh mesh = new JKModel.Mesh();
				mesh.name = name;
				model.meshes.Add(mesh);
				JKModel.Face f = new JKModel.Face();
				// The box face gets four vertices and the lid face three.
				for (int i = 0; i < (name == "box" ? 4 : 3); i++)
				{
					// The mesh's AddVertex returns the vertex's index in the mesh, and the face's
					// AddVertex returns its position in the face. Texture coordinates are (i×10,
					// i×5), so face vertex 2 gets (20, 10).
					int n = f.AddVertex(mesh.vertices[mesh.AddVertex(pts[i])]);
					f.texvertices[n].v = new Vec2(i * 10, i * 5);
				}
				mesh.faces.Add(f);
			}
			// Adding a point the mesh already holds gives back its existing index, so mesh 0 keeps
			// four vertices.
			Assert.Equal(0, model.meshes[0].AddVertex(pts[0]));
			string[] names = { "$$DUMMY", "box", "lid", "spare" };
			// $$DUMMY is the root; box and spare are its children, and lid is box's child. Only
			// nodes 1 and 2 carry meshes, 0 and 1.
			int[] parents = { -1, 0, 1, 0 };
			for (int i = 0; i < names.Length; i++)
			{
				JKModel.HNode node = new JKModel.HNode();
				node.nodename = names[i];
				node.nmesh = i == 1 || i == 2 ? i - 1 : -1;
				node.parent = parents[i];
				model.hnodes.Add(node);
			}
			model.hnodes[2].pos = new Vec3(0, 0, 2);
			string path = Path.Combine(dir, "t.3do");
			model.SaveTo3DO(path);

			Model game;
			using (FileStream s = File.OpenRead(path))
				game = new Model("t.3do", s);
			Assert.Equal(new[] { "wall.mat" }, game.MaterialNames);
			Assert.Equal(new[] { "box", "lid" }, game.Geosets[0].Meshes.Select(m => m.Name));
			Model.Mesh.Face face = Assert.Single(game.Geosets[0].Meshes[0].Faces);
			Assert.Equal(4, face.Vertices.Length);
			Near(pts[2], face.Vertices[2].v);
			Assert.Equal(new Vec2(20, 10), face.Vertices[2].tv);
			Assert.Equal(names, game.Nodes.Select(n => n.Name));
			Assert.Equal(parents, game.Nodes.Select(n => n.ParentIndex));
			// Derived from the parents: node 0's first child is 1 and node 1's is 2. Box's next
			// sibling is spare (3), and the root has two children.
			Assert.Equal(new[] { 1, 2, -1, -1 }, game.Nodes.Select(n => n.ChildIndex));
			Assert.Equal(new[] { -1, 3, -1, -1 }, game.Nodes.Select(n => n.SiblingIndex));
			Assert.Equal(new[] { 2, 1, 0, 0 }, game.Nodes.Select(n => n.NumChildren));
			Assert.Equal(new[] { -1, 0, 1, -1 }, game.Nodes.Select(n => n.MeshIndex));
			Near(new Vec3(0, 0, 2), game.Nodes[2].Position);

			JKModel back = new JKModel(path);
			Assert.Equal(2, back.meshes.Count);
			Assert.Equal(4, back.meshes[0].vertices.Count);
			JKModel.Face bf = (JKModel.Face)Assert.Single(back.meshes[0].faces);
			Assert.Equal("wall.mat", back.GetMat(bf.imat));
			Assert.Same(back.meshes[0].vertices[2], bf.vertices[2]);
			Assert.Equal(new Vec2(20, 10), bf.texvertices[2].v);
			Assert.Equal(names, back.hnodes.Select(n => n.nodename));
			Near(new Vec3(0, 0, 2), back.hnodes[2].pos);
			Assert.Equal(1, back.hnodes[2].parent);
			// Loading a file that does not exist gives null.
			Assert.Null(JKModel.Load3DO(Path.Combine(dir, "missing.3do")));
		}

		/// <summary>
		/// A 3DS scene with a light at the origin before a mesh object loads to its end: the
		/// light's position is not taken for a subchunk header.
		/// </summary>
		[Fact]
		public void Autodesk3DSReadsTheMeshAfterALightAtTheOrigin()
		{
			// Each chunk is a 2-byte id, then a 4-byte length counting the 6-byte header, then its
			// body.
			Func<ushort, byte[], byte[]> chunk = (id, body) => BitConverter.GetBytes(id).Concat(BitConverter.GetBytes(6 + body.Length)).Concat(body).ToArray();
			byte[] verts = chunk(0x4110, BitConverter.GetBytes((ushort)1).Concat(new[] { 1f, 2f, 3f }.SelectMany(BitConverter.GetBytes)).ToArray());
			// The lamp object holds a light whose 12 zero bytes are its position at the origin,
			// and it comes before the box object.
			byte[] lamp = chunk(0x4000, Encoding.ASCII.GetBytes("lamp\0").Concat(chunk(0x4600, new byte[12])).ToArray());
			byte[] box = chunk(0x4000, Encoding.ASCII.GetBytes("box\0").Concat(chunk(0x4100, verts)).ToArray());
			byte[] file = chunk(0x4D4D, chunk(0x3D3D, lamp.Concat(box).ToArray()));
			Autodesk3DS scene = null;
			// Loading runs as a task with a 5-second limit, so a reader that never finishes fails
			// the test instead of hanging it.
			Assert.True(System.Threading.Tasks.Task.Run(() => scene = new Autodesk3DS("lamp.3ds", new MemoryStream(file))).Wait(5000), "load did not finish");
			Assert.Equal(new[] { "lamp", "box" }, scene.EditorObjects.Select(o => o.Name));
			Assert.Single(scene.EditorObjects[1].TriMeshes[0].Vertices);
		}
	
		[Fact]
		public void ModGobHoldsTheLevelAndEveryResourceItUses()
		{
			WriteTemplateResources();
			foreach (string f in new[] { "dflt.mat", "ceil.mat", "door.mat", "creak.wav", "wind.wav", "master.cmp", "dflt.cmp", "other.cmp" })
				TestData.WriteFile(dir, f, Encoding.ASCII.GetBytes(f));
			JKLevel level = MakeLevel();

			// As Tools > Generate mod GOB does it.
			var ulm = new JKLevel.ClassSaveToJKL.UsedListMatrix(true);
			ulm.staticJKLPath = Path.Combine(dir, "level.jkl");
			using (StreamWriter writer = File.CreateText(ulm.staticJKLPath))
				new JKLevel.ClassSaveToJKL(level, writer).Save(false, true, ulm);
			ulm.Finish(true);
			string gobPath = Path.Combine(dir, "mod.gob");
			ulm.SaveGOB(gobPath);

			// Parents come before their children, and +tboom follows tplayer because tplayer's
			// explode value names it.
			Assert.Equal(new[] { "_tactor", "tplayer", "+tboom", "tcrate" }, ulm.templates);
			using (GOB gob = new GOB(false, gobPath))
			{
				// Besides the level's own materials, colormaps and sound, the list includes each
				// template's model, sound class and puppet. It also includes what those name in
				// turn (ky.mat, ky_step.wav, ky_stand.key) and door.cog's local material and
				// sound.
				string[] expected =
				{
					@"jkl\static.jkl", @"mat\dflt.mat", @"mat\ceil.mat", @"misc\cmp\master.cmp", @"misc\cmp\dflt.cmp", @"misc\cmp\other.cmp",
					@"3do\ky.3do", @"3do\crate.3do", @"misc\snd\ky.snd", @"misc\pup\ky.pup", @"cog\door.cog", @"sound\wind.wav",
					@"mat\ky.mat", @"sound\ky_step.wav", @"3do\key\ky_stand.key", @"mat\door.mat", @"sound\creak.wav",
				};
				// Both lists are sorted, so only membership counts, not order.
				Assert.Equal(expected.OrderBy(n => n), gob.OrderBy(n => n));
				Assert.Equal(File.ReadAllBytes(ulm.staticJKLPath), gob[@"jkl\static.jkl"].ToArray());
				Assert.Equal("ky_stand.key", Encoding.ASCII.GetString(gob[@"3do\key\ky_stand.key"].ToArray()));
			}
		}

		[Fact]
		public void TemplateExportGobCarriesItsChainInAStaticJkl()
		{
			WriteTemplateResources();

			// As the template picker's Export does it.
			var ulm = Templates.Get(Templates.IndexOfName("tplayer")).BuildUsedListMatrix(true);
			string gobPath = Path.Combine(dir, "tpl.gob");
			ulm.SaveGOB(gobPath);

			using (GOB gob = new GOB(false, gobPath))
			{
				Assert.Equal(new[] { @"jkl\static.jkl", @"3do\ky.3do", @"misc\snd\ky.snd", @"misc\pup\ky.pup", @"mat\ky.mat", @"sound\ky_step.wav", @"3do\key\ky_stand.key" }.OrderBy(n => n),
					gob.OrderBy(n => n));
				// Loading the packed level adds its templates to JK.Templates, which is where the
				// lookups below find them.
				JKL level = new JKL("static.jkl", gob[@"jkl\static.jkl"], null, null, null);
				Template player = JK.GetTemplate("tplayer");
				Assert.Equal("_tactor", player.Parent.Name);
				Assert.NotNull(JK.GetTemplate("+tboom"));
			}
		}

		[Fact]
		public void TemplateChainStopsAtAParentLoop()
		{
			Templates.AddFromString("tloop tloop2");
			int i = Templates.AddFromString("tloop2 tloop");
			// tloop and tloop2 name each other as parents, yet the chain lists each one only once.
			Assert.Equal(new[] { "tloop2", "tloop" }, Templates.Get(i).TemplateChain.Select(t => t.Name));
		}
	
		[Fact]
		public void SavingAfterASectorIsDeletedRenumbersEveryReference()
		{
			// Both save formats must give the same result.
			foreach (bool jed in new[] { false, true })
			{
				JKLevel level = MakeLevel();
				// What deleting sector 0 leaves: its thing and the adjoin into it gone, numbers stale.
				JKSector b = level.sectors[1];
				level.sectors.RemoveAt(0);
				level.things.RemoveAt(0);
				b.surfaces[4].adjoin = null;
				// The removed items leave b with its old number 1. Lookups by position already see
				// b as sector 0, and global surface 6 no longer exists.
				Assert.Equal(1, b.num);
				Assert.Equal(3, level.GetGlobalSFN(0, 3));
				Assert.Same(b.surfaces[3], level.GetSurfaceN(3));
				Assert.Null(level.GetSurfaceN(6));
				Assert.Equal(-1, level.GetGlobalSFN(1, 0));

				string path = Path.Combine(dir, jed ? "t.jed" : "t.jkl");
				JKLevel back = new JKLevel();
				if (jed)
				{
					level.SaveToJED(path);
					back.LoadFromJED(path);
				}
				else
				{
					level.SaveToJKL(path, false);
					back.LoadFromJKL(path);
				}
				back.JKLPostLoad();
				// Saving renumbered the level's own objects, not just the written file.
				Assert.Equal(0, b.num);
				JKSector sec = Assert.Single(back.sectors);
				Assert.Equal("other.cmp", sec.colormap);
				Assert.Same(sec, Assert.Single(back.things).sec);
				Assert.All(sec.surfaces, s => Assert.Null(s.adjoin));
				COGValues vals = back.cogs[0].vals;
				// With the player gone, the crate is thing 0, and the cog values follow it and
				// sector b to their new numbers.
				Assert.Same(back.things[0], vals[vals.IndexOfName("door")].obj);
				Assert.Same(sec.surfaces[3], vals[vals.IndexOfName("surf")].obj);
				Assert.Same(sec, vals[vals.IndexOfName("room")].obj);
			}
		}

		[Fact]
		public void PackedSelectionNumbersRoundTripAndSortInLevelOrder()
		{
			// Deleting walks a sorted selection from its end, so each packed number must give
			// back its parts and sort in level order; frame -1 stands for the thing itself.
			AssertPacked(new[] { new[] { 32767, 65535 }, new[] { 1, 8 }, new[] { 0, 65535 }, new[] { 1, 7 }, new[] { 2, 0 } },
				new SFMultiSel(), (m, i) => ((SFMultiSel)m).AddSF(i[0], i[1]), (m, n) => { int a, b; ((SFMultiSel)m).GetSCSF(n, out a, out b); return new[] { a, b }; });
			AssertPacked(new[] { new[] { 32767, 65535 }, new[] { 1, 8 }, new[] { 0, 65535 }, new[] { 1, 7 }, new[] { 2, 0 } },
				new VXMultiSel(), (m, i) => ((VXMultiSel)m).AddVX(i[0], i[1]), (m, n) => { int a, b; ((VXMultiSel)m).GetSCVX(n, out a, out b); return new[] { a, b }; });
			AssertPacked(new[] { new[] { 8191, 2047, 127 }, new[] { 2, 0, 5 }, new[] { 1, 7, 0 }, new[] { 2, 0, 4 }, new[] { 0, 2047, 127 }, new[] { 2, 1, 0 } },
				new EDMultiSel(), (m, i) => ((EDMultiSel)m).AddED(i[0], i[1], i[2]), (m, n) => { int a, b, c; ((EDMultiSel)m).GetSCSFED(n, out a, out b, out c); return new[] { a, b, c }; });
			AssertPacked(new[] { new[] { 7, 0 }, new[] { 7, -1 }, new[] { 3, 12 }, new[] { 0, -1 }, new[] { 32767, 65534 } },
				new FRMultiSel(), (m, i) => ((FRMultiSel)m).AddFR(i[0], i[1]), (m, n) => { int a, b; ((FRMultiSel)m).GetTHFR(n, out a, out b); return new[] { a, b }; });
		}

		static void AssertPacked(int[][] items, MultiSel sel, Func<MultiSel, int[], int> add, Func<MultiSel, int, int[]> get)
		{
			foreach (int[] item in items)
				Assert.Equal(sel.Count, add(sel, item));
			// Adding an item that is already present returns its existing index with NBit set,
			// rather than a new entry.
			Assert.Equal(MultiSel.NBit | 1, add(sel, items[1]));
			sel.Sort();
			// The expected order compares parts left to right, so a thing's own entry with frame
			// -1 sorts before its frames.
			int[][] expected = items.OrderBy(i => i[0]).ThenBy(i => i[1]).ThenBy(i => i.Length > 2 ? i[2] : 0).ToArray();
			Assert.Equal(expected, Enumerable.Range(0, sel.Count).Select(n => get(sel, n)));
		}
	}
}
