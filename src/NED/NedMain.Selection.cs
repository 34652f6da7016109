/*
 * Handles the level editor's main window: what the user picks with the mouse, how picks build up
 * per-mode multiselections, and how levels are opened, imported and autosaved. A mouse click goes
 * OnMouseDown/OnMouseUp → DoMouseDown/DoMouseUp, which branch on mouse_mode. In Select mode,
 * Do_SelectAt asks the renderer to hit-test every visible object of the current map_mode, each
 * under a packed integer id, and then decodes the id to set the current object. Do_MultiSelect
 * then feeds that current object into the matching selection list under msel_mode. Edits report
 * back through SectorAdded/ThingChanged and related calls, which refresh the 3D preview and set
 * the changed and lightsDirty flags that saving and lighting rely on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Valvilio.GUI;

namespace Valvilio.NED {
public partial class NedMain : BaseForm {
#region Attributes
	/// <summary>
	/// Each mode picks its own kind of object in Do_SelectAt and owns its own selection list; Extra
	/// has picking but no multiselection list, and None has neither.
	/// </summary>
	public enum MapMode { None, Sector, Surface, Edge, Vertex, Thing, Frame, Light, Extra };
	public enum MultiselectMode { Add, Subtract, Toggle };
	public enum MouseMode { Select, CreateSector, RectSelect, Drag, Cleave, TranslateCam, RotateCam, TranslateGrid, RotateGrid };
#endregion
#region Controls
	/// <summary>
	/// Any value outside the three known modes returns before anything changes, so the menu, the
	/// status panel and msel_mode always stay in step.
	/// </summary>
	public void SetMSelMode(MultiselectMode mode) {
		string str;
		switch (mode) {
		case MultiselectMode.Toggle: str = "Toggle"; miToggle.Checked = true; PMsel.Text = "*"; break;
		case MultiselectMode.Add: str = "Add"; miAdd.Checked = true; PMsel.Text = "+"; break;
		case MultiselectMode.Subtract: str = "Subtract"; miSubtract.Checked = true; PMsel.Text = "-"; break;
		default: return;
		}
		// The three checks are set again from mode so that the item checked before this call is
		// cleared and only one stays checked.
		miToggle.Checked = mode == MultiselectMode.Toggle;
		miAdd.Checked = mode == MultiselectMode.Add;
		miSubtract.Checked = mode == MultiselectMode.Subtract;
		msel_mode = mode;
		PMsel.ToolTipText = "Current multiselction mode is " + str + " Click to change";
	}

	public void SetHideLights(bool hide) {
		LightsHidden = hide;
		// The menu caption names the action the next click will take, so it reads Show while
		// lights are hidden.
		if (LightsHidden) HideLights.Text = "Show &Lights";
		else HideLights.Text = "Hide &Lights";
		Invalidate();
	}

	public void SetHideThings(bool hide) {
		ThingsHidden = hide;
		if (ThingsHidden) HideThings.Text = "Show &Things";
		else HideThings.Text = "Hide &Things";
		Invalidate();
	}

	public void SetShowWeirdAdjoins(bool show)
	{
		ShowWeirdAdjoins = show;
		showWeirdAdjoinsIn3DPreviewToolStripMenuItem.Checked = ShowWeirdAdjoins;
		// Only the 3D preview reads ShowWeirdAdjoins here, so it alone is redrawn, and only if it
		// exists.
		if (GlobalVars.Preview3D != null)
			GlobalVars.Preview3D.Redraw();
	}

#endregion
#region Load/Save
	public void LoadPlugins() {
		Log.Error("LoadPlugins not implemented");
	}

	/// <summary>
	/// Chooses one template source: in a GOB project, the level JKL's own templates section;
	/// otherwise the stock mots.tpl or master.tpl, chosen by GlobalVars.IsMOTS.
	/// </summary>
	public void LoadTemplates() {
		// First, attempt to get templates from the JKL, but only in a GOB project
		if (!string.IsNullOrEmpty(GlobalVars.ProjectGob)) {
			using (BaseFile bf = FileOperations.OpenGameFile(LevelFileJKL)) {
				Tokenizer tok = new Tokenizer(new MemoryStream(bf.Read(bf.Length)));

				// Templates is cleared only once the section is found, so a JKL with no templates
				// section leaves the current list in place.
				if (tok.SeekToLine("section: templates")) {
					// The two tokens after the header are skipped, and the next integer is the
					// number of templates that ParseTemplates reads.
					tok.EatToken(2);
					int num = tok.ReadInt();
					Templates.Clear();
					IEnumerable<Template> teml = JK.ParseTemplates(tok, num);
					foreach (Template t in teml)
						Templates.All.Add(JKTemplate.FromValvilioTemplate(t));
				}
			}
		}
		else {
			// Otherwise just use the "standard" templates file
			Templates.LoadFromFile(GlobalVars.IsMOTS ? "mots.tpl" : "master.tpl");
		}
	}
#endregion

	public string ShortJKLName {
		// Takes the name ExtractName gives for LevelFile and swaps its extension for .jkl, so a
		// level opened as foo.jed yields foo.jkl.
		get { return FileOperations.ChangeFileExt(FileOperations.ExtractName(LevelFile), ".jkl"); }
	}

#region Source View Menu
	public enum ThingView { Dots, Boxes, Wireframes };
	/// <summary>
	/// Stores the view globally before the checks and the model load, because UpdateThingData reads
	/// GlobalVars.ThingView to decide what to do.
	/// </summary>
	public void SetThingView(ThingView how) {
		GlobalVars.ThingView = how;
		switch (how) {
		case ThingView.Dots: Dots.Checked = true; Boxes.Checked = false; Wireframes.Checked = false; break;
		case ThingView.Boxes: Dots.Checked = false; Boxes.Checked = true; Wireframes.Checked = false; break;
		case ThingView.Wireframes:
			Dots.Checked = false; Boxes.Checked = false; Wireframes.Checked = true;
			// Switching to wireframes loads a model for every thing in the level, one progress
			// step per thing, which can take a while on large levels.
			ProgressDialog.Reset(Level.things.Count, 0);
			ProgressDialog.Message("Loading 3DOs...");
			foreach (JKThing th in Level.things) {
				UpdateThingData(th);
				ProgressDialog.Step();
			}
			ProgressDialog.Cleanup();
			break;
		}
		Invalidate();
	}

	/// <summary>
	/// Outside wireframe view, the thing's box comes from its template, or Box3.Empty when the name
	/// matches no template. The model then loads only while the 3D preview is visible and showing
	/// things. In wireframe view the template box is skipped and the model is always loaded with
	/// force, so the model's own box replaces it.
	/// </summary>
	public void UpdateThingData(JKThing thing) {
		if (GlobalVars.ThingView != ThingView.Wireframes) {
		// Update the bounding box to what the template thinks
		int t = Templates.IndexOfName(thing.name);
		if (t == -1) thing.box = Box3.Empty;
		else thing.box = Templates.Get(t).box;

		if (!GlobalVars.Preview3D.Visible || !GlobalVars.P3DThings)
			return;
		}
		LoadThing3DO(thing, true);
	}

	/* Loads the specified thing's 3d model if there isn't one already.
	 */
	public void LoadThing3DO(JKThing thing, bool force) {
		// With force false, an already loaded model is kept; with force true it is always
		// reloaded.
		if (!force && thing.model != null)
			return;

		// A thing whose name matches no template, or whose template has no model3d field, ends up
		// with a null model and keeps its current box.
		int t = Templates.IndexOfName(thing.name);
		if (t == -1) {
			thing.model = null; return;
		}
		TemplateValue tpl = Templates.GetTPLField(thing.name, "model3d");
		if (tpl == null) {
			thing.model = null; return;
		}

		thing.model = JKModel.Load3DO(tpl.AsString);
		// The bounding box follows the model only when the load returned one; a failed load leaves
		// the earlier box alone.
		if (thing.model != null)
			thing.box = thing.model.GetBBox();
	}

