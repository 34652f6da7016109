using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Valvilio.NED {
	public partial class NedMain : Valvilio.GUI.BaseForm {
		#region InitializeComponent
		/// <summary>
		/// Shared Click handlers rely on sender: mode buttons use BNSC_Click, lighting items
		/// CalculateLights1_Click.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NedMain));
			this.SaveTimer = new System.Windows.Forms.Timer(this.components);
			this.toolStripContainer = new System.Windows.Forms.ToolStripContainer();
			this.statusStrip1 = new System.Windows.Forms.StatusStrip();
			this.PXYZ = new System.Windows.Forms.ToolStripStatusLabel();
			this.PMsel = new System.Windows.Forms.ToolStripStatusLabel();
			this.PNEDStatus = new System.Windows.Forms.ToolStripStatusLabel();
			this.PMsg = new System.Windows.Forms.ToolStripStatusLabel();
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabEpisode = new System.Windows.Forms.TabPage();
			this.episodeEdit1 = new EpisodeEdit();
			this.tabItemEditor = new System.Windows.Forms.TabPage();
			this.itemEdit1 = new ItemEdit();
			this.tabMapSettings = new System.Windows.Forms.TabPage();
			this.mapSettings1 = new MapSettings();
			this.tabTools = new System.Windows.Forms.TabPage();
			this.tools2 = new Tools();
			this.splitContainer2 = new System.Windows.Forms.SplitContainer();
			this.renderControl1 = new RenderControl();
			this.splitContainer3 = new System.Windows.Forms.SplitContainer();
			this.tabControl2 = new System.Windows.Forms.TabControl();
			this.tab3dPreview = new System.Windows.Forms.TabPage();
			this.preview3D1 = new Preview3D();
			this.tabControl3 = new System.Windows.Forms.TabControl();
			this.tabMessages = new System.Windows.Forms.TabPage();
			this.msgForm1 = new MsgForm();
			this.tabCogs = new System.Windows.Forms.TabPage();
			this.cogForm1 = new CogForm();
			this.tabConsistencyCheck = new System.Windows.Forms.TabPage();
			this.consistencyChecker1 = new ConsistencyChecker();
			this.mainMenu = new System.Windows.Forms.MenuStrip();
			this.FileMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.New1 = new System.Windows.Forms.ToolStripMenuItem();
			this.NewMOTSProject1 = new System.Windows.Forms.ToolStripMenuItem();
			this.N1 = new System.Windows.Forms.ToolStripSeparator();
			this.OpenMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.Save1 = new System.Windows.Forms.ToolStripMenuItem();
			this.SaveAs1 = new System.Windows.Forms.ToolStripMenuItem();
			this.exportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.saveJKLToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.Export1 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
			this.export3DOToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.ExportSectoras3DO1 = new System.Windows.Forms.ToolStripMenuItem();
			this.ExportSectorAsOBJ = new System.Windows.Forms.ToolStripMenuItem();
			this.ExportSectorasShape1 = new System.Windows.Forms.ToolStripMenuItem();
			this.Reverttosaved1 = new System.Windows.Forms.ToolStripMenuItem();
			this.MakeaBackupCopy1 = new System.Windows.Forms.ToolStripMenuItem();
			this.N4 = new System.Windows.Forms.ToolStripSeparator();
			this.SaveJKLGob1 = new System.Windows.Forms.ToolStripMenuItem();
			this.N3 = new System.Windows.Forms.ToolStripSeparator();
			this.SaveJKLGOBandTestValvilio1 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
			this.Exit1 = new System.Windows.Forms.ToolStripMenuItem();
			this.RecentBar = new System.Windows.Forms.ToolStripSeparator();
			this.Edit1 = new System.Windows.Forms.ToolStripMenuItem();
			this.miUndo = new System.Windows.Forms.ToolStripMenuItem();
			this.miCopy = new System.Windows.Forms.ToolStripMenuItem();
			this.miPaste = new System.Windows.Forms.ToolStripMenuItem();
			this.N5 = new System.Windows.Forms.ToolStripSeparator();
			this.Find1 = new System.Windows.Forms.ToolStripMenuItem();
			this.FindNext1 = new System.Windows.Forms.ToolStripMenuItem();
			this.View1 = new System.Windows.Forms.ToolStripMenuItem();
			this.ViewthingsAs1 = new System.Windows.Forms.ToolStripMenuItem();
			this.Dots = new System.Windows.Forms.ToolStripMenuItem();
			this.Boxes = new System.Windows.Forms.ToolStripMenuItem();
			this.Wireframes = new System.Windows.Forms.ToolStripMenuItem();
			this.Multiselectionmode1 = new System.Windows.Forms.ToolStripMenuItem();
			this.miToggle = new System.Windows.Forms.ToolStripMenuItem();
			this.miAdd = new System.Windows.Forms.ToolStripMenuItem();
			this.miSubtract = new System.Windows.Forms.ToolStripMenuItem();
			this.HideThings = new System.Windows.Forms.ToolStripMenuItem();
			this.HideLights = new System.Windows.Forms.ToolStripMenuItem();
			this.Commands1 = new System.Windows.Forms.ToolStripMenuItem();
			this.viewToGridToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.gridToViewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.Tools1 = new System.Windows.Forms.ToolStripMenuItem();
			this.CalculateLights1 = new System.Windows.Forms.ToolStripMenuItem();
			this.CalcLightOnLayers = new System.Windows.Forms.ToolStripMenuItem();
			this.CalcLightInSel = new System.Windows.Forms.ToolStripMenuItem();
			this.calcLightsSep = new System.Windows.Forms.ToolStripSeparator();
			this.ConsistencyCheck1 = new System.Windows.Forms.ToolStripMenuItem();
			this.CheckResources1 = new System.Windows.Forms.ToolStripMenuItem();
			this.resCheckSep = new System.Windows.Forms.ToolStripSeparator();
			this.PlcedCogs1 = new System.Windows.Forms.ToolStripMenuItem();
			this.Messages1 = new System.Windows.Forms.ToolStripMenuItem();
			this.N3DOHierarchy1 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolsSep = new System.Windows.Forms.ToolStripSeparator();
			this.Options1 = new System.Windows.Forms.ToolStripMenuItem();
			this.N3DPreview1 = new System.Windows.Forms.ToolStripMenuItem();
			this.funcsSep = new System.Windows.Forms.ToolStripSeparator();
			this.matAttributeEdit = new System.Windows.Forms.ToolStripMenuItem();
			this.extractProjectFromGOB = new System.Windows.Forms.ToolStripMenuItem();
			this.exportModGOBToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
			this.Levelheadereditor1 = new System.Windows.Forms.ToolStripMenuItem();
			this.TemplateCreator1 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.BNSC = new System.Windows.Forms.ToolStripButton();
			this.BNSF = new System.Windows.Forms.ToolStripButton();
			this.BNVX = new System.Windows.Forms.ToolStripButton();
			this.BNED = new System.Windows.Forms.ToolStripButton();
			this.BNTH = new System.Windows.Forms.ToolStripButton();
			this.BNLT = new System.Windows.Forms.ToolStripButton();
			this.BNFR = new System.Windows.Forms.ToolStripButton();
			this.BNEX = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.PNProjType = new System.Windows.Forms.ToolStripButton();
			this.showWeirdAdjoinsIn3DPreviewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripContainer.BottomToolStripPanel.SuspendLayout();
			this.toolStripContainer.ContentPanel.SuspendLayout();
			this.toolStripContainer.TopToolStripPanel.SuspendLayout();
			this.toolStripContainer.SuspendLayout();
			this.statusStrip1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.tabControl1.SuspendLayout();
			this.tabEpisode.SuspendLayout();
			this.tabItemEditor.SuspendLayout();
			this.tabMapSettings.SuspendLayout();
			this.tabTools.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
			this.splitContainer2.Panel1.SuspendLayout();
			this.splitContainer2.Panel2.SuspendLayout();
			this.splitContainer2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer3)).BeginInit();
			this.splitContainer3.Panel1.SuspendLayout();
			this.splitContainer3.Panel2.SuspendLayout();
			this.splitContainer3.SuspendLayout();
			this.tabControl2.SuspendLayout();
			this.tab3dPreview.SuspendLayout();
			this.tabControl3.SuspendLayout();
			this.tabMessages.SuspendLayout();
			this.tabCogs.SuspendLayout();
			this.tabConsistencyCheck.SuspendLayout();
			this.mainMenu.SuspendLayout();
			this.toolStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// SaveTimer
			// 
			this.SaveTimer.Tick += new System.EventHandler(this.SaveTimer_Tick);
			// 
			// toolStripContainer
			// 
			// 
			// toolStripContainer.BottomToolStripPanel
			// 
			this.toolStripContainer.BottomToolStripPanel.Controls.Add(this.statusStrip1);
			// 
			// toolStripContainer.ContentPanel
			// 
			this.toolStripContainer.ContentPanel.Controls.Add(this.splitContainer1);
			this.toolStripContainer.ContentPanel.Size = new System.Drawing.Size(1196, 530);
			this.toolStripContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.toolStripContainer.LeftToolStripPanelVisible = false;
			this.toolStripContainer.Location = new System.Drawing.Point(0, 0);
			this.toolStripContainer.Name = "toolStripContainer";
			this.toolStripContainer.RightToolStripPanelVisible = false;
			this.toolStripContainer.Size = new System.Drawing.Size(1196, 603);
			this.toolStripContainer.TabIndex = 2;
			this.toolStripContainer.Text = "toolStripContainer2";
			// 
			// toolStripContainer.TopToolStripPanel
			// 
			this.toolStripContainer.TopToolStripPanel.Controls.Add(this.mainMenu);
			this.toolStripContainer.TopToolStripPanel.Controls.Add(this.toolStrip1);
			this.toolStripContainer.TopToolStripPanel.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			// 
			// statusStrip1
			// 
			this.statusStrip1.Dock = System.Windows.Forms.DockStyle.None;
			this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.PXYZ,
            this.PMsel,
            this.PNEDStatus,
            this.PMsg});
			this.statusStrip1.Location = new System.Drawing.Point(0, 0);
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.Size = new System.Drawing.Size(1196, 24);
			this.statusStrip1.TabIndex = 0;
			this.statusStrip1.Text = "statusStrip1";
			// 
			// PXYZ
			// 
			this.PXYZ.AutoSize = false;
			this.PXYZ.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
			this.PXYZ.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenOuter;
			this.PXYZ.Font = new System.Drawing.Font("Segoe UI", 9F);
			this.PXYZ.Name = "PXYZ";
			this.PXYZ.Size = new System.Drawing.Size(224, 19);
			this.PXYZ.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.PXYZ.ToolTipText = "Shows current X,Y,Z";
			// 
			// PMsel
			// 
			this.PMsel.AutoSize = false;
			this.PMsel.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
			this.PMsel.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenOuter;
			this.PMsel.Font = new System.Drawing.Font("Segoe UI", 9F);
			this.PMsel.Name = "PMsel";
			this.PMsel.Size = new System.Drawing.Size(24, 19);
			this.PMsel.Text = "*";
			this.PMsel.ToolTipText = "Current multislection mode is Toggle. Click to change";
			// 
			// PNEDStatus
			// 
			this.PNEDStatus.AutoSize = false;
			this.PNEDStatus.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
			this.PNEDStatus.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenOuter;
			this.PNEDStatus.Font = new System.Drawing.Font("Segoe UI", 9F);
			this.PNEDStatus.Name = "PNEDStatus";
			this.PNEDStatus.Size = new System.Drawing.Size(224, 19);
			this.PNEDStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.PNEDStatus.ToolTipText = "NED Engine Status";
			// 
			// PMsg
			// 
			this.PMsg.AutoSize = false;
			this.PMsg.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
			this.PMsg.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenOuter;
			this.PMsg.Name = "PMsg";
			this.PMsg.Size = new System.Drawing.Size(474, 19);
			this.PMsg.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.PMsg.ToolTipText = "Shows messages and warnings";
			// 
			// splitContainer1
			// 
			this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.splitContainer1.Location = new System.Drawing.Point(0, 0);
			this.splitContainer1.Name = "splitContainer1";
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.Controls.Add(this.tabControl1);
			// 
			// splitContainer1.Panel2
			// 
			this.splitContainer1.Panel2.Controls.Add(this.splitContainer2);
			this.splitContainer1.Size = new System.Drawing.Size(1196, 530);
			this.splitContainer1.SplitterDistance = 260;
			this.splitContainer1.TabIndex = 1;
			this.splitContainer1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.splitContainer1_KeyDown);
			this.splitContainer1.KeyUp += new System.Windows.Forms.KeyEventHandler(this.splitContainer1_KeyUp);
			this.splitContainer1.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.splitContainer1_PreviewKeyDown);
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.tabEpisode);
			this.tabControl1.Controls.Add(this.tabItemEditor);
			this.tabControl1.Controls.Add(this.tabMapSettings);
			this.tabControl1.Controls.Add(this.tabTools);
			this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl1.Location = new System.Drawing.Point(0, 0);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(260, 530);
			this.tabControl1.TabIndex = 0;
			// 
			// tabEpisode
			// 
			this.tabEpisode.Controls.Add(this.episodeEdit1);
			this.tabEpisode.Location = new System.Drawing.Point(4, 22);
			this.tabEpisode.Name = "tabEpisode";
			this.tabEpisode.Size = new System.Drawing.Size(252, 504);
			this.tabEpisode.TabIndex = 3;
			this.tabEpisode.Text = "Episode";
			this.tabEpisode.UseVisualStyleBackColor = true;
			// 
			// episodeEdit1
			// 
			this.episodeEdit1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.episodeEdit1.Location = new System.Drawing.Point(0, 0);
			this.episodeEdit1.Name = "episodeEdit1";
			this.episodeEdit1.Size = new System.Drawing.Size(252, 504);
			this.episodeEdit1.TabIndex = 0;
			// 
			// tabItemEditor
			// 
			this.tabItemEditor.Controls.Add(this.itemEdit1);
			this.tabItemEditor.Location = new System.Drawing.Point(4, 22);
			this.tabItemEditor.Name = "tabItemEditor";
			this.tabItemEditor.Padding = new System.Windows.Forms.Padding(3);
			this.tabItemEditor.Size = new System.Drawing.Size(252, 504);
			this.tabItemEditor.TabIndex = 0;
			this.tabItemEditor.Text = "Item Editor";
			this.tabItemEditor.UseVisualStyleBackColor = true;
			// 
			// itemEdit1
			// 
			this.itemEdit1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.itemEdit1.Location = new System.Drawing.Point(3, 3);
			this.itemEdit1.Name = "itemEdit1";
			this.itemEdit1.Size = new System.Drawing.Size(246, 498);
			this.itemEdit1.TabIndex = 0;
			// 
			// tabMapSettings
			// 
			this.tabMapSettings.Controls.Add(this.mapSettings1);
			this.tabMapSettings.Location = new System.Drawing.Point(4, 22);
			this.tabMapSettings.Name = "tabMapSettings";
			this.tabMapSettings.Padding = new System.Windows.Forms.Padding(3);
			this.tabMapSettings.Size = new System.Drawing.Size(252, 504);
			this.tabMapSettings.TabIndex = 1;
			this.tabMapSettings.Text = "Map Settings";
			this.tabMapSettings.UseVisualStyleBackColor = true;
			// 
			// mapSettings1
			// 
			this.mapSettings1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mapSettings1.Location = new System.Drawing.Point(3, 3);
			this.mapSettings1.Name = "mapSettings1";
			this.mapSettings1.Size = new System.Drawing.Size(246, 498);
			this.mapSettings1.TabIndex = 0;
			// 
			// tabTools
			// 
			this.tabTools.Controls.Add(this.tools2);
			this.tabTools.Location = new System.Drawing.Point(4, 22);
			this.tabTools.Name = "tabTools";
			this.tabTools.Size = new System.Drawing.Size(252, 504);
			this.tabTools.TabIndex = 2;
			this.tabTools.Text = "Tools";
			this.tabTools.UseVisualStyleBackColor = true;
			// 
			// tools2
			// 
			this.tools2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tools2.Location = new System.Drawing.Point(0, 0);
			this.tools2.Name = "tools2";
			this.tools2.Size = new System.Drawing.Size(252, 504);
			this.tools2.TabIndex = 0;
			// 
			// splitContainer2
			// 
			this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer2.Location = new System.Drawing.Point(0, 0);
			this.splitContainer2.Name = "splitContainer2";
			// 
			// splitContainer2.Panel1
			// 
			this.splitContainer2.Panel1.Controls.Add(this.renderControl1);
			// 
			// splitContainer2.Panel2
			// 
			this.splitContainer2.Panel2.Controls.Add(this.splitContainer3);
			this.splitContainer2.Size = new System.Drawing.Size(932, 530);
			this.splitContainer2.SplitterDistance = 497;
			this.splitContainer2.TabIndex = 1;
			// 
			// renderControl1
			// 
			this.renderControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.renderControl1.Location = new System.Drawing.Point(0, 0);
			this.renderControl1.Name = "renderControl1";
			this.renderControl1.Size = new System.Drawing.Size(497, 530);
			this.renderControl1.TabIndex = 0;
			this.renderControl1.Text = "renderControl1";
			// 
			// splitContainer3
			// 
			this.splitContainer3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer3.Location = new System.Drawing.Point(0, 0);
			this.splitContainer3.Name = "splitContainer3";
			this.splitContainer3.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// splitContainer3.Panel1
			// 
			this.splitContainer3.Panel1.Controls.Add(this.tabControl2);
			// 
			// splitContainer3.Panel2
			// 
			this.splitContainer3.Panel2.Controls.Add(this.tabControl3);
			this.splitContainer3.Size = new System.Drawing.Size(431, 530);
			this.splitContainer3.SplitterDistance = 348;
			this.splitContainer3.TabIndex = 1;
			// 
			// tabControl2
			// 
			this.tabControl2.Controls.Add(this.tab3dPreview);
			this.tabControl2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl2.Location = new System.Drawing.Point(0, 0);
			this.tabControl2.Name = "tabControl2";
			this.tabControl2.SelectedIndex = 0;
			this.tabControl2.Size = new System.Drawing.Size(431, 348);
			this.tabControl2.TabIndex = 0;
			// 
			// tab3dPreview
			// 
			this.tab3dPreview.Controls.Add(this.preview3D1);
			this.tab3dPreview.Location = new System.Drawing.Point(4, 22);
			this.tab3dPreview.Name = "tab3dPreview";
			this.tab3dPreview.Padding = new System.Windows.Forms.Padding(3);
			this.tab3dPreview.Size = new System.Drawing.Size(423, 322);
			this.tab3dPreview.TabIndex = 0;
			this.tab3dPreview.Text = "3D Preview";
			this.tab3dPreview.UseVisualStyleBackColor = true;
			// 
			// preview3D1
			// 
			this.preview3D1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.preview3D1.Location = new System.Drawing.Point(3, 3);
			this.preview3D1.Name = "preview3D1";
			this.preview3D1.Size = new System.Drawing.Size(417, 316);
			this.preview3D1.TabIndex = 0;
			// 
			// tabControl3
			// 
			this.tabControl3.Controls.Add(this.tabMessages);
			this.tabControl3.Controls.Add(this.tabCogs);
			this.tabControl3.Controls.Add(this.tabConsistencyCheck);
			this.tabControl3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl3.Location = new System.Drawing.Point(0, 0);
			this.tabControl3.Name = "tabControl3";
			this.tabControl3.SelectedIndex = 0;
			this.tabControl3.Size = new System.Drawing.Size(431, 178);
			this.tabControl3.TabIndex = 0;
			// 
			// tabMessages
			// 
			this.tabMessages.Controls.Add(this.msgForm1);
			this.tabMessages.Location = new System.Drawing.Point(4, 22);
			this.tabMessages.Name = "tabMessages";
			this.tabMessages.Size = new System.Drawing.Size(423, 152);
			this.tabMessages.TabIndex = 2;
			this.tabMessages.Text = "Messages";
			this.tabMessages.UseVisualStyleBackColor = true;
			// 
			// msgForm1
			// 
			this.msgForm1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.msgForm1.Location = new System.Drawing.Point(0, 0);
			this.msgForm1.Name = "msgForm1";
			this.msgForm1.Size = new System.Drawing.Size(423, 152);
			this.msgForm1.TabIndex = 0;
			// 
			// tabCogs
			// 
			this.tabCogs.Controls.Add(this.cogForm1);
			this.tabCogs.Location = new System.Drawing.Point(4, 22);
			this.tabCogs.Name = "tabCogs";
			this.tabCogs.Padding = new System.Windows.Forms.Padding(3);
			this.tabCogs.Size = new System.Drawing.Size(423, 152);
			this.tabCogs.TabIndex = 0;
			this.tabCogs.Text = "Placed Cogs";
			this.tabCogs.UseVisualStyleBackColor = true;
			// 
			// cogForm1
			// 
			this.cogForm1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.cogForm1.Location = new System.Drawing.Point(3, 3);
			this.cogForm1.Name = "cogForm1";
			this.cogForm1.Size = new System.Drawing.Size(417, 146);
			this.cogForm1.TabIndex = 0;
			// 
			// tabConsistencyCheck
			// 
			this.tabConsistencyCheck.Controls.Add(this.consistencyChecker1);
			this.tabConsistencyCheck.Location = new System.Drawing.Point(4, 22);
			this.tabConsistencyCheck.Name = "tabConsistencyCheck";
			this.tabConsistencyCheck.Padding = new System.Windows.Forms.Padding(3);
			this.tabConsistencyCheck.Size = new System.Drawing.Size(423, 152);
			this.tabConsistencyCheck.TabIndex = 1;
			this.tabConsistencyCheck.Text = "Consistency Check";
			this.tabConsistencyCheck.UseVisualStyleBackColor = true;
			// 
			// consistencyChecker1
			// 
			this.consistencyChecker1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.consistencyChecker1.Location = new System.Drawing.Point(3, 3);
			this.consistencyChecker1.Name = "consistencyChecker1";
			this.consistencyChecker1.Size = new System.Drawing.Size(417, 146);
			this.consistencyChecker1.TabIndex = 0;
			// 
			// mainMenu
			// 
			this.mainMenu.Dock = System.Windows.Forms.DockStyle.None;
			this.mainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.FileMenu,
            this.Edit1,
            this.View1,
            this.Commands1,
            this.Tools1});
			this.mainMenu.Location = new System.Drawing.Point(0, 0);
			this.mainMenu.Name = "mainMenu";
			this.mainMenu.Size = new System.Drawing.Size(1196, 24);
			this.mainMenu.TabIndex = 1;
			this.mainMenu.Text = "menuStrip1";
			// 
			// FileMenu
			// 
			this.FileMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.New1,
            this.NewMOTSProject1,
            this.N1,
            this.OpenMenu,
            this.Save1,
            this.SaveAs1,
            this.exportToolStripMenuItem,
            this.Reverttosaved1,
            this.MakeaBackupCopy1,
            this.N4,
            this.SaveJKLGob1,
            this.N3,
            this.SaveJKLGOBandTestValvilio1,
            this.toolStripMenuItem1,
            this.Exit1,
            this.RecentBar});
			this.FileMenu.Name = "FileMenu";
			this.FileMenu.Size = new System.Drawing.Size(37, 20);
			this.FileMenu.Text = "&File";
			// 
			// New1
			// 
			this.New1.Name = "New1";
			this.New1.Size = new System.Drawing.Size(226, 22);
			this.New1.Text = "New &JK Project";
			this.New1.Click += new System.EventHandler(this.New1_Click);
			// 
			// NewMOTSProject1
			// 
			this.NewMOTSProject1.Name = "NewMOTSProject1";
			this.NewMOTSProject1.Size = new System.Drawing.Size(226, 22);
			this.NewMOTSProject1.Text = "New &MOTS Project";
			this.NewMOTSProject1.Click += new System.EventHandler(this.NewMOTSProject1_Click);
			// 
			// N1
			// 
			this.N1.Name = "N1";
			this.N1.Size = new System.Drawing.Size(223, 6);
			// 
			// OpenMenu
			// 
			this.OpenMenu.Name = "OpenMenu";
			this.OpenMenu.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
			this.OpenMenu.Size = new System.Drawing.Size(226, 22);
			this.OpenMenu.Text = "&Open...";
			this.OpenMenu.Click += new System.EventHandler(this.nedopenmenu);
			// 
			// Save1
			// 
			this.Save1.Name = "Save1";
			this.Save1.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
			this.Save1.Size = new System.Drawing.Size(226, 22);
			this.Save1.Text = "&Save";
			this.Save1.Click += new System.EventHandler(this.Save1_Click);
			// 
			// SaveAs1
			// 
			this.SaveAs1.Name = "SaveAs1";
			this.SaveAs1.Size = new System.Drawing.Size(226, 22);
			this.SaveAs1.Text = "Save &As...";
			this.SaveAs1.Click += new System.EventHandler(this.SaveAs1_Click);
			// 
			// exportToolStripMenuItem
			// 
			this.exportToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.saveJKLToolStripMenuItem,
            this.Export1,
            this.toolStripMenuItem3,
            this.export3DOToolStripMenuItem,
            this.ExportSectoras3DO1,
            this.ExportSectorAsOBJ,
            this.ExportSectorasShape1});
			this.exportToolStripMenuItem.Name = "exportToolStripMenuItem";
			this.exportToolStripMenuItem.Size = new System.Drawing.Size(226, 22);
			this.exportToolStripMenuItem.Text = "Export";
			// 
			// saveJKLToolStripMenuItem
			// 
			this.saveJKLToolStripMenuItem.Name = "saveJKLToolStripMenuItem";
			this.saveJKLToolStripMenuItem.Size = new System.Drawing.Size(206, 22);
			this.saveJKLToolStripMenuItem.Text = "Save JKL";
			this.saveJKLToolStripMenuItem.Click += new System.EventHandler(this.saveJKLToolStripMenuItem_Click);
			// 
			// Export1
			// 
			this.Export1.Name = "Export1";
			this.Export1.Size = new System.Drawing.Size(206, 22);
			this.Export1.Text = "Save JKL to...";
			this.Export1.Click += new System.EventHandler(this.Export1_Click);
			// 
			// toolStripMenuItem3
			// 
			this.toolStripMenuItem3.Name = "toolStripMenuItem3";
			this.toolStripMenuItem3.Size = new System.Drawing.Size(203, 6);
			// 
			// export3DOToolStripMenuItem
			// 
			this.export3DOToolStripMenuItem.Name = "export3DOToolStripMenuItem";
			this.export3DOToolStripMenuItem.Size = new System.Drawing.Size(206, 22);
			this.export3DOToolStripMenuItem.Text = "Export 3DO...";
			// 
			// ExportSectoras3DO1
			// 
			this.ExportSectoras3DO1.Name = "ExportSectoras3DO1";
			this.ExportSectoras3DO1.Size = new System.Drawing.Size(206, 22);
			this.ExportSectoras3DO1.Text = "Export Sector(s) as 3DO...";
			this.ExportSectoras3DO1.Click += new System.EventHandler(this.ExportSectoras3DO1_Click);
			// 
			// ExportSectorAsOBJ
			// 
			this.ExportSectorAsOBJ.Name = "ExportSectorAsOBJ";
			this.ExportSectorAsOBJ.Size = new System.Drawing.Size(206, 22);
			this.ExportSectorAsOBJ.Text = "Export Sector(s) as OBJ...";
			this.ExportSectorAsOBJ.Click += new System.EventHandler(this.ExportSectorAsOBJ_Click);
			// 
			// ExportSectorasShape1
			// 
			this.ExportSectorasShape1.Name = "ExportSectorasShape1";
			this.ExportSectorasShape1.Size = new System.Drawing.Size(206, 22);
			this.ExportSectorasShape1.Text = "Export Sector as Shape";
			this.ExportSectorasShape1.Click += new System.EventHandler(this.ExportSectorasShape1_Click);
			// 
			// Reverttosaved1
			// 
			this.Reverttosaved1.Name = "Reverttosaved1";
			this.Reverttosaved1.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.R)));
			this.Reverttosaved1.Size = new System.Drawing.Size(226, 22);
			this.Reverttosaved1.Text = "&Revert to saved";
			this.Reverttosaved1.Click += new System.EventHandler(this.Reverttosaved1_Click);
			// 
			// MakeaBackupCopy1
			// 
			this.MakeaBackupCopy1.Name = "MakeaBackupCopy1";
			this.MakeaBackupCopy1.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.B)));
			this.MakeaBackupCopy1.Size = new System.Drawing.Size(226, 22);
			this.MakeaBackupCopy1.Text = "Make a &Backup Copy";
			this.MakeaBackupCopy1.Click += new System.EventHandler(this.MakeaBackupCopy1_Click);
			// 
			// N4
			// 
			this.N4.Name = "N4";
			this.N4.Size = new System.Drawing.Size(223, 6);
			// 
			// SaveJKLGob1
			// 
			this.SaveJKLGob1.Name = "SaveJKLGob1";
			this.SaveJKLGob1.ShortcutKeys = System.Windows.Forms.Keys.F2;
			this.SaveJKLGob1.Size = new System.Drawing.Size(226, 22);
			this.SaveJKLGob1.Text = "Generate GOB";
			this.SaveJKLGob1.Click += new System.EventHandler(this.SaveJKLGob1_Click);
			// 
			// N3
			// 
			this.N3.Name = "N3";
			this.N3.Size = new System.Drawing.Size(223, 6);
			// 
			// SaveJKLGOBandTestValvilio1
			// 
			this.SaveJKLGOBandTestValvilio1.Name = "SaveJKLGOBandTestValvilio1";
			this.SaveJKLGOBandTestValvilio1.ShortcutKeys = System.Windows.Forms.Keys.F3;
			this.SaveJKLGOBandTestValvilio1.Size = new System.Drawing.Size(226, 22);
			this.SaveJKLGOBandTestValvilio1.Text = "Test in Valvilio";
			this.SaveJKLGOBandTestValvilio1.Click += new System.EventHandler(this.SaveJKLGOBandTestValvilio1_Click);
			// 
			// toolStripMenuItem1
			// 
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			this.toolStripMenuItem1.Size = new System.Drawing.Size(223, 6);
			// 
			// Exit1
			// 
			this.Exit1.Name = "Exit1";
			this.Exit1.Size = new System.Drawing.Size(226, 22);
			this.Exit1.Text = "&Exit";
			this.Exit1.Click += new System.EventHandler(this.Exit1_Click);
			// 
			// RecentBar
			// 
			this.RecentBar.Name = "RecentBar";
			this.RecentBar.Size = new System.Drawing.Size(223, 6);
			// 
			// Edit1
			// 
			this.Edit1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miUndo,
            this.miCopy,
            this.miPaste,
            this.N5,
            this.Find1,
            this.FindNext1});
			this.Edit1.Name = "Edit1";
			this.Edit1.Size = new System.Drawing.Size(39, 20);
			this.Edit1.Text = "&Edit";
			// 
			// miUndo
			// 
			this.miUndo.Name = "miUndo";
			this.miUndo.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Z)));
			this.miUndo.Size = new System.Drawing.Size(144, 22);
			this.miUndo.Text = "&Undo";
			this.miUndo.Click += new System.EventHandler(this.miUndo_Click);
			// 
			// miCopy
			// 
			this.miCopy.Name = "miCopy";
			this.miCopy.Size = new System.Drawing.Size(144, 22);
			this.miCopy.Text = "&Copy";
			// 
			// miPaste
			// 
			this.miPaste.Name = "miPaste";
			this.miPaste.Size = new System.Drawing.Size(144, 22);
			this.miPaste.Text = "&Paste";
			// 
			// N5
			// 
			this.N5.Name = "N5";
			this.N5.Size = new System.Drawing.Size(141, 6);
			// 
			// Find1
			// 
			this.Find1.Name = "Find1";
			this.Find1.Size = new System.Drawing.Size(144, 22);
			this.Find1.Text = "&Find...";
			// 
			// FindNext1
			// 
			this.FindNext1.Name = "FindNext1";
			this.FindNext1.Size = new System.Drawing.Size(144, 22);
			this.FindNext1.Text = "Find &Next";
			// 
			// View1
			// 
			this.View1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ViewthingsAs1,
            this.Multiselectionmode1,
            this.HideThings,
            this.HideLights,
            this.showWeirdAdjoinsIn3DPreviewToolStripMenuItem});
			this.View1.Name = "View1";
			this.View1.Size = new System.Drawing.Size(44, 20);
			this.View1.Text = "&View";
			// 
			// ViewthingsAs1
			// 
			this.ViewthingsAs1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.Dots,
            this.Boxes,
            this.Wireframes});
			this.ViewthingsAs1.Name = "ViewthingsAs1";
			this.ViewthingsAs1.Size = new System.Drawing.Size(250, 22);
			this.ViewthingsAs1.Text = "&View Things As ";
			// 
			// Dots
			// 
			this.Dots.Checked = true;
			this.Dots.CheckState = System.Windows.Forms.CheckState.Checked;
			this.Dots.Name = "Dots";
			this.Dots.Size = new System.Drawing.Size(134, 22);
			this.Dots.Text = "&Dots";
			this.Dots.Click += new System.EventHandler(this.WireframesClick);
			// 
			// Boxes
			// 
			this.Boxes.Name = "Boxes";
			this.Boxes.Size = new System.Drawing.Size(134, 22);
			this.Boxes.Text = "&Boxes";
			this.Boxes.Click += new System.EventHandler(this.WireframesClick);
			// 
			// Wireframes
			// 
			this.Wireframes.Name = "Wireframes";
			this.Wireframes.Size = new System.Drawing.Size(134, 22);
			this.Wireframes.Text = "&Wireframes";
			this.Wireframes.Click += new System.EventHandler(this.WireframesClick);
			// 
			// Multiselectionmode1
			// 
			this.Multiselectionmode1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miToggle,
            this.miAdd,
            this.miSubtract});
			this.Multiselectionmode1.Name = "Multiselectionmode1";
			this.Multiselectionmode1.Size = new System.Drawing.Size(250, 22);
			this.Multiselectionmode1.Text = "&Multiselection mode";
			// 
			// miToggle
			// 
			this.miToggle.Checked = true;
			this.miToggle.CheckState = System.Windows.Forms.CheckState.Checked;
			this.miToggle.Name = "miToggle";
			this.miToggle.Size = new System.Drawing.Size(118, 22);
			this.miToggle.Text = "&Toggle";
			// 
			// miAdd
			// 
			this.miAdd.Name = "miAdd";
			this.miAdd.Size = new System.Drawing.Size(118, 22);
			this.miAdd.Text = "&Add";
			// 
			// miSubtract
			// 
			this.miSubtract.Name = "miSubtract";
			this.miSubtract.Size = new System.Drawing.Size(118, 22);
			this.miSubtract.Text = "&Subtract";
			// 
			// HideThings
			// 
			this.HideThings.Name = "HideThings";
			this.HideThings.Size = new System.Drawing.Size(250, 22);
			this.HideThings.Text = "Hide &Things";
			this.HideThings.Click += new System.EventHandler(this.HideThings_Click);
			// 
			// HideLights
			// 
			this.HideLights.Name = "HideLights";
			this.HideLights.Size = new System.Drawing.Size(250, 22);
			this.HideLights.Text = "Hide &Lights";
			this.HideLights.Click += new System.EventHandler(this.HideLights_Click);
			// 
			// Commands1
			// 
			this.Commands1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.viewToGridToolStripMenuItem,
            this.gridToViewToolStripMenuItem});
			this.Commands1.Name = "Commands1";
			this.Commands1.Size = new System.Drawing.Size(81, 20);
			this.Commands1.Text = "Co&mmands";
			// 
			// viewToGridToolStripMenuItem
			// 
			this.viewToGridToolStripMenuItem.Name = "viewToGridToolStripMenuItem";
			this.viewToGridToolStripMenuItem.Size = new System.Drawing.Size(138, 22);
			this.viewToGridToolStripMenuItem.Text = "View to grid";
			this.viewToGridToolStripMenuItem.Click += new System.EventHandler(this.viewToGridToolStripMenuItem_Click);
			// 
			// gridToViewToolStripMenuItem
			// 
			this.gridToViewToolStripMenuItem.Name = "gridToViewToolStripMenuItem";
			this.gridToViewToolStripMenuItem.Size = new System.Drawing.Size(138, 22);
			this.gridToViewToolStripMenuItem.Text = "Grid to View";
			this.gridToViewToolStripMenuItem.Click += new System.EventHandler(this.gridToViewToolStripMenuItem_Click);
			// 
			// Tools1
			// 
			this.Tools1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.CalculateLights1,
            this.CalcLightOnLayers,
            this.CalcLightInSel,
            this.calcLightsSep,
            this.ConsistencyCheck1,
            this.CheckResources1,
            this.resCheckSep,
            this.PlcedCogs1,
            this.Messages1,
            this.N3DOHierarchy1,
            this.toolsSep,
            this.Options1,
            this.N3DPreview1,
            this.funcsSep,
            this.matAttributeEdit,
            this.extractProjectFromGOB,
            this.exportModGOBToolStripMenuItem,
            this.toolStripMenuItem2,
            this.Levelheadereditor1,
            this.TemplateCreator1});
			this.Tools1.Name = "Tools1";
			this.Tools1.Size = new System.Drawing.Size(46, 20);
			this.Tools1.Text = "&Tools";
			this.Tools1.DropDownOpening += new System.EventHandler(this.Tools1_DropDownOpening);
			// 
			// CalculateLights1
			// 
			this.CalculateLights1.Name = "CalculateLights1";
			this.CalculateLights1.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.L)));
			this.CalculateLights1.Size = new System.Drawing.Size(220, 22);
			this.CalculateLights1.Text = "Calculate Lighting";
			this.CalculateLights1.Click += new System.EventHandler(this.CalculateLights1_Click);
			// 
			// CalcLightOnLayers
			// 
			this.CalcLightOnLayers.Name = "CalcLightOnLayers";
			this.CalcLightOnLayers.Size = new System.Drawing.Size(220, 22);
			this.CalcLightOnLayers.Text = "... On visible layers";
			this.CalcLightOnLayers.Click += new System.EventHandler(this.CalculateLights1_Click);
			// 
			// CalcLightInSel
			// 
			this.CalcLightInSel.Name = "CalcLightInSel";
			this.CalcLightInSel.Size = new System.Drawing.Size(220, 22);
			this.CalcLightInSel.Text = "... In selected sectors";
			this.CalcLightInSel.Click += new System.EventHandler(this.CalculateLights1_Click);
			// 
			// calcLightsSep
			// 
			this.calcLightsSep.Name = "calcLightsSep";
			this.calcLightsSep.Size = new System.Drawing.Size(217, 6);
			// 
			// ConsistencyCheck1
			// 
			this.ConsistencyCheck1.Name = "ConsistencyCheck1";
			this.ConsistencyCheck1.ShortcutKeys = System.Windows.Forms.Keys.F10;
			this.ConsistencyCheck1.Size = new System.Drawing.Size(220, 22);
			this.ConsistencyCheck1.Text = "Consistency Check";
			this.ConsistencyCheck1.Click += new System.EventHandler(this.ConsistencyCheck1_Click);
			// 
			// CheckResources1
			// 
			this.CheckResources1.Name = "CheckResources1";
			this.CheckResources1.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.F10 | System.Windows.Forms.Keys.Shift)));
			this.CheckResources1.Size = new System.Drawing.Size(220, 22);
			this.CheckResources1.Text = "Check Resources";
			this.CheckResources1.Click += new System.EventHandler(this.CheckResources1_Click);
			// 
			// resCheckSep
			// 
			this.resCheckSep.Name = "resCheckSep";
			this.resCheckSep.Size = new System.Drawing.Size(217, 6);
			// 
			// PlcedCogs1
			// 
			this.PlcedCogs1.Name = "PlcedCogs1";
			this.PlcedCogs1.ShortcutKeys = System.Windows.Forms.Keys.F7;
			this.PlcedCogs1.Size = new System.Drawing.Size(220, 22);
			this.PlcedCogs1.Text = "Placed Cogs";
			this.PlcedCogs1.Click += new System.EventHandler(this.PlcedCogs1_Click);
			// 
			// Messages1
			// 
			this.Messages1.Name = "Messages1";
			this.Messages1.Size = new System.Drawing.Size(220, 22);
			this.Messages1.Text = "Messages";
			this.Messages1.Click += new System.EventHandler(this.Messages1_Click);
			// 
			// N3DOHierarchy1
			// 
			this.N3DOHierarchy1.Name = "N3DOHierarchy1";
			this.N3DOHierarchy1.Size = new System.Drawing.Size(220, 22);
			this.N3DOHierarchy1.Text = "3DO Hierarchy";
			this.N3DOHierarchy1.Click += new System.EventHandler(this.N3DOHierarchy1_Click);
			// 
			// toolsSep
			// 
			this.toolsSep.Name = "toolsSep";
			this.toolsSep.Size = new System.Drawing.Size(217, 6);
			// 
			// Options1
			// 
			this.Options1.Name = "Options1";
			this.Options1.Size = new System.Drawing.Size(220, 22);
			this.Options1.Text = "&Options";
			this.Options1.Click += new System.EventHandler(this.Options1_Click);
			// 
			// N3DPreview1
			// 
			this.N3DPreview1.Name = "N3DPreview1";
			this.N3DPreview1.ShortcutKeys = System.Windows.Forms.Keys.F12;
			this.N3DPreview1.Size = new System.Drawing.Size(220, 22);
			this.N3DPreview1.Text = "&3D Preview";
			this.N3DPreview1.Click += new System.EventHandler(this.N3DPreview1_Click);
			// 
			// funcsSep
			// 
			this.funcsSep.Name = "funcsSep";
			this.funcsSep.Size = new System.Drawing.Size(217, 6);
			// 
			// matAttributeEdit
			// 
			this.matAttributeEdit.Name = "matAttributeEdit";
			this.matAttributeEdit.Size = new System.Drawing.Size(220, 22);
			this.matAttributeEdit.Text = "Material Attribute Editor";
			this.matAttributeEdit.Click += new System.EventHandler(this.matAttributeEdit_Click);
			// 
			// extractProjectFromGOB
			// 
			this.extractProjectFromGOB.Name = "extractProjectFromGOB";
			this.extractProjectFromGOB.Size = new System.Drawing.Size(220, 22);
			this.extractProjectFromGOB.Text = "Extract Project From GOB";
			this.extractProjectFromGOB.Click += new System.EventHandler(this.extractProjectFromGOB_Click);
			// 
			// exportModGOBToolStripMenuItem
			// 
			this.exportModGOBToolStripMenuItem.Name = "exportModGOBToolStripMenuItem";
			this.exportModGOBToolStripMenuItem.Size = new System.Drawing.Size(220, 22);
			this.exportModGOBToolStripMenuItem.Text = "Export Mod GOB";
			this.exportModGOBToolStripMenuItem.Click += new System.EventHandler(this.GenerateModGob_Click);
			// 
			// toolStripMenuItem2
			// 
			this.toolStripMenuItem2.Name = "toolStripMenuItem2";
			this.toolStripMenuItem2.Size = new System.Drawing.Size(217, 6);
			// 
			// Levelheadereditor1
			// 
			this.Levelheadereditor1.Name = "Levelheadereditor1";
			this.Levelheadereditor1.ShortcutKeys = System.Windows.Forms.Keys.F6;
			this.Levelheadereditor1.Size = new System.Drawing.Size(220, 22);
			this.Levelheadereditor1.Text = "Level header editor";
			this.Levelheadereditor1.Click += new System.EventHandler(this.Levelheadereditor1_Click);
			// 
			// TemplateCreator1
			// 
			this.TemplateCreator1.Name = "TemplateCreator1";
			this.TemplateCreator1.Size = new System.Drawing.Size(220, 22);
			this.TemplateCreator1.Text = "Template Creator";
			this.TemplateCreator1.Click += new System.EventHandler(this.TemplateCreator1_Click);
			// 
			// toolStrip1
			// 
			this.toolStrip1.Dock = System.Windows.Forms.DockStyle.None;
			this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.BNSC,
            this.BNSF,
            this.BNVX,
            this.BNED,
            this.BNTH,
            this.BNLT,
            this.BNFR,
            this.BNEX,
            this.toolStripSeparator1,
            this.PNProjType});
			this.toolStrip1.Location = new System.Drawing.Point(3, 24);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.toolStrip1.Size = new System.Drawing.Size(216, 25);
			this.toolStrip1.TabIndex = 0;
			// 
			// BNSC
			// 
			this.BNSC.Checked = true;
			this.BNSC.CheckState = System.Windows.Forms.CheckState.Checked;
			this.BNSC.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.BNSC.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.BNSC.Name = "BNSC";
			this.BNSC.Size = new System.Drawing.Size(23, 22);
			this.BNSC.Text = "toolStripButton1";
			this.BNSC.ToolTipText = "Sector Mode";
			this.BNSC.Click += new System.EventHandler(this.BNSC_Click);
			// 
			// BNSF
			// 
			this.BNSF.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.BNSF.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.BNSF.Name = "BNSF";
			this.BNSF.Size = new System.Drawing.Size(23, 22);
			this.BNSF.Text = "toolStripButton1";
			this.BNSF.ToolTipText = "Surface Mode";
			this.BNSF.Click += new System.EventHandler(this.BNSC_Click);
			// 
			// BNVX
			// 
			this.BNVX.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.BNVX.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.BNVX.Name = "BNVX";
			this.BNVX.Size = new System.Drawing.Size(23, 22);
			this.BNVX.Text = "toolStripButton1";
			this.BNVX.ToolTipText = "Vertex Mode";
			this.BNVX.Click += new System.EventHandler(this.BNSC_Click);
			// 
			// BNED
			// 
			this.BNED.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.BNED.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.BNED.Name = "BNED";
			this.BNED.Size = new System.Drawing.Size(23, 22);
			this.BNED.Text = "toolStripButton1";
			this.BNED.ToolTipText = "Edge Mode";
			this.BNED.Click += new System.EventHandler(this.BNSC_Click);
			// 
			// BNTH
			// 
			this.BNTH.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.BNTH.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.BNTH.Name = "BNTH";
			this.BNTH.Size = new System.Drawing.Size(23, 22);
			this.BNTH.Text = "toolStripButton1";
			this.BNTH.ToolTipText = "Thing Mode";
			this.BNTH.Click += new System.EventHandler(this.BNSC_Click);
			// 
			// BNLT
			// 
			this.BNLT.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.BNLT.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.BNLT.Name = "BNLT";
			this.BNLT.Size = new System.Drawing.Size(23, 22);
			this.BNLT.Text = "toolStripButton1";
			this.BNLT.ToolTipText = "Light Mode";
			this.BNLT.Click += new System.EventHandler(this.BNSC_Click);
			// 
			// BNFR
			// 
			this.BNFR.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.BNFR.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.BNFR.Name = "BNFR";
			this.BNFR.Size = new System.Drawing.Size(23, 22);
			this.BNFR.Text = "toolStripButton1";
			this.BNFR.ToolTipText = "Frame Mode";
			this.BNFR.Click += new System.EventHandler(this.BNSC_Click);
			// 
			// BNEX
			// 
			this.BNEX.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.BNEX.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.BNEX.Name = "BNEX";
			this.BNEX.Size = new System.Drawing.Size(23, 22);
			this.BNEX.Text = "toolStripButton1";
			this.BNEX.ToolTipText = "Extra Mode";
			this.BNEX.Click += new System.EventHandler(this.BNSC_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
			// 
			// PNProjType
			// 
			this.PNProjType.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.PNProjType.DoubleClickEnabled = true;
			this.PNProjType.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.PNProjType.Name = "PNProjType";
			this.PNProjType.Size = new System.Drawing.Size(23, 22);
			this.PNProjType.Text = "JK";
			this.PNProjType.DoubleClick += new System.EventHandler(this.PNProjType_DoubleClick);
			// 
			// showWeirdAdjoinsIn3DPreviewToolStripMenuItem
			// 
			this.showWeirdAdjoinsIn3DPreviewToolStripMenuItem.Name = "showWeirdAdjoinsIn3DPreviewToolStripMenuItem";
			this.showWeirdAdjoinsIn3DPreviewToolStripMenuItem.Size = new System.Drawing.Size(250, 22);
			this.showWeirdAdjoinsIn3DPreviewToolStripMenuItem.Text = "Show weird adjoins in 3D Preview";
			this.showWeirdAdjoinsIn3DPreviewToolStripMenuItem.Click += new System.EventHandler(this.showWeirdAdjoinsIn3DPreviewToolStripMenuItem_Click);
			// 
			// NedMain
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(1196, 603);
			this.Controls.Add(this.toolStripContainer);
			this.Icon = Valvilio.Properties.Resources.valvilio;
			this.MainMenuStrip = this.mainMenu;
			this.Name = "NedMain";
			this.Text = "NedMain";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.NedMain_FormClosing);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.NedMain_FormClosed);
			this.Load += new System.EventHandler(this.NedMain_Load);
			this.Shown += new System.EventHandler(this.NedMain_Shown);
			this.toolStripContainer.BottomToolStripPanel.ResumeLayout(false);
			this.toolStripContainer.BottomToolStripPanel.PerformLayout();
			this.toolStripContainer.ContentPanel.ResumeLayout(false);
			this.toolStripContainer.TopToolStripPanel.ResumeLayout(false);
			this.toolStripContainer.TopToolStripPanel.PerformLayout();
			this.toolStripContainer.ResumeLayout(false);
			this.toolStripContainer.PerformLayout();
			this.statusStrip1.ResumeLayout(false);
			this.statusStrip1.PerformLayout();
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
			this.splitContainer1.ResumeLayout(false);
			this.tabControl1.ResumeLayout(false);
			this.tabEpisode.ResumeLayout(false);
			this.tabItemEditor.ResumeLayout(false);
			this.tabMapSettings.ResumeLayout(false);
			this.tabTools.ResumeLayout(false);
			this.splitContainer2.Panel1.ResumeLayout(false);
			this.splitContainer2.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
			this.splitContainer2.ResumeLayout(false);
			this.splitContainer3.Panel1.ResumeLayout(false);
			this.splitContainer3.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.splitContainer3)).EndInit();
			this.splitContainer3.ResumeLayout(false);
			this.tabControl2.ResumeLayout(false);
			this.tab3dPreview.ResumeLayout(false);
			this.tabControl3.ResumeLayout(false);
			this.tabMessages.ResumeLayout(false);
			this.tabCogs.ResumeLayout(false);
			this.tabConsistencyCheck.ResumeLayout(false);
			this.mainMenu.ResumeLayout(false);
			this.mainMenu.PerformLayout();
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
