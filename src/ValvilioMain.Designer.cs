using System;
using System.Drawing;
using System.Windows.Forms;
using Valvilio.GUI;

namespace Valvilio
{
	public partial class ValvilioMain : BaseForm
	{
		#region Control factories

		/// <summary>
		/// Names, places and sizes a control, and adds it to its parent.
		/// </summary>
		private static T Place<T>(Control parent, T control, string name, int x, int y, int w, int h) where T : Control
		{
			control.Name = name;
			control.Location = new Point(x, y);
			control.Size = new Size(w, h);
			if (parent != null)
				parent.Controls.Add(control);
			return control;
		}

		private static TabPage NewTab(TabControl tabs, string name, string text)
		{
			TabPage page = new TabPage();
			page.Name = name;
			page.Text = text;
			page.Padding = new Padding(3);
			page.AutoScroll = true;
			page.UseVisualStyleBackColor = true;
			tabs.TabPages.Add(page);
			return page;
		}

		private static GroupBox NewGroup(Control parent, string name, string text, int x, int y, int w, int h)
		{
			GroupBox group = Place(parent, new GroupBox(), name, x, y, w, h);
			group.Text = text;
			return group;
		}

		/// <summary>
		/// The initial state is set before the handler is attached, so building the form runs
		/// no handler.
		/// </summary>
		private static CheckBox NewCheck(Control parent, string name, string text, int x, int y, bool isChecked, EventHandler changed = null)
		{
			CheckBox check = Place(parent, new CheckBox(), name, x, y, 100, 17);
			check.AutoSize = true;
			check.Text = text;
			check.Checked = isChecked;
			check.UseVisualStyleBackColor = true;
			if (changed != null)
				check.CheckedChanged += changed;
			return check;
		}

		private static Button NewButton(Control parent, string name, string text, int x, int y, int w, EventHandler click = null)
		{
			Button button = Place(parent, new Button(), name, x, y, w, 23);
			button.Text = text;
			button.UseVisualStyleBackColor = true;
			if (click != null)
				button.Click += click;
			return button;
		}

		private static Label NewLabel(Control parent, string name, string text, int x, int y)
		{
			Label label = Place(parent, new Label(), name, x, y, 100, 13);
			label.AutoSize = true;
			label.Text = text;
			return label;
		}

		private static TrackBar NewSlider(Control parent, string name, int x, int y, int w, int min, int max, int value, int tick, EventHandler changed = null)
		{
			TrackBar slider = Place(parent, new TrackBar(), name, x, y, w, 45);
			slider.Minimum = min;
			slider.Maximum = max;
			slider.Value = value;
			slider.TickFrequency = tick;
			slider.SmallChange = 1;
			slider.LargeChange = Math.Max(1, tick);
			if (changed != null)
				slider.ValueChanged += changed;
			return slider;
		}

		private static T NewNumber<T>(Control parent, T number, string name, int x, int y, int w, decimal min, decimal max, decimal value, int decimals, decimal increment, EventHandler changed = null) where T : NumericUpDown
		{
			Place(parent, number, name, x, y, w, 20);
			number.DecimalPlaces = decimals;
			number.Minimum = min;
			number.Maximum = max;
			number.Increment = increment;
			number.Value = value;
			if (changed != null)
				number.ValueChanged += changed;
			return number;
		}

		private static ComboBox NewCombo(Control parent, string name, int x, int y, int w, string[] items, EventHandler changed = null)
		{
			ComboBox combo = Place(parent, new ComboBox(), name, x, y, w, 21);
			combo.DropDownStyle = ComboBoxStyle.DropDownList;
			combo.Items.AddRange(items);
			if (changed != null)
				combo.SelectedIndexChanged += changed;
			return combo;
		}

		private static TextBox NewText(Control parent, string name, int x, int y, int w, int h = 20, bool readOnly = false)
		{
			TextBox text = Place(parent, new TextBox(), name, x, y, w, h);
			text.ReadOnly = readOnly;
			if (h > 20)
			{
				text.Multiline = true;
				text.ScrollBars = ScrollBars.Vertical;
			}
			return text;
		}

		private static ListView NewListView(Control parent, string name, int x, int y, int w, int h)
		{
			ListView list = Place(parent, new ListView(), name, x, y, w, h);
			list.View = View.Details;
			list.FullRowSelect = true;
			list.GridLines = true;
			list.MultiSelect = false;
			list.HideSelection = false;
			list.UseCompatibleStateImageBehavior = false;
			return list;
		}

		private static ColumnHeader NewColumn(ListView list, string text, int width)
		{
			ColumnHeader column = new ColumnHeader();
			column.Text = text;
			column.Width = width;
			list.Columns.Add(column);
			return column;
		}

		private const AnchorStyles AnchorTopWide = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
		private const AnchorStyles AnchorFill = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

		#endregion

		/// <summary>
		/// Builds the whole form: the world renderer on the left, and on the right the side panel
		/// with the Main, Renderer, Cell &amp; Portal, Fun, Engine, Thing Animator, Audio and
		/// Plugins tabs. The defaults here are the ones the engine reads until Main_Load applies
		/// the saved settings.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.toolTip1 = new ToolTip(this.components);
			this.initialLaunch = new Timer(this.components);
			this.engineStatusTimer = new Timer(this.components);

