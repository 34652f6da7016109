/*
 * Modal dialog that asks for a project output folder and a scale. OK and Cancel set the
 * DialogResult, and the caller then reads the public outputdir and scale controls. The scale runs
 * from 0 to 1000 with three decimals and starts at 1.
 */
using System;
using System.Windows.Forms;
using Valvilio.GUI;

namespace Valvilio.NED
{
	public class Import3DS : BaseForm
	{
		private System.ComponentModel.IContainer components;
		private Label label1;
		private Button browseOutputDirButton;
		private Button okbutton;
		private Button cancelbutton;
		public TextBox outputdir;
		public NumericUpDown scale;
		private Label label2;
	
		public Import3DS()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Opens at the current text and writes back only when the user confirms.
		/// </summary>
		private void browseOutputDirButton_Click(object sender, EventArgs e)
		{
			FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
			folderBrowserDialog.Description = "Select output project folder";
			folderBrowserDialog.SelectedPath = this.outputdir.Text;
			folderBrowserDialog.ShowNewFolderButton = true;
			if (folderBrowserDialog.ShowDialog() != DialogResult.OK)
				return;
			this.outputdir.Text = folderBrowserDialog.SelectedPath;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Import3DS));
			this.label1 = new System.Windows.Forms.Label();
			this.outputdir = new System.Windows.Forms.TextBox();
			this.browseOutputDirButton = new System.Windows.Forms.Button();
			this.okbutton = new System.Windows.Forms.Button();
			this.cancelbutton = new System.Windows.Forms.Button();
			this.scale = new System.Windows.Forms.NumericUpDown();
			this.label2 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.scale)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(9, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(123, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Project Output Directory:";
			// 
			// outputdir
			// 
			this.outputdir.Location = new System.Drawing.Point(12, 25);
			this.outputdir.Name = "outputdir";
			this.outputdir.Size = new System.Drawing.Size(574, 20);
			this.outputdir.TabIndex = 1;
			// 
			// browseOutputDirButton
			// 
			this.browseOutputDirButton.Location = new System.Drawing.Point(592, 23);
			this.browseOutputDirButton.Name = "browseOutputDirButton";
			this.browseOutputDirButton.Size = new System.Drawing.Size(29, 23);
			this.browseOutputDirButton.TabIndex = 2;
			this.browseOutputDirButton.Text = "...";
			this.browseOutputDirButton.UseVisualStyleBackColor = true;
			this.browseOutputDirButton.Click += new System.EventHandler(this.browseOutputDirButton_Click);
			// 
			// okbutton
			// 
			this.okbutton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okbutton.Location = new System.Drawing.Point(465, 459);
			this.okbutton.Name = "okbutton";
			this.okbutton.Size = new System.Drawing.Size(75, 23);
			this.okbutton.TabIndex = 3;
			this.okbutton.Text = "OK";
			this.okbutton.UseVisualStyleBackColor = true;
			// 
			// cancelbutton
			// 
			this.cancelbutton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelbutton.Location = new System.Drawing.Point(546, 459);
			this.cancelbutton.Name = "cancelbutton";
			this.cancelbutton.Size = new System.Drawing.Size(75, 23);
			this.cancelbutton.TabIndex = 4;
			this.cancelbutton.Text = "Cancel";
			this.cancelbutton.UseVisualStyleBackColor = true;
			// 
			// scale
			// 
			this.scale.DecimalPlaces = 3;
			this.scale.Location = new System.Drawing.Point(96, 110);
			this.scale.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
			this.scale.Name = "scale";
			this.scale.Size = new System.Drawing.Size(81, 20);
			this.scale.TabIndex = 5;
			this.scale.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(53, 112);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(37, 13);
			this.label2.TabIndex = 6;
			this.label2.Text = "Scale:";
			// 
			// Import3DS
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(633, 494);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.scale);
			this.Controls.Add(this.cancelbutton);
			this.Controls.Add(this.okbutton);
			this.Controls.Add(this.browseOutputDirButton);
			this.Controls.Add(this.outputdir);
			this.Controls.Add(this.label1);
			this.Icon = Valvilio.Properties.Resources.valvilio;
			this.Name = "Import3DS";
			this.Text = "Import Autodesk 3DS";
			((System.ComponentModel.ISupportInitialize)(this.scale)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}