#endregion




#region Button Events
	public MapSettings Toolbar { get { return mapSettings1; } }

	void NedMain_FormClosing(object sender, FormClosingEventArgs e) {
		// The close is cancelled when AskSave returns false; everything below runs only once the
		// user has agreed to close.
		e.Cancel = !AskSave();
		if (e.Cancel) return;

		if (ValvilioMain.ValvilioRunning) Program.MainForm.Close();

		Audio.Channel MotsChannel = null;

		// The renderer is shut down before the flags are cleared, so rendering has stopped by the
		// time NedRunning goes false.
		renderControl1.Shutdown();

		NedRunning = false;
		disableLightCalc = true;
		// Lets subforms close from here on, as the editor is going away.
		SubForm.AllowClose = true;

		if (MotsChannel != null)
			while (MotsChannel.IsPlaying)
				System.Threading.Thread.Sleep(100);
	}

	void PNProjType_DoubleClick(object sender, EventArgs e) {
		// Flips the project type, updates the status panel, then reloads templates so the template
		// list matches the new game.
		Options.SetMOTS(!GlobalVars.IsMOTS);
		SetMotsIndicator();
		LoadTemplates();
	}

	public void SetMotsIndicator() {
		if (GlobalVars.IsMOTS) {
			PNProjType.Text = "MOTS";
			PNProjType.ToolTipText = "Current project is MOTS project (double-click to change)";
		}
		else {
			PNProjType.Text = "JK";
			PNProjType.ToolTipText = "Current project is JK project (double-click to change)";
		}
	}

	/* Auto-saves the current level in the project autosave directory */
	void SaveTimer_Tick(object sender, EventArgs e) {
		// Don't autosave if no project is open
		if (string.IsNullOrEmpty(GlobalVars.ProjectDir))
			return;

		// Only autosave JEDs
		if (!Path.GetExtension(LevelFile).Equals(".jed", StringComparison.InvariantCultureIgnoreCase))
			return;

		string dir = Path.Combine(GlobalVars.ProjectDir, "autosave");
		// CreateDirectory does nothing if the folder already exists, so this is safe to call on
		// every tick.
		Directory.CreateDirectory(dir);
		string lvlFile = Path.Combine(dir, Path.GetFileName(LevelFile));
		Level.SaveToJED(lvlFile);
		Utils.PanMessage(Utils.MessageType.Info, "Project autosaved to " + lvlFile);
	}