			this.SuspendLayout();

			// The renderer and the side panel share a split container; hiding the side panel
			// moves the renderer onto the form (SidePanelVisible).
			this.splitContainer1 = new SplitContainer();
			this.splitContainer1.Name = "splitContainer1";
			this.splitContainer1.Dock = DockStyle.Fill;
			this.splitContainer1.Size = new Size(1420, 619);
			this.splitContainer1.FixedPanel = FixedPanel.Panel2;
			this.splitContainer1.SuspendLayout();

			this.worldRenderer1 = new WorldRenderer();
			this.worldRenderer1.Name = "worldRenderer1";
			this.worldRenderer1.Text = "worldRenderer1";
			this.worldRenderer1.Dock = DockStyle.Fill;
			this.splitContainer1.Panel1.Controls.Add(this.worldRenderer1);

			this.tabControl1 = new TabControl();
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.Dock = DockStyle.Fill;
			this.tabControl1.SuspendLayout();
			this.splitContainer1.Panel2.Controls.Add(this.tabControl1);

			this.tabMain = NewTab(this.tabControl1, "tabMain", "Main");
			this.tabRenderer = NewTab(this.tabControl1, "tabRenderer", "Renderer");
			this.tabCellPortal = NewTab(this.tabControl1, "tabCellPortal", "Cell && Portal");
			this.tabFun = NewTab(this.tabControl1, "tabFun", "Fun");
			this.tabEngine = NewTab(this.tabControl1, "tabEngine", "Engine");
			this.tabThingAnim = NewTab(this.tabControl1, "tabThingAnim", "Thing Animator");
			this.tabAudio = NewTab(this.tabControl1, "tabAudio", "Audio");
			this.tabPlugins = NewTab(this.tabControl1, "tabPlugins", "Plugins");

			InitializeMainTab();
			InitializeRendererTab();
			InitializeCellPortalTab();
			InitializeFunTab();
			InitializeEngineTab();
			InitializeThingAnimTab();
			InitializeAudioTab();
			InitializePluginsTab();

			this.initialLaunch.Interval = 1;
			this.initialLaunch.Tick += this.initialLaunch_Tick;
			this.initialLaunch.Enabled = true;
			this.engineStatusTimer.Interval = 750;
			this.engineStatusTimer.Tick += this.engineStatusTimer_Tick;
			this.engineStatusTimer.Enabled = true;

			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(1420, 619);
			this.Controls.Add(this.splitContainer1);
			this.splitContainer1.SplitterDistance = 978;
			this.Name = "ValvilioMain";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Valvilio";
			this.FormClosing += this.Main_FormClosing;
			this.Load += this.Main_Load;

			this.tabControl1.ResumeLayout(false);
			this.splitContainer1.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		private void InitializeMainTab()
		{
			TabPage page = this.tabMain;

			this.gametype = NewCombo(page, "gametype", 6, 6, 150, new[] { "Jedi Knight", "Mysteries of the Sith", "Infernal Machine", "Droidworks" });
			this.gametype.SelectedIndex = 0;
			this.gametype.SelectedIndexChanged += this.gametype_SelectedIndexChanged;
			this.browseJKPath = NewButton(page, "browseJKPath", "Game Path...", 162, 5, 90, this.browseJKPath_Click);
			this.episodeFilterGame = NewCombo(page, "episodeFilterGame", 258, 6, 164, new[] { "All episodes", "Singleplayer only", "Multiplayer only" });
			this.episodeFilterGame.SelectedIndex = 0;
			this.episodeFilterGame.SelectedIndexChanged += this.episodeFilterGame_SelectedIndexChanged;

			this.label21 = NewLabel(page, "label21", "Search:", 6, 36);
			this.episodeSearch = NewText(page, "episodeSearch", 56, 33, 366);
			this.episodeSearch.Anchor = AnchorTopWide;
			this.episodeSearch.TextChanged += this.episodeSearch_TextChanged;

			this.episodeList = NewListView(page, "episodeList", 6, 58, 416, 240);
			this.episodeList.Anchor = AnchorTopWide;
			this.columnHeader3 = NewColumn(this.episodeList, "GOB", 100);
			this.columnHeader1 = NewColumn(this.episodeList, "Episode", 130);
			this.columnHeader2 = NewColumn(this.episodeList, "Level", 160);
			this.episodeList.MouseClick += this.episodeList_MouseClick;

			this.label20 = NewLabel(page, "label20", "Level:", 6, 308);
			this.currentLevelFile = NewText(page, "currentLevelFile", 56, 305, 366, 20, true);
			this.currentLevelFile.Anchor = AnchorTopWide;

			this.lastlevelButton = NewButton(page, "lastlevelButton", "Last Level", 6, 331, 100, this.lastlevelButton_Click);
			this.lastlevelButton.Enabled = this.LastLevelChoice != null;
			this.randomlevelbutton = NewButton(page, "randomlevelbutton", "Random Level", 112, 331, 100, this.randomlevelbutton_Click);
			this.shutdownlevelbutton = NewButton(page, "shutdownlevelbutton", "Shutdown Level", 218, 331, 100, this.shutdownlevelbutton_Click);
			this.openlevelinNED = NewButton(page, "openlevelinNED", "Open in NED", 324, 331, 98, this.openlevelinNED_Click);

			this.mouseInvertCheckbox = NewCheck(page, "mouseInvertCheckbox", "Mouse Invert", 6, 364, true, this.mouseInvertCheckbox_CheckedChanged);
			this.hintbubbles = NewCheck(page, "hintbubbles", "Hint Bubbles", 120, 364, false);
			this.tutorial = NewCheck(page, "tutorial", "Tutorial", 230, 364, false);
			this.vr = NewCheck(page, "vr", "VR (needs restart)", 310, 364, Program.VR, this.vr_CheckedChanged);

			this.label3 = NewLabel(page, "label3", "Log level:", 6, 393);
			this.loglevelcombo = NewCombo(page, "loglevelcombo", 70, 390, 120, Enum.GetNames(typeof(Log.Type)), this.loglevelcombo_SelectedIndexChanged);

			this.loglist = Place(page, new ListBox(), "loglist", 6, 418, 416, 160);
			this.loglist.Anchor = AnchorFill;
			this.loglist.HorizontalScrollbar = true;
			this.loglist.IntegralHeight = false;
		}

