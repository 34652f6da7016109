using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Valvilio.GUI;

namespace Valvilio.NED {
public partial class NedMain : BaseForm {
	[Flags]
	public enum ToolAxis { X = 1, Y = 2, Z = 4, Grid = 8, TX = 16 };

	public class ExtraVertex : Vertex {
		public string Name;
	}

	public class ExtraLine {
		public Vec3 v1, v2;
		public string Name;
	}

	public class ExtraPolygon : Polygon {
		public string Name;
	}

	/// <summary>True when the Cur_* indices of the current map_mode point at an existing object.</summary>
	public bool IsSelValid {
		get {
			switch (map_mode) {
			case MapMode.Sector: return ValidSC(Cur_SC);
			case MapMode.Surface: return ValidSF(Cur_SC, Cur_SF);
			case MapMode.Edge: return ValidSF(Cur_SC, Cur_SF) && Cur_ED >= 0 && Cur_ED < Level.sectors[Cur_SC].surfaces[Cur_SF].vertices.Count;
			case MapMode.Vertex: return ValidSC(Cur_SC) && Cur_VX >= 0 && Cur_VX < Level.sectors[Cur_SC].vertices.Count;
			case MapMode.Thing: return Cur_TH >= 0 && Cur_TH < Level.things.Count;
			case MapMode.Frame: return ValidFR(Cur_TH, Cur_FR);
			case MapMode.Light: return Cur_LT >= 0 && Cur_LT < Level.lights.Count;
			case MapMode.Extra: return Cur_EX >= 0 && Cur_EX < ExtraObjs.Count;
			default: return false;
			}
		}
	}

	bool ValidSC(int sc) {
		return sc >= 0 && sc < Level.sectors.Count;
	}

	bool ValidSF(int sc, int sf) {
		return ValidSC(sc) && sf >= 0 && sf < Level.sectors[sc].surfaces.Count;
	}

	/// <summary>fr -1 is the thing itself; other values must be one of its "frame" values.</summary>
	bool ValidFR(int th, int fr) {
		if (th < 0 || th >= Level.things.Count)
			return false;
		if (fr == -1)
			return true;
		JKThing thing = Level.things[th];
		return fr >= 0 && fr < thing.vals.Count && thing.vals[fr].name.Equals("frame", StringComparison.InvariantCultureIgnoreCase);
	}

	/// <summary>Wraps n into [0, count): count → 0 and -1 → count-1 (Next/PreviousObject step past the ends); -1 when count is 0.</summary>
	static int Wrap(int n, int count) {
		if (count <= 0)
			return -1;
		n %= count;
		if (n < 0)
			n += count;
		return n;
	}

	/// <summary>Clamps n into [0, count); -1 when count is 0.</summary>
	static int Clamp(int n, int count) {
		if (count <= 0)
			return -1;
		return Math.Max(0, Math.Min(n, count - 1));
	}

	/// <summary>
	/// Switches the map mode: checks its toolbar button, brings the Cur_* indices of the mode into
	/// range and loads the current object into the item editor. Called again with the same mode
	/// after objects were deleted, and by VerifySelection when the selection went out of range.
	/// </summary>
	public void SetMapMode(MapMode mode) {
		MapMode oldMode = map_mode;
		int[] old = { Cur_SC, Cur_SF, Cur_ED, Cur_VX, Cur_TH, Cur_FR, Cur_LT, Cur_EX };
		if (mode != map_mode)
			CancelMouseMode();
		map_mode = mode;

		// A valid current sector is the start for surface, edge and vertex modes.
		Cur_SC = Clamp(Cur_SC, Level.sectors.Count);
		switch (mode) {
		case MapMode.Surface:
		case MapMode.Edge:
			if (Cur_SC >= 0) {
				JKSector sec = Level.sectors[Cur_SC];
				Cur_SF = Clamp(Cur_SF, sec.surfaces.Count);
				Cur_ED = Cur_SF >= 0 ? Clamp(Cur_ED, sec.surfaces[Cur_SF].vertices.Count) : -1;
			}
			break;
		case MapMode.Vertex:
			if (Cur_SC >= 0)
				Cur_VX = Clamp(Cur_VX, Level.sectors[Cur_SC].vertices.Count);
			break;
		case MapMode.Thing:
			Cur_TH = Clamp(Cur_TH, Level.things.Count);
			break;
		case MapMode.Frame:
			Cur_TH = Clamp(Cur_TH, Level.things.Count);
			if (!ValidFR(Cur_TH, Cur_FR))
				Cur_FR = -1;
			break;
		case MapMode.Light:
			Cur_LT = Clamp(Cur_LT, Level.lights.Count);
			break;
		case MapMode.Extra:
			Cur_EX = Clamp(Cur_EX, ExtraObjs.Count);
			break;
		}

		BNSC.Checked = mode == MapMode.Sector;
		BNSF.Checked = mode == MapMode.Surface;
		BNED.Checked = mode == MapMode.Edge;
		BNVX.Checked = mode == MapMode.Vertex;
		BNTH.Checked = mode == MapMode.Thing;
		BNFR.Checked = mode == MapMode.Frame;
		BNLT.Checked = mode == MapMode.Light;
		BNEX.Checked = mode == MapMode.Extra;

		// VerifySelection calls this on every tick while there is nothing to select (a level
		// without lights in light mode); the item editor is then left alone.
		int[] now = { Cur_SC, Cur_SF, Cur_ED, Cur_VX, Cur_TH, Cur_FR, Cur_LT, Cur_EX };
		bool same = oldMode == mode;
		for (int i = 0; i < old.Length && same; i++)
			same = old[i] == now[i];
		if (!same || IsSelValid)
			UpdateItemEditor();
		Invalidate();
	}