#endregion
#region Project handling
	/// <summary>
	/// .jkl, .jed and .lev files, in any letter case, open as a project; every other file, .goo and
	/// .gob included, goes to ImportProject.
	/// </summary>
	public void performopen(string file) {
		// open selected JKL or JED
		string[] jktypes = { ".jkl", ".jed", ".lev" };
		foreach (string ext in jktypes) {
			if (file.EndsWith(ext, StringComparison.InvariantCultureIgnoreCase)) {
				OpenProject(file, OpenMethod.Open);
				return;
			}
		}
		// special case for .goo/.gob from projgob selection
		ImportProject(file);
	}

	void nedopenmenu(object sender, EventArgs e) {
		// Stops at once if the user cancels the prompt to save the current level.
		if (!AskSave()) return;

		string file = string.Empty;

		if (!FileDialogs.Execute(
				"Most things|*.JKL;*.JED;*.GOB;*.GOO;*.lev;*.gob;*.asc;*.3do;*.3ds" +
				"|Jed files(*.JED)|*.JED" +
				"|JK Files (*goo;*.gob;*.jkl)|*.GOO;*.GOB;*.JKL" +
				"|DF Files(*.LEV;*.GOB)|*.LEV;*.GOB" +
				"|3D Studio ASC|*.asc" +
				"|JK 3DOs|*.3do;*.gob" +
				"|Autodesk 3DS|*.3ds", ref file))
			return;
		performopen(file);
	}

	private void OpenProject(string fname, OpenMethod how) {
		// ext is upper-cased, so the two checks below match any letter case; .lev and other
		// extensions load nothing here but still run the shared steps after the branches.
		string ext = FileOperations.ExtractExt(fname).ToUpper();
		ResettingEditor();

		PMsg.Text = string.Empty;
		_AllSectors3DOPreview = null;

		if (ext == ".JKL") {
			LevelFile = fname;
			// A level that lives inside a container sets AskSaveAs, so its first save asks for a
			// new path.
			AskSaveAs = Utils.IsInContainer(fname);
			// The project folder is set before the load, which finds the level's cogs there.
			SetLevelName();
			// The MOTS setting picks the template file first, so the level's own templates add to it.
			Options.SetMOTS(GlobalVars.IsMOTS);
			Level.LoadFromJKL(fname);

			NewLevel = false;
		}
		else if (ext == ".JED") {
			LevelFile = fname;
			AskSaveAs = Utils.IsInContainer(fname);
			SetLevelName();
			Level.LoadFromJED(fname);

			NewLevel = false;
		}

		// A JKL has its MOTS setting applied before loading; every other type takes it from the
		// loaded level afterwards.
		if (ext != ".JKL")
			Options.SetMOTS(Level.mots);

		Level.JKLPostLoad();

		AddRecent(fname);

		// A revert passes false to ResetEditor; a normal open passes true.
		ResetEditor(how != OpenMethod.Revert);

		Invalidate();

		// Lighting is taken as matching the level as loaded until a sector change marks it dirty
		// again.
		lightsDirty = false;
	}

	/// <summary>
	/// Builds a new untitled level from a model file. A .3do is imported as is; a .3ds import that
	/// fails resets to a new project and returns. A .3ds that succeeds is also saved and offered
	/// for export. Other extensions only show a message and leave an empty new level.
	/// </summary>
	void ImportProject(string file) {
		ResettingEditor();

		// Setup for a new level (this gets resat when a model is imported, and
		//   on a successful 3DS import (when LevelFile isn't an empty string)).
		LevelFile = "Untitled.jed";

		_AllSectors3DOPreview = null;

		bool autosave = false;
		bool autoexport = false;

		// Import the file (test for valid extension)...
		string ext = FileOperations.ExtractExt(file).ToLowerInvariant();
		if (ext == ".3do") {
			LevelFile = file;
			Import3DO(file);
		} else if (ext == ".asc") {
			MessageBox.Show("Import ASC not supported currently");
		} else if (ext == ".3ds") {
			LevelFile = file;
			if (!Import3DS(file)) {
				NewProject();
				return;
			}
			autosave = true;
			autoexport = true;
		} else {
			MessageBox.Show("Import DF files not supported currently");
		}

		PMsg.Text = string.Empty;

		NewLevel = true;
		ResetEditor(true);

		// isMots is applied to the new level before the toolbar reloads its layers.
		Level.mots = isMots;
		Toolbar.LoadLayers();

		if (autosave)
			SysSaveProject(false);

		if (autoexport) {
			// The export target is <ProjectDir>/3do/<level name>.3do; for example, an imported
			// ship.3ds is offered as 3do/ship.3do.
			string projfile = Path.Combine(Path.Combine(GlobalVars.ProjectDir, "3do"), Path.GetFileNameWithoutExtension(LevelFile) + ".3do");
			if (MessageBox.Show("Would you like to export " + projfile + " automatically?", "Autoexport model", MessageBoxButtons.OKCancel) == DialogResult.OK) {
				// ExportModel works on the sector selection, so every sector is selected for the
				// export and the selection is emptied afterwards.
				for (int i = 0; i < Level.sectors.Count; i++)
					scsel.AddSC(i);
				ExportModel(projfile, ExportModelMode.JK3do);
				scsel.Clear();
			}
		}
	}
	#endregion


