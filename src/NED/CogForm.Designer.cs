using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Valvilio.NED
{
    public partial class CogForm : System.Windows.Forms.UserControl
    {
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.LVCOGs = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.BNAdd = new System.Windows.Forms.Button();
            this.BNDelete = new System.Windows.Forms.Button();
            this.BNDuplicate = new System.Windows.Forms.Button();
            this.BNRefresh = new System.Windows.Forms.Button();
            this.BNEdit = new System.Windows.Forms.Button();
            this.BNGetSel = new System.Windows.Forms.Button();
            this.BNNew = new System.Windows.Forms.Button();
            this.BNView = new System.Windows.Forms.Button();
            this.coggroups = new System.Windows.Forms.CheckedListBox();
            this.groupsMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.newGroup = new System.Windows.Forms.ToolStripMenuItem();
            this.SGVals = new Valvilio.NED.NEDFieldsView();
            this.Column1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Value = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.addGroupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeGroupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.renameGroupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.groupsMenu.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.SGVals)).BeginInit();
            this.SuspendLayout();
            // 
            // LVCOGs
            // 
            this.LVCOGs.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.LVCOGs.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.LVCOGs.Location = new System.Drawing.Point(125, 0);
            this.LVCOGs.Name = "LVCOGs";
            this.LVCOGs.Size = new System.Drawing.Size(335, 409);
            this.LVCOGs.TabIndex = 0;
            this.LVCOGs.UseCompatibleStateImageBehavior = false;
            this.LVCOGs.View = System.Windows.Forms.View.Details;
            this.LVCOGs.SelectedIndexChanged += new System.EventHandler(this.LVCOGs_SelectedIndexChanged);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Cog";
            this.columnHeader1.Width = 128;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Parameters";
            this.columnHeader2.Width = 311;
            // 
            // BNAdd
            // 
            this.BNAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.BNAdd.Location = new System.Drawing.Point(3, 425);
            this.BNAdd.Name = "BNAdd";
            this.BNAdd.Size = new System.Drawing.Size(55, 23);
            this.BNAdd.TabIndex = 11;
            this.BNAdd.Text = "Add...";
            this.BNAdd.UseVisualStyleBackColor = true;
            this.BNAdd.Click += new System.EventHandler(this.BNAdd_Click);
            // 
            // BNDelete
            // 
            this.BNDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.BNDelete.Location = new System.Drawing.Point(64, 425);
            this.BNDelete.Name = "BNDelete";
            this.BNDelete.Size = new System.Drawing.Size(55, 23);
            this.BNDelete.TabIndex = 12;
            this.BNDelete.Text = "Delete";
            this.BNDelete.UseVisualStyleBackColor = true;
            this.BNDelete.Click += new System.EventHandler(this.BNDelete_Click);
            // 
            // BNDuplicate
            // 
            this.BNDuplicate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.BNDuplicate.Location = new System.Drawing.Point(125, 425);
            this.BNDuplicate.Name = "BNDuplicate";
            this.BNDuplicate.Size = new System.Drawing.Size(55, 23);
            this.BNDuplicate.TabIndex = 13;
            this.BNDuplicate.Text = "Clone";
            this.BNDuplicate.UseVisualStyleBackColor = true;
            this.BNDuplicate.Click += new System.EventHandler(this.BNDuplicate_Click);
            // 
            // BNRefresh
            // 
            this.BNRefresh.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.BNRefresh.Location = new System.Drawing.Point(329, 425);
            this.BNRefresh.Name = "BNRefresh";
            this.BNRefresh.Size = new System.Drawing.Size(55, 23);
            this.BNRefresh.TabIndex = 14;
            this.BNRefresh.Text = "Refresh";
            this.BNRefresh.UseVisualStyleBackColor = true;
            this.BNRefresh.Click += new System.EventHandler(this.BNRefresh_Click);
            // 
            // BNEdit
            // 
            this.BNEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.BNEdit.Location = new System.Drawing.Point(390, 425);
            this.BNEdit.Name = "BNEdit";
            this.BNEdit.Size = new System.Drawing.Size(55, 23);
            this.BNEdit.TabIndex = 15;
            this.BNEdit.Text = "Edit";
            this.BNEdit.UseVisualStyleBackColor = true;
            this.BNEdit.Click += new System.EventHandler(this.BNEdit_Click);
            // 
            // BNGetSel
            // 
            this.BNGetSel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.BNGetSel.Location = new System.Drawing.Point(566, 425);
            this.BNGetSel.Name = "BNGetSel";
            this.BNGetSel.Size = new System.Drawing.Size(104, 23);
            this.BNGetSel.TabIndex = 17;
            this.BNGetSel.Text = "Get selected item";
            this.BNGetSel.UseVisualStyleBackColor = true;
            this.BNGetSel.Click += new System.EventHandler(this.BNGetSel_Click);
            // 
            // BNNew
            // 
            this.BNNew.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.BNNew.Location = new System.Drawing.Point(229, 425);
            this.BNNew.Name = "BNNew";
            this.BNNew.Size = new System.Drawing.Size(55, 23);
            this.BNNew.TabIndex = 18;
            this.BNNew.Text = "New";
            this.BNNew.UseVisualStyleBackColor = true;
            this.BNNew.Click += new System.EventHandler(this.BNNew_Click);
            // 
            // BNView
            // 
            this.BNView.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.BNView.Location = new System.Drawing.Point(451, 425);
            this.BNView.Name = "BNView";
            this.BNView.Size = new System.Drawing.Size(55, 23);
            this.BNView.TabIndex = 19;
            this.BNView.Text = "View";
            this.BNView.UseVisualStyleBackColor = true;
            this.BNView.Click += new System.EventHandler(this.BNView_Click);
            // 
            // coggroups
            // 
            this.coggroups.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.coggroups.CheckOnClick = true;
            this.coggroups.ContextMenuStrip = this.groupsMenu;
            this.coggroups.FormattingEnabled = true;
            this.coggroups.Items.AddRange(new object[] {
            "All",
            "Doors/Elevators",
            "Spawners",
            "Cameras",
            "Cutscenes"});
            this.coggroups.Location = new System.Drawing.Point(0, 0);
            this.coggroups.Name = "coggroups";
            this.coggroups.Size = new System.Drawing.Size(119, 409);
            this.coggroups.TabIndex = 21;
            this.coggroups.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.checkedListBox1_ItemCheck);
            this.coggroups.MouseUp += new System.Windows.Forms.MouseEventHandler(this.coggroups_MouseUp);
            // 
            // groupsMenu
            // 
            this.groupsMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newGroup,
            this.addGroupToolStripMenuItem,
            this.renameGroupToolStripMenuItem,
            this.removeGroupToolStripMenuItem});
            this.groupsMenu.Name = "groupsMenu";
            this.groupsMenu.Size = new System.Drawing.Size(154, 70);
            // 
            // newGroup
            // 
            this.newGroup.Name = "newGroup";
            this.newGroup.Size = new System.Drawing.Size(180, 22);
            this.newGroup.Text = "New Group";
            this.newGroup.Click += new System.EventHandler(this.newGroup_Click);
            // 
            // SGVals
            // 
            this.SGVals.AllowUserToAddRows = false;
            this.SGVals.AllowUserToDeleteRows = false;
            this.SGVals.AllowUserToResizeRows = false;
            this.SGVals.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.SGVals.BackgroundColor = System.Drawing.Color.White;
            this.SGVals.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
            this.SGVals.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.SGVals.ColumnHeadersVisible = false;
            this.SGVals.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Column1,
            this.Value});
            this.SGVals.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.SGVals.Location = new System.Drawing.Point(466, 12);
            this.SGVals.MultiSelect = false;
            this.SGVals.Name = "SGVals";
            this.SGVals.RowHeadersVisible = false;
            this.SGVals.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.SGVals.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.SGVals.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.SGVals.ShowCellErrors = false;
            this.SGVals.ShowCellToolTips = false;
            this.SGVals.ShowRowErrors = false;
            this.SGVals.Size = new System.Drawing.Size(195, 398);
            this.SGVals.TabIndex = 10;
            this.SGVals.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.SGVals_CellDoubleClick);
            this.SGVals.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.SGVals_CellValueChanged);
            // 
            // Column1
            // 
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.ForeColor = System.Drawing.Color.Black;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.Color.Black;
            this.Column1.DefaultCellStyle = dataGridViewCellStyle1;
            this.Column1.HeaderText = "Field";
            this.Column1.Name = "Column1";
            this.Column1.ReadOnly = true;
            // 
            // Value
            // 
            this.Value.HeaderText = "Value";
            this.Value.Name = "Value";
            // 
            // addGroupToolStripMenuItem
            // 
            this.addGroupToolStripMenuItem.Name = "addGroupToolStripMenuItem";
            this.addGroupToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.addGroupToolStripMenuItem.Text = "Add Group";
            this.addGroupToolStripMenuItem.Click += new System.EventHandler(this.addGroupToolStripMenuItem_Click);
            // 
            // removeGroupToolStripMenuItem
            // 
            this.removeGroupToolStripMenuItem.Name = "removeGroupToolStripMenuItem";
            this.removeGroupToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.removeGroupToolStripMenuItem.Text = "Remove Group";
            // 
            // renameGroupToolStripMenuItem
            // 
            this.renameGroupToolStripMenuItem.Name = "renameGroupToolStripMenuItem";
            this.renameGroupToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.renameGroupToolStripMenuItem.Text = "Rename Group";
            this.renameGroupToolStripMenuItem.Click += new System.EventHandler(this.renameGroupToolStripMenuItem_Click);
            // 
            // CogForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.coggroups);
            this.Controls.Add(this.BNView);
            this.Controls.Add(this.BNNew);
            this.Controls.Add(this.BNGetSel);
            this.Controls.Add(this.BNEdit);
            this.Controls.Add(this.BNRefresh);
            this.Controls.Add(this.BNDuplicate);
            this.Controls.Add(this.BNDelete);
            this.Controls.Add(this.BNAdd);
            this.Controls.Add(this.SGVals);
            this.Controls.Add(this.LVCOGs);
            this.Name = "CogForm";
            this.Size = new System.Drawing.Size(673, 451);
            this.Load += new System.EventHandler(this.CogForm_Load);
            this.groupsMenu.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.SGVals)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private ListView LVCOGs;
        private NEDFieldsView SGVals;
        private DataGridViewTextBoxColumn Column1;
        private DataGridViewTextBoxColumn Value;
        private Button BNAdd;
        private Button BNDelete;
        private Button BNDuplicate;
        private Button BNRefresh;
        private Button BNEdit;
        private Button BNGetSel;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private Button BNNew;
        private Button BNView;
        public CheckedListBox coggroups;
        private ContextMenuStrip groupsMenu;
        private ToolStripMenuItem newGroup;
        private ToolStripMenuItem addGroupToolStripMenuItem;
        private ToolStripMenuItem removeGroupToolStripMenuItem;
        private ToolStripMenuItem renameGroupToolStripMenuItem;

    }
}