	public void SetCurSC(int sc) {
		Cur_SC = Clamp(sc, Level.sectors.Count);
		UpdateItemEditor();
	}

	public void SetCurSF(int sc, int sf) {
		Cur_SC = Clamp(sc, Level.sectors.Count);
		Cur_SF = Cur_SC >= 0 ? Wrap(sf, Level.sectors[Cur_SC].surfaces.Count) : -1;
		UpdateItemEditor();
	}

	public void SetCurED(int sc, int sf, int ed) {
		Cur_SC = Clamp(sc, Level.sectors.Count);
		Cur_SF = Cur_SC >= 0 ? Clamp(sf, Level.sectors[Cur_SC].surfaces.Count) : -1;
		Cur_ED = Cur_SF >= 0 ? Wrap(ed, Level.sectors[Cur_SC].surfaces[Cur_SF].vertices.Count) : -1;
		UpdateItemEditor();
	}

	public void SetCurVX(int sc, int vx) {
		Cur_SC = Clamp(sc, Level.sectors.Count);
		Cur_VX = Cur_SC >= 0 ? Wrap(vx, Level.sectors[Cur_SC].vertices.Count) : -1;
		UpdateItemEditor();
	}

	public void SetCurTH(int th) {
		Cur_TH = Clamp(th, Level.things.Count);
		UpdateItemEditor();
	}

	/// <summary>fr -1 selects the thing itself.</summary>
	public void SetCurFR(int th, int fr) {
		Cur_TH = Clamp(th, Level.things.Count);
		Cur_FR = ValidFR(Cur_TH, fr) ? fr : -1;
		UpdateItemEditor();
	}

	public void SetCurLT(int lt) {
		Cur_LT = Clamp(lt, Level.lights.Count);
		UpdateItemEditor();
	}

	/// <summary>
	/// Selects an extra object; for the mesh offsets of the 3DO hierarchy window the matching
	/// node is selected there too.
	/// </summary>
	public void SetCurEX(int ex) {
		Cur_EX = Wrap(ex, ExtraObjs.Count);
		UpdateItemEditor();
		if (Cur_EX >= 0 && ExtraObjsName.Equals("Mesh Offset", StringComparison.InvariantCultureIgnoreCase)) {
			foreach (Form f in Application.OpenForms) {
				UrqForm urq = f as UrqForm;
				if (urq != null && Cur_EX < Level.hnodes.Count)
					urq.GotoNode(Cur_EX);
			}
		}
		if (OnExtraSelect != null)
			OnExtraSelect();
	}

	/// <summary>
	/// Mono's ToolStripPanel keeps the height of one row, which hides the menu behind the tool
	/// bar; there the two are docked on the form itself.
	/// </summary>
	void FitLayout() {
		if (Type.GetType("Mono.Runtime") != null) {
			toolStripContainer.TopToolStripPanel.Controls.Remove(toolStrip1);
			toolStripContainer.TopToolStripPanel.Controls.Remove(mainMenu);
			toolStripContainer.TopToolStripPanelVisible = false;
			toolStrip1.Dock = DockStyle.Top;
			mainMenu.Dock = DockStyle.Top;
			Controls.Add(toolStrip1);
			Controls.Add(mainMenu);
			toolStripContainer.BringToFront();
		}
	}

	/// <summary>
	/// The controls the designer leaves without a handler: the multiselection mode menu and the
	/// status bar field that shows the mode (a click goes to the next mode).
	/// </summary>
	void WireControls() {
		miToggle.Click += (s, e) => SetMSelMode(MultiselectMode.Toggle);
		miAdd.Click += (s, e) => SetMSelMode(MultiselectMode.Add);
		miSubtract.Click += (s, e) => SetMSelMode(MultiselectMode.Subtract);
		PMsel.Click += (s, e) => SetMSelMode(NextMSelMode(msel_mode));
		if (!keyFilterAdded && Type.GetType("Mono.Runtime") != null) {
			keyFilterAdded = true;
			Application.AddMessageFilter(new KeyPreProcessFilter());
		}
	}