#region Mouse Handling
	protected override void OnKeyDown(KeyEventArgs e) {
		DoKeyDown(e);
	}

	/// <summary>
	/// Clears the started flag of a cleave or rectangle select in progress, so the next click
	/// begins afresh, then returns to Select.
	/// </summary>
	public void CancelMouseMode() {
		switch (mouse_mode) {
		case MouseMode.Cleave:
			CleaveStarted = false;
			break;
		case MouseMode.RectSelect:
			RectSelStarted = false;
			break;
		}
		SetMouseMode(MouseMode.Select);
	}

	/// <summary>
	/// Empties only the list for the current map mode; in Extra or None mode nothing is cleared.
	/// </summary>
	public void ClearMultiSelection() {
		switch (map_mode) {
		case MapMode.Sector: scsel.Clear(); break;
		case MapMode.Surface: sfsel.Clear(); break;
		case MapMode.Edge: edsel.Clear(); break;
		case MapMode.Vertex: vxsel.Clear(); break;
		case MapMode.Thing: thsel.Clear(); break;
		case MapMode.Frame: frsel.Clear(); break;
		case MapMode.Light: ltsel.Clear(); break;
		}
	}

	/* Rotates x along y, or vice-versa depending on direction */
	void RotAxis(ref Vec3 x, ref Vec3 y, int dir) {
		// Each step turns the pair by 5 degrees: positive dir goes one way, negative the other,
		// and zero leaves both unchanged.
		if (dir > 0) RotAxisAngle(ref x, ref y, 5);
		else if (dir < 0) RotAxisAngle(ref x, ref y, -5);
	}

	/// <summary>
	/// Turns x and y together by ang degrees in the plane they span. For example, ang 90 with
	/// x=(1,0,0) and y=(0,1,0) gives c=0 and s=1, so x becomes (0,1,0) and y becomes (-1,0,0).
	/// </summary>
	void RotAxisAngle(ref Vec3 x, ref Vec3 y, double ang) {
		double c = Math.Cos(MathLib.ToRad(ang));
		double s = Math.Sin(MathLib.ToRad(ang));
		Vec3 nx = new Vec3(c * x.x + s * y.x, c * x.y + s * y.y, c * x.z + s * y.z);
		Vec3 ny = new Vec3(-s * x.x + c * y.x, -s * x.y + c * y.y, -s * x.z + c * y.z);
		// New values are built in nx and ny before either is assigned, because ny needs the old x.
		x = nx;
		y = ny;
	}

	/* Configures the renderer direction vectors to match the orient value. */
	public void SetRendFromPYR() {
		// The unit X and Z axes are each turned by pitch, then roll, then yaw as separate steps,
		// so changing that order changes the resulting camera.
		Vec3 x_dir = Vec3.PosX;
		Utils.RotateVector(ref x_dir, camOrient.pitch, 0, 0);
		Utils.RotateVector(ref x_dir, 0, camOrient.roll, 0);
		Utils.RotateVector(ref x_dir, 0, 0, camOrient.yaw);
		Vec3 z_dir = Vec3.PosZ;
		Utils.RotateVector(ref z_dir, camOrient.pitch, 0, 0);
		Utils.RotateVector(ref z_dir, 0, camOrient.roll, 0);
		Utils.RotateVector(ref z_dir, 0, 0, camOrient.yaw);
		renderer.SetZ(z_dir);
		renderer.SetX(x_dir);
	}

	protected override void OnMouseMove(MouseEventArgs e) {
		DoMouseMove(e);
	}

	protected override void OnMouseDown(MouseEventArgs e) {
		DoMouseDown(e);
	}

	protected override void OnMouseUp(MouseEventArgs e) {
		DoMouseUp(e);
	}

	/// <summary>
	/// Repeated clicks on the same point cycle through everything stacked under it instead of
	/// picking again: fore steps forward and wraps from the last hit to 0, otherwise it steps back
	/// and wraps from 0 to the last. For example, with 3 hits and csel 2, a forward click gives 0.
	/// A click at a new point sets csel to -1 and runs a fresh pick. Each mode packs its indices
	/// into one int id, and the second switch unpacks them.
	/// </summary>
	void Do_SelectAt(Vec2 pt, bool fore) {
		if (renderer == null)
			return;
		using (renderer.Context) {
			if (lastSelXY == pt && renderer.Selected.Count != 0) {
				if (fore) {
					if (csel >= renderer.Selected.Count - 1)
						csel = 0;
					else
						csel++;
				}
				else {
					if (csel == 0)
						csel = renderer.Selected.Count - 1;
					else
						csel--;
				}
			}
			else {
				csel = -1;
			}

			// Do the actual selection
			if (csel == -1) {
				// Start a picking session, and pick stuff
				renderer.BeginPick(pt);
				renderer.SetPointSize(4);
				switch (map_mode) {
				case MapMode.Sector:
					for (int si = 0; si < Level.sectors.Count; si++) {
						JKSector sec = Level.sectors[si];
						if (Toolbar.IsLayerVisible(sec.layer)) {
							// A whole sector is picked as one object, under the sector index, by
							// testing all its surfaces.
							renderer.PickPolygons(sec.surfaces, si);
						}
					}
					break;

				case MapMode.Surface:
					for (int s = 0; s < Level.sectors.Count; s++) {
						JKSector sec = Level.sectors[s];
						if (Toolbar.IsLayerVisible(sec.layer)) {
							for (int i = 0; i < sec.surfaces.Count; i++)
								renderer.PickPolygon(sec.surfaces[i], s + (i * 65536));
						}
					}
					break;

				case MapMode.Edge:
					for (int s = 0; s < Level.sectors.Count; s++) {
						JKSector sec = Level.sectors[s];
						if (Toolbar.IsLayerVisible(sec.layer)) {
							for (int f = 0; f < sec.surfaces.Count; f++) {
								JKSurface sf = sec.surfaces[f];
								for (int i = 0; i < sf.vertices.Count; i++) {
									Vec3 from = sf.vertices[i].v;
									Vec3 to = sf.vertices[sf.NextVX(i)].v;
									// Edge id is sector*65536 + edge*1024 + surface; sector 2,
									// edge 3, surface 5 gives 134149. The decode below reads this
									// back as 2, 5 and 3, which holds only while surfaces stay
									// below 1024 and edges below 64.
									renderer.PickLine(from, to, s * 65536 + i * 1024 + f);
								}
							}
						}
					}
					break;

				case MapMode.Thing:
					for (int ti = 0; ti < Level.things.Count; ti++) {
						JKThing th = Level.things[ti];
						if (Toolbar.IsLayerVisible(th.layer)) {
							renderer.PickVertex(th.pos, ti);
						}
					}
					break;

				case MapMode.Frame:
					for (int ti = 0; ti < Level.things.Count; ti++) {
						JKThing th = Level.things[ti];
						if (Toolbar.IsLayerVisible(th.layer)) {
							// The thing's own position uses the reserved frame number 65535, which
							// the decode turns into frame -1; each frame value is picked under its
							// index in vals.
							renderer.PickVertex(th.pos, ti * 65536 + 65535);
							for (int i = 0; i < th.vals.Count; i++) {
								TemplateValue val = th.vals[i];
								if (val.adjType == AdjType.Frame) {
									Vec3 pos; Orient orient;
									val.GetFrame(out pos, out orient);
									renderer.PickVertex(pos, ti * 65536 + i);
								}
							}
						}
					}
					break;

				case MapMode.Vertex:
					for (int s = 0; s < Level.sectors.Count; s++) {
						JKSector sec = Level.sectors[s];
						if (Toolbar.IsLayerVisible(sec.layer)) {
							for (int i = 0; i < sec.vertices.Count; i++) {
								// Vertex ids use the surface layout: sector + vertex*65536.
								renderer.PickVertex(sec.vertices[i].v, s + (i * 65536));
							}
						}
					}
					break;

				case MapMode.Light:
					for (int li = 0; li < Level.lights.Count; li++) {
						JedLight l = Level.lights[li];
						if (Toolbar.IsLayerVisible(l.layer)) {
							renderer.PickVertex(l.Pos, li);
						}
					}
					break;

				case MapMode.Extra:
					// Extra objects are picked by their list index, by what they are: a point, a
					// line or a polygon; any other type cannot be picked.
					for (int i = 0; i < ExtraObjs.Count; i++) {
						object o = ExtraObjs[i];
						if (o is Vertex)
							renderer.PickVertex((o as Vertex).v, i);
						else if (o is ExtraLine)
							renderer.PickLine((o as ExtraLine).v1, (o as ExtraLine).v2, i);
						else if (o is Polygon)
							renderer.PickPolygon(o as Polygon, i);
					}
					break;
				}
				renderer.EndPick();
				// A fresh pick with hits starts on the first one; with no hits csel stays -1 and
				// nothing below runs.
				if (renderer.Selected.Count != 0)
					csel = 0;
			}

			// how the obth cant we just get the picked OBJECT back? gah!
			if (renderer.Selected.Count != 0) {
				switch (map_mode) {
				case MapMode.Sector: SetCurSC(renderer.Selected[csel]); break;
				case MapMode.Surface:
					Cur_SC = renderer.Selected[csel] % 65536;
					Cur_SF = renderer.Selected[csel] / 65536;
					SetCurSF(Cur_SC, Cur_SF);
					break;
				case MapMode.Edge:
					int t = renderer.Selected[csel];
					int sc = t / 65536, sf = t % 1024, ed = (t % 65536) / 1024;
					SetCurED(sc, sf, ed);
					break;
				case MapMode.Thing: SetCurTH(renderer.Selected[csel]); break;
				case MapMode.Frame:
					Cur_FR = renderer.Selected[csel] % 65536;
					Cur_TH = renderer.Selected[csel] / 65536;
					if (Cur_FR == 65535) Cur_FR = -1;
					SetCurFR(Cur_TH, Cur_FR);
					break;
				case MapMode.Vertex:
					Cur_SC = renderer.Selected[csel] % 65536;
					Cur_VX = renderer.Selected[csel] / 65536;
					SetCurVX(Cur_SC, Cur_VX);
					break;
				case MapMode.Light: SetCurLT(renderer.Selected[csel]); break;
				case MapMode.Extra: SetCurEX(renderer.Selected[csel]); break;
				}
			}
			// Remembered so that the next click at the same point cycles instead of picking again.
			lastSelXY = pt;
		}
	}

	/// <summary>
	/// Toggle goes through AddSC and DeleteN in one pass, passing DeleteN the result of AddSC with
	/// bit 31 flipped; the same pattern is in each Do_Sel method below, so all the selection lists
	/// must encode that result the same way. Subtract removes only an entry that is present.
	/// </summary>
	public void Do_SelSC(int sc)
	{
		int i;
		switch (msel_mode) {
		case MultiselectMode.Toggle:
			i = scsel.AddSC(sc);
			scsel.DeleteN(i ^ unchecked((int) 0x80000000));
			break;
		case MultiselectMode.Add:
			scsel.AddSC(sc);
			break;
		case MultiselectMode.Subtract:
			i = scsel.FindSC(sc);
			if (i != -1)
				scsel.DeleteN(i);
			break;
		}
	}

	public void Do_SelSF(int sc, int sf)
	{
		int i;
		switch (msel_mode) {
		case MultiselectMode.Toggle:
			i = sfsel.AddSF(sc, sf);
			sfsel.DeleteN(i ^ unchecked((int) 0x80000000));
			break;
		case MultiselectMode.Add:
			sfsel.AddSF(sc, sf);
			break;
		case MultiselectMode.Subtract:
			i = sfsel.FindSF(sc, sf);
			if (i != -1)
				sfsel.DeleteN(i);
			break;
		}
	}

	public void Do_SelVX(int sc, int vx)
	{
		int i;
		switch (msel_mode) {
		case MultiselectMode.Toggle:
			i = vxsel.AddVX(sc, vx);
			vxsel.DeleteN(i ^ unchecked((int) 0x80000000));
			break;
		case MultiselectMode.Add:
			vxsel.AddVX(sc, vx);
			break;
		case MultiselectMode.Subtract:
			i = vxsel.FindVX(sc, vx);
			if (i != -1)
				vxsel.DeleteN(i);
			break;
		}
	}

	public void Do_SelED(int sc, int sf, int ed)
	{
		int i;
		switch (msel_mode) {
		case MultiselectMode.Toggle:
			i = edsel.AddED(sc, sf, ed);
			edsel.DeleteN(i ^ unchecked((int) 0x80000000));
			break;
		case MultiselectMode.Add:
			edsel.AddED(sc, sf, ed);
			break;
		case MultiselectMode.Subtract:
			i = edsel.FindED(sc, sf, ed);
			if (i != -1)
				edsel.DeleteN(i);
			break;
		}
	}

	public void Do_SelTH(int th)
	{
		int i;
		switch (msel_mode) {
		case MultiselectMode.Toggle:
			i = thsel.AddTH(th);
			thsel.DeleteN(i ^ unchecked((int) 0x80000000));
			break;
		case MultiselectMode.Add:
			thsel.AddTH(th);
			break;
		case MultiselectMode.Subtract:
			i = thsel.FindTH(th);
			if (i != -1)
				thsel.DeleteN(i);
			break;
		}
	}

	public void Do_SelFR(int th, int fr)
	{
		int i;
		switch (msel_mode) {
		case MultiselectMode.Toggle:
			i = frsel.AddFR(th, fr);
			frsel.DeleteN(i ^ unchecked((int) 0x80000000));
			break;
		case MultiselectMode.Add:
			frsel.AddFR(th, fr);
			break;
		case MultiselectMode.Subtract:
			i = frsel.FindFR(th, fr);
			if (i != -1)
				frsel.DeleteN(i);
			break;
		}
	}

	public void Do_SelLT(int lt)
	{
		int i;
		switch (msel_mode) {
		case MultiselectMode.Toggle:
			i = ltsel.AddLT(lt);
			ltsel.DeleteN(i ^ unchecked((int) 0x80000000));
			break;
		case MultiselectMode.Add:
			ltsel.AddLT(lt);
			break;
		case MultiselectMode.Subtract:
			i = ltsel.FindLT(lt);
			if (i != -1)
				ltsel.DeleteN(i);
			break;
		}
	}

	/// <summary>
	/// Applies msel_mode to whatever is current in the active map mode; Extra mode has no selection
	/// list and does nothing.
	/// </summary>
	public void Do_MultiSelect()
	{
		switch (map_mode) {
		case MapMode.Sector: Do_SelSC(Cur_SC); break;
		case MapMode.Surface: Do_SelSF(Cur_SC, Cur_SF); break;
		case MapMode.Edge: Do_SelED(Cur_SC, Cur_SF, Cur_ED); break;
		case MapMode.Vertex: Do_SelVX(Cur_SC, Cur_VX); break;
		case MapMode.Thing: Do_SelTH(Cur_TH); break;
		case MapMode.Frame: Do_SelFR(Cur_TH, Cur_FR); break;
		case MapMode.Light: Do_SelLT(Cur_LT); break;
		}
	}




	/// <summary>
	/// Finishes a drag that started in Do_StartCreateSC by placing a copy of the toolbar's shape.
	/// The finally block goes back to Select mode and clears SCCreateStarted even on the early
	/// returns.
	/// </summary>
	public void Do_EndCreateSC(Vec2 pt, bool snapToVertex) {
		try {
			if (!SCCreateStarted) return;

			Vec3 nupt;
			if (!renderer.GetGridAt(pt, out nupt))
				return;

			if (snapToVertex)
				Utils.GetNearestVX(Level, ref nupt, 0.2);
			else if (SnapToGrid)
				renderer.GetNearestGrid(ref nupt);

			Vec3 vec = nupt - CleaveOrg;
			double mag = vec.Magnitude;

			JKSector msec = Toolbar.GetNewShape();

			Vec3 x, y;
			// A drag under 0.1 units counts as a click, and the shape is placed at grid scale
			// along the grid X axis.
			if (mag < 0.1)
				vec = renderer.GridXVec;
			else {
				Box3 bb = Utils.FindBBox(msec);
				mag = bb.Right - bb.Left;
				// Otherwise the drag is divided by the shape's width, so dragging 4 units on a
				// 2-wide shape gives a vector of length 2 and doubles the shape.
				vec /= mag;
			}
			mag = vec.Magnitude;
			// All three axes given to DuplicateSector share the length of vec, so the shape is
			// scaled evenly; x lies along the grid normal.
			x = renderer.GridNormal * mag;
			y = (x ^ vec).Unit * mag;

			JKSector refsec = Level.sectors[Cur_SC];
			JKSector sec = Level.NewSector();
			Utils.DuplicateSector(msec, sec, Vec3.Zero, vec, y, x, nupt);
			// The new sector takes the current sector's settings through Assign.
			sec.Assign(refsec);

			Level.sectors.Add(sec);

			// Sectors are renumbered before the undo record and the preview update, so both see
			// the final numbering.
			Level.RenumSecs();

			Undo.StartUndoRec("Create sector");
			Undo.SaveSecUndo(sec, Undo.Change.Added, Undo.SectorChange.Both);

			SectorAdded(sec);

			SetCurSC(Level.sectors.Count - 1);
		}
		finally {
			SetMouseMode(MouseMode.Select);
			SCCreateStarted = false;
		}
	}

	/// <summary>
	/// Each sector notification drops the cached all-sectors preview, updates the 3D preview and
	/// marks the level changed. Sector adds and deletes always mark lighting dirty; SectorChanged
	/// does so only when asked.
	/// </summary>
	public void SectorAdded(JKSector sec) {
		_AllSectors3DOPreview = null;
		GlobalVars.Preview3D.AddSector(sec);
		LevelChanged(true);
	}

	public void SectorChanged(JKSector sec, bool lights) {
		_AllSectors3DOPreview = null;
		GlobalVars.Preview3D.UpdateSector(sec);
		LevelChanged(lights);
	}

	public void SectorDeleted(JKSector sec) {
		_AllSectors3DOPreview = null;
		GlobalVars.Preview3D.DeleteSector(sec);
		LevelChanged(true);
	}

	/// <summary>
	/// Thing notifications never mark lighting dirty; changes and adds also refresh the thing's box
	/// or model through UpdateThingData first.
	/// </summary>
	public void ThingChanged(JKThing th) {
		UpdateThingData(th);
		GlobalVars.Preview3D.UpdateThing(th);
		LevelChanged(false);
	}

	public void ThingAdded(JKThing th) {
		UpdateThingData(th);
		GlobalVars.Preview3D.AddThing(th);
		LevelChanged(false);
	}

	public void ThingDeleted(JKThing th) {
		GlobalVars.Preview3D.DeleteThing(th);
		LevelChanged(false);
	}

	public void LevelChanged(bool lights) {
		if (lights)
			lightsDirty = true;
		changed = true;
	}

	public void Do_StartCleave(Vec2 pt, bool snaptovertex) {
		// A new cleave redraws first, so no line from the earlier one stays on screen.
		if (CleaveStarted)
			Redraw();

		CleaveOrgXY = pt;
		// If the click does not hit the grid, nothing starts, and the mode and flag stay as they
		// were.
		if (!renderer.GetGridAt(CleaveOrgXY, out CleaveOrg))
			return;

		// Shift snaps to a level vertex within 0.2 units; otherwise the grid snap setting applies.
		if (snaptovertex)
			Utils.GetNearestVX(Level, ref CleaveOrg, 0.2);
		else if (SnapToGrid)
			renderer.GetNearestGrid(ref CleaveOrg);
		// The screen origin is projected again from the snapped point, so the line on screen
		// starts exactly where the cut will.
		CleaveOrgXY = renderer.ProjectPoint(CleaveOrg);

		LastXY = CleaveOrgXY;
		DrawToXY = LastXY;

		SetMouseMode(MouseMode.Cleave);

		CleaveStarted = true;
	}

	/// <summary>
	/// Starts a sector drag the same way a cleave starts; Do_EndCreateSC reads CleaveOrg as the
	/// drag's origin.
	/// </summary>
	public void Do_StartCreateSC(Vec2 pt, bool snaptovertex)
	{
		if (SCCreateStarted)
			Redraw();

		CleaveOrgXY = pt;
		if (!renderer.GetGridAt(CleaveOrgXY, out CleaveOrg))
			return;

		if (snaptovertex)
			Utils.GetNearestVX(Level, ref CleaveOrg, 0.2);
		else if (SnapToGrid)
			renderer.GetNearestGrid(ref CleaveOrg);
		CleaveOrgXY = renderer.ProjectPoint(CleaveOrg);

		LastXY = CleaveOrgXY;
		DrawToXY = LastXY;

		SetMouseMode(MouseMode.CreateSector);

		SCCreateStarted = true;
	}

	public void DoMouseDown(MouseEventArgs e) {
		// The cursor is read in the render control's coordinates, not taken from the event, since
		// the handler belongs to the form.
		Vec2 pt = new Vec2(renderControl1.PointToClient(Cursor.Position));

		// The middle button starts a camera rotation in any mode; releasing it returns to Select.
		if (e.Button == MouseButtons.Middle) {
			var cpt = GetMousePos();
			if (cpt.HasValue)
				Do_StartRotateCam(cpt.Value);
			return;
		}

		switch (mouse_mode) {
		case MouseMode.Cleave: Do_StartCleave(pt, (ModifierKeys & Keys.Shift) != 0); break;
		case MouseMode.CreateSector: Do_StartCreateSC(pt, (ModifierKeys & Keys.Shift) != 0); break;
		case MouseMode.Select: break;
		}
	}

	public void DoMouseUp(MouseEventArgs e) {
		Vec2 pt = new Vec2(renderControl1.PointToClient(Cursor.Position));

		if (e.Button == MouseButtons.Middle) {
			SetMouseMode(MouseMode.Select);
			return;
		}

		switch (mouse_mode) {
		case MouseMode.Select:
			// Holding Alt cycles forward through stacked hits; a click without it steps back.
			// Holding Shift then adds the picked item to the multiselection according to
			// msel_mode.
			Do_SelectAt(pt, (ModifierKeys & Keys.Alt) != 0);
			if ((ModifierKeys & Keys.Shift) != 0)
				Do_MultiSelect();
			break;
		case MouseMode.CreateSector: Do_EndCreateSC(pt, (ModifierKeys & Keys.Shift) != 0); break;
		case MouseMode.Drag: Do_EndDrag(pt); break;
		case MouseMode.Cleave: Do_EndCleave(pt, (ModifierKeys & Keys.Shift) != 0); break;
		case MouseMode.RectSelect: Do_EndRectSelect(pt); break;
		}
	}
#endregion

} // end class NedMain
} // end namespace Valvilio.NED