		private void InitializeRendererTab()
		{
			TabPage page = this.tabRenderer;

			this.groupBox1 = NewGroup(page, "groupBox1", "Render Passes", 3, 3, 140, 112);
			this.renderBaseGeometry = NewCheck(this.groupBox1, "renderBaseGeometry", "Base Geometry", 6, 19, true);
			this.renderSpecial = NewCheck(this.groupBox1, "renderSpecial", "Special", 6, 42, true);
			this.renderTranslucentSurfaces = NewCheck(this.groupBox1, "renderTranslucentSurfaces", "Translucent Surfaces", 6, 65, true);
			this.renderThings = NewCheck(this.groupBox1, "renderThings", "Things", 6, 88, true);

			this.groupBox2 = NewGroup(page, "groupBox2", "Lighting", 149, 3, 276, 230);
			this.lightingDynamic = NewCheck(this.groupBox2, "lightingDynamic", "Dynamic Lights", 6, 19, true);
			this.lightingColorExtensions = NewCheck(this.groupBox2, "lightingColorExtensions", "Color Extensions", 130, 19, true);
			this.groupBox4 = NewGroup(this.groupBox2, "groupBox4", "Static - Level", 6, 42, 130, 135);
			this.staticLightVertex = NewCheck(this.groupBox4, "staticLightVertex", "Vertex", 6, 19, true);
			this.staticLightVertexColored = NewCheck(this.groupBox4, "staticLightVertexColored", "Colored", 6, 42, true);
			this.staticLightSurfaceExtra = NewCheck(this.groupBox4, "staticLightSurfaceExtra", "Surface Extra", 6, 65, true);
			this.staticLightSectorExtra = NewCheck(this.groupBox4, "staticLightSectorExtra", "Sector Extra", 6, 88, true);
			this.staticLightSurfaceEmissive = NewCheck(this.groupBox4, "staticLightSurfaceEmissive", "Surface Emissive", 6, 111, true);
			this.groupBox5 = NewGroup(this.groupBox2, "groupBox5", "Static - Thing", 140, 42, 130, 90);
			this.staticLightThingSelf = NewCheck(this.groupBox5, "staticLightThingSelf", "Self", 6, 19, true);
			this.staticLightThingSectorAmbient = NewCheck(this.groupBox5, "staticLightThingSectorAmbient", "Sector Ambient", 6, 42, true);
			this.staticLightThingSectorExtra = NewCheck(this.groupBox5, "staticLightThingSectorExtra", "Sector Extra", 6, 65, true);
			this.indyDynamicSectorLight = NewCheck(this.groupBox2, "indyDynamicSectorLight", "Dynamic Sector Light", 6, 183, true);
			this.indyDynamicSectorLight.Visible = false;

			this.groupBox7 = NewGroup(page, "groupBox7", "Effects", 3, 239, 422, 236);
			this.lightingShadows = NewCheck(this.groupBox7, "lightingShadows", "Shadows", 6, 19, true);
			this.lightingShadowsGeo = NewCheck(this.groupBox7, "lightingShadowsGeo", "Level geometry shadows", 6, 42, true);
			this.lightingAllLightShadows = NewCheck(this.groupBox7, "lightingAllLightShadows", "All lights cast shadows", 6, 65, false);
			this.lightingAllThingShadows = NewCheck(this.groupBox7, "lightingAllThingShadows", "All things cast shadows", 6, 88, false);
			this.shadowStrengthLabel = NewLabel(this.groupBox7, "shadowStrengthLabel", "Shadow Strength", 6, 111);
			this.shadowStrength = NewSlider(this.groupBox7, "shadowStrength", 6, 127, 190, 0, 100, 60, 10, this.strengthSlider_ValueChanged);
			this.renderParticlesUpgrade = NewCheck(this.groupBox7, "renderParticlesUpgrade", "Particle upgrade", 6, 175, true);
			this.modelLODs = NewCheck(this.groupBox7, "modelLODs", "Model LODs", 6, 198, true);

			this.renderBloom = NewCheck(this.groupBox7, "renderBloom", "Bloom", 210, 19, true);
			this.bloomStrengthLabel = NewLabel(this.groupBox7, "bloomStrengthLabel", "Bloom Strength", 210, 39);
			this.bloomStrength = NewSlider(this.groupBox7, "bloomStrength", 210, 55, 200, 0, 100, 40, 10, this.strengthSlider_ValueChanged);
			this.rendererBumpMaps = NewCheck(this.groupBox7, "rendererBumpMaps", "Bump maps", 210, 100, true);
			this.bumpmapStrengthlabel = NewLabel(this.groupBox7, "bumpmapStrengthlabel", "Bumpmap Strength", 210, 120);
			this.bumpmapStrength = NewSlider(this.groupBox7, "bumpmapStrength", 210, 136, 200, 0, 100, 40, 10, this.strengthSlider_ValueChanged);
			this.rendererBitCrush = NewCheck(this.groupBox7, "rendererBitCrush", "Bit crush", 210, 181, false);
			this.label12 = NewLabel(this.groupBox7, "label12", "Gamma", 210, 208);
			this.gamma = NewNumber(this.groupBox7, new NumericUpDown(), "gamma", 256, 206, 50, 0.1m, 4m, 1.0m, 2, 0.05m);
			this.label13 = NewLabel(this.groupBox7, "label13", "Exposure", 310, 208);
			this.exposure = NewNumber(this.groupBox7, new NumericUpDown(), "exposure", 362, 206, 50, 0.1m, 8m, 1.0m, 2, 0.05m);

			this.anisotropicTextures = NewCheck(page, "anisotropicTextures", "Anisotropic texture filtering", 6, 484, true, this.textureSettingChanged);
			this.bilinearFiltering = NewCheck(page, "bilinearFiltering", "Bilinear filtering", 200, 484, true, this.textureSettingChanged);
			this.gpuMipmaps = NewCheck(page, "gpuMipmaps", "GPU Mipmaps", 6, 507, true, this.gpuMipmaps_CheckedChanged);
			this.textureUpscale = NewCheck(page, "textureUpscale", "Texture Upscale", 110, 507, false, this.textureUpscale_CheckedChanged);
			this.renderVSync = NewCheck(page, "renderVSync", "VSync", 230, 507, true, this.renderVSync_CheckedChanged);
			this.precacheTextures = NewButton(page, "precacheTextures", "Precache Textures", 300, 503, 120, this.precacheTextures_Click);

			this.fieldOfViewLabel = NewLabel(page, "fieldOfViewLabel", "Field of View", 6, 536);
			this.fieldOfViewSlider = NewSlider(page, "fieldOfViewSlider", 6, 552, 330, 1, 179, 70, 10, this.fieldOfViewSlider_ValueChanged);
			this.fieldOfViewSlider.SmallChange = 5;
			this.fieldOfViewSlider.LargeChange = 15;
			this.fieldOfViewDefault = NewButton(page, "fieldOfViewDefault", "Default", 345, 552, 75, this.fieldOfViewDefault_Click);

			this.antialiasingLabel = NewLabel(page, "antialiasingLabel", "Antialiasing", 6, 600);
			this.antialiasingSlider = NewSlider(page, "antialiasingSlider", 6, 616, 330, 0, 3, 2, 1, this.antialiasingSlider_ValueChanged);
			this.antialiasingDefault = NewButton(page, "antialiasingDefault", "Default", 345, 616, 75, this.antialiasingDefault_Click);

			this.autoconfigureEnhanced = NewButton(page, "autoconfigureEnhanced", "Enhanced Look", 6, 668, 130, this.autoconfigureEnhanced_Click);
			this.autoconfigureNostalgic = NewButton(page, "autoconfigureNostalgic", "Nostalgic Look", 142, 668, 130, this.autoconfigureNostalgic_Click);
			this.generateOBJ = NewButton(page, "generateOBJ", "Export OBJ...", 300, 668, 120, this.generateOBJ_Click);

			this.toolTip1.SetToolTip(this.autoconfigureEnhanced, "Filtering, bloom, bump maps, shadows and the other modern effects on.");
			this.toolTip1.SetToolTip(this.autoconfigureNostalgic, "The look of the original game: unfiltered textures, no modern effects.");
			this.toolTip1.SetToolTip(this.generateOBJ, "Export the loaded level and its things as OBJ, MTL and TGA files.");
			this.strengthSlider_ValueChanged(this, EventArgs.Empty);
		}

