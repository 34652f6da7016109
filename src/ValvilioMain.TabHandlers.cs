using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Valvilio.GUI;

namespace Valvilio
{
	public partial class ValvilioMain : BaseForm
	{
		/// <summary>
		/// What the debug overlay shows; the value is the index in the engineDebugInfo combo box.
		/// </summary>
		public enum DebugGUIMode
		{
			None = 0,
			COG,
			Performance,
			Object
		}

		/// <summary>
		/// One row of the episode list: the archive that holds the level, the episode it is
		/// part of, and the entry within that episode. The list item's Tag holds it.
		/// </summary>
		public class EpisodeChoice
		{
			public string GOBFilename;
			public Episode Episode;
			public Episode.Entry EpisodeEntry;
		}

		/// <summary>
		/// A level of the Infernal Machine table: its display name, archive and level file.
		/// </summary>
		private class indylevel
		{
			public string name;
			public string gobfile;
			public string filename;

			public indylevel(string name, string gobfile, string filename)
			{
				this.name = name;
				this.gobfile = gobfile;
				this.filename = filename;
			}
		}

		/// <summary>
		/// The level LoadLevel last loaded, or null; the Last Level button and -lastlevel reload
		/// it. It is kept in the user settings, so it lasts across runs.
		/// </summary>
		public EpisodeChoice LastLevelChoice
		{
			get
			{
				Valvilio.Properties.Settings settings = Valvilio.Properties.Settings.Default;
				if (string.IsNullOrEmpty(settings.LastLevelJKL))
					return null;
				EpisodeChoice last = new EpisodeChoice();
				last.GOBFilename = string.IsNullOrEmpty(settings.LastLevelGOB) ? null : settings.LastLevelGOB;
				last.Episode = new Episode(Path.GetFileNameWithoutExtension(settings.LastLevelJKL), (Episode.EpisodeType)settings.LastLevelEpisodeType);
				last.EpisodeEntry = new Episode.Entry();
				last.EpisodeEntry.File = settings.LastLevelJKL;
				last.EpisodeEntry.Type = Episode.EntryType.Level;
				return last;
			}
			set
			{
				Valvilio.Properties.Settings settings = Valvilio.Properties.Settings.Default;
				settings.LastLevelGOB = value != null && value.GOBFilename != null ? value.GOBFilename : string.Empty;
				settings.LastLevelJKL = value != null ? value.EpisodeEntry.File : string.Empty;
				settings.LastLevelEpisodeType = value != null && value.Episode != null ? (int)value.Episode.Type : (int)Episode.EpisodeType.Singleplayer;
			}
		}

		/// <summary>
		/// The game type combo index that was selected when LastLevelChoice was loaded (kept in
		/// the user settings too).
		/// </summary>
		public int LastGameTypeIndex
		{
			get { return Valvilio.Properties.Settings.Default.LastGameType; }
			set { Valvilio.Properties.Settings.Default.LastGameType = value; }
		}

		/// <summary>
		/// True while the Thing Animator tab is the one shown in the side panel.
		/// </summary>
		public bool IsOnThingAnimatorTab
		{
			get { return tabControl1 != null && tabControl1.SelectedTab == tabThingAnim; }
		}

		/// <summary>
		/// A KEY file column: the value with six decimals, invariant culture, right-aligned in
		/// 13 characters (the width of the column headers such as "           x:").
		/// </summary>
		public static string paddeddoublestring(double d)
		{
			return d.ToString("0.000000", CultureInfo.InvariantCulture).PadLeft(13);
		}

