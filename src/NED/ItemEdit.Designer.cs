namespace Valvilio.NED
{
    partial class ItemEdit
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle fieldCellStyle = new System.Windows.Forms.DataGridViewCellStyle();
            this.SGFields = new NEDFieldsView();
            this.Column1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Value = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.BNPaste = new System.Windows.Forms.Button();
            this.BNRemove = new System.Windows.Forms.Button();
            this.BNAsFrame = new System.Windows.Forms.Button();
            this.BNAdd = new System.Windows.Forms.Button();
            this.LBCogs = new System.Windows.Forms.ListBox();
            this.label1 = new System.Windows.Forms.Label();
            this.LBText = new System.Windows.Forms.Label();
            this.LBTitle = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.SGFields)).BeginInit();
            this.SuspendLayout();
            // 
            // SGFields
            // 
            this.SGFields.AllowUserToAddRows = false;
            this.SGFields.AllowUserToDeleteRows = false;
            this.SGFields.AllowUserToResizeRows = false;
            this.SGFields.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.SGFields.BackgroundColor = System.Drawing.Color.White;
            this.SGFields.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
            this.SGFields.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.SGFields.ColumnHeadersVisible = false;
            this.SGFields.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Column1,
            this.Value});
            this.SGFields.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.SGFields.Location = new System.Drawing.Point(2, 53);
            this.SGFields.MultiSelect = false;
            this.SGFields.Name = "SGFields";
            this.SGFields.RowHeadersVisible = false;
            this.SGFields.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.SGFields.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.SGFields.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.SGFields.ShowCellErrors = false;
            this.SGFields.ShowCellToolTips = false;
            this.SGFields.ShowRowErrors = false;
            this.SGFields.Size = new System.Drawing.Size(239, 290);
            this.SGFields.TabIndex = 9;
            this.SGFields.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.SGFields_CellDoubleClick);
            this.SGFields.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.SGFields_CellValueChanged);
            // 
            // Column1
            // 
            fieldCellStyle.BackColor = System.Drawing.SystemColors.Control;
            fieldCellStyle.ForeColor = System.Drawing.Color.Black;
            fieldCellStyle.SelectionBackColor = System.Drawing.SystemColors.Control;
            fieldCellStyle.SelectionForeColor = System.Drawing.Color.Black;
            this.Column1.DefaultCellStyle = fieldCellStyle;
            this.Column1.HeaderText = "Field";
            this.Column1.Name = "Column1";
            this.Column1.ReadOnly = true;
            // 
            // Value
            // 
            this.Value.HeaderText = "Value";
            this.Value.Name = "Value";
            // 
            // BNPaste
            // 
            this.BNPaste.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.BNPaste.Location = new System.Drawing.Point(103, 453);
            this.BNPaste.Name = "BNPaste";
            this.BNPaste.Size = new System.Drawing.Size(90, 23);
            this.BNPaste.TabIndex = 8;
            this.BNPaste.Text = "Paste";
            this.BNPaste.UseVisualStyleBackColor = true;
            this.BNPaste.Click += new System.EventHandler(this.BNPaste_Click);
            // 
            // BNRemove
            // 
            this.BNRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.BNRemove.Location = new System.Drawing.Point(7, 453);
            this.BNRemove.Name = "BNRemove";
            this.BNRemove.Size = new System.Drawing.Size(90, 23);
            this.BNRemove.TabIndex = 7;
            this.BNRemove.Text = "Remove Value";
            this.BNRemove.UseVisualStyleBackColor = true;
            this.BNRemove.Click += new System.EventHandler(this.BNRemove_Click);
            // 
            // BNAsFrame
            // 
            this.BNAsFrame.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.BNAsFrame.Location = new System.Drawing.Point(103, 424);
            this.BNAsFrame.Name = "BNAsFrame";
            this.BNAsFrame.Size = new System.Drawing.Size(90, 23);
            this.BNAsFrame.TabIndex = 6;
            this.BNAsFrame.Text = "Copy as Frame";
            this.BNAsFrame.UseVisualStyleBackColor = true;
            this.BNAsFrame.Click += new System.EventHandler(this.BNAsFrame_Click);
            // 
            // BNAdd
            // 
            this.BNAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.BNAdd.Location = new System.Drawing.Point(7, 424);
            this.BNAdd.Name = "BNAdd";
            this.BNAdd.Size = new System.Drawing.Size(90, 23);
            this.BNAdd.TabIndex = 5;
            this.BNAdd.Text = "Add Value";
            this.BNAdd.UseVisualStyleBackColor = true;
            this.BNAdd.Click += new System.EventHandler(this.BNAdd_Click);
            // 
            // LBCogs
            // 
            this.LBCogs.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.LBCogs.FormattingEnabled = true;
            this.LBCogs.Location = new System.Drawing.Point(2, 362);
            this.LBCogs.Name = "LBCogs";
            this.LBCogs.Size = new System.Drawing.Size(239, 56);
            this.LBCogs.TabIndex = 4;
            this.LBCogs.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.LBCogs_MouseDoubleClick);
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(4, 346);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(70, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Used in Cogs";
            // 
            // LBText
            // 
            this.LBText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.LBText.Location = new System.Drawing.Point(4, 33);
            this.LBText.Name = "LBText";
            this.LBText.Size = new System.Drawing.Size(237, 17);
            this.LBText.TabIndex = 2;
            // 
            // LBTitle
            // 
            this.LBTitle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.LBTitle.Location = new System.Drawing.Point(3, 3);
            this.LBTitle.Name = "LBTitle";
            this.LBTitle.Size = new System.Drawing.Size(237, 17);
            this.LBTitle.TabIndex = 10;
            // 
            // ItemEdit
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.LBTitle);
            this.Controls.Add(this.SGFields);
            this.Controls.Add(this.BNPaste);
            this.Controls.Add(this.BNRemove);
            this.Controls.Add(this.BNAsFrame);
            this.Controls.Add(this.BNAdd);
            this.Controls.Add(this.LBCogs);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.LBText);
            this.Name = "ItemEdit";
            this.Size = new System.Drawing.Size(244, 482);
            ((System.ComponentModel.ISupportInitialize)(this.SGFields)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label LBText;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ListBox LBCogs;
        private System.Windows.Forms.Button BNAdd;
        private System.Windows.Forms.Button BNAsFrame;
        private System.Windows.Forms.Button BNRemove;
        private System.Windows.Forms.Button BNPaste;
        private NEDFieldsView SGFields;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column1;
        private System.Windows.Forms.DataGridViewTextBoxColumn Value;
        private System.Windows.Forms.Label LBTitle;
    }
}