		private void InitializeCellPortalTab()
		{
			TabPage page = this.tabCellPortal;

			this.renderCellAndPortal = NewCheck(page, "renderCellAndPortal", "Cell && Portal", 6, 6, true);
			this.useCPlib = NewCheck(page, "useCPlib", "Use the native visibility library", 130, 6, true);
			this.renderMarkCam = NewButton(page, "renderMarkCam", "Mark Camera", 6, 29, 100, this.renderMarkCam_Click);
			this.renderClearCam = NewButton(page, "renderClearCam", "Clear Camera", 112, 29, 100, this.renderClearCam_Click);

			this.cellportalDebugTools = NewGroup(page, "cellportalDebugTools", "Debug (marked camera)", 3, 60, 422, 150);
			this.cpdebugstartLabel = NewLabel(this.cellportalDebugTools, "cpdebugstartLabel", "Start", 6, 19);
			this.cpdebugStart = NewSlider(this.cellportalDebugTools, "cpdebugStart", 6, 35, 410, 0, 64, 0, 4, this.cpdebug_ValueChanged);
			this.cpdebugEndLabel = NewLabel(this.cellportalDebugTools, "cpdebugEndLabel", "End", 6, 80);
			this.cpdebugEnd = NewSlider(this.cellportalDebugTools, "cpdebugEnd", 6, 96, 410, 0, 64, 64, 4, this.cpdebug_ValueChanged);
			this.cpSingleLevel = NewCheck(this.cellportalDebugTools, "cpSingleLevel", "Single level", 300, 17, false);

			this.groupBox9 = NewGroup(page, "groupBox9", "Adjoins", 3, 216, 200, 112);
			this.adjoinAccepted = NewCheck(this.groupBox9, "adjoinAccepted", "Accepted", 6, 19, true);
			this.adjoinRejectedNormal = NewCheck(this.groupBox9, "adjoinRejectedNormal", "Rejected: normal", 6, 42, false);
			this.adjoinRejectedViewClip = NewCheck(this.groupBox9, "adjoinRejectedViewClip", "Rejected: view clip", 6, 65, false);
			this.adjoinRejectedFrustum = NewCheck(this.groupBox9, "adjoinRejectedFrustum", "Rejected: frustum", 6, 88, false);

			this.cplevelinfo = NewLabel(page, "cplevelinfo", string.Empty, 210, 222);
			this.cpdebug_ValueChanged(this, EventArgs.Empty);
		}

