/*
 * Tests the editor's geometry edits in NED.Utils and their undo, each on a fresh JKLevel built in
 * code from axis-aligned box sectors. AddBox builds the boxes. AssertClosed, AssertAdjoinsMatch
 * and Adjoins check the invariants that every edit must leave behind. Dump turns a whole level
 * into text, so the undo test can compare the level before and after with a single string
 * equality. The undo buffer is static and shared, so each test starts from an empty one; undo
 * records are opened with StartUndoRec and popped newest-first by ApplyUndo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Valvilio.NED;
using Xunit;

namespace Valvilio.Tests
{
	/// <summary>
	/// The editor's edits (NED.Utils) and their undo, on small levels of box sectors.
	/// </summary>
	public class EditorOpsTests
	{
		/// <summary>
		/// xUnit builds a new instance for every test, so this constructor runs before each one.
		/// </summary>
		public EditorOpsTests()
		{
			// Without this, records left by an earlier test would change Undo.Count, and an
			// ApplyUndo here could undo another test's level.
			Undo.ClearUndoBuffer();
		}

		/// <summary>
		/// Vertex indices into AddBox's corner table. Every quad lies in one face of the box.
		/// AssertClosed expects their winding to make each normal point into the box.
		/// </summary>
		static readonly int[][] BoxFaces =
		{
			new[] { 0, 1, 2, 3 }, new[] { 4, 5, 6, 7 }, new[] { 2, 6, 5, 3 },
			new[] { 1, 7, 6, 2 }, new[] { 0, 4, 7, 1 }, new[] { 3, 5, 4, 0 },
		};

		/// <summary>
		/// A box sector from (x0, y0, z0) to (x1, y1, z1), surfaces in BoxFaces order: 0 floor,
		/// 1 ceiling, 2 the +x wall, 3 the -y wall, 4 the -x wall, 5 the +y wall.
		/// </summary>
		static JKSector AddBox(JKLevel level, double x0, double y0, double z0, double x1, double y1, double z1)
		{
			// NewSector's result is added to level.sectors explicitly, just as the copy test does
			// with its new sectors.
			JKSector sec = level.NewSector();
			level.sectors.Add(sec);
			// The corner order is what BoxFaces indexes: for the box 0..2, 0..2, 0..1, corner 2 is
			// (2, 0, 0) and corner 5 is (2, 2, 1).
			double[,] c = { { x0, y1, z0 }, { x0, y0, z0 }, { x1, y0, z0 }, { x1, y1, z0 }, { x0, y1, z1 }, { x1, y1, z1 }, { x1, y0, z1 }, { x0, y0, z1 } };
			for (int i = 0; i < 8; i++)
				sec.NewVertex(c[i, 0], c[i, 1], c[i, 2]);
			foreach (int[] f in BoxFaces)
			{
				JKSurface s = sec.NewSurface();
				sec.surfaces.Add(s);
				// The surface takes the sector's vertices at the face's indices, in the face's
				// order.
				s.AddVertices(sec.GetVertices(f));
				s.NewRecalcAll();
			}
			// The tests compare num fields with list positions (a new sector is expected to have
			// num 2), so the sector and then the level are renumbered after each box.
			sec.Renumber();
			level.RenumSecs();
			return sec;
		}

		/// <summary>Every edge is walked the other way by exactly one other surface, and every surface faces the inside.</summary>
		static void AssertClosed(JKSector sec)
		{
			// This is the mean of the vertex positions. For a box it is the middle, for example
			// (1, 1, 0.5) for 0..2, 0..2, 0..1. The floor's normal (0, 0, 1) times c - (0, 2, 0) =
			// (1, -1, 0.5) gives 0.5 > 0, so the floor faces in.
			Vec3 c = sec.vertices.Aggregate(Vec3.Zero, (a, v) => a + v.v) / sec.vertices.Count;
			foreach (JKSurface s in sec.surfaces)
			{
				Assert.True(s.normal * (c - s.vertices[0].v) > 0, "surface " + s.num + " of sector " + sec.num + " faces out");
				for (int i = 0; i < s.vertices.Count; i++)
				{
					// For each edge a→b, count the edges of the other surfaces that run b→a,
					// matched by position rather than by vertex object. A count of 0 means a hole
					// or a flipped neighbour; 2 means overlapping surfaces.
					Vec3 a = s.vertices[i].v, b = s.vertices[s.NextVX(i)].v;
					int back = sec.surfaces.Where(o => o != s).Sum(o => Enumerable.Range(0, o.vertices.Count)
						.Count(j => o.vertices[j].v == b && o.vertices[o.NextVX(j)].v == a));
					Assert.True(back == 1, "edge " + a + " - " + b + " of sector " + sec.num + " is met " + back + " times");
				}
			}
		}

		/// <summary>Every adjoin is mutual, between mirror surfaces, and the surfaces' sector fields are right.</summary>
		static void AssertAdjoinsMatch(JKLevel level)
		{
			foreach (JKSector sec in level.sectors)
				foreach (JKSurface s in sec.surfaces)
				{
					// Each surface's back-reference must be the sector that lists it.
					Assert.Same(sec, s.sector);
					if (s.adjoin == null)
						continue;
					// An adjoin must point back at this surface, not just at some surface of the
					// other sector.
					Assert.Same(s, s.adjoin.adjoin);
					// This catches adjoins left pointing into a deleted or merged sector.
					Assert.Contains(s.adjoin.sector, level.sectors);
					Assert.True(Utils.IsMirror(s, s.adjoin));
				}
		}

		static int Adjoins(JKSector from, JKSector to)
		{
			// Counts the surfaces of from whose adjoin lies in to. After a merge, Adjoins(a, a)
			// would reveal a portal left inside the sector.
			return from.surfaces.Count(s => s.adjoin != null && s.adjoin.sector == to);
		}

		/// <summary>The level's geometry, values and references as text, to compare states.</summary>
		static string Dump(JKLevel level)
		{
			// Surfaces list their vertices as indices into their sector's vertex list. A change of
			// vertex order or sharing therefore shows up even when the positions match.
			StringBuilder sb = new StringBuilder();
			foreach (JKSector sec in level.sectors)
			{
				sb.AppendLine("sector " + sec.num + " " + sec.ambient + " " + sec.colormap);
				foreach (JKVertex v in sec.vertices)
					sb.AppendLine(" v " + v.num + " " + v.v);
				foreach (JKSurface s in sec.surfaces)
					sb.AppendLine(" s " + s.num + " " + s.material + " " + (s.adjoin == null ? "-" : s.adjoin.sector.num + "/" + s.adjoin.num) + " "
						+ string.Join(",", s.vertices.Select(v => sec.vertices.IndexOf((JKVertex)v))) + " "
						+ string.Join(",", s.texvertices.Select(t => t.v.x + ":" + t.v.y)));
			}
			foreach (JKThing th in level.things)
				sb.AppendLine("thing " + th.num + " " + th.pos + " " + (th.sec == null ? -1 : th.sec.num));
			return sb.ToString();
		}

		[Fact]
		public void CleaveSectorGivesTwoClosedAdjoinedSectorsAndMergeJoinsThemAgain()
		{
			JKLevel level = new JKLevel();
			JKSector a = AddBox(level, 0, 0, 0, 2, 2, 1);
			JKSector b = AddBox(level, 2, 0, 0, 4, 2, 1);
			// Adjoining first means the cut also crosses the wall a shares with b.
			Assert.True(Utils.AdjoinSectors(a, b));

			// y = 1 cuts a, and the wall it shares with b.
			Utils.CleaveSector(a, new Vec3(0, 2, 0), new Vec3(0, 1, 0));
			Assert.Equal(3, level.sectors.Count);
			JKSector c = level.sectors[2];
			Assert.Equal(2, c.num);
			Assert.All(a.vertices, v => Assert.True(v.v.y >= 1));
			Assert.All(c.vertices, v => Assert.True(v.v.y <= 1));
			foreach (JKSector sec in level.sectors)
				AssertClosed(sec);
			AssertAdjoinsMatch(level);
			Assert.Equal(1, Adjoins(a, c));
			Assert.Equal(1, Adjoins(a, b));
			Assert.Equal(1, Adjoins(c, b));
			// b's shared wall is split where the cut met it, so b gets 6 + 1 surfaces, one piece
			// facing each half.
			Assert.Equal(7, b.surfaces.Count);

			// A sector cannot be merged with itself.
			Assert.Null(Utils.MergeSectors(c, c));
			// The first argument survives; c is removed and the remaining sectors are renumbered
			// 0, 1.
			Assert.Same(a, Utils.MergeSectors(a, c));
			Assert.Equal(2, level.sectors.Count);
			Assert.Equal(new[] { 0, 1 }, level.sectors.Select(s => s.num));
			AssertClosed(a);
			AssertClosed(b);
			AssertAdjoinsMatch(level);
			// a keeps both pieces of its cut wall, so it meets b across two adjoins.
			Assert.Equal(2, Adjoins(a, b));
			Assert.Equal(0, Adjoins(a, a));
		}

		[Fact]
		public void CleaveAndMergeSurfacesAndDeleteVertexKeepTheSectorClosed()
		{
			JKLevel level = new JKLevel();
			JKSector a = AddBox(level, 0, 0, 0, 2, 2, 1);
			JKSurface floor = a.surfaces[0];
			// The plane x = 1 splits the floor. Two new vertices, at (1, 0, 0) and (1, 2, 0), give
			// 8 + 2 = 10. The x ≤ 1 piece becomes surface 6.
			Utils.CleaveSurface(floor, new Vec3(1, 0, 0), new Vec3(1, 0, 0));
			Assert.Equal(7, a.surfaces.Count);
			Assert.Equal(10, a.vertices.Count);
			AssertClosed(a);
			JKSurface piece = a.surfaces[6];
			Assert.All(piece.vertices, v => Assert.True(v.v.x <= 1));

			// Only neighbours across an edge in one plane merge.
			Assert.Null(Utils.MergeSurfaces(floor, a.surfaces[1]));
			// The merged surface keeps the first argument's identity, bringing the count back to
			// 6.
			Assert.Same(floor, Utils.MergeSurfaces(floor, piece));
			Assert.Equal(6, a.surfaces.Count);
			AssertClosed(a);

			// A box corner goes: its three walls lose it and a triangle closes the hole.
			int corner = a.FindVX(new Vec3(2, 2, 1));
			Assert.True(Utils.DeleteVertex(a, corner, false));
			// The closing triangle is appended as surface 6.
			Assert.Equal(7, a.surfaces.Count);
			Assert.Equal(3, a.surfaces[6].vertices.Count);
			AssertClosed(a);
			// A corner of a triangle stays.
			Assert.False(Utils.DeleteVertex(a, a.vertices.IndexOf((JKVertex)a.surfaces[6].vertices[0]), true));
		}

		[Fact]
		public void ExtrudeSurfaceAddsAClosedSectorAdjoinedToIt()
		{
			JKLevel level = new JKLevel();
			JKSector a = AddBox(level, 0, 0, 0, 2, 2, 1);
			JKSurface floor = a.surfaces[0];
			// Extruding the floor by 0.5 adds a sector below it, for z from -0.5 to 0. The floor
			// becomes the portal, with an empty material.
			Utils.ExtrudeSurface(floor, 0.5);
			Assert.Equal(2, level.sectors.Count);
			JKSector b = level.sectors[1];
			Assert.Same(b, floor.adjoin.sector);
			Assert.Equal(6, b.surfaces.Count);
			Assert.All(b.vertices, v => Assert.InRange(v.v.z, -0.5, 0));
			Assert.Equal(string.Empty, floor.material);
			AssertClosed(b);
			AssertAdjoinsMatch(level);

			// The floor is already adjoined, so a second extrusion adds no sector.
			Utils.ExtrudeSurface(floor, 0.5);
			Assert.Equal(2, level.sectors.Count);
		}

		[Fact]
		public void AdjoinsAreMadeBetweenMirrorSurfacesAndUnmade()
		{
			JKLevel level = new JKLevel();
			JKSector a = AddBox(level, 0, 0, 0, 2, 2, 1);
			JKSector b = AddBox(level, 2, 0, 0, 4, 2, 1);
			JKSector far = AddBox(level, 10, 0, 0, 12, 2, 1);
			Assert.True(Utils.AdjoinSectors(a, b));
			// a's +x wall (surface 2) and b's -x wall (surface 4) lie in the same plane, x = 2.
			Assert.Same(b.surfaces[4], a.surfaces[2].adjoin);
			Assert.Equal(1, Adjoins(a, b));
			// Nothing is left to adjoin, so the call reports false.
			Assert.False(Utils.AdjoinSectors(a, b));
			// far shares no face with a, since it starts at x = 10.
			Assert.False(Utils.AdjoinSectors(a, far));

			Assert.True(Utils.UnadjoinSectors(b, a));
			Assert.Null(a.surfaces[2].adjoin);
			Assert.Null(b.surfaces[4].adjoin);
			// Unadjoining gives the wall a material again.
			Assert.False(string.IsNullOrEmpty(a.surfaces[2].material));
			Assert.False(Utils.Unadjoin(a.surfaces[2]));

			// a's -x wall at x = 0 has no mirror surface anywhere in the level.
			Assert.False(Utils.MakeAdjoin(a.surfaces[4]));
			// MakeAdjoin finds the mirror itself, in another sector.
			Assert.True(Utils.MakeAdjoin(b.surfaces[4]));
			Assert.Same(a.surfaces[2], b.surfaces[4].adjoin);
			AssertAdjoinsMatch(level);
			Assert.True(Utils.Unadjoin(a.surfaces[2]));
			Assert.Equal(0, Adjoins(b, a));
		}

		[Fact]
		public void ConnectSectorsMovesTheNearestFacingWallOntoTheOtherAndAdjoinsThem()
		{
			JKLevel level = new JKLevel();
			JKSector a = AddBox(level, 0, 0, 0, 2, 2, 1);
			// b starts 0.25 away in x and 0.1 off in y, and it is 1.2 tall, so its -x wall has to
			// be moved before it can match a's +x wall.
			JKSector b = AddBox(level, 2.25, 0.1, 0, 4, 2, 1.2);
			Assert.True(Utils.ConnectSectors(a, b));
			Assert.Same(b.surfaces[4], a.surfaces[2].adjoin);
			Assert.All(b.surfaces[4].vertices, v => Assert.Contains(a.surfaces[2].vertices, w => w.v == v.v));
			AssertAdjoinsMatch(level);
			// Moving b's wall vertices must keep the rest of b closed.
			AssertClosed(b);
			// The walls are already adjoined, so there is nothing to connect.
			Assert.False(Utils.ConnectSurfaces(a.surfaces[2], b.surfaces[4]));
		}

		[Fact]
		public void StitchSurfacesContinuesTheTextureAcrossTheSharedEdge()
		{
			JKLevel level = new JKLevel();
			JKSector a = AddBox(level, 0, 0, 0, 2, 2, 1);
			JKSurface floor = a.surfaces[0], wall = a.surfaces[2];
			// Looks up the texture coordinate of surface s at the vertex placed at p.
			Func<JKSurface, Vec3, Vec2> uv = (s, p) => s.texvertices[s.vertices.FindIndex(v => v.v == p)].v;
			Utils.StitchSurfaces(floor, wall);
			Assert.Equal(uv(floor, new Vec3(2, 0, 0)), uv(wall, new Vec3(2, 0, 0)));
			Assert.Equal(uv(floor, new Vec3(2, 2, 0)), uv(wall, new Vec3(2, 2, 0)));
			// One unit up the wall continues as one unit further along +x on the floor.
			Vec2 step = (uv(floor, new Vec3(2, 0, 0)) - uv(floor, new Vec3(0, 0, 0))) / 2;
			Vec2 up = uv(wall, new Vec3(2, 0, 1)) - uv(wall, new Vec3(2, 0, 0));
			Assert.Equal(step.x, up.x, 2);
			Assert.Equal(step.y, up.y, 2);
			// This keeps all-zero coordinates from passing the checks above trivially.
			Assert.True(step.x != 0 || step.y != 0);
		}

		[Fact]
		public void TranslateMovesSectorWithItsNeighboursSharedVerticesAndThingsWithFrames()
		{
			JKLevel level = new JKLevel();
			JKSector a = AddBox(level, 0, 0, 0, 2, 2, 1);
			JKSector b = AddBox(level, 2, 0, 0, 4, 2, 1);
			Utils.AdjoinSectors(a, b);
			Vec3[] before = a.vertices.Select(v => v.v).ToArray();
			Vec2 fixedUV = a.surfaces[0].texvertices[0].v;

			// An empty multi-selection with current sector 1 moves b alone, by +0.5 in z.
			Utils.TranslateSectors(level, new SCMultiSel(), 1, new Vec3(0, 0, 0.5));
			Assert.All(b.vertices, v => Assert.InRange(v.v.z, 0.5, 1.5));
			for (int i = 0; i < 8; i++)
				Assert.Equal(before[i].x == 2 ? before[i] + new Vec3(0, 0, 0.5) : before[i], a.vertices[i].v);
			Assert.True(Utils.IsMirror(a.surfaces[2], b.surfaces[4]));
			// a's floor vertex 0 at (0, 2, 0) does not move, so its texture coordinate stays the
			// same.
			Assert.Equal(fixedUV, a.surfaces[0].texvertices[0].v);
			AssertClosed(a);

			JKThing th = level.NewThing();
			level.things.Add(th);
			th.pos = new Vec3(1, 1, 0.5);
			th.sec = a;
			th.AddValue("frame", "(1.000000/1.000000/0.500000:0.000000/90.000000/0.000000)");
			// (1, 1, 0.5) + (2, 0, 0.2) = (3, 1, 0.7), which lies inside b. With true, the "frame"
			// value moves too, while its yaw of 90 is kept.
			Utils.TranslateThings(level, new THMultiSel(), 0, new Vec3(2, 0, 0.2), true);
			Assert.Equal(new Vec3(3, 1, 0.7), th.pos);
			Assert.Same(b, th.sec);
			th.vals[0].GetFrame(out Vec3 fp, out Orient fo);
			Assert.Equal(new Vec3(3, 1, 0.7), fp);
			Assert.Equal(90, fo.yaw);
			// Moving the thing back by -2 in x changes its sector to a, but the frame stays at (3,
			// 1, 0.7).
			Utils.TranslateThingKeepFrame(level, 0, new Vec3(-2, 0, 0));
			th.vals[0].GetFrame(out fp, out fo);
			Assert.Equal(new Vec3(3, 1, 0.7), fp);
			Assert.Same(a, th.sec);
		}

		[Fact]
		public void DeleteSectorRenumbersAndClearsItsReferences()
		{
			JKLevel level = new JKLevel();
			JKSector a = AddBox(level, 0, 0, 0, 2, 2, 1);
			JKSector b = AddBox(level, 2, 0, 0, 4, 2, 1);
			JKSector c = AddBox(level, 4, 0, 0, 6, 2, 1);
			Utils.AdjoinSectors(a, b);
			Utils.AdjoinSectors(b, c);
			JKThing inB = level.NewThing(), inC = level.NewThing();
			level.things.Add(inB);
			level.things.Add(inC);
			inB.sec = b;
			inC.sec = c;
			JKCOG cog = new JKCOG { name = "door.cog" };
			cog.vals.Add(new COGValue { name = "sec", cogType = COGType.Sector, obj = b });
			cog.vals.Add(new COGValue { name = "wall", cogType = COGType.Surface, obj = b.surfaces[2] });
			cog.vals.Add(new COGValue { name = "other", cogType = COGType.Sector, obj = c });
			cog.vals.Add(new COGValue { name = "th", cogType = COGType.Thing, obj = inB });
			level.cogs.Add(cog);

			// Deleting sector 1 renumbers c to 1 and clears the adjoins on both of b's neighbours.
			// Things and COG values that referred to b or its surfaces are set to null, while
			// references to c are kept.
			Utils.DeleteSector(level, 1);
			Assert.Equal(new[] { a, c }, level.sectors);
			Assert.Equal(1, c.num);
			Assert.Null(a.surfaces[2].adjoin);
			Assert.Null(c.surfaces[4].adjoin);
			Assert.Null(inB.sec);
			Assert.Same(c, inC.sec);
			Assert.Null(cog.vals[0].obj);
			Assert.Null(cog.vals[1].obj);
			Assert.Same(c, cog.vals[2].obj);

			// Deleting thing 0 renumbers inC to 0 and clears the COG value that named inB.
			Utils.DeleteThing(level, 0);
			Assert.Equal(new[] { inC }, level.things);
			Assert.Equal(0, inC.num);
			Assert.Null(cog.vals[3].obj);
		}

		[Fact]
		public void FlipSurfacesReversesTheirVertexOrder()
		{
			JKLevel level = new JKLevel();
			JKSector a = AddBox(level, 0, 0, 0, 2, 2, 1);
			JKSurface wall = a.surfaces[2];
			Vertex[] order = wall.vertices.ToArray();
			Vec3 normal = wall.normal;
			SFMultiSel sel = new SFMultiSel();
			// Selects surface 2 of sector 0.
			sel.AddSF(0, 2);
			Utils.FlipSurfaces(level, sel);
			Assert.Equal(order.Reverse(), wall.vertices);
			Assert.Equal(-normal, wall.normal);
		}

		[Fact]
		public void CalcLightingLightsVerticesNearTheLightAndTheNewCalcStopsAtWalls()
		{
			JKLevel level = new JKLevel();
			JKSector a = AddBox(level, 0, 0, 0, 2, 2, 2);
			JKSector b = AddBox(level, 2, 0, 0, 6, 2, 2);
			JedLight light = level.NewLight();
			// The light stands in a, which spans 0..2, and b spans 2..6. (2, 0, 0) is 1.5 from the
			// light and (0, 0, 0) is about 2.06, while b's far corners at x = 6 are about 4.72,
			// still inside the 5.5 range.
			light.Pos = new Vec3(1.5, 1, 1);
			light.range = 5.5;
			level.lights.Add(light);
			SCMultiSel all = new SCMultiSel();
			all.AddSC(0);
			all.AddSC(1);
			Func<JKSector, Vec3, double> at = (sec, p) =>
			{
				JKSurface floor = sec.surfaces[0];
				return floor.texvertices[floor.vertices.FindIndex(v => v.v == p)].intensity;
			};

			// This calculation lights b's far corner at a low but nonzero level, even though no
			// adjoin joins the two sectors.
			Utils.CalcLighting(level, all, false);
			Assert.True(at(a, new Vec3(2, 0, 0)) > at(a, new Vec3(0, 0, 0)));
			Assert.True(at(b, new Vec3(2, 0, 0)) > at(b, new Vec3(6, 0, 0)));
			Assert.InRange(at(b, new Vec3(6, 0, 0)), 0.01, 1);

			// Without an adjoin the wall between the sectors keeps the light out of b.
			Utils.CalcLightingNew(level, all, false);
			Assert.True(at(a, new Vec3(2, 0, 0)) > at(a, new Vec3(0, 0, 0)));
			// (6, 2, 0) is also about 4.72 from the light, so the zero here comes from the wall,
			// not from the range.
			Assert.Equal(0, at(b, new Vec3(6, 2, 0)));
			Utils.AdjoinSectors(a, b);
			Utils.CalcLightingNew(level, all, false);
			Assert.True(at(b, new Vec3(6, 2, 0)) > 0);
		}

		[Fact]
		public void FindSectorForThingFindsTheSectorAroundIt()
		{
			JKLevel level = new JKLevel();
			AddBox(level, 0, 0, 0, 2, 2, 1);
			AddBox(level, 2, 0, 0, 4, 2, 1);
			JKThing th = level.NewThing();
			th.pos = new Vec3(3, 1, 0.5);
			// The result is a sector index, or -1 when no sector holds the position, as at x = 5
			// past b's end at x = 4.
			Assert.Equal(1, Utils.FindSectorForThing(th));
			th.pos = new Vec3(0.5, 1.5, 0.2);
			Assert.Equal(0, Utils.FindSectorForThing(th));
			th.pos = new Vec3(5, 1, 0.5);
			Assert.Equal(-1, Utils.FindSectorForThing(th));
		}

		[Fact]
		public void HierarchyOffsetsFollowTheParentChainAndInvert()
		{
			JKLevel level = new JKLevel();
			JKModel.HNode root = level.New3DONode(), arm = level.New3DONode(), hand = level.New3DONode();
			root.pos = new Vec3(1, 2, 3);
			arm.pos = new Vec3(0, 1, 0);
			arm.parent = 0;
			hand.parent = 1;
			level.hnodes.AddRange(new[] { root, arm, hand });
			Vec3 v = new Vec3(0.5, 0, 0);
			// With zero orientations, the offset adds arm's and root's positions: (0.5, 0, 0) +
			// (0, 1, 0) + (1, 2, 3) = (1.5, 3, 3).
			Utils.OffsetByNode(level, 1, ref v);
			Assert.Equal(new Vec3(1.5, 3, 3), v);

			arm.orient = new Orient(30, 90, -45);
			root.orient = new Orient(0, 45, 10);
			Vec3 w = new Vec3(0.5, -0.25, 2);
			Utils.OffsetByNode(level, 2, ref w);
			Assert.NotEqual(new Vec3(0.5, -0.25, 2), w);
			// UnOffsetByNode must undo OffsetByNode through the whole chain, hand → arm → root,
			// with rotations.
			Utils.UnOffsetByNode(level, 2, ref w);
			Assert.Equal(new Vec3(0.5, -0.25, 2), w);
		}

		[Fact]
		public void CopiedSectorsAreAdjoinedAmongThemselves()
		{
			JKLevel level = new JKLevel();
			JKSector a = AddBox(level, 0, 0, 0, 2, 2, 1);
			JKSector b = AddBox(level, 2, 0, 0, 4, 2, 1);
			Utils.AdjoinSectors(a, b);
			foreach (JKSector src in new[] { a, b })
			{
				JKSector copy = level.NewSector();
				// Each copy keeps its source's axes and moves by (0, 5, 0) relative to the
				// source's vertex 0.
				Utils.DuplicateSector(src, copy, src.vertices[0].v, Vec3.PosX, Vec3.PosY, Vec3.PosZ, new Vec3(0, 5, 0));
				level.sectors.Add(copy);
			}
			level.RenumSecs();
			foreach (JKSector sec in level.sectors.Skip(2))
				foreach (JKSurface s in sec.surfaces)
					if (s.nadj == 1)
						Utils.MakeAdjoinSCUP(s, 2);
			JKSector ca = level.sectors[2], cb = level.sectors[3];
			Assert.Equal(a.vertices[3].v + new Vec3(0, 5, 0), ca.vertices[3].v);
			// The copies meet each other once, and the originals still meet only each other.
			Assert.Equal(1, Adjoins(ca, cb));
			Assert.Equal(1, Adjoins(a, b));
			AssertClosed(ca);
			AssertAdjoinsMatch(level);
		}

		[Fact]
		public void UndoRestoresTheLevelAsItWasBeforeTheChange()
		{
			JKLevel level = new JKLevel();
			JKSector a = AddBox(level, 0, 0, 0, 2, 2, 1);
			JKSector b = AddBox(level, 2, 0, 0, 4, 2, 1);
			Utils.AdjoinSectors(a, b);
			JKThing th = level.NewThing();
			level.things.Add(th);
			th.pos = new Vec3(1, 0.5, 0.5);
			th.sec = a;
			// Clearing after setup keeps the level's construction out of the undo buffer.
			Undo.ClearUndoBuffer();
			string start = Dump(level);

			Undo.StartUndoRec("Cleave sector(s)");
			// The thing at y = 0.5 falls in the half cut off from a, so its sector changes.
			Utils.CleaveSector(a, new Vec3(0, 1, 0), new Vec3(0, 1, 0));
			Assert.NotSame(a, th.sec);
			Undo.ApplyUndo();
			Assert.Equal(start, Dump(level));
			Assert.Same(a, th.sec);
			AssertAdjoinsMatch(level);

			// A drag moves in many steps, all undone at once.
			Undo.StartUndoRec("Drag sector(s)");
			Utils.TranslateSectors(level, new SCMultiSel(), 0, new Vec3(0, 0, 0.25));
			Utils.TranslateSectors(level, new SCMultiSel(), 0, new Vec3(0, 0, 0.25));
			// The two drags share one record, so opening the delete record makes the count 2.
			Undo.StartUndoRec("Delete Sector(s)");
			Utils.DeleteSector(level, 0);
			Assert.Equal(2, Undo.Count);
			// The newest record goes first: the delete is undone, bringing back the sectors, the
			// thing's sector and the adjoin.
			Undo.ApplyUndo();
			Assert.Equal(new[] { a, b }, level.sectors);
			Assert.Same(a, th.sec);
			Assert.Same(b.surfaces[4], a.surfaces[2].adjoin);
			// The second undo takes back both drags together, leaving the buffer empty.
			Undo.ApplyUndo();
			Assert.Equal(start, Dump(level));
			Assert.Equal(0, Undo.Count);
		}
	}
}
