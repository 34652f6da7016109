using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Valvilio.NED;
using Valvilio.Properties;
using Xunit;

namespace Valvilio.Tests
{
	/// <summary>
	/// The editor window (NedMain) as -ned opens it, and its panels and dialogs: the settings the
	/// game shares, sector shapes, the consistency check, the container browser, the episode and
	/// the project GOB.
	/// </summary>
	public class EditorWindowTests : IDisposable
	{
		readonly JKLevel previousOverride = GlobalVars.LevelOverride;
		readonly string previousProjectDir = GlobalVars.ProjectDir;
		readonly List<JKTemplate> previousTemplates = new List<JKTemplate>(Templates.All);
		readonly string dir = TestData.NewTempDir();
		// A saved or opened level makes its folder the current one.
		readonly string previousCurrentDir = Directory.GetCurrentDirectory();
		NedMain ned;

		public EditorWindowTests()
		{
			GlobalVars.LevelOverride = null;
		}

		public void Dispose()
		{
			if (ned != null)
			{
				ned.changed = false;
				ned.Close();
				GlobalVars.DestroyNED();
				NedMain.NedRunning = false;
			}
			GlobalVars.LevelOverride = previousOverride;
			GlobalVars.ProjectDir = previousProjectDir;
			Templates.All.Clear();
			Templates.All.AddRange(previousTemplates);
			FileOperations.Containers.Clear();
			Directory.SetCurrentDirectory(previousCurrentDir);
			try
			{
				Directory.Delete(dir, true);
			}
			catch (IOException)
			{
			}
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

		/// <summary>Opens the editor as Program.RunNed does and runs its loop until the map and the 3D preview draw.</summary>
		NedMain OpenEditor()
		{
			if (Program.valvilioAssetsGOB == null)
				Program.valvilioAssetsGOB = new GOB(true, Program.AssetsGOBPath);
			NedMain.Init(new[] { "valvilio.exe", "-ned" });
			ned = GlobalVars.NedMain;
			// The loop of Program.RunNed, until the map and the 3D preview have drawn.
			int ticks = 0;
			Pump(() =>
			{
				ned.Process();
				GlobalVars.Preview3D.Process();
				return ned.renderer != null && GlobalVars.Preview3D.renderer != null && ++ticks > 3;
			});
			return ned;
		}

		[Fact]
		public void EditorOpensOnANewLevelWithMapAndPreview()
		{
			OpenEditor();
			Assert.True(ned.Visible);
			Assert.NotNull(ned.renderer);
			Assert.NotNull(GlobalVars.Preview3D.renderer);
			Assert.Equal(1, ned.Level.sectors.Count);
			Assert.Equal(6, ned.Level.sectors[0].surfaces.Count);
			Assert.Single(ned.Level.things);
			Assert.Single(ned.Level.lights);
			// Its light reaches the walls, so the 3D preview does not start black.
			Assert.All(ned.Level.sectors[0].surfaces, s => Assert.True(s.texvertices.Max(tv => tv.intensity) > 0));
			Assert.Equal(NedMain.MapMode.Sector, ned.map_mode);
			Assert.True(ned.IsSelValid);
			// The loop loaded the current sector into the item editor.
			Assert.Same(ned.Level.sectors[0], ned.itemEdit1.Cur_Sec);
			Assert.Equal("Ned - Untitled.jed", ned.Text);
			Assert.False(ned.changed);
			// The window fits the screen.
			Assert.True(Screen.FromControl(ned).WorkingArea.Contains(ned.Bounds));
		}

		/// <summary>
		/// Refreshing the cogs (as adding one does) keeps the values of a cog whose file is not found,
		/// and a new cog does not replace a project cog of that name unasked.
		/// </summary>
		[Fact]
		public void CogRefreshKeepsTheValuesOfACogWhoseFileIsMissing()
		{
			OpenEditor();
			JKCOG gone = new JKCOG();
			gone.name = "gone.cog";
			COGValue v = new COGValue();
			v.name = "speed";
			v.cogType = COGType.Double;
			v.vType = VType.Double;
			v.Val("2.5");
			gone.vals.Add(v);
			ned.Level.cogs.Add(gone);
			GlobalVars.CogForm.AddCOG("gone.cog");
			Assert.Equal("2.5", Assert.Single(gone.vals).AsString);

			// New with the name of a cog the project has asks first; No keeps the file as it is.
			GlobalVars.ProjectDir = dir;
			string door = TestData.WriteFile(dir, "cog/door.cog", Encoding.ASCII.GetBytes("# my door\n"));
			List<string> asked = new List<string>();
			using (Timer answer = new Timer { Interval = 100 })
			{
				answer.Tick += delegate
				{
					foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
					{
						if (f.Text == "New COG")
						{
							f.Controls["EBValue"].Text = "door";
							f.AcceptButton.PerformClick();
						}
						else if (f.GetType().Name == "MessageBoxForm")
						{
							asked.Add(f.Text);
							f.DialogResult = DialogResult.No;
						}
					}
				};
				answer.Start();
				typeof(CogForm).GetMethod("BNNew_Click", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(GlobalVars.CogForm, new object[] { null, EventArgs.Empty });
			}
			Assert.Single(asked);
			Assert.Equal("# my door\n", File.ReadAllText(door));
		}

		[Fact]
		public void SelectionFollowsTheMapModeAndWrapsAround()
		{
			OpenEditor();
			JKLevel level = ned.Level;

			ned.SetMapMode(NedMain.MapMode.Surface);
			Assert.Equal(NedMain.MapMode.Surface, ned.map_mode);
			ned.SetCurSF(0, 6);
			Assert.Equal(0, ned.Cur_SF);
			ned.SetCurSF(0, -1);
			Assert.Equal(5, ned.Cur_SF);
			ned.NextObject();
			Assert.Equal(0, ned.Cur_SF);
			ned.Process();
			Assert.Same(level.sectors[0].surfaces[0], ned.itemEdit1.Cur_Surf);

			ned.SetCurED(0, 0, 4);
			ned.SetMapMode(NedMain.MapMode.Edge);
			Assert.Equal(0, ned.Cur_ED);
			// Straightening the texture from an edge (the '/' key) is undone.
			JKSurface top = level.sectors[0].surfaces[ned.Cur_SF];
			top.texvertices[1].v = new Vec2(5, 7);
			string uv = string.Join(" ", top.texvertices.Select(t => t.v));
			ned.StraightenTexture(false, true);
			Assert.NotEqual(uv, string.Join(" ", top.texvertices.Select(t => t.v)));
			Undo.ApplyUndo();
			Assert.Equal(uv, string.Join(" ", level.sectors[0].surfaces[ned.Cur_SF].texvertices.Select(t => t.v)));

			// A frame that is not a "frame" value of the thing falls back to the thing itself.
			ned.Cur_TH = 0;
			ned.Cur_FR = 3;
			ned.SetMapMode(NedMain.MapMode.Frame);
			Assert.Equal(-1, ned.Cur_FR);
			Assert.True(ned.IsSelValid);

			// Nothing to select: the selection stays invalid, and the loop goes on.
			level.lights.Clear();
			ned.SetMapMode(NedMain.MapMode.Light);
			Assert.Equal(-1, ned.Cur_LT);
			Assert.False(ned.IsSelValid);
			ned.Process();
			ned.Process();

			// Entries of objects that are gone leave the multi-selection.
			ned.scsel.AddSC(0);
			ned.scsel.AddSC(7);
			ned.thsel.AddTH(0);
			ned.thsel.AddTH(2);
			ned.VerifyMultiSelection();
			Assert.Equal(new[] { 0 }, Enumerable.Range(0, ned.scsel.Count).Select(ned.scsel.GetSC));
			Assert.Equal(new[] { 0 }, Enumerable.Range(0, ned.thsel.Count).Select(ned.thsel.GetTH));

			// The status bar field steps through the multiselection modes.
			ned.SetMSelMode(NedMain.MultiselectMode.Toggle);
			ned.SetMSelMode(NedMain.NextMSelMode(ned.msel_mode));
			Assert.Equal(NedMain.MultiselectMode.Add, ned.msel_mode);
			ned.SetMSelMode(NedMain.NextMSelMode(ned.msel_mode));
			ned.SetMSelMode(NedMain.NextMSelMode(ned.msel_mode));
			Assert.Equal(NedMain.MultiselectMode.Toggle, ned.msel_mode);
		}

		[Fact]
		public void DraggingInCreateSectorModeAddsASectorOfTheCubeShape()
		{
			OpenEditor();
			Valvilio.NED.Renderer r = ned.renderer;
			Assert.Equal("Cube", ned.Toolbar.CBShapes.Text);
			Vec2 from = r.ProjectPoint(new Vec3(3, 0, 0));
			Vec2 to = r.ProjectPoint(new Vec3(5, 0, 0));
			ned.Do_StartCreateSC(from, false);
			ned.Do_EndCreateSC(to, false);

			Assert.Equal(2, ned.Level.sectors.Count);
			JKSector sec = ned.Level.sectors[1];
			Assert.Equal(8, sec.vertices.Count);
			Assert.Equal(6, sec.surfaces.Count);
			// The cube is scaled to the two units dragged, on all axes.
			Box3 bb = Utils.FindBBox(sec);
			Assert.Equal(2.0, bb.Right - bb.Left, 3);
			Assert.Equal(2.0, bb.Front - bb.Back, 3);
			Assert.Equal(2.0, bb.Top - bb.Bottom, 3);
			Vec3 c = Utils.FindCenter(sec);
			foreach (JKSurface s in sec.surfaces)
				Assert.True(s.normal * (c - s.vertices[0].v) > 0, "surface " + s.num + " faces out");
			Assert.Equal(1, ned.Cur_SC);
			Assert.True(ned.changed);

			Undo.ApplyUndo();
			Assert.Single(ned.Level.sectors);
		}

		[Fact]
		public void ALevelMadeInTheEditorIsSavedAsJklAndJedAndBothReopenAsMade()
		{
			OpenEditor();
			Valvilio.NED.Renderer r = ned.renderer;
			// A cube from the shape list, cleaved in two by the editor's cleave command.
			ned.Do_StartCreateSC(r.ProjectPoint(new Vec3(3, 0, 0)), false);
			ned.Do_EndCreateSC(r.ProjectPoint(new Vec3(5, 0, 0)), false);
			Vec3 middle = Utils.FindCenter(ned.Level.sectors[1]);
			ned.CleaveBy(Vec3.PosX, middle);
			Assert.Equal(3, ned.Level.sectors.Count);
			// A copy of the player start, put down in one half.
			ned.SetMapMode(NedMain.MapMode.Thing);
			ned.SetCurTH(0);
			ned.AddThingsAt(r.ProjectPoint(middle + new Vec3(0.5, 0, 0)));
			Assert.Equal(2, ned.Level.things.Count);
			Assert.Contains(ned.Level.things[1].sec, ned.Level.sectors.Skip(1));

			string made = Describe(ned.Level);
			string jed = Path.Combine(dir, "made.jed");
			ned.SaveJEDTo(jed);
			Assert.True(ned.DoSaveJKL());
			foreach (string file in new[] { Path.Combine(dir, "jkl", "made.jkl"), jed })
			{
				ned.performopen(file);
				Assert.Equal(made, Describe(ned.Level));
			}
		}

		/// <summary>
		/// A level opened from its JKL keeps its own templates (none is in master.tpl) through Save
		/// JKL: the game loads the saved file with the player and the things where they were.
		/// </summary>
		[Fact]
		public void ALevelOpenedFromJklKeepsItsTemplatesWhenSavedForTheGame()
		{
			OpenEditor();
			string path = TestData.WriteLevelFolder(dir);
			ned.performopen(path);
			Assert.True(ned.DoSaveJKL());
			JKL game;
			using (FileStream s = File.OpenRead(path))
				game = new JKL("test.jkl", s, null, null, null);
			Assert.IsType<Player>(game.Things[0]);
			Assert.Equal(new[] { "walkplayer 1,1,0.07", "ball 1,1.5,0.6", "powerup 3,1,0.05" }, game.Things.Select(t => string.Format(System.Globalization.CultureInfo.InvariantCulture,
				"{0} {1:0.###},{2:0.###},{3:0.###}", t.Template.Name, t.Position.x, t.Position.y, t.Position.z)));
		}

		/// <summary>Each sector's vertex and adjoin count, each thing's template, sector and place.</summary>
		static string Describe(JKLevel level)
		{
			return string.Join(" ", level.sectors.Select(s => s.vertices.Count + "v" + s.surfaces.Count(f => f.adjoin != null) + "a")) + " | " +
				string.Join(" ", level.things.Select(t => string.Format(System.Globalization.CultureInfo.InvariantCulture,
					"{0}@{1} {2:0.###},{3:0.###},{4:0.###}", t.name, t.sec == null ? -1 : t.sec.num, t.pos.x, t.pos.y, t.pos.z)));
		}

		[Fact]
		public void MenuShortcutKeysOnTheMapReachTheirMenuItems()
		{
			OpenEditor();
			// F3 (File > Test in Valvilio), as the editor's loop gets it on the map: a level never
			// saved is not run.
			Control map = ned.Controls.Find("renderControl1", true).Single();
			Message key = Message.Create(map.Handle, 0x100 /* WM_KEYDOWN */, (IntPtr)Keys.F3, IntPtr.Zero);
			Assert.True(Application.FilterMessage(ref key));
			Assert.Equal("Project was never saved", ned.PMsg.Text);
		}

		static void AssertFacesIn(JKSector sec)
		{
			Vec3 c = Utils.FindCenter(sec);
			foreach (JKSurface s in sec.surfaces)
				Assert.True(s.normal * (c - s.vertices[0].v) > 0, "surface " + s.num + " faces out");
		}

		[Fact]
		public void ToolsPanelTurnsFlipsAndScalesTheSelection()
		{
			OpenEditor();
			JKSector sec = ned.Level.sectors[0];
			JKThing thing = ned.Level.things[0];
			ned.SetMapMode(NedMain.MapMode.Sector);

			// About Z through the sector's middle (0, 0, 0.5): (-1, 1, 0) goes to (-1, -1, 0).
			ned.RotateObject(90, NedMain.ToolAxis.Z);
			Assert.True((sec.vertices[0].v - new Vec3(-1, -1, 0)).Magnitude < 1e-9);
			Assert.True((sec.surfaces[0].normal - Vec3.PosZ).Magnitude < 1e-9);

			// A mirrored sector keeps its surfaces facing in.
			ned.FlipObject(NedMain.ToolAxis.X);
			Assert.True((sec.vertices[0].v - new Vec3(1, -1, 0)).Magnitude < 1e-9);
			AssertFacesIn(sec);

			// Along Y only, about the middle.
			ned.ScaleObject(2, NedMain.ToolAxis.Y);
			Box3 bb = Utils.FindBBox(sec);
			Assert.Equal(4.0, bb.Front - bb.Back, 9);
			Assert.Equal(2.0, bb.Right - bb.Left, 9);
			AssertFacesIn(sec);

			ned.TranslateObject(new Vec3(0, 0, 1));
			Assert.Equal(1.0, Utils.FindBBox(sec).Bottom, 9);

			// Things turn about the axis and with it.
			ned.SetMapMode(NedMain.MapMode.Thing);
			ned.SetCurTH(0);
			thing.pos = new Vec3(0.5, 0, 1.1);
			ned.RotateObject(90, NedMain.ToolAxis.Grid);
			Assert.Equal(90.0, thing.orient.yaw, 6);
			Assert.True((thing.pos - new Vec3(0, 0.5, 1.1)).Magnitude < 1e-9);

			// Each tool makes one undo step.
			for (int i = 0; i < 4; i++)
				Undo.ApplyUndo();
			Assert.True((sec.vertices[0].v - new Vec3(-1, -1, 0)).Magnitude < 1e-9);
		}

		[Fact]
		public void ASectorSavedAsAShapeIsReadBackAfterTheCube()
		{
			JKSector wedge = Prefabs.GetPrefab(0);
			// Lift one top corner to make it a shape of its own, moved away from the origin.
			foreach (JKVertex v in wedge.vertices)
				v.v += new Vec3(5, 5, 5);
			wedge.vertices[5].v += new Vec3(0, 0, 1);
			string file = Path.Combine(dir, "JedData", "shapes.tpl");
			try
			{
				Prefabs.AddPrefab("Wedge", wedge);
				Prefabs.SavePrefabs(Path.Combine(dir, "JedData\\shapes.tpl"));
				// On Linux the folder is made in lower case, where Jeddata.GetFile looks.
				string saved = Directory.GetFiles(dir, "shapes.tpl", SearchOption.AllDirectories).Single();
				Prefabs.DeletePrefab(0);
				Prefabs.LoadPrefabs(saved);
				Assert.Equal(new[] { "Cube", "Wedge" }, Prefabs.list);
				JKSector back = Prefabs.GetPrefab(1);
				Assert.Equal(8, back.vertices.Count);
				Assert.Equal(6, back.surfaces.Count);
				// Stored from its lowest corner.
				Box3 bb = Utils.FindBBox(back);
				Assert.Equal(0.0, bb.Left, 6);
				Assert.Equal(2.0, bb.Top, 6);
				// An index past the end gives the cube.
				Assert.Equal(1.0, Utils.FindBBox(Prefabs.GetPrefab(9)).Top, 6);

				// A missing file leaves only the cube.
				Prefabs.LoadPrefabs(Path.Combine(dir, "none.tpl"));
				Assert.Equal(new[] { "Cube" }, Prefabs.list);
			}
			finally
			{
				Prefabs.LoadPrefabs(Path.Combine(dir, "none.tpl"));
			}
		}

		[Fact]
		public void SettingsAreSavedAndReadBackWithTheGameFolders()
		{
			var before = Options.SettingNames.ToDictionary(n => n, Options.GetSetting);
			StringCollection previousStore = Settings.Default.NED;
			try
			{
				// A game folder copied from Windows: the folders and archives in mixed case.
				string jk = Path.Combine(dir, "JK");
				TestData.WriteFile(jk, "Resource/RES2.GOB", new byte[] { 1 });
				TestData.WriteFile(jk, "Episode/Jk1.gob", new byte[] { 1 });
				GlobalVars.JKDir = jk;
				GlobalVars.IsMOTS = false;
				GlobalVars.GridSize = 3.5;
				GlobalVars.DefGridStep = 0.4;
				GlobalVars.DefMSelMode = NedMain.MultiselectMode.Subtract;
				GlobalVars.clGrid = new Color4(0.25, 0.5, 0.75, 1);
				GlobalVars.MWinPos = new Rectangle(1, 2, 300, 400);
				GlobalVars.ShowInfo = false;
				GlobalVars.Recent1 = "/levels/a level.jed";
				Options.SaveSettings(false);

				GlobalVars.JKDir = string.Empty;
				GlobalVars.GridSize = 10;
				GlobalVars.DefGridStep = 0.2;
				GlobalVars.DefMSelMode = NedMain.MultiselectMode.Toggle;
				GlobalVars.clGrid = Color4.white();
				GlobalVars.MWinPos = Rectangle.Empty;
				GlobalVars.ShowInfo = true;
				GlobalVars.Recent1 = string.Empty;
				// A bad value keeps what the setting has; unknown names are ignored.
				StringCollection store = Settings.Default.NED;
				store[store.IndexOf("DefGridStep=0.4")] = "DefGridStep=a lot";
				store.Add("NoSuchSetting=1");

				Assert.True(Options.LoadSettings());
				Assert.Equal(jk, GlobalVars.JKDir);
				Assert.Equal(3.5, GlobalVars.GridSize);
				Assert.Equal(0.2, GlobalVars.DefGridStep);
				Assert.Equal(NedMain.MultiselectMode.Subtract, GlobalVars.DefMSelMode);
				Assert.Equal(new Color4(0.25, 0.5, 0.75, 1), GlobalVars.clGrid);
				Assert.Equal(new Rectangle(1, 2, 300, 400), GlobalVars.MWinPos);
				Assert.False(GlobalVars.ShowInfo);
				Assert.Equal("/levels/a level.jed", GlobalVars.Recent1);
				// The archives the editor opens directly are found in any case.
				Assert.Equal(jk, GlobalVars.GameDir);
				Assert.Equal(Path.Combine(jk, "Resource", "RES2.GOB"), GlobalVars.res2_gob);
				Assert.Equal(Path.Combine(jk, "Episode", "Jk1.gob"), GlobalVars.sp_gob);
				Assert.Equal(string.Empty, GlobalVars.res1_gob);
			}
			finally
			{
				foreach (var kv in before)
					Options.SetSetting(kv.Key, kv.Value);
				Options.FindGameFiles();
				Settings.Default.NED = previousStore;
			}
		}

		/// <summary>The tiny test level, loaded as File > Open does, as the current level.</summary>
		JKLevel LoadTestLevel()
		{
			string jkl = TestData.WriteLevelFolder(dir);
			GlobalVars.ProjectDir = dir;
			var level = new JKLevel();
			GlobalVars.LevelOverride = level;
			level.LoadFromJKL(jkl);
			level.JKLPostLoad();
			return level;
		}

		[Fact]
		public void ConsistencyCheckFindsAThingOutsideTheLevelAndAOneSidedAdjoin()
		{
			JKLevel level = LoadTestLevel();
			var checker = new ConsistencyChecker();
			checker.Check();
			Assert.DoesNotContain(checker.Problems, p => p.Severity == ConsistencyChecker.Severity.Error);

			level.things[2].pos = new Vec3(10, 10, 10);
			JKSurface portal = level.sectors[1].surfaces.First(s => s.adjoin != null);
			portal.adjoin = null;
			checker.Check();

			ConsistencyChecker.Problem outside = checker.Problems.Single(p => p.Thing == 2);
			Assert.Equal(ConsistencyChecker.Severity.Error, outside.Severity);
			Assert.Contains("outside every sector", outside.Text);
			// Sector 0's side still points across; sector 1's side became a hole.
			Assert.Contains(checker.Problems, p => p.Severity == ConsistencyChecker.Severity.Error && p.Sector == 0 && p.Text.Contains("not adjoined back"));
			Assert.Contains(checker.Problems, p => p.Sector == 1 && p.Surface == portal.num && p.Text.Contains("hole"));
			Assert.Equal(2, checker.Problems.Count(p => p.Severity == ConsistencyChecker.Severity.Error));
		}

		/// <summary>
		/// Tools > 3DO Hierarchy on a 3DO opened in the editor: selecting a node shows its parent,
		/// place and angles, and a name edit ended without a new name keeps the node's name.
		/// </summary>
		[Fact]
		public void HierarchyWindowShowsTheSelectedNodeAndKeepsANameNotRetyped()
		{
			OpenEditor();
			JKModel model = new JKModel();
			string[] names = { "base", "arm", "hand" };
			for (int i = 0; i < names.Length; i++)
			{
				JKModel.HNode node = new JKModel.HNode();
				node.nodename = names[i];
				node.parent = i - 1;
				node.pos = new Vec3(0, 0, i);
				node.orient = new Orient(0, 30 * i, 0);
				model.hnodes.Add(node);
			}
			string path = Path.Combine(dir, "arm.3do");
			model.SaveTo3DO(path);
			ned.performopen(path);
			((ToolStripMenuItem)ned.MainMenuStrip.Items["Tools1"]).DropDownItems["N3DOHierarchy1"].PerformClick();
			UrqForm urq = GlobalVars.UrqForm;
			TreeView tree = (TreeView)urq.Controls.Find("TVNodes", true).Single();
			TreeNode arm = tree.Nodes[0].Nodes[0];
			tree.SelectedNode = arm;
			Assert.Equal("base", urq.Controls.Find("CBParent", true).Single().Text);
			Assert.Equal("0.000000 0.000000 1.000000", urq.Controls.Find("EBXYZ", true).Single().Text);
			Assert.Equal("0.000000 30.000000 0.000000", urq.Controls.Find("EBPYR", true).Single().Text);

			arm.BeginEdit();
			arm.EndEdit(false);
			Assert.Equal("arm", ned.Level.hnodes[1].nodename);
			Assert.Equal("arm", arm.Text);

			// Editing the mesh offsets, a node added and then moved shows its own marker.
			((Button)urq.Controls.Find("BNEditOffsets", true).Single()).PerformClick();
			((Button)urq.Controls.Find("BNAddNode", true).Single()).PerformClick();
			tree.SelectedNode.EndEdit(true);
			urq.Controls.Find("EBXYZ", true).Single().Text = "1 2 3";
			Assert.Equal(4, ned.ExtraObjs.Count);
			Assert.Equal(new Vec3(1, 2, 3), ((NedMain.ExtraVertex)ned.ExtraObjs[3]).v);
		}

		[Fact]
		public void ALevelIsOpenedFromAGobThroughTheContainerBrowser()
		{
			byte[] jklText = Encoding.ASCII.GetBytes(TestData.LevelText());
			string gob = Path.Combine(dir, "test.gob");
			TestData.WriteGob(gob, true, ("jkl\\test.jkl", jklText), ("mat\\wall.mat", new byte[] { 1 }), ("episode.jk", new byte[] { 1 }));
			using (var o = new OpenFromContainer())
			{
				o.SetContainer(gob);
				o.SetFilter("JK Files (*.gob;*.jkl)|*.GOB;*.JKL|Materials|*.mat");
				// The root: the folders, and no file of the filter.
				Assert.Equal(new[] { "[jkl]", "[mat]" }, o.Entries.Cast<object>().Select(e => e.ToString()).OrderBy(s => s));
				o.EnterDir("JKL");
				var entries = o.Entries.Cast<FileOperations.MaskedDirectoryControl.ListEntry>().ToList();
				Assert.Equal(new[] { "..", "test.jkl" }, entries.Select(e => e.Name));
				// the list's columns are wide enough for the names
				ListBox files = (ListBox)typeof(OpenFromContainer).GetField("LBFiles", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(o);
				Assert.True(files.ColumnWidth >= TextRenderer.MeasureText("test.jkl", files.Font).Width, "column width " + files.ColumnWidth);
				Assert.True(o.Choose(entries[1]));
				Assert.Equal(gob + ">jkl\\test.jkl", o.FileName);
				Assert.False(o.Choose(entries[0]));
				Assert.Equal(new[] { "[jkl]", "[mat]" }, o.Entries.Cast<object>().Select(e => e.ToString()).OrderBy(s => s));

				var level = new JKLevel();
				GlobalVars.LevelOverride = level;
				level.LoadFromJKL(o.FileName);
				Assert.Equal(2, level.sectors.Count);
			}
		}

		[Fact]
		public void TheEpisodeIsWrittenForTheGameAndFollowsARenamedLevel()
		{
			using (var edit = new EpisodeEdit())
			{
				GlobalVars.ProjectDir = dir;
				TestData.WriteFile(dir, "episode.jk", Encoding.ASCII.GetBytes("\"My Episode\"\nTYPE 1\nSEQ 2\n10: 1 1 LEVEL old.jkl 0 0 -1 -1\n20: 1 2 LEVEL other.jkl 0 0 -1 -1\nend\n"));
				edit.LoadEpisode();
				edit.UpdateLevelFile("old.jed", Path.Combine(dir, "new.jed"));
				edit.Save();
				Episode ep;
				using (FileStream fs = File.OpenRead(Path.Combine(dir, "episode.jk")))
					ep = new Episode(fs);
				Assert.Equal("My Episode", ep.Title);
				Assert.Equal(new[] { "new.jkl", "other.jkl" }, ep.Entries.Select(e => e.File));
				Assert.Equal(new[] { 10, 20 }, ep.Entries.Select(e => e.ID));
			}
		}

		[Fact]
		public void TheProjectGobHoldsTheGameFilesOfTheProjectOnly()
		{
			TestData.WriteLevelFolder(dir);
			TestData.WriteFile(dir, "test.jed", new byte[] { 1 });
			TestData.WriteFile(dir, "backup/test-00.jed", new byte[] { 1 });
			TestData.WriteFile(dir, "Mat/extra.mat", new byte[] { 7 });
			GlobalVars.ProjectDir = dir;
			string gobPath = Path.Combine(Path.GetTempPath(), "valvilio-test-" + Guid.NewGuid().ToString("N") + ".gob");
			try
			{
				var helper = new GobProjHelper(gobPath);
				Assert.True(helper.Do());
				using (var g = new GOB(false, gobPath))
				{
					var names = g.Cast<string>().Select(n => n.ToLowerInvariant()).OrderBy(n => n).ToList();
					Assert.Contains(@"jkl\test.jkl", names);
					Assert.Contains("episode.jk", names);
					Assert.Contains(@"misc\cmp\dflt.cmp", names);
					Assert.Contains(@"cog\enter.cog", names);
					Assert.DoesNotContain(names, n => n.EndsWith(".jed"));
					Assert.Equal(File.ReadAllBytes(Path.Combine(dir, "jkl", "test.jkl")), g[g.Cast<string>().First(n => n.EndsWith("test.jkl", StringComparison.InvariantCultureIgnoreCase))].ToArray());
				}
			}
			finally
			{
				File.Delete(gobPath);
			}
		}

		/// <summary>
		/// Importing images into a MAT from the material picker: a later image smaller than the
		/// first is refused with a message, and no file is written.
		/// </summary>
		[Fact]
		public void MaterialPickerRefusesToImportALaterImageSmallerThanTheFirst()
		{
			OpenEditor();
			GlobalVars.ProjectDir = dir;
			Directory.CreateDirectory(Path.Combine(dir, "mat"));
			string big = Path.Combine(dir, "a.png"), small = Path.Combine(dir, "b.png");
			using (Bitmap b = new Bitmap(8, 8))
				b.Save(big);
			using (Bitmap b = new Bitmap(4, 4))
				b.Save(small);
			string res2 = GlobalVars.res2_gob;
			GlobalVars.res2_gob = Path.Combine(dir, "res2.gob");
			TestData.WriteGob(GlobalVars.res2_gob, true, ("misc\\cmp\\dflt.cmp", TestData.Cmp()));
			List<string> boxes = new List<string>();
			try
			{
				using (ResPicker picker = new ResPicker(ResPicker.PickType.Material, string.Empty))
				using (Timer answer = new Timer { Interval = 100 })
				{
					// as ResPicker.PickMAT opens it, with the level's colormap
					typeof(ResPicker).GetField("pickCmpName", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(picker, "dflt.cmp");
					picker.Show();
					TreeView groups = (TreeView)picker.Controls.Find("TVGroups", true).Single();
					groups.SelectedNode = groups.Nodes[@"mat\"];
					answer.Tick += delegate
					{
						foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
						{
							if (f.GetType().DeclaringType == typeof(CommonDialog))
								GameWindowTests.AnswerFileDialog(f, "\"" + big + "\" \"" + small + "\"");
							else if (f.GetType().Name == "MessageBoxForm")
							{
								boxes.Add(f.Text);
								f.Close();
							}
							else if (f is ImportToMAT)
								f.Close();
						}
					};
					answer.Start();
					((Button)picker.Controls.Find("BNImport", true).Single()).PerformClick();
				}
			}
			finally
			{
				GlobalVars.res2_gob = res2;
			}
			Assert.Single(boxes);
			Assert.False(File.Exists(Path.Combine(dir, "mat", "a.mat")));
		}

		[Fact]
		public void FlagListsKeepBitsWithoutANameAndPickersListEachModeOnce()
		{
			// A sector flag the game has no name for stays in the list while it is set.
			var sector = FlagEdit.Entries(typeof(Sector.Flag), 0x10000);
			Assert.Contains(sector, e => e.Bit == 0x10000 && e.Text.EndsWith("Bit 16"));
			Assert.Contains(sector, e => e.Bit == 0x2 && e.Text.EndsWith("Underwater"));
			Assert.DoesNotContain(sector, e => e.Bit == 0x20000);
			// Light flags have no names: every bit is listed.
			Assert.Equal(32, FlagEdit.Entries(typeof(LightFlag), 0).Count);
			// Geometry modes with two names are listed once.
			var geo = SCFieldPicker.Modes(typeof(Surface.GeoModeType));
			Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, geo.Select(m => m.Key));
			Assert.Equal("0 - NotRendered", geo[0].Value);
		}
	}
}
