/*
 * Prepares the engine from the command line and the saved settings, then offers a level to play.
 * InitJK reads flags into local choices and static Program and JKL settings. It picks the game
 * type and its install directory, registers directories and GOB archives with Resource, and starts
 * the GUI, network and physics subsystems. It then either loads the level named by a launched path
 * or fills episodeList with one row per episode entry. The changingGameType flag is raised around
 * every programmatic gametype change, and firstLaunch limits the game-type flags to the first
 * call. Main_Load copies saved settings into controls, LoadRandomLevel picks from the filled list,
 * and PrecacheCOGResourceLists expands COG precache entries into the resources they reference.
 */
namespace Valvilio {
	using System;
	using System.IO;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows.Forms;
	using Valvilio.GUI;



	public partial class ValvilioMain : BaseForm {

		/// <summary>
		/// Only the suffix decides, in any letter case: "Levels\\Mine.GOO" counts as an archive,
		/// and any other path is treated as a directory.
		/// </summary>
		private static bool IsGOBFile(string path) {
			return path.EndsWith(".gob", StringComparison.InvariantCultureIgnoreCase) || path.EndsWith(".goo", StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Runs in three phases: tear down and clear resources, then register everything for the
		/// chosen game type, then either load a launched level or list episodes. Controls disabled
		/// here are re-enabled only on the success path, except browseJKPath, which the finally
		/// block always restores.
		/// </summary>
		public void InitJK(bool unloadCore) {
			ShutdownJK(unloadCore);
			Resource.Cleanup(true, true, true, "InitJK", null);
			this.JKInitialized = false;
			this.worldRenderer1.Invalidate();
			this.mouseInvertCheckbox.Enabled = false;
			this.allowMusicCheckbox.Enabled = false;
			this.browseJKPath.Enabled = false;
			// This reads the game type before the arguments are parsed, so a -ijif flag on this
			// same call does not change the panel's visibility.
			this.indyDynamicSectorLight.Visible = JK.GameType == GameType.IJIF;
			try {
				string launchedPath = null;
				bool giveEverything = false;
				string path = null;
				string jkl = null;
				bool forcePrecache = false;
				bool noPrecache = false;
				// These per-call defaults are reset so that flags from an earlier InitJK do not
				// carry over; only flags present this time set them again.
				JKL.SectorBVH.ClearBVHCache = false;
				JKL.SectorBVH.EnableFileCache = true;
				Program.TeleportPos = null;
				Program.TeleportOrient = null;

				// Quotes are trimmed on a copy, so CommandLineArgs keeps its original text for the
				// next call.
				string[] args = new string[this.CommandLineArgs.Length];
				Array.Copy(this.CommandLineArgs, args, this.CommandLineArgs.Length);
				for (int i = 0; i < args.Length; i++) {
					args[i] = args[i].Trim('"');
				}

				// Element 0 is skipped. Flags that take a value read the next element with no
				// bounds check, so a trailing "-path" indexes past the end, and the outer catch
				// logs the error and stops initialization.
				int argIndex = 1;
				while (argIndex < args.Length) {
					// Only the flag name is lower-cased; values such as paths and level names keep
					// their case.
					string arg = args[argIndex++].ToLowerInvariant();
					switch (arg) {
						case "-path":
							path = args[argIndex++];
							break;
						case "-jkl":
							jkl = args[argIndex++];
							break;
						case "-patch":
							this.PatchFileGOBs.Add(args[argIndex++]);
							break;
						// It uses the remembered choice, or does nothing when there is none, and
						// overwrites any earlier -path or -jkl. A later -path or -jkl overrides it
						// in turn.
						case "-lastlevel": {
							EpisodeChoice last = LastLevelChoice;
							if (last == null) break;
							// As with -mots, the game type is switched here without its handler,
							// which would start a second InitJK.
							this.changingGameType = true;
							this.gametype.SelectedIndex = LastGameTypeIndex;
							JK.GameType = (GameType)LastGameTypeIndex;
							this.changingGameType = false;
							path = last.GOBFilename;
							jkl = last.EpisodeEntry.File;
							break;
						}
						case "-clearbvhcache":
							JKL.SectorBVH.ClearBVHCache = true;
							JKL.SectorBVH.EnableFileCache = false;
							break;
						// The optional interval is consumed only when the next argument starts
						// with a digit: "-stresstest 30" sets 30 seconds, while "-stresstest
						// -mini" leaves the default and processes -mini next. The window is
						// modeless, and its buttons only flip Program flags that the stress loop
						// reads.
						case "-stresstest": {
							Program.StressTest = true;
							if (argIndex < args.Length && char.IsDigit(args[argIndex][0])) {
								Program.StressTestIntervalSec = int.Parse(args[argIndex++]);
							}
							Form form = new Form();
							Label levelLabel = new Label();
							Program.StressTestLevelLabel = levelLabel;
							Button pauseButton = new Button();
							Button stopButton = new Button();
							Button quitButton = new Button();
							Button skipButton = new Button();
							NumericUpDown intervalBox = new NumericUpDown();

							form.Text = "Stress-testing";
							levelLabel.Text = "prompt text";
							pauseButton.Text = "PAUSE";
							pauseButton.Click += (sender, e) => {
								Program.StressTestPause = !Program.StressTestPause;
								pauseButton.Text = Program.StressTestPause ? "RESUME" : "PAUSE";
							};
							stopButton.Text = "STOP";
							stopButton.Click += (sender, e) => {
								Program.StressTest = false;
								form.Close();
							};
							quitButton.Text = "QUIT";
							quitButton.Click += (sender, e) => {
								Program.StressTest = false;
								form.Close();
								Program.MainForm.Close();
							};
							// NumericUpDown rejects a Value outside Minimum..Maximum with an
							// exception, so "-stresstest 0" or "-stresstest 5000" throws at the
							// assignment below and ends initialization through the outer catch.
							intervalBox.Minimum = 1;
							intervalBox.Maximum = 1200;
							intervalBox.DecimalPlaces = 0;
							intervalBox.Value = Program.StressTestIntervalSec;
							intervalBox.ValueChanged += (sender, e) => {
								Program.StressTestIntervalSec = (int)intervalBox.Value;
							};
							skipButton.Text = "SKIP";
							skipButton.Click += (sender, e) => {
								Program.StressTestSkip = true;
							};

							levelLabel.SetBounds(9, 20, 372, 13);
							pauseButton.SetBounds(148, 72, 75, 23);
							stopButton.SetBounds(228, 72, 75, 23);
							quitButton.SetBounds(308, 72, 75, 23);
							intervalBox.SetBounds(308, 16, 75, 23);
							skipButton.SetBounds(308, 44, 75, 23);

							levelLabel.AutoSize = true;
							AnchorStyles bottomRight = AnchorStyles.Bottom | AnchorStyles.Right;
							pauseButton.Anchor = bottomRight;
							stopButton.Anchor = bottomRight;
							quitButton.Anchor = bottomRight;
							intervalBox.Anchor = bottomRight;
							skipButton.Anchor = bottomRight;

							form.ClientSize = new System.Drawing.Size(396, 107);
							form.Controls.AddRange(new Control[] { levelLabel, pauseButton, stopButton, quitButton, intervalBox, skipButton });
							// This runs after the controls are added so that the auto-sized
							// label's Right reflects its text. The width becomes the label's right
							// edge plus 10, but never less than 300.
							form.ClientSize = new System.Drawing.Size(Math.Max(300, levelLabel.Right + 10), form.ClientSize.Height);
							form.FormBorderStyle = FormBorderStyle.FixedDialog;
							form.StartPosition = FormStartPosition.CenterScreen;
							form.MinimizeBox = false;
							form.MaximizeBox = false;
							form.AcceptButton = stopButton;
							form.TopMost = true;
							form.Show();
							break;
						}
						case "-fullscreen":
						case "-nosidepanel":
							this.SidePanelVisible = false;
							break;
						case "-mini":
							this.SidePanelVisible = false;
							this.Size = new System.Drawing.Size(640, 480);
							break;
						case "-forceprecache":
							forcePrecache = true;
							break;
						case "-noprecache":
							noPrecache = true;
							break;
						case "-nostalgia":
							autoconfigureNostalgic_Click(this.autoconfigureNostalgic, new EventArgs());
							break;
						// The combobox index paired with each game type matches Main_Load, which
						// sets SelectedIndex to (int)JK.GameType. These flags take effect only on
						// the first InitJK.
						case "-ijif":
							if (!this.firstLaunch) break;
							this.changingGameType = true;
							this.gametype.SelectedIndex = 2;
							JK.GameType = GameType.IJIF;
							this.changingGameType = false;
							break;
						case "-dw":
							if (!this.firstLaunch) break;
							this.changingGameType = true;
							this.gametype.SelectedIndex = 3;
							JK.GameType = GameType.DW;
							this.changingGameType = false;
							break;
						case "-mots":
							if (!this.firstLaunch) break;
							this.changingGameType = true;
							this.gametype.SelectedIndex = 1;
							JK.GameType = GameType.MOTS;
							this.changingGameType = false;
							break;
						// Accepts an enum name in any case or a number, for example "-loglevel 2".
						case "-loglevel": {
							string levelText = args[argIndex++];
							Log.Type level = Log.LogLevel;
							int levelNumber;
							if (!Enum.TryParse(levelText, true, out level) && int.TryParse(levelText, out levelNumber)) {
								level = (Log.Type)levelNumber;
							}
							Log.LogLevel = level;
							break;
						}
						case "-neo":
							this.neo.Checked = true;
							break;
						case "-giveeverything":
							giveEverything = true;
							break;
						case "-lightdebug":
							this.staticLightSectorExtra.Checked = false;
							this.staticLightSurfaceExtra.Checked = false;
							this.staticLightSurfaceEmissive.Checked = false;
							this.staticLightVertex.Checked = false;
							this.staticLightThingSectorAmbient.Checked = false;
							this.staticLightThingSectorExtra.Checked = false;
							break;
						case "-dumbai":
							this.cheatDumbAI.Checked = true;
							break;
						// A single argument holds the whole frame. The orient starts at
						// Orient.Zero and is passed by ref, so ParseFrame may leave it unchanged.
						case "-teleport": {
							Orient orient = Orient.Zero;
							Vec3 pos;
							JK.ParseFrame(args[argIndex++], out pos, ref orient);
							Program.TeleportPos = pos;
							Program.TeleportOrient = orient;
							break;
						}
					}
				}
				// Cleared only after parsing, so every game-type flag in this first argument list
				// is honored, and later calls ignore them.
				this.firstLaunch = false;

				// Any game type other than DW, IJIF or MOTS falls back to the JK directory.
				string gameDir = JK.GameType == GameType.DW ? Valvilio.NED.GlobalVars.DWDir
					: JK.GameType == GameType.IJIF ? Valvilio.NED.GlobalVars.IJIFDir
					: JK.GameType == GameType.MOTS ? Valvilio.NED.GlobalVars.MOTSDir
					: Valvilio.NED.GlobalVars.JKDir;

				// Paths without a drive letter are taken as relative to the game directory:
				// "mods\\x.gob" becomes gameDir\\mods\\x.gob, while "D:\\x.gob" is kept.
				if (!string.IsNullOrEmpty(path) && (path.Length < 2 || path[1] != ':')) {
					path = Path.Combine(gameDir, path);
				}

				// If both flags are given, -noprecache wins because it is applied last.
				if (forcePrecache) Program.PrecacheAssets = true;
				if (noPrecache) Program.PrecacheAssets = false;

				// A path that does not exist is only logged, so launchedPath stays null and the
				// episode list is built instead.
				if (!string.IsNullOrEmpty(path)) {
					if (!Directory.Exists(path) && !File.Exists(path)) {
						Log.Error("Provided path \"" + path + "\" doesn't exist bro");
					} else {
						launchedPath = path;
						if (!IsGOBFile(launchedPath)) {
							// A launched directory is registered together with a fixed set of its
							// asset subfolders, which are added non-recursively.
							Resource.AddDirectory(path, true);
							string[] subdirs = {
								"3do", "3do\\key", "3do\\mat", "cog", "jkl", "mat", "misc", "misc\\ai", "misc\\cmp",
								"misc\\par", "misc\\pup", "misc\\snd", "cog\\spr", "sound", "ui", "ui\\bm", "ui\\sft", "voice"
							};
							foreach (string subdir in subdirs) {
								Resource.AddDirectory(Path.Combine(path, subdir), false);
							}
						}
						// This is reached only for a path that exists, whether it is a file or a
						// directory.
						Program.LaunchSounds = false;
					}
				}

				Resource.AddDirectory(gameDir, true);
				foreach (string subdir in new[] { "COG", "Resource", "Resource\\COG", "MUSIC", "MOVIE", "Resource\\VIDEO" }) {
					Resource.AddDirectory(Path.Combine(gameDir, subdir), true);
				}

				// The directory chosen here is the one later read back as Resource.EpisodeDir when
				// listing episode archives.
				if (JK.GameType == GameType.DW) {
					Resource.AddEpisodeDirectory(gameDir);
				} else if (JK.GameType == GameType.IJIF) {
					Resource.AddEpisodeDirectory(Path.Combine(gameDir, "Resource"));
				} else {
					Resource.AddEpisodeDirectory(Path.Combine(gameDir, "Episode"));
				}

				// Base archives are registered by bare file name; their lookup depends on the
				// directories registered above.
				switch (JK.GameType) {
					case GameType.DW:
						Resource.AddGOB("dwHD.gob", false, "InitJK", true);
						Resource.AddGOB("dwMin.gob", false, "InitJK", true);
						Resource.AddGOB("dwStream.gob", false, "InitJK", true);
						Resource.AddGOB("dwCD.gob", false, "InitJK", true);
						break;
					case GameType.IJIF:
						Resource.AddGOB("Jones3D.gob", false, "InitJK", true);
						break;
					case GameType.MOTS:
						Resource.AddGOB("jkmres.goo", false, "InitJK", true);
						Resource.AddGOB("jkmsndlo.goo", false, "InitJK", true);
						break;
					case GameType.JK:
						Resource.AddGOB("res2.gob", false, "InitJK", true);
						Resource.AddGOB("res1hi.gob", false, "InitJK", true);
						Log.Info("REGISTERING JK LEVEL GOBS;  hopefully it doesnt mess anything up");
						Resource.AddGOB("Jk1.gob", false, "InitJK", true);
						Resource.AddGOB("Jk1mp.gob", false, "InitJK", true);
						Resource.AddGOB("Jk1ctf.gob", false, "InitJK", true);
						break;
				}

				// A launched archive is registered twice, first with the second argument true and
				// then with it false. The two conditions are kept separate.
				if (!string.IsNullOrEmpty(launchedPath) && IsGOBFile(launchedPath)) {
					Resource.AddGOB(launchedPath, true, "InitJK_launchedpath", true);
				}
				if (!string.IsNullOrEmpty(launchedPath)) {
					if (IsGOBFile(launchedPath)) {
						Resource.AddGOB(launchedPath, false, "InitJK_launchedpath2", true);
					} else {
						// Only .gob files directly inside the launched directory are added, by
						// file name, without recursion and without .goo files.
						foreach (string gobFile in Directory.GetFiles(launchedPath, "*.gob")) {
							Resource.AddGOB(Path.GetFileName(gobFile), false, "InitJK_launchedpath2", true);
						}
					}
				}

				GUIResource.Initialize();
				JK.InitPlayerConfigs(gameDir);

				this.pluginList.BeginUpdate();
				this.pluginList.Items.Clear();
				foreach (Plugin plugin in PluginManager.Plugins) {
					Plugin.Info info = plugin.info;
					ListViewItem pluginItem = new ListViewItem("X");
					pluginItem.Tag = plugin;
					pluginItem.SubItems.Add(info.name);
					pluginItem.SubItems.Add(info.author);
					pluginItem.SubItems.Add(info.desc);
					// Versions are stored as major*100+minor, so 123 shows as "v1.23" and 105
					// shows as "v1.5", because the minor part is not zero-padded.
					pluginItem.SubItems.Add(string.Format("v{0}.{1}", info.ver / 100, info.ver % 100));
					pluginItem.SubItems.Add(string.Format("v{0}.{1}", info.valvilioRequiredVer / 100, info.valvilioRequiredVer % 100));
					this.pluginList.Items.Add(pluginItem);
				}
				this.pluginList.EndUpdate();

				Net.Initialize();
				PhysicsExperiment.Init();
				// This is reached only when everything above succeeded. If an exception occurs
				// earlier, JKInitialized stays false and the mouse and music checkboxes stay
				// disabled.
				this.JKInitialized = true;
				this.worldRenderer1.Invalidate();
				this.mouseInvertCheckbox.Enabled = true;
				this.allowMusicCheckbox.Enabled = true;
				this.animTimeline1.Init();

				if (!string.IsNullOrEmpty(launchedPath)) {
					string levelFile = null;
					// For an archive, the -jkl value is used as given. If there was none,
					// levelFile stays null and control falls through to the episode list.
					if (IsGOBFile(launchedPath)) {
						levelFile = jkl;
					} else {
						string jklDir = Path.Combine(launchedPath, "jkl");
						if (Directory.Exists(jklDir)) {
							if (!string.IsNullOrEmpty(jkl)) {
								levelFile = Path.Combine(jklDir, jkl);
							} else {
								// Without -jkl, the first .jkl returned by the file system is
								// loaded; which one that is depends on Directory.GetFiles order.
								string[] jklFiles = Directory.GetFiles(jklDir, "*.jkl");
								if (jklFiles.Length != 0) levelFile = jklFiles[0];
							}
						}
					}
					if (!string.IsNullOrEmpty(levelFile)) {
						Episode.EpisodeType episodeType = Episode.EpisodeType.JediTraining;
						// The episode type comes from whichever episode.jk the resource system
						// finds first, and defaults to JediTraining when there is none.
						using (Stream episodeStream = Resource.GetFile("episode.jk")) {
							if (episodeStream != null) episodeType = new Episode(episodeStream).Type;
						}
						Game.WorldRenderer.Shutdown();
						// For a directory launch this lookup also uses launchedPath. A null result
						// is only logged, and LoadLevel is still called with it.
						GOB launchedGob = Resource.GetGOB(launchedPath, true, "InitJK_launchedpath3");
						if (launchedGob == null) {
							Log.Warning("InitJK  launchedpath (" + launchedPath + ") GOB is null;  resource system couldnt get ");
						}
						Program.MainForm.LoadLevel(launchedGob, levelFile, episodeType);
						if (giveEverything) {
							Program.MainForm.cheatGiveEverything_Click(Program.MainForm.cheatGiveEverything, new EventArgs());
						}
						// Returning here skips building the episode list; the finally block still
						// runs.
						return;
					}
				}

				// All Droidworks rows share one synthesized Episode built from the .jkl files
				// inside dwCD.gob. If that archive is missing, nothing is listed.
				if (JK.GameType == GameType.DW) {
					Episode episode = new Episode("Droidworks", Episode.EpisodeType.Singleplayer);
					string gobName = "dwCD.gob";
					GOB gob = Resource.GetGOB(gobName, true, "InitJK_episodes");
					if (gob != null) {
						foreach (string levelPath in gob.GetFilesWithExtension(".jkl")) {
							string levelName = GOB.GetFileName(levelPath);
							Episode.Entry entry = new Episode.Entry();
							entry.File = levelName;
							entry.Type = Episode.EntryType.Level;
							episode.Entries.Add(entry);
							EpisodeChoice choice = new EpisodeChoice();
							choice.Episode = episode;
							choice.GOBFilename = gobName;
							choice.EpisodeEntry = entry;
							ListViewItem item = new ListViewItem(Path.GetFileName(choice.GOBFilename));
							item.Tag = choice;
							item.SubItems.Add("Droidworks");
							item.SubItems.Add(levelName);
							this.episodeList.Items.Add(item);
						}
					}
				} else if (JK.GameType == GameType.IJIF) {
					// A fixed table of display name, archive and level file. Its seventeen entries
					// are split between two archives.
					indylevel[] levels = {
						new indylevel("CANYONLANDS", "CD1.gob", "00_cyn.cnd"),
						new indylevel("BABYLON", "CD1.gob", "01_bab.cnd"),
						new indylevel("TIAN SHAN RIVER", "CD1.gob", "02_riv.cnd"),
						new indylevel("SHAMBALA SANCTUARY", "CD1.gob", "03_shs.cnd"),
						new indylevel("PALAWAN LAGOON", "CD1.gob", "05_lag.cnd"),
						new indylevel("PALAWAN VOLCANO", "CD1.gob", "06_vol.cnd"),
						new indylevel("PALAWAN TEMPLE", "CD1.gob", "07_tem.cnd"),
						new indylevel("TEOTIAACAN", "CD2.gob", "08_teo.cnd"),
						new indylevel("OLMEC VALLEY", "CD2.gob", "09_olv.cnd"),
						new indylevel("PUDOVKIN SHIP", "CD2.gob", "10_sea.cnd"),
						new indylevel("MEROE PYRAMIDS", "CD2.gob", "11_pyr.cnd"),
						new indylevel("SOLOMON'S MINES", "CD2.gob", "12_sol.cnd"),
						new indylevel("NUB'S TOMB", "CD2.gob", "13_nub.cnd"),
						new indylevel("INFERNAL MACHINE", "CD2.gob", "14_inf.cnd"),
						new indylevel("AETHERIUM", "CD2.gob", "15_aet.cnd"),
						new indylevel("JEEP", "CD2.gob", "16_jep.cnd"),
						new indylevel("RETURN TO PERU", "CD2.gob", "17_pru.cnd")
					};
					Episode episode = new Episode("Infernal Machine", Episode.EpisodeType.Singleplayer);
					foreach (indylevel level in levels) {
						Episode.Entry entry = new Episode.Entry();
						entry.File = level.filename;
						entry.Type = Episode.EntryType.Level;
						episode.Entries.Add(entry);
						EpisodeChoice choice = new EpisodeChoice();
						choice.Episode = episode;
						choice.GOBFilename = level.gobfile;
						choice.EpisodeEntry = entry;
						ListViewItem item = new ListViewItem(Path.GetFileName(choice.GOBFilename));
						item.Tag = choice;
						item.SubItems.Add(Path.GetFileNameWithoutExtension(level.gobfile));
						item.SubItems.Add(level.name);
						this.episodeList.Items.Add(item);
					}
				} else {
					string[] gobFiles = new string[0];
					try {
						// MOTS episodes are .goo archives and the others are .gob. If the listing
						// fails, the error is logged and the loop below sees an empty array.
						gobFiles = Directory.GetFiles(Resource.EpisodeDir, JK.GameType == GameType.MOTS ? "*.goo" : "*.gob");
					} catch {
						Log.Error("Couldn't get episode GOBs from EpisodeDir,  maybe its not good");
					}
					foreach (string gobFile in gobFiles) {
						GOB gob;
						try {
							// Each archive is opened on its own, so one unreadable file is logged
							// and skipped without stopping the rest.
							gob = new GOB(false, gobFile);
						} catch {
							Log.Error(gobFile + " is crap");
							continue;
						}

						Episode episode = null;
						using (Stream episodeStream = gob["episode.jk"]) {
							if (episodeStream != null) episode = new Episode(episodeStream);
						}

						// Without episode.jk, one is synthesized from every .jkl except
						// static.jkl. With a.jkl and b.jkl, the entries get Level 0 and 1, and
						// GotoA and GotoB are -1. Archives with no such levels are skipped.
						if (episode == null) {
							List<string> levelFiles = new List<string>();
							foreach (string file in gob) {
								if (file.EndsWith(".jkl", StringComparison.InvariantCultureIgnoreCase) && !GOB.GetFileName(file).Equals("static.jkl", StringComparison.InvariantCultureIgnoreCase)) {
									levelFiles.Add(file);
								}
							}
							if (levelFiles.Count == 0) continue;
							Log.Warning("GOB " + Path.GetFileName(gob.path) + " contains JKLs but no episode.jk;  constructing one");
							episode = new Episode(Path.GetFileNameWithoutExtension(gob.path), Episode.EpisodeType.JediTraining);
							foreach (string levelFile in levelFiles) {
								Episode.Entry entry = new Episode.Entry();
								entry.CDSong = 0;
								entry.Type = Episode.EntryType.Level;
								entry.Level = levelFiles.IndexOf(levelFile);
								entry.File = GOB.GetFileName(levelFile);
								entry.LightPow = 0;
								entry.DarkPow = 0;
								entry.GotoA = -1;
								entry.GotoB = -1;
								episode.Entries.Add(entry);
							}
						}

						// String lookups are optional and keyed by the level file name without its
						// extension, so "level.jkl" is looked up as "level".
						UNI cogStrings = null;
						Stream cogStringsStream = gob["misc\\cogstrings.uni"];
						if (cogStringsStream != null) cogStrings = new UNI("cogstrings.uni", cogStringsStream);

						foreach (Episode.Entry entry in episode.Entries) {
							string title;
							if (entry.Type == Episode.EntryType.Cutscene) {
								title = "Cutscene: " + entry.Level.ToString() + ": " + entry.File;
							} else if (entry.Type == Episode.EntryType.Decide) {
								title = "Decide";
							} else if (cogStrings != null) {
								title = cogStrings.Get(Path.GetFileNameWithoutExtension(entry.File));
							} else {
								title = entry.File;
							}
							EpisodeChoice choice = new EpisodeChoice();
							choice.Episode = episode;
							choice.GOBFilename = gobFile;
							choice.EpisodeEntry = entry;
							// Filter index 1 keeps only singleplayer episodes, index 2 drops them,
							// and index 0, which Main_Load sets, keeps all.
							if (this.episodeFilterGame.SelectedIndex == 1 && choice.Episode.Type != Episode.EpisodeType.Singleplayer) continue;
							if (this.episodeFilterGame.SelectedIndex == 2 && choice.Episode.Type == Episode.EpisodeType.Singleplayer) continue;
							ListViewItem item = new ListViewItem(Path.GetFileName(gobFile));
							item.Tag = choice;
							item.SubItems.Add(episode.Title);
							item.SubItems.Add(title);
							this.episodeList.Items.Add(item);
						}
					}
				}
			} catch (Exception ex) {
				// Any failure during initialization ends it after whatever was already registered;
				// it is only logged.
				Log.Error(ex);
				// Because this returns from the catch, whatever was registered before the failure
				// stays registered, and the finally block still re-enables browsing.
				return;
			} finally {
				this.browseJKPath.Enabled = true;
				this.Update();
			}
		}

		/// <summary>
		/// Looks only one folder level deep under the static dump directory and compares bare file
		/// names ignoring case. It returns true at the first match and throws if that dump
		/// directory does not exist.
		/// </summary>
		private bool ExistsInStaticDump(string filename, bool cd2) {
			foreach (var dir in Directory.GetDirectories(Path.Combine(ValvilioMain.indydumppath, ValvilioMain.indystaticsubname))) {
				foreach (var file in Directory.GetFiles(dir)) {
					if (Path.GetFileName(file).Equals(Path.GetFileName(filename), StringComparison.InvariantCultureIgnoreCase)) {
						return true;
					}
				}
			}
			return false;
		}

		public void DumpIndyFiles(string subdir, bool cd2) {
		}

		/// <summary>
		/// Casts directly between the combobox index and the enum, so the combobox items must stay
		/// in DebugGUIMode order.
		/// </summary>
		public DebugGUIMode DebugGUI {
			get { return (DebugGUIMode)engineDebugInfo.SelectedIndex; }
			set { engineDebugInfo.SelectedIndex = (int)value; }
		}

		/// <summary>
		/// Runs while UpdateGUI is true and copies saved settings into fields and cheat checkboxes.
		/// startingup is true only while the visible option controls are assigned.
		/// </summary>
		void Main_Load(object sender, EventArgs e) {
			ValvilioMain.ValvilioRunning = true;
			this.UpdateGUI = true;

			this.mouseInverted = Valvilio.Properties.Settings.Default.MouseInverted;
			this.allowCutscenes = Valvilio.Properties.Settings.Default.AllowCutscenes;
			// -nomusic has already turned music off (Program.Main); the setting does not turn it back on.
			Audio.AllowMusic = Audio.AllowMusic && Valvilio.Properties.Settings.Default.AllowMusic;
			this.vsync = Valvilio.Properties.Settings.Default.VSync;
			this.isHintBubbles = Valvilio.Properties.Settings.Default.HintBubbles;
			this.isTutorial = Valvilio.Properties.Settings.Default.Tutorial;
			this.cheatDumbAI.Checked = Valvilio.Properties.Settings.Default.DumbAI;
			this.cheatInvunerable.Checked = Valvilio.Properties.Settings.Default.Invulnerability;
			this.cheatGibbing.Checked = Valvilio.Properties.Settings.Default.Gibbing;
			this.cheatDKMode.Checked = Valvilio.Properties.Settings.Default.DKMode;
			this.cheatCSpawnsActors.Checked = Valvilio.Properties.Settings.Default.CSpawnActors;
			this.cheatSlomoCam.Checked = Valvilio.Properties.Settings.Default.SloMoCam;
			this.cheatAutoBadass.Checked = Valvilio.Properties.Settings.Default.AutoBadass;
			
			// The log-level combobox index is the numeric Log.Type value, which may already
			// reflect a -loglevel flag.
			this.loglevelcombo.SelectedIndex = (int)Log.LogLevel;
			this.episodeFilterGame.SelectedIndex = 0;

			// Upscaling is both offered and switched on only when xBR is available.
			this.textureUpscale.Enabled = xBR.IsAvailable;
			this.textureUpscale.Checked = xBR.IsAvailable;

			pluginList_SelectedIndexChanged(this.pluginList, new EventArgs());

			this.changingGameType = true;
			// The flag is raised around this assignment, as in InitJK, so setting the initial
			// index does not go through the normal game-type change path.
			this.gametype.SelectedIndex = (int)JK.GameType;
			this.changingGameType = false;

			this.startingup = true;
			this.mouseInvertCheckbox.Checked = mouseInverted;
			this.DebugGUI = DebugGUIMode.None;
			this.hintbubbles.Checked = isHintBubbles;
			this.renderVSync.Checked = this.vsync;
			this.allowCutscenes = false;
			this.allowMusicCheckbox.Enabled = true;
			this.allowMusicCheckbox.Checked = Audio.AllowMusic;
			this.allowSoundCheckbox.Checked = Audio.AllowSound;
			this.vr.Checked = Program.VR;
			this.startingup = false;

			this.UpdateGUI = false;
		}

		/// <summary>
		/// Makes up to 1000 random draws and loads the first row that is a Level entry. If the list
		/// holds only cutscenes or decide entries, it gives up silently after the last draw.
		/// </summary>
		public void LoadRandomLevel() {
			if (this.episodeList.Items.Count == 0) return;
			for (var i = 0; i < 1000; i++) {
				var item = this.episodeList.Items[Program.random.Next(this.episodeList.Items.Count)];
				if (item == null) continue;
				var episode = item.Tag as EpisodeChoice;
				if (episode == null) continue;
				if (episode.EpisodeEntry.Type != Episode.EntryType.Level) continue;
				// The renderer is shut down before the archive lookup and load, in the same order
				// InitJK uses for a launched level.
				Game.WorldRenderer.Shutdown();
				Log.Info("LoadRandomLevel gob " + episode.GOBFilename + ", jkl " + episode.EpisodeEntry.File);
				GOB gob = Resource.GetGOB(episode.GOBFilename, true, "LoadRandomLevel");
				LoadLevel(gob, episode.EpisodeEntry.File, episode.Episode.Type);
				break;
			}
		}

		/// <summary>
		/// Expands each precached COG into precache entries for the resources its symbols name.
		/// Symbol types are compared ignoring case, other types are ignored, and every entry is
		/// registered with the local flag false.
		/// </summary>
		private void PrecacheCOGResourceLists(bool fromStatic) {
			foreach (var item in Resource.GetPrecacheList(Resource.PrecacheType.Cog, fromStatic)) {
				bool _local = false;
				var stream = Resource.GetFile(item.Name);
				// A listed COG that cannot be found is skipped, not treated as an error.
				if (stream == null) continue;
				var cog = new COG(item.Name, stream);
				foreach (var symbol in cog.Symbols) {
					if (symbol.Type.Equals("sound", StringComparison.InvariantCultureIgnoreCase)) Resource.RegisterPrecacheEntry(Resource.PrecacheType.Sound, _local, symbol.Value.Text);
					else if (symbol.Type.Equals("model", StringComparison.InvariantCultureIgnoreCase)) Resource.RegisterPrecacheEntry(Resource.PrecacheType.Model, _local, symbol.Value.Text);
					else if (symbol.Type.Equals("keyframe", StringComparison.InvariantCultureIgnoreCase)) Resource.RegisterPrecacheEntry(Resource.PrecacheType.KeyFrame, _local, symbol.Value.Text);
					else if (symbol.Type.Equals("material", StringComparison.InvariantCultureIgnoreCase)) Resource.RegisterPrecacheEntry(Resource.PrecacheType.Material, _local, symbol.Value.Text);
					else if (symbol.Type.Equals("aiclass", StringComparison.InvariantCultureIgnoreCase)) Resource.RegisterPrecacheEntry(Resource.PrecacheType.AIClass, _local, symbol.Value.Text);
					else if (symbol.Type.Equals("template", StringComparison.InvariantCultureIgnoreCase)) Resource.RegisterPrecacheEntry(Resource.PrecacheType.Template, _local, symbol.Value.Text);
				}
			}
		}
	}
}