	static bool keyFilterAdded;

	/// <summary>
	/// Mono's Application.DoEvents, which pumps the editor's loop, dispatches key messages without
	/// the pre-processing that .NET's DoEvents gives them, so the menu shortcuts (F3, Ctrl+S, ...),
	/// PreviewKeyDown and dialog keys never act. This gives the editor's key messages that step.
	/// </summary>
	sealed class KeyPreProcessFilter : IMessageFilter {
		public bool PreFilterMessage(ref Message m) {
			if (m.Msg != 0x100 && m.Msg != 0x104) // WM_KEYDOWN, WM_SYSKEYDOWN
				return false;
			Control c = Control.FromChildHandle(m.HWnd);
			return c != null && GlobalVars.NedMain != null && c.TopLevelControl == GlobalVars.NedMain
				&& c.PreProcessControlMessage(ref m) == PreProcessControlState.MessageProcessed;
		}
	}

	/// <summary>The mode a click on the status bar field goes to: Toggle, Add, Subtract, Toggle...</summary>
	public static MultiselectMode NextMSelMode(MultiselectMode mode) {
		switch (mode) {
		case MultiselectMode.Toggle: return MultiselectMode.Add;
		case MultiselectMode.Add: return MultiselectMode.Subtract;
		default: return MultiselectMode.Toggle;
		}
	}

	/// <summary>Keeps the window on the screen (after the form was scaled to the font).</summary>
	void FitToScreen() {
		System.Drawing.Rectangle wa = Screen.FromControl(this).WorkingArea;
		System.Drawing.Rectangle b = Bounds;
		b.Width = Math.Min(b.Width, wa.Width);
		b.Height = Math.Min(b.Height, wa.Height);
		b.X = Math.Max(wa.Left, Math.Min(b.X, wa.Right - b.Width));
		b.Y = Math.Max(wa.Top, Math.Min(b.Y, wa.Bottom - b.Height));
		if (b != Bounds)
			Bounds = b;
	}

	/// <summary>Enables the autosave timer from GlobalVars.AutoSave and SaveInterval (seconds).</summary>
	public void UpdateSaveTimer() {
		SaveTimer.Enabled = false;
		if (GlobalVars.AutoSave && GlobalVars.SaveInterval > 0) {
			SaveTimer.Interval = (int)Math.Min(int.MaxValue, GlobalVars.SaveInterval * 1000L);
			SaveTimer.Enabled = true;
		}
	}

	/// <summary>
	/// Puts the camera above the level's middle, looking down, far enough out to see all of it.
	/// </summary>
	void ResetView() {
		if (renderer == null)
			return;
		Box3 bb = Box3.Expandable;
		foreach (JKSector sec in Level.sectors)
			foreach (JKVertex v in sec.vertices)
				bb.Expand(v.v);
		Vec3 center = Vec3.Zero;
		double size = 2.0;
		if (Level.sectors.Count > 0 && bb.Right >= bb.Left) {
			center = new Vec3((bb.Left + bb.Right) / 2, (bb.Back + bb.Front) / 2, (bb.Bottom + bb.Top) / 2);
			size = Math.Max(bb.Right - bb.Left, Math.Max(bb.Front - bb.Back, bb.Top - bb.Bottom));
		}
		camOrient = Orient.Zero;
		renderer.SetZ(Vec3.PosZ);
		renderer.SetX(Vec3.PosX);
		renderer.CamPos = -center;
		renderer.GridPos = Vec3.Zero;
		renderer.SetGridNormal(Vec3.PosZ);
		renderer.SetGridXNormal(Vec3.PosX);
		int px = Math.Max(1, Math.Min(renderControl1.ClientSize.Width, renderControl1.ClientSize.Height));
		// The view is vpw / ppunit * scale units wide: the level fills about two thirds of it.
		renderer.scale = Math.Max(0.001, Math.Min(1000.0, Math.Max(size, 0.5) * 1.5 * Renderer.ppunit / px));
	}

