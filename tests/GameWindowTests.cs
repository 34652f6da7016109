using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Valvilio.NED;
using Valvilio.Properties;
using Xunit;

namespace Valvilio.Tests
{
	/// <summary>
	/// The game window (ValvilioMain) as the program builds and drives it: its controls, the
	/// episode list of a game folder and loading its level, -lastlevel, the record and playback
	/// buttons, and the OBJ export.
	/// </summary>
	public class GameWindowTests : IDisposable
	{
		readonly ValvilioMain previousMainForm = Program.MainForm;
		readonly string previousJKDir = GlobalVars.JKDir;
		readonly GameType previousGameType = JK.GameType;
		readonly string previousLastGOB = Settings.Default.LastLevelGOB, previousLastJKL = Settings.Default.LastLevelJKL;
		readonly int previousLastEpisodeType = Settings.Default.LastLevelEpisodeType, previousLastGameType = Settings.Default.LastGameType;
		readonly string dir = TestData.NewTempDir();
		readonly List<ValvilioMain> forms = new List<ValvilioMain>();

		public void Dispose()
		{
			foreach (ValvilioMain f in forms)
			{
				if (Game.WorldRenderer != null)
					Game.WorldRenderer.Shutdown();
				f.Dispose();
			}
			Resource.Cleanup(true, true, true, "GameWindowTests");
			Program.MainForm = previousMainForm;
			ValvilioMain.ValvilioRunning = false;
			GlobalVars.JKDir = previousJKDir;
			JK.GameType = previousGameType;
			Settings s = Settings.Default;
			s.LastLevelGOB = previousLastGOB;
			s.LastLevelJKL = previousLastJKL;
			s.LastLevelEpisodeType = previousLastEpisodeType;
			s.LastGameType = previousLastGameType;
			s.Save();
			Directory.Delete(dir, true);
		}

		ValvilioMain NewForm(params string[] args)
		{
			// Program.Main opens the program's own asset archive, starts audio and the text
			// generator before any window.
			if (Program.valvilioAssetsGOB == null)
				Program.valvilioAssetsGOB = new GOB(true, Program.AssetsGOBPath);
			if (Audio.fmod == null)
				Audio.Init();
			TextGenerator.Initialize();
			ValvilioMain form = new ValvilioMain(new[] { "valvilio.exe" }.Concat(args).ToArray());
			forms.Add(form);
			Program.MainForm = form;
			return form;
		}

		static void Pump(Func<bool> until, int seconds = 20)
		{
			Stopwatch sw = Stopwatch.StartNew();
			while (!until() && sw.Elapsed.TotalSeconds < seconds)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(5);
			}
		}

		/// <summary>
		/// A game folder as the game installs it: the tiny level, with its episode, templates,
		/// colormap and materials, packed into Episode/test.gob; JKDir points at it.
		/// </summary>
		string WriteGameFolder()
		{
			string src = Path.Combine(dir, "src");
			TestData.WriteLevelFolder(src);
			var files = Directory.GetFiles(src, "*", SearchOption.AllDirectories)
				.Select(f => (f.Substring(src.Length + 1).Replace('/', '\\'), File.ReadAllBytes(f))).ToArray();
			string gob = Path.Combine(dir, "Episode", "test.gob");
			Directory.CreateDirectory(Path.GetDirectoryName(gob));
			TestData.WriteGob(gob, true, files);
			Directory.Delete(src, true);
			GlobalVars.JKDir = dir;
			JK.GameType = GameType.JK;
			return gob;
		}

		/// <summary>
		/// Shows the window as Program.RunValvilio does and pumps messages until the start-up
		/// timer's InitJK has run.
		/// </summary>
		static void Start(ValvilioMain form)
		{
			form.Show();
			Pump(() => form.JKInitialized);
			Assert.True(form.JKInitialized, "InitJK did not finish");
		}

		static T Get<T>(ValvilioMain form, string field)
		{
			return (T)typeof(ValvilioMain).GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(form);
		}

