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
		readonly List<JKTemplate> previousTemplates = new List<JKTemplate>(Templates.All);
		readonly string dir = TestData.NewTempDir();

		const string DoorCog =
			"# door\n" +
			"symbols\n" +
			"message startup\n" +
			"thing door\n" +
			"surface surf\n" +
			"flex speed=1.0\n" +
			"sector room\n" +
			"int count=0 local\n" +
			"end\n" +
			"code\n" +
			"startup:\n" +
			"	return;\n" +
			"end\n";

		public EditorModelTests()
		{
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			GlobalVars.ProjectDir = dir;
			GlobalVars.LevelOverride = null;
			Templates.Clear();
			Templates.AddFromString("_actor none type=actor model3d=ky.3do soundclass=ky.snd puppet=ky.pup");
			Templates.AddFromString("walkplayer _actor type=player explode=+boom");
			Templates.AddFromString("+boom none type=explosion");
			Templates.AddFromString("crate none type=cog model3d=crate.3do");
			TestData.WriteFile(dir, "door.cog", Encoding.ASCII.GetBytes(DoorCog));
		}

		public void Dispose()
		{
			Templates.All.Clear();
			Templates.All.AddRange(previousTemplates);
			GlobalVars.ProjectDir = previousProjectDir;
			GlobalVars.LevelOverride = previousOverride;
			Thread.CurrentThread.CurrentCulture = previousCulture;
			try
			{
				Directory.Delete(dir, true);
			}
			catch (IOException)
			{
			}
		}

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
			double[,] corners = { { -1, 1, 0 }, { -1, -1, 0 }, { 1, -1, 0 }, { 1, 1, 0 }, { -1, 1, 1 }, { 1, 1, 1 }, { 1, -1, 1 }, { -1, -1, 1 } };
			for (int i = 0; i < 8; i++)
				sec.NewVertex(corners[i, 0] + dx, corners[i, 1], corners[i, 2]);
			foreach (int[] f in BoxFaces)
			{
				JKSurface s = sec.NewSurface();
				sec.surfaces.Add(s);
				s.AddVertices(sec.GetVertices(f));
			}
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
			a.surfaces[2].adjoin = b.surfaces[4];
			b.surfaces[4].adjoin = a.surfaces[2];
			a.surfaces[2].material = "";
			b.surfaces[4].material = "";
			b.surfaces[1].material = "ceil.mat";
			b.surfaces[3].texvertices[1].intensity = 0.25;
			b.surfaces[3].texvertices[2].v = new Vec2(16, 32);
			b.colormap = "other.cmp";
			b.sound = "wind.wav";
			b.snd_vol = 0.5;
			b.layer = 1;
			b.flags = (Sector.Flag)0x4;

			JKThing player = level.NewThing();
			level.things.Add(player);
			player.name = "walkplayer";
			player.pos = new Vec3(0, 0, 0.1);
			player.orient = new Orient(0, 90, 0);
			player.sec = a;
			JKThing crate = level.NewThing();
			level.things.Add(crate);
			crate.name = "crate";
			crate.pos = new Vec3(2, 0.5, 0.5);
			crate.sec = b;
			crate.layer = 1;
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
			cog.vals.Add(CogValue("door", COGType.Thing, VType.Pointer, v => v.obj = crate));
			cog.vals.Add(CogValue("surf", COGType.Surface, VType.Pointer, v => v.obj = b.surfaces[3]));
			cog.vals.Add(CogValue("speed", COGType.Double, VType.Double, v => v.doubleval = 2.5));
			cog.vals.Add(CogValue("room", COGType.Sector, VType.Pointer, v => v.obj = b));
			level.coggroups.Add(new CogGroup("doors"));

			level.SetDefaultHeader();
			level.header.gravity = 3.5;
			level.masterCMP = "master.cmp";
			level.AddMissingLayers();
			JKModel.HNode node = level.New3DONode();
			node.nodename = "root";
			node.pos = new Vec3(1, 2, 3);
			level.hnodes.Add(node);
			return level;
		}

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
				for (int v = 0; v < x.vertices.Count; v++)
					Near(x.vertices[v].v, y.vertices[v].v);
				for (int s = 0; s < x.surfaces.Count; s++)
				{
					JKSurface p = x.surfaces[s], q = y.surfaces[s];
					Assert.Equal(p.vertices.Count, q.vertices.Count);
					for (int v = 0; v < p.vertices.Count; v++)
					{
						Assert.Same(y.vertices[p.vertices[v].num], q.vertices[v]);
						Near(new Vec3(p.texvertices[v].v.x, p.texvertices[v].v.y, p.texvertices[v].intensity),
							new Vec3(q.texvertices[v].v.x, q.texvertices[v].v.y, q.texvertices[v].intensity));
					}
					Assert.Equal(p.adjoin == null, q.adjoin == null);
					if (p.adjoin != null)
						Assert.Same(b.sectors[p.adjoin.sector.num].surfaces[p.adjoin.num], q.adjoin);
					Assert.Equal(p.material ?? "", q.material ?? "");
					Assert.Equal(p.surfaceFlags, q.surfaceFlags);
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
			level.AddLayer("Doors");
			string path = Path.Combine(dir, "t.jed");
			level.SaveToJED(path);

			JKLevel back = new JKLevel();
			back.LoadFromJED(path);
			back.JKLPostLoad();

			AssertSameLevel(level, back);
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
			Assert.Equal(File.ReadAllText(path), File.ReadAllText(again));
		}
	}
}