		/// <summary>
		/// Loads one level: patches the mods need, the renderer, templates, inventory, the static
		/// level and then the level itself. loadingLevel is raised while it works, so the renderer
		/// shows its loading screen.
		/// </summary>
		public void LoadLevel(GOB gob, string jklfile, Episode.EpisodeType episodeType)
		{
			// loadingLevel is set and the renderer repainted at once, so the loading state shows
			// before the slow work starts. The finally block clears it even if loading throws or
			// returns early.
			loadingLevel = true;
			worldRenderer1.Invalidate();
			worldRenderer1.Update();

			Audio.Channel lavaChannel = null;
			try
			{
				// Play loading ambience
				if (Program.LaunchSounds)
					lavaChannel = Audio.PlaySound("00techamb04.wav", Audio.DimensionMode._2D, true, false);

				Game.GameType = episodeType;

				// Some mod episodes need their patch GOBs loaded before the rest of the
				// episode. A missing patch only logs a warning.
				List<string> modsNeeded = new List<string>();
				if (gob != null)
				{
					string goName = Path.GetFileName(gob.path);
					if (goName.Equals("A Jedi's Discovery.gob", StringComparison.InvariantCultureIgnoreCase))
						modsNeeded.Add("Obi Wan1 (this is the patch).gob");
					if (goName.Equals("A Jedi's Discovery2.gob", StringComparison.InvariantCultureIgnoreCase))
						modsNeeded.Add("AJD2.gob");
					if (goName.StartsWith("AJD3", StringComparison.InvariantCultureIgnoreCase))
						modsNeeded.Add("AJD3(patch).gob");
					if (goName.Equals("shelva.gob", StringComparison.InvariantCultureIgnoreCase))
						modsNeeded.Add("shelvapatch10.gob");
					if (goName.Equals("baronrpg.gob", StringComparison.InvariantCultureIgnoreCase))
						modsNeeded.Add("rpgcode.gob");
					if (goName.Equals("Leia.gob", StringComparison.InvariantCultureIgnoreCase))
						modsNeeded.Add("Leiaxtra.gob");
				}
				// Patch archives given with -patch come after the automatic ones.
				modsNeeded.AddRange(PatchFileGOBs);
				foreach (string modGobName in modsNeeded)
				{
					GOB modGob = Resource.AddGOB(modGobName, true, "LoadLevel_patch", false);
					if (modGob == null)
					{
						Log.Warning("Wanted to auto-load patch " + modGobName + " but it couldn't be found");
						continue;
					}
					Log.Info("Auto-loaded patch " + modGobName);
				}

				// The renderer is reset before the JKL is opened, so an early return on a bad
				// stream leaves a fresh, empty renderer.
				worldRenderer1.Shutdown();
				worldRenderer1.Init();

				Stream jklStream = Resource.GetFile(jklfile);
				if (jklStream == null)
				{
					Log.Error("Bad jkl stream " + jklfile);
					return;
				}

				PluginManager.OnStartLevelPre();

				// Thing templates
				JK.InitTemplates();

				Stream invStream = Resource.GetFile("items.dat");
				if (invStream == null)
				{
					Log.Error("Can't find items.dat; substituting dummy/default inventory bins");
				}
				// A null stream is passed through on purpose: default bins are then substituted.
				InventoryBinSet invBinSet = new InventoryBinSet(invStream);

				JKL staticJkl = null;
				Stream staticJklStream = Resource.GetFile("static.jkl");
				if (staticJklStream != null)
					staticJkl = new JKL("static.jkl", staticJklStream, invBinSet, worldRenderer1.renderer, null);

				JKL jkl = new JKL(jklfile, jklStream, invBinSet, worldRenderer1.renderer, staticJkl);

				Resource.Precache();

				worldRenderer1.Load(jkl);

				PluginManager.OnStartLevelPost();

				// Remember the level for the Last Level button and -lastlevel.
				EpisodeChoice last = new EpisodeChoice();
				last.GOBFilename = gob != null ? gob.path : null;
				last.Episode = new Episode(Path.GetFileNameWithoutExtension(jklfile), episodeType);
				last.EpisodeEntry = new Episode.Entry();
				last.EpisodeEntry.File = jklfile;
				LastLevelChoice = last;
				LastGameTypeIndex = gametype.SelectedIndex < 0 ? 0 : gametype.SelectedIndex;
				lastlevelButton.Enabled = true;

				currentLevelFile.Text = (gob != null ? Path.GetFileName(gob.path) + " : " : string.Empty) + jklfile;
				FillActorList();
			}
			finally
			{
				if (lavaChannel != null)
				{
					lavaChannel.Stop();
					lavaChannel = null;
				}
				loadingLevel = false;
				worldRenderer1.Invalidate();
				worldRenderer1.Update();
			}
		}

		/// <summary>
		/// Fills the Fun tab's actor list with the names of every actor template.
		/// </summary>
		private void FillActorList()
		{
			transformActorList.BeginUpdate();
			transformActorList.Items.Clear();
			Template[] templates = JK.GetAllActorTemplates();
			if (templates != null)
			{
				List<string> names = new List<string>();
				foreach (Template t in templates)
					if (t != null && !names.Contains(t.Name)) names.Add(t.Name);
				names.Sort(StringComparer.InvariantCultureIgnoreCase);
				transformActorList.Items.AddRange(names.ToArray());
			}
			transformActorList.EndUpdate();
		}

		#region Main tab

		private void initialLaunch_Tick(object sender, EventArgs e)
		{
			WaitingForInitialInit = false;
			worldRenderer1.Invalidate();
			initialLaunch.Stop();
			// Initialisation runs from a 1 ms one-shot timer instead of the constructor, so the
			// form is shown and painted before the slow resource load starts.
			InitJK(true);
		}