		private void InitializeFunTab()
		{
			TabPage page = this.tabFun;

			this.groupBox3 = NewGroup(page, "groupBox3", "Transform Player", 3, 3, 133, 240);
			this.transformBobaFett = NewButton(this.groupBox3, "transformBobaFett", "Boba Fett", 6, 19, 120, this.transformBobaFett_Click);
			this.transformMynok = NewButton(this.groupBox3, "transformMynok", "Mynok", 6, 46, 120, this.transformMynok_Click);
			this.transformSentry = NewButton(this.groupBox3, "transformSentry", "Sentry", 6, 73, 120, this.transformSentry_Click);
			this.transformDarkJedi = NewButton(this.groupBox3, "transformDarkJedi", "Dark Jedi", 6, 100, 120, this.transformDarkJedi_Click);
			this.transformTurret = NewButton(this.groupBox3, "transformTurret", "Turret", 6, 127, 120, this.transformTurret_Click);
			this.transformMax = NewButton(this.groupBox3, "transformMax", "Max", 6, 154, 120, this.transformMax_Click);
			this.transformRandom = NewButton(this.groupBox3, "transformRandom", "Random", 6, 181, 120, this.transformRandom_Click);
			this.transformPowerups = NewCheck(this.groupBox3, "transformPowerups", "By Powerup", 6, 212, false);

			this.transformActorList = Place(page, new ListBox(), "transformActorList", 3, 249, 133, 320);
			this.transformActorList.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
			this.transformActorList.IntegralHeight = false;
			this.transformActorList.SelectedIndexChanged += this.transformActorList_SelectedIndexChanged;

			this.groupBox6 = NewGroup(page, "groupBox6", "Cheats", 142, 3, 283, 240);
			this.cheatInvunerable = NewCheck(this.groupBox6, "cheatInvunerable", "Invulnerability", 6, 19, false, this.updatecheats);
			this.cheatMagSealed = NewCheck(this.groupBox6, "cheatMagSealed", "Magnetically sealed", 6, 42, false, this.updatecheats);
			this.cheatDumbAI = NewCheck(this.groupBox6, "cheatDumbAI", "Dumb AI", 6, 65, false);
			this.cheatDKMode = NewCheck(this.groupBox6, "cheatDKMode", "DK mode", 6, 88, false);
			this.cheatGibbing = NewCheck(this.groupBox6, "cheatGibbing", "Gibbing", 6, 111, false);
			this.cheatCSpawnsActors = NewCheck(this.groupBox6, "cheatCSpawnsActors", "C key spawns actors", 6, 134, false);
			this.cheatSlomoCam = NewCheck(this.groupBox6, "cheatSlomoCam", "Slow-motion camera", 6, 157, false);
			this.cheatAutoBadass = NewCheck(this.groupBox6, "cheatAutoBadass", "Everything on respawn", 6, 180, false);
			this.cheatGiveEverything = NewButton(this.groupBox6, "cheatGiveEverything", "Give Everything", 150, 17, 120, this.cheatGiveEverything_Click);

			this.neo = NewCheck(page, "neo", "I know Kung Fu", 148, 252, false);
			this.enablePlayerAI = NewCheck(page, "enablePlayerAI", "Player AI", 148, 275, false);
			this.enableRightClickAIAttack = NewCheck(page, "enableRightClickAIAttack", "Right-click makes AI attack", 148, 298, false);
		}

