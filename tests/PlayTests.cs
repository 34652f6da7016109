using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Valvilio.NED;
using Valvilio.Properties;
using Xunit;

namespace Valvilio.Tests
{
	/// <summary>
	/// One level played as the program plays it: the game window started with -valvilio -path,
	/// its frames driven as Program.RunValvilio drives them (messages, then WorldRenderer.Process).
	/// </summary>
	public class PlayTests : IDisposable
	{
		/// <summary>
		/// The level cog of the tiny level, doing what a level script does: at startup a song
		/// (Track01.ogg) and a timer, re-armed until ticks is 3; on "entered" a printed message,
		/// sector 1's light raised to 1 and a sound played at the sector's centre (its channel
		/// kept in chan).
		/// </summary>
		const string EnterCog = "symbols\nmessage startup\nmessage entered\nmessage timer\nsector room linkid=1\n" +
			"sound hum=hum.wav local\nint entries=0 local\nint ticks=0 local\nint chan=-1 local\nend\n" +
			"code\nstartup:\n\tSetTimer(0.5);\n\tPlaySong(1, 1, 1);\n\treturn;\n" +
			"entered:\n\tentries = entries + 1;\n\tPrint(\"Entered the second room\");\n\tSetSectorLight(room, 1.0, 0.0);\n" +
			"\tchan = PlaySoundPos(hum, GetSectorCenter(room), 1.0, 0.5, 2.0, 0);\n\treturn;\n" +
			"timer:\n\tticks = ticks + 1;\n\tif (ticks < 3) SetTimer(0.5);\n\treturn;\nend\n";

		readonly string dir = TestData.NewTempDir();
		readonly ValvilioMain previousMainForm = Program.MainForm;
		readonly string previousJKDir = GlobalVars.JKDir;
		readonly GameType previousGameType = JK.GameType;
		readonly string previousLastGOB = Settings.Default.LastLevelGOB, previousLastJKL = Settings.Default.LastLevelJKL;
		readonly int previousLastEpisodeType = Settings.Default.LastLevelEpisodeType, previousLastGameType = Settings.Default.LastGameType;
		readonly bool previousAllowSound = Audio.AllowSound, previousAllowMusic = Audio.AllowMusic;
		ValvilioMain form;

		public void Dispose()
		{
			Game.ClearRecording();
			if (Game.WorldRenderer != null)
				Game.WorldRenderer.Shutdown();
			if (form != null)
				form.Dispose();
			Resource.Cleanup(true, true, true, "PlayTests");
			Program.MainForm = previousMainForm;
			Audio.AllowSound = previousAllowSound;
			Audio.AllowMusic = previousAllowMusic;
			ValvilioMain.ValvilioRunning = false;
			GlobalVars.JKDir = previousJKDir;
			JK.GameType = previousGameType;
			// back to the default player (no bindings)
			JK.InitPlayerConfigs(Path.Combine(dir, "none"));
			Settings s = Settings.Default;
			s.LastLevelGOB = previousLastGOB;
			s.LastLevelJKL = previousLastJKL;
			s.LastLevelEpisodeType = previousLastEpisodeType;
			s.LastGameType = previousLastGameType;
			s.Save();
			Directory.Delete(dir, true);
		}

		/// <summary>
		/// Writes the tiny level with EnterCog and its song into dir\data; dir is the game folder.
		/// </summary>
		string WriteData()
		{
			string data = Path.Combine(dir, "data");
			TestData.WriteLevelFolder(data);
			TestData.WriteFile(data, "cog\\enter.cog", System.Text.Encoding.ASCII.GetBytes(EnterCog));
			TestData.WriteFile(data, "Track01.ogg", new byte[16]);
			GlobalVars.JKDir = dir;
			JK.GameType = GameType.JK;
			return data;
		}