		private void episodeList_MouseClick(object sender, MouseEventArgs e)
		{
			ListViewItem lvi = episodeList.GetItemAt(e.X, e.Y);
			if (lvi == null)
				return;
			EpisodeChoice ec = lvi.Tag as EpisodeChoice;
			if (ec == null || ec.EpisodeEntry == null)
				return;
			if (ec.EpisodeEntry.Type != Episode.EntryType.Level)
			{
				Log.Info("Episode entry " + ec.EpisodeEntry.File + " is not a level");
				return;
			}
			LoadChoice(ec, "episodeList");
		}

		private void LoadChoice(EpisodeChoice ec, string reason)
		{
			Game.WorldRenderer.Shutdown();
			GOB gob = string.IsNullOrEmpty(ec.GOBFilename) ? null : Resource.GetGOB(ec.GOBFilename, true, reason);
			LoadLevel(gob, ec.EpisodeEntry.File, ec.Episode != null ? ec.Episode.Type : Episode.EpisodeType.Singleplayer);
		}

		private void episodeFilterGame_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (startingup || !JKInitialized)
				return;
			InitJK(false);
		}

		/// <summary>
		/// Shows only the rows of the episode list whose texts contain the search text. Hidden
		/// rows are kept aside, so clearing the search brings them back.
		/// </summary>
		private void episodeSearch_TextChanged(object sender, EventArgs e)
		{
			string search = episodeSearch.Text.Trim();
			episodeList.BeginUpdate();
			List<ListViewItem> all = new List<ListViewItem>();
			foreach (ListViewItem item in episodeList.Items) all.Add(item);
			all.AddRange(hiddenEpisodeItems);
			hiddenEpisodeItems.Clear();
			episodeList.Items.Clear();
			foreach (ListViewItem item in all)
			{
				bool match = search.Length == 0;
				foreach (ListViewItem.ListViewSubItem sub in item.SubItems)
					if (!match && sub.Text.IndexOf(search, StringComparison.InvariantCultureIgnoreCase) >= 0) match = true;
				if (match) episodeList.Items.Add(item);
				else hiddenEpisodeItems.Add(item);
			}
			episodeList.EndUpdate();
		}
		private List<ListViewItem> hiddenEpisodeItems = new List<ListViewItem>();