		private void InitializeEngineTab()
		{
			TabPage page = this.tabEngine;

			this.engineSectorBVH = NewCheck(page, "engineSectorBVH", "Sector BVH", 6, 6, true);
			this.engineSectorBVHRenderDebug = NewCheck(page, "engineSectorBVHRenderDebug", "Render Debug", 120, 6, false);
			this.engineThingBVH = NewCheck(page, "engineThingBVH", "Thing BVH", 6, 29, true);
			this.engineThingBVHRenderDebug = NewCheck(page, "engineThingBVHRenderDebug", "Render Debug", 120, 29, false);
			this.engineRaycastRightClickDebug = NewCheck(page, "engineRaycastRightClickDebug", "Right-click raycast debug", 6, 52, false);
			this.engineRaycastStartingSector = NewCheck(page, "engineRaycastStartingSector", "Raycast from starting sector", 200, 52, false);
			this.engineDrawAIDebug = NewCheck(page, "engineDrawAIDebug", "Draw AI debug", 6, 75, false);
			this.physicsDrawDebugInfo = NewCheck(page, "physicsDrawDebugInfo", "Draw Physics Debug Info", 200, 75, true);

			this.label23 = NewLabel(page, "label23", "Debug info:", 6, 103);
			this.engineDebugInfo = NewCombo(page, "engineDebugInfo", 80, 100, 140, Enum.GetNames(typeof(DebugGUIMode)));
			this.engineDebugInfo.SelectedIndex = (int)DebugGUIMode.None;

			this.cogMaxSynchronousLabel = NewLabel(page, "cogMaxSynchronousLabel", "COG Synchronicity", 6, 130);
			this.cogMaxSynchronous = NewSlider(page, "cogMaxSynchronous", 6, 146, 330, 0, 100, 20, 10, this.cogMaxSynchronous_ValueChanged);
			this.cogSyncDefault = NewButton(page, "cogSyncDefault", "Default Sync", 342, 146, 80, this.cogSyncDefault_Click);

			this.recordButton = NewButton(page, "recordButton", "Record", 6, 196, 60, this.recordButton_Click);
			this.recordPlayButton = NewButton(page, "recordPlayButton", "Play", 72, 196, 60, this.recordPlayButton_Click);
			this.recordPlayButton.Enabled = false;
			this.recordStepBack = NewButton(page, "recordStepBack", "<", 138, 196, 30, this.recordStepBack_Click);
			this.recordStepBack.Enabled = false;
			this.recordStepForward = NewButton(page, "recordStepForward", ">", 174, 196, 30, this.recordStepForward_Click);
			this.recordStepForward.Enabled = false;
			this.clearButton = NewButton(page, "clearButton", "Clear", 210, 196, 60, this.clearButton_Click);
			this.clearButton.Enabled = false;
			this.recordedFramesLabel = NewLabel(page, "recordedFramesLabel", "-no frames-", 276, 201);
			this.recordTrackBar = NewSlider(page, "recordTrackBar", 6, 224, 416, 0, 100, 0, 10, this.recordTrackBar_ValueChanged);
			this.recordTrackBar.Enabled = false;

			this.destroyEverythingExceptPlayer = NewButton(page, "destroyEverythingExceptPlayer", "Destroy all things except player", 6, 274, 200, this.destroyEverythingExceptPlayer_Click);
			this.simCloneWorld = NewButton(page, "simCloneWorld", "Clone World", 212, 274, 100, this.simCloneWorld_Click);
			this.resetSpectator = NewButton(page, "resetSpectator", "Reset Spectator", 318, 274, 104, this.resetSpectator_Click);

			this.executeCogGroup = NewGroup(page, "executeCogGroup", "Execute COG", 3, 304, 422, 110);
			this.executeCogText = NewText(this.executeCogGroup, "executeCogText", 6, 19, 410, 56);
			this.executeCogText.Font = new Font(FontFamily.GenericMonospace, 9f);
			this.executeCogExecute = NewButton(this.executeCogGroup, "executeCogExecute", "Execute", 341, 80, 75, this.executeCogExecute_Click);

			this.engineStatus = Place(page, new ListBox(), "engineStatus", 6, 420, 416, 150);
			this.engineStatus.Anchor = AnchorFill;
			this.engineStatus.IntegralHeight = false;
		}