		/// <summary>
		/// Boots what Program.Main boots and shows the game window started with -valvilio and
		/// args, pumping messages until the level is loaded.
		/// </summary>
		void Start(params string[] args)
		{
			if (Program.valvilioAssetsGOB == null)
				Program.valvilioAssetsGOB = new GOB(true, Program.AssetsGOBPath);
			cp.Init();
			TextGenerator.Initialize();
			if (Audio.fmod == null)
				Audio.Init();
			Input.Init();
			form = new ValvilioMain(new[] { "valvilio.exe", "-valvilio" }.Concat(args).ToArray());
			Program.MainForm = form;
			form.Show();
			Stopwatch sw = Stopwatch.StartNew();
			while ((Game.Level == null || !form.JKInitialized) && sw.Elapsed.TotalSeconds < 20)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(5);
			}
			Assert.NotNull(Game.Level);
			// The software renderer under Xvfb needs half a second a frame for the bloom passes.
			form.renderBloom.Checked = false;
		}

		T Get<T>(string field)
		{
			return (T)typeof(ValvilioMain).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(form);
		}

		/// <summary>
		/// One pass of the program's main loop.
		/// </summary>
		static void Frame()
		{
			Application.DoEvents();
			WorldRenderer wr = Game.WorldRenderer;
			if (wr != null && wr.Initialized)
				wr.Process();
		}

		static int FramesUntil(Func<bool> done, int max)
		{
			for (int i = 0; i < max; i++)
			{
				if (done())
					return i;
				Frame();
			}
			return max;
		}