	/// <summary>Resets selections and panels after a level is made or loaded; the camera only when resetView.</summary>
	public void ResetEditor(bool resetView) {
		Cur_SC = 0; Cur_SF = 0; Cur_ED = 0; Cur_VX = 0; Cur_TH = 0; Cur_FR = -1; Cur_LT = 0; Cur_EX = -1;
		scsel.Clear(); sfsel.Clear(); edsel.Clear(); vxsel.Clear(); thsel.Clear(); frsel.Clear(); ltsel.Clear(); exsel.Clear();
		stitch_sec = null;
		stitch_surf = null;
		ClearExtraObjs();
		Undo.ClearUndoBuffer();
		Undo.ClearNodesUndo();
		_AllSectors3DOPreview = null;
		if (mouse_mode != MouseMode.Select)
			CancelMouseMode();

		Toolbar.LoadLayers();
		if (!string.IsNullOrEmpty(Level.layerVisString))
			Toolbar.SetLVis(Level.layerVisString);
		SetMSelMode(GlobalVars.DefMSelMode);
		SetThingView(GlobalVars.ThingView);
		SetMotsIndicator();
		SetLevelName();
		SyncRecents();
		cogForm1.RefreshList();
		episodeEdit1.LoadEpisode();
		foreach (Form f in Application.OpenForms) {
			UrqForm urq = f as UrqForm;
			if (urq != null)
				urq.Reload();
		}
		if (resetView)
			ResetView();
		preview3D1.ReloadLevel();
		UpdateSaveTimer();
		SetMapMode(MapMode.Sector);
		changed = false;
		Invalidate();
	}

	/// <summary>Drops the multi-selection entries that no longer exist (after an undo).</summary>
	public void VerifyMultiSelection() {
		for (int i = scsel.Count - 1; i >= 0; i--)
			if (!ValidSC(scsel.GetSC(i))) scsel.RemoveAt(i);
		for (int i = sfsel.Count - 1; i >= 0; i--) {
			int sc, sf;
			sfsel.GetSCSF(i, out sc, out sf);
			if (!ValidSF(sc, sf)) sfsel.RemoveAt(i);
		}
		for (int i = edsel.Count - 1; i >= 0; i--) {
			int sc, sf, ed;
			edsel.GetSCSFED(i, out sc, out sf, out ed);
			if (!ValidSF(sc, sf) || ed < 0 || ed >= Level.sectors[sc].surfaces[sf].vertices.Count) edsel.RemoveAt(i);
		}
		for (int i = vxsel.Count - 1; i >= 0; i--) {
			int sc, vx;
			vxsel.GetSCVX(i, out sc, out vx);
			if (!ValidSC(sc) || vx < 0 || vx >= Level.sectors[sc].vertices.Count) vxsel.RemoveAt(i);
		}
		for (int i = thsel.Count - 1; i >= 0; i--) {
			int th = thsel.GetTH(i);
			if (th < 0 || th >= Level.things.Count) thsel.RemoveAt(i);
		}
		for (int i = frsel.Count - 1; i >= 0; i--) {
			int th, fr;
			frsel.GetTHFR(i, out th, out fr);
			if (!ValidFR(th, fr)) frsel.RemoveAt(i);
		}
		for (int i = ltsel.Count - 1; i >= 0; i--) {
			int lt = ltsel.GetLT(i);
			if (lt < 0 || lt >= Level.lights.Count) ltsel.RemoveAt(i);
		}
		for (int i = exsel.Count - 1; i >= 0; i--) {
			int ex = exsel.GetTH(i);
			if (ex < 0 || ex >= ExtraObjs.Count) exsel.RemoveAt(i);
		}
	}

	/// <summary>Loads the current object into the item editor; an empty editor when there is none.</summary>
	public void EditObject() {
		if (!IsSelValid) {
			itemEdit1.ResetEdit();
			itemEdit1.Text = string.Empty;
			return;
		}
		switch (map_mode) {
		case MapMode.Sector: itemEdit1.LoadSector(Level.sectors[Cur_SC]); break;
		case MapMode.Surface: itemEdit1.LoadSurface(Level.sectors[Cur_SC].surfaces[Cur_SF]); break;
		case MapMode.Edge: itemEdit1.LoadEdge(Level.sectors[Cur_SC].surfaces[Cur_SF], Cur_ED); break;
		case MapMode.Vertex: itemEdit1.LoadVertex(Level.sectors[Cur_SC].vertices[Cur_VX]); break;
		case MapMode.Thing: itemEdit1.LoadThing(Level.things[Cur_TH]); break;
		case MapMode.Frame: itemEdit1.LoadFrame(Cur_TH, Cur_FR); break;
		case MapMode.Light: itemEdit1.LoadLight(Cur_LT); break;
		case MapMode.Extra: itemEdit1.LoadExtra(Cur_EX); break;
		}
	}

	public void FireOnExtraMove(object ex, bool continued) {
		if (OnExtraMove != null)
			OnExtraMove(ex, continued);
	}

	/// <summary>The direction of a tool axis: the world axes, or the grid's normal for Grid.</summary>
	Vec3 AxisVector(ToolAxis axis) {
		if ((axis & ToolAxis.X) != 0) return Vec3.PosX;
		if ((axis & ToolAxis.Y) != 0) return Vec3.PosY;
		if ((axis & ToolAxis.Grid) != 0 && renderer != null) return renderer.GridNormal.Unit;
		return Vec3.PosZ;
	}

