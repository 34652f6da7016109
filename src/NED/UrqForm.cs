/*
 * Edits the level's list of hierarchy nodes (GlobalVars.Level.hnodes) through a tree view that
 * mirrors each node's parent link, plus fields for the selected node's parent, position,
 * orientation and type. Reload rebuilds the tree and parent list from hnodes, and selecting a tree
 * node calls LoadNode to fill the fields. Each field handler writes back to lasthnode and records
 * an Undo entry. The updating flag mutes those handlers while code fills the fields itself. Mesh
 * offsets let node positions be dragged in the map as extra vertices, and MoveOffset converts each
 * dragged point back to a parent-relative position.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

using static Valvilio.NED.JKModel;

namespace Valvilio.NED
{
	public class UrqForm : SubForm
	{

		/// <summary>
		/// Set only while SetCBItem or SetEditText changes a control, so the change handlers return
		/// without recording undo or writing the value back.
		/// </summary>
		bool updating;
		/// <summary>
		/// Node whose values the fields show. All field handlers edit this node, and it is reset to
		/// null after a delete so they do nothing until another node is loaded.
		/// </summary>
		HNode lasthnode;

		// Required designer variable.
		private System.ComponentModel.IContainer components = null;
		private TreeView TVNodes;
		private Button BNSave;
		private Button BNLoad;
		private Label label1;
		private ComboBox CBParent;
		private Label label2;
		private TextBox EBPYR;
		private Label label3;
		private TextBox EBType;
		private Label label4;
		private TextBox EBXYZ;
		private Button BNEditOffsets;
		private Button AddMissing;
		private Button BNAddNode;
		private Button BNDelNode;

		public UrqForm()
		{
			// Required for Windows Form Designer support
			InitializeComponent();
		}

		// recursive procedure to add HNodes and all its children to the TreeView
		TreeNode AddNode(HNodes hnodes, int nnode, TreeNode[] tnodes, ref int recurdepth)
		{
			// track recursion depth
			recurdepth++;
			// A chain of parent links longer than 50, such as node 3 with parent 5 and node 5 with
			// parent 3, ends here. The null return makes the caller attach its node at the top
			// level.
			if (recurdepth > 50)
			{
				// panic! circular hierarchy!
				Utils.PanMessage(Utils.MessageType.Warning, "Possible circular hierarchy! Node " + hnodes[nnode].nodename);
				recurdepth--;
				return null;
			}

			// already added?
			if (tnodes[nnode] != null)
			{
				// Each node is built once, even when it is reached both as someone's parent and by
				// Reload's own loop over indices.
				recurdepth--;
				return tnodes[nnode];
			}

			HNode hnode;

			hnode = hnodes[nnode];
			// A parent of -1 (none) or an index past the list gives a top-level node. Otherwise
			// the parent is built first so the child can be added under it.
			var tparent = (hnode.parent < 0 || hnode.parent >= hnodes.Count) ? null : AddNode(hnodes, hnode.parent, tnodes, ref recurdepth);
			var tnode = tparent == null ? TVNodes.Nodes.Add(hnode.nodename) : tparent.Nodes.Add(hnode.nodename);
			// The Tag links the tree node back to its HNode. FindNode, LoadNode and the label edit
			// handler all read it.
			tnode.Tag = hnode;
			tnodes[nnode] = tnode;

			// The counter measures the length of the current parent chain, not the total number of
			// nodes, so it is lowered on every exit.
			recurdepth--;
			return tnode;
		}

		public void Reload()
		{
			int recurdepth = 0;
			var hnodes = GlobalVars.Level.hnodes;
			// The selection is kept as the HNode rather than the TreeNode, because the tree nodes
			// are recreated and SelectNode finds the new one by its Tag.
			HNode lastnode = null;

			// save last item before reset
			if (TVNodes.SelectedNode != null)
				lastnode = TVNodes.SelectedNode.Tag as HNode;

			// setup combobox
			CBParent.Items.Clear();
			// "None" takes index 0, so a combobox index is always parent + 1. LoadNode and
			// CBParent_SelectedIndexChanged rely on this offset.
			CBParent.Items.Add("None");

			foreach (HNode hnode in hnodes)
				 CBParent.Items.Add(hnode.nodename);

			// reset treeview
			TVNodes.Nodes.Clear();

			// Slots are indexed by position in hnodes and cover indices 0 to 255.
			var tnodes = new TreeNode[256];
			for (int i = 0; i < tnodes.Length; i++)
				tnodes[i] = null;

			// add nodes
			for (int i = 0; i < hnodes.Count; i++)
				AddNode(hnodes, i, tnodes, ref recurdepth);

			TVNodes.ExpandAll();

			// restore last item
			SelectNode(lastnode);
		}

		public void SelectNode(HNode node)
		{
			var tnode = FindNode(TVNodes.Nodes, node);
			if (tnode != null)
				TVNodes.SelectedNode = tnode;
		}

		/// <summary>
		/// Depth-first search comparing each Tag to node by reference. Returns the first match, or
		/// null when no tree node holds it.
		/// </summary>
		TreeNode FindNode(TreeNodeCollection tnodes, HNode node)
		{
			foreach (TreeNode tnode in tnodes)
			{
				if (tnode.Tag == node)
					return tnode;

				var found = FindNode(tnode.Nodes, node);
				if (found != null)
					return found;
			}
			return null;
		}

		/// <summary>
		/// n is an index into hnodes.
		/// </summary>
		public void GotoNode(int n)
		{
			SelectNode(GlobalVars.Level.hnodes[n]);
		}

		void SetCBItem(ComboBox cb, int n)
		{
			updating = true;
			cb.SelectedIndex = n;
			updating = false;
		}
		void SetEditText(TextBox ed, string s)
		{
			updating = true;
			ed.Text = s;
			updating = false;
		}

		// load all object from selected node into tbtns/type/etc.
		public void LoadNode(TreeNode node)
		{
			if (node == null)
				return;

			var hnode = node.Tag as HNode;

			lasthnode = hnode;

			// Parent -1 selects index 0 ("None"), and parent 2 selects index 3.
			SetCBItem(CBParent, hnode.parent + 1);

			// Each component gets six places and a space between. EBXYZ_TextChanged and
			// EBPYR_TextChanged parse the same layout back.
			SetEditText(EBXYZ, Utils.dstr(hnode.pos.x, 6) + " " + Utils.dstr(hnode.pos.y, 6) + " " + Utils.dstr(hnode.pos.z, 6));
			SetEditText(EBPYR,
				Utils.dstr(hnode.orient.pitch, 6) + " " +
				Utils.dstr(hnode.orient.yaw, 6) + " " +
				Utils.dstr(hnode.orient.roll, 6));
			SetEditText(EBType, hnode.ntype.ToString());

		}

		public void UpdateMeshOffsets()
		{
			// Only refreshes when the extra objects are the mesh offset vertices, so another extra
			// list is left alone. After a node is added or deleted the list is built anew.
			if (GlobalVars.NedMain.ExtraObjsName.Equals("Mesh Offset", StringComparison.InvariantCultureIgnoreCase))
				LoadMeshOffsets(GlobalVars.NedMain.ExtraObjs.Count != GlobalVars.Level.hnodes.Count);
		}

		/// <summary>
		/// With reload true the extra list is cleared and one vertex per node is added, in hnodes
		/// order. With false, the existing vertices are moved in place.
		/// </summary>
		public void LoadMeshOffsets(bool reload)
		{
			if (reload)
				GlobalVars.NedMain.ClearExtraObjs();

			GlobalVars.NedMain.ExtraObjsName = "Mesh Offset";

			for (int i = 0; i < GlobalVars.Level.hnodes.Count; i++)
			{
				var hnode = GlobalVars.Level.hnodes[i];

				Vec3 v = hnode.pos;
				// A child's stored pos is relative to its parent, so it is offset through the
				// parent chain. MoveOffset undoes this with UnOffsetByNode.
				if (hnode.parent >= 0)
					Utils.OffsetByNode(GlobalVars.Level, hnode.parent, ref v);

				if (reload)
				{
					GlobalVars.NedMain.AddExtraVertex(v, hnode.nodename);
				}
				else
				{
					// Updates in place by index. This relies on ExtraObjs having been built in
					// hnodes order by LoadMeshOffsets(true), for as many nodes as there are now.
					var ex = GlobalVars.NedMain.ExtraObjs[i] as NedMain.ExtraVertex;
					if (ex != null)
						ex.v = v;
				}
			}
		}

		private void BNSave_Click(object sender, EventArgs e)
		{
			SaveFileDialog dlg;

			dlg = new SaveFileDialog();
			dlg.Title = "Save Hierarchy";
			dlg.Filter = "3DH Files|*.3dh";
			dlg.DefaultExt = ".3dh";
			if (dlg.ShowDialog() != DialogResult.OK)
				return;

			using (FileStream fs = File.Create(dlg.FileName))
			using (StreamWriter sw = new StreamWriter(fs))
			{
				var hnodes = GlobalVars.Level.hnodes;

				// Header and node-count lines come first, then one ToString(i) line per node.
				// BNLoad_Click reads back this layout.
				sw.WriteLine("SECTION: HIERARCHYDEF");
				sw.WriteLine("HIERARCHY NODES " + hnodes.Count.ToString());

				for (int i = 0; i < hnodes.Count; i++)
					sw.WriteLine(hnodes[i].ToString(i));

			}
		}

		private void BNLoad_Click(object sender, EventArgs e)
		{
			OpenFileDialog dlg;

			dlg = new OpenFileDialog();
			dlg.Title = "Load Hierarchy";
			dlg.Filter = "3DH Files|*.3dh;*.3do";
			dlg.DefaultExt = ".3dh";
			if (dlg.ShowDialog() != DialogResult.OK)
				return;

			// Node undo records are dropped before the list is replaced.
			Undo.ClearNodesUndo();

			using (FileStream fs = File.OpenRead(dlg.FileName))
			using (var tok = new Tokenizer(fs))
			{
				var hnodes = GlobalVars.Level.hnodes;

				hnodes.Clear();

				// If the section line is missing, hnodes stays empty after the Clear above.
				if (tok.SeekToLine("SECTION: HIERARCHYDEF"))
				{

					tok.EatToken(2); // skip HIERARCHY NODES
					int nnode = tok.ReadInt();

					for (int i = 0; i < nnode; i++)
					{
						var hnode = GlobalVars.Level.New3DONode();
						hnode.FromString(tok.ReadLine());
						hnodes.Add(hnode);

						hnode.pivot = Vec3.Zero;	// clear pivots
					}
				}
			}

			Reload();
		}

		/// <summary>
		/// Callback that NedMain runs when an extra vertex is moved. continued is true for later
		/// steps of the same move, which then add to the undo record already started. Cur_EX
		/// matches a node index because the vertices were built in hnodes order.
		/// </summary>
		public void MoveOffset(object ex, bool continued)
		{
			var nedmain = GlobalVars.NedMain;

			if (!(ex is NedMain.ExtraVertex))
				return;

			if (!nedmain.IsSelValid)
				return;

			if (!continued)
				Undo.StartUndoRec("Node XYZ change");

			int n = nedmain.Cur_EX;

			Undo.SaveNodeUndo(GlobalVars.Level.hnodes[n], Undo.Change.Changed);

			var ev = ex as NedMain.ExtraVertex;
			var hnode = GlobalVars.Level.hnodes[n];
			var v = ev.v;

			if (hnode.parent >= 0)
				Utils.UnOffsetByNode(GlobalVars.Level, hnode.parent, ref v);

			hnode.pos = v;

			UpdateMeshOffsets();

			// The selection index is set again after the refresh.
			nedmain.Cur_EX = n;
		}


		private void BNEditOffsets_Click(object sender, EventArgs e)
		{
			LoadMeshOffsets(true);

			// The callback is registered before the map enters extra mode, so the first move
			// reaches MoveOffset.
			GlobalVars.NedMain.OnExtraMove = MoveOffset;
			GlobalVars.NedMain.SetMapMode(NedMain.MapMode.Extra);
			GlobalVars.NedMain.Focus();
		}

		private void EBXYZ_TextChanged(object sender, EventArgs e)
		{
			if (updating)
				return;

			if (lasthnode == null)
				return;

			// Each text change opens its own undo record. Text that ValVector rejects (null) keeps
			// the old position.
			Undo.StartUndoRec("Node XYZ change");
			Undo.SaveNodeUndo(lasthnode, Undo.Change.Changed);

			var hnode = lasthnode;

			hnode.pos = Utils.ValVector(EBXYZ.Text) ?? lasthnode.pos;

			UpdateMeshOffsets();

		}

		private void EBXYZ_Leave(object sender, EventArgs e)
		{
			// Refills the fields, so the box shows the value actually stored rather than any
			// half-typed or rejected text.
			LoadNode(TVNodes.SelectedNode);
		}

		private void EBPYR_TextChanged(object sender, EventArgs e)
		{
			if (updating)
				return;

			if (lasthnode == null)
				return;

			Undo.StartUndoRec("Node PYR change");
			Undo.SaveNodeUndo(lasthnode, Undo.Change.Changed);

			var hnode = lasthnode;

			hnode.orient = Utils.ValOrient(EBPYR.Text) ?? lasthnode.orient;

			UpdateMeshOffsets();

		}

		private void EBType_TextChanged(object sender, EventArgs e)
		{
			if (updating)
				return;

			if (lasthnode == null)
				return;

			Undo.StartUndoRec("Node change");
			Undo.SaveNodeUndo(lasthnode, Undo.Change.Changed);

			// A failed parse makes int.TryParse write 0, so non-numeric text sets the type to 0.
			int.TryParse(EBType.Text, out lasthnode.ntype);
		}

		private void TVNodes_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			// An edit that ends with no new name (Esc, or a click away) hands a null label.
			if (e.Node == null || e.Label == null)
				return;

			var hnode = e.Node.Tag as HNode;

			Undo.StartUndoRec("Node name change");
			Undo.SaveNodeUndo(hnode, Undo.Change.Changed);

			hnode.nodename = e.Label;
		}

		private void TVNodes_AfterSelect(object sender, TreeViewEventArgs e)
		{
			LoadNode(e.Node);
		}

		private void CBParent_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (updating)
				return;

			if (lasthnode == null)
				return;

			Undo.StartUndoRec("Node change");
			Undo.SaveNodeUndo(lasthnode, Undo.Change.Changed);

			// Converts the combobox index back to a parent index, so "None" gives -1. Reload then
			// rebuilds the tree.
			SetNodeParent(lasthnode, CBParent.SelectedIndex - 1);
		}

		public void SetNodeParent(HNode node, int parent)
		{
			node.parent = parent;
			Reload();
		}

		private void AddMissing_Click(object sender, EventArgs e)
		{
			Undo.StartUndoRec("Add Nodes");

			// On an empty list a "$$DUMMY" node is created first, so it sits at index 0.
			if (GlobalVars.Level.hnodes.Count == 0)
			{
				var rootnode = GlobalVars.Level.New3DONode();

				rootnode.nodename = "$$DUMMY";
				GlobalVars.Level.hnodes.Add(rootnode);
				Undo.SaveNodeUndo(rootnode, Undo.Change.Added);
			}

			for (int i = 0; i < GlobalVars.Level.layers.Count; i++)
			{
				var newnode = GlobalVars.Level.layers[i];
				bool found = false;

				for (int j = 0; j < GlobalVars.Level.hnodes.Count; j++)
				{
					if (newnode.Equals(GlobalVars.Level.hnodes[j].nodename, StringComparison.InvariantCultureIgnoreCase))
					{
						found = true;
						break;
					}
				}

				if (!found)
				{
					var hnode = GlobalVars.Level.New3DONode();

					hnode.nodename = newnode;
					// Each added layer node gets parent 0, which is the first node in the list.
					// That node is the dummy only when the list started empty.
					hnode.parent = 0;
					GlobalVars.Level.hnodes.Add(hnode);
					Undo.SaveNodeUndo(hnode, Undo.Change.Added);
				}
			}

			Reload();

		}

		private void BNAddNode_Click(object sender, EventArgs e)
		{
			Undo.StartUndoRec("Add Node");

			var newnode = GlobalVars.Level.New3DONode();

			newnode.nodename = "NewNode";
			GlobalVars.Level.hnodes.Add(newnode);
			Undo.SaveNodeUndo(newnode, Undo.Change.Added);

			Reload();

			SelectNode(newnode);

			TVNodes.Focus();
			// Opens the new node's label for renaming. The name is stored through
			// TVNodes_AfterLabelEdit.
			TVNodes.SelectedNode.BeginEdit();
		}

		private void BNDelNode_Click(object sender, EventArgs e)
		{
			Undo.ClearNodesUndo();

			int n = -1;

			for (int i = 0; i < GlobalVars.Level.hnodes.Count; i++)
			{
				if (GlobalVars.Level.hnodes[i] == lasthnode)
				{
					n = i;
					break;
				}
			}

			if (n == -1)
				return;

			for (int i = 0; i < GlobalVars.Level.hnodes.Count; i++)
			{
				var hnode = GlobalVars.Level.hnodes[i];

				// Parent indices are shifted to match the removal. Deleting n=2 turns parent 2
				// into -1 (top level) and parent 5 into 4, and leaves parent 1 as it is.
				if (hnode.parent >= n)
				{
					if (hnode.parent == n)
						hnode.parent = -1;
					else
						hnode.parent--;
				}
			}

			GlobalVars.Level.hnodes.RemoveAt(n);

			lasthnode = null;

			Reload();
		}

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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.TVNodes = new System.Windows.Forms.TreeView();
			this.BNSave = new System.Windows.Forms.Button();
			this.BNLoad = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.CBParent = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.EBPYR = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.EBType = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.EBXYZ = new System.Windows.Forms.TextBox();
			this.BNEditOffsets = new System.Windows.Forms.Button();
			this.AddMissing = new System.Windows.Forms.Button();
			this.BNAddNode = new System.Windows.Forms.Button();
			this.BNDelNode = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// TVNodes
			// 
			this.TVNodes.LabelEdit = true;
			this.TVNodes.Location = new System.Drawing.Point(12, 12);
			this.TVNodes.Name = "TVNodes";
			this.TVNodes.Size = new System.Drawing.Size(233, 304);
			this.TVNodes.TabIndex = 0;
			this.TVNodes.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.TVNodes_AfterLabelEdit);
			this.TVNodes.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.TVNodes_AfterSelect);
			// 
			// BNSave
			// 
			this.BNSave.Location = new System.Drawing.Point(24, 338);
			this.BNSave.Name = "BNSave";
			this.BNSave.Size = new System.Drawing.Size(75, 23);
			this.BNSave.TabIndex = 1;
			this.BNSave.Text = "Save";
			this.BNSave.UseVisualStyleBackColor = true;
			this.BNSave.Click += new System.EventHandler(this.BNSave_Click);
			// 
			// BNLoad
			// 
			this.BNLoad.Location = new System.Drawing.Point(116, 338);
			this.BNLoad.Name = "BNLoad";
			this.BNLoad.Size = new System.Drawing.Size(75, 23);
			this.BNLoad.TabIndex = 2;
			this.BNLoad.Text = "Load";
			this.BNLoad.UseVisualStyleBackColor = true;
			this.BNLoad.Click += new System.EventHandler(this.BNLoad_Click);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(263, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(38, 13);
			this.label1.TabIndex = 3;
			this.label1.Text = "Parent";
			// 
			// CBParent
			// 
			this.CBParent.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.CBParent.FormattingEnabled = true;
			this.CBParent.Location = new System.Drawing.Point(265, 28);
			this.CBParent.Name = "CBParent";
			this.CBParent.Size = new System.Drawing.Size(121, 21);
			this.CBParent.TabIndex = 4;
			this.CBParent.SelectedIndexChanged += new System.EventHandler(this.CBParent_SelectedIndexChanged);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(263, 61);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(82, 13);
			this.label2.TabIndex = 5;
			this.label2.Text = "PCH,YAW,ROL";
			// 
			// EBPYR
			// 
			this.EBPYR.Location = new System.Drawing.Point(266, 77);
			this.EBPYR.Name = "EBPYR";
			this.EBPYR.Size = new System.Drawing.Size(165, 20);
			this.EBPYR.TabIndex = 6;
			this.EBPYR.TextChanged += new System.EventHandler(this.EBPYR_TextChanged);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(263, 110);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(31, 13);
			this.label3.TabIndex = 7;
			this.label3.Text = "Type";
			// 
			// EBType
			// 
			this.EBType.Location = new System.Drawing.Point(266, 126);
			this.EBType.Name = "EBType";
			this.EBType.Size = new System.Drawing.Size(120, 20);
			this.EBType.TabIndex = 8;
			this.EBType.TextChanged += new System.EventHandler(this.EBType_TextChanged);
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(263, 159);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(34, 13);
			this.label4.TabIndex = 9;
			this.label4.Text = "X,Y,Z";
			// 
			// EBXYZ
			// 
			this.EBXYZ.Location = new System.Drawing.Point(266, 175);
			this.EBXYZ.Name = "EBXYZ";
			this.EBXYZ.Size = new System.Drawing.Size(165, 20);
			this.EBXYZ.TabIndex = 10;
			this.EBXYZ.TextChanged += new System.EventHandler(this.EBXYZ_TextChanged);
			this.EBXYZ.Leave += new System.EventHandler(this.EBXYZ_Leave);
			// 
			// BNEditOffsets
			// 
			this.BNEditOffsets.Location = new System.Drawing.Point(266, 212);
			this.BNEditOffsets.Name = "BNEditOffsets";
			this.BNEditOffsets.Size = new System.Drawing.Size(121, 23);
			this.BNEditOffsets.TabIndex = 11;
			this.BNEditOffsets.Text = "Edit Mesh X,Y,Z";
			this.BNEditOffsets.UseVisualStyleBackColor = true;
			this.BNEditOffsets.Click += new System.EventHandler(this.BNEditOffsets_Click);
			// 
			// AddMissing
			// 
			this.AddMissing.Location = new System.Drawing.Point(266, 241);
			this.AddMissing.Name = "AddMissing";
			this.AddMissing.Size = new System.Drawing.Size(121, 23);
			this.AddMissing.TabIndex = 12;
			this.AddMissing.Text = "Add Missing Nodes";
			this.AddMissing.UseVisualStyleBackColor = true;
			this.AddMissing.Click += new System.EventHandler(this.AddMissing_Click);
			// 
			// BNAddNode
			// 
			this.BNAddNode.Location = new System.Drawing.Point(266, 282);
			this.BNAddNode.Name = "BNAddNode";
			this.BNAddNode.Size = new System.Drawing.Size(75, 23);
			this.BNAddNode.TabIndex = 13;
			this.BNAddNode.Text = "Add Node";
			this.BNAddNode.UseVisualStyleBackColor = true;
			this.BNAddNode.Click += new System.EventHandler(this.BNAddNode_Click);
			// 
			// BNDelNode
			// 
			this.BNDelNode.Location = new System.Drawing.Point(347, 282);
			this.BNDelNode.Name = "BNDelNode";
			this.BNDelNode.Size = new System.Drawing.Size(75, 23);
			this.BNDelNode.TabIndex = 14;
			this.BNDelNode.Text = "Delete Node";
			this.BNDelNode.UseVisualStyleBackColor = true;
			this.BNDelNode.Click += new System.EventHandler(this.BNDelNode_Click);
			// 
			// UrqForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(543, 433);
			this.Controls.Add(this.BNDelNode);
			this.Controls.Add(this.BNAddNode);
			this.Controls.Add(this.AddMissing);
			this.Controls.Add(this.BNEditOffsets);
			this.Controls.Add(this.EBXYZ);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.EBType);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.EBPYR);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.CBParent);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.BNLoad);
			this.Controls.Add(this.BNSave);
			this.Controls.Add(this.TVNodes);
			this.Name = "UrqForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "3DO Hierarchy";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
