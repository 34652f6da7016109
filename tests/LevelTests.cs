/*
 * Builds the two-sector test level afresh for each test: the constructor writes its folder,
 * registers the folder and its subfolders with Resource, parses test.jkl with the inventory from
 * items.dat and points Game.SimulationOverrideJKL at it. Tests then read the loaded data, cast
 * rays or step the level with Run, and some drive Game's static recording and player-slot state.
 * Dispose puts every global that the constructor or a test touched back, so tests do not leak
 * state into one another.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Xunit;

namespace Valvilio.Tests
{
	/// <summary>
	/// The tiny two-sector level (TestData.LevelText) loaded from a game-data folder as the game
	/// loads it, then queried and run through JKL.Process with steps of 20 ms.
	/// </summary>
	public class LevelTests : IDisposable
	{
		/// <summary>
		/// These previous values are captured before the constructor body changes them, so Dispose
		/// can restore them.
		/// </summary>
		readonly CultureInfo previousCulture = Thread.CurrentThread.CurrentCulture;
		readonly double previousMaxTime = COG.MaxSynchronousTime;
		readonly string dir = TestData.NewTempDir();
		/// <summary>
		/// The number of search directories before this fixture adds its six, which Dispose trims
		/// back to.
		/// </summary>
		readonly int directoryCount = Resource.Directories.Count;
		/// <summary>
		/// xUnit builds a new instance per test, so a test that changes the level, such as closing
		/// an adjoin, affects only itself.
		/// </summary>
		readonly JKL level;

		public LevelTests()
		{
			// Set before parsing so that culture-dependent number handling is the same on every
			// machine; Dispose restores the caller's culture.
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			COG.MaxSynchronousTime = double.MaxValue;
			string path = TestData.WriteLevelFolder(dir);
			// The root and each subfolder are added so GetFile can find test.jkl, items.dat and
			// the level's cogs, materials and colormaps by bare name.
			Resource.AddDirectory(dir);
			foreach (string sub in new[] { "jkl", "cog", "mat", "misc", "misc\\cmp" })
				Resource.AddDirectory(Path.Combine(dir, sub));
			using (Stream s = Resource.GetFile("test.jkl"))
				level = new JKL("test.jkl", s, new InventoryBinSet(Resource.GetFile("items.dat")), null, null);
			// Checks that the file GetFile resolved is the one WriteLevelFolder wrote under jkl.
			Assert.Equal(path, Path.Combine(dir, "jkl", "test.jkl"));
			// Dispose clears this, and the projectile test swaps in its clone only while stepping
			// it.
			Game.SimulationOverrideJKL = level;
		}

		public void Dispose()
		{
			// The recording is cleared and stopped, and the player slots emptied, because these
			// live in Game's statics and would otherwise carry into the next test.
			Game.ClearRecording();
			Game.StopRecording();
			Game.PlayerSlots = new Game.PLAYERSLOT[0];
			Game.LocalSlotIndex = -1;
			Game.SimulationOverrideJKL = null;
			// For example, 3 entries before and 9 after removes 6 starting at index 3, leaving the
			// original list.
			Resource.Directories.RemoveRange(directoryCount, Resource.Directories.Count - directoryCount);
			COG.MaxSynchronousTime = previousMaxTime;
			Thread.CurrentThread.CurrentCulture = previousCulture;
			Directory.Delete(dir, true);
		}

		/// <summary>
		/// Steps the level in fixed 20 ms steps, about seconds / 0.02 of them; the float sum of t
		/// can add one extra step, so 1.0 gives 50 or 51.
		/// </summary>
		void Run(double seconds)
		{
			for (double t = 0; t < seconds; t += 0.02)
				level.Process(null, 0.02, 0.02);
		}

		[Fact]
		public void LoadsCountsLinksAndFindsSectorsByPoint()
		{
			Assert.Equal(12, level.Vertices.Count);
			Assert.Equal(12, level.Surfaces.Count);
			Assert.Equal(2, level.Sectors.Count);
			Assert.Equal(new[] { "wall.mat", "floor.mat" }, level.MaterialNames.ToArray());
			Assert.Equal(2, level.StandardInventory.Count);
			Assert.Equal(1, level.Adjoins[0].MirrorAdjoinId);
			Assert.Equal(0, level.Adjoins[0].SectorId);
			Assert.Equal(1, level.Adjoins[1].SectorId);
			Assert.Equal(3, level.Things.Length);
			Assert.IsType<Player>(level.Things[0]);
			Assert.IsType<ItemThing>(level.Things[2]);
			Assert.Equal("ball", level.Things[1].Name);
			Assert.Same(level.Sectors[1], level.Things[2].Sector);
			// the level cog is linked to the sector its symbol names; the item's cog to the item
			Assert.Equal("enter.cog", level.COGs[0].Name);
			Assert.Contains(level.COGs[0], level.Sectors[1].CapturedCOGs);
			Assert.Empty(level.Sectors[0].CapturedCOGs);
			Assert.Equal("pickup.cog", level.Things[2].COG.Name);

			// The adjoin lies at x = 2 and the east wall at x = 4, so x = 1 is in sector 0 and x =
			// 3 in sector 1, while x = 5 and z = 1.2 fall outside both.
			Assert.Same(level.Sectors[0], level.GetSectorByPoint(new Vec3(1, 1, 0.5)));
			Assert.Same(level.Sectors[1], level.GetSectorByPoint(new Vec3(3, 1, 0.5)));
			Assert.Null(level.GetSectorByPoint(new Vec3(5, 1, 0.5)));
			Assert.Null(level.GetSectorByPoint(new Vec3(1, 1, 1.2)));
		}

		[Fact]
		public void RaysHitWallsAndThingsAndPassOnlyPassableAdjoins()
		{
			// the solid-geometry flags of a camera or line-of-sight cast
			JKL.RaycastResult east = level.CastRay(level.Sectors[0], new Vec3(1, 0.5, 0.5), new Vec3(1, 0, 0), false, false, false, false, true, true, false, true, true);
			Assert.Same(level.Surfaces[9], east.Surface);
			Assert.Equal(4.0, east.IntersectionPoint.x, 6);
			Assert.Equal(3.0, east.Distance, 6);
			// No start sector is given here, yet the cast still finds sector 0's west wall.
			JKL.RaycastResult west = level.CastRay(null, new Vec3(3, 0.5, 0.5), new Vec3(-1, 0, 0), false, false, false, false, true, true, false, true, true);
			Assert.Same(level.Surfaces[2], west.Surface);

			// sector tracking: only the adjoin crossed from its front
			var crossed = level.CastLine(level.Sectors[0], new Vec3(1, 0.5, 0.5), new Vec3(3, 0.5, 0.5), false, false, false, false, false, false, false, true, false, false);
			Assert.Single(crossed);
			Assert.Same(level.Surfaces[3], crossed[0].Surface);

			// sphere things count only with their flag; the skipped thing never does
			Vec3 from = new Vec3(1, 0.5, 0.07), to = new Vec3(1, 2.5, 0.07);
			Assert.Same(level.Things[0], level.CastLineClosest(null, from, to, false, false, false, false, true, true, true, false, true, true).Thing);
			Assert.Same(level.Surfaces[5], level.CastLineClosest(null, from, to, false, false, false, false, false, true, true, false, true, true).Surface);
			Assert.Same(level.Surfaces[5], level.CastLineClosest(null, from, to, false, false, false, false, true, true, true, false, true, true, level.Things[0]).Surface);

			// a closed adjoin is solid
			level.Adjoins[0].Flags &= ~Adjoin.Flag.Passable;
			JKL.RaycastResult blocked = level.CastRay(level.Sectors[0], new Vec3(1, 0.5, 0.5), new Vec3(1, 0, 0), false, false, false, false, true, true, false, true, true);
			Assert.Same(level.Surfaces[3], blocked.Surface);
			Assert.Equal(2.0, blocked.IntersectionPoint.x, 6);
		}

		[Fact]
		public void DroppedThingLandsOnTheFloorAndStaysAttached()
		{
			Thing ball = level.Things[1];
			Assert.Null(ball.AttachedTo);
			// After one second the fall has ended: the ball rests on floor surface 0, and a second
			// second shows it stays there without drifting in x.
			Run(1.0);
			Assert.Same(level.Surfaces[0], ball.AttachedTo);
			Assert.Equal(0.05, ball.Position.z, 3);
			Run(1.0);
			Assert.Same(level.Surfaces[0], ball.AttachedTo);
			Assert.Equal(0.05, ball.Position.z, 3);
			Assert.Equal(1.0, ball.Position.x, 6);
			// Two runs of at least 50 steps each give over 1.9 s and at least 100 frames.
			Assert.True(level.TotalTime > 1.9 && level.FrameCount >= 100);
		}

		[Fact]
		public void ThingPushedAtAWallStopsAtIt()
		{
			Thing ball = level.Things[1];
			ball.Velocity = new Vec3(-10, 3, 0);
			Run(1.0);
			// the -x wall stops it one move size off the wall; the +y wall stops the sideways slide
			Assert.InRange(ball.Position.x, 0.05, 0.051);
			Assert.InRange(ball.Position.y, 1.949, 1.95);
			// A non-negative x velocity shows the wall removed the motion into it.
			Assert.True(ball.Velocity.x >= 0);
			Assert.Same(level.Sectors[0], ball.Sector);
		}

		[Fact]
		public void SetSurfaceFlagsAndSetFaceTypeKeepTheFlagsAlreadySet()
		{
			// Surface 0 already has Floor set; the expected result shows that SetSurfaceFlags adds
			// to it and that the second SetFaceType adds to the first.
			string text = "symbols\nmessage startup\nend\ncode\nstartup:\n" +
				"	SetSurfaceFlags(0, 0x1000); SetFaceType(0, 0x1); SetFaceType(0, 0x2);\n	return;\nend\n";
			new COG("flags.cog", new MemoryStream(System.Text.Encoding.ASCII.GetBytes(text)), COG.Flag.Local, new Flex[0]).Message("startup");
			Assert.Equal(Surface.Flag.Floor | Surface.Flag.Icy, level.Surfaces[0].Flags);
			Assert.Equal(Surface.FaceFlag.TwoSided | Surface.FaceFlag.Transparent, level.Surfaces[0].FaceFlags);
		}

		[Fact]
		public void WalkingThroughTheAdjoinSendsTheCogEntered()
		{
			Thing player = level.Things[0];
			COG cog = level.COGs[0];
			// The first 0.2 s settles the player with no entry counted.
			Run(0.2);
			Assert.Equal(0, cog.GetIdentifierSymbol("entries").Value.AsInt);
			player.Velocity = new Vec3(3, 0, 0);
			// At 3 units a second for 0.2 s the player goes from x = 1.8 to about 2.4, across the
			// adjoin at x = 2.
			player.Position = new Vec3(1.8, 1, player.Position.z);
			Run(0.2);
			Assert.Same(level.Sectors[1], player.Sector);
			Assert.True(player.Position.x > 2.0);
			Assert.Equal(1, cog.GetIdentifierSymbol("entries").Value.AsInt);
		}

		[Fact]
		public void RecordedFrameRestoresThingPositions()
		{
			Thing ball = level.Things[1], player = level.Things[0];
			Run(0.1);
			Game.StartRecording();
			// Frame 0 is recorded before the ball is pushed, so restoring it must undo the 0.3 s
			// of movement that follows.
			Game.RecordFrame(level.TotalTime, 0.02, 0.02);
			Vec3 ballAt = ball.Position, playerAt = player.Position;
			ball.Velocity = new Vec3(2, 0, 0);
			Run(0.3);
			Assert.NotEqual(ballAt, ball.Position);
			Game.StopRecording();
			Assert.True(Game.IsPlayingRecording);

			double time, dt, truedt;
			Game.RestoreFrame(0, out time, out dt, out truedt);
			Assert.Equal(ballAt.x, ball.Position.x, 5);
			Assert.Equal(ballAt.z, ball.Position.z, 5);
			Assert.Equal(playerAt.z, player.Position.z, 5);
			// The restored step comes back as it was recorded.
			Assert.Equal(0.02, dt);
			// playback does not move the things
			level.Process(null, 0.02, 0.02);
			Assert.Equal(ballAt.x, ball.Position.x, 5);
		}

		[Fact]
		public void ItemTouchedByThePlayerIsPickedUp()
		{
			// Slot 0 names thing 0, which makes the player the local one whose touch picks up the
			// item.
			Game.PlayerSlots = new[] { new Game.PLAYERSLOT { thingIndex = 0 } };
			Game.LocalSlotIndex = 0;
			Thing player = level.Things[0], item = level.Things[2];
			Run(0.2);
			Assert.False(item.Destroyed);
			player.Position = new Vec3(2.9, 1, player.Position.z);
			// The sector is set together with the position, so the move starts in sector 1 next to
			// the item; 0.04 s is two steps.
			player.SectorId = 1;
			Run(0.04);
			Assert.True(item.Destroyed);
		}

		[Fact]
		public void ThingMovingToAFrameTurnsTheShortWayRound()
		{
			Thing door = Thing.Create(null, level, 0, new Vec3(1, 1, 0.5), new Orient(0, 350, 0), "ball", null, true);
			door.Move = Thing.MoveType.Path;
			door.Frames.Add(new Thing.Frame { Position = door.Position, Orientation = new Orient(0, 350, 0) });
			door.Frames.Add(new Thing.Frame { Position = door.Position, Orientation = new Orient(0, 10, 0) });
			// 90 degrees a second: the 20 degrees through 0 take under a quarter of a second
			door.MoveToFrame(1, 4);
			Run(0.3);
			Assert.Equal(10, door.Orientation.yaw, 6);
		}

		[Fact]
		public void ProjectileDamagesAndExplodesAndASlomoCloneLeavesTheLevelAlone()
		{
			Thing ball = level.Things[1];
			// The ball first settles on the floor so that the bolt, fired along the floor from x =
			// 0.5, reaches it.
			Run(1.0);
			Thing bolt = Thing.Create(null, level, 0, new Vec3(0.5, 1.5, 0.05), Orient.Zero, "bolt", null, true);
			bolt.Velocity = new Vec3(4, 0, 0);

			// the look-ahead copy: shared geometry, its own things, run until the bolt is gone
			JKL sim = level.CloneForSlomo(bolt, false);
			Assert.True(sim.Simulation);
			Assert.Same(level.Surfaces, sim.Surfaces);
			Thing simBolt = sim.GetThingByIndex(bolt.ID);
			// The override points at the clone only while it is stepped and goes back to the real
			// level before the checks.
			Game.SimulationOverrideJKL = sim;
			for (int i = 0; i < 50 && !simBolt.Destroyed; i++)
				sim.Process(null, 0.02, 0.02);
			Game.SimulationOverrideJKL = level;
			Assert.True(simBolt.Destroyed);
			Assert.Equal(15, sim.GetThingByIndex(ball.ID).Health);
			Assert.NotNull(simBolt.explosionThing);
			// The clone's bolt took 10 health from its own ball, while the real ball still has 25,
			// and the real level gained no things beyond the bolt.
			Assert.Equal(25, ball.Health);
			Assert.False(bolt.Destroyed);
			Assert.Equal(bolt.ID + 1, level.Things.Length);

			// At 4 units a second, 0.4 s gives the real bolt enough distance to reach the ball at
			// x = 1, where it explodes just short of the ball.
			Run(0.4);
			Assert.True(bolt.Destroyed);
			Assert.Equal(15, ball.Health);
			Assert.Equal("+boom", bolt.explosionThing.TemplateName);
			Assert.InRange(bolt.explosionThing.Position.x, 0.94, 0.96);

			// an instant-impact weapon explodes where its ray hits, not where it starts
			WeaponThing shot = (WeaponThing)Thing.Create(null, level, 0, new Vec3(0.5, 1.5, 0.05), new Orient(0, -90, 0), "bolt", null, true);
			shot.WeaponFlags |= WeaponThing.WeaponFlag.InstantImpact;
			shot.Range = 3;
			shot.Velocity = Vec3.Zero;
			// The shot never moves, yet one step destroys it, takes another 10 health and puts the
			// explosion by the ball, where its ray of range 3 hits.
			Run(0.02);
			Assert.True(shot.Destroyed);
			Assert.Equal(5, ball.Health);
			Assert.InRange(shot.explosionThing.Position.x, 0.94, 0.96);
		}
	}
}