	/// <summary>
	/// The points the tools act on in the current mode: the vertices of the current and the
	/// selected sectors, surfaces, edges or vertices; null in the other modes.
	/// </summary>
	List<JKVertex> SelectedVertices() {
		var set = new HashSet<JKVertex>();
		switch (map_mode) {
		case MapMode.Sector: {
				var scs = new List<int>();
				if (ValidSC(Cur_SC)) scs.Add(Cur_SC);
				for (int i = 0; i < scsel.Count; i++) scs.Add(scsel.GetSC(i));
				foreach (int sc in scs)
					if (ValidSC(sc))
						foreach (JKVertex v in Level.sectors[sc].vertices) set.Add(v);
				break;
			}
		case MapMode.Surface:
			for (int i = -1; i < sfsel.Count; i++) {
				int sc = Cur_SC, sf = Cur_SF;
				if (i >= 0) sfsel.GetSCSF(i, out sc, out sf);
				if (ValidSF(sc, sf))
					foreach (Vertex v in Level.sectors[sc].surfaces[sf].vertices) set.Add((JKVertex)v);
			}
			break;
		case MapMode.Edge:
			for (int i = -1; i < edsel.Count; i++) {
				int sc = Cur_SC, sf = Cur_SF, ed = Cur_ED;
				if (i >= 0) edsel.GetSCSFED(i, out sc, out sf, out ed);
				if (!ValidSF(sc, sf)) continue;
				JKSurface surf = Level.sectors[sc].surfaces[sf];
				if (ed < 0 || ed >= surf.vertices.Count) continue;
				set.Add((JKVertex)surf.vertices[ed]);
				set.Add((JKVertex)surf.vertices[surf.NextVX(ed)]);
			}
			break;
		case MapMode.Vertex:
			for (int i = -1; i < vxsel.Count; i++) {
				int sc = Cur_SC, vx = Cur_VX;
				if (i >= 0) vxsel.GetSCVX(i, out sc, out vx);
				if (ValidSC(sc) && vx >= 0 && vx < Level.sectors[sc].vertices.Count)
					set.Add(Level.sectors[sc].vertices[vx]);
			}
			break;
		default:
			return null;
		}
		return new List<JKVertex>(set);
	}

	/// <summary>The things of the current and selected things (thing mode) or the things of the frames (frame mode).</summary>
	List<int> SelectedThings() {
		var list = new List<int>();
		if (Cur_TH >= 0 && Cur_TH < Level.things.Count) list.Add(Cur_TH);
		for (int i = 0; i < thsel.Count; i++) {
			int th = thsel.GetTH(i);
			if (th >= 0 && th < Level.things.Count && !list.Contains(th)) list.Add(th);
		}
		return list;
	}

	List<int> SelectedLights() {
		var list = new List<int>();
		if (Cur_LT >= 0 && Cur_LT < Level.lights.Count) list.Add(Cur_LT);
		for (int i = 0; i < ltsel.Count; i++) {
			int lt = ltsel.GetLT(i);
			if (lt >= 0 && lt < Level.lights.Count && !list.Contains(lt)) list.Add(lt);
		}
		return list;
	}

	/// <summary>The (thing, value index) pairs of the current and the selected frames (fr -1: the thing).</summary>
	List<KeyValuePair<int, int>> SelectedFrames() {
		var list = new List<KeyValuePair<int, int>>();
		for (int i = -1; i < frsel.Count; i++) {
			int th = Cur_TH, fr = Cur_FR;
			if (i >= 0) frsel.GetTHFR(i, out th, out fr);
			var kv = new KeyValuePair<int, int>(th, fr);
			if (ValidFR(th, fr) && !list.Contains(kv)) list.Add(kv);
		}
		return list;
	}

	/// <summary>
	/// The middle of what the tools would act on (the centre of its box); the grid's origin when
	/// the axis is the grid's.
	/// </summary>
	Vec3 Pivot(ToolAxis axis) {
		if ((axis & ToolAxis.Grid) != 0 && renderer != null)
			return renderer.GridPos;
		Box3 bb = Box3.Expandable;
		bool any = false;
		List<JKVertex> vxs = SelectedVertices();
		if (vxs != null) {
			foreach (JKVertex v in vxs) { bb.Expand(v.v); any = true; }
		}
		else if (map_mode == MapMode.Thing) {
			foreach (int th in SelectedThings()) { bb.Expand(Level.things[th].pos); any = true; }
		}
		else if (map_mode == MapMode.Light) {
			foreach (int lt in SelectedLights()) { bb.Expand(Level.lights[lt].Pos); any = true; }
		}
		else if (map_mode == MapMode.Frame) {
			foreach (var f in SelectedFrames()) { bb.Expand(FramePos(f.Key, f.Value)); any = true; }
		}
		return any ? bb.Center : Vec3.Zero;
	}