		/// <summary>
		/// The level packed into a GOB, started with -path x.gob -jkl, and played with the keys
		/// of the player's bindings (kyle.plr in the game folder) in the mouse-look mode that F5
		/// turns on: the mouse turns the player, the jump key lifts it off the floor and it lands
		/// again, the slide key carries it through the adjoin into the second sector (where the
		/// level cog's "entered" prints, lights the sector and plays a positioned sound, and the
		/// sector's own sound starts), onto the item (picked up) and against the far wall. The
		/// cog's startup timer fires three times. Shutting the level down stops the sounds.
		/// </summary>
		[Fact]
		public void PlayerWalksThroughTheAdjoinIntoTheCogsSectorAndPicksUpTheItem()
		{
			string data = WriteData();
			// bind function key flags: SLIDE (2) on D, JUMP (4) on Space, FORWARD (0) on W
			TestData.WriteFile(dir, "player\\kyle\\kyle.plr", System.Text.Encoding.ASCII.GetBytes(
				"version 1\nbind 2 32 0x2\nbind 4 57 0x2\nbind 0 17 0x2\nend\n"));
			var files = Directory.GetFiles(data, "*", SearchOption.AllDirectories)
				.Select(f => (f.Substring(data.Length + 1).Replace('/', '\\'), File.ReadAllBytes(f))).ToArray();
			string gob = Path.Combine(dir, "test.gob");
			TestData.WriteGob(gob, true, files);
			Directory.Delete(data, true);
			Start("-path", gob, "-jkl", "test.jkl");

			JKL level = Game.Level;
			Actor player = Game.LocalPlayer;
			COG cog = level.COGs[0];
			Thing item = level.Things[2];
			Assert.Same(level.Things[0], player);
			Assert.Same(level.Sectors[0], player.Sector);
			Frame();
			Frame();
			Assert.Same(level.Surfaces[0], player.AttachedTo);
			Assert.True(Audio.Song != null && Audio.Song.IsPlaying, "the cog's song does not play");

			// F5 turns on mouse look; a mouse movement to the right turns the player right.
			WorldRenderer wr = form.worldRenderer1;
			typeof(WorldRenderer).GetMethod("OnKeyDown", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
				.Invoke(wr, new object[] { new KeyEventArgs(Keys.F5) });
			Assert.True(wr.FPSMouse);
			double yaw = player.Orientation.yaw;
			Cursor.Position = wr.CapMouseTarget + new Size(100, 0);
			FramesUntil(() => player.Orientation.yaw != yaw, 20);
			Assert.Equal(yaw - 10, player.Orientation.yaw, 3);
			player.SetAimYaw(0);

			// Jump and land.
			Input.KeyEvent(Input.JKKey.DIK_SPACE, true);
			Frame();
			Input.KeyEvent(Input.JKKey.DIK_SPACE, false);
			Assert.True(FramesUntil(() => player.Position.z > 0.1, 20) < 20, "no jump");
			Assert.Null(player.AttachedTo);
			Assert.True(FramesUntil(() => player.AttachedTo != null, 60) < 60, "did not land");
			Assert.Same(level.Surfaces[0], player.AttachedTo);
			Assert.Equal(0.07, player.Position.z, 2);

			// Slide right (+x) through the adjoin at x = 2, over the item at x = 3, to the wall.
			Assert.Equal(0, cog.GetIdentifierSymbol("entries").Value.AsInt);
			Input.KeyEvent(Input.JKKey.DIK_D, true);
			FramesUntil(() => player.Sector == level.Sectors[1], 300);
			Assert.Same(level.Sectors[1], player.Sector);
			Frame();
			Assert.Equal(1, cog.GetIdentifierSymbol("entries").Value.AsInt);
			Frame();
			// printed once: the script's calls run once, not again when the game's own network
			// peer receives their copies
			Assert.Single(wr.HUDMessages, m => m.Message == "Entered the second room");
			Assert.Equal(1.0, level.Sectors[1].ExtraLight, 6);
			Audio.Channel cogSound = Audio.GetChannelById(cog.GetIdentifierSymbol("chan").Value.AsInt);
			Assert.True(cogSound != null && cogSound.IsPlaying, "the cog's sound does not play");
			Vec3 at, velocity;
			cogSound.GetPosition(out at, out velocity);
			Assert.Equal(new Vec3(3, 1, 0.5), at);

			Assert.True(FramesUntil(() => item.Destroyed, 300) < 300, "the item was not picked up");
			FramesUntil(() => false, 40);
			Input.KeyEvent(Input.JKKey.DIK_D, false);
			// the +x wall at x = 4 stops the player one move size short of it
			Assert.InRange(player.Position.x, 3.9, 4.0 - 0.06);
			Assert.Same(level.Sectors[1], player.Sector);
			Assert.Same(level.Surfaces[6], player.AttachedTo);

			// the startup timer: fired, re-armed, fired again until ticks is 3, then no more
			FramesUntil(() => level.TotalTime > 2.0, 400);
			Assert.Equal(3, cog.GetIdentifierSymbol("ticks").Value.AsInt);

			Audio.Channel sectorSound = (Audio.Channel)typeof(WorldRenderer).GetField("lastSectorSound", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(wr);
			Assert.True(sectorSound != null && sectorSound.IsPlaying, "the sector's sound does not play");
			Assert.Equal("hum.wav", sectorSound.Sound.Name);

			Get<Button>("shutdownlevelbutton").PerformClick();
			Frame();
			Assert.Null(Game.Level);
			Assert.False(sectorSound.IsPlaying);
		}

		/// <summary>
		/// -nomusic (Program.Main turns Audio.AllowMusic off before the window is made): the
		/// window keeps music off, so the cog's song does not start while its sounds do. Turning
		/// sound off in the window (what -noaudio does at start) stops them, and after the Last
		/// Level button reloads the level no sound starts.
		/// </summary>
		[Fact]
		public void NoMusicAndNoSoundKeepTheLevelQuiet()
		{
			string data = WriteData();
			Audio.AllowMusic = false;
			Start("-path", data);
			Func<Audio.Channel> sectorSound = () => (Audio.Channel)typeof(WorldRenderer).GetField("lastSectorSound", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(Game.WorldRenderer);
			Action enterSecondSector = () =>
			{
				Actor player = Game.LocalPlayer;
				player.Position = new Vec3(1.9, 1, player.Position.z);
				player.Velocity = new Vec3(3, 0, 0);
				Assert.True(FramesUntil(() => Game.Level.COGs[0].GetIdentifierSymbol("entries").Value.AsInt == 1, 20) < 20);
				Frame();
			};
			enterSecondSector();
			Assert.False(Audio.AllowMusic);
			Assert.Null(Audio.Song);
			Audio.Channel cogSound = Audio.GetChannelById(Game.Level.COGs[0].GetIdentifierSymbol("chan").Value.AsInt);
			Assert.True(cogSound != null && cogSound.IsPlaying);
			Assert.True(sectorSound() != null && sectorSound().IsPlaying);

			Get<CheckBox>("allowSoundCheckbox").Checked = false;
			Assert.False(Audio.AllowSound);
			Assert.False(cogSound.IsPlaying);
			Get<Button>("lastlevelButton").PerformClick();
			Assert.Equal(0, Game.Level.COGs[0].GetIdentifierSymbol("entries").Value.AsInt);
			enterSecondSector();
			Assert.Equal(-1, Game.Level.COGs[0].GetIdentifierSymbol("chan").Value.AsInt);
			Assert.Null(sectorSound());
			Assert.Null(Audio.Song);
		}

		/// <summary>
		/// A recording played back with the track bar puts each frame back as it was: a crate
		/// moved while recording has its model (the node matrices the renderer draws it with)
		/// where the crate was, and a sector light set during the recording (what the cog verb
		/// SetSectorLight calls) is off again at frame 0 and on at the last frame.
		/// </summary>
		[Fact]
		public void PlaybackRestoresEachFramesModelPlaceAndSectorLight()
		{
			Start("-path", WriteData());
			JKL level = Game.Level;
			Thing crate = Thing.Create(null, level, 0, new Vec3(1, 1.5, 0.5), Orient.Zero, "crate", form.worldRenderer1.renderer);
			Get<TabControl>("tabControl1").SelectedTab = Get<TabPage>("tabEngine");
			Button record = Get<Button>("recordButton");
			TrackBar bar = Get<TrackBar>("recordTrackBar");
			Func<Vec3> modelAt = () => Vec3.Zero.Transformed(crate.GetHierarchyNodeMatrices()[0]);
			Frame();
			record.PerformClick();
			Frame();
			crate.Position = new Vec3(1.5, 1.5, 0.5);
			level.Sectors[1].SetLight(1.0, 0);
			Frame();
			Frame();
			record.PerformClick();
			Assert.True(Game.IsPlayingRecording);

			bar.Value = 0;
			Frame();
			Assert.Equal(1.0, crate.Position.x, 5);
			Assert.Equal(1.0, modelAt().x, 5);
			Assert.Equal(0.0, level.Sectors[1].ExtraLight, 6);
			bar.Value = bar.Maximum - 1;
			Frame();
			Assert.Equal(1.5, modelAt().x, 5);
			Assert.Equal(1.0, level.Sectors[1].ExtraLight, 6);
		}

		/// <summary>
		/// The Thing Animator on a chosen thing with Frame preview on: the frames render with the
		/// Markers track (no model node) selected.
		/// </summary>
		[Fact]
		public void AnimatorFramePreviewRendersWithTheMarkersTrackSelected()
		{
			Start("-path", WriteData());
			Thing crate = Thing.Create(null, Game.Level, 0, new Vec3(1, 1.5, 0.5), Orient.Zero, "crate", form.worldRenderer1.renderer);
			AnimTimeline timeline = form.animTimeline1;
			timeline.Thing = crate;
			timeline.Reset(crate.Model);
			timeline.SelectedTrackIndex = timeline.Tracks.FindIndex(t => t.Name == "Markers");
			form.animatorFramePreview.Checked = true;
			Frame();
			Frame();
			Assert.Equal(-1, timeline.SelectedTrack.ModelNodeId);
		}

		/// <summary>
		/// A frame of the level rendered through the program's renderer into an off-screen
		/// framebuffer: the middle shows the wall's material colour through the colormap at full
		/// light; the half-lit second sector shows it at half until the cog's sector light raises
		/// it; a thing with a model and an explosion's sprite in front of the wall are drawn, the
		/// model still textured after a texture setting changes.
		/// </summary>
		[Fact]
		public void RenderedFrameShowsTheWallsMaterialColourLitAndTheThingsInFront()
		{
			string data = WriteData();
			Start("-path", data);
			JKL level = Game.Level;
			Frame();
			Frame();
			WorldRenderer wr = Game.WorldRenderer;
			Color wall = TestData.PaletteColor(40);
			Func<Vec3, Orient, Color> middle = (pos, ori) =>
			{
				Camera cam = new Camera(pos, ori, 64, 48, 70, 0.01, 1000.0);
				using (Bitmap b = wr.RenderWorldBitmap(1, null, cam, level.GetSectorByPoint(pos, 0), 0.05, 0.05))
					return b.GetPixel(32, 24);
			};
			Action<Color, Color, int> near = (expected, actual, tolerance) =>
				Assert.True(Math.Abs(expected.R - actual.R) <= tolerance && Math.Abs(expected.G - actual.G) <= tolerance && Math.Abs(expected.B - actual.B) <= tolerance,
					"expected " + expected + ", got " + actual);

			// from the first sector's middle towards its +y wall
			Vec3 eye = new Vec3(1, 1, 0.5);
			Color c = middle(eye, Orient.Zero);
			near(wall, c, 1);

			// through the adjoin into the second sector, at its +x wall: half light until the cog
			// raises the sector's light
			Orient east = new Orient(0, -90, 0);
			near(Color.FromArgb(wall.R / 2, wall.G / 2, wall.B / 2), middle(eye, east), 2);
			level.Sectors[1].SetLight(1.0, 0);
			near(wall, middle(eye, east), 1);

			// a thing with a model in front of the wall
			Thing crate = Thing.Create(null, level, 0, new Vec3(1, 1.5, 0.5), Orient.Zero, "crate", wr.renderer);
			Assert.NotNull(crate.Model);
			Frame();
			c = middle(eye, Orient.Zero);
			Assert.True(c.R > c.G && c.R > c.B, "the crate is not drawn: " + c);
			form.bilinearFiltering.Checked = false;
			Frame();
			c = middle(eye, Orient.Zero);
			Assert.True(c.R > c.G && c.R > c.B, "the crate lost its texture: " + c);
			Assert.Single(crate.Model.Geosets[0].Meshes[0].faceBatches);
			crate.Destroy();

			// an explosion's sprite adds its material's colour
			Thing boom = Thing.Create(null, level, 0, new Vec3(1, 1.5, 0.5), Orient.Zero, "+boom", wr.renderer);
			Assert.NotNull(boom.Sprite);
			Frame();
			c = middle(eye, Orient.Zero);
			Assert.True(c.R > wall.R + 50, "the sprite is not drawn: " + c);
			boom.Destroy();

			// a saber dragged along the wall leaves one unbroken scorch strip, drawn with the
			// attribute stack kept as it was
			Actor player = Game.LocalPlayer;
			player.JKFlags |= Actor.JKFlag.SaberCollision;
			Actor.SaberScorchSystem scorch = player.scorchSystem[0];
			for (int i = 0; i < 4; i++)
			{
				JKL.RaycastResult hit = level.CastRay(level.Sectors[0], new Vec3(0.6 + 0.1 * i, 1, 0.5), new Vec3(0, 1, 0), false, false, false, false, true, false, false, false, false);
				scorch.AddScorchPoint(player, new Actor.SaberScorchPoint { result = hit, hitSaberRadius = 0.01, timestamp = DateTime.Now });
			}
			Assert.Equal(3, Assert.Single(scorch.SaberScorchLines).polys.Count);
			using (wr.renderer.Context)
				while (gl.GetError() != 0) { }
			Frame();
			List<uint> errors = new List<uint>();
			using (wr.renderer.Context)
				for (uint e = gl.GetError(); e != 0; e = gl.GetError())
					errors.Add(e);
			Assert.DoesNotContain(0x0504u, errors);
		}
	}
}
