/*
 * Shows a modal dialog for choosing a resource name and hands the result back through Choice,
 * which is the text box content. The static Pick* helpers build the dialog with a PickType and the
 * current name, show it, and write Choice back only when it closes with OK. On Load, FreshLoad
 * builds the group tree, where each node's Tag holds a string array of names. Selecting a node
 * filters that array through the mask box into ResList. Selecting a list item goes through the
 * ResListClick delegate to the nested PreviewThread, which shows a material bitmap, a text excerpt
 * or a 3D model, or plays a sound. When SetCMP has run during loading, a colormap combo is shown,
 * and it sets Cur_CMP for material and model previews. The buttons convert images to a MAT file,
 * extract GOBs into the project, or write OBJ and GOB exports.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Valvilio.GUI;

namespace Valvilio.NED
{
//=======================================================
//= ResPicker =
//=======================================================

public class ResPicker : BaseForm
{
	/// <summary>
	/// Set by SetCMP. When it is true at the end of FreshLoad, the colormap combo is filled and
	/// shown. FormClosing clears it again.
	/// </summary>
	private bool loadcmp;
	private PickType pickType;
	private string pickName;
	private string pickCmpName;
	/// <summary>
	/// Created again on every FreshLoad and disposed in FormClosing, which stops any sound it is
	/// playing.
	/// </summary>
	private PreviewThread pv;
	/// <summary>
	/// Raised while ResetGroups clears the mask, so EBMask_TextChanged does not refill the list
	/// from the old node before the new node is selected.
	/// </summary>
	private bool updatingmask;
	/// <summary>
	/// ResListClick runs on list selection and on colormap change. The Init*Preview methods save
	/// the default handler in OldResListClick and install their own, and Done*Preview restores it.
	/// </summary>
	private delegate void ResListClickEvent();
	private ResListClickEvent ResListClick;
	private ResListClickEvent OldResListClick;
	
	/// <summary>
	/// Last pitch and yaw given to P3DO_SetPCHYAW. They are kept so that a model loaded later by
	/// View3DO opens at the angles already set on the scroll bars.
	/// </summary>
	private double cPCH;
	private double cYAW;
	
	/// <summary>
	/// Raised by SetResName so that writing EBResName from code does not start the reverse lookup
	/// in EBResName_TextChanged.
	/// </summary>
	bool updatingresname;
	/// <summary>
	/// Raised by PreviewThread.ShowMAT while it changes SBMatCell, so the resulting ValueChanged
	/// does not start another preview.
	/// </summary>
	bool updatingmatscroll;

	/// <summary>
	/// OpenGL capability and clear-mask values, passed to gl.Enable/Disable and gl.Clear in Redraw.
	/// </summary>
	const uint GL_POINT_SMOOTH = 0x0B10;
	const uint GL_LINE_SMOOTH = 0x0B20;
	const uint GL_POLYGON_SMOOTH = 0x0B41;
	const uint GL_DEPTH_BUFFER_BIT = 0x0100;
	const uint GL_COLOR_BUFFER_BIT = 0x4000;

#region Statics
	/// <summary>
	/// The preview handler must be swapped in before ShowDialog, because FreshLoad runs on Load.
	/// The Done call afterwards restores the default handler and hides the 3D controls. On cancel,
	/// model keeps its value.
	/// </summary>
	public static void Pick3DO(ref string model)
	{
		var picker = new ResPicker(PickType.Model, model);
		picker.Inita3DOPreview();
		if (picker.ShowDialog() == DialogResult.OK)
			model = picker.Choice;
		picker.DoneA3DOPreview();
	}
	
	/// <summary>
	/// Templates get the template preview, which renders each template's model3d field and shows
	/// its description.
	/// </summary>
	public static void PickTemplate(ref string tpl)
	{
		var picker = new ResPicker(PickType.Template, tpl);
		picker.InitTplPreview();
		if (picker.ShowDialog() == DialogResult.OK)
			tpl = picker.Choice;
		picker.DoneTplPreview();
	}
	
	/// <summary>
	/// Colormaps, sounds, COG, AI and the other plain types keep the default _ResListClick, which
	/// previews the file by its extension.
	/// </summary>
	public static void PickCMP(ref string cmp)
	{
		var picker = new ResPicker(PickType.Colormap, cmp);
		if (picker.ShowDialog() == DialogResult.OK)
			cmp = picker.Choice;
	}
	
	public static void PickSecSound(ref string wav)
	{
		var picker = new ResPicker(PickType.SecSound, wav);
		if (picker.ShowDialog() == DialogResult.OK)
			wav = picker.Choice;
	}
	
	/// <summary>
	/// pickCmpName must be set before ShowDialog. FreshLoad's Material branch passes it to SetCMP,
	/// which preselects it in the colormap combo.
	/// </summary>
	public static void PickMAT(ref string mat, string cmp)
	{
		var picker = new ResPicker(PickType.Material, mat);
		picker.pickCmpName = cmp;
		if (picker.ShowDialog() == DialogResult.OK)
			mat = picker.Choice;
	}
	
	public static void PickCOG(ref string cog)
	{
		var picker = new ResPicker(PickType.COG, cog);
		if (picker.ShowDialog() == DialogResult.OK)
			cog = picker.Choice;
	}
	
	public static void PickAI(ref string ai)
	{
		var picker = new ResPicker(PickType.AI, ai);
		if (picker.ShowDialog() == DialogResult.OK)
			ai = picker.Choice;
	}
	
	public static void PickSND(ref string snd)
	{
		var picker = new ResPicker(PickType.SND, snd);
		if (picker.ShowDialog() == DialogResult.OK)
			snd = picker.Choice;
	}
	
	public static void PickPUP(ref string pup)
	{
		var picker = new ResPicker(PickType.PUP, pup);
		if (picker.ShowDialog() == DialogResult.OK)
			pup = picker.Choice;
	}
	
	public static void PickPAR(ref string par)
	{
		var picker = new ResPicker(PickType.PAR, par);
		if (picker.ShowDialog() == DialogResult.OK)
			par = picker.Choice;
	}
	
	public static void PickSPR(ref string spr)
	{
		var picker = new ResPicker(PickType.SPR, spr);
		if (picker.ShowDialog() == DialogResult.OK)
			spr = picker.Choice;
	}
	
	public static void PickKEY(ref string key)
	{
		var picker = new ResPicker(PickType.KEY, key);
		if (picker.ShowDialog() == DialogResult.OK)
			key = picker.Choice;
	}
	
	public static void PickLayer(ref string layer)
	{
		var picker = new ResPicker(PickType.Layer, layer);
		if (picker.ShowDialog() == DialogResult.OK)
			layer = picker.Choice;
	}
	
	/// <summary>
	/// Things share the template preview. FreshLoad lists them from the same template table, minus
	/// names starting with "_" or "+".
	/// </summary>
	public static void PickThing(ref string thing)
	{
		var picker = new ResPicker(PickType.Thing, thing);
		picker.InitTplPreview();
		if (picker.ShowDialog() == DialogResult.OK)
			thing = picker.Choice;
		picker.DoneTplPreview();
	}
	
	/// <summary>
	/// Colormap name used by material previews, 3D rendering and OBJ export. It stays empty until
	/// SetCMP is called.
	/// </summary>
	string Cur_CMP = string.Empty;
	/// <summary>
	/// Called from FreshLoad and from the combo's own change handler. Setting loadcmp here is what
	/// makes FreshLoad fill the combo.
	/// </summary>
	public void SetCMP(string cmp)
	{
		Cur_CMP = cmp;
		loadcmp = true;
	}
#endregion
	
	/// <summary>
	/// Returns the text box rather than the list selection, so a typed name that is in no group is
	/// returned unchanged.
	/// </summary>
	public string Choice
	{
		get { return EBResName.Text; }
	}
	
	/// <summary>
	/// ResListClick defaults to _ResListClick. The Init*Preview methods may replace it after
	/// construction but before the dialog is shown.
	/// </summary>
	public ResPicker(PickType _pickType, string _pickName)
	{
		ResListClick = new ResListClickEvent(_ResListClick);
		pickType = _pickType;
		pickName = _pickName;
		
		InitializeComponent();
	}
	
	void ResPicker_Load(object sender, EventArgs e)
	{
		FreshLoad();
	}
	
	/// <summary>
	/// Rebuilds the tree, the buttons and the preview object from scratch. CreateTemplate calls it
	/// again so that new or edited templates appear. Every case adds its groups first. ResetGroups
	/// then selects a node, which fills ResList, and ChangeResName finds pickName in that list or
	/// in another group.
	/// </summary>
	void FreshLoad()
	{
		
		// All four buttons start hidden. Each case below reveals only the ones it supports.
		BNImport.Visible = false;
		BNNew.Visible = false;
		BNEdit.Visible = false;
		BNExport.Visible = false;
		
		SBMatCell.Visible = false;
		
		SBYAW.Value = 0;
		SBPCH.Value = 0;
		
		// Binds the preview to the shared preview controls. It reads SBMatCell.Value each time a
		// new material is previewed.
		pv = new PreviewThread(this, BMPreview, memo, LBDetails, SBMatCell);
		
		TVGroups.Nodes.Clear();
		switch (pickType)
		{
			case PickType.Colormap:
				// Project containers open with OpenContainer, base game ones (perm true) with
				// OpenGameContainer. A null or empty container name adds no node.
				AddGobGroup(GlobalVars.ProjectGob, @"misc\cmp", false);
				AddGobGroup(GlobalVars.res2_gob, @"misc\cmp", true);
				// The project root and its misc\cmp\ subfolder. Nodes are keyed by name, so
				// repeated calls append to the same node.
				AddProjDirGroup(@"*.cmp");
				AddProjSubDirGroup(@"misc\cmp\", @"*.cmp");
				
				ResetGroups("");
				
				ChangeResName(pickName);
				
				break;
				
			case PickType.COG:
				AddGobGroup(GlobalVars.ProjectGob, @"cog", false);
				AddGobGroup(GlobalVars.sp_gob, @"cog", true);
				AddGobGroup(GlobalVars.mp1_gob, @"cog", true);
				AddGobGroup(GlobalVars.mp2_gob, @"cog", true);
				AddGobGroup(GlobalVars.mp3_gob, @"cog", true);
				AddGobGroup(GlobalVars.res2_gob, @"cog", true);
				AddProjDirGroup(@"*.cog");
				AddProjSubDirGroup(@"cog\", @"*.cog");
				// GroupFilters adds further groups to the tree from the JLH file. IsMOTS picks
				// which file is read.
				if (GlobalVars.IsMOTS)
					LoadJLH("mcogs.jlh");
				else
					LoadJLH("cogs.jlh");
				
				ResetGroups("");
				
				ChangeResName(pickName);
				
				break;
				
			case PickType.Layer:
				// A single group of the level's layer names, not files.
				TVGroups.Nodes.Add("Layers").Tag = GlobalVars.Level.layers.ToArray();
				ResetGroups("");
				ChangeResName(pickName);
				break;
				
			case PickType.Material:
				BNImport.Visible = true;
				BNExport.Visible = true;
				
				// Feeds the caller's colormap into the combo that is filled at the end of
				// FreshLoad.
				SetCMP(pickCmpName);
				AddGobGroup(GlobalVars.ProjectGob, @"mat", false);
				AddGobGroup(GlobalVars.ProjectGob, @"3do\mat", false);
				AddGobGroup(GlobalVars.res2_gob, @"mat", true);
				AddGobGroup(GlobalVars.res2_gob, @"3do\mat", true);
				AddProjDirGroup(@"*.mat");
				AddProjSubDirGroup(@"mat\", @"*.mat");
				AddProjSubDirGroup(@"3do\mat\", @"*.mat");
				if (GlobalVars.IsMOTS)
					LoadJLH("mmats.jlh");
				else
					LoadJLH("mats.jlh");
				
				ResetGroups("");
				
				ChangeResName(pickName);
				
				break;
				
			case PickType.SecSound:
				AddGobGroup(GlobalVars.ProjectGob, "sound", false);
				AddGobGroup(GlobalVars.ProjectGob, "voice", false);
				AddGobGroup(GlobalVars.res1_gob, "sound", true);
				AddGobGroup(GlobalVars.res1_gob, "voice", true);
				
				if (GlobalVars.IsMOTS)
				{
					AddGobGroup(GlobalVars.ProjectGob, "voiceuu", false);
					AddGobGroup(GlobalVars.res2_gob, "voiceuu", true);
				}
				
				// One call per accepted extension. Because nodes with the same key are appended
				// to, the "Project Directory", "sound\" and "voice\" nodes each end up holding
				// files of every extension, not one node per extension.
				foreach (string xexten in Audio.AcceptableAudioExtensions)
				{
					string exten = "*" + xexten.ToLowerInvariant();
					AddProjDirGroup(exten);
					AddProjSubDirGroup(@"sound\", exten);
					AddProjSubDirGroup(@"voice\", exten);
				}
				
				if (GlobalVars.IsMOTS)
					LoadJLH("mwavs.jlh");
				else
					LoadJLH("wavs.jlh");

				ResetGroups("");

				ChangeResName(pickName);

				break;
				
			case PickType.Thing:
			{
				// Import and New write into the project, so they appear only when a project
				// directory exists.
				BNImport.Visible = !string.IsNullOrEmpty(GlobalVars.ProjectDir);
				BNNew.Visible = !string.IsNullOrEmpty(GlobalVars.ProjectDir);
				BNEdit.Visible = true;
				BNExport.Visible = true;
				
				SetCMP(GlobalVars.Level.GetMasterCMP());

				var list  = new List<string>();
				foreach (var tpl in Templates.All)
				{
					// Names starting with "_" or "+" are kept out of the Thing list. The Template
					// case below lists all of them.
					if (tpl.Name.StartsWith("_") || tpl.Name.StartsWith("+"))
						continue;
					list.Add(tpl.Name);
				}
				TVGroups.Nodes.Add("Templates").Tag = list.ToArray();
				
				if (GlobalVars.IsMOTS)
					LoadJLH("mtpls.jlh");
				else
					LoadJLH("tpls.jlh");
				
				ResetGroups("");

				ChangeResName(pickName);
			}	break;
				
			case PickType.Template:
			{
				BNImport.Visible = !string.IsNullOrEmpty(GlobalVars.ProjectDir);
				BNNew.Visible = false;
				BNEdit.Visible = false;
				BNExport.Visible = true;
				
				SetCMP(GlobalVars.Level.GetMasterCMP());

				var list  = new List<string>();
				foreach (var tpl in Templates.All)
					list.Add(tpl.Name);
				TVGroups.Nodes.Add("Templates").Tag = list.ToArray();
				
				if (GlobalVars.IsMOTS)
					LoadJLH("mtpls.jlh");
				else
					LoadJLH("tpls.jlh");

				ResetGroups("");

				ChangeResName(pickName);
			}	break;

			case PickType.Model:
				BNExport.Visible = true;
				
				SetCMP(GlobalVars.Level.GetMasterCMP());
				AddGobGroup(GlobalVars.ProjectGob, @"3do", false);
				AddGobGroup(GlobalVars.res2_gob, @"3do", true);
				AddProjDirGroup(@"*.3do");
				AddProjSubDirGroup(@"3do\", @"*.3do");
				if (GlobalVars.IsMOTS)
					LoadJLH("m3dos.jlh");
				else
					LoadJLH("3dos.jlh");
				
				ResetGroups("");

				ChangeResName(pickName);
				break;
				
			case PickType.AI:
				AddGobGroup(GlobalVars.ProjectGob, @"misc\ai", false);
				AddGobGroup(GlobalVars.res2_gob, @"misc\ai", true);
				// The mask string holds three patterns joined by ';' and is passed to ListDirMask
				// whole.
				AddProjDirGroup(@"*.ai;*.ai0;*.ai2");
				AddProjSubDirGroup(@"misc\ai\", @"*.ai;*.ai0;*.ai2");
				
				ResetGroups("");

				ChangeResName(pickName);
				
				break;
				
			case PickType.KEY:
				AddGobGroup(GlobalVars.ProjectGob, @"3do\key", false);
				AddGobGroup(GlobalVars.res2_gob, @"3do\key", true);
				AddProjDirGroup(@"*.key");
				AddProjSubDirGroup(@"3do\key\", @"*.key");
				ResetGroups("");
				ChangeResName(pickName);
				break;

			case PickType.SND:
				AddGobGroup(GlobalVars.ProjectGob, @"misc\snd", false);
				AddGobGroup(GlobalVars.res2_gob, @"misc\snd", true);
				AddProjDirGroup(@"*.snd");
				AddProjSubDirGroup(@"misc\snd\", @"*.snd");
				
				ResetGroups("");

				ChangeResName(pickName);
				break;

			case PickType.PUP:
				AddGobGroup(GlobalVars.ProjectGob, @"misc\pup", false);
				AddGobGroup(GlobalVars.res2_gob, @"misc\pup", true);
				AddProjDirGroup(@"*.pup");
				AddProjSubDirGroup(@"misc\pup\", @"*.pup");
				
				ResetGroups("");

				ChangeResName(pickName);
				break;
				
			case PickType.SPR:
				AddGobGroup(GlobalVars.ProjectGob, @"misc\spr", false);
				AddGobGroup(GlobalVars.res2_gob, @"misc\spr", true);
				AddProjDirGroup(@"*.spr");
				AddProjSubDirGroup(@"misc\spr\", @"*.spr");
				ResetGroups("");
				ChangeResName(pickName);
				break;
				
			case PickType.PAR:
				AddGobGroup(GlobalVars.ProjectGob, @"misc\par", false);
				AddGobGroup(GlobalVars.res2_gob, @"misc\par", true);
				AddProjDirGroup(@"*.par");
				AddProjSubDirGroup(@"misc\par\", @"*.par");
				ResetGroups("");
				ChangeResName(pickName);
				break;
		}
		
		// Fills the combo from the misc\cmp folder of the base container. If Cur_CMP is not among
		// them, it is appended so it can still be selected. The change handler is then called
		// directly, so Cur_CMP is applied and the preview refreshed even if setting SelectedIndex
		// raised no event.
		if (loadcmp)
		{
			CBCMPs.Visible = true;
			
			var cmps = FileOperations.OpenGameContainer(GlobalVars.res2_gob);
			cmps.ChDir(@"misc\cmp");
			CBCMPs.Items.AddRange(cmps.ListFiles.Keys.ToArray());
			
			int idx = -1;
			for (int i = 0; i < CBCMPs.Items.Count; i++)
			{
				// Matching ignores case, so "Foo.cmp" selects "foo.cmp".
				if (Cur_CMP.Equals(CBCMPs.Items[i] as string, StringComparison.InvariantCultureIgnoreCase))
				{
					idx = i;
					break;
				}
			}
			
			if (idx == -1)
				idx = CBCMPs.Items.Add(Cur_CMP);
			
			CBCMPs.SelectedIndex = idx;
			CBCMPs_SelectedIndexChanged(CBCMPs, new EventArgs());
		}
	}
	
	void LoadJLH(string fname)
	{
		GroupFilters.InitializeFromFile(fname, TVGroups);
	}
	
	/// <summary>
	/// The node text is the container name, '&gt;' and the directory. Its Tag is the file-list keys
	/// after ChDir. Any exception while opening or listing is reported through PanMessage, and no
	/// node is added.
	/// </summary>
	public void AddGobGroup(string gob, string dir, bool perm)
	{
		if (string.IsNullOrEmpty(gob))
			return;
		
		try
		{
			ContainerFile cont;
			if (perm)
				cont = FileOperations.OpenGameContainer(gob);
			else
				cont = FileOperations.OpenContainer(gob);
			cont.ChDir(dir);
			TVGroups.Nodes.Add(FileOperations.ExtractName(gob) + ">" + dir).Tag = cont.ListFiles.Keys.ToArray();
		}
		catch (Exception ex)
		{
			Utils.PanMessage(Utils.MessageType.Error, ex.Message);
		}
	}
	
	/// <summary>
	/// The node's key and text are the subdir string itself, such as "mat\". ImportImage and
	/// TVGroups_AfterSelect compare against exactly these strings, and ImportImage joins the text
	/// onto ProjectDir to build the output path.
	/// </summary>
	public void AddProjSubDirGroup(string subdir, string mask)
	{
		if (string.IsNullOrEmpty(GlobalVars.ProjectDir))
			return;
		
		var list = new List<string>();
		TreeNode node = null;
		if (TVGroups.Nodes.ContainsKey(subdir))
		{
			node = TVGroups.Nodes[subdir];
			list.AddRange(node.Tag as string[]);
		}
		else
			node = TVGroups.Nodes.Add(subdir, subdir);
		
		list.AddRange(FileOperations.ListDirMask(Path.Combine(GlobalVars.ProjectDir, subdir), mask));
		node.Tag = list.ToArray();
	}
	
	public void AddProjDirGroup(string mask)
	{
		AddDirGroup(GlobalVars.ProjectDir, "Project Directory", mask);
	}
	
	/// <summary>
	/// Keyed by display name, so several masks for the same name merge into one node. Nothing is
	/// added when dir is null or empty.
	/// </summary>
	public void AddDirGroup(string dir, string name, string mask)
	{
		if (string.IsNullOrEmpty(dir))
			return;
		
		var list = new List<string>();
		TreeNode node = null;
		if (TVGroups.Nodes.ContainsKey(name))
		{
			node = TVGroups.Nodes[name];
			list.AddRange(node.Tag as string[]);
		}
		else
			node = TVGroups.Nodes.Add(name, name);
		
		list.AddRange(FileOperations.ListDirMask(dir, mask));
		
		node.Tag = list.ToArray();
	}
	
	/// <summary>
	/// Chooses the first node whose text equals curnode, otherwise the first node, or TopNode when
	/// the tree is empty. Every caller passes "". The mask is cleared under updatingmask, then
	/// setting SelectedNode raises AfterSelect, which refills ResList.
	/// </summary>
	public void ResetGroups(string curnode = "")
	{
		TreeNode mytop = TVGroups.Nodes.Count == 0 ? null : TVGroups.Nodes[0];
		foreach (TreeNode node in TVGroups.Nodes)
		{
			if (node.Text.Equals(curnode))
			{
				mytop = node;
				break;
			}
		}
		
		updatingmask = true;
		EBMask.Text = string.Empty;
		updatingmask = false;
		
		TVGroups.SelectedNode = mytop ?? TVGroups.TopNode;
	}
	
	/// <summary>
	/// A null array leaves the list empty. An empty mask shows every name. EndUpdate sits in
	/// finally, so the early returns still end the update.
	/// </summary>
	public void SetItemList(string[] ls)
	{
		ResList.BeginUpdate();
		ResList.Items.Clear();
		
		try
		{
			if (ls == null)
				return;
			
			string mask = EBMask.Text;
			if (string.IsNullOrEmpty(mask))
			{
				ResList.Items.AddRange(ls);
				return;
			}
	
			// A "*" is appended unless the mask already ends in a wildcard. "ab" becomes "ab*" and
			// matches "abc.cog", "*x" becomes "*x*", and "a?c*" stays as it is.
			if (mask.LastIndexOfAny(new [] { '*', '?' }) != mask.Length - 1)
				mask += "*";
			
			var wmask = new FileOperations.WildCardMask(mask);
			foreach (var s in ls)
			{
				if (wmask.Match(s))
					ResList.Items.Add(s);
			}
		}
		finally
		{
			ResList.EndUpdate();
		}
	}

	/// <summary>
	/// Filters the selected node's array again with the new mask.
	/// </summary>
	void EBMask_TextChanged(object sender, EventArgs e)
	{
		if (updatingmask)
			return;
		
		if (TVGroups.SelectedNode == null)
		{
			SetItemList(null);
			return;
		}
		
		SetItemList(TVGroups.SelectedNode.Tag as string[]);
	}

	/// <summary>
	/// Fills the list, then sets Enabled by pick type. Visibility was already set in FreshLoad, so
	/// this affects only buttons that are shown.
	/// </summary>
	void TVGroups_AfterSelect(object sender, TreeViewEventArgs e)
	{
		if (e.Node == null)
		{
			BNImport.Enabled = false;
			BNNew.Enabled = false;
			BNEdit.Enabled = false;
			BNExport.Enabled = false;
			SetItemList(null);
			return;
		}
		
		SetItemList(e.Node.Tag as string[]);
		
		switch (pickType)
		{
		case PickType.Material:
			// Material import writes into ProjectDir plus the node text, so it is allowed only on
			// the project "mat\" and "3do\mat\" nodes.
			BNImport.Enabled = e.Node.Text.Equals(@"mat\", StringComparison.InvariantCultureIgnoreCase)
															|| e.Node.Text.Equals(@"3do\mat\", StringComparison.InvariantCultureIgnoreCase);
			BNExport.Enabled = false;
			break;
			
		case PickType.Thing:
		case PickType.Template:
			BNImport.Enabled = true;
			BNExport.Enabled = true;
			BNNew.Enabled = true;
			BNEdit.Enabled = true;
			break;
			
		case PickType.Model:
			BNExport.Enabled = true;
			break;
			
		default:

			BNImport.Enabled = false;
			BNExport.Enabled = false;
			BNNew.Enabled = false;
			BNEdit.Enabled = true;
			break;
		}
	}

//=======================================================
//================= Preview Functions ===================
//=======================================================

	PreviewRenderer Render3D { get { return Panel3D.renderer; } } 

	/// <summary>
	/// Creates the renderer lazily. A failure is swallowed and leaves Render3D null, after which
	/// View3DO and Redraw do nothing.
	/// </summary>
	void InitRenderer()
	{	
		if (Render3D != null)
			return;
		
		try
		{
			Panel3D.Init();		
		}
		catch
		{
		}
	}	
	
	/// <summary>
	/// Builds a temporary thing carrying the named model with yaw 180. It replaces every thing in
	/// the renderer, frames the view on it, and applies the stored angles before redrawing.
	/// </summary>
	void View3DO(string name)
	{
		InitRenderer();
		if (Render3D == null)
			return;
		
		var thing = new JKThing(null);
		var mdl = thing.model; 
		thing.model = null; 
		thing.model = new JKModel(name); 
		thing.orient.yaw = 180; 
		
		// not sure what this was supposed to help with
		thing.model.GetBBox();
		
		// Tells the renderer to colour the model with the colormap currently picked in the combo.
		Render3D.thing_cmp = Cur_CMP;
		Render3D.SetGamma(GlobalVars.P3DGamma);
		
		Render3D.ClearThings();
		Render3D.AddThing(thing);
		Render3D.SetViewToThing(thing);
		P3DO_SetPCHYAW(cPCH, cYAW);
		Redraw();
	}
	
	/// <summary>
	/// The angles are stored even when there is no renderer yet, so the next View3DO applies them.
	/// </summary>
	void P3DO_SetPCHYAW(double pch, double yaw)
	{
		cPCH = pch;
		cYAW = yaw;
		
		if (Render3D == null)
			return;
		
		Render3D.SetPCHYAW(pch, yaw);
		Redraw();
	}
	
	/// <summary>
	/// Redraws the 3D preview inside the renderer's context. allowHardwareAA is a constant true, so
	/// smoothing is enabled and the framebuffer gets 4 samples. The framebuffer is sized to the
	/// form, while the viewport uses Panel3D's client area. It clears to the map background colour,
	/// renders, resolves with resolveOverride 0 and swaps buffers.
	/// </summary>
	public void Redraw()
	{
		if (Render3D == null)
			return;
		
		using (Render3D.Context)
		{
			bool allowHardwareAA = true;
			
			if (allowHardwareAA)
			{
				gl.Enable(GL_LINE_SMOOTH);
				gl.Enable(GL_POINT_SMOOTH);
				gl.Enable(GL_POLYGON_SMOOTH);
			}
			else
			{		
				gl.Disable(GL_LINE_SMOOTH);
				gl.Disable(GL_POINT_SMOOTH);
				gl.Disable(GL_POLYGON_SMOOTH);
			}
			
			Render3D.PushFBO(Render3D.fbo, Render3D, this.Width, this.Height, allowHardwareAA? 4 : 1);
			
			gl.Viewport(0, 0, Panel3D.ClientRectangle.Width, Panel3D.ClientRectangle.Height);	
			gl.ClearColor(GlobalVars.clMapBack);
			gl.Clear(GL_COLOR_BUFFER_BIT | GL_DEPTH_BUFFER_BIT);
			Render3D.Redraw();
			
			Render3D.PopFBO(new RendererBase.FinishFBOStruct { resolveOverride = 0 });
			
			gl.SwapBuffers(Render3D.hDC);
		}
	}
	
	
	/// <summary>
	/// Must be paired with DoneTplPreview after the dialog closes, so the saved handler is
	/// restored.
	/// </summary>
	void InitTplPreview()
	{
		LBDetails.Text = string.Empty;
		LBDetails.Visible = true;
		OldResListClick = ResListClick;
		ResListClick = new ResListClickEvent(TplListClick);
		
		Panel3D.Visible = true;
		SBPCH.Visible = true;
		SBYAW.Visible = true;
	}
	
	void DoneTplPreview()
	{
		LBDetails.Visible = false;
		ResListClick = OldResListClick;
		
		Panel3D.Visible = false;
		SBPCH.Visible = false;
		SBYAW.Visible = false;
	}

	/// <summary>
	/// The same swap as InitTplPreview, but the list handler previews the selected .3do file
	/// directly.
	/// </summary>
	void Inita3DOPreview()
	{
		LBDetails.Text = string.Empty;
		LBDetails.Visible = true;
		OldResListClick = ResListClick;
		ResListClick = new ResListClickEvent(A3DOListClick);
		
		Panel3D.Visible = true;
		SBPCH.Visible = true;
		SBYAW.Visible = true;
	}
	
	void DoneA3DOPreview()
	{
		LBDetails.Visible = false;
		ResListClick = OldResListClick;
		
		Panel3D.Visible = false;
		SBPCH.Visible = false;
		SBYAW.Visible = false;
	}
	
	/// <summary>
	/// Writes the name without starting the reverse lookup, then previews it. For a .3do file,
	/// Execute routes the preview to View3DO.
	/// </summary>
	void A3DOListClick()
	{
		int hIdx = ResList.SelectedIndex;
		if (hIdx < 0)
			return;
		
		string name = ResList.Items[hIdx] as string;
		SetResName(name);
		
		pv.StartPreview(name);
	}
	
	/// <summary>
	/// Default handler. PreviewThread picks the preview from the file's extension.
	/// </summary>
	void _ResListClick()
	{
		if (ResList.SelectedIndex < 0)
			return;
		
		SetResName(ResList.Items[ResList.SelectedIndex] as string);
		
		pv.StartPreview(EBResName.Text);
	}
	
	public void SetResName(string s)
	{
		updatingresname = true;
		EBResName.Text = s;
		updatingresname = false;
	}
	
	/// <summary>
	/// After setting the text, the lookup searches the current list, which is the first group after
	/// ResetGroups. If the name is not there, every group's Tag is scanned, ignoring case. The
	/// first group that holds it is selected, which refills ResList, and the lookup runs again. For
	/// example, a name found only in the second group is reached on the second pass of the loop. A
	/// name found in no group leaves nothing selected but keeps the text.
	/// </summary>
	public void ChangeResName(string s)
	{
		SetResName(s);
		EBResName_TextChanged(EBResName, new EventArgs());

		if (ResList.SelectedIndex == -1)
		{
			for (int i = 0; i < TVGroups.Nodes.Count; i++)
			{
				var tag = TVGroups.Nodes[i].Tag as string[];
				if (tag is null)
					continue;
				
				int ptr = -1;
				for (int j = 0; j < tag.Length; j++)
				{
					if (tag[j].Equals(s, StringComparison.InvariantCultureIgnoreCase))
					{
						ptr = j;
						break;
					}
				}
				
				if (ptr != -1)
				{
					TVGroups.SelectedNode = TVGroups.Nodes[i];
					EBResName_TextChanged(EBResName, new EventArgs());
					return;
				}
			}
		}
	}
		
	/// <summary>
	/// Shows the template's description and resource summary, and renders its model3d field if it
	/// has one. Otherwise the panel is only invalidated. A name that is not a template clears the
	/// details and shows no preview.
	/// </summary>
	void TplListClick()
	{
		int hIdx = ResList.SelectedIndex;
		if (hIdx < 0)
			return;
		
		string name = ResList.Items[hIdx] as string;
		SetResName(name);
		
		hIdx = Templates.IndexOfName(name);
		if (hIdx == -1)
		{
			LBDetails.Text = string.Empty;
			return;
		}
		
		var model3d = Templates.GetTPLField(name, "model3d");
		if (model3d != null)
			pv.StartPreview(model3d.AsString);
		else
			Panel3D.Invalidate();
		
		LBDetails.Text = Templates.All[hIdx].desc + "\n" + Templates.All[hIdx].resourceSummary;
	}
	
	void ResList_SelectedIndexChanged(object sender, EventArgs e)
	{
		if (ResListClick != null) ResListClick();
	}
	
	/// <summary>
	/// Typing a name selects the matching item, ignoring case. That selection raises
	/// SelectedIndexChanged, whose handler rewrites the text with the list's casing under
	/// updatingresname, so the two handlers do not loop.
	/// </summary>
	void EBResName_TextChanged(object sender, EventArgs e)
	{
		if (updatingresname)
			return;
		
		int ptr = -1;
		for (int i = 0; i < ResList.Items.Count; i++)
		{
			if (EBResName.Text.Equals(ResList.Items[i] as string, StringComparison.InvariantCultureIgnoreCase))
			{
				ptr = i;
				break;
			}
		}
		
		if (ptr != -1)
			ResList.SelectedIndex = ptr;
	}
	
	/// <summary>
	/// A double-click accepts the current Choice, the same as OK.
	/// </summary>
	void ResList_DoubleClick(object sender, EventArgs e)
	{
		DialogResult = DialogResult.OK;
		Close();
	}
	
	/// <summary>
	/// Applies the new colormap, then runs the list handler again so the current material or model
	/// is redrawn with it.
	/// </summary>
	void CBCMPs_SelectedIndexChanged(object sender, EventArgs e)
	{
		SetCMP(CBCMPs.SelectedItem as string);
		if (ResListClick != null) ResListClick();
	}
	
	/// <summary>
	/// Disposes the preview (stopping any playing sound), shuts down the 3D panel, and hides the
	/// combo so a later FreshLoad starts with loadcmp false.
	/// </summary>
	void ResPicker_FormClosing(object sender, FormClosingEventArgs e)
	{
		if (pv != null)
		{
			pv.Dispose();
			pv = null;
		}
		
		Panel3D.Shutdown();
		
		if (loadcmp)
		{
			CBCMPs.Visible = false;
			loadcmp = false;
		}
	}

	/// <summary>
	/// Runs on the caller's thread. StartPreview and SBChange set the state and call Execute
	/// directly. Results are shown in the controls handed to the constructor.
	/// </summary>
	private class PreviewThread : IDisposable
	{
		ResPicker rp;
		public PictureBox IM;
		public TextBox MM;
		public Label LB;
		
		public ScrollBar SBMat;
		
		bool disposed = false;
		~PreviewThread()
	   	{
	        Dispose(false);
	    }
	
	    public void Dispose()
	    {
	        Dispose(true);
	        GC.SuppressFinalize(this);
	    }
	
	    /// <summary>
	    /// Stops a playing sound. Later calls do nothing once disposed is set.
	    /// </summary>
	    protected virtual void Dispose(bool disposing)
	    {
	        if (disposed) return;
			
			if (soundchannel != null && soundchannel.IsPlaying)
			{
				soundchannel.Stop();
				soundchannel = null;
			}
			
	        disposed = true;
	    }   
		
		/// <summary>
		/// File currently previewed, a one-shot flag that Execute consumes, and the material cell
		/// to render.
		/// </summary>
		string fname = string.Empty;
		bool NewFile = false;
		int nMatCell = -1;
		
		Bitmap bm;
		string bmComment = string.Empty;
		int nCells;
		
		string ptext = string.Empty;
		
		Audio.Channel soundchannel;
		
		public PreviewThread(ResPicker _rp, PictureBox aIM, TextBox aMM, Label aLB, ScrollBar aSB)
		{
			rp = _rp;
			IM = aIM;
			MM = aMM;
			LB = aLB;
			SBMat = aSB;
		}
		
		/// <summary>
		/// Keeps the current file and re-renders the material at the cell chosen on SBMatCell.
		/// </summary>
		public void SBChange(int val)
		{
			nMatCell = val;
			NewFile = true;
			Execute();
		}
		
		/// <summary>
		/// Takes the cell index from the scroll bar's current value, so switching materials keeps
		/// the selected cell.
		/// </summary>
		public void StartPreview(string name)
		{
			fname = name;
			NewFile = true;
			nMatCell = SBMat.Value;
			Execute();
		}
		
		/// <summary>
		/// Chooses the preview by upper-cased extension. .3DO goes to the 3D panel. .MAT is
		/// rendered with Cur_CMP. The listed text types show up to 4000 bytes. Audio extensions
		/// play. Any other extension changes nothing, so the previous preview stays on screen.
		/// </summary>
		public void Execute() 
		{
			if (!NewFile)
				return;
			
			NewFile = false;
			bmComment = string.Empty;

			string ext = FileOperations.ExtractExt(fname).ToUpperInvariant();
			
			if (ext == ".3DO")
			{
				rp.View3DO(fname);
				return;
			}
			
			if (ext == ".MAT")
			{
				var cmp = PreviewRenderer.LoadColormap(rp.Cur_CMP);
				var mat = PreviewRenderer.LoadMaterial(fname);
				// The colormap is checked first. If both are missing, only the colormap is named
				// in the warning.
				if (cmp == null || mat == null)
				{
					ShowNothing();
					
					if (cmp == null)
						Utils.PanMessage(Utils.MessageType.Warning, rp.Cur_CMP + " not found");
					else
						Utils.PanMessage(Utils.MessageType.Warning, fname + " not found");
					
					return;
				}
				
				Bitmap bmmask;
				// Renders only cell nCells of the material, so multi-cell materials show one cell
				// per scroll position.
				mat.GenerateBitmap(out bm, out bmmask, cmp, nMatCell);
				
				nCells = mat.NumCels;
				if (nCells > 1)
					bmComment = ", Multiple";
				ShowMAT();
				
				return;
			}
			
			List<string> textexts = new List<string> { ".COG", ".PAR", ".SPR", ".AI", ".AI0", ".AI2", ".SND", ".PUP" };
			if (textexts.IndexOf(ext) != -1)
			{
				unsafe
				{
					byte[] buf = null;
					using (var file = FileOperations.OpenGameFile(fname))
					{
						// Asks for one byte more than will be shown, then sets the buffer's last
						// byte to 0 so the sbyte* string constructor, which reads up to the first
						// zero byte, stops inside the buffer. A 10-byte file requests 11 bytes,
						// and a 10000-byte file is cut to 4000.
						buf = file.Read(Math.Min(4000, file.Length) + 1);
					}
					
					fixed (byte* b = buf)
					{
						b[buf.Length - 1] = 0;
						ptext = new string((sbyte *)b);
					}
					ShowText();
				}
				return;
			}
			
			if (Audio.IsAcceptableExtension(ext))
			{
				using (BaseFile fdat = FileOperations.OpenGameFile(fname))
				{
					if (fdat == null)
						throw new Exception(fname + " not found");
					
					// A playing preview is stopped before the next one starts.
					if (soundchannel != null && soundchannel.IsPlaying)
						soundchannel.Stop();
					
					// The whole file is read and handed to Audio.GetSound, using the same sound
					// name for every preview.
					var asound = Audio.GetSound("NED_SOUND_PREVIEW", fdat.Read(fdat.Length), Audio.DimensionMode._2D, false);
					soundchannel = Audio.PlaySound(asound, false, -1);
				}
				// Hides the image and text while the sound plays.
				ShowNothing();
				
				return;
			}
		}

		/// <summary>
		/// The cell bar's range is 0 to nCells-1. It is shown only when bmComment is set, which
		/// happens only for materials with more than one cell. Zoom is used only when the bitmap
		/// exceeds the box, so 256x64 in a 176x169 box is zoomed while 64x64 is drawn at its own
		/// size. bm is cleared once the PictureBox holds it.
		/// </summary>
		void ShowMAT()
		{
			LB.Visible = true;
			IM.Visible = true;
			MM.Visible = false;
			rp.updatingmatscroll = true;
			SBMat.Maximum = nCells - 1;
			SBMat.Visible = !string.IsNullOrEmpty(bmComment);
			rp.updatingmatscroll = false;
			
			LB.Text = "Width " + bm.Width + " height " + bm.Height + bmComment;
			
			if (bm.Width > IM.Width
				|| bm.Height > IM.Height)
				IM.SizeMode = PictureBoxSizeMode.Zoom;
			else
				IM.SizeMode = PictureBoxSizeMode.Normal;
			
			IM.Image = bm;
			bm = null;
		}
		
		void ShowText()
		{
			IM.Visible = false;
			LB.Visible = false;
			MM.Visible = true;
			MM.Text = ptext;
			ptext = string.Empty;
		}
		
		void ShowNothing()
		{
			IM.Visible = false;
			MM.Visible = false;
			LB.Text = string.Empty;
		}
	}

	
	/// <summary>
	/// Both angle bars pass both values, so moving either one keeps the other angle.
	/// </summary>
	void SBYAW_ValueChanged(object sender, EventArgs e)
	{
		P3DO_SetPCHYAW(SBPCH.Value, SBYAW.Value);
	}

	void SBPCH_ValueChanged(object sender, EventArgs e)
	{
		P3DO_SetPCHYAW(SBPCH.Value, SBYAW.Value);
	}
	
	/// <summary>
	/// Ignores the change that ShowMAT itself makes to the bar.
	/// </summary>
	void SBMatCell_ValueChanged(object sender, EventArgs e)
	{
		if (updatingmatscroll)
			return;
		
		pv.SBChange(SBMatCell.Value);
	}
	
	void ResPicker_Shown(object sender, EventArgs e)
	{
		ResList.Focus();
	}
	
	/// <summary>
	/// Enter accepts and Escape cancels while the list has focus.
	/// </summary>
	void ResList_KeyDown(object sender, KeyEventArgs e)
	{
		if (e.KeyCode == Keys.Escape)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}
		else if (e.KeyCode == Keys.Return)
		{
			DialogResult = DialogResult.OK;
			Close();
		}
	}

	/// <summary>
	/// Converts selected images into a MAT file in the project folder named by the selected node.
	/// Files are sorted by full path, so the cells follow alphabetical order. The output takes its
	/// name from ofd.FileName, which need not be the first file after sorting. When the file is
	/// new, it is added to the node's Tag, and the list is refreshed with the current mask.
	/// </summary>
	void ImportImage()
	{
		var node = TVGroups.SelectedNode;
		if (node == null)
			return;
		
		if (!node.Text.Equals(@"mat\", StringComparison.InvariantCultureIgnoreCase)
			&& !node.Text.Equals(@"3do\mat\", StringComparison.InvariantCultureIgnoreCase))
			return;
		
		OpenFileDialog ofd = new OpenFileDialog();
		ofd.Filter = "Image Files (*.bmp;*.gif;*.jpg;*.png)|*.bmp;*.gif;*.jpg;*.png";
		ofd.Multiselect = true;
		if (ofd.ShowDialog() != DialogResult.OK)
			return;
		
		if (ofd.FileNames.Length == 0)
			return;
		
		Bitmap[] bmps;
		try
		{
			var xalt = new List<string>(ofd.FileNames);
			xalt.Sort();
			bmps = new Bitmap[xalt.Count];
			for (int i = 0; i < xalt.Count; i++)
				bmps[i] = (Bitmap)Bitmap.FromFile(xalt[i]);
		}
		catch
		{
			MessageBox.Show("Failed to load image");
			return;
		}
		
		// Every cell is locked with the first image's size, so none may be smaller.
		if (bmps.Any(b => b.Width < bmps[0].Width || b.Height < bmps[0].Height))
		{
			MessageBox.Show("Every image must be at least as large as the first");
			return;
		}
		
		ImportToMAT dlg = new ImportToMAT();
		dlg.ShowDialog();
		
		string outfile = Path.Combine(GlobalVars.ProjectDir ?? string.Empty, node.Text, Path.GetFileNameWithoutExtension(ofd.FileName) + ".mat");
		bool overwrite = File.Exists(outfile);
		if (overwrite && MessageBox.Show("File " + Path.Combine(node.Text, Path.GetFileName(outfile)) + " already exists. Overwrite?", "Warning", MessageBoxButtons.OKCancel) != DialogResult.OK)
			return;
				
		string outdir = Path.GetDirectoryName(outfile);
		if (!Directory.Exists(outdir))
			Directory.CreateDirectory(outdir);
		
		DOMAGICIMPORTBMPSHIT(bmps, outfile, true);
		
		if (!overwrite)
		{
			var xlist = new List<string>(node.Tag as string[]);
			xlist.Add(Path.GetFileName(outfile));
			node.Tag = xlist.ToArray();
		}
		
		SetItemList(node.Tag as string[]);
	}

	/// <summary>
	/// Writes a MAT file in this order: a four-byte tag, header integers, one record per cell
	/// ending with the cell index, then for each cell its width and height, four more integers and
	/// the pixel rows. BinaryWriter writes every value little-endian. hasAlpha is raised by any
	/// pixel with alpha 0 in any cell. It switches the packing from 5-6-5 to 1-5-5-5.
	/// </summary>
	public static unsafe void DOMAGICIMPORTBMPSHIT(Bitmap[] bmps, string outfile, bool flipX)
	{
		int width = bmps[0].Width;
		int height = bmps[0].Height;
		bool hasAlpha = false;
		
		// Rotate180FlipX is a vertical flip. The rows are later written from the bottom up. With
		// flipX true, output row 0 therefore comes from flipped row height-1, which is the image's
		// top row. With flipX false, the bottom row comes first.
		if (flipX)
		{
			foreach (var bmp in bmps)
				bmp.RotateFlip(RotateFlipType.Rotate180FlipX);
		}
		
		var datas = new BitmapData[bmps.Length];
		for (int i = 0; i < datas.Length; i++)
		{
			// Each bitmap stays locked at the first image's size until the file is written. The
			// locks are released only at the end.
			var data = bmps[i].LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
			datas[i] = data;
			for (int y = 0; y < height; y++)
			{
				byte* px = (byte*)data.Scan0 + (long)y * data.Stride;
				for (int x = 0; x < width; x++, px += 4)
				{
					if (px[3] == 0)
					{
						hasAlpha = true;
						break;
					}
				}
			}
		}
		
		using (var writer = new BinaryWriter(File.Create(outfile)))
		{
			writer.Write(new byte[] { (byte)'M', (byte)'A', (byte)'T', (byte)' ' });
			writer.Write(50);
			writer.Write(2);
			writer.Write(bmps.Length);
			writer.Write(bmps.Length);
			writer.Write(1);
			writer.Write(16);
			writer.Write(5);
			writer.Write(hasAlpha ? 5 : 6);
			writer.Write(5);
			// Red sits at bit 10 in the 1-5-5-5 packing, at 11 in 5-6-5.
			writer.Write(hasAlpha ? 10 : 11);
			writer.Write(5);
			writer.Write(0);
			writer.Write(3);
			writer.Write(2);
			writer.Write(3);
			// The 1-5-5-5 packing's alpha: one bit at bit 15.
			writer.Write(hasAlpha ? 1 : 0);
			writer.Write(hasAlpha ? 15 : 0);
			writer.Write(hasAlpha ? 7 : 0);
			
			for (int i = 0; i < bmps.Length; i++)
			{
				writer.Write(8);
				writer.Write(0);
				for (int j = 0; j < 4; j++)
					writer.Write(1.0f);
				writer.Write(0);
				writer.Write(0);
				writer.Write(0xBFF78482u);
				writer.Write(i);
			}
			
			for (int i = 0; i < bmps.Length; i++)
			{
				writer.Write(width);
				writer.Write(height);
				writer.Write(0);
				writer.Write(0);
				writer.Write(0);
				writer.Write(1);
				
				var data = datas[i];
				for (int y = 0; y < height; y++)
				{
					byte* px = (byte*)data.Scan0 + (long)data.Stride * (height - y - 1);
					for (int x = 0; x < width; x++, px += 4)
					{
						int b = px[0];
						int g = px[1];
						int r = px[2];
						int a = px[3];
						
						// Each channel is scaled and truncated. For r=g=b=200 in 5-6-5, red and
						// blue are 200/255*31 = 24.3, giving 24, and green is 200/255*63 = 49.4,
						// giving 49. The pixel is (24<<11)|(49<<5)|24 = 0xC638. In 1-5-5-5, any
						// nonzero alpha sets 0x8000, and alpha 0 writes 0.
						ushort pixel = 0;
						if (hasAlpha)
						{
							if (a > 0)
								pixel = (ushort)(0x8000
									| (int)(b / 255d * 31d)
									| ((int)(g / 255d * 31d) << 5)
									| ((int)(r / 255d * 31d) << 10));
						}
						else
						{
							pixel = (ushort)((int)(b / 255d * 31d)
								| ((int)(g / 255d * 63d) << 5)
								| ((int)(r / 255d * 31d) << 11));
						}
						writer.Write(pixel);
					}
				}
			}
		}
		
		for (int i = 0; i < bmps.Length; i++)
			bmps[i].UnlockBits(datas[i]);
	}

	/// <summary>
	/// Extracts each chosen GOB into the project directory, then closes with Cancel so the caller
	/// keeps its old value. The user is asked to reopen the picker to see the new templates.
	/// </summary>
	void ImportTemplate()
	{
		if (string.IsNullOrEmpty(GlobalVars.ProjectDir))
		{
			MessageBox.Show("Level not saved");
			return;
		}
		if (TVGroups.SelectedNode == null)
			return;
		
		OpenFileDialog ofd = new OpenFileDialog();
		ofd.Filter = "Resources (*.gob)|*.gob";
		ofd.Multiselect = true;
		if (ofd.ShowDialog() != DialogResult.OK)
			return;
		
		if (ofd.FileNames.Length == 0)
			return;
		
		foreach (var retfilo in ofd.FileNames)
		{
			GlobalVars.NedMain.ExtractProject(retfilo, GlobalVars.ProjectDir, false);
		}
		MessageBox.Show("Please reopen resource picker");
		DialogResult = DialogResult.Cancel;
		Close();
	}

	void BNImportImage_Click(object sender, EventArgs e)
	{
		switch (pickType)
		{
		case PickType.Material:
			ImportImage();
			break;
			
		case PickType.Thing:
		case PickType.Template:
			ImportTemplate();
			break;
			
		default:
			MessageBox.Show("Import not supported for " + pickType.ToString());
			break;
		}
	}

	/// <summary>
	/// Loads the chosen model, recalculates every face, then saves an OBJ using OBJScale, the
	/// current colormap and TGA textures.
	/// </summary>
	void ExportOBJ()
	{
		if (string.IsNullOrEmpty(Choice))
		{
			MessageBox.Show("No choice");
			return;
		}
		var o3d = new JKModel(Choice);
		if (o3d == null)
		{
			MessageBox.Show("Couldn't load model " + Choice);
			return;
		}
		foreach (var m in o3d.meshes)
		{
			foreach (JKModel.Face f in m.faces)
			{
				f.Recalc();
			}
		}
		
		SaveFileDialog savedia = new SaveFileDialog();
		savedia.Filter = "OBJ Files (*.OBJ)|*.OBJ";
		savedia.Title = "Save OBJ";
		if (savedia.ShowDialog() != DialogResult.OK)
			return;
		
		o3d.SaveToOBJ(savedia.FileName, JKModel.OBJScale, true, Cur_CMP, JKModel.OBJTextureOutput.Tga);
	}
	
	/// <summary>
	/// Collects the resources the chosen template uses, through BuildUsedListMatrix, and saves them
	/// together as a GOB.
	/// </summary>
	void ExportTemplate()
	{
		if (string.IsNullOrEmpty(Choice))
		{
			MessageBox.Show("No choice");
			return;
		}
		
		int tplIdx = Templates.IndexOfName(Choice);
		if (tplIdx == -1)
		{
			MessageBox.Show("Couldn't find template " + Choice);
			return;
		}
		
		var matrix = Templates.All[tplIdx].BuildUsedListMatrix(true);
		
		SaveFileDialog savedia = new SaveFileDialog();
		savedia.Filter = "Resources (*.gob)|*.gob";
		if (savedia.ShowDialog() != DialogResult.OK)
			return;
		
		matrix.SaveGOB(savedia.FileName);
	}

	/// <summary>
	/// Only Thing, Template and Model have an export. Any other type gets a message box.
	/// </summary>
	void BNExport_Click(object sender, EventArgs e)
	{
		switch (pickType)
		{
		case PickType.Thing:
		case PickType.Template:
			ExportTemplate();
			break;
			
		case PickType.Model:
			ExportOBJ();
			break;
			
		default:
			MessageBox.Show("Export not supported for " + pickType.ToString());
			break;
		}
	}

	/// <summary>
	/// The edit path passes the selected name to TemplateCreator. FreshLoad rebuilds the lists, and
	/// the returned name is then selected by an exact, case-sensitive match in the current list. A
	/// null or empty return leaves the selection that FreshLoad made from pickName.
	/// </summary>
	void CreateTemplate(bool editTemplate)
	{
		string curitem = editTemplate ? ResList.SelectedItem as string : null;
		
		curitem = TemplateCreator.CreateTemplate(curitem);
		
		FreshLoad();
		
		if (!string.IsNullOrEmpty(curitem))
		{
			for (int i = 0; i < ResList.Items.Count; i++)
			{
				if (curitem.Equals(ResList.Items[i] as String))
				{
					ResList.SelectedIndex = i;
					return;
				}
			}
		}
	}
	
	/// <summary>
	/// New and Edit act only for Thing. Other types get a message box.
	/// </summary>
	void BNNew_Click(object sender, EventArgs e)
	{
		switch (pickType)
		{
		case PickType.Thing:
			CreateTemplate(false);
			break;
			
		default:
			MessageBox.Show("New not supported for " + pickType.ToString());
			break;
		}		
	}
	
	void BNEdit_Click(object sender, EventArgs e)
	{
		switch (pickType)
		{
		case PickType.Thing:
			CreateTemplate(true);
			break;
			
		default:
			MessageBox.Show("New not supported for " + pickType.ToString());
			break;
		}
	}

#region Designer
	private IContainer components = null;
	private TreeView TVGroups;
	private Label LBDetails;
	private HScrollBar SBYAW;
	private VScrollBar SBPCH;
	private HScrollBar SBMatCell;
	private PictureBox BMPreview;
	private ComboBox CBCMPs;
	private TextBox EBResName;
	private ListBox ResList;
	private TextBox EBMask;
	private Label label1;
	private Button BNOK;
	private Button BNCancel;
	private ModelRenderControl Panel3D;
	private TextBox memo;
	private Button BNImport;
	private Button BNExport;
	private Button BNNew;
	private Button BNEdit;

	/// <summary>
	/// Releases designer components. The preview object and the 3D panel are shut down earlier, in
	/// FormClosing.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
			components.Dispose();
		base.Dispose(disposing);
	}

	/// <summary>
	/// Creates and wires every control. BMPreview, memo and Panel3D share one rectangle, so the
	/// preview code switches between them with Visible. SBMatCell sits on the same row as SBYAW,
	/// and the two are never made visible together.
	/// </summary>
	private void InitializeComponent()
	{
		var resources = new ComponentResourceManager(typeof(ResPicker));
		this.TVGroups = new TreeView();
		this.LBDetails = new Label();
		this.SBYAW = new HScrollBar();
		this.SBPCH = new VScrollBar();
		this.SBMatCell = new HScrollBar();
		this.BMPreview = new PictureBox();
		this.CBCMPs = new ComboBox();
		this.EBResName = new TextBox();
		this.ResList = new ListBox();
		this.EBMask = new TextBox();
		this.label1 = new Label();
		this.BNOK = new Button();
		this.BNCancel = new Button();
		this.memo = new TextBox();
		this.Panel3D = new ModelRenderControl();
		this.BNImport = new Button();
		this.BNExport = new Button();
		this.BNNew = new Button();
		this.BNEdit = new Button();
		((ISupportInitialize)this.BMPreview).BeginInit();
		this.SuspendLayout();
		// 
		// TVGroups
		// 
		this.TVGroups.Location = new Point(12, 12);
		this.TVGroups.Name = "TVGroups";
		this.TVGroups.Size = new Size(196, 194);
		this.TVGroups.TabIndex = 0;
		this.TVGroups.AfterSelect += new TreeViewEventHandler(this.TVGroups_AfterSelect);
		// 
		// LBDetails
		// 
		this.LBDetails.Location = new Point(12, 209);
		this.LBDetails.Name = "LBDetails";
		this.LBDetails.Size = new Size(196, 39);
		this.LBDetails.TabIndex = 1;
		this.LBDetails.Text = "label1";
		// 
		// SBYAW
		// 
		this.SBYAW.Location = new Point(12, 248);
		this.SBYAW.Maximum = 360;
		this.SBYAW.Name = "SBYAW";
		this.SBYAW.Size = new Size(176, 17);
		this.SBYAW.TabIndex = 3;
		this.SBYAW.Visible = false;
		this.SBYAW.ValueChanged += new EventHandler(this.SBYAW_ValueChanged);
		// 
		// SBPCH
		// 
		this.SBPCH.Location = new Point(191, 248);
		this.SBPCH.Maximum = 360;
		this.SBPCH.Name = "SBPCH";
		this.SBPCH.Size = new Size(17, 189);
		this.SBPCH.TabIndex = 5;
		this.SBPCH.Visible = false;
		this.SBPCH.ValueChanged += new EventHandler(this.SBPCH_ValueChanged);
		// 
		// SBMatCell
		// 
		this.SBMatCell.LargeChange = 1;
		this.SBMatCell.Location = new Point(32, 248);
		this.SBMatCell.Name = "SBMatCell";
		this.SBMatCell.Size = new Size(136, 17);
		this.SBMatCell.TabIndex = 6;
		this.SBMatCell.Visible = false;
		this.SBMatCell.ValueChanged += new EventHandler(this.SBMatCell_ValueChanged);
		// 
		// BMPreview
		// 
		this.BMPreview.BackColor = Color.Transparent;
		this.BMPreview.Location = new Point(12, 268);
		this.BMPreview.Name = "BMPreview";
		this.BMPreview.Size = new Size(176, 169);
		this.BMPreview.SizeMode = PictureBoxSizeMode.Zoom;
		this.BMPreview.TabIndex = 7;
		this.BMPreview.TabStop = false;
		this.BMPreview.Visible = false;
		// 
		// CBCMPs
		// 
		this.CBCMPs.DropDownStyle = ComboBoxStyle.DropDownList;
		this.CBCMPs.FormattingEnabled = true;
		this.CBCMPs.Location = new Point(12, 443);
		this.CBCMPs.Name = "CBCMPs";
		this.CBCMPs.Size = new Size(196, 21);
		this.CBCMPs.TabIndex = 8;
		this.CBCMPs.Visible = false;
		this.CBCMPs.SelectedIndexChanged += new EventHandler(this.CBCMPs_SelectedIndexChanged);
		// 
		// EBResName
		// 
		this.EBResName.Location = new Point(214, 443);
		this.EBResName.Name = "EBResName";
		this.EBResName.Size = new Size(231, 20);
		this.EBResName.TabIndex = 9;
		this.EBResName.TextChanged += new EventHandler(this.EBResName_TextChanged);
		// 
		// ResList
		// 
		this.ResList.FormattingEnabled = true;
		this.ResList.Location = new Point(214, 12);
		this.ResList.MultiColumn = true;
		this.ResList.Name = "ResList";
		this.ResList.Size = new Size(423, 368);
		this.ResList.TabIndex = 10;
		this.ResList.SelectedIndexChanged += new EventHandler(this.ResList_SelectedIndexChanged);
		this.ResList.DoubleClick += new EventHandler(this.ResList_DoubleClick);
		this.ResList.KeyDown += new KeyEventHandler(this.ResList_KeyDown);
		// 
		// EBMask
		// 
		this.EBMask.Location = new Point(253, 417);
		this.EBMask.Name = "EBMask";
		this.EBMask.Size = new Size(132, 20);
		this.EBMask.TabIndex = 11;
		this.EBMask.TextChanged += new EventHandler(this.EBMask_TextChanged);
		// 
		// label1
		// 
		this.label1.AutoSize = true;
		this.label1.Location = new Point(211, 420);
		this.label1.Name = "label1";
		this.label1.Size = new Size(36, 13);
		this.label1.TabIndex = 12;
		this.label1.Text = "Mask:";
		// 
		// BNOK
		// 
		this.BNOK.DialogResult = DialogResult.OK;
		this.BNOK.Location = new Point(481, 441);
		this.BNOK.Name = "BNOK";
		this.BNOK.Size = new Size(75, 23);
		this.BNOK.TabIndex = 13;
		this.BNOK.Text = "OK";
		this.BNOK.UseVisualStyleBackColor = true;
		// 
		// BNCancel
		// 
		this.BNCancel.DialogResult = DialogResult.Cancel;
		this.BNCancel.Location = new Point(562, 441);
		this.BNCancel.Name = "BNCancel";
		this.BNCancel.Size = new Size(75, 23);
		this.BNCancel.TabIndex = 14;
		this.BNCancel.Text = "Cancel";
		this.BNCancel.UseVisualStyleBackColor = true;
		// 
		// memo
		// 
		this.memo.Location = new Point(12, 268);
		this.memo.Multiline = true;
		this.memo.Name = "memo";
		this.memo.ScrollBars = ScrollBars.Both;
		this.memo.Size = new Size(176, 169);
		this.memo.TabIndex = 16;
		this.memo.Visible = false;
		this.memo.WordWrap = false;
		// 
		// Panel3D
		// 
		this.Panel3D.Location = new Point(12, 268);
		this.Panel3D.Name = "Panel3D";
		this.Panel3D.Size = new Size(176, 169);
		this.Panel3D.TabIndex = 15;
		this.Panel3D.Text = "modelRenderControl1";
		this.Panel3D.Visible = false;
		// 
		// BNImport
		// 
		this.BNImport.Location = new Point(481, 386);
		this.BNImport.Name = "BNImport";
		this.BNImport.Size = new Size(75, 23);
		this.BNImport.TabIndex = 17;
		this.BNImport.Text = "Import";
		this.BNImport.UseVisualStyleBackColor = true;
		this.BNImport.Visible = false;
		this.BNImport.Click += new EventHandler(this.BNImportImage_Click);
		// 
		// BNExport
		// 
		this.BNExport.Location = new Point(562, 386);
		this.BNExport.Name = "BNExport";
		this.BNExport.Size = new Size(75, 23);
		this.BNExport.TabIndex = 18;
		this.BNExport.Text = "Export";
		this.BNExport.UseVisualStyleBackColor = true;
		this.BNExport.Visible = false;
		this.BNExport.Click += new EventHandler(this.BNExport_Click);
		// 
		// BNNew
		// 
		this.BNNew.Location = new Point(319, 386);
		this.BNNew.Name = "BNNew";
		this.BNNew.Size = new Size(75, 23);
		this.BNNew.TabIndex = 19;
		this.BNNew.Text = "New";
		this.BNNew.UseVisualStyleBackColor = true;
		this.BNNew.Visible = false;
		this.BNNew.Click += new EventHandler(this.BNNew_Click);
		// 
		// BNEdit
		// 
		this.BNEdit.Location = new Point(400, 386);
		this.BNEdit.Name = "BNEdit";
		this.BNEdit.Size = new Size(75, 23);
		this.BNEdit.TabIndex = 20;
		this.BNEdit.Text = "Edit";
		this.BNEdit.UseVisualStyleBackColor = true;
		this.BNEdit.Visible = false;
		this.BNEdit.Click += new EventHandler(this.BNEdit_Click);
		// 
		// ResPicker
		// 
		this.AutoScaleDimensions = new SizeF(6F, 13F);
		this.AutoScaleMode = AutoScaleMode.Font;
		this.ClientSize = new Size(651, 471);
		this.Controls.Add(this.BNEdit);
		this.Controls.Add(this.BNNew);
		this.Controls.Add(this.BNExport);
		this.Controls.Add(this.BNImport);
		this.Controls.Add(this.memo);
		this.Controls.Add(this.Panel3D);
		this.Controls.Add(this.BNCancel);
		this.Controls.Add(this.BNOK);
		this.Controls.Add(this.label1);
		this.Controls.Add(this.EBMask);
		this.Controls.Add(this.ResList);
		this.Controls.Add(this.EBResName);
		this.Controls.Add(this.CBCMPs);
		this.Controls.Add(this.BMPreview);
		this.Controls.Add(this.SBMatCell);
		this.Controls.Add(this.SBPCH);
		this.Controls.Add(this.SBYAW);
		this.Controls.Add(this.LBDetails);
		this.Controls.Add(this.TVGroups);
		this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
		this.Icon = Valvilio.Properties.Resources.valvilio;
		this.Name = "ResPicker";
		this.Text = "Resource Picker";
		this.FormClosing += new FormClosingEventHandler(this.ResPicker_FormClosing);
		this.Load += new EventHandler(this.ResPicker_Load);
		this.Shown += new EventHandler(this.ResPicker_Shown);
		((ISupportInitialize)this.BMPreview).EndInit();
		this.ResumeLayout(false);
		this.PerformLayout();
	}
#endregion

	/// <summary>
	/// Selects which groups FreshLoad builds, and which preview and buttons the dialog offers.
	/// </summary>
	public enum PickType
	{
		Thing,
		Material,
		Colormap,
		COG,
		SecSound,
		Layer,
		Template,
		Model,
		AI,
		SND,
		PUP,
		SPR,
		KEY,
		PAR
	}
}
}
