/*
 * A WinForms panel that holds the editor's step sizes, grid options, new-sector shape and
 * per-layer visibility for the current level. Each combo box's text handler parses and clamps its
 * value straight into a field on GlobalVars or on the main window's renderer. "Set as default"
 * copies those live values into the Def* fields and saves them. Layer visibility lives in lvis,
 * indexed like GlobalVars.Level.layers and mirrored in the list view's second column. The
 * constructor loads shape prefabs before filling the shape list.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;

namespace Valvilio.NED
{
	public class MapSettings : UserControl
	{
		public bool updating; //Useful to know when code is changing the interface instead of the user
		/// <summary>
		/// Fixed capacity of lvis; layer numbers index it directly.
		/// </summary>
		public const int maxlayers = 2048;
		public bool[] lvis = new bool[maxlayers]; //Layer visibility
		/// <summary>
		/// How many layers lvis currently describes; IsLayerVisible treats any layer at or past
		/// this count as visible until the next refresh.
		/// </summary>
		public int nlayers;

		#region ==========  VFE UI


		private IContainer components = null;
		public TabControl PGStuff;
		public TabPage PGrid;
		public TabPage PTXing;
		public Button BNSave;
		public TabPage PShapes;
		public TabPage PerShift;
		public Label label3;
		public Label label2;
		public Label label1;
		public ComboBox CBGridDot;
		public ComboBox CBGridLine;
		public ComboBox CBGridStep;
		public CheckBox CBGrid;
		public ComboBox CBScaleStep;
		public ComboBox CBRotStep;
		public ComboBox CBTxStep;
		public Label label6;
		public Label label5;
		public Label label4;
		public Button BNDelShape;
		public ComboBox CBShapes;
		public Label label7;
		public ComboBox CBGridMove;
		public ComboBox CBGridSize;
		public ComboBox CB3DPStep;
		public ComboBox CBPerpStep;
		public Label label11;
		public Label label10;
		public Label label9;
		public Label label8;
		public ListView LVLayers;
		public ColumnHeader LVLayersColumn_Layer;
		public ColumnHeader LVLayersColumn_Visible;
		public Button BNShow;
		public Button BNHide;
		public Button BNDel;

		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Each combo box's default Text is assigned before its TextChanged handler is attached, so
		/// building the panel writes nothing into GlobalVars.
		/// </summary>
		private void InitializeComponent()
		{
			PGStuff = new TabControl();
			PGrid = new TabPage();
			CBGrid = new CheckBox();
			CBGridDot = new ComboBox();
			CBGridLine = new ComboBox();
			CBGridStep = new ComboBox();
			label3 = new Label();
			label2 = new Label();
			label1 = new Label();
			PTXing = new TabPage();
			CBScaleStep = new ComboBox();
			CBRotStep = new ComboBox();
			CBTxStep = new ComboBox();
			label6 = new Label();
			label5 = new Label();
			label4 = new Label();
			PShapes = new TabPage();
			BNDelShape = new Button();
			CBShapes = new ComboBox();
			label7 = new Label();
			PerShift = new TabPage();
			CBGridMove = new ComboBox();
			CBGridSize = new ComboBox();
			CB3DPStep = new ComboBox();
			CBPerpStep = new ComboBox();
			label11 = new Label();
			label10 = new Label();
			label9 = new Label();
			label8 = new Label();
			BNSave = new Button();
			LVLayers = new ListView();
			LVLayersColumn_Layer = new ColumnHeader();
			LVLayersColumn_Visible = new ColumnHeader();
			BNShow = new Button();
			BNHide = new Button();
			BNDel = new Button();
			PGStuff.SuspendLayout();
			PGrid.SuspendLayout();
			PTXing.SuspendLayout();
			PShapes.SuspendLayout();
			PerShift.SuspendLayout();
			SuspendLayout();
			//
			// PGStuff
			//
			PGStuff.Controls.Add(PGrid);
			PGStuff.Controls.Add(PTXing);
			PGStuff.Controls.Add(PShapes);
			PGStuff.Controls.Add(PerShift);
			PGStuff.Location = new System.Drawing.Point(0, 36);
			PGStuff.Name = "PGStuff";
			PGStuff.SelectedIndex = 0;
			PGStuff.Size = new System.Drawing.Size(244, 99);
			PGStuff.TabIndex = 0;
			PGStuff.KeyDown += PGStuff_KeyDown;
			PGStuff.KeyUp += PGStuff_KeyUp;
			PGStuff.PreviewKeyDown += PGStuff_PreviewKeyDown;
			//
			// PGrid
			//
			PGrid.Controls.Add(CBGrid);
			PGrid.Controls.Add(CBGridDot);
			PGrid.Controls.Add(CBGridLine);
			PGrid.Controls.Add(CBGridStep);
			PGrid.Controls.Add(label3);
			PGrid.Controls.Add(label2);
			PGrid.Controls.Add(label1);
			PGrid.Location = new System.Drawing.Point(4, 22);
			PGrid.Name = "PGrid";
			PGrid.Padding = new System.Windows.Forms.Padding(3);
			PGrid.Size = new System.Drawing.Size(236, 73);
			PGrid.TabIndex = 0;
			PGrid.Text = "Grid";
			PGrid.UseVisualStyleBackColor = true;
			//
			// CBGrid
			//
			CBGrid.AutoSize = true;
			CBGrid.Location = new System.Drawing.Point(76, 7);
			CBGrid.Name = "CBGrid";
			CBGrid.Size = new System.Drawing.Size(85, 17);
			CBGrid.TabIndex = 6;
			CBGrid.Text = "Snap to Grid";
			CBGrid.UseVisualStyleBackColor = true;
			CBGrid.CheckedChanged += CBGrid_CheckedChanged;
			//
			// CBGridDot
			//
			CBGridDot.FormattingEnabled = true;
			CBGridDot.Items.AddRange(new object[] { "0.1", "0.2", "0.3", "0.4", "0.5", "0.6", "0.7", "0.8", "0.9", "1" });
			CBGridDot.Location = new System.Drawing.Point(141, 45);
			CBGridDot.Name = "CBGridDot";
			CBGridDot.Size = new System.Drawing.Size(56, 21);
			CBGridDot.TabIndex = 5;
			CBGridDot.Text = "0.2";
			CBGridDot.TextChanged += CBGridDot_TextChanged;
			//
			// CBGridLine
			//
			CBGridLine.FormattingEnabled = true;
			CBGridLine.Items.AddRange(new object[] { "0.2", "0.5", "1", "2", "5" });
			CBGridLine.Location = new System.Drawing.Point(76, 45);
			CBGridLine.Name = "CBGridLine";
			CBGridLine.Size = new System.Drawing.Size(56, 21);
			CBGridLine.TabIndex = 4;
			CBGridLine.Text = "1";
			CBGridLine.TextChanged += CBGridLine_TextChanged;
			//
			// CBGridStep
			//
			CBGridStep.FormattingEnabled = true;
			CBGridStep.Items.AddRange(new object[] { "0.005", "0.01", "0.02", "0.03", "0.04", "0.05", "0.06", "0.07", "0.08", "0.1", "0.125", "0.2", "0.250", "0.3", "0.4", "0.5", "0.6", "0.7", "0.8", "0.9", "1" });
			CBGridStep.Location = new System.Drawing.Point(6, 45);
			CBGridStep.Name = "CBGridStep";
			CBGridStep.Size = new System.Drawing.Size(56, 21);
			CBGridStep.TabIndex = 3;
			CBGridStep.Text = "0.2";
			CBGridStep.TextChanged += CBGridStep_TextChanged;
			//
			// label3
			//
			label3.AutoSize = true;
			label3.Location = new System.Drawing.Point(138, 29);
			label3.Name = "label3";
			label3.Size = new System.Drawing.Size(56, 13);
			label3.TabIndex = 2;
			label3.Text = "Dot every:";
			//
			// label2
			//
			label2.AutoSize = true;
			label2.Location = new System.Drawing.Point(73, 29);
			label2.Name = "label2";
			label2.Size = new System.Drawing.Size(59, 13);
			label2.TabIndex = 1;
			label2.Text = "Line every:";
			//
			// label1
			//
			label1.AutoSize = true;
			label1.Location = new System.Drawing.Point(3, 29);
			label1.Name = "label1";
			label1.Size = new System.Drawing.Size(64, 13);
			label1.TabIndex = 0;
			label1.Text = "Snap every:";
			//
			// PTXing
			//
			PTXing.Controls.Add(CBScaleStep);
			PTXing.Controls.Add(CBRotStep);
			PTXing.Controls.Add(CBTxStep);
			PTXing.Controls.Add(label6);
			PTXing.Controls.Add(label5);
			PTXing.Controls.Add(label4);
			PTXing.Location = new System.Drawing.Point(4, 22);
			PTXing.Name = "PTXing";
			PTXing.Padding = new System.Windows.Forms.Padding(3);
			PTXing.Size = new System.Drawing.Size(236, 73);
			PTXing.TabIndex = 1;
			PTXing.Text = "Texturing";
			PTXing.UseVisualStyleBackColor = true;
			//
			// CBScaleStep
			//
			CBScaleStep.FormattingEnabled = true;
			CBScaleStep.Items.AddRange(new object[] { "1.024", "1.125", "1.25", "1.6", "2", "4", "8" });
			CBScaleStep.Location = new System.Drawing.Point(132, 37);
			CBScaleStep.Name = "CBScaleStep";
			CBScaleStep.Size = new System.Drawing.Size(56, 21);
			CBScaleStep.TabIndex = 6;
			CBScaleStep.Text = "2";
			CBScaleStep.TextChanged += CBScaleStep_TextChanged;
			//
			// CBRotStep
			//
			CBRotStep.FormattingEnabled = true;
			CBRotStep.Items.AddRange(new object[] { "0.01", "0.05", "0.1", "0.5", "1", "5", "10", "15", "45" });
			CBRotStep.Location = new System.Drawing.Point(70, 37);
			CBRotStep.Name = "CBRotStep";
			CBRotStep.Size = new System.Drawing.Size(56, 21);
			CBRotStep.TabIndex = 5;
			CBRotStep.Text = "1";
			CBRotStep.TextChanged += CBRotStep_TextChanged;
			//
			// CBTxStep
			//
			CBTxStep.FormattingEnabled = true;
			CBTxStep.Items.AddRange(new object[] { "0.01", "0.05", "0.1", "0.5", "1", "2", "4", "5", "8", "10", "16", "32", "64" });
			CBTxStep.Location = new System.Drawing.Point(8, 37);
			CBTxStep.Name = "CBTxStep";
			CBTxStep.Size = new System.Drawing.Size(56, 21);
			CBTxStep.TabIndex = 4;
			CBTxStep.Text = "0.5";
			CBTxStep.TextChanged += CBTxStep_TextChanged;
			//
			// label6
			//
			label6.AutoSize = true;
			label6.Location = new System.Drawing.Point(128, 21);
			label6.Name = "label6";
			label6.Size = new System.Drawing.Size(62, 13);
			label6.TabIndex = 2;
			label6.Text = "Scale. Step";
			//
			// label5
			//
			label5.AutoSize = true;
			label5.Location = new System.Drawing.Point(67, 21);
			label5.Name = "label5";
			label5.Size = new System.Drawing.Size(55, 13);
			label5.TabIndex = 1;
			label5.Text = "Rot. Step:";
			//
			// label4
			//
			label4.AutoSize = true;
			label4.Location = new System.Drawing.Point(5, 21);
			label4.Name = "label4";
			label4.Size = new System.Drawing.Size(56, 13);
			label4.TabIndex = 0;
			label4.Text = "Shift Step:";
			//
			// PShapes
			//
			PShapes.Controls.Add(BNDelShape);
			PShapes.Controls.Add(CBShapes);
			PShapes.Controls.Add(label7);
			PShapes.Location = new System.Drawing.Point(4, 22);
			PShapes.Name = "PShapes";
			PShapes.Size = new System.Drawing.Size(236, 73);
			PShapes.TabIndex = 2;
			PShapes.Text = "Shapes";
			PShapes.UseVisualStyleBackColor = true;
			//
			// BNDelShape
			//
			BNDelShape.Location = new System.Drawing.Point(153, 14);
			BNDelShape.Name = "BNDelShape";
			BNDelShape.Size = new System.Drawing.Size(75, 23);
			BNDelShape.TabIndex = 2;
			BNDelShape.Text = "Delete";
			BNDelShape.UseVisualStyleBackColor = true;
			BNDelShape.Click += BNDelShape_Click;
			//
			// CBShapes
			//
			CBShapes.DropDownStyle = ComboBoxStyle.DropDownList;
			CBShapes.FormattingEnabled = true;
			CBShapes.Location = new System.Drawing.Point(11, 30);
			CBShapes.Name = "CBShapes";
			CBShapes.Size = new System.Drawing.Size(121, 21);
			CBShapes.TabIndex = 1;
			//
			// label7
			//
			label7.AutoSize = true;
			label7.Location = new System.Drawing.Point(8, 14);
			label7.Name = "label7";
			label7.Size = new System.Drawing.Size(103, 13);
			label7.TabIndex = 0;
			label7.Text = "New sector shape is";
			//
			// PerShift
			//
			PerShift.Controls.Add(CBGridMove);
			PerShift.Controls.Add(CBGridSize);
			PerShift.Controls.Add(CB3DPStep);
			PerShift.Controls.Add(CBPerpStep);
			PerShift.Controls.Add(label11);
			PerShift.Controls.Add(label10);
			PerShift.Controls.Add(label9);
			PerShift.Controls.Add(label8);
			PerShift.Location = new System.Drawing.Point(4, 22);
			PerShift.Name = "PerShift";
			PerShift.Size = new System.Drawing.Size(236, 73);
			PerShift.TabIndex = 3;
			PerShift.Text = "Other";
			PerShift.UseVisualStyleBackColor = true;
			//
			// CBGridMove
			//
			CBGridMove.FormattingEnabled = true;
			CBGridMove.Items.AddRange(new object[] { "0.001", "0.005", "0.01", "0.02", "0.03", "0.04", "0.05", "0.06", "0.07", "0.08", "0.1", "0.125", "0.2", "0.250", "0.3", "0.4", "0.5", "0.6", "0.7", "0.8", "0.9", "1", "2", "3", "4", "5" });
			CBGridMove.Location = new System.Drawing.Point(6, 49);
			CBGridMove.Name = "CBGridMove";
			CBGridMove.Size = new System.Drawing.Size(80, 21);
			CBGridMove.TabIndex = 7;
			CBGridMove.Text = "0.001";
			CBGridMove.TextChanged += CBGridMove_TextChanged;
			//
			// CBGridSize
			//
			CBGridSize.FormattingEnabled = true;
			CBGridSize.Items.AddRange(new object[] { "1", "2", "5", "10", "20", "25", "50" });
			CBGridSize.Location = new System.Drawing.Point(159, 15);
			CBGridSize.Name = "CBGridSize";
			CBGridSize.Size = new System.Drawing.Size(56, 21);
			CBGridSize.TabIndex = 6;
			CBGridSize.Text = "10";
			CBGridSize.TextChanged += CBGridSize_TextChanged;
			//
			// CB3DPStep
			//
			CB3DPStep.FormattingEnabled = true;
			CB3DPStep.Items.AddRange(new object[] { "0.001", "0.005", "0.01", "0.02", "0.03", "0.04", "0.05", "0.06", "0.07", "0.08", "0.1", "0.125", "0.2", "0.250", "0.3", "0.4", "0.5", "0.6", "0.7", "0.8", "0.9", "1" });
			CB3DPStep.Location = new System.Drawing.Point(68, 15);
			CB3DPStep.Name = "CB3DPStep";
			CB3DPStep.Size = new System.Drawing.Size(85, 21);
			CB3DPStep.TabIndex = 5;
			CB3DPStep.Text = "0.1";
			CB3DPStep.TextChanged += CB3DPStep_TextChanged;
			//
			// CBPerpStep
			//
			CBPerpStep.FormattingEnabled = true;
			CBPerpStep.Items.AddRange(new object[] { "0.001", "0.005", "0.01", "0.02", "0.03", "0.04", "0.05", "0.06", "0.07", "0.08", "0.1", "0.125", "0.2", "0.250", "0.3", "0.4", "0.5", "0.6", "0.7", "0.8", "0.9", "1" });
			CBPerpStep.Location = new System.Drawing.Point(6, 15);
			CBPerpStep.Name = "CBPerpStep";
			CBPerpStep.Size = new System.Drawing.Size(56, 21);
			CBPerpStep.TabIndex = 4;
			CBPerpStep.Text = "0.02";
			CBPerpStep.TextChanged += CBPerpStep_TextChanged;
			//
			// label11
			//
			label11.AutoSize = true;
			label11.Location = new System.Drawing.Point(5, 36);
			label11.Name = "label11";
			label11.Size = new System.Drawing.Size(81, 13);
			label11.TabIndex = 3;
			label11.Text = "Grid move step:";
			//
			// label10
			//
			label10.AutoSize = true;
			label10.Location = new System.Drawing.Point(156, 1);
			label10.Name = "label10";
			label10.Size = new System.Drawing.Size(52, 13);
			label10.TabIndex = 2;
			label10.Text = "Grid Size:";
			//
			// label9
			//
			label9.AutoSize = true;
			label9.Location = new System.Drawing.Point(65, 1);
			label9.Name = "label9";
			label9.Size = new System.Drawing.Size(88, 13);
			label9.TabIndex = 1;
			label9.Text = "3D Preview step:";
			//
			// label8
			//
			label8.AutoSize = true;
			label8.Location = new System.Drawing.Point(3, 1);
			label8.Name = "label8";
			label8.Size = new System.Drawing.Size(41, 13);
			label8.TabIndex = 0;
			label8.Text = "[] Step:";
			//
			// BNSave
			//
			BNSave.Location = new System.Drawing.Point(104, 9);
			BNSave.Name = "BNSave";
			BNSave.Size = new System.Drawing.Size(93, 21);
			BNSave.TabIndex = 2;
			BNSave.Text = "Set as default";
			BNSave.UseVisualStyleBackColor = true;
			BNSave.Click += BNSave_Click;
			//
			// LVLayers
			//
			LVLayers.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			LVLayers.Columns.AddRange(new ColumnHeader[] { LVLayersColumn_Layer, LVLayersColumn_Visible });
			LVLayers.HideSelection = false;
			LVLayers.Location = new System.Drawing.Point(4, 137);
			LVLayers.Name = "LVLayers";
			LVLayers.Size = new System.Drawing.Size(236, 315);
			LVLayers.TabIndex = 3;
			LVLayers.UseCompatibleStateImageBehavior = false;
			LVLayers.View = View.Details;
			LVLayers.MouseDoubleClick += LVLayers_MouseDoubleClick;
			//
			// LVLayersColumn_Layer
			//
			LVLayersColumn_Layer.Text = "Layer";
			LVLayersColumn_Layer.Width = 140;
			//
			// LVLayersColumn_Visible
			//
			LVLayersColumn_Visible.Text = "Visible?";
			LVLayersColumn_Visible.Width = 80;
			//
			// BNShow
			//
			BNShow.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			BNShow.Location = new System.Drawing.Point(4, 458);
			BNShow.Name = "BNShow";
			BNShow.Size = new System.Drawing.Size(46, 21);
			BNShow.TabIndex = 4;
			BNShow.Text = "Show";
			BNShow.UseVisualStyleBackColor = true;
			BNShow.Click += BNShow_Click;
			//
			// BNHide
			//
			BNHide.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			BNHide.Location = new System.Drawing.Point(56, 458);
			BNHide.Name = "BNHide";
			BNHide.Size = new System.Drawing.Size(46, 21);
			BNHide.TabIndex = 5;
			BNHide.Text = "Hide";
			BNHide.UseVisualStyleBackColor = true;
			BNHide.Click += BNHide_Click;
			//
			// BNDel
			//
			BNDel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			BNDel.Location = new System.Drawing.Point(108, 458);
			BNDel.Name = "BNDel";
			BNDel.Size = new System.Drawing.Size(89, 21);
			BNDel.TabIndex = 6;
			BNDel.Text = "Delete Unused";
			BNDel.UseVisualStyleBackColor = true;
			BNDel.Click += BNDel_Click;
			//
			// MapSettings
			//
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(BNDel);
			Controls.Add(BNHide);
			Controls.Add(BNShow);
			Controls.Add(LVLayers);
			Controls.Add(BNSave);
			Controls.Add(PGStuff);
			Name = "MapSettings";
			Size = new System.Drawing.Size(244, 482);
			PGStuff.ResumeLayout(false);
			PGrid.ResumeLayout(false);
			PGrid.PerformLayout();
			PTXing.ResumeLayout(false);
			PTXing.PerformLayout();
			PShapes.ResumeLayout(false);
			PShapes.PerformLayout();
			PerShift.ResumeLayout(false);
			PerShift.PerformLayout();
			ResumeLayout(false);
		}


		#endregion


		#region ==========  Other

		public MapSettings()
		{
			InitializeComponent();

			//Load prefabs
			Prefabs.LoadPrefabs("shapes.tpl");
			UpdatePrefabs();
		}

		/// <summary>
		/// Setting Text raises TextChanged, so the value goes through the same parse-and-clamp
		/// handler as a user edit; both ToString and TryParse use the current culture.
		/// </summary>
		private void SetCB( ComboBox cb, double d )
		{
			cb.Text = d.ToString();
		}

		/// <summary>
		/// The n &lt; 0 test comes before the array read; e.g. with nlayers 3, layer -1 is visible
		/// without touching lvis.
		/// </summary>
		public bool IsLayerVisible( int n )
		{
			return ((n < 0) || lvis[n] || (n >= nlayers));
		}

		/// <summary>
		/// Combo index equals prefab index because UpdatePrefabs fills the list from Prefabs.list
		/// in order.
		/// </summary>
		public JKSector GetNewShape()
		{
			return GetPrefab( CBShapes.SelectedIndex );
		}

		/// <summary>
		/// Marks every layer visible while rebuilding the list.
		/// </summary>
		public void LoadLayers()
		{
			RefreshLayers( true );
		}

		public JKSector GetPrefab( int n )
		{
			return Prefabs.GetPrefab( n );
		}

		/// <summary>
		/// Falls back to the first shape when the saved default name isn't in the list; each SetCB
		/// then updates its global through the text handlers.
		/// </summary>
		public void SetDefaults()
		{
			int i = CBShapes.Items.IndexOf( GlobalVars.DefShape );
			if( i == -1 ) CBShapes.SelectedIndex = 0; else CBShapes.SelectedIndex = i;
			SetCB( CBGridStep, GlobalVars.DefGridStep );
			SetCB( CBGridLine, GlobalVars.DefGridLine );
			SetCB( CBGridDot, GlobalVars.DefGridDot );
			SetCB( CBTxStep, GlobalVars.DefTXStep );
			SetCB( CBRotStep, GlobalVars.DefTXRotStep );
			SetCB( CBScaleStep, GlobalVars.DefTXScaleStep );
			SetCB( CBPerpStep, GlobalVars.DefPerpStep );
			SetCB( CB3DPStep, GlobalVars.DefP3DStep );
			SetCB( CBGridSize, GlobalVars.DefGridSize );
		}

		/// <summary>
		/// If the level's layer count doesn't grow, the returned number is passed back and the list
		/// and lvis stay as they are; otherwise the new layer sits at the old count i and starts
		/// visible.
		/// </summary>
		public int AddLayer( string name )
		{
			int i = GlobalVars.Level.layers.Count;
			int newn = GlobalVars.Level.AddLayer( name );
			if (GlobalVars.Level.layers.Count == i) return newn;
			ListViewItem lvi = new ListViewItem( name );
			lvi.SubItems.Add( "X" );
			LVLayers.Items.Add( lvi );
			lvis[i] = true;
			nlayers = i + 1;
			return newn;
		}

		/// <summary>
		/// One character per layer: '1' shows it, any other character hides it, and layers past the
		/// string's end are shown; e.g. "10" with 3 layers gives visible, hidden, visible.
		/// </summary>
		public void SetLVis( string s )
		{
			for (int i = 0; i < GlobalVars.Level.layers.Count; i++)
			{
				if( (i >= s.Length) || (s[i] == '1') )
				{
					lvis[i] = true;
				}
				else
				{
					lvis[i] = false;
				}
			}
			RefreshLayers( false );
		}

		/// <summary>
		/// Inverse of SetLVis: one '1' or '0' per layer, in layer order.
		/// </summary>
		public string GetLVISString()
		{
			string ret = string.Empty;
			for( int i = 0; i < GlobalVars.Level.layers.Count; i++ )
			{
				ret += lvis[i] ? "1" : "0";
			}
			return ret;
		}

		/// <summary>
		/// Rebuilds every row from the level's layer names; showAll first resets each lvis entry to
		/// true.
		/// </summary>
		public void RefreshLayers( bool showAll )
		{
			updating = true;
			LVLayers.BeginUpdate();
			LVLayers.Items.Clear();
			for( int i = 0; i < GlobalVars.Level.layers.Count; i++ )
			{
				ListViewItem item = new ListViewItem( GlobalVars.Level.layers[i] );
				if( showAll ) lvis[i] = true;
				if( lvis[i] ) item.SubItems.Add( "X" );
				else item.SubItems.Add( string.Empty );
				LVLayers.Items.Add( item );
			}
			LVLayers.EndUpdate();
			updating = false;
			// Recorded after the rebuild so IsLayerVisible covers exactly the listed layers.
			nlayers = GlobalVars.Level.layers.Count;
		}

		/// <summary>
		/// Updates lvis and the existing cell in place rather than rebuilding the list.
		/// </summary>
		private void BNShow_Click( object sender, System.EventArgs e )
		{
			LVLayers.BeginUpdate();
			foreach( int i in LVLayers.SelectedIndices )
			{
				lvis[i] = true;
				LVLayers.Items[i].SubItems[1].Text = "X";
			}
			LVLayers.EndUpdate();
		}

		private void BNHide_Click( object sender, System.EventArgs e )
		{
			LVLayers.BeginUpdate();
			foreach( int i in LVLayers.SelectedIndices )
			{
				lvis[i] = false;
				LVLayers.Items[i].SubItems[1].Text = " ";
			}
			LVLayers.EndUpdate();
		}

		/// <summary>
		/// The selection is narrowed to the clicked row because the show/hide handlers act on
		/// SelectedIndices; the row's current state picks which one runs.
		/// </summary>
		private void LVLayers_MouseDoubleClick( object sender, MouseEventArgs e )
		{
			ListViewItem selitem = LVLayers.GetItemAt( e.X, e.Y );
			if( selitem == null ) return;
			int n = LVLayers.Items.IndexOf( selitem );
			LVLayers.SelectedIndices.Clear();
			LVLayers.SelectedIndices.Add( n );
			if( lvis[n] )
			{
				BNHide_Click( BNHide, new EventArgs() );
			}
			else
			{
				BNShow_Click( BNShow, new EventArgs() );
			}
		}

		/// <summary>
		/// Hides Control.Show: it selects the main window's map settings tab instead, and does
		/// nothing when no main window is set.
		/// </summary>
		public void Show()
		{
			if( GlobalVars.NedMain != null ) GlobalVars.NedMain.tabControl1.SelectedTab = GlobalVars.NedMain.tabMapSettings;
		}

		/// <summary>
		/// Removes the layers no sector, thing or light is on (one layer always stays) and
		/// renumbers the layers of the objects; the shown/hidden state goes with each layer.
		/// Returns how many were removed.
		/// </summary>
		public int DeleteUnusedLayers()
		{
			JKLevel level = GlobalVars.Level;
			int n = level.layers.Count;
			bool[] used = new bool[n];
			// Layer values outside 0..n-1 are skipped here and left unchanged during renumbering.
			foreach( JKSector sec in level.sectors ) if( sec.layer >= 0 && sec.layer < n ) used[sec.layer] = true;
			foreach( JKThing th in level.things ) if( th.layer >= 0 && th.layer < n ) used[th.layer] = true;
			foreach( JedLight lt in level.lights ) if( lt.layer >= 0 && lt.layer < n ) used[lt.layer] = true;
			// Old index to new index, or -1 for a removed layer; e.g. layers A, B, C with only C
			// used give -1, -1, 0 and two removals.
			int[] map = new int[n];
			var names = new System.Collections.Generic.List<string>();
			var vis = new System.Collections.Generic.List<bool>();
			for( int i = 0; i < n; i++ )
			{
				// The last layer stays when none is used, so the level keeps one.
				if( !used[i] && !(names.Count == 0 && i == n - 1) )
				{
					map[i] = -1;
					continue;
				}
				map[i] = names.Count;
				names.Add( level.layers[i] );
				// Layers beyond lvis's length count as visible.
				vis.Add( i < lvis.Length ? lvis[i] : true );
			}
			int removed = n - names.Count;
			// Returns early so nothing is renumbered or refreshed when every layer is in use.
			if( removed == 0 ) return 0;
			foreach( JKSector sec in level.sectors ) if( sec.layer >= 0 && sec.layer < n ) sec.layer = map[sec.layer];
			foreach( JKThing th in level.things ) if( th.layer >= 0 && th.layer < n ) th.layer = map[th.layer];
			foreach( JedLight lt in level.lights ) if( lt.layer >= 0 && lt.layer < n ) lt.layer = map[lt.layer];
			level.layers.Clear();
			level.layers.AddRange( names );
			// Copies each kept layer's visibility into its new slot before the list is rebuilt
			// from it.
			for( int i = 0; i < vis.Count; i++ ) lvis[i] = vis[i];
			RefreshLayers( false );
			return removed;
		}

		private void BNDel_Click( object sender, EventArgs e )
		{
			int removed = DeleteUnusedLayers();
			Utils.PanMessage( Utils.MessageType.Info, removed + " unused layer(s) deleted" );
			// The main window is told only when layers were actually removed.
			if( removed > 0 && GlobalVars.NedMain != null ) GlobalVars.NedMain.LevelChanged( false );
		}

		/// <summary>
		/// After refilling, the selection goes to the default shape name, or index 0 when that name
		/// is absent.
		/// </summary>
		public void UpdatePrefabs()
		{
			CBShapes.Items.Clear();
			CBShapes.Items.AddRange( Prefabs.list.ToArray() );
			int i = CBShapes.Items.IndexOf( GlobalVars.DefShape );
			if( i == -1 ) CBShapes.SelectedIndex = 0; else CBShapes.SelectedIndex = i;
		}

		private void BNDelShape_Click( object sender, EventArgs e )
		{
			int n = CBShapes.SelectedIndex;
			// Index 0 is protected, and this test also catches -1 when nothing is selected.
			if( n < 1 )
			{
				MessageBox.Show( "You can't delete the shape \"Cube\"" );
				return;
			}
			if( MessageBox.Show( "Are you sure you want to delete shape \"" + CBShapes.Text + "\"", "Confirmation", MessageBoxButtons.YesNo ) != DialogResult.Yes ) return;
			Prefabs.DeletePrefab( n );
			Prefabs.SavePrefabs( Path.Combine( GlobalVars.BaseDir, "JedData\\shapes.tpl" ) );
			UpdatePrefabs();
			// Reselects the same index so the shape that moved into the deleted slot is chosen, or
			// the last one if the deleted shape was last.
			if( CBShapes.Items.Count > n ) CBShapes.SelectedIndex = n;
			else CBShapes.SelectedIndex = CBShapes.Items.Count - 1;
		}

		#endregion


		#region ==========  Default "safe" values

		/// <summary>
		/// Text that doesn't parse leaves the target unchanged; a parsed value is passed through
		/// MathLib.Clamp with the given range before it is stored.
		/// </summary>
		private void CBValDouble( ComboBox cb, ref double d, double min, double max )
		{
			if( updating ) return; //Ignore this

			double n;
			if( !double.TryParse( cb.Text, out n ) ) return;
			d = MathLib.Clamp( n, min, max );
		}

		/// <summary>
		/// Any sender that isn't a ComboBox arrives as null.
		/// </summary>
		private void CBValDouble( object sender, ref double d, double min, double max ) { CBValDouble( sender as ComboBox, ref d, min, max ); }

		/// <summary>
		/// Each handler writes through ref straight into its target field, so GlobalVars.NedMain
		/// and its renderer must exist whenever these boxes' text changes.
		/// </summary>
		private void CBGridStep_TextChanged( object sender, EventArgs e ) { CBValDouble( sender, ref GlobalVars.NedMain.renderer.GridStep, 0.0001, 10 ); }
		private void CBGridLine_TextChanged( object sender, EventArgs e ) { CBValDouble( sender, ref GlobalVars.NedMain.renderer.GridLine, 0.1, 10 ); }
		private void CBGridDot_TextChanged( object sender, EventArgs e ) { CBValDouble( sender, ref GlobalVars.NedMain.renderer.GridDot, 0.05, 10 ); }
		private void CBTxStep_TextChanged( object sender, EventArgs e ) { CBValDouble( sender, ref GlobalVars.TXStep, 0.0, 64.0 ); }
		private void CBRotStep_TextChanged( object sender, EventArgs e ) { CBValDouble( sender, ref GlobalVars.TXRotStep, 0.0, 360.0 ); }
		private void CBScaleStep_TextChanged( object sender, EventArgs e ) { CBValDouble( sender, ref GlobalVars.TXScaleStep, 1.0, 8.0 ); }
		private void CBPerpStep_TextChanged( object sender, EventArgs e ) { CBValDouble( sender, ref GlobalVars.PerpStep, 0.0, 1.0 ); }
		private void CB3DPStep_TextChanged( object sender, EventArgs e ) { CBValDouble( sender, ref GlobalVars.P3DStep, 0.001, 5.0 ); }
		private void CBGridSize_TextChanged( object sender, EventArgs e ) { CBValDouble( sender, ref GlobalVars.GridSize, 1, 100 ); }
		private void CBGridMove_TextChanged( object sender, EventArgs e ) { CBValDouble( sender, ref GlobalVars.GridMoveStep, 0.00001, 5.0 ); }

		/// <summary>
		/// Also saves msel_mode, which no control here edits, and the shape by its displayed name,
		/// which SetDefaults and UpdatePrefabs look up later.
		/// </summary>
		private void BNSave_Click( object sender, EventArgs e )
		{
			GlobalVars.DefTXStep = GlobalVars.TXStep;
			GlobalVars.DefTXRotStep = GlobalVars.TXRotStep;
			GlobalVars.DefTXScaleStep = GlobalVars.TXScaleStep;
			GlobalVars.DefPerpStep = GlobalVars.PerpStep;
			GlobalVars.DefP3DStep = GlobalVars.P3DStep;
			GlobalVars.DefMSelMode = GlobalVars.NedMain.msel_mode;
			GlobalVars.DefGridStep = GlobalVars.NedMain.renderer.GridStep;
			GlobalVars.DefGridLine = GlobalVars.NedMain.renderer.GridLine;
			GlobalVars.DefGridDot = GlobalVars.NedMain.renderer.GridDot;
			GlobalVars.DefGridSize = GlobalVars.GridSize;
			GlobalVars.DefShape = CBShapes.Text;
			Options.SaveSettings( true );
		}

		/// <summary>
		/// The snap step box is enabled only while snapping is on.
		/// </summary>
		private void CBGrid_CheckedChanged( object sender, System.EventArgs e )
		{
			GlobalVars.NedMain.SnapToGrid = CBGrid.Checked;
			CBGridStep.Enabled = GlobalVars.NedMain.SnapToGrid;
		}

		#endregion

		/// <summary>
		/// Attached to the tab control's key events in InitializeComponent; this handler and the
		/// next two have empty bodies.
		/// </summary>
		private void PGStuff_PreviewKeyDown( object sender, PreviewKeyDownEventArgs e )
		{
		}

		private void PGStuff_KeyDown( object sender, KeyEventArgs e )
		{
		}

		private void PGStuff_KeyUp( object sender, KeyEventArgs e )
		{
		}
	}
}