		/// <summary>
		/// Clicks the first row of the episode list the way the mouse does (the handler takes
		/// the row under the pointer).
		/// </summary>
		static void ClickFirstEpisode(ValvilioMain form)
		{
			ListView list = Get<ListView>(form, "episodeList");
			System.Drawing.Rectangle r = list.Items[0].Bounds;
			typeof(ValvilioMain).GetMethod("episodeList_MouseClick", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(form, new object[] { list, new MouseEventArgs(MouseButtons.Left, 1, r.X + 2, r.Y + r.Height / 2, 0) });
		}

		/// <summary>
		/// Every control field ValvilioMain declares is built by InitializeComponent and placed
		/// in the window (its parent chain reaches the form), so engine code reading any of them
		/// finds it.
		/// </summary>
		[Fact]
		public void EveryDeclaredControlIsCreatedAndPlaced()
		{
			ValvilioMain form = NewForm();
			form.CreateControl();
			List<string> missing = new List<string>(), unplaced = new List<string>();
			int count = 0;
			foreach (FieldInfo f in typeof(ValvilioMain).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (!typeof(Component).IsAssignableFrom(f.FieldType))
					continue;
				count++;
				object value = f.GetValue(form);
				if (value == null)
				{
					missing.Add(f.Name);
					continue;
				}
				Control c = value as Control;
				if (c == null)
					continue;
				Control top = c;
				while (top.Parent != null)
					top = top.Parent;
				if (top != form)
					unplaced.Add(f.Name);
			}
			Assert.True(count > 200, "only " + count + " component fields found");
			Assert.Empty(missing);
			Assert.Empty(unplaced);
		}

		/// <summary>
		/// The episode archive of the game folder is listed; clicking its level loads it through
		/// LoadLevel (Game.Level, the level box, the Last Level button), and the level is kept in
		/// the saved settings, so a later run started with -lastlevel loads it again.
		/// </summary>
		[Fact]
		public void EpisodeListClickLoadsTheLevelAndLastLevelReloadsIt()
		{
			string gob = WriteGameFolder();
			ValvilioMain form = NewForm();
			Start(form);
			ListView list = Get<ListView>(form, "episodeList");
			Assert.Single(list.Items.Cast<ListViewItem>());
			Assert.Equal(new[] { "test.gob", "Test Episode", "test.jkl" }, list.Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));

			ClickFirstEpisode(form);
			Assert.NotNull(Game.Level);
			Assert.Equal(2, Game.Level.Sectors.Count);
			Assert.Equal("test.gob : test.jkl", Get<TextBox>(form, "currentLevelFile").Text);
			Assert.True(Get<Button>(form, "lastlevelButton").Enabled);

			// Program saves the settings when it ends; a new run reads them from the file.
			Settings.Default.Save();
			Settings read = new Settings();
			Assert.Equal(gob, read.LastLevelGOB);
			Assert.Equal("test.jkl", read.LastLevelJKL);
			Assert.Equal((int)Episode.EpisodeType.Singleplayer, read.LastLevelEpisodeType);

			Game.WorldRenderer.Shutdown();
			Assert.Null(Game.Level);
			form.Close();
			ValvilioMain again = NewForm("-lastlevel");
			Start(again);
			Assert.NotNull(Game.Level);
			Assert.Equal("test.gob : test.jkl", Get<TextBox>(again, "currentLevelFile").Text);
		}

		/// <summary>
		/// The Main tab's log list shows the lines the log keeps, written from any thread; below
		/// the log level chosen in its combo none are kept.
		/// </summary>
		[Fact]
		public void LogListShowsTheKeptLinesFromAnyThread()
		{
			ValvilioMain form = NewForm();
			Start(form);
			ListBox list = Get<ListBox>(form, "loglist");
			ComboBox level = Get<ComboBox>(form, "loglevelcombo");
			try
			{
				System.Threading.Tasks.Task.Run(() => Log.Warning("from a worker")).Wait();
				Pump(() => list.Items.Cast<string>().Any(l => l.EndsWith("[Warning] from a worker")), 5);
				Assert.Contains(list.Items.Cast<string>(), l => l.EndsWith("[Warning] from a worker"));
				level.SelectedIndex = (int)Log.Type.Error;
				Log.Warning("below the level");
				Pump(() => false, 1);
				Assert.DoesNotContain(list.Items.Cast<string>(), l => l.EndsWith("below the level"));
			}
			finally
			{
				level.SelectedIndex = (int)Log.Type.Info;
			}
		}