	Vec3 FramePos(int th, int fr) {
		if (fr == -1)
			return Level.things[th].pos;
		Vec3 p; Orient o;
		Level.things[th].vals[fr].GetFrame(out p, out o);
		return p;
	}

	/// <summary>
	/// Moves the vertices by f and keeps the level whole: vertices of adjoined surfaces at the
	/// same place move with them, the surfaces are recalculated, and the textures follow the
	/// surfaces (a surface moved whole keeps its texture coordinates when keepUV, otherwise its
	/// texture is laid out again with the old directions and density from its first vertex; a
	/// surface moved in part is laid out from a vertex that stayed). mirror reverses the vertex
	/// order of the surfaces moved whole, so a mirrored sector does not turn inside out.
	/// </summary>
	void TransformVertices(List<JKVertex> vxs, Func<Vec3, Vec3> f, Func<Vec3, Vec3> dir, bool keepUV, bool mirror) {
		var moved = new HashSet<Vertex>(vxs);
		var queue = new Queue<JKVertex>(vxs);
		while (queue.Count > 0) {
			JKVertex v = queue.Dequeue();
			if (v.Sector == null) continue;
			foreach (JKSurface surf in v.Sector.surfaces) {
				if (surf.adjoin == null || !surf.vertices.Contains(v)) continue;
				foreach (Vertex w in surf.adjoin.vertices)
					if (!moved.Contains(w) && (w.v - v.v).Magnitude < MathLib.ScalarComparisonThreshold) {
						moved.Add(w);
						queue.Enqueue((JKVertex)w);
					}
			}
		}
		var secs = new HashSet<JKSector>();
		foreach (Vertex v in moved)
			if (((JKVertex)v).Sector != null) secs.Add(((JKVertex)v).Sector);

		// Texture directions before the move.
		var relay = new List<Action>();
		var flip = new List<JKSurface>();
		foreach (JKSector sec in secs) {
			Undo.SaveSecUndo(sec, Undo.Change.Changed, Undo.SectorChange.Geo);
			foreach (JKSurface surf in sec.surfaces) {
				if (surf.vertices.Count < 3) continue;
				int stay = surf.vertices.FindIndex(v => !moved.Contains(v));
				bool whole = stay == -1;
				bool any = surf.vertices.Exists(v => moved.Contains(v));
				if (!any) continue;
				if (whole && mirror) flip.Add(surf);
				if (whole && keepUV) continue;
				Vec3 un, vn;
				surf.CalcUVNormals(out un, out vn);
				if (un.Magnitude == 0) continue;
				int org = whole ? 0 : stay;
				Vertex orgv = surf.vertices[org];
				Vec2 orgtv = surf.texvertices[org].v;
				Vec3 un2 = whole ? dir(un).Unit : un, vn2 = whole ? dir(vn).Unit : vn;
				relay.Add(() => surf.ArrangeTextureBy(un2, vn2, orgv.v, orgtv));
			}
		}
		foreach (Vertex v in moved)
			v.v = f(v.v);
		foreach (JKSurface surf in flip) {
			surf.vertices.Reverse();
			surf.texvertices.Reverse();
		}
		foreach (Action a in relay)
			a();
		foreach (JKSector sec in secs) {
			foreach (JKSurface surf in sec.surfaces)
				if (surf.vertices.Count >= 3) surf.Recalc();
			SectorChanged(sec, true);
		}
	}

	/// <summary>
	/// Turns a thing's position about the pivot and its orientation by the rotation r (a Mat4
	/// without translation); frames move along when GlobalVars.MoveFrames.
	/// </summary>
	void TransformThing(JKThing thing, Vec3 pivot, Mat4 r, bool frames) {
		Undo.SaveThingUndo(thing, Undo.Change.Changed);
		thing.pos = pivot + (thing.pos - pivot).Transformed(r);
		thing.orient = TurnOrient(thing.orient, r);
		if (frames)
			for (int i = 0; i < thing.vals.Count; i++)
				if (thing.vals[i].name.Equals("frame", StringComparison.InvariantCultureIgnoreCase))
					TransformFrame(thing, i, pivot, r);
		int sc = Utils.FindSectorForThing(thing);
		thing.sec = sc == -1 ? null : Level.sectors[sc];
		ThingChanged(thing);
	}

	void TransformFrame(JKThing thing, int fr, Vec3 pivot, Mat4 r) {
		Vec3 p; Orient o;
		thing.vals[fr].GetFrame(out p, out o);
		thing.vals[fr].SetFrame(pivot + (p - pivot).Transformed(r), TurnOrient(o, r));
	}

	static Orient TurnOrient(Orient o, Mat4 r) {
		Mat4 m = o.Matrix * r;
		Vec3 x = new Vec3(m._11, m._12, m._13), y = new Vec3(m._21, m._22, m._23), z = new Vec3(m._31, m._32, m._33);
		return Utils.GetJKPYR(x.Unit, y.Unit, z.Unit);
	}

