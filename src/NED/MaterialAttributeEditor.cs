/*
 * Runs a Windows Forms editor for a material database that gives each material file a preferred
 * colormap and an attribute class, where each class holds direct and reverb occlusion values. On
 * load it reads materials.db through Jeddata, adds an entry for every "mat\" file found in the
 * loaded GOBs, and fills the colormap, class and owner-drawn material lists. Selecting materials
 * shows their shared colormap and class, and edits to those boxes are written to every selected
 * entry, while edits to the occlusion boxes go to the class currently shown. The nested MaterialDB
 * holds a class list and a material list and stores them as XML attributes. The flags updatingmat
 * and updatingclass block write-back while the code itself sets control text.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Drawing;
using Valvilio.GUI;

namespace Valvilio.NED
{
	public class MaterialAttributeEditor:Valvilio.GUI.BaseForm
	{
		private System.ComponentModel.IContainer components;

		private ListBox matlist;

        /// <summary>
        /// Save target: filled by db.Load through its out parameter or by the fallback in the Load
        /// handler; if it stays null or empty, closing the form refuses to save.
        /// </summary>
        private string dbFilePath;
		private MaterialDB db=new MaterialDB();

		public MaterialAttributeEditor()
		{
			InitializeComponent();
		}

		#region File

        /// <summary>
        /// Splits the row into a text area on the left and a square thumbnail on the right whose
        /// side equals the row height, so with ItemHeight 48 the thumbnail is 48x48.
        /// </summary>
        private void matlist_DrawItem(object sender, DrawItemEventArgs e)
        {
            e.DrawBackground();

            // WinForms can raise DrawItem with index -1, for example when the list is empty, so
            // only the background is drawn then.
            if(e.Index<0||e.Index>=matlist.Items.Count)
                return;

            MatEntry mat=matlist.Items[e.Index] as MatEntry;
            if(mat == null)
                return;

            Box2 inner = new Box2(e.Bounds);
            Box2 thum = inner;
            thum.Left = thum.Right - thum.Height;
            inner.Right = thum.Left;

            string strText = mat.Name + ", " + mat.Colormap + ", " + mat.Class;
			StringFormat stringFormat = new StringFormat();
			stringFormat.Alignment = StringAlignment.Near;
			stringFormat.LineAlignment = StringAlignment.Center;
			e.Graphics.DrawString(strText, e.Font,
				new SolidBrush(e.ForeColor), inner, stringFormat);

            // Falls back to dflt.mat when the material cannot be found; if that is also missing,
            // the row gets text but no thumbnail.
            Material m = Resource.GetMaterial(mat.Name);
            if (m == null)
                m = Resource.GetMaterial("dflt.mat");

            if (m != null)
            {
                Bitmap bitmap;
                Bitmap alpha;
                m.GenerateBitmap(out bitmap, out alpha, Resource.GetColormap(mat.Colormap), 0);
                e.Graphics.FillRectangle(new SolidBrush(Color.Black), thum);

                // Nearest-neighbour sampling keeps texels as hard blocks when a small bitmap is
                // scaled up to the thumbnail.
                var interp = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                e.Graphics.InterpolationMode = interp;

                // Fits the bitmap inside the square: the longer side keeps the full thumbnail size
                // and the shorter side is scaled. A 64x32 bitmap gives factors 1 and 0.5, a 32x64
                // bitmap gives 0.5 and 1.
                double inputAspect, outputAspect;
                if (bitmap.Width > bitmap.Height)
                {
                    inputAspect = 1.0;
                    outputAspect = (double)bitmap.Height/bitmap.Width;
                }
                else
                {
                    inputAspect = (double)bitmap.Width/bitmap.Height;
                    outputAspect =1.0;
                }
                Box2 stretch = Box2.Around(thum.Center, thum.Size.MultComps(inputAspect,outputAspect));

                e.Graphics.FillRectangle(new SolidBrush(Color.FromArgb(255, 0, 255)), stretch);
                e.Graphics.DrawImage(bitmap, stretch, new Rectangle(0, 0, bitmap.Width, bitmap.Height), GraphicsUnit.Pixel);
                e.Graphics.InterpolationMode = interp;

                if (bitmap != null)
                    bitmap.Dispose();
                if (alpha != null)
                    alpha.Dispose();
            }

            e.DrawFocusRectangle();
        }

		/// <summary>
		/// Order matters: Clear resets to the single default class, the file's entries load next,
		/// and only then are GOB materials added, so materials already in the file keep their
		/// colormap and class and only new names get the defaults.
		/// </summary>
		private void MaterialAttributeEditor_Load(object sender, EventArgs e)
		{
			db.Clear();

            db.Load("materials.db",out dbFilePath);

            // No path came back from the loader, so the project directory is tried first, then
            // BaseDir\jeddata; if both are empty the path stays empty.
            if (String.IsNullOrEmpty(dbFilePath))
            {
                if (!String.IsNullOrEmpty(GlobalVars.ProjectDir))
                    dbFilePath = Path.Combine(GlobalVars.ProjectDir, "materials.db");
                else if(!string.IsNullOrEmpty(GlobalVars.BaseDir))
                    dbFilePath = Path.Combine(Path.Combine(GlobalVars.BaseDir, "jeddata"), "materials.db");
            }

            label5.Text = dbFilePath;

            List<string> allcmps = new List<string>();

            foreach (GOB gob in Resource.GOBs)
            {
                foreach (string fname in gob)
                {
                    // Every "mat\" file becomes an entry keyed by its lower-cased file name; a
                    // name found in several GOBs still yields one entry, because GetOrCreateMat
                    // returns the existing one.
                    if (fname.StartsWith("mat\\", StringComparison.InvariantCultureIgnoreCase))
                    {
                        db.GetOrCreateMat(fname);
                    }
                    if (fname.EndsWith(".cmp", StringComparison.InvariantCultureIgnoreCase))
                    {
                        string n = GOB.GetFileName(fname).ToLower();
                        if (!allcmps.Contains(n))
                            allcmps.Add(n);
                    }
                }
            }

            // Colormaps that the database references but no GOB contains are added too, so a
            // stored choice still has a matching item in the drop-down list.
            foreach (MatEntry mat in db.Mats)
            {
                string ma = Path.GetFileName(mat.Colormap).ToLower();
                if (!allcmps.Contains(ma))
                    allcmps.Add(ma);
            }

            // Both flags stay set while the combo boxes are cleared and refilled, so the change
            // events this raises do not write back into selected materials or classes.
            updatingmat = true;
            updatingclass = true;
            cbColormap.BeginUpdate();
            cbColormap.Items.Clear();
            cbColormap.Items.AddRange(allcmps.ToArray());
            cbColormap.EndUpdate();

            cbClass.BeginUpdate();
            cbClass.Items.Clear();
            foreach (MatAttributes mat in db.Classes)
            {
                cbClass.Items.Add(mat.Name);
            }
            cbClass.EndUpdate();

            matlist.BeginUpdate();
            matlist.Items.Clear();
            foreach (MatEntry mat in db.Mats)
            {
                matlist.Items.Add(mat);
            }
            matlist.EndUpdate();
            updatingmat = false;
            updatingclass = false;
		}

		private void MaterialAttributeEditor_FormClosing(object sender, FormClosingEventArgs e)
		{
            if (String.IsNullOrEmpty(dbFilePath))
            {
                MessageBox.Show("Couldn't figure out a good path to save materials.db;  save the level or set your JK directory");
                return;
            }

            if (MessageBox.Show("Do you want to save\n" + dbFilePath, "Create/Update File", MessageBoxButtons.OKCancel) == DialogResult.OK)
            {
                string dir = Path.GetDirectoryName(dbFilePath);
                if(!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
		        db.Save(dbFilePath);
            }
		}

		#endregion

		#region Materials

		bool updatingmat=false;
		bool updatingclass=false;

		/// <summary>
		/// Shows the values the selected materials share: the first entry seeds cmap and matclass,
		/// and any later entry that differs (case-insensitively) blanks that value. Selecting
		/// materials with "a.cmp" and "b.cmp" therefore shows an empty colormap.
		/// </summary>
		private void matlist_SelectedIndexChanged(object sender, EventArgs e)
		{
            if (matlist.SelectedIndices.Count == 0)
            {
                matgroup.Enabled = false;
                return;
            }

            matgroup.Enabled = true;

            string cmap = null;
            string matclass = null;

            foreach (MatEntry mat in matlist.SelectedItems)
            {
                if (cmap == null)
                {
                    cmap = mat.Colormap;
                    matclass = mat.Class;
                    continue;
                }

                if (!cmap.Equals(mat.Colormap, StringComparison.InvariantCultureIgnoreCase))
                    cmap = String.Empty;
                if (!matclass.Equals(mat.Class, StringComparison.InvariantCultureIgnoreCase))
                    matclass = String.Empty;
            }

            // Set while the boxes are filled so the colormap handler and the class handler do not
            // copy these values back onto the selection. The class handler still refreshes the
            // occlusion boxes, since it does that before checking the flag.
            updatingmat = true;
            // Lower-cased to match the lower-cased colormap names added to the list on load.
            cbColormap.Text = cmap.ToLower();
            cbClass.Text = matclass.ToLower();
            updatingmat = false;
		}

		private void cbColormap_TextChanged(object sender, EventArgs e)
		{
			if(updatingmat)
				return;

			foreach(MatEntry mat in matlist.SelectedItems)
			{
				mat.Colormap=cbColormap.Text;
			}
			// Refresh repaints the owner-drawn rows so the new text and thumbnail appear.
			matlist.Refresh();
		}

		/// <summary>
		/// Always loads the chosen class's occlusion values into the text boxes under
		/// updatingclass, so their handlers do not write the values straight back. The class name
		/// is assigned to the selected materials only when the change did not come from
		/// matlist_SelectedIndexChanged.
		/// </summary>
		private void cbClass_SelectedIndexChanged(object sender, EventArgs e)
		{
			MatAttributes matclass=db.GetClass(cbClass.Text);
			if(matclass==null)
			{
				updatingclass=true;
				directo.Text=String.Empty;
				reverbo.Text=String.Empty;
				updatingclass=false;
				return;
			}

			updatingclass=true;
			directo.Text=matclass.DirectOcclusion.ToString();
			reverbo.Text=matclass.ReverbOcclusion.ToString();
			updatingclass=false;

            if (updatingmat)
                return;

			foreach(MatEntry mat in matlist.SelectedItems)
			{
				mat.Class=cbClass.Text;
			}
			matlist.Refresh();
		}

		/// <summary>
		/// Index 0 is the default class: Clear puts it first and FromXML keeps a stored default in
		/// that slot.
		/// </summary>
		private void bnClassDelete_Click(object sender, EventArgs e)
		{
			if(cbClass.SelectedIndex==0)
			{
				MessageBox.Show("Can't delete default");
				return;
			}

			MatAttributes matclass=db.GetClass(cbClass.Text);
			if(matclass==null)
                return;

			//  check usage
			matlist.SelectedItems.Clear();
			foreach(MatEntry mat in matlist.Items)
			{
				if(mat.Class.Equals(matclass.Name,StringComparison.InvariantCultureIgnoreCase))
					matlist.SelectedItems.Add(mat);
			}

			//  ask confirmation
			if(matlist.SelectedItems.Count>0)
			{
				if(MessageBox.Show("Any materials assigned to this class will be reset to default.","Warning",MessageBoxButtons.OKCancel)!=DialogResult.OK)
					return;
			}

			//  delete
			object selected=cbClass.SelectedItem;
			// Setting index 0 raises cbClass_SelectedIndexChanged with updatingmat false, which
			// writes "default" into every selected material. This is how the materials using the
			// deleted class get reset.
			cbClass.SelectedIndex=0;
			cbClass.Items.Remove(selected);
			db.Classes.Remove(matclass);
		}

		/// <summary>
		/// Class names are unique ignoring case, because GetClass compares that way. The new class
		/// copies the occlusion values of the class shown before, or keeps the 0.5 defaults when
		/// none was shown.
		/// </summary>
		private void bnClassAdd_Click(object sender, EventArgs e)
		{
			//  check
			MatAttributes matclass=db.GetClass(cbClass.Text);

			//  ask new name
			string name=String.Empty;
			Utils.InputBox("New Class","Please enter new class name",ref name);
			if(String.IsNullOrEmpty(name))
			{
				MessageBox.Show("Classname cannot be empty");
				return;
			}
			if(db.GetClass(name)!=null)
			{
				MessageBox.Show("Classname already exists");
				return;
			}

			//  add
			MatAttributes newclass=new MatAttributes();
			newclass.Name=name;
			if(matclass!=null)
			{
				newclass.DirectOcclusion=matclass.DirectOcclusion;
				newclass.ReverbOcclusion=matclass.ReverbOcclusion;
			}
			db.Classes.Add(newclass);
			// Selecting the new item raises cbClass_SelectedIndexChanged, which also assigns the
			// new class to the selected materials.
			cbClass.SelectedIndex=cbClass.Items.Add(newclass.Name);
		}

		/// <summary>
		/// Writes the parsed value into the shown class; text that does not parse, such as a
		/// half-typed number, is ignored and the old value stays.
		/// </summary>
		private void directo_TextChanged(object sender, EventArgs e)
		{
			if(updatingclass)
				return;

			MatAttributes matclass=db.GetClass(cbClass.Text);
			if(matclass==null)
				return;

			double d;
			if(!Double.TryParse(directo.Text, out d))
				return;

			matclass.DirectOcclusion=d;
		}

		/// <summary>
		/// Same flow as directo_TextChanged, for the reverb value.
		/// </summary>
		private void reverbo_TextChanged(object sender, EventArgs e)
		{
			if(updatingclass)
				return;

			MatAttributes matclass=db.GetClass(cbClass.Text);
			if(matclass==null)
				return;

			double d;
			if(!Double.TryParse(reverbo.Text, out d))
				return;

			matclass.ReverbOcclusion=d;
		}

        #endregion

        #region Dispose

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

		#endregion

		#region Windows Form Designer generated code

		private System.Windows.Forms.GroupBox matgroup;
		private System.Windows.Forms.ComboBox cbClass;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox cbColormap;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox reverbo;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox directo;
		private System.Windows.Forms.Button bnClassDelete;
		private System.Windows.Forms.Button bnClassAdd;
        private Label label5;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MaterialAttributeEditor));
            this.matgroup = new System.Windows.Forms.GroupBox();
            this.label4 = new System.Windows.Forms.Label();
            this.reverbo = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.directo = new System.Windows.Forms.TextBox();
            this.bnClassDelete = new System.Windows.Forms.Button();
            this.bnClassAdd = new System.Windows.Forms.Button();
            this.cbClass = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cbColormap = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.matlist = new System.Windows.Forms.ListBox();
            this.label5 = new System.Windows.Forms.Label();
            this.matgroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // matgroup
            // 
            this.matgroup.Controls.Add(this.label4);
            this.matgroup.Controls.Add(this.reverbo);
            this.matgroup.Controls.Add(this.label3);
            this.matgroup.Controls.Add(this.directo);
            this.matgroup.Controls.Add(this.bnClassDelete);
            this.matgroup.Controls.Add(this.bnClassAdd);
            this.matgroup.Controls.Add(this.cbClass);
            this.matgroup.Controls.Add(this.label2);
            this.matgroup.Controls.Add(this.cbColormap);
            this.matgroup.Controls.Add(this.label1);
            this.matgroup.Location = new System.Drawing.Point(347, 32);
            this.matgroup.Name = "matgroup";
            this.matgroup.Size = new System.Drawing.Size(233, 313);
            this.matgroup.TabIndex = 1;
            this.matgroup.TabStop = false;
            this.matgroup.Text = "Material";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(7, 242);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(92, 13);
            this.label4.TabIndex = 10;
            this.label4.Text = "Reverb Occlusion";
            // 
            // reverbo
            // 
            this.reverbo.Location = new System.Drawing.Point(10, 258);
            this.reverbo.Name = "reverbo";
            this.reverbo.Size = new System.Drawing.Size(100, 20);
            this.reverbo.TabIndex = 9;
            this.reverbo.TextChanged += new System.EventHandler(this.reverbo_TextChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(7, 192);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(85, 13);
            this.label3.TabIndex = 8;
            this.label3.Text = "Direct Occlusion";
            // 
            // directo
            // 
            this.directo.Location = new System.Drawing.Point(10, 208);
            this.directo.Name = "directo";
            this.directo.Size = new System.Drawing.Size(100, 20);
            this.directo.TabIndex = 6;
            this.directo.TextChanged += new System.EventHandler(this.directo_TextChanged);
            // 
            // bnClassDelete
            // 
            this.bnClassDelete.Location = new System.Drawing.Point(91, 147);
            this.bnClassDelete.Name = "bnClassDelete";
            this.bnClassDelete.Size = new System.Drawing.Size(75, 23);
            this.bnClassDelete.TabIndex = 5;
            this.bnClassDelete.Text = "Delete";
            this.bnClassDelete.UseVisualStyleBackColor = true;
            this.bnClassDelete.Click += new System.EventHandler(this.bnClassDelete_Click);
            // 
            // bnClassAdd
            // 
            this.bnClassAdd.Location = new System.Drawing.Point(10, 147);
            this.bnClassAdd.Name = "bnClassAdd";
            this.bnClassAdd.Size = new System.Drawing.Size(75, 23);
            this.bnClassAdd.TabIndex = 4;
            this.bnClassAdd.Text = "Add";
            this.bnClassAdd.UseVisualStyleBackColor = true;
            this.bnClassAdd.Click += new System.EventHandler(this.bnClassAdd_Click);
            // 
            // cbClass
            // 
            this.cbClass.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbClass.FormattingEnabled = true;
            this.cbClass.Location = new System.Drawing.Point(10, 120);
            this.cbClass.Name = "cbClass";
            this.cbClass.Size = new System.Drawing.Size(121, 21);
            this.cbClass.TabIndex = 3;
            this.cbClass.SelectedIndexChanged += new System.EventHandler(this.cbClass_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(7, 104);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(74, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Attribute Class";
            // 
            // cbColormap
            // 
            this.cbColormap.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbColormap.FormattingEnabled = true;
            this.cbColormap.Location = new System.Drawing.Point(10, 52);
            this.cbColormap.Name = "cbColormap";
            this.cbColormap.Size = new System.Drawing.Size(121, 21);
            this.cbColormap.TabIndex = 1;
            this.cbColormap.TextChanged += new System.EventHandler(this.cbColormap_TextChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(7, 36);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(75, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Best Colormap";
            // 
            // matlist
            // 
            this.matlist.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.matlist.FormattingEnabled = true;
            this.matlist.ItemHeight = 48;
            this.matlist.Location = new System.Drawing.Point(12, 12);
            this.matlist.Name = "matlist";
            this.matlist.ScrollAlwaysVisible = true;
            this.matlist.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.matlist.Size = new System.Drawing.Size(329, 484);
            this.matlist.TabIndex = 0;
            this.matlist.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.matlist_DrawItem);
            this.matlist.SelectedIndexChanged += new System.EventHandler(this.matlist_SelectedIndexChanged);
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(347, 12);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(239, 17);
            this.label5.TabIndex = 2;
            this.label5.Text = "label5";
            // 
            // MaterialAttributeEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(592, 513);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.matgroup);
            this.Controls.Add(this.matlist);
            this.Icon = Valvilio.Properties.Resources.valvilio;
            this.Name = "MaterialAttributeEditor";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Material Attribute Editor";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MaterialAttributeEditor_FormClosing);
            this.Load += new System.EventHandler(this.MaterialAttributeEditor_Load);
            this.matgroup.ResumeLayout(false);
            this.matgroup.PerformLayout();
            this.ResumeLayout(false);

        }
		
		#endregion

		#region MaterialDB

		/// <summary>
		/// One row per material file. A material created without a stored entry keeps dflt.cmp and
		/// the "default" class.
		/// </summary>
		public class MatEntry
		{
			public string Name;
            public string Colormap = "dflt.cmp";
            public string Class = "default";

            public void ToXML(XmlElement root)
			{
				root.SetAttribute("FNM",Name);
                root.SetAttribute("CMP", Colormap);
                root.SetAttribute("CLS", Class);
			}

			/// <summary>
			/// FNM is cut to a lower-case file name to match the keys GetOrCreateMat builds; CMP
			/// and CLS are kept as written. A missing attribute leaves the field at its initial
			/// value, which is null for Name.
			/// </summary>
			public static MatEntry FromXML(XmlNode root)
			{
				XmlAttribute a;
				MatEntry mat=new MatEntry();

				a=root.Attributes["FNM"];
				if(a!=null)
					mat.Name=Path.GetFileName(a.InnerText).ToLowerInvariant();

                a = root.Attributes["CMP"];
                if (a != null)
                    mat.Colormap = a.InnerText;

				a=root.Attributes["CLS"];
				if(a!=null)
					mat.Class=a.InnerText;

				return mat;
			}
		}

		/// <summary>
		/// An attribute class with occlusion values that default to 0.5.
		/// </summary>
		public class MatAttributes
		{
			public string Name;
			public double DirectOcclusion=0.5;
			public double ReverbOcclusion=0.5;

			public void ToXML(XmlElement root)
			{
				root.SetAttribute("CLS",Name);
				// Both ToString here and double.Parse in FromXML use the current culture, so the
				// decimal separator in the file follows the machine's settings.
				root.SetAttribute("DO",DirectOcclusion.ToString());
				root.SetAttribute("RO",ReverbOcclusion.ToString());
			}

			public static MatAttributes FromXML(XmlNode root)
			{
				XmlAttribute a;
				MatAttributes cl=new MatAttributes();

				a=root.Attributes["CLS"];
				if(a!=null)
					cl.Name=a.InnerText;

				a=root.Attributes["DO"];
				if(a!=null)
					cl.DirectOcclusion=double.Parse(a.InnerText);

				a=root.Attributes["RO"];
				if(a!=null)
					cl.ReverbOcclusion=double.Parse(a.InnerText);

				return cl;
			}
		}

		public class MaterialDB
		{
			public List<MatAttributes> Classes=new List<MatAttributes>();
			public List<MatEntry> Mats=new List<MatEntry>();

			/// <summary>
			/// Linear, case-insensitive search that returns the first match, or null when no class
			/// matches.
			/// </summary>
			public MatAttributes GetClass(string name)
			{
				foreach(MatAttributes attr in Classes)
				{
					if(attr.Name.Equals(name,StringComparison.InvariantCultureIgnoreCase))
						return attr;
				}
				return null;
			}

			public MatAttributes GetOrCreateClass(string name)
			{
				MatAttributes attr=GetClass(name);
				if(attr!=null)
					return attr;

				attr=new MatAttributes();
				attr.Name=name;
				Classes.Add(attr);
				return attr;
			}

			/// <summary>
			/// Normalizes the name the same way as GetOrCreateMat, so a full path like "mat\x.mat"
			/// finds the entry "x.mat". Null or empty names return null.
			/// </summary>
			public MatEntry GetMat(string name)
			{
				if(String.IsNullOrEmpty(name))
					return null;
				name=Path.GetFileName(name).ToLowerInvariant();
				foreach(MatEntry mat in Mats)
				{
					if(mat.Name.Equals(name,StringComparison.InvariantCultureIgnoreCase))
						return mat;
				}
				return null;
			}

			public MatEntry GetOrCreateMat(string name)
			{
				name=Path.GetFileName(name).ToLowerInvariant();
				MatEntry mat=GetMat(name);
				if(mat!=null)
					return mat;

				mat=new MatEntry();
				mat.Name=name;
				Mats.Add(mat);
				return mat;
			}

			/// <summary>
			/// Leaves exactly one class, "default", at index 0; FromXML and the form's delete
			/// button rely on this.
			/// </summary>
			public void Clear()
			{
				Classes.Clear();
				Mats.Clear();

				MatAttributes attr=new MatAttributes();
				attr.Name="default";
				Classes.Add(attr);
			}

			public void Save(string filename)
			{
				//  create xml file
				XmlDocument xdoc=new XmlDocument();
				XmlElement root=xdoc.CreateElement("MaterialDB");
				xdoc.AppendChild(root);
				ToXML(root);
				xdoc.Save(filename);
			}

            public void Load(string filename)
            {
                string tempfilename;
                Load(filename,out tempfilename);
            }

			/// <summary>
			/// Jeddata.GetFile resolves the name to a stream and reports the local path through the
			/// out parameter. The form uses that path as its save target.
			/// </summary>
			public void Load(string filename, out string localFilePath)
			{
                Load(Jeddata.GetFile(filename,out localFilePath));
			}

            public void Load(Stream stream)
            {
                //  read xml file
				XmlDocument xdoc=new XmlDocument();
				xdoc.Load(stream);
				// Selects the document's root element, which Save names MaterialDB.
				FromXML(xdoc.SelectSingleNode("MaterialDB"));
            }

			/// <summary>
			/// Writes all classes as ATR children first, then all materials as MAT children.
			/// </summary>
			public void ToXML(XmlElement root)
			{
				XmlDocument xdoc=root.OwnerDocument;
				XmlElement node;

				//  classes
				foreach(MatAttributes attr in Classes)
				{
					node=xdoc.CreateElement("ATR");
					attr.ToXML(node);
					root.AppendChild(node);
				}

				//  materials
				foreach(MatEntry mat in Mats)
				{
					node=xdoc.CreateElement("MAT");
					mat.ToXML(node);
					root.AppendChild(node);
				}
			}

			/// <summary>
			/// A stored "default" class replaces the built-in one at index 0 instead of adding a
			/// second one. Other classes and all materials are appended in file order without
			/// duplicate checks, so for repeated names GetClass and GetMat return the first.
			/// </summary>
			public void FromXML(XmlNode root)	
			{
				Clear();

				//  classes
				foreach(XmlNode node in root.SelectNodes("ATR"))
				{
					MatAttributes attr=MatAttributes.FromXML(node);
					if(attr.Name.Equals("default",StringComparison.InvariantCultureIgnoreCase))
						Classes[0]=attr;
					else
						Classes.Add(attr);
				}

				//  materials
				foreach(XmlNode node in root.SelectNodes("MAT"))
				{
					Mats.Add(MatEntry.FromXML(node));
				}
			}
		}

		#endregion
	}
}