		private void InitializeThingAnimTab()
		{
			TabPage page = this.tabThingAnim;

			this.newSFA = NewButton(page, "newSFA", "New", 6, 6, 60, this.newSFA_Click);
			this.openSFA = NewButton(page, "openSFA", "Open...", 72, 6, 60, this.openSFA_Click);
			this.saveSFA = NewButton(page, "saveSFA", "Save...", 138, 6, 60, this.saveSFA_Click);
			this.animLoadKey = NewButton(page, "animLoadKey", "Load KEY...", 228, 6, 95, this.animLoadKey_Click);
			this.animSaveKey = NewButton(page, "animSaveKey", "Save KEY...", 327, 6, 95, this.animSaveKey_Click);

			this.animChooseThing = NewCheck(page, "animChooseThing", "Choose Thing", 6, 35, false);
			this.animChooseThing.Appearance = Appearance.Button;
			this.animChooseThing.AutoSize = false;
			this.animChooseThing.Size = new Size(95, 23);
			this.animChooseThing.TextAlign = ContentAlignment.MiddleCenter;
			this.chosenThingLabel = NewLabel(page, "chosenThingLabel", "Chosen Thing: none", 108, 40);

			this.label6 = NewLabel(page, "label6", "Duration", 6, 67);
			this.animDuration = NewNumber(page, new NumericUpDown(), "animDuration", 60, 65, 70, 0.01m, 10000m, 10m, 2, 0.1m, this.animDuration_ValueChanged);
			this.label10 = NewLabel(page, "label10", "Time snap", 140, 67);
			this.animTimeSnap = NewNumber(page, new NumericUpDown(), "animTimeSnap", 200, 65, 70, 0.001m, 10m, 0.1m, 3, 0.01m, this.animTimeSnap_ValueChanged);
			this.animLooping = NewCheck(page, "animLooping", "Loop", 285, 66, false);
			this.animPlay = NewCheck(page, "animPlay", "Play", 345, 66, false);

			this.label11 = NewLabel(page, "label11", "Sync sound", 6, 96);
			this.animSyncSound = NewText(page, "animSyncSound", 72, 93, 200);
			this.animSnapshot = NewButton(page, "animSnapshot", "Snapshot", 280, 91, 68, this.animSnapshot_Click);
			this.animReverse = NewButton(page, "animReverse", "Reverse", 354, 91, 68, this.animReverse_Click);

			this.smoothkeyframes = NewCheck(page, "smoothkeyframes", "Smooth keyframes", 6, 122, true);
			this.animatorFramePreview = NewCheck(page, "animatorFramePreview", "Frame preview", 140, 122, true);
			this.animatorAutoScroll = NewCheck(page, "animatorAutoScroll", "Auto scroll", 260, 122, true);

			this.animTrackControls = NewGroup(page, "animTrackControls", "Track", 3, 145, 422, 100);
			this.animTrackControls.Enabled = false;
			this.label7 = NewLabel(this.animTrackControls, "label7", "Position", 6, 22);
			this.trackPosX = NewNumber(this.animTrackControls, new DraggableNumericUpDown(), "trackPosX", 80, 20, 105, -100000m, 100000m, 0m, 4, 0.001m, this.trackValue_ValueChanged);
			this.trackPosY = NewNumber(this.animTrackControls, new DraggableNumericUpDown(), "trackPosY", 190, 20, 105, -100000m, 100000m, 0m, 4, 0.001m, this.trackValue_ValueChanged);
			this.trackPosZ = NewNumber(this.animTrackControls, new DraggableNumericUpDown(), "trackPosZ", 300, 20, 105, -100000m, 100000m, 0m, 4, 0.001m, this.trackValue_ValueChanged);
			this.label8 = NewLabel(this.animTrackControls, "label8", "Orientation", 6, 48);
			this.trackOrientP = NewNumber(this.animTrackControls, new DraggableNumericUpDown(), "trackOrientP", 80, 46, 105, -100000m, 100000m, 0m, 3, 0.5m, this.trackValue_ValueChanged);
			this.trackOrientY = NewNumber(this.animTrackControls, new DraggableNumericUpDown(), "trackOrientY", 190, 46, 105, -100000m, 100000m, 0m, 3, 0.5m, this.trackValue_ValueChanged);
			this.trackOrientR = NewNumber(this.animTrackControls, new DraggableNumericUpDown(), "trackOrientR", 300, 46, 105, -100000m, 100000m, 0m, 3, 0.5m, this.trackValue_ValueChanged);
			this.label9 = NewLabel(this.animTrackControls, "label9", "Marker", 6, 74);
			// The marker names are added by the constructor, in Animation.MarkerType order.
			this.trackMarker = NewCombo(this.animTrackControls, "trackMarker", 80, 71, 215, new string[0]);
			this.trackMarker.SelectedIndexChanged += this.trackMarker_SelectedIndexChanged;

			this.animTimeline1 = Place(page, new AnimTimeline(), "animTimeline1", 3, 251, 422, 320);
			this.animTimeline1.Anchor = AnchorFill;
		}