		/// <summary>
		/// Open in NED starts the editor with the level the game has loaded, read straight from
		/// its GOB ("archive&gt;inner path", the editor's container form), and shuts the level
		/// down in the game.
		/// </summary>
		[Fact]
		public void OpenInEditorOpensTheLoadedLevelFromItsGob()
		{
			string gob = WriteGameFolder();
			ValvilioMain form = NewForm();
			Start(form);
			ClickFirstEpisode(form);
			try
			{
				typeof(ValvilioMain).GetMethod("openlevelinNED_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { form, EventArgs.Empty });
				NedMain ned = GlobalVars.NedMain;
				Assert.NotNull(ned);
				Assert.Equal(gob + ">jkl\\test.jkl", ned.LevelFile);
				Assert.Equal(2, GlobalVars.Level.sectors.Count);
				Assert.Null(Game.Level);
				Assert.Equal(string.Empty, Get<TextBox>(form, "currentLevelFile").Text);
			}
			finally
			{
				if (GlobalVars.NedMain != null)
				{
					GlobalVars.NedMain.changed = false;
					GlobalVars.NedMain.Close();
					GlobalVars.DestroyNED();
					NedMain.NedRunning = false;
				}
				FileOperations.Containers.Clear();
			}
		}

		/// <summary>
		/// Record starts a recording that keeps one snapshot a frame (the renderer's frame step
		/// calls Game.RecordFrame); Stop sizes the track bar to the frames; playback (the track
		/// bar, the step buttons, Play) puts each frame's state back; Clear drops them.
		/// </summary>
		[Fact]
		public void RecordButtonsRecordFramesAndPlaybackRestoresThem()
		{
			WriteGameFolder();
			ValvilioMain form = NewForm();
			Start(form);
			ClickFirstEpisode(form);
			Get<TabControl>(form, "tabControl1").SelectedTab = Get<TabPage>(form, "tabEngine");
			Button record = Get<Button>(form, "recordButton"), play = Get<Button>(form, "recordPlayButton");
			Button back = Get<Button>(form, "recordStepBack"), forward = Get<Button>(form, "recordStepForward"), clear = Get<Button>(form, "clearButton");
			TrackBar bar = Get<TrackBar>(form, "recordTrackBar");
			Thing ball = Game.Level.GetThingByIndex(1);

			record.PerformClick();
			Assert.True(Game.IsRecording);
			Vec3[] positions = { new Vec3(1.0, 1.5, 0.6), new Vec3(1.2, 1.5, 0.5), new Vec3(1.4, 1.5, 0.4) };
			for (int i = 0; i < positions.Length; i++)
			{
				ball.Position = positions[i];
				Game.RecordFrame(i * 0.05, 0.05, 0.05);
			}
			record.PerformClick();
			Assert.False(Game.IsRecording);
			Assert.True(Game.IsPlayingRecording);
			Assert.Equal(3, bar.Maximum);
			Assert.True(play.Enabled && clear.Enabled && bar.Enabled);

			double t, dt, truedt;
			bar.Value = 2;
			Game.RestoreFrame(out t, out dt, out truedt);
			Assert.Equal(positions[2], Game.Level.GetThingByIndex(1).Position);
			Assert.Equal(0.1, t, 6);
			back.PerformClick();
			Game.RestoreFrame(out t, out dt, out truedt);
			Assert.Equal(positions[1], Game.Level.GetThingByIndex(1).Position);
			back.PerformClick();
			back.PerformClick();
			Assert.Equal(0, bar.Value);
			Game.RestoreFrame(out t, out dt, out truedt);
			Assert.Equal(positions[0], Game.Level.GetThingByIndex(1).Position);
			forward.PerformClick();
			forward.PerformClick();
			forward.PerformClick();
			Assert.Equal(2, bar.Value);

			play.PerformClick();
			Assert.True(Game.IsAutoPlaying);
			play.PerformClick();
			Assert.False(Game.IsAutoPlaying);

			clear.PerformClick();
			Assert.Equal(0, Game.NumRecordedFrames);
			Assert.False(Game.IsPlayingRecording);
			Assert.False(bar.Enabled);
		}

		/// <summary>
		/// Export OBJ writes name/name.obj (and its .mtl and Blender script) for the loaded level:
		/// one vertex line per distinct level vertex the drawn surfaces use and one face line per
		/// drawn surface (the adjoin pair has no geometry; the things have no model) and per face
		/// of a crate's model; texture coordinates are the renderer's, texels over the texture
		/// size (level: 64 / 8, model: 8 / 8).
		/// </summary>
		[Fact]
		public void ObjExportWritesTheLevelsAndModelsVerticesFacesAndUVs()
		{
			WriteGameFolder();
			ValvilioMain form = NewForm();
			Start(form);
			ClickFirstEpisode(form);
			JKL level = Game.Level;
			List<Surface> drawn = level.Surfaces.Where(s => (int)s.GeoMode != 0 && (s.Flags & (Surface.Flag.Horizon | Surface.Flag.Ceiling)) == 0).ToList();
			int vertices = drawn.SelectMany(s => s.Vertices.Select(v => v.VertexId)).Distinct().Count();
			Assert.Equal(10, drawn.Count);
			Assert.Equal(12, vertices);
			Thing.Create(null, level, 0, new Vec3(1, 1.5, 0.5), Orient.Zero, "crate", form.worldRenderer1.renderer);
			// The main loop runs until it places the camera that the Blender script writes.
			Pump(() => { form.worldRenderer1.Process(); return form.worldRenderer1.Camera != null; });

			string target = Path.Combine(dir, "out", "level.prj");
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			List<string> dialogs = RunAnsweringDialogs("generateOBJ_Click", form, target);
			Assert.Equal(new[] { "options", "file" }, dialogs);

			string obj = Path.Combine(dir, "out", "level", "level.obj");
			Assert.True(File.Exists(obj), "no " + obj);
			string[] lines = File.ReadAllLines(obj);
			Assert.Equal(vertices + 8, lines.Count(l => l.StartsWith("v ")));
			Assert.Equal(drawn.Count + 6, lines.Count(l => l.StartsWith("f ")));
			IEnumerable<double> uv = lines.Where(l => l.StartsWith("vt ")).SelectMany(l => l.Split(' ').Skip(1).Select(n => double.Parse(n, System.Globalization.CultureInfo.InvariantCulture)));
			Assert.Equal(new[] { 0.0, 1.0, 8.0 }, uv.Distinct().OrderBy(n => n));
			Assert.All(lines.Where(l => l.StartsWith("f ")), l => Assert.Equal(5, l.Split(' ').Length));
			Assert.True(File.Exists(Path.Combine(dir, "out", "level", "level.mtl")));
		}

		/// <summary>
		/// Save KEY writes the timeline as a KEY file (one frame per snap step), and Load KEY
		/// reads it back into the same pose at every keyframe: yaw across +-180 takes the short
		/// way, the keyframe at the very end comes back from the last entry's change, a keyframe
		/// on the frame of another is dropped, and markers and the loop setting stay.
		/// </summary>
		[Fact]
		public void SaveKeyWritesTheTimelineThatLoadKeyReadsBack()
		{
			ValvilioMain form = NewForm();
			Start(form);
			AnimTimeline timeline = form.animTimeline1;
			timeline.Reset();
			timeline.TimeSnap = 0.1;
			timeline.Duration = 1.0;
			form.animLooping.Checked = true;
			AnimTimeline.Track torso = new AnimTimeline.Track { Name = "torso", ModelNodeId = 0 };
			AnimTimeline.Track head = new AnimTimeline.Track { Name = "head", ModelNodeId = 1 };
			timeline.Tracks.InsertRange(0, new[] { torso, head });
			Action<AnimTimeline.Track, double, Vec3, Orient> key = (track, time, p, o) =>
				track.Add(new AnimTimeline.Keyframe(track) { Time = time, Position = p, Orientation = o });
			key(torso, 0.0, new Vec3(0, 0, 0), new Orient(0, 170, 0));
			key(torso, 0.4, new Vec3(0.4, 0, 0.2), new Orient(10, -170, 0));
			key(torso, 0.42, new Vec3(9, 9, 9), new Orient(0, 0, 0));
			key(torso, 1.0, new Vec3(1, 0, 0), new Orient(0, -150, 30));
			key(head, 0.3, new Vec3(0, 0, 0.1), new Orient(0, 0, 5));
			head[0].MarkerId = Animation.MarkerType.FireProjectile;

			string file = Path.Combine(dir, "anim.key");
			RunAnsweringDialogs("animSaveKey_Click", form, file);
			Assert.Contains("FPS    10.000", File.ReadAllText(file));

			form.animLooping.Checked = false;
			timeline.Reset();
			RunAnsweringDialogs("animLoadKey_Click", form, file);
			Assert.True(form.animLooping.Checked);
			Assert.Equal(1.0, timeline.Duration, 6);
			AnimTimeline.Track torso2 = timeline.Tracks.First(t => t.Name == "torso"), head2 = timeline.Tracks.First(t => t.Name == "head");
			Assert.Equal(new[] { 0.0, 0.4, 1.0 }, torso2.Select(k => Math.Round(k.Time, 6)).OrderBy(t => t));
			foreach (AnimTimeline.Keyframe k in torso.Where(k => k.Time != 0.42).Concat(head))
			{
				Vec3 p;
				Orient o;
				(k.Track == torso ? torso2 : head2).DetermineTransform(k.Time, out p, out o);
				Assert.True((p - k.Position).Magnitude < 1e-4, k.Track.Name + " at " + k.Time + ": " + p);
				Assert.InRange(MathLib.SubtractDegrees(o.pitch, k.Orientation.pitch), -1e-3, 1e-3);
				Assert.InRange(MathLib.SubtractDegrees(o.yaw, k.Orientation.yaw), -1e-3, 1e-3);
				Assert.InRange(MathLib.SubtractDegrees(o.roll, k.Orientation.roll), -1e-3, 1e-3);
			}
			// The game plays a KEY from each entry's per-frame change: halfway from yaw 170 to
			// -170 is 180 (the short way), not 0.
			Animation read;
			using (Stream st = File.OpenRead(file))
				read = new Animation("anim.key", st);
			Assert.Equal((Animation.Flag)0, read.Flags & Animation.Flag.NotLooping);
			Animation.Entry first = read.Nodes[0].Entries[0];
			Assert.InRange(Math.Abs(MathLib.SubtractDegrees(first.Orientation.yaw + first.DeltaOrientation.yaw * 2, 180)), 0, 1e-3);
			AnimTimeline.Keyframe marker = timeline.Tracks.First(t => t.Name == "Markers").Single();
			Assert.Equal(Animation.MarkerType.FireProjectile, marker.MarkerId);
			Assert.Equal(0.3, marker.Time, 6);
		}

		/// <summary>
		/// A KEY whose header names more joints than it has nodes saves and reloads with node 0's
		/// keyframes kept.
		/// </summary>
		[Fact]
		public void KeyWithMoreJointsThanNodesKeepsNodeZeroThroughSave()
		{
			string text = "SECTION: HEADER\nFLAGS 0x0000\nTYPE 0x0000\nFRAMES 2\nFPS 10.000\nJOINTS 2\n\nSECTION: KEYFRAME NODES\nNODES 1\n" +
				"NODE 0\nMESH NAME torso\nENTRIES 1\n0: 0 0x0000 1 2 3 0 0 0\n0 0 0 0 0 0\n";
			Animation anim = new Animation("two.key", new MemoryStream(System.Text.Encoding.ASCII.GetBytes(text)));
			string file = Path.Combine(dir, "two.key");
			anim.Save(file, null, null);
			using (Stream st = File.OpenRead(file))
				anim = new Animation("two.key", st);
			Assert.Equal("torso", anim.Nodes[0].Name);
			Assert.Single(anim.Nodes[0].Entries);
		}

		/// <summary>
		/// Indy's sub-mode numbers name the same animations as the JK numbers SithPuppet passes.
		/// </summary>
		[Fact]
		public void IndySubModeNumbersNameTheAnimationsSithPuppetAsksFor()
		{
			JK.GameType = GameType.IJIF;
			foreach (string name in new[] { "stand", "walk", "run", "walkback", "fall" })
				Assert.Equal(name, AnimClass.SubModeFromInt(AnimClass.FindSubModeIndex(name)));
		}

		/// <summary>
		/// Runs a handler, answering the dialogs it opens: the OBJ options are confirmed, a file
		/// dialog gets fileName. Returns the dialogs answered, in order.
		/// </summary>
		static List<string> RunAnsweringDialogs(string handler, ValvilioMain form, string fileName)
		{
			List<string> dialogs = new List<string>();
			using (Timer answer = new Timer { Interval = 100 })
			{
				answer.Tick += delegate
				{
					foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
					{
						if (f is ExportOBJOptions)
						{
							dialogs.Add("options");
							f.AcceptButton.PerformClick();
						}
						else if (f.GetType().DeclaringType == typeof(CommonDialog))
						{
							dialogs.Add("file");
							AnswerFileDialog(f, fileName);
						}
					}
				};
				answer.Start();
				typeof(ValvilioMain).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { form, EventArgs.Empty });
			}
			return dialogs;
		}

		/// <summary>
		/// Types the file name into Mono's managed file dialog (its only editable plain combo box)
		/// and presses its Save or Open button.
		/// </summary>
		internal static void AnswerFileDialog(Form f, string fileName)
		{
			List<Control> all = new List<Control>();
			Action<Control> walk = null;
			walk = c => { all.Add(c); foreach (Control k in c.Controls) walk(k); };
			walk(f);
			ComboBox name = all.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown);
			name.Text = fileName;
			Button accept = all.OfType<Button>().First(b => b.Text.Replace("&", "") == "Save" || b.Text.Replace("&", "") == "Open");
			accept.PerformClick();
		}
	}
}
