namespace Valvilio.NED
{
    partial class LevelHeaderEditor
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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LevelHeaderEditor));
            this.label1 = new System.Windows.Forms.Label();
            this.EBGravity = new System.Windows.Forms.TextBox();
            this.EBSkyZ = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.EBSkyOffsX = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.EBSkyOffsY = new System.Windows.Forms.TextBox();
            this.EBHorDist = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.EBHorPPRev = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.EBHorSkyX = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.EBHorSkyY = new System.Windows.Forms.TextBox();
            this.EBMip1 = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.EBMip2 = new System.Windows.Forms.TextBox();
            this.EBMip3 = new System.Windows.Forms.TextBox();
            this.EBMip4 = new System.Windows.Forms.TextBox();
            this.EBLOD4 = new System.Windows.Forms.TextBox();
            this.EBLOD3 = new System.Windows.Forms.TextBox();
            this.EBLOD2 = new System.Windows.Forms.TextBox();
            this.EBLOD1 = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.EBGouraud = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.EBPerspective = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.EBCMP = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.EBPPU = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.BNCmp = new System.Windows.Forms.Button();
            this.BNOK = new System.Windows.Forms.Button();
            this.BNCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(43, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Gravity:";
            // 
            // EBGravity
            // 
            this.EBGravity.Location = new System.Drawing.Point(15, 25);
            this.EBGravity.Name = "EBGravity";
            this.EBGravity.Size = new System.Drawing.Size(100, 20);
            this.EBGravity.TabIndex = 1;
            // 
            // EBSkyZ
            // 
            this.EBSkyZ.Location = new System.Drawing.Point(15, 73);
            this.EBSkyZ.Name = "EBSkyZ";
            this.EBSkyZ.Size = new System.Drawing.Size(100, 20);
            this.EBSkyZ.TabIndex = 3;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 57);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(94, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Ceiling Sky height:";
            // 
            // EBSkyOffsX
            // 
            this.EBSkyOffsX.Location = new System.Drawing.Point(121, 73);
            this.EBSkyOffsX.Name = "EBSkyOffsX";
            this.EBSkyOffsX.Size = new System.Drawing.Size(54, 20);
            this.EBSkyOffsX.TabIndex = 5;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(118, 57);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(43, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "Offsets:";
            // 
            // EBSkyOffsY
            // 
            this.EBSkyOffsY.Location = new System.Drawing.Point(181, 73);
            this.EBSkyOffsY.Name = "EBSkyOffsY";
            this.EBSkyOffsY.Size = new System.Drawing.Size(54, 20);
            this.EBSkyOffsY.TabIndex = 6;
            // 
            // EBHorDist
            // 
            this.EBHorDist.Location = new System.Drawing.Point(15, 121);
            this.EBHorDist.Name = "EBHorDist";
            this.EBHorDist.Size = new System.Drawing.Size(100, 20);
            this.EBHorDist.TabIndex = 8;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 105);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(105, 13);
            this.label4.TabIndex = 7;
            this.label4.Text = "Horizon sky distance";
            // 
            // EBHorPPRev
            // 
            this.EBHorPPRev.Location = new System.Drawing.Point(121, 121);
            this.EBHorPPRev.Name = "EBHorPPRev";
            this.EBHorPPRev.Size = new System.Drawing.Size(54, 20);
            this.EBHorPPRev.TabIndex = 10;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(118, 105);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(47, 13);
            this.label5.TabIndex = 9;
            this.label5.Text = "Parallax:";
            // 
            // EBHorSkyX
            // 
            this.EBHorSkyX.Location = new System.Drawing.Point(181, 121);
            this.EBHorSkyX.Name = "EBHorSkyX";
            this.EBHorSkyX.Size = new System.Drawing.Size(54, 20);
            this.EBHorSkyX.TabIndex = 12;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(178, 105);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(43, 13);
            this.label6.TabIndex = 11;
            this.label6.Text = "Offsets:";
            // 
            // EBHorSkyY
            // 
            this.EBHorSkyY.Location = new System.Drawing.Point(241, 121);
            this.EBHorSkyY.Name = "EBHorSkyY";
            this.EBHorSkyY.Size = new System.Drawing.Size(54, 20);
            this.EBHorSkyY.TabIndex = 13;
            // 
            // EBMip1
            // 
            this.EBMip1.Location = new System.Drawing.Point(15, 169);
            this.EBMip1.Name = "EBMip1";
            this.EBMip1.Size = new System.Drawing.Size(54, 20);
            this.EBMip1.TabIndex = 15;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(12, 153);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(96, 13);
            this.label7.TabIndex = 14;
            this.label7.Text = "MipMap distances:";
            // 
            // EBMip2
            // 
            this.EBMip2.Location = new System.Drawing.Point(75, 169);
            this.EBMip2.Name = "EBMip2";
            this.EBMip2.Size = new System.Drawing.Size(54, 20);
            this.EBMip2.TabIndex = 16;
            // 
            // EBMip3
            // 
            this.EBMip3.Location = new System.Drawing.Point(135, 169);
            this.EBMip3.Name = "EBMip3";
            this.EBMip3.Size = new System.Drawing.Size(54, 20);
            this.EBMip3.TabIndex = 17;
            // 
            // EBMip4
            // 
            this.EBMip4.Location = new System.Drawing.Point(195, 169);
            this.EBMip4.Name = "EBMip4";
            this.EBMip4.Size = new System.Drawing.Size(54, 20);
            this.EBMip4.TabIndex = 18;
            // 
            // EBLOD4
            // 
            this.EBLOD4.Location = new System.Drawing.Point(195, 217);
            this.EBLOD4.Name = "EBLOD4";
            this.EBLOD4.Size = new System.Drawing.Size(54, 20);
            this.EBLOD4.TabIndex = 23;
            // 
            // EBLOD3
            // 
            this.EBLOD3.Location = new System.Drawing.Point(135, 217);
            this.EBLOD3.Name = "EBLOD3";
            this.EBLOD3.Size = new System.Drawing.Size(54, 20);
            this.EBLOD3.TabIndex = 22;
            // 
            // EBLOD2
            // 
            this.EBLOD2.Location = new System.Drawing.Point(75, 217);
            this.EBLOD2.Name = "EBLOD2";
            this.EBLOD2.Size = new System.Drawing.Size(54, 20);
            this.EBLOD2.TabIndex = 21;
            // 
            // EBLOD1
            // 
            this.EBLOD1.Location = new System.Drawing.Point(15, 217);
            this.EBLOD1.Name = "EBLOD1";
            this.EBLOD1.Size = new System.Drawing.Size(54, 20);
            this.EBLOD1.TabIndex = 20;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(12, 201);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(105, 13);
            this.label8.TabIndex = 19;
            this.label8.Text = "3DO LOD distances:";
            // 
            // EBGouraud
            // 
            this.EBGouraud.Location = new System.Drawing.Point(15, 264);
            this.EBGouraud.Name = "EBGouraud";
            this.EBGouraud.Size = new System.Drawing.Size(100, 20);
            this.EBGouraud.TabIndex = 25;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(12, 248);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(94, 13);
            this.label9.TabIndex = 24;
            this.label9.Text = "Gouraud distance:";
            // 
            // EBPerspective
            // 
            this.EBPerspective.Location = new System.Drawing.Point(121, 264);
            this.EBPerspective.Name = "EBPerspective";
            this.EBPerspective.Size = new System.Drawing.Size(100, 20);
            this.EBPerspective.TabIndex = 27;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(118, 248);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(106, 13);
            this.label10.TabIndex = 26;
            this.label10.Text = "Perspective distance";
            // 
            // EBCMP
            // 
            this.EBCMP.Location = new System.Drawing.Point(15, 311);
            this.EBCMP.Name = "EBCMP";
            this.EBCMP.Size = new System.Drawing.Size(100, 20);
            this.EBCMP.TabIndex = 29;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(12, 295);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(68, 13);
            this.label11.TabIndex = 28;
            this.label11.Text = "Master CMP:";
            // 
            // EBPPU
            // 
            this.EBPPU.Location = new System.Drawing.Point(164, 312);
            this.EBPPU.Name = "EBPPU";
            this.EBPPU.Size = new System.Drawing.Size(100, 20);
            this.EBPPU.TabIndex = 31;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(161, 296);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(73, 13);
            this.label12.TabIndex = 30;
            this.label12.Text = "Pixel Per Unit:";
            // 
            // BNCmp
            // 
            this.BNCmp.Location = new System.Drawing.Point(121, 311);
            this.BNCmp.Name = "BNCmp";
            this.BNCmp.Size = new System.Drawing.Size(27, 20);
            this.BNCmp.TabIndex = 32;
            this.BNCmp.UseVisualStyleBackColor = true;
            this.BNCmp.Click += new System.EventHandler(this.BNCmp_Click);
            // 
            // BNOK
            // 
            this.BNOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.BNOK.Location = new System.Drawing.Point(139, 349);
            this.BNOK.Name = "BNOK";
            this.BNOK.Size = new System.Drawing.Size(75, 23);
            this.BNOK.TabIndex = 33;
            this.BNOK.Text = "OK";
            this.BNOK.UseVisualStyleBackColor = true;
            // 
            // BNCancel
            // 
            this.BNCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.BNCancel.Location = new System.Drawing.Point(220, 349);
            this.BNCancel.Name = "BNCancel";
            this.BNCancel.Size = new System.Drawing.Size(75, 23);
            this.BNCancel.TabIndex = 34;
            this.BNCancel.Text = "Cancel";
            this.BNCancel.UseVisualStyleBackColor = true;
            // 
            // LevelHeaderEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(307, 383);
            this.Controls.Add(this.BNCancel);
            this.Controls.Add(this.BNOK);
            this.Controls.Add(this.BNCmp);
            this.Controls.Add(this.EBPPU);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.EBCMP);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.EBPerspective);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.EBGouraud);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.EBLOD4);
            this.Controls.Add(this.EBLOD3);
            this.Controls.Add(this.EBLOD2);
            this.Controls.Add(this.EBLOD1);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.EBMip4);
            this.Controls.Add(this.EBMip3);
            this.Controls.Add(this.EBMip2);
            this.Controls.Add(this.EBMip1);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.EBHorSkyY);
            this.Controls.Add(this.EBHorSkyX);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.EBHorPPRev);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.EBHorDist);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.EBSkyOffsY);
            this.Controls.Add(this.EBSkyOffsX);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.EBSkyZ);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.EBGravity);
            this.Controls.Add(this.label1);
            this.Icon = Valvilio.Properties.Resources.valvilio;
            this.Name = "LevelHeaderEditor";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Level Header";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.LevelHeaderEditor_FormClosed);
            this.Load += new System.EventHandler(this.LevelHeaderEditor_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox EBGravity;
        private System.Windows.Forms.TextBox EBSkyZ;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox EBSkyOffsX;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox EBSkyOffsY;
        private System.Windows.Forms.TextBox EBHorDist;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox EBHorPPRev;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox EBHorSkyX;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox EBHorSkyY;
        private System.Windows.Forms.TextBox EBMip1;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox EBMip2;
        private System.Windows.Forms.TextBox EBMip3;
        private System.Windows.Forms.TextBox EBMip4;
        private System.Windows.Forms.TextBox EBLOD4;
        private System.Windows.Forms.TextBox EBLOD3;
        private System.Windows.Forms.TextBox EBLOD2;
        private System.Windows.Forms.TextBox EBLOD1;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox EBGouraud;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.TextBox EBPerspective;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.TextBox EBCMP;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.TextBox EBPPU;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Button BNCmp;
        private System.Windows.Forms.Button BNOK;
        private System.Windows.Forms.Button BNCancel;
    }
}