		private void InitializeAudioTab()
		{
			TabPage page = this.tabAudio;

			this.allowMusicCheckbox = NewCheck(page, "allowMusicCheckbox", "Allow Music", 6, 6, true, this.allowMusicCheckbox_CheckedChanged);
			this.allowSoundCheckbox = NewCheck(page, "allowSoundCheckbox", "Allow Sound", 120, 6, true, this.allowSoundCheckbox_CheckedChanged);
			this.mastervollabel = NewLabel(page, "mastervollabel", "Master Volume", 6, 34);
			this.masterVolumeSlider = NewSlider(page, "masterVolumeSlider", 6, 50, 416, 0, 100, 100, 10, this.masterVolumeSlider_ValueChanged);

			this.engineAudioGeometry = NewCheck(page, "engineAudioGeometry", "Level geometry occludes sound", 6, 100, true);
			this.engineAutoAudioEnvironment = NewCheck(page, "engineAutoAudioEnvironment", "Automatic audio environment (reverb)", 6, 123, true);
			this.audioDoppler = NewCheck(page, "audioDoppler", "Doppler effect", 6, 146, true);

			this.youTubeButton2 = Place(page, new YouTubeButton(), "youTubeButton2", 6, 176, 42, 30);
			// Clicking opens URL, and no video address is set, so the button stays hidden until one is.
			this.youTubeButton2.Visible = this.youTubeButton2.URL.Length != 0;
			this.masterVolumeSlider_ValueChanged(this, EventArgs.Empty);
		}

		private void InitializePluginsTab()
		{
			TabPage page = this.tabPlugins;

			this.pluginList = NewListView(page, "pluginList", 6, 6, 416, 150);
			this.pluginList.Anchor = AnchorTopWide;
			this.columnHeader4 = NewColumn(this.pluginList, "X", 20);
			this.columnHeader5 = NewColumn(this.pluginList, "Name", 100);
			this.columnHeader6 = NewColumn(this.pluginList, "Author", 80);
			this.columnHeader7 = NewColumn(this.pluginList, "Description", 110);
			this.columnHeader8 = NewColumn(this.pluginList, "Version", 50);
			this.columnHeader11 = NewColumn(this.pluginList, "Requires", 55);
			this.pluginList.SelectedIndexChanged += this.pluginList_SelectedIndexChanged;

			this.pluginDetailsGroup = NewGroup(page, "pluginDetailsGroup", "Details", 3, 162, 422, 410);
			this.pluginDetailsGroup.Anchor = AnchorFill;
			GroupBox g = this.pluginDetailsGroup;
			this.label4 = NewLabel(g, "label4", "Name", 6, 22);
			this.pluginDetailsName = NewText(g, "pluginDetailsName", 80, 19, 300, 20, true);
			this.pluginDetailsVerified = Place(g, new PictureBox(), "pluginDetailsVerified", 390, 19, 20, 20);
			this.pluginDetailsVerified.BorderStyle = BorderStyle.FixedSingle;
			this.label19 = NewLabel(g, "label19", "Verified", 372, 42);
			this.label5 = NewLabel(g, "label5", "Author", 6, 48);
			this.pluginDetailsAuthor = NewText(g, "pluginDetailsAuthor", 80, 45, 280, 20, true);
			this.label14 = NewLabel(g, "label14", "E-mail", 6, 74);
			this.pluginDetailsAuthorEmail = NewText(g, "pluginDetailsAuthorEmail", 80, 71, 280, 20, true);
			this.label15 = NewLabel(g, "label15", "Homepage", 6, 100);
			this.pluginDetailsHomepage = NewText(g, "pluginDetailsHomepage", 80, 97, 280, 20, true);
			this.pluginDetailsBrowseTo = NewButton(g, "pluginDetailsBrowseTo", "Browse", 366, 95, 50, this.pluginDetailsBrowseTo_Click);
			this.label16 = NewLabel(g, "label16", "Description", 6, 126);
			this.pluginDetailsDesc = NewText(g, "pluginDetailsDesc", 80, 123, 336, 60, true);

			// Enabled and auto-update have no state behind them in PluginManager; they only show
			// what the plugin reports.
			this.pluginDetailsEnabled = NewCheck(g, "pluginDetailsEnabled", "Enabled", 80, 189, false);
			this.pluginDetailsEnabled.AutoCheck = false;
			this.pluginDetailsAutoupdate = NewCheck(g, "pluginDetailsAutoupdate", "Auto-update", 170, 189, false);
			this.pluginDetailsAutoupdate.AutoCheck = false;

			this.label17 = NewLabel(g, "label17", "Purposes", 6, 214);
			this.pluginPermissions = Place(g, new CheckedListBox(), "pluginPermissions", 80, 212, 336, 64);
			this.pluginPermissions.IntegralHeight = false;
			// The list only shows what the plugin asks for; the user cannot change it here.
			this.pluginPermissions.ItemCheck += (s, e) => { if (this.pluginPermissions.Focused) e.NewValue = e.CurrentValue; };
			this.label18 = NewLabel(g, "label18", "Attributions", 6, 284);
			this.pluginAttributions = NewListView(g, "pluginAttributions", 80, 282, 336, 120);
			this.pluginAttributions.Anchor = AnchorFill;
			this.columnHeader9 = NewColumn(this.pluginAttributions, "For", 140);
			this.columnHeader10 = NewColumn(this.pluginAttributions, "By", 180);
		}
	}
}
