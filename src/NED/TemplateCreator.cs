/*
 * Edits one template entry in a modal dialog and saves the whole template list back to disk.
 * CreateTemplate shows the dialog and returns the typed name on OK. Loading a known name copies
 * its parent, description, box and fields into the boxes through the update handler, and the
 * picker buttons write name=value lines through SetField. Save rebuilds a whitespace-separated
 * template line, replaces any same-named entry in Templates.All, writes the list to mots.tpl or
 * master.tpl in the project folder, and calls ThingChanged for each level thing with that name. A
 * changed flag is set by every edit of the fields box and cleared after a save or reload; it
 * drives the lose-changes prompt on reload and close.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace Valvilio.NED
{
    /// <summary>
    /// A Quick&Dirty Template Creator
    /// </summary>
    public class TemplateCreator : GUI.BaseForm
    {
        /// <summary>
        /// Returns null unless the dialog ends with OK. Otherwise it returns whatever is in the
        /// name box, which the user may have changed from the prepopulated name.
        /// </summary>
        public static string CreateTemplate(string prepopulateTemplateName = null)
        {
            TemplateCreator assf = new TemplateCreator(prepopulateTemplateName);
            if (assf.ShowDialog() != DialogResult.OK)
                return null;
            return assf.EBTPL.Text;
        }

        /// <summary>
        /// The name is only stored here; the Load handler reads it after the controls exist.
        /// </summary>
        public TemplateCreator(string _prepopulateTemplateName)
        {
            prepopulateTemplateName = _prepopulateTemplateName;
            InitializeComponent();
        }

        private string prepopulateTemplateName;
        /// <summary>
        /// Set by every TextChanged of the fields box, including programmatic Lines assignments,
        /// and cleared only at the end of save and update.
        /// </summary>
        private bool changed;

        void TemplateCreator_Load(object sender, EventArgs e)
        {
            EBTPL.Text = string.Empty;
            // "none" is the name IndexOfName treats as no template, so a new entry starts without
            // a parent.
            EBParent.Text = "none";

            if (!string.IsNullOrEmpty(prepopulateTemplateName))
            {
                LoadTemplate(prepopulateTemplateName);
            }

            // Save combines ProjectDir into the file path, so it stays disabled without a project
            // folder.
            if (string.IsNullOrEmpty(GlobalVars.ProjectDir))
            {
                BNSave.Enabled = false;
            }
        }

        /// <summary>
        /// The name goes into the box even when it is unknown, so a new template can be started
        /// under it. Only a known name fills the parent box and runs the update handler.
        /// </summary>
        void LoadTemplate(string val)
        {
            if (string.IsNullOrEmpty(val))
                return;
            EBTPL.Text = val;
            var tplidx = Templates.IndexOfName(val);
            if (tplidx == -1)
                return;

            EBParent.Text = Templates.All[tplidx].Parent;

            BNUpdate_Click(BNUpdate, new EventArgs());
        }

        /// <summary>
        /// Returns true when there is nothing to lose or the user answers Yes; on false the caller
        /// aborts.
        /// </summary>
        bool CheckChanged()
        {
            if (!changed)
                return true;
            if (MessageBox.Show("You're about to lose changes you've made. Proceed?", "Warning", MessageBoxButtons.YesNo)
                != DialogResult.Yes)
                return false;
            return true;
        }

        void BNTPL_Click(object sender, EventArgs e)
        {
            var tpl = EBTPL.Text;
            // The current name is passed in as the picker's starting value, and LoadTemplate
            // ignores an empty result.
            ResPicker.PickTemplate(ref tpl);
            LoadTemplate(tpl);
        }

        /// <summary>
        /// Replaces the first line whose name before '=' matches case-insensitively, for example
        /// "Size=0.1" with SetField("size","0.2") becomes "size=0.2". Lines that do not split into
        /// exactly two non-empty parts, such as "size=", never match, so a new line is appended
        /// instead.
        /// </summary>
        void SetField(string fname, string fval)
        {
            var cur = new List<string>(MMFields.Lines);
            bool found = false;
            for (int i = 0; i < cur.Count; i++)
            {
                var thisField = cur[i].Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                if (thisField.Length == 2 && thisField[0].Equals(fname, StringComparison.InvariantCultureIgnoreCase))
                {
                    cur[i] = fname + "=" + fval;
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                cur.Add(fname + "=" + fval);
            }

            // Assigning Lines raises TextChanged, so every SetField marks the form as changed.
            MMFields.Lines = cur.ToArray();
        }

        void BNParent_Click(object sender, EventArgs e)
        {
            var tpl = EBParent.Text;
            ResPicker.PickTemplate(ref tpl);
            // The parent box is disabled, so this picker is the only way to change the parent.
            EBParent.Text = tpl;
        }

        private void MMFields_TextChanged(object sender, EventArgs e)
        {
            changed = true;
        }

        void TemplateCreator_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Runs for Save, Cancel and the window's close button; declining the prompt keeps the
            // form open.
            if (!CheckChanged())
            {
                e.Cancel = true;
                return;
            }
        }

        /// <summary>
        /// Save carries DialogResult OK, so the form closes after this handler unless DialogResult
        /// is reset to None.
        /// </summary>
        void BNSave_Click(object sender, EventArgs e)
        {
            var tplidx = Templates.IndexOfName(EBTPL.Text);
            if (tplidx != -1)
            {
                if (MessageBox.Show("Template " + EBTPL.Text + " already exists! Replace?", "Warning", MessageBoxButtons.YesNo)
                    != DialogResult.Yes)
                {
                    DialogResult = DialogResult.None;
                    return;
                }
                // The old entry must go first because AddFromString refuses a name that already
                // exists.
                Templates.All.RemoveAt(tplidx);
            }

            // Name and parent are padded to 18 characters; the extra spaces are harmless because
            // AddFromString splits on runs of whitespace.
            string line = EBTPL.Text.PadRight(18) + " " + EBParent.Text.PadRight(18);
            foreach (string fieldLine in MMFields.Lines)
            {
                string field = fieldLine;
                // Strips every space and tab so each field line becomes one token, for example
                // "model3d = x.3do" becomes "model3d=x.3do". The i-- re-checks the character that
                // shifts into position i.
                for (int i = 0; i < field.Length; i++)
                {
                    if (field[i] == ' ' || field[i] == '\t')
                    {
                        field = field.Remove(i, 1);
                        i--;
                    }
                }
                line += " " + field;
            }

            // Returns -1 when the line has fewer than two tokens, for example an empty name leaves
            // only the parent. In that case nothing is stored or written.
            tplidx = Templates.AddFromString(line);
            if (tplidx != -1)
            {
                var tpl = Templates.All[tplidx];
                tpl.desc = EBDesc.Text;
                // Exactly six numbers are needed, otherwise the box becomes empty. A token that is
                // not a number also leaves the box empty.
                var bbox = EBBBox.Text.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                var bv = new double[6];
                bool bboxOk = bbox.Length == 6;
                for (int i = 0; bboxOk && i < 6; i++)
                    bboxOk = double.TryParse(bbox[i], out bv[i]);
                // The six numbers are read in the order Left, Back, Bottom, Right, Front, Top,
                // which matches how the update and 3DO handlers print them.
                if (!bboxOk)
                    tpl.box = Box3.Empty;
                else
                    tpl.box = new Box3(bv[0], bv[1], bv[2],
                        bv[3], bv[4], bv[5]);

                // The whole list is written, not only this entry.
                Templates.SaveToFile(Path.Combine(GlobalVars.ProjectDir, GlobalVars.IsMOTS ? "mots.tpl" : "master.tpl"));

                foreach (JKThing thing in GlobalVars.Level.things)
                {
                    if (thing.name.Equals(tpl.Name, StringComparison.InvariantCultureIgnoreCase))
                        GlobalVars.NedMain.ThingChanged(thing);
                }
            }

            // Cleared so the FormClosing check that follows an OK does not prompt.
            changed = false;
        }

        /// <summary>
        /// An unknown name empties the fields box but leaves the description and box text as they
        /// were.
        /// </summary>
        void BNUpdate_Click(object sender, EventArgs e)
        {
            if (!CheckChanged())
                return;

            var tplidx = Templates.IndexOfName(EBTPL.Text);
            var lines = new List<string>();
            if (tplidx != -1)
            {
                var tpl = Templates.All[tplidx];
                EBDesc.Text = tpl.desc;
                EBBBox.Text = tpl.box.Left.ToString() + " " + tpl.box.Back.ToString() + " " + tpl.box.Bottom.ToString()
                    + " " + tpl.box.Right.ToString() + " " + tpl.box.Front.ToString() + " " + tpl.box.Top.ToString();
                foreach (TemplateValue val in tpl.vals)
                    lines.Add(val.name + "=" + val.AsString);
            }

            MMFields.Lines = lines.ToArray();
            // This must follow the Lines assignment, because that assignment sets changed through
            // TextChanged.
            changed = false;
        }

        void BN3DO_Click(object sender, EventArgs e)
        {
            var res = string.Empty;
            ResPicker.Pick3DO(ref res);
            if (string.IsNullOrEmpty(res))
                return;

            // If the model does not load, only model3d is set and the box text and size fields
            // stay as they are.
            var model = JKModel.Load3DO(res);
            if (model != null)
            {
                var box = model.GetBBox();
                EBBBox.Text = box.Left.ToString() + " " + box.Back.ToString() + " " + box.Bottom.ToString()
                    + " " + box.Right.ToString() + " " + box.Front.ToString() + " " + box.Top.ToString();
                // size and movesize both take the model's FindRadius value.
                SetField("size", model.FindRadius().ToString());
                SetField("movesize", model.FindRadius().ToString());
            }

            SetField("model3d", res);
        }

        /// <summary>
        /// Like the SND, PUP and COG handlers, an empty pick leaves the fields untouched.
        /// </summary>
        void BNAI_Click(object sender, EventArgs e)
        {
            var res = string.Empty;
            ResPicker.PickAI(ref res);
            if (string.IsNullOrEmpty(res))
                return;
            SetField("aiclass", res);
        }

        void BNSND_Click(object sender, EventArgs e)
        {
            var res = string.Empty;
            ResPicker.PickSND(ref res);
            if (string.IsNullOrEmpty(res))
                return;
            SetField("soundclass", res);
        }

        void BNPup_Click(object sender, EventArgs e)
        {
            var res = string.Empty;
            ResPicker.PickPUP(ref res);
            if (string.IsNullOrEmpty(res))
                return;
            SetField("puppet", res);
        }

        void BNCog_Click(object sender, EventArgs e)
        {
            var res = string.Empty;
            ResPicker.PickCOG(ref res);
            if (string.IsNullOrEmpty(res))
                return;
            SetField("cog", res);
        }

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls and wires the handlers. Save and Cancel carry DialogResult OK and
        /// Cancel, so either one closes the dialog after its click handler, and both paths pass
        /// through FormClosing.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TemplateCreator));
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.EBTPL = new System.Windows.Forms.TextBox();
            this.EBParent = new System.Windows.Forms.TextBox();
            this.BNTPL = new System.Windows.Forms.Button();
            this.BNParent = new System.Windows.Forms.Button();
            this.BNUpdate = new System.Windows.Forms.Button();
            this.EBDesc = new System.Windows.Forms.TextBox();
            this.EBBBox = new System.Windows.Forms.TextBox();
            this.MMFields = new System.Windows.Forms.TextBox();
            this.BNSave = new System.Windows.Forms.Button();
            this.BNCancel = new System.Windows.Forms.Button();
            this.BN3DO = new System.Windows.Forms.Button();
            this.BNAI = new System.Windows.Forms.Button();
            this.BNSND = new System.Windows.Forms.Button();
            this.BNPup = new System.Windows.Forms.Button();
            this.BNCog = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 13);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(51, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Template";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(19, 54);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(41, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "Parent:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(9, 89);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(60, 13);
            this.label3.TabIndex = 2;
            this.label3.Text = "Description";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(9, 137);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(73, 13);
            this.label4.TabIndex = 3;
            this.label4.Text = "Bounding Box";
            // 
            // EBTPL
            // 
            this.EBTPL.Location = new System.Drawing.Point(66, 10);
            this.EBTPL.Name = "EBTPL";
            this.EBTPL.Size = new System.Drawing.Size(129, 20);
            this.EBTPL.TabIndex = 4;
            // 
            // EBParent
            // 
            this.EBParent.Enabled = false;
            this.EBParent.Location = new System.Drawing.Point(66, 51);
            this.EBParent.Name = "EBParent";
            this.EBParent.Size = new System.Drawing.Size(129, 20);
            this.EBParent.TabIndex = 5;
            // 
            // BNTPL
            // 
            this.BNTPL.Location = new System.Drawing.Point(201, 8);
            this.BNTPL.Name = "BNTPL";
            this.BNTPL.Size = new System.Drawing.Size(32, 23);
            this.BNTPL.TabIndex = 6;
            this.BNTPL.Text = "...";
            this.BNTPL.UseVisualStyleBackColor = true;
            this.BNTPL.Click += new System.EventHandler(this.BNTPL_Click);
            // 
            // BNParent
            // 
            this.BNParent.Location = new System.Drawing.Point(201, 49);
            this.BNParent.Name = "BNParent";
            this.BNParent.Size = new System.Drawing.Size(32, 23);
            this.BNParent.TabIndex = 7;
            this.BNParent.Text = "...";
            this.BNParent.UseVisualStyleBackColor = true;
            this.BNParent.Click += new System.EventHandler(this.BNParent_Click);
            // 
            // BNUpdate
            // 
            this.BNUpdate.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BNUpdate.Location = new System.Drawing.Point(239, 29);
            this.BNUpdate.Name = "BNUpdate";
            this.BNUpdate.Size = new System.Drawing.Size(32, 23);
            this.BNUpdate.TabIndex = 8;
            this.BNUpdate.Text = ">>";
            this.BNUpdate.UseVisualStyleBackColor = true;
            this.BNUpdate.Click += new System.EventHandler(this.BNUpdate_Click);
            // 
            // EBDesc
            // 
            this.EBDesc.Location = new System.Drawing.Point(12, 105);
            this.EBDesc.Name = "EBDesc";
            this.EBDesc.Size = new System.Drawing.Size(259, 20);
            this.EBDesc.TabIndex = 9;
            // 
            // EBBBox
            // 
            this.EBBBox.Location = new System.Drawing.Point(12, 153);
            this.EBBBox.Name = "EBBBox";
            this.EBBBox.Size = new System.Drawing.Size(259, 20);
            this.EBBBox.TabIndex = 10;
            // 
            // MMFields
            // 
            this.MMFields.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.MMFields.Location = new System.Drawing.Point(277, 8);
            this.MMFields.Multiline = true;
            this.MMFields.Name = "MMFields";
            this.MMFields.Size = new System.Drawing.Size(161, 169);
            this.MMFields.TabIndex = 11;
            this.MMFields.TextChanged += new System.EventHandler(this.MMFields_TextChanged);
            // 
            // BNSave
            // 
            this.BNSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.BNSave.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.BNSave.Location = new System.Drawing.Point(357, 184);
            this.BNSave.Name = "BNSave";
            this.BNSave.Size = new System.Drawing.Size(75, 23);
            this.BNSave.TabIndex = 12;
            this.BNSave.Text = "Save";
            this.BNSave.UseVisualStyleBackColor = true;
            this.BNSave.Click += new System.EventHandler(this.BNSave_Click);
            // 
            // BNCancel
            // 
            this.BNCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.BNCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.BNCancel.Location = new System.Drawing.Point(438, 184);
            this.BNCancel.Name = "BNCancel";
            this.BNCancel.Size = new System.Drawing.Size(75, 23);
            this.BNCancel.TabIndex = 13;
            this.BNCancel.Text = "Cancel";
            this.BNCancel.UseVisualStyleBackColor = true;
            // 
            // BN3DO
            // 
            this.BN3DO.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.BN3DO.Location = new System.Drawing.Point(444, 10);
            this.BN3DO.Name = "BN3DO";
            this.BN3DO.Size = new System.Drawing.Size(75, 23);
            this.BN3DO.TabIndex = 14;
            this.BN3DO.Text = "3DO";
            this.BN3DO.UseVisualStyleBackColor = true;
            this.BN3DO.Click += new System.EventHandler(this.BN3DO_Click);
            // 
            // BNAI
            // 
            this.BNAI.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.BNAI.Location = new System.Drawing.Point(444, 39);
            this.BNAI.Name = "BNAI";
            this.BNAI.Size = new System.Drawing.Size(75, 23);
            this.BNAI.TabIndex = 15;
            this.BNAI.Text = "AI";
            this.BNAI.UseVisualStyleBackColor = true;
            this.BNAI.Click += new System.EventHandler(this.BNAI_Click);
            // 
            // BNSND
            // 
            this.BNSND.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.BNSND.Location = new System.Drawing.Point(444, 68);
            this.BNSND.Name = "BNSND";
            this.BNSND.Size = new System.Drawing.Size(75, 23);
            this.BNSND.TabIndex = 16;
            this.BNSND.Text = "SND";
            this.BNSND.UseVisualStyleBackColor = true;
            this.BNSND.Click += new System.EventHandler(this.BNSND_Click);
            // 
            // BNPup
            // 
            this.BNPup.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.BNPup.Location = new System.Drawing.Point(444, 97);
            this.BNPup.Name = "BNPup";
            this.BNPup.Size = new System.Drawing.Size(75, 23);
            this.BNPup.TabIndex = 17;
            this.BNPup.Text = "PUP";
            this.BNPup.UseVisualStyleBackColor = true;
            this.BNPup.Click += new System.EventHandler(this.BNPup_Click);
            // 
            // BNCog
            // 
            this.BNCog.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.BNCog.Location = new System.Drawing.Point(444, 126);
            this.BNCog.Name = "BNCog";
            this.BNCog.Size = new System.Drawing.Size(75, 23);
            this.BNCog.TabIndex = 18;
            this.BNCog.Text = "COG";
            this.BNCog.UseVisualStyleBackColor = true;
            this.BNCog.Click += new System.EventHandler(this.BNCog_Click);
            // 
            // TemplateCreator
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(525, 219);
            this.Controls.Add(this.BNCog);
            this.Controls.Add(this.BNPup);
            this.Controls.Add(this.BNSND);
            this.Controls.Add(this.BNAI);
            this.Controls.Add(this.BN3DO);
            this.Controls.Add(this.BNCancel);
            this.Controls.Add(this.BNSave);
            this.Controls.Add(this.MMFields);
            this.Controls.Add(this.EBBBox);
            this.Controls.Add(this.EBDesc);
            this.Controls.Add(this.BNUpdate);
            this.Controls.Add(this.BNParent);
            this.Controls.Add(this.BNTPL);
            this.Controls.Add(this.EBParent);
            this.Controls.Add(this.EBTPL);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Icon = Valvilio.Properties.Resources.valvilio;
            this.Name = "TemplateCreator";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Quick&Dirty Template Creator";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.TemplateCreator_FormClosing);
            this.Load += new System.EventHandler(this.TemplateCreator_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox EBParent;
        private System.Windows.Forms.Button BNTPL;
        private System.Windows.Forms.Button BNParent;
        private System.Windows.Forms.Button BNUpdate;
        private System.Windows.Forms.TextBox EBDesc;
        private System.Windows.Forms.TextBox EBBBox;
        private System.Windows.Forms.TextBox MMFields;
        private System.Windows.Forms.Button BNSave;
        private System.Windows.Forms.Button BNCancel;
        private System.Windows.Forms.Button BN3DO;
        private System.Windows.Forms.Button BNAI;
        private System.Windows.Forms.Button BNSND;
        private System.Windows.Forms.Button BNPup;
        private System.Windows.Forms.Button BNCog;
        public System.Windows.Forms.TextBox EBTPL;
    }
}