	/// <summary>
	/// Turns the current object and the selection by angle (degrees) about the axis; the pivot
	/// is the middle of the selection (the grid's origin for the grid axis).
	/// </summary>
	public void RotateObject(double angle, ToolAxis axis) {
		Vec3 n = AxisVector(axis);
		Vec3 pivot = Pivot(axis);
		Mat4 r = Mat4.RotationAroundAxis(n, MathLib.ToRad(angle));
		ApplyTransform("Rotate", pivot, r, p => pivot + (p - pivot).Transformed(r), d => d.Transformed(r), true, false);
	}

	/// <summary>Mirrors the current object and the selection across the plane through the pivot, normal to the axis.</summary>
	public void FlipObject(ToolAxis axis) {
		Vec3 n = AxisVector(axis);
		Vec3 pivot = Pivot(axis);
		Func<Vec3, Vec3> mirrorDir = d => d - n * (2 * (d * n));
		ApplyTransform("Flip", pivot, Mat4.Identity, p => pivot + mirrorDir(p - pivot), mirrorDir, true, true);
	}

	/// <summary>
	/// Scales the current object and the selection about the pivot: along the axis only when an
	/// axis bit is set, otherwise on all axes. With the TX bit the textures are scaled with the
	/// surfaces; otherwise they keep their density.
	/// </summary>
	public void ScaleObject(double factor, ToolAxis axis) {
		if (factor <= 0 || double.IsNaN(factor) || double.IsInfinity(factor)) {
			Utils.PanMessage(Utils.MessageType.Error, "The scale factor must be above 0");
			return;
		}
		bool keepUV = (axis & ToolAxis.TX) != 0;
		ToolAxis dirs = axis & (ToolAxis.X | ToolAxis.Y | ToolAxis.Z | ToolAxis.Grid);
		Vec3 pivot = Pivot(dirs);
		Func<Vec3, Vec3> scale;
		if (dirs == 0) {
			scale = d => d * factor;
		}
		else {
			Vec3 n = AxisVector(dirs);
			scale = d => d + n * ((factor - 1) * (d * n));
		}
		ApplyTransform("Scale", pivot, Mat4.Identity, p => pivot + scale(p - pivot), scale, keepUV, false);
	}

	/// <summary>
	/// Runs a transform on what the current mode selects. r turns the orientation of things and
	/// frames (the identity for flips and scales, which move their positions only).
	/// </summary>
	void ApplyTransform(string what, Vec3 pivot, Mat4 r, Func<Vec3, Vec3> f, Func<Vec3, Vec3> dir, bool keepUV, bool mirror) {
		if (!IsSelValid) {
			Utils.PanMessage(Utils.MessageType.Warning, "Nothing selected");
			return;
		}
		switch (map_mode) {
		case MapMode.Sector:
		case MapMode.Surface:
		case MapMode.Edge:
		case MapMode.Vertex:
			Undo.StartUndoRec(what + " " + map_mode.ToString().ToLowerInvariant() + "(s)");
			// Surfaces, edges and vertices are parts of sectors: a mirror turns only what moves whole.
			TransformVertices(SelectedVertices(), f, dir, keepUV, mirror && map_mode == MapMode.Sector);
			break;
		case MapMode.Thing:
			Undo.StartUndoRec(what + " thing(s)");
			foreach (int th in SelectedThings()) {
				JKThing thing = Level.things[th];
				if (r == Mat4.Identity) {
					Undo.SaveThingUndo(thing, Undo.Change.Changed);
					Vec3 d = f(thing.pos) - thing.pos;
					thing.pos += d;
					if (GlobalVars.MoveFrames)
						for (int i = 0; i < thing.vals.Count; i++)
							if (thing.vals[i].name.Equals("frame", StringComparison.InvariantCultureIgnoreCase)) {
								Vec3 p; Orient o;
								thing.vals[i].GetFrame(out p, out o);
								thing.vals[i].SetFrame(f(p), o);
							}
					int sc = Utils.FindSectorForThing(thing);
					thing.sec = sc == -1 ? null : Level.sectors[sc];
					ThingChanged(thing);
				}
				else {
					TransformThing(thing, pivot, r, GlobalVars.MoveFrames);
				}
			}
			break;
		case MapMode.Frame:
			Undo.StartUndoRec(what + " frame(s)");
			foreach (var fr in SelectedFrames()) {
				JKThing thing = Level.things[fr.Key];
				if (fr.Value == -1) {
					Undo.SaveThingUndo(thing, Undo.Change.Changed);
					thing.pos = f(thing.pos);
					if (r != Mat4.Identity)
						thing.orient = TurnOrient(thing.orient, r);
					ThingChanged(thing);
					continue;
				}
				Undo.SaveThingUndo(thing, Undo.Change.Changed);
				if (r != Mat4.Identity) {
					TransformFrame(thing, fr.Value, pivot, r);
				}
				else {
					Vec3 p; Orient o;
					thing.vals[fr.Value].GetFrame(out p, out o);
					thing.vals[fr.Value].SetFrame(f(p), o);
				}
				ThingChanged(thing);
			}
			break;
		case MapMode.Light:
			Undo.StartUndoRec(what + " light(s)");
			foreach (int lt in SelectedLights()) {
				JedLight light = Level.lights[lt];
				Undo.SaveLightUndo(light, Undo.Change.Changed);
				light.Pos = f(light.Pos);
			}
			LevelChanged(true);
			break;
		default:
			Utils.PanMessage(Utils.MessageType.Warning, what + " does not work in " + map_mode + " mode");
			return;
		}
		UpdateItemEditor();
		Invalidate();
	}

