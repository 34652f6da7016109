/*
 * Keeps a list view of the level's placed cogs in step with GlobalVars.Level.cogs, a grid that
 * edits the selected cog's values, and a checked list of cog groups. List position and index in
 * Level.cogs are treated as the same number everywhere, so RefreshList rebuilds the list in cog
 * order. Selecting one list row fills SGVals with one row per value, each row tagged with its
 * index in cog.vals, and grid edits go back to the cog through JedVal. Adding and cloning end in
 * BNRefresh_Click, which reloads every cog's declared symbols from its file and rebuilds the list.
 * The Updating flag keeps the selection handler quiet while list items are being rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace Valvilio.NED
{
    public partial class CogForm : UserControl
    {
        /// <summary>
        /// Set while list items are cleared and re-added, so LVCOGs_SelectedIndexChanged returns
        /// early instead of filling the grid from a half-built list.
        /// </summary>
        private bool Updating = false;
        public CogForm()
        {
            InitializeComponent();
        }

        // sync list view with COG values
        public void UpdateCOG(int n)
        {
            // Only the list's bounds are checked; the cog at the same index in Level.cogs is
            // assumed to exist.
            if (n < 0 || n >= LVCOGs.Items.Count) return;
            ListViewItem item = LVCOGs.Items[n];
            JKCOG cog = GlobalVars.Level.cogs[n];

            item.Text = cog.name;

            // Each value adds a leading space, its name, '=' and AsString, so values a=1 and b=2
            // give " a=1 b=2"; a cog with no values gives an empty column.
            string s = string.Empty;
            foreach (COGValue val in cog.vals)
            {
                s += " " + val.name + "=" + val.AsString;
            }
            item.SubItems[1].Text = s;
        }

        // sync cog list view
        public void RefreshList()
        {
            // The try/finally clears Updating even if a rebuild step throws, so the selection
            // handler is not left disabled.
            Updating = true;
            try
            {
                LVCOGs.BeginUpdate();
                LVCOGs.Items.Clear();

                for (int i = 0; i < GlobalVars.Level.cogs.Count; i++)
                {
                    JKCOG cog = GlobalVars.Level.cogs[i];
                    // Item text carries the index, so cog 3 named door.cog shows "3: door.cog".
                    ListViewItem item = LVCOGs.Items.Add(i.ToString() + ": " + cog.name);
                    string s = string.Empty;
                    foreach (COGValue val in cog.vals)
                    {
                        s += " " + val.name + "=" + val.AsString;
                    }
                    // Creates the second column, which UpdateCOG later overwrites through
                    // SubItems[1].
                    item.SubItems.Add(s);
                }
                LVCOGs.EndUpdate();

                // refresh group list
                coggroups.BeginUpdate();
                coggroups.Items.Clear();
                // A fresh "All" entry is always first and is not stored in Level.coggroups;
                // GroupIndex casts every item to CogGroup, so only CogGroup objects may be added
                // here.
                coggroups.Items.Add(new CogGroup("All"));
                foreach (CogGroup group in GlobalVars.Level.coggroups)
                    coggroups.Items.Add(group);
                coggroups.EndUpdate();
            }
            finally
            {
                Updating = false;
            }

            // Selection is reset after Updating is cleared so the handler really runs: selecting
            // row 0 fills the grid, and with an empty list nothing changes selection, so the
            // handler is called directly to empty the grid.
            LVCOGs.SelectedIndices.Clear();
            if (LVCOGs.Items.Count > 0)
            {
                LVCOGs.SelectedIndices.Add(0);
            }
            else
            {
                LVCOGs_SelectedIndexChanged(LVCOGs, new EventArgs());
            }
        }

        public void SelectGroupAll()
        {
            // The ItemCheck handler then unchecks every other group, leaving "All" as the only
            // checked entry.
            SelectGroup("All");
        }

        public void SelectGroup(string nm)
        {
            // An unknown name gives -1 and nothing is checked.
            int i = GroupIndex(nm);
            if (i != -1)
                coggroups.SetItemChecked(i, true);
        }

        /// <summary>
        /// Hides UserControl.Show, so it applies only to calls made through the CogForm type. Once
        /// the handle exists it brings the cogs tab of the main window forward; before that it
        /// falls back to the base Show.
        /// </summary>
        public new void Show()
        {
            if (this.IsHandleCreated)
            {
                if (GlobalVars.NedMain != null)
                    GlobalVars.NedMain.tabControl3.SelectedTab = GlobalVars.NedMain.tabCogs;
            }
            else
            {
                base.Show();
            }
        }

        private void LVCOGs_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The grid is cleared before the selection test, so no selection or several selected
            // rows leave it empty.
            if (Updating) return;

            SGVals.Rows.Clear();

            if (LVCOGs.SelectedIndices.Count != 1) return;

            int n = LVCOGs.SelectedIndices[0];

            if (n < 0 || n >= GlobalVars.Level.cogs.Count) return;
            JKCOG cog = GlobalVars.Level.cogs[n];

            this.Text = "Placed Cogs - COG " + n.ToString() + ": " + cog.name;

            for (int i = 0; i < cog.vals.Count; i++)
            {
                COGValue val = cog.vals[i];
                DataGridViewRow row = new DataGridViewRow();
                // Tag holds the value's index in cog.vals; CellValueChanged, CellDoubleClick and
                // BNGetSel_Click map a row back to its value through it.
                row.Tag = i;
                // The first cell is the name with the type name in parentheses; the second is
                // AsJedString, the same text form that CellValueChanged hands back to JedVal.
                row.CreateCells(SGVals, new string[] { val.name + " (" + Values.GetCogTypeName(val.cogType, true)
                    + ")", val.AsJedString });
                SGVals.Rows.Add(row);
            }
        }

        /// <summary>
        /// Rebuilds each cog's value list to match the symbols its file now declares, keeping old
        /// values by name. Example: a cog holding door=5 whose file now declares door and sound
        /// ends with door set to "5" and sound set to the file's own value.
        /// </summary>
        private void BNRefresh_Click(object sender, EventArgs e)
        {
            try
            {
                foreach (JKCOG cog in GlobalVars.Level.cogs)
                {
                    List<String> vals = new List<string>();
                    List<String> names = new List<string>();

                    CogFile f = new CogFile();
                    f.LoadNoLocals(cog.name);
                    // A missing or empty file declares nothing, so the cog keeps its values.
                    if (f.Count == 0)
                        continue;

                    // Values are removed from the end so RemoveAt never shifts an unvisited entry;
                    // names and vals therefore end up in reverse order, and of two names differing
                    // only in case the later original one is found first.
                    for (int i = cog.vals.Count - 1; i >= 0; i--)
                    {
                        COGValue val = cog.vals[i];
                        names.Add(val.name);
                        vals.Add(val.AsString);
                        cog.vals.RemoveAt(i);
                    }

                    for (int i = 0; i < f.Count; i++)
                    {
                        // The new value is added to the cog before it is filled, then takes over
                        // the file's entry through Assign before its string is set.
                        COGValue newval = new COGValue();
                        cog.vals.Add(newval);
                        
                        COGValue fval = f[i];
                        newval.Assign(fval);

                        int x = -1;
                        for (int j = 0; j < names.Count; j++)
                        {
                            if (names[j].Equals(fval.name, StringComparison.InvariantCultureIgnoreCase))
                            {
                                x = j;
                                break;
                            }
                        }
                        // A saved string is reapplied in AsString form; a symbol the cog did not
                        // have before gets the file's value.
                        if (x != -1)
                        {
                            newval.Val(vals[x]);
                        }
                        else
                        {
                            newval.Val(fval.AsString);
                        }

                        // Each value is resolved only after its string has been set.
                        newval.Resolve();
                    }
                }

            }
            finally
            {
                // Runs even if a file fails to load. The cog being processed then keeps its
                // existing values, later cogs are untouched, and the exception still
                // propagates after the list is rebuilt.
                RefreshList();
            }
        }


        /// <summary>
        /// Writes edited text back into the selected cog's value. If JedVal rejects it an error
        /// message is shown, and the grid cell is not reset here.
        /// </summary>
        private void SGVals_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (LVCOGs.SelectedIndices.Count != 1) return;

            int cogIndex = LVCOGs.SelectedIndices[0];
            JKCOG cog = GlobalVars.Level.cogs[cogIndex];

            if (e.RowIndex < 0 || e.RowIndex >= SGVals.Rows.Count) return;

            DataGridViewRow row = SGVals.Rows[e.RowIndex];
            string new_val = row.Cells[1].Value as string;

            // The row's Tag, not its position, picks the value in cog.vals.
            int valIndex = (int)row.Tag;
            COGValue val = cog.vals[valIndex];
            if (!val.JedVal(new_val))
            {
                Utils.PanMessage(Utils.MessageType.Error, "Invalid value for " + Values.GetCogTypeName(val.cogType, true) + ": " + new_val);
                return;
            }
        }


        public int AddCOG(string fname)
        {
            // No source cog, so every value starts from the file's own value.
            return AddCogWithVals(fname, null);
        }

        /// <summary>
        /// Builds a cog from the file's symbols, optionally copies values by name from fromcog,
        /// appends it to Level.cogs and returns its index; with four cogs already present it
        /// returns 4.
        /// </summary>
        public int AddCogWithVals(string fname, JKCOG fromcog)
        {
            CogFile file = new CogFile();
            file.LoadNoLocals(fname);

            JKCOG newcog = new JKCOG();
            newcog.name = fname;

            for (int j = 0; j < file.Count; j++)
            {
                COGValue val = file[j];
                COGValue newval = new COGValue();
                newval.Assign(val);
                newval.Val(val.AsString);

                newcog.vals.Add(newval);
            }

            if (fromcog != null)
            {
                for (int i = 0; i < newcog.vals.Count; i++)
                {
                    COGValue val = newcog.vals[i];
                    // Values are copied through the AsJedString/JedVal pair; names that fromcog
                    // lacks keep the file's value.
                    int v = fromcog.vals.IndexOfName(val.name);
                    if (v != -1)
                    {
                        val.JedVal(fromcog.vals[v].AsJedString);
                    }
                }
            }

            int index = GlobalVars.Level.cogs.Count;
            GlobalVars.Level.cogs.Add(newcog);

            // The item is added with Updating set so the selection handler stays quiet; the
            // refresh below reloads every cog from its file and rebuilds the whole list, replacing
            // this item.
            Updating = true;
            ListViewItem item = LVCOGs.Items.Add(newcog.name);
            string s = string.Empty;
            foreach (COGValue val in newcog.vals)
                s += " " + val.name + "=" + val.AsString;
            item.SubItems.Add(s);
            Updating = false;

            // RefreshList leaves row 0 selected, so callers select the returned index themselves,
            // as BNAdd_Click and BNDuplicate_Click do through GotoCOG.
            BNRefresh_Click(BNRefresh, new EventArgs());
            return index;
        }

        /// <summary>
        /// Per value type, either opens a picker that may change val or jumps to the referenced
        /// object. The final cell assignment raises CellValueChanged, which stores the text through
        /// JedVal; types without a case just write the same text back.
        /// </summary>
        private void SGVals_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (LVCOGs.SelectedIndices.Count != 1) return;

            int cogIndex = LVCOGs.SelectedIndices[0];
            JKCOG cog = GlobalVars.Level.cogs[cogIndex];

            if (e.RowIndex < 0 || e.RowIndex >= SGVals.Rows.Count) return;

            DataGridViewRow row = SGVals.Rows[e.RowIndex];
            string val = row.Cells[1].Value as string;
            COGType ty = cog.vals[(int)row.Tag].cogType;

            switch (ty)
            {
                case COGType.AI:
                    ResPicker.PickAI(ref val);
                    break;
                case COGType.COG:
                    // A COG value is an index into Level.cogs, and a negative index means none.
                    // Text that is not an integer is ignored.
                    int a;
                    if (!int.TryParse(val, out a)) return;
                    if (a < 0)
                    {
                        string s = string.Empty;
                        ResPicker.PickCOG(ref s);
                        if (!string.IsNullOrEmpty(s))
                        {
                            val = AddCOG(s).ToString();
                            // AddCOG rebuilds the list and grid, so the value is stored in the
                            // cog directly and the cog is selected again.
                            cog.vals[(int)row.Tag].JedVal(val);
                            // The original cog is selected again so the grid shows the value that
                            // now points at the new cog.
                            GotoCOG(cogIndex);
                            return;
                        }
                    }
                    else
                    {
                        // A non-negative index jumps to that cog; GotoCOG ignores indexes past the
                        // end.
                        GotoCOG(a);
                    }
                    break;
                case COGType.KEY:
                    ResPicker.PickKEY(ref val);
                    break;
                case COGType.MAT:
                    ResPicker.PickMAT(ref val, GlobalVars.Level.GetMasterCMP());
                    break;
                case COGType.Model:
                    ResPicker.Pick3DO(ref val);
                    break;
                case COGType.Sector:
                    int index;
                    if (!int.TryParse(val, out index)) return;
                    // Negative sector indexes cause no jump; the value text is left as it was.
                    if (index >= 0)
                    {
                        GlobalVars.NedMain.GotoSC(index);
                    }
                    break;
                case COGType.Wav:
                    ResPicker.PickSecSound(ref val);
                    break;
                case COGType.Surface:
                    {
                        // The text must hold exactly two integers separated by spaces or tabs,
                        // e.g. "12 3" calls GotoSF(12, 3); any other count of parts, or a negative
                        // first number, does nothing.
                        string[] split = val.Split(new char[] {' ', '\t'}, StringSplitOptions.RemoveEmptyEntries);
                        if (split.Length == 2)
                        {
                            int a0, a1;
                            if (!int.TryParse(split[0], out a0) || !int.TryParse(split[1], out a1)) return;

                            if (a0 >= 0)
                            {
                                GlobalVars.NedMain.GotoSF(a0, a1);
                            }
                        }
                    }
                    break;
                case COGType.Template:
                    ResPicker.PickTemplate(ref val);
                    break;
                case COGType.Thing:
                    {
                        int index_th;
                        if (!int.TryParse(val, out index_th)) return;
                        // As with sectors, only a non-negative index jumps and the text is kept.
                        if (index_th >= 0)
                        {
                            GlobalVars.NedMain.GotoTH(index_th);
                        }
                    }
                    break;
            }

            row.Cells[1].Value = val;
            // Pushes the new cell value into the active editor so the grid shows it at once.
            SGVals.RefreshEdit();
        }

        private void BNAdd_Click(object sender, EventArgs e)
        {
            string s = string.Empty;
            ResPicker.PickCOG(ref s);
            // An empty pick means the picker was left without a choice, and nothing is added.
            if (string.IsNullOrEmpty(s)) return;

            GotoCOG(AddCOG(s));
        }

        private void BNDelete_Click(object sender, EventArgs e)
        {
            if (LVCOGs.SelectedIndices.Count != 1) return;

            int n = LVCOGs.SelectedIndices[0];
            Utils.DeleteCOG(GlobalVars.Level, n);
            // If n is now past the end it moves to the last item; with an empty list it becomes
            // -1, which GotoCOG ignores.
            if (n >= LVCOGs.Items.Count) n = LVCOGs.Items.Count - 1;
            GotoCOG(n);
        }

        public void GotoCOG(int n)
        {
            // Checked against Level.cogs, not the list, so callers may pass an index straight from
            // AddCOG.
            if (n < 0 || n >= GlobalVars.Level.cogs.Count) return;

            Log.Info("GotoCOG NEED TO SELECT COG GROUP");

            // Clearing first leaves exactly one row selected, which the handlers here require;
            // adding it raises the selection handler that fills the grid.
            LVCOGs.SelectedIndices.Clear();
            LVCOGs.SelectedIndices.Add(n);
            Show();
        }

        private void BNDuplicate_Click(object sender, EventArgs e)
        {
            if (LVCOGs.SelectedIndices.Count != 1) return;

            int n = LVCOGs.SelectedIndices[0];

            // The clone is loaded from the same file with values copied by name, so symbols the
            // file no longer declares are not carried over.
            GotoCOG(AddCogWithVals(GlobalVars.Level.cogs[n].name, GlobalVars.Level.cogs[n]));
        }

        private void BNGetSel_Click(object sender, EventArgs e)
        {
            if (LVCOGs.SelectedIndices.Count != 1) return;

            int n = LVCOGs.SelectedIndices[0];

            JKCOG cog = GlobalVars.Level.cogs[n];

            if (SGVals.SelectedRows.Count != 1) return;

            int i = SGVals.SelectedRows[0].Index;
            if (i < 0 || i >= SGVals.Rows.Count) return;

            DataGridViewRow row = SGVals.Rows[i];

            COGValue val = cog.vals[(int)row.Tag];
            COGType ty = val.cogType;

            // Only sector, surface and thing values can take the main window's current object; a
            // null result leaves the value unchanged.
            switch (ty)
            {
                case COGType.Sector:
                case COGType.Surface:
                case COGType.Thing:
                    object o = GlobalVars.NedMain.GetCurObjForCog(val.cogType);
                    if (o != null)
                    {
                        val.obj = o;
                    }
                    UpdateCOG(n);
                    break;
                default:
                    MessageBox.Show("It only works for sector/surface and thing entries");
                    break;
            }

            // The cell is rewritten with AsString in every case, including the message branch,
            // which raises CellValueChanged.
            row.Cells[1].Value = val.AsString;
        }

        private void BNEdit_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(GlobalVars.ProjectDir))
            {
                MessageBox.Show("Save project first");
                return;
            }

            if (LVCOGs.SelectedIndices.Count != 1) return;

            int n = LVCOGs.SelectedIndices[0];

            JKCOG cog = GlobalVars.Level.cogs[n];
            string fname = string.Empty;
            // The cog file is looked for first in the project folder, then in its "cog" subfolder;
            // if neither exists it is only in the game files.
            string s = Path.Combine(GlobalVars.ProjectDir, cog.name);

            if (File.Exists(s))
            {
                fname = s;
            }
            else
            {
                s = Path.Combine(Path.Combine(GlobalVars.ProjectDir, "cog"), cog.name);
                if (File.Exists(s))
                    fname = s;
            }

            if (string.IsNullOrEmpty(fname))
            {
                if (MessageBox.Show("The COG is inside a GOB file. Extract it to edit?", "Question",
                    MessageBoxButtons.YesNo) != DialogResult.Yes) return;

                string dir2 = Path.Combine(GlobalVars.ProjectDir, "cog");
                if (!Directory.Exists(dir2))
                    Directory.CreateDirectory(dir2);

                string newfnm = cog.name;
                // Cancelling here stops before anything is copied, though the "cog" folder may
                // already have been created.
                if (Utils.InputBox("Rename", "Want to rename file?", ref newfnm) != DialogResult.OK)
                    return;

                fname = Path.Combine(dir2, newfnm);

                using (BaseFile rd = FileOperations.OpenGameFile(cog.name))
                using (BaseFile wr = FileOperations.OpenFileWrite(fname))
                {
                    // The whole game file is read in one call and written to the project copy.
                    wr.Write(rd.Read(rd.Length));
                }
                // The cog now names the extracted copy, so later edits and refreshes use it.
                cog.name = newfnm;
                RefreshList();
            }

            // Shell execute opens the file with its associated program; error dialogs are parented
            // to the main window.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo()
            {
                FileName = fname, UseShellExecute = true,
                WorkingDirectory = Path.GetDirectoryName(fname),
                ErrorDialogParentHandle = GlobalVars.NedMain.Handle
            });
            
        }

        private void BNNew_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(GlobalVars.ProjectDir))
            {
                MessageBox.Show("Save project first");
                return;
            }
            string s = string.Empty;
            Utils.InputBox("New COG", "Enter filename", ref s);
            // Any folder and extension typed are dropped and ".cog" added: "lift.txt" and
            // "sub\lift" both become "lift.cog".
            s = Path.GetFileNameWithoutExtension(s);
            if (string.IsNullOrEmpty(s)) return;
            s = s + ".cog";

            string dir = Path.Combine(GlobalVars.ProjectDir, "cog");

            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
            string fname = Path.Combine(dir, s);
            if (File.Exists(fname) && MessageBox.Show("File " + s + " already exists. Overwrite?", "Warning",
                MessageBoxButtons.YesNo) != DialogResult.Yes) return;

            // CreateText writes the empty symbols/code template, over the file if it is there.
            using (StreamWriter sw = File.CreateText(fname))
            {
                sw.WriteLine("symbols");
                sw.WriteLine();
                sw.WriteLine("end");
                sw.WriteLine();
                sw.WriteLine("code");
                sw.WriteLine();
                sw.WriteLine("end");
            }
            LVCOGs.SelectedIndices.Clear();
            // The cog is added by bare file name, and the returned index is selected directly.
            LVCOGs.SelectedIndices.Add(AddCOG(s));

            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo()
            {
                FileName = fname, UseShellExecute = true,
                WorkingDirectory = dir,
                ErrorDialogParentHandle = GlobalVars.NedMain.Handle
            });
        }

        private void CogForm_Load(object sender, EventArgs e)
        {

        }

        private void BNView_Click(object sender, EventArgs e)
        {
            if (LVCOGs.SelectedIndices.Count != 1) return;

            int n = LVCOGs.SelectedIndices[0];

            JKCOG cog = GlobalVars.Level.cogs[n];
            // Path.GetFileName drops any folder in the cog name, so "cog\door.cog" is written to
            // the temp folder as "door.cog".
            string fname = Path.Combine(Path.GetTempPath(), Path.GetFileName(cog.name));
            using (BaseFile rd = FileOperations.OpenGameFile(cog.name))
            using (BaseFile wr = FileOperations.OpenFileWrite(fname))
            {
                wr.Write(rd.Read(rd.Length));
            }

            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo()
            {
                FileName = fname, UseShellExecute = true,
                WorkingDirectory = Path.GetDirectoryName(fname),
                ErrorDialogParentHandle = GlobalVars.NedMain.Handle
            });
        }

        private void checkedListBox1_ItemCheck(Object sender,
            System.Windows.Forms.ItemCheckEventArgs e)
        {
            // Makes the checked list single-choice; the unchecks made here raise ItemCheck again
            // with Unchecked, which this handler ignores.
            if (e.NewValue == CheckState.Checked)
            {
                for (int i = 0; i < coggroups.Items.Count; i++)
                {
                    if (i != e.Index)
                        coggroups.SetItemChecked(i, false);
                }
            }
        }

        private void newGroup_Click(Object sender, EventArgs e)
        {
            string s = "";
            if (Utils.InputBox("Group Name", "Enter name for new group", ref s) !=
                DialogResult.OK)
                return;
            if (String.IsNullOrEmpty(s))
                return;
            // Empty names and names GetGroup already finds are refused; unlike AddGroup, the name
            // is not trimmed.
            if (GlobalVars.Level.coggroups.GetGroup(s) != null)
                return;
            GlobalVars.Level.coggroups.Add(new CogGroup(s));
            RefreshList();
        }

        /// <summary>
        /// Resolves the index recorded on the last right mouse-up; -1 or an out-of-range index
        /// gives null.
        /// </summary>
        CogGroup contextMenuGroup { get { return GroupByIndex(contextMenuIndex); } }
        int contextMenuIndex = -1;

        private void addGroupToolStripMenuItem_Click(Object sender, EventArgs e)
        {
            string s = string.Empty;
            if (Utils.InputBox("Group Name", "Enter COG group name", ref s) !=
                DialogResult.OK)
                return;
            // AddGroup trims the name, refuses duplicates and then checks the new group.
            AddGroup(s);
        }

        private void renameGroupToolStripMenuItem_Click(Object sender, EventArgs e)
        {
            CogGroup g = contextMenuGroup;
            if (g == null) return;
            string s = g.Name;
            if (Utils.InputBox("Group Name", "Enter COG group name", ref s) !=
                DialogResult.OK)
                return;
            // The name is changed in place on the group object, so the list only needs repainting,
            // not rebuilding.
            g.Name = s;
            RefreshGroups();
        }

        int GroupIndex(string nm)
        {
            for (int i = 0; i < coggroups.Items.Count; i++)
            {
                // Case-sensitive exact match; returns the first matching item.
                if ((coggroups.Items[i] as CogGroup).Name == nm)
                    return i;
            }
            return -1;
        }

        CogGroup GroupByIndex(int i)
        {
            if (i < 0 || i >= coggroups.Items.Count)
                return null;
            return coggroups.Items[i] as CogGroup;
        }

        /// <summary>
        /// Adds a cog group of that name to the level, unless the name is empty or taken.
        /// </summary>
        void AddGroup(string nm)
        {
            // Null becomes empty and spaces are trimmed, so "  Lifts " is stored as "Lifts".
            nm = (nm ?? string.Empty).Trim();
            if (nm.Length == 0 || GlobalVars.Level.coggroups.GetGroup(nm) != null)
                return;
            GlobalVars.Level.coggroups.Add(new CogGroup(nm));
            // The rebuild re-adds all groups, then the new group is checked and the ItemCheck
            // handler unchecks the rest.
            RefreshList();
            SelectGroup(nm);
        }

        void RefreshGroups()
        {
            // Only repaints; the items are not re-added.
            coggroups.Refresh();
        }

        private void coggroups_MouseUp(Object sender,
            System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
                contextMenuIndex = coggroups.IndexFromPoint(e.Location);
        }


    }
}
