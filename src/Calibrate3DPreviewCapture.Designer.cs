namespace Valvilio
{
    partial class Calibrate3DPreviewCapture
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Calibrate3DPreviewCapture));
            this.coordBox = new System.Windows.Forms.TextBox();
            this.skipButton = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.scanButton = new System.Windows.Forms.Button();
            this.detectButton = new System.Windows.Forms.Button();
            this.loglistbox = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // coordBox
            // 
            this.coordBox.Location = new System.Drawing.Point(37, 342);
            this.coordBox.Name = "coordBox";
            this.coordBox.Size = new System.Drawing.Size(51, 20);
            this.coordBox.TabIndex = 0;
            this.coordBox.TextChanged += new System.EventHandler(this.coordBox_TextChanged);
            // 
            // skipButton
            // 
            this.skipButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.skipButton.Location = new System.Drawing.Point(330, 340);
            this.skipButton.Name = "skipButton";
            this.skipButton.Size = new System.Drawing.Size(75, 23);
            this.skipButton.TabIndex = 1;
            this.skipButton.Text = "Skip";
            this.skipButton.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 9);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(424, 143);
            this.label2.TabIndex = 3;
            this.label2.Text = resources.GetString("label2.Text");
            // 
            // scanButton
            // 
            this.scanButton.Enabled = false;
            this.scanButton.Location = new System.Drawing.Point(94, 340);
            this.scanButton.Name = "scanButton";
            this.scanButton.Size = new System.Drawing.Size(75, 23);
            this.scanButton.TabIndex = 4;
            this.scanButton.Text = "Scan";
            this.scanButton.UseVisualStyleBackColor = true;
            this.scanButton.Click += new System.EventHandler(this.scanButton_Click);
            // 
            // detectButton
            // 
            this.detectButton.DialogResult = System.Windows.Forms.DialogResult.None;
            this.detectButton.Enabled = false;
            this.detectButton.Location = new System.Drawing.Point(187, 340);
            this.detectButton.Name = "detectButton";
            this.detectButton.Size = new System.Drawing.Size(75, 23);
            this.detectButton.TabIndex = 5;
            this.detectButton.Text = "Detect";
            this.detectButton.UseVisualStyleBackColor = true;
            this.detectButton.Click += new System.EventHandler(this.detectButton_Click);
            // 
            // loglistbox
            // 
            this.loglistbox.FormattingEnabled = true;
            this.loglistbox.Location = new System.Drawing.Point(12, 177);
            this.loglistbox.Name = "loglistbox";
            this.loglistbox.Size = new System.Drawing.Size(419, 134);
            this.loglistbox.TabIndex = 6;
            // 
            // Calibrate3DPreviewCapture
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(443, 385);
            this.ControlBox = false;
            this.Controls.Add(this.loglistbox);
            this.Controls.Add(this.detectButton);
            this.Controls.Add(this.scanButton);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.skipButton);
            this.Controls.Add(this.coordBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "Calibrate3DPreviewCapture";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Valvilio - Calibrate 3D Preview";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox coordBox;
        private System.Windows.Forms.Button skipButton;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button scanButton;
        private System.Windows.Forms.Button detectButton;
        private System.Windows.Forms.ListBox loglistbox;


    }
}