		private void gametype_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (changingGameType || startingup || gametype.SelectedIndex < 0)
				return;
			JK.GameType = (GameType)gametype.SelectedIndex;
			indyDynamicSectorLight.Visible = JK.GameType == GameType.IJIF;
			InitJK(true);
		}

		private void browseJKPath_Click(object sender, EventArgs e)
		{
			FolderBrowserDialog fbd = new FolderBrowserDialog();
			fbd.Description = "Select the " + JK.GameType.ToString() + " install path.";
			fbd.ShowNewFolderButton = false;
			if (fbd.ShowDialog() != DialogResult.OK)
				return;

			switch (JK.GameType)
			{
				case GameType.MOTS: Valvilio.NED.GlobalVars.MOTSDir = fbd.SelectedPath; break;
				case GameType.IJIF: Valvilio.NED.GlobalVars.IJIFDir = fbd.SelectedPath; break;
				case GameType.DW: Valvilio.NED.GlobalVars.DWDir = fbd.SelectedPath; break;
				default: Valvilio.NED.GlobalVars.JKDir = fbd.SelectedPath; break;
			}
			Valvilio.NED.Options.SaveSettings(true);

			InitJK(true);
		}

		private void randomlevelbutton_Click(object sender, EventArgs e)
		{
			LoadRandomLevel();
		}

		private void lastlevelButton_Click(object sender, EventArgs e)
		{
			EpisodeChoice last = LastLevelChoice;
			if (last == null)
				return;
			LoadChoice(last, "lastlevel");
		}

		private void shutdownlevelbutton_Click(object sender, EventArgs e)
		{
			Game.WorldRenderer.Shutdown();
			currentLevelFile.Text = string.Empty;
			worldRenderer1.Invalidate();
		}

		/// <summary>
		/// Opens the loaded level in the editor, starting the editor if it is not running (the
		/// game loop then runs it alongside), and shuts the level down in the game. A loose level
		/// opens from disk; a level inside a GOB opens as "archive&gt;inner path", the editor's own
		/// form for a file in a container, so nothing is extracted.
		/// </summary>
		private void openlevelinNED_Click(object sender, EventArgs e)
		{
			EpisodeChoice last = LastLevelChoice;
			if (Game.Level == null || last == null)
				return;
			string file = Resource.LocateDiskFile(last.EpisodeEntry.File);
			if (file == null)
			{
				GOB gob;
				using (Stream s = Resource.GetFile(last.EpisodeEntry.File, out gob)) { }
				if (gob == null)
				{
					Log.Error("Can't find " + last.EpisodeEntry.File + " to open in the editor");
					return;
				}
				file = Path.GetFullPath(gob.path) + ">" + gob.FindFile(last.EpisodeEntry.File);
			}
			Valvilio.NED.GlobalVars.CreateNED();
			if (!Valvilio.NED.GlobalVars.NedMain.AskSave())
				return;
			// The editor reloads the shared resources (Resource.Cleanup disposes the loaded
			// models), so the game's level is shut down first.
			shutdownlevelbutton_Click(sender, e);
			Valvilio.NED.Options.SetMOTS(JK.GameType == GameType.MOTS);
			Valvilio.NED.GlobalVars.NedMain.performopen(file);
		}

		private void loglevelcombo_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (loglevelcombo.SelectedIndex >= 0)
				Log.LogLevel = (Log.Type)loglevelcombo.SelectedIndex;
		}

		private void mouseInvertCheckbox_CheckedChanged(object sender, EventArgs e)
		{
			if (startingup)
				return;
			mouseInverted = (sender as CheckBox).Checked;
		}

		private void allowMusicCheckbox_CheckedChanged(object sender, EventArgs e)
		{
			if (startingup)
				return;
			Audio.AllowMusic = (sender as CheckBox).Checked;
			if (!Audio.AllowMusic)
				Audio.StopSong();
		}

		private void allowSoundCheckbox_CheckedChanged(object sender, EventArgs e)
		{
			if (startingup)
				return;
			Audio.AllowSound = (sender as CheckBox).Checked;
			if (!Audio.AllowSound)
				Audio.StopAllSounds(false);
		}

		private void vr_CheckedChanged(object sender, EventArgs e)
		{
			if (startingup || vr.Checked == Program.VR)
				return;
			Program.VR = vr.Checked;
			Program.ForceUpdateVRRequest = true;
			MessageBox.Show(this, "The VR setting takes effect when Valvilio is started again.", "VR", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		private void masterVolumeSlider_ValueChanged(object sender, EventArgs e)
		{
			mastervollabel.Text = "Master Volume: " + masterVolumeSlider.Value.ToString() + "%";
			if (updatingControls)
				return;
			Audio.MasterVolume = masterVolumeSlider.Value / 100.0;
		}

		#endregion

		#region Renderer tab

		private void fieldOfViewSlider_ValueChanged(object sender, EventArgs e)
		{
			fieldOfViewLabel.Text = "Field of View: " + (sender as TrackBar).Value.ToString() + "°";
		}

		private void fieldOfViewDefault_Click(object sender, EventArgs e)
		{
			fieldOfViewSlider.Value = 70;
		}

		private void antialiasingDefault_Click(object sender, EventArgs e)
		{
			antialiasingSlider.Value = 2;
		}

		private void antialiasingSlider_ValueChanged(object sender, EventArgs e)
		{
			int v = (sender as TrackBar).Value;
			if (v == 0)
				antialiasingLabel.Text = "Antialiasing: off";
			else
				antialiasingLabel.Text = "Antialiasing: " + ((int)Math.Pow(2, v)).ToString() + "x";
		}

		/// <summary>
		/// Cached textures are dropped so they are rebuilt with the new filtering setting; the
		/// world renderer also drops the models' buffers that name the old textures.
		/// </summary>
		private void textureSettingChanged(object sender, EventArgs e)
		{
			if (Game.WorldRenderer != null)
				Game.WorldRenderer.DeleteAllTextures();
		}

		private void gpuMipmaps_CheckedChanged(object sender, EventArgs e)
		{
			textureSettingChanged(sender, e);
		}

		private void textureUpscale_CheckedChanged(object sender, EventArgs e)
		{
			textureSettingChanged(sender, e);
		}

		private void renderVSync_CheckedChanged(object sender, EventArgs e)
		{
			vsync = renderVSync.Checked;
		}

		private void strengthSlider_ValueChanged(object sender, EventArgs e)
		{
			bloomStrengthLabel.Text = "Bloom Strength: " + bloomStrength.Value.ToString() + "%";
			bumpmapStrengthlabel.Text = "Bumpmap Strength: " + bumpmapStrength.Value.ToString() + "%";
			shadowStrengthLabel.Text = "Shadow Strength: " + shadowStrength.Value.ToString() + "%";
		}

		private void precacheTextures_Click(object sender, EventArgs e)
		{
			if (Game.Level == null)
				return;
			Resource.PrecacheTextures(false);
		}

		/// <summary>
		/// Sets every look-related control to either the modern look (enhanced) or the look of
		/// the original game (nostalgic).
		/// </summary>
		private void ApplyLookPreset(bool enhanced)
		{
			bilinearFiltering.Checked = enhanced;
			anisotropicTextures.Checked = enhanced;
			gpuMipmaps.Checked = true;
			if (textureUpscale.Enabled) textureUpscale.Checked = enhanced;
			modelLODs.Checked = enhanced;
			renderBloom.Checked = enhanced;
			rendererBumpMaps.Checked = enhanced;
			rendererBitCrush.Checked = !enhanced;
			lightingShadows.Checked = enhanced;
			lightingShadowsGeo.Checked = enhanced;
			lightingAllLightShadows.Checked = false;
			lightingAllThingShadows.Checked = false;
			lightingColorExtensions.Checked = enhanced;
			lightingDynamic.Checked = true;
			renderParticlesUpgrade.Checked = enhanced;
			staticLightSurfaceEmissive.Checked = true;
			staticLightVertexColored.Checked = enhanced;
			antialiasingSlider.Value = enhanced ? 2 : 0;
			fieldOfViewSlider.Value = 70;
			gamma.Value = 1.0m;
			exposure.Value = 1.0m;
		}

		private void autoconfigureEnhanced_Click(object sender, EventArgs e)
		{
			ApplyLookPreset(true);
		}

		private void autoconfigureNostalgic_Click(object sender, EventArgs e)
		{
			ApplyLookPreset(false);
		}

		#endregion

		#region Cell & Portal tab

		private void renderMarkCam_Click(object sender, EventArgs e)
		{
			worldRenderer1.MarkCamera();
		}

		private void renderClearCam_Click(object sender, EventArgs e)
		{
			worldRenderer1.ClearMarkedCamera();
		}

		private void cpdebug_ValueChanged(object sender, EventArgs e)
		{
			cpdebugstartLabel.Text = "Start: " + cpdebugStart.Value.ToString();
			cpdebugEndLabel.Text = "End: " + cpdebugEnd.Value.ToString();
		}

		#endregion

		#region Fun tab

		/// <summary>
		/// Transforms the player into the first actor template whose name contains one of the
		/// fragments, in the order given; logs when the loaded game has none.
		/// </summary>
		private void TransformIntoMatching(params string[] fragments)
		{
			if (Game.LocalPlayer == null)
				return;
			Template[] templates = JK.GetAllActorTemplates();
			if (templates != null)
			{
				foreach (string fragment in fragments)
					foreach (Template t in templates)
						if (t != null && t.Name.IndexOf(fragment, StringComparison.InvariantCultureIgnoreCase) >= 0)
						{
							Game.LocalPlayer.TransformInto(t.Name);
							return;
						}
			}
			Log.Warning("No actor template matches " + string.Join("/", fragments));
		}

		private void transformBobaFett_Click(object sender, EventArgs e)
		{
			TransformIntoMatching("bobafett", "boba", "fett");
		}

		private void transformMynok_Click(object sender, EventArgs e)
		{
			if (Game.LocalPlayer == null) return;
			Game.LocalPlayer.TransformInto("mynok");
		}

		private void transformSentry_Click(object sender, EventArgs e)
		{
			if (Game.LocalPlayer == null) return;
			Game.LocalPlayer.TransformInto("robotsentry");
		}

		private void transformRandom_Click(object sender, EventArgs e)
		{
			if (Game.LocalPlayer == null) return;
			Template t = JK.GetRandomActorTemplate();
			if (t != null)
				Game.LocalPlayer.TransformInto(t.Name);
		}

		private void transformDarkJedi_Click(object sender, EventArgs e)
		{
			TransformIntoMatching("jerec", "maw", "sariss", "yun", "gorc", "pic", "boc", "darkjedi");
		}

		private void transformTurret_Click(object sender, EventArgs e)
		{
			TransformIntoMatching("turret");
		}

		public void cheatGiveEverything_Click(object sender, EventArgs e)
		{
			if (Game.LocalPlayer == null)
				return;

			foreach (InventoryBin b in Game.LocalPlayer.Inventory)
			{
				Flex invId = Flex.From(b.ID);

				// Under MOTS, bin 93 is set to 0 instead of being filled.
				if (JK.GameType == GameType.MOTS && b.ID == 93)
				{
					Game.LocalPlayer.SetInventory(invId, Flex.From(0));
					continue;
				}

				double invMax = Game.LocalPlayer.GetInventoryMax(invId).AsDouble;

				// Each bin is marked available before it is raised, then filled by its own
				// maximum.
				Game.LocalPlayer.SetInventoryAvailable(invId, Flex.True);
				Game.LocalPlayer.ChangeInv(invId, Flex.From(invMax));
			}
		}

		private void updatecheats(object sender, EventArgs e)
		{
			if (Game.WorldRenderer != null)
				Game.WorldRenderer.UpdatePlayerCheats();
		}

		#endregion

		#region Engine tab

		private void recordButton_Click(object sender, EventArgs e)
		{
			if (Game.IsRecording)
			{
				recordButton.Text = "Record";
				Game.StopRecording();
				clearButton.Enabled = true;

				recordTrackBar.Enabled = true;
				recordTrackBar.Value = 0;
				// The trackbar range is set to the recorded frame count, so stepping stays within
				// the recording.
				recordTrackBar.Maximum = Game.NumRecordedFrames;
				recordStepBack.Enabled = true;
				recordStepForward.Enabled = true;
				recordPlayButton.Enabled = true;

				// Trigger re-render
				recordTrackBar_ValueChanged(recordTrackBar, new EventArgs());

				// Ghost camera starts at the player's position and aim
				if (Game.LocalPlayer != null)
				{
					Game.WorldRenderer.ghostCamPos = Game.LocalPlayer.Position;
					Game.WorldRenderer.ghostCamOrient = Game.LocalPlayer.AimOrientation;
				}
			}
			else
			{
				recordButton.Text = "Stop";
				// Starting a new recording always discards the previous one first.
				ClearRecording();
				Game.StartRecording();
			}
		}

		private void ClearRecording()
		{
			Game.ClearRecording();

			recordTrackBar.Value = 0;
			recordTrackBar.Maximum = 100;
			recordedFramesLabel.Text = "-no frames-";

			clearButton.Enabled = false;

			recordTrackBar.Enabled = false;
			recordStepBack.Enabled = false;
			recordStepForward.Enabled = false;
			recordPlayButton.Enabled = false;
			recordPlayButton.Text = "Play";
		}

		private void clearButton_Click(object sender, EventArgs e)
		{
			ClearRecording();
		}

		private void recordTrackBar_ValueChanged(object sender, EventArgs e)
		{
			// Shows the frame position and the size in megabytes. For example, 5,242,880 bytes
			// shows as "5.0mb".
			recordedFramesLabel.Text = recordTrackBar.Value.ToString() + "/" + recordTrackBar.Maximum.ToString() + " (" + ((double)Game.RecordedBytes / 1024.0 / 1024.0).ToString("#0.0") + "mb, " + Game.RecordedTime.ToString("#0.0") + "sec)";
		}

		private void recordStepBack_Click(object sender, EventArgs e)
		{
			recordTrackBar.Value = Math.Max(0, recordTrackBar.Value - 1);
		}

		private void recordStepForward_Click(object sender, EventArgs e)
		{
			// Stepping forward stops at Maximum - 1, one short of the trackbar's end.
			recordTrackBar.Value = Math.Max(0, Math.Min(recordTrackBar.Maximum - 1, recordTrackBar.Value + 1));
		}

		private void recordPlayButton_Click(object sender, EventArgs e)
		{
			if (Game.IsAutoPlaying)
			{
				recordPlayButton.Text = "Play";
				Game.IsAutoPlaying = false;
			}
			else
			{
				recordPlayButton.Text = "Stop";
				Game.IsAutoPlaying = true;
			}
		}

		private void destroyEverythingExceptPlayer_Click(object sender, EventArgs e)
		{
			if (Game.Level == null)
				return;
			foreach (Thing t in Game.Level.Things)
				if (t != null && t != Game.LocalPlayer)
					t.Destroy();
		}

		private void engineStatusTimer_Tick(object sender, EventArgs e)
		{
			Rectangle showArea = engineStatus.ClientRectangle;
			// The status list is not refreshed while the mouse is over it, so it stays still while
			// being read.
			if (showArea.Contains(engineStatus.PointToClient(Control.MousePosition)))
				return;

			engineStatus.BeginUpdate();
			engineStatus.Items.Clear();
			engineStatus.Items.Add("Resource: " + Resource.GOBs.Count.ToString() + " gobs, " + Resource.Directories.Count.ToString() + " dirs");
			engineStatus.EndUpdate();
		}

		private void cogMaxSynchronous_ValueChanged(object sender, EventArgs e)
		{
			int v = (sender as TrackBar).Value;
			String s = "COG Synchronicity: ";
			// 0 or below means no time limit per frame, 100 or above means single stepping, and
			// values in between allow 1/v seconds. For example, the default of 20 gives 0.05 s.
			if (v <= 0)
			{
				s += "Infinite";
				COG.MaxSynchronousTime = double.MaxValue;
			}
			else if (v >= 100)
			{
				s += "Single Step";
				COG.MaxSynchronousTime = 0;
			}
			else
			{
				s += v.ToString() + " fps";
				COG.MaxSynchronousTime = 1.0 / (double)v;
			}
			cogMaxSynchronousLabel.Text = s;
		}

		private void cogSyncDefault_Click(object sender, EventArgs e)
		{
			cogMaxSynchronous.Value = 20;
		}

		/// <summary>
		/// Puts the free (spectator) camera back at the player's eye.
		/// </summary>
		private void resetSpectator_Click(object sender, EventArgs e)
		{
			if (Game.WorldRenderer == null || Game.LocalPlayer == null)
				return;
			Game.WorldRenderer.ghostCamPos = Game.LocalPlayer.Position;
			Game.WorldRenderer.ghostCamOrient = Game.LocalPlayer.AimOrientation;
		}

		#endregion

		#region Thing Animator tab

		private void newSFA_Click(object sender, EventArgs e)
		{
			animTimeline1.Reset();
			animTimeline1.Invalidate();
		}

		private void openSFA_Click(object sender, EventArgs e)
		{
			using (OpenFileDialog ofd = new OpenFileDialog())
			{
				ofd.Filter = "Animation workspace (*.sfa)|*.sfa|All files (*.*)|*.*";
				if (ofd.ShowDialog(this) != DialogResult.OK)
					return;
				animTimeline1.Load(ofd.FileName);
				animTimeline1.Invalidate();
			}
		}

		private void saveSFA_Click(object sender, EventArgs e)
		{
			using (SaveFileDialog sfd = new SaveFileDialog())
			{
				sfd.Filter = "Animation workspace (*.sfa)|*.sfa|All files (*.*)|*.*";
				sfd.DefaultExt = "sfa";
				if (sfd.ShowDialog(this) != DialogResult.OK)
					return;
				animTimeline1.Save(sfd.FileName);
			}
		}

		private void animLoadKey_Click(object sender, EventArgs e)
		{
			using (OpenFileDialog ofd = new OpenFileDialog())
			{
				ofd.Filter = "Keyframe files (*.key)|*.key|All files (*.*)|*.*";
				if (ofd.ShowDialog(this) != DialogResult.OK)
					return;
				using (Stream s = File.OpenRead(ofd.FileName))
				{
					Animation anim = new Animation(Path.GetFileName(ofd.FileName), s);
					animTimeline1.Import(anim);
				}
				animTimeline1.Invalidate();
			}
		}

		/// <summary>
		/// Saves the timeline as a KEY file, with the chosen thing's puppet for the joint count.
		/// </summary>
		private void animSaveKey_Click(object sender, EventArgs e)
		{
			using (SaveFileDialog sfd = new SaveFileDialog())
			{
				sfd.Filter = "Keyframe files (*.key)|*.key|All files (*.*)|*.*";
				sfd.DefaultExt = "key";
				if (sfd.ShowDialog(this) != DialogResult.OK)
					return;
				Thing thing = animTimeline1.Thing;
				animTimeline1.Export(Path.GetFileName(sfd.FileName)).Save(sfd.FileName, thing?.Model, thing?.AnimClass);
			}
		}

		/// <summary>
		/// Keys the pose shown at the reference time on every unlocked node track, so it stays
		/// when other keyframes move.
		/// </summary>
		private void animSnapshot_Click(object sender, EventArgs e)
		{
			foreach (AnimTimeline.Track track in animTimeline1.Tracks)
			{
				if (track.ModelNodeId < 0 || track.Locked)
					continue;
				track.GetOrCreate(animTimeline1.ReferenceTime);
			}
			animTimeline1.Invalidate();
		}

		/// <summary>
		/// Mirrors every keyframe of the unlocked tracks in time (t becomes Duration - t), so the
		/// animation plays backwards.
		/// </summary>
		private void animReverse_Click(object sender, EventArgs e)
		{
			double duration = animTimeline1.Duration;
			foreach (AnimTimeline.Track track in animTimeline1.Tracks)
			{
				if (track.Locked)
					continue;
				foreach (AnimTimeline.Keyframe k in track)
					k.Time = duration - k.Time;
				track.Sort((a, b) => a.Time.CompareTo(b.Time));
			}
			animTimeline1.Invalidate();
		}

		private void animDuration_ValueChanged(object sender, EventArgs e)
		{
			if (animTimeline1.UpdatingControls)
				return;
			animTimeline1.Duration = (double)animDuration.Value;
		}

		private void animTimeSnap_ValueChanged(object sender, EventArgs e)
		{
			if (animTimeline1.UpdatingControls || animTimeSnap.Value <= 0)
				return;
			animTimeline1.TimeSnap = (double)animTimeSnap.Value;
		}

		private void trackValue_ValueChanged(object sender, EventArgs e)
		{
			if (animTimeline1.UpdatingControls)
				return;
			animTimeline1.UpdateFrame();
		}

		private void trackMarker_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (animTimeline1.UpdatingControls || trackMarker.SelectedIndex < 0)
				return;
			AnimTimeline.Track track = animTimeline1.SelectedTrack;
			if (track == null)
				return;
			AnimTimeline.Keyframe kf = track.GetOrCreate(animTimeline1.ReferenceTime);
			kf.MarkerId = (Animation.MarkerType)Enum.Parse(typeof(Animation.MarkerType), (string)trackMarker.SelectedItem);
			animTimeline1.Invalidate();
		}

		#endregion

		#region Plugins tab

		/// <summary>
		/// Fills the detail boxes from the selected plugin, or empties them when none is selected.
		/// </summary>
		private void pluginList_SelectedIndexChanged(object sender, EventArgs e)
		{
			Plugin plugin = null;
			if (pluginList.SelectedItems.Count > 0)
				plugin = pluginList.SelectedItems[0].Tag as Plugin;

			pluginDetailsGroup.Enabled = plugin != null;
			pluginAttributions.Items.Clear();
			pluginPermissions.Items.Clear();
			if (plugin == null || plugin.info == null)
			{
				pluginDetailsName.Text = string.Empty;
				pluginDetailsAuthor.Text = string.Empty;
				pluginDetailsAuthorEmail.Text = string.Empty;
				pluginDetailsHomepage.Text = string.Empty;
				pluginDetailsDesc.Text = string.Empty;
				pluginDetailsEnabled.Checked = false;
				pluginDetailsAutoupdate.Checked = false;
				pluginDetailsVerified.BackColor = SystemColors.Control;
				toolTip1.SetToolTip(pluginDetailsVerified, string.Empty);
				return;
			}

			Plugin.Info info = plugin.info;
			pluginDetailsName.Text = info.name;
			pluginDetailsAuthor.Text = info.author;
			pluginDetailsAuthorEmail.Text = info.authorEmail;
			pluginDetailsHomepage.Text = info.homepageURL;
			pluginDetailsDesc.Text = info.desc;
			pluginDetailsEnabled.Checked = true;
			pluginDetailsAutoupdate.Checked = !string.IsNullOrEmpty(info.autoupdateURL);

			// Attributions are one per line, "what: who".
			foreach (string line in (info.attributions ?? string.Empty).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int colon = line.IndexOf(':');
				ListViewItem item = new ListViewItem(colon < 0 ? line.Trim() : line.Substring(0, colon).Trim());
				item.SubItems.Add(colon < 0 ? string.Empty : line.Substring(colon + 1).Trim());
				pluginAttributions.Items.Add(item);
			}

			foreach (Plugin.PluginPurpose purpose in Enum.GetValues(typeof(Plugin.PluginPurpose)))
				pluginPermissions.Items.Add(purpose.ToString(), (info.purpose & purpose) != 0);

			bool verified = plugin.validation != Plugin.QueryResult.BadPlugin && plugin.validation != Plugin.QueryResult.SelfSigned && plugin.validation != Plugin.QueryResult.ValidateFail;
			pluginDetailsVerified.BackColor = verified ? Color.LimeGreen : (plugin.validation == Plugin.QueryResult.SelfSigned ? Color.Gold : Color.IndianRed);
			toolTip1.SetToolTip(pluginDetailsVerified, plugin.validation.ToString());
		}

		/// <summary>
		/// Opens the selected plugin's homepage, or the folder that holds it.
		/// </summary>
		private void pluginDetailsBrowseTo_Click(object sender, EventArgs e)
		{
			if (pluginList.SelectedItems.Count == 0)
				return;
			Plugin plugin = pluginList.SelectedItems[0].Tag as Plugin;
			if (plugin == null)
				return;
			try
			{
				if (plugin.info != null && !string.IsNullOrEmpty(plugin.info.homepageURL))
					Process.Start(plugin.info.homepageURL);
				else if (!string.IsNullOrEmpty(plugin.FullPath))
					Process.Start(Path.GetDirectoryName(plugin.FullPath));
			}
			catch (Exception ex)
			{
				Log.Error(ex);
			}
		}

		#endregion
	}
}