	/// <summary>Moves the current object and the selection by offset (the tools panel's Translate).</summary>
	public void TranslateObject(Vec3 offset) {
		if (map_mode != MapMode.Extra)
			TranslateSelection(offset);
		else if (Cur_EX >= 0 && Cur_EX < ExtraObjs.Count) {
			object o = ExtraObjs[Cur_EX];
			if (o is Vertex) (o as Vertex).v += offset;
			else if (o is ExtraLine) { (o as ExtraLine).v1 += offset; (o as ExtraLine).v2 += offset; }
			FireOnExtraMove(o, false);
		}
		UpdateItemEditor();
		Invalidate();
	}

	/// <summary>
	/// Makes a door thing of the current sector and the selected ones (sector mode; the project
	/// must have been saved): their surfaces (not the adjoins) become a 3DO in the project's 3do
	/// folder, centred on the current sector, a template of that name (based on _structure) is
	/// added, and a thing of it is put at the centre. The sectors stay; the door's cog is placed
	/// by the user (Placed Cogs).
	/// </summary>
	public void MakeDoor() {
		if (map_mode != MapMode.Sector || !IsSelValid) {
			MessageBox.Show("Select the door's sector(s) in sector mode");
			return;
		}
		if (string.IsNullOrEmpty(GlobalVars.ProjectDir) || AskSaveAs) {
			MessageBox.Show("Save the project first: the door's 3DO goes into its 3do folder");
			return;
		}
		string name = MakeDoorName();
		if (Utils.InputBox("Make door", "Name of the door's 3DO and template:", ref name) != DialogResult.OK)
			return;
		name = System.IO.Path.GetFileNameWithoutExtension((name ?? string.Empty).Trim()).Replace(' ', '_');
		if (name.Length == 0)
			return;
		if (Templates.IndexOfName(name) != -1) {
			MessageBox.Show("There already is a template " + name);
			return;
		}
		string dir = System.IO.Path.Combine(GlobalVars.ProjectDir, "3do");
		System.IO.Directory.CreateDirectory(dir);
		string file = System.IO.Path.Combine(dir, name + ".3do");
		Vec3 center = Utils.FindCenter(Level.sectors[Cur_SC]);
		if (Level.hnodes.Count != 0) {
			MessageBox.Show("The level has a 3DO hierarchy; a door can only be made of a level without one");
			return;
		}
		ExportModel(file, ExportModelMode.JK3do);
		JKModel model = JKModel.Load3DO(file);
		Box3 box = model != null ? model.GetBBox() : Box3.Empty;
		Templates.AddFromString(name + " _structure model3d=" + name + ".3do", "Door made in the editor", box);

		Undo.StartUndoRec("Make door");
		JKThing th = Level.NewThing();
		th.name = name;
		th.pos = center;
		th.orient = Orient.Zero;
		th.layer = Level.sectors[Cur_SC].layer;
		int n = Level.things.Count;
		Level.things.Add(th);
		Level.RenumThings();
		int sc = Utils.FindSectorForThing(th);
		th.sec = sc == -1 ? Level.sectors[Cur_SC] : Level.sectors[sc];
		Undo.SaveThingUndo(th, Undo.Change.Added);
		ThingAdded(th);
		Utils.PanMessage(Utils.MessageType.Info, "Door " + name + " made: " + file);
		SetCurTH(n);
		SetMapMode(MapMode.Thing);
	}

	string MakeDoorName() {
		string level = System.IO.Path.GetFileNameWithoutExtension(LevelFile).ToLowerInvariant().Replace(' ', '_');
		for (int i = 1; ; i++) {
			string n = level + "door" + i;
			if (Templates.IndexOfName(n) == -1 && !System.IO.File.Exists(System.IO.Path.Combine(System.IO.Path.Combine(GlobalVars.ProjectDir, "3do"), n + ".3do")))
				return n;
		}
	}
}
}
