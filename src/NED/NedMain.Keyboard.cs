/*
 * Turns key presses in the map editor into camera moves, view presets, mode switches and geometry
 * edits on the loaded level. DoKeyDown handles function keys first, whatever modifiers are held.
 * It then dispatches on the exact modifier state (Shift, Alt, Ctrl+Shift, Ctrl), and each of those
 * branches returns before the unmodified-key handling is reached. Editing commands act on the
 * current sector, surface, thing, frame, light, vertex or edge indices together with the matching
 * selection sets, and usually add the current item to the selection for the length of the command.
 * Level edits open an undo record first. The Goto and centering helpers move the camera by setting
 * CamPos to the negated target position, and GetCurObjForCog and ConnectSFs use the same
 * current-item state.
 */
using System;
using System.Windows.Forms;
using Forms = System.Windows.Forms;
using Valvilio.GUI;
using System.Linq;

namespace Valvilio
{
namespace NED
{
	public partial class NedMain : BaseForm
    {
        /// <summary>
        /// Handles one key press. Order matters: function keys come first, then the Ctrl+Alt+Z
        /// toggle, then the modifier branches that each return, and only after those the plain-key
        /// switches. Several of the plain-key switches can act on the same key: digits pick a view
        /// preset, arrows pan, and later switches run mode commands.
        /// </summary>
        public void DoKeyDown(KeyEventArgs e)
        {
            // Bare Alt key presses are ignored. Combinations that hold Alt still reach the Alt
            // branch below, because that branch reads ModifierKeys rather than KeyCode.
            if (e.KeyCode == Keys.Menu || e.KeyCode == Keys.LMenu || e.KeyCode == Keys.RMenu || e.KeyCode == Keys.Alt)
                return;

            // The function-key checks compare only KeyCode, so they fire with any modifiers held,
            // and each returns so the key is not handled again below.
            if (e.KeyCode == Keys.F4)
            {
                Toolbar.Show();
                // Focus is returned to renderControl1 after showing the toolbar, so later key
                // presses keep arriving at the map view.
                renderControl1.Focus();
                return;
            }

            if (e.KeyCode == Keys.F10)
            {
                // The consistency-check tab is brought forward before the check runs, so its
                // results are in view.
                tabControl3.SelectedTab = tabConsistencyCheck;
                GlobalVars.ConsistencyChecker.Check();
                return;
            }

            if (e.KeyCode == Keys.F7)
            {
                tabControl3.SelectedTab = tabCogs;
                return;
            }

            if (e.KeyCode == Keys.F9)
            {
                // As with F4, focus goes back to the render control once the tool window is shown;
                // F8 below shows the episode editor without doing so.
                GlobalVars.ToolForm.Show();
                renderControl1.Focus();
                return;
            }

            if (e.KeyCode == Keys.F8)
            {
                GlobalVars.EpisodeEdit.Show();
                return;
            }
            
            {
                // Ctrl+Alt+Z flips snapToY. There is no return here, but with Ctrl and Alt both
                // held none of the exact-match modifier branches below apply, and Z has no plain
                // binding, so nothing else happens.
                if ((ModifierKeys == (Keys.Control | Keys.Alt)) && e.KeyCode == Keys.Z)
                {
                    snapToY = !snapToY;
                }
            }
            

            // ModifierKeys is compared for equality, so this branch runs only when Shift alone is
            // held. Shift combined with Ctrl or Alt falls through to the later checks.
            if (ModifierKeys == Keys.Shift)
            {
                // Two rotation schemes exist. The old one keeps pitch, yaw and roll in camOrient
                // and rebuilds the renderer axes from them through SetRendFromPYR. The other
                // writes the renderer's Z and X axis vectors directly.
                if (GlobalVars.MapRot == GlobalVars.MapRotation.Old)
                {
                    #region old
                    // set starts true and only the default case clears it, so every listed key
                    // leads to SetRendFromPYR.
                    bool set = true;

                    switch (e.KeyCode)
                    {
                        // Shift+digit selects one of six axis-aligned views and also aligns the
                        // grid with that view. The plain digit keys further down pick the same
                        // views but leave the grid alone.
                        case Keys.D1:
                            camOrient = new Orient(0, 0, 0);
                            renderer.SetGridNormal(Vec3.PosZ);
                            renderer.SetGridXNormal(Vec3.PosX);
                            break;
                        case Keys.D2:
                            camOrient = new Orient(-90, 180, 0);
                            renderer.SetGridNormal(Vec3.PosY);
                            renderer.SetGridXNormal(Vec3.NegX);
                            break;
                        case Keys.D3:
                            camOrient = new Orient(90, 0, 90);
                            renderer.SetGridNormal(Vec3.PosX);
                            renderer.SetGridXNormal(Vec3.PosY);
                            break;
                        case Keys.D4:
                            camOrient = new Orient(0, 180, 0);
                            renderer.SetGridNormal(Vec3.NegZ);
                            renderer.SetGridXNormal(Vec3.NegX);
                            break;
                        case Keys.D5:
                            camOrient = new Orient(90, 0, 0);
                            renderer.SetGridNormal(Vec3.NegY);
                            renderer.SetGridXNormal(Vec3.PosX);
                            break;
                        case Keys.D6:
                            camOrient = new Orient(0, -90, -90);
                            renderer.SetGridNormal(Vec3.NegX);
                            renderer.SetGridXNormal(Vec3.NegY);
                            break;

                        // Shift+arrows and PageUp/PageDown turn the camera in steps of 5, in the
                        // same units as the preset angles such as 90 and 180.
                        case Keys.Right:
                            camOrient.yaw -= 5.0;
                            break;
                        case Keys.Left:
                            camOrient.yaw += 5.0;
                            break;
                        case Keys.Up:
                            camOrient.pitch -= 5.0;
                            break;
                        case Keys.Down:
                            camOrient.pitch += 5.0;
                            break;
                        case Keys.PageUp:
                            camOrient.roll -= 5.0;
                            break;
                        case Keys.PageDown:
                            camOrient.roll += 5.0;
                            break;

                        default:
                            set = false;
                            break;
                    }

                    if (set)
                    {
                        // Rebuilds the renderer axes from the edited camOrient. For the arrow keys
                        // this applies the 5-step change just made.
                        SetRendFromPYR();
                    }
                    #endregion
                }
                else
                {
                    // set is raised only by the rotation keys. The digit presets apply their axes
                    // themselves, so leaving set false lets them fall through to the shared Shift
                    // switch below.
                    bool set = false;

                    switch (e.KeyCode)
                    {
                        case Keys.D1:
                            renderer.SetZ(Vec3.PosZ);
                            renderer.SetX(Vec3.PosX);
                            renderer.SetGridNormal(Vec3.PosZ);
                            renderer.SetGridXNormal(Vec3.PosX);
                            break;
                        case Keys.D2:
                            renderer.SetZ(Vec3.PosY);
                            renderer.SetX(Vec3.NegX);
                            renderer.SetGridNormal(Vec3.PosY);
                            renderer.SetGridXNormal(Vec3.NegX);
                            break;
                        case Keys.D3:
                            renderer.SetZ(Vec3.PosX);
                            renderer.SetX(Vec3.PosY);
                            renderer.SetGridNormal(Vec3.PosX);
                            renderer.SetGridXNormal(Vec3.PosY);
                            break;
                        case Keys.D4:
                            renderer.SetZ(Vec3.NegZ);
                            renderer.SetX(Vec3.NegX);
                            renderer.SetGridNormal(Vec3.NegZ);
                            renderer.SetGridXNormal(Vec3.NegX);
                            break;
                        case Keys.D5:
                            renderer.SetZ(Vec3.NegY);
                            renderer.SetX(Vec3.PosX);
                            renderer.SetGridNormal(Vec3.NegY);
                            renderer.SetGridXNormal(Vec3.PosX);
                            break;
                        case Keys.D6:
                            renderer.SetZ(Vec3.NegX);
                            renderer.SetX(Vec3.NegY);
                            renderer.SetGridNormal(Vec3.NegX);
                            renderer.SetGridXNormal(Vec3.NegY);
                            break;
                        case Keys.Right:
                            // RotAxis turns one pair of renderer axes in place by one step, and
                            // the sign picks the direction. Left/Right turn Z and X, Up/Down turn
                            // Y and Z, and PageUp/PageDown turn X and Y.
                            RotAxis(ref renderer.ZVec, ref renderer.XVec, -1);
                            set = true;
                            break;
                        case Keys.Left:
                            RotAxis(ref renderer.ZVec, ref renderer.XVec, 1);
                            set = true;
                            break;
                        case Keys.Up:
                            RotAxis(ref renderer.YVec, ref renderer.ZVec, -1);
                            set = true;
                            break;
                        case Keys.Down:
                            RotAxis(ref renderer.YVec, ref renderer.ZVec, 1);
                            set = true;
                            break;
                        case Keys.PageUp:
                            RotAxis(ref renderer.XVec, ref renderer.YVec, -1);
                            set = true;
                            break;
                        case Keys.PageDown:
                            RotAxis(ref renderer.XVec, ref renderer.YVec, 1);
                            set = true;
                            break;
                    }

                    if (set)
                    {
                        // The rotated vectors are written back through SetZ and SetX. The method
                        // then returns, so the shared Shift switch below never runs for the six
                        // rotation keys.
                        renderer.SetZ(renderer.ZVec);
                        renderer.SetX(renderer.XVec);
                        return;
                    }
                }
                // Remaining Shift commands. In the old scheme every Shift key reaches this switch;
                // in the other scheme every key except the six rotation keys does.
                switch (e.KeyCode)
                {
                    case Keys.F:
                        // Shift+F follows the current surface's adjoin to the surface on the other
                        // side.
                        Goto_Adjoin();
                        break;

                    case Keys.C:
                        {
                            // GetMousePos yields null when no mouse position is available, and the
                            // command is then skipped.
                            Vec2? mouse_pos = GetMousePos();
                            if (mouse_pos == null)
                                break;
                            Vec3 pos;
                            // Projects the mouse position onto a plane given by the view Z axis
                            // and CamPos. On a hit, the view is centered on that point and scale
                            // is divided by 1.5, the same factor as the plus key, so a scale of 3
                            // becomes 2.
                            if (renderer.GetXYZOnPlaneAt(mouse_pos.Value, renderer.ZVec, renderer.CamPos, out pos))
                            {
                                // CamPos holds the negated position of the view center, the same
                                // convention GotoXYZ uses.
                                renderer.CamPos = -pos;
                                renderer.scale = renderer.scale / 1.5;
                            }
                        }
                        break;

                    case Keys.A:
                        if (map_mode != MapMode.Thing)
                            break;

                        // Shift+A layers things only in Thing mode; plain A does the same thing in
                        // that mode.
                        LayerThings();
                        break;

                    case Keys.G:
                        {
                            // Both grid vectors are read before either setter runs, since setting
                            // the normal may change them. The new normal is the old grid X vector,
                            // and the new grid X is the old grid Y vector.
                            Vec3 grid_y_vec = renderer.GridYVec;
                            Vec3 grid_x_vec = renderer.GridXVec;
                            renderer.SetGridNormal(grid_x_vec);
                            renderer.SetGridXNormal(grid_y_vec);
                            break;
                        }
                    case Keys.Insert:
                        DoStitch();
                        break;
                    case Keys.X:
                        if (map_mode != MapMode.Surface)
                            break;
                        {
                            // Shift+X extrudes the current surface by a typed distance. A surface
                            // that has an adjoin is left alone.
                            JKSurface surf = Level.sectors[Cur_SC].surfaces[Cur_SF];
                            if (surf.adjoin != null)
                                break;
                            double cur_size = surf.ExtrudeSize;
                            string str = cur_size.ToString();
                            // The prompt is prefilled with the surface's stored ExtrudeSize.
                            // Cancelling, or typing text that does not parse, ends the command
                            // silently, while zero or a negative value such as -2 shows an error
                            // message.
                            if (Utils.InputBox("Extrude", "By:", ref str) != Forms.DialogResult.OK)
                                break;
                            if (!double.TryParse(str, out cur_size))
                                break;
                            if (cur_size <= 0)
                            {
                                MessageBox.Show("Invalid Value: " + str);
                                break;
                            }
                            // The undo record is opened only after the input has been accepted, so
                            // a cancelled or rejected prompt starts no undo record.
                            Undo.StartUndoRec("Extrude surface");
                            Utils.ExtrudeSurface(surf, cur_size);
                            SetCurSF(Cur_SC, Cur_SF);//this will do some things that need to be done and if need be, undo will redo this when it's called
                        }
                        break;
                    // Shift+T enters Frame mode, while plain T enters Thing mode.
                    case Keys.T:
                        SetMapMode(MapMode.Frame);
                        break;
                    case Keys.S:
                    case Keys.W:
                        // With Shift, both S and W snap the grid to the current object.
                        SnapGridToObject();
                        break;
                    // Comma and period shift the current texture up and down. Shift+slash
                    // straightens it with the arguments false and true.
                    case Keys.Oemcomma:
                        ShiftTexture(ShiftTextureType.Up);
                        break;
                    case Keys.OemPeriod:
                        ShiftTexture(ShiftTextureType.Down);
                        break;
                    case Keys.OemQuestion:
                        StraightenTexture(false, true);
                        break;
                    case Keys.U:
                        break;
                    case Keys.V:
                        break;
                    case Keys.OemMinus:
                        break;
                }
                return;
            }

            if (ModifierKeys == Keys.Alt)
            {
                // The Alt commands read the grid's normal and X vector up front. Alt+C uses the
                // normal to cleave along the grid plane through GridPos.
                Vec3 plane_nrm = renderer.GridNormal;
                Vec3 plane_vec = renderer.GridXVec;
                switch (e.KeyCode)
                {
                    case Keys.A:
                        switch (map_mode)
                        {
                            case MapMode.Sector:
                                {
                                    // The current sector joins the selection for this command
                                    // only, and the value AddSC returns is passed to DeleteN
                                    // afterwards. Unadjoining needs exactly two selected sectors
                                    // including the current one; any other count shows a message
                                    // without opening an undo record.
                                    int c = scsel.AddSC(Cur_SC);
                                    if (scsel.Count == 2)
                                    {
                                        Undo.StartUndoRec("Unadjoin sectors");
                                        if (Utils.UnadjoinSectors(Level.sectors[scsel.GetSC(0)], Level.sectors[scsel.GetSC(1)]))
                                            Utils.PanMessage(Utils.MessageType.Info, "Sectors unadjoined");
                                    }
                                    else
                                        MessageBox.Show("You must have 2 sectors selected");
                                    scsel.DeleteN(c);
                                    break;
                                }
                            case MapMode.Surface:
                                {
                                    // Each selected surface, plus the current one, is unadjoined
                                    // in turn under a single undo record. The message reports how
                                    // many Unadjoin calls returned true; for example, true for 2
                                    // of 3 surfaces reads "2 adjoins removed".
                                    int c = sfsel.AddSF(Cur_SC, Cur_SF);
                                    int move_count = 0;
                                    Undo.StartUndoRec("Unadjoin surfaces");
                                    for (int i = 0; i < sfsel.Count; ++i)
                                    {
                                        int sc_n, sf_n;
                                        sfsel.GetSCSF(i, out sc_n, out sf_n);
                                        if (Utils.Unadjoin(Level.sectors[sc_n].surfaces[sf_n]))
                                            ++move_count;
                                    }
                                    Utils.PanMessage(Utils.MessageType.Info, move_count.ToString() + " adjoins removed");
                                    // The current surface is set again after the edits, in the
                                    // same way as after an extrude.
                                    SetCurSF(Cur_SC, Cur_SF);
                                    sfsel.DeleteN(c);
                                    break;
                                }
                        }
                        break;

                    case Keys.C:
                        CleaveBy(plane_nrm, renderer.GridPos);
                        break;

                    case Keys.I:
                        if (map_mode == MapMode.Surface)
                        {
                            int c = sfsel.AddSF(Cur_SC, Cur_SF);
                            Utils.FlipSurfaces(Level, sfsel);
                            sfsel.DeleteN(c);
                        }
                        break;
                }
                return;
            }


            // Ctrl+Shift has no bindings, but it still returns, so such combinations never reach
            // the plain-key handling.
            if (ModifierKeys == (Keys.Shift | Keys.Control))
            {

                return;
            }

            #region Simple Ctrl combos
            // With Ctrl alone, only Insert does anything: it starts a stitch, while Shift+Insert
            // runs DoStitch. Every other Ctrl key returns here.
            if (ModifierKeys == Keys.Control)
            {
                if (e.KeyCode == Keys.Insert)
                    StartStitch();
                return;
            }
            #endregion Simple Ctrl combos

            switch (e.KeyCode)
            {
                // Escape cancels the active mouse mode and Backspace clears the multi-selection.
                // The numpad plus key divides scale by 1.5 and minus multiplies it, so from scale
                // 3 plus gives 2 and minus gives 4.5.
                case Keys.Escape:
                    CancelMouseMode();
                    break;

                case Keys.Back:
                    ClearMultiSelection();
                    break;

                case Keys.Add:
                    renderer.scale = renderer.scale / 1.5;
                    break;

                case Keys.Subtract:
                    renderer.scale = renderer.scale * 1.5;
                    break;
            }

            // Plain digit keys pick the same six views as Shift+digit but leave the grid
            // orientation unchanged.
            if (GlobalVars.MapRot == GlobalVars.MapRotation.Old)
            {
                #region old
                bool set = true;

                switch (e.KeyCode)
                {
                    case Keys.D1:
                        camOrient = new Orient(0, 0, 0);
                        break;
                    case Keys.D2:
                        camOrient = new Orient(-90, 180, 0);
                        break;
                    case Keys.D3:
                        camOrient = new Orient(90, 0, 90);
                        break;
                    case Keys.D4:
                        camOrient = new Orient(0, 180, 0);
                        break;
                    case Keys.D5:
                        camOrient = new Orient(90, 0, 0);
                        break;
                    case Keys.D6:
                        camOrient = new Orient(0, -90, -90);
                        break;

                    default:
                        set = false;
                        break;
                }

                if (set)
                {
                    SetRendFromPYR();
                }
                #endregion
            }
            else
            {
                switch (e.KeyCode)
                {
                    case Keys.D1:
                        renderer.SetZ(Vec3.PosZ);
                        renderer.SetX(Vec3.PosX);
                        break;
                    case Keys.D2:
                        renderer.SetZ(Vec3.PosY);
                        renderer.SetX(Vec3.NegX);
                        break;
                    case Keys.D3:
                        renderer.SetZ(Vec3.PosX);
                        renderer.SetX(Vec3.PosY);
                        break;
                    case Keys.D4:
                        renderer.SetZ(Vec3.NegZ);
                        renderer.SetX(Vec3.NegX);
                        break;
                    case Keys.D5:
                        renderer.SetZ(Vec3.NegY);
                        renderer.SetX(Vec3.PosX);
                        break;
                    case Keys.D6:
                        renderer.SetZ(Vec3.NegX);
                        renderer.SetX(Vec3.NegY);
                        break;
                }
            }

            // Plain arrows and PageUp/PageDown pan along the current view axes. Each step is the
            // axis vector multiplied by renderer.scale, so with scale 2 a press adds or subtracts
            // twice the axis vector. Because CamPos is a negated position, adding to it moves the
            // view center the opposite way.
            if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down || e.KeyCode == Keys.Left ||
                e.KeyCode == Keys.Right || e.KeyCode == Keys.PageUp || e.KeyCode == Keys.PageDown)
            {
                Vec3 pan_x_vec = (renderer.XVec) * renderer.scale, pan_y_vec = (renderer.YVec) * renderer.scale, pan_z_vec = (renderer.ZVec) * renderer.scale;

                switch (e.KeyCode)
                {
                    case Keys.Left:
                        renderer.CamPos += pan_x_vec;
                        break;
                    case Keys.Right:
                        renderer.CamPos -= pan_x_vec;
                        break;
                    case Keys.Down:
                        renderer.CamPos += pan_y_vec;
                        break;
                    case Keys.Up:
                        renderer.CamPos -= pan_y_vec;
                        break;
                    case Keys.PageDown:
                        renderer.CamPos += pan_z_vec;
                        break;
                    case Keys.PageUp:
                        renderer.CamPos -= pan_z_vec;
                        break;
                }
            }

            switch (e.KeyCode)
            {
                // Space runs Do_MultiSelect on the current item.
                case Keys.Space:
                    Do_MultiSelect();
                    break;

                // R and G start mouse-driven camera rotation and translation from the current
                // mouse position. Both are skipped when no position is available.
                case Keys.R:
                    {
                        Vec2? mouse_pos = GetMousePos();
                        if (mouse_pos == null)
                            break;
                        Do_StartRotateCam(mouse_pos.Value);
                    }
                    break;

                case Keys.G:
                    {
                        Vec2? mouse_pos = GetMousePos();
                        if (mouse_pos == null)
                            break;
                        Do_StartTranslateCam(mouse_pos.Value);
                    }
                    break;

                // Plain Insert creates items at the mouse position according to the map mode:
                // copied sectors, lights, things or frames. Other modes do nothing.
                case Keys.Insert:
                    {
                        Vec2? mouse_pos = GetMousePos();
                        if (mouse_pos == null)
                            break;
                        switch (map_mode)
                        {
                            case MapMode.Sector:
                                CopySectorsAt(mouse_pos.Value);
                                break;

                            case MapMode.Light:
                                AddLightsAt(mouse_pos.Value);
                                break;

                            case MapMode.Thing:
                                AddThingsAt(mouse_pos.Value);
                                break;

                            case MapMode.Frame:
                                AddFramesAt(mouse_pos.Value);
                                break;
                        }
                    }
                    break;
                // Plain C only enters Cleave mouse mode, whereas Alt+C cleaves immediately along
                // the grid plane.
                case Keys.C:

                    SetMouseMode(MouseMode.Cleave);
                    break;

                case Keys.Y:
                    if (map_mode != MapMode.Surface)
                        break;
                    {
                        // Y shows the current surface's unique ID, followed by one line per
                        // recorded geometry change giving who and then the geo value.
                        JKSurface surf = Level.sectors[Cur_SC].surfaces[Cur_SF];
                        string str = "ID: " + surf.uniqueID + "\n";
                        foreach (JKSurface.GeoChange gc in surf.geoChanges)
                            str += gc.who + ": " + gc.geo.ToString() + "\n";
                        MessageBox.Show(str);
                    }
                    break;


                #region Big cases for entering new mouse/map modes
                case Keys.S:
                    SetMapMode(MapMode.Sector);
                    break;

                case Keys.F:
                    SetMapMode(MapMode.Surface);
                    break;

                case Keys.K:
                    SetMouseMode(MouseMode.CreateSector);
                    break;

                case Keys.T:
                    SetMapMode(MapMode.Thing);
                    break;

                case Keys.V:
                    SetMapMode(MapMode.Vertex);
                    break;

                case Keys.L:
                    SetMapMode(MapMode.Light);
                    break;
                #endregion


                // N and P step to the next and previous object.
                case Keys.N:
                    NextObject();
                    break;

                case Keys.P:
                    PreviousObject();
                    break;

                case Keys.A:
                    switch (map_mode)
                    {
                        case MapMode.Vertex://canceling out menu->vertexviewer is problematic...
                            break;

                        // Plain A adjoins where Alt+A unadjoins. It uses the same two-sector rule
                        // and the same surface loop, and in Thing mode it layers things like
                        // Shift+A. Vertex and Light modes do nothing.
                        case MapMode.Sector:
                            {
                                int c = scsel.AddSC(Cur_SC);
                                if (scsel.Count == 2)
                                {
                                    Undo.StartUndoRec("Adjoin Sectors");
                                    if (Utils.AdjoinSectors(Level.sectors[scsel.GetSC(0)], Level.sectors[scsel.GetSC(1)]))
                                        Utils.PanMessage(Utils.MessageType.Info, "Sectors adjoined");
                                }
                                else
                                    MessageBox.Show("You must have 2 sectors selected");
                                scsel.DeleteN(c);
                                break;
                            }
                        case MapMode.Surface:
                            {
                                int c = sfsel.AddSF(Cur_SC, Cur_SF);
                                int move_count = 0;
                                Undo.StartUndoRec("Adjoin surfaces");
                                for (int i = 0; i < sfsel.Count; ++i)
                                {
                                    int sc_n, sf_n;
                                    sfsel.GetSCSF(i, out sc_n, out sf_n);
                                    if (Utils.MakeAdjoin(Level.sectors[sc_n].surfaces[sf_n]))
                                        ++move_count;
                                }
                                Utils.PanMessage(Utils.MessageType.Info, move_count.ToString() + " adjoins formed");
                                SetCurSF(Cur_SC, Cur_SF);
                                sfsel.DeleteN(c);
                                break;
                            }
                        //lightmode excluded on purpose
                        case MapMode.Thing:
                        {
                            LayerThings();
                            break;
                        }
                    }
                    break;

                case Keys.Delete:
                    switch (map_mode)
                    {
                        case MapMode.Sector:
                            //this is because a lot of things will end up being deleted...
                            //also: sorting must come before the undo rec
                            //so that the users command undo is the right one
                            scsel.AddSC(Cur_SC);
                            scsel.Sort();
                            // Deletion is refused when the selection holds at least as many
                            // sectors as the level has, so a selection covering every sector is
                            // never deleted.
                            if (scsel.Count >= Level.sectors.Count)
                            {
                                return;
                            }
                            Undo.StartUndoRec("Delete Sector(s)");
                            // Sorted indices are processed from the highest down. If deleting an
                            // item renumbers the items after it, the lower indices still waiting
                            // to be deleted are unaffected.
                            for (int i = scsel.Count - 1; i >= 0; --i)
                                Utils.DeleteSector(Level, scsel.GetSC(i));
                            scsel.Clear();
                            break;
                        case MapMode.Thing:

                            {
                                // Things use the same guard as sectors: the delete is refused when
                                // the selection would cover every thing. Lights below follow the
                                // same pattern.
                                thsel.AddTH(Cur_TH);
                                thsel.Sort();
                                if (thsel.Count >= Level.things.Count)
                                {
                                    return;
                                }
                                Undo.StartUndoRec("Delete Thing(s)");
                                for (int i = thsel.Count - 1; i >= 0; --i)
                                    Utils.DeleteThing(Level, thsel.GetTH(i));
                                thsel.Clear();
                                break;
                            }
                        case MapMode.Frame:

                            {
                                // Frame deletion has no count check. Each selected (thing, frame)
                                // pair is passed to DeleteFrame, starting from the end of the
                                // sorted selection.
                                frsel.AddFR(Cur_TH, Cur_FR);

                                frsel.Sort();
                                //should be impossible to delete all frames of a thing...

                                Undo.StartUndoRec("Delete Frame(s)");
                                for (int i = frsel.Count - 1; i >= 0; --i)
                                {
                                    int th_n, fr_n;
                                    frsel.GetTHFR(i, out th_n, out fr_n);
                                    DeleteFrame(th_n, fr_n);
                                }
                                frsel.Clear();
                                break;
                            }
                        case MapMode.Light:
                            {
                                ltsel.AddLT(Cur_LT);
                                ltsel.Sort();
                                if (ltsel.Count >= Level.lights.Count)
                                {
                                    return;
                                }
                                Undo.StartUndoRec("Delete Light(s)");
                                for (int i = ltsel.Count - 1; i >= 0; --i)
                                    Utils.DeleteLight(Level, ltsel.GetLT(i));
                                ltsel.Clear();
                                break;
                            }
                        case MapMode.Vertex:

                            {
                                vxsel.AddVX(Cur_SC, Cur_VX);
                                vxsel.Sort();
                                // The undo label follows the selection size. DeleteVertex receives
                                // a flag that is true when more than one vertex is selected, and
                                // the message reports how many calls returned true.
                                if (vxsel.Count == 1)
                                    Undo.StartUndoRec("Delete Vertex");
                                else
                                    Undo.StartUndoRec("Delete Vertices");
                                int deleted_count = 0;
                                for (int i = vxsel.Count - 1; i >= 0; --i)
                                {
                                    int sc_n, vx_n;
                                    vxsel.GetSCVX(i, out sc_n, out vx_n);
                                    if (Utils.DeleteVertex(Level.sectors[sc_n], vx_n, vxsel.Count != 1))
                                        ++deleted_count;
                                }
                                Utils.PanMessage(Utils.MessageType.Info, deleted_count.ToString() + " vertices deleted");
                                vxsel.Clear();
                                break;
                            }
                    }
                    // SetMapMode is called with the unchanged mode after any Delete, whichever
                    // inner branch ran.
                    SetMapMode(map_mode);
                    break;

                case Keys.E:
                    SetMapMode(MapMode.Edge);
                    break;

                case Keys.X:
                    if (map_mode != MapMode.Surface)
                        break;
                    {
                        // Plain X extrudes the current surface by its stored ExtrudeSize with no
                        // prompt.
                        JKSurface surf = Level.sectors[Cur_SC].surfaces[Cur_SF];
                        Undo.StartUndoRec("Extrude surface");
                        Utils.ExtrudeSurface(surf, surf.ExtrudeSize);
                        SetCurSF(Cur_SC, Cur_SF);//this will do some things that need to be done and if need be, undo will redo this when it's called
                    }
                    break;

                // J connects the selected sectors or surfaces, depending on the mode; ConnectSFs
                // also checks the mode itself.
                case Keys.J:
                    switch (map_mode)
                    {
                        case MapMode.Sector:
                            ConnectSCs();
                            break;
                        case MapMode.Surface:
                            ConnectSFs();
                            break;
                    }
                    break;

                case Keys.M:
                    switch (map_mode)
                    {
                        case MapMode.Sector:
                            // Sector merge works on the sorted selection. The last sector is
                            // offered to each earlier one in order, then dropped from the
                            // selection, until one remains. For a selection of 2, 5, 9: sector 9
                            // is tried against 2 and then 5, then 5 against 2, and 2 becomes the
                            // current sector. Each merge that returns non-null adds one to the
                            // count.
                            scsel.AddSC(Cur_SC);
                            scsel.Sort();
                            {
                                int merged_count = 0;
                                Undo.StartUndoRec("Merge sectors");
                                while (scsel.Count > 1)
                                {
                                    JKSector sector2 = Level.sectors[scsel.GetSC(scsel.Count - 1)];
                                    for (int i = 0; i < scsel.Count - 1; ++i)
                                    {
                                        // The inner loop stops at the first MergeSectors call that
                                        // returns non-null, so each dropped sector counts at most
                                        // once.
                                        if (Utils.MergeSectors(Level.sectors[scsel.GetSC(i)], sector2) != null)
                                        {
                                            ++merged_count;
                                            break;
                                        }
                                    }
                                    scsel.DeleteN(scsel.Count - 1);
                                }
                                SetCurSC(scsel.GetSC(0));
                                scsel.Clear();
                                Utils.PanMessage(Utils.MessageType.Info, merged_count.ToString() + " sectors merged");
                            }
                            break;
                        case MapMode.Surface:
                            {
                                int c = sfsel.AddSF(Cur_SC, Cur_SF);
                                // When the selection holds only the current surface, M merges the
                                // two sectors joined by its adjoin and moves to surface 0 of the
                                // resulting sector. Without an adjoin it returns at once, before
                                // any undo record.
                                if (sfsel.Count == 1)
                                {
                                    JKSurface surf1 = Level.sectors[Cur_SC].surfaces[Cur_SF];
                                    if (surf1.adjoin == null)
                                        return;
                                    Undo.StartUndoRec("Merge sectors");
                                    JKSector new_sector = Utils.MergeSectors(surf1.sector, surf1.adjoin.sector);
                                    if (new_sector == null)
                                        Utils.PanMessage(Utils.MessageType.Info, "Sectors weren't merged");
                                    else
                                    {
                                        SetCurSF(new_sector.num, 0);
                                        sfsel.Clear();
                                    }
                                }
                                else
                                {
                                    // With several surfaces, the same last-into-earlier scheme as
                                    // the sector merge runs on the sorted surface selection.
                                    sfsel.Sort();
                                    int merged_count = 0;
                                    Undo.StartUndoRec("Merge surfaces");
                                    while (sfsel.Count > 1)
                                    {
                                        int sc_n, sf_n;
                                        sfsel.GetSCSF(sfsel.Count - 1, out sc_n, out sf_n);
                                        JKSurface surface2 = Level.sectors[sc_n].surfaces[sf_n];
                                        for (int i = 0; i < sfsel.Count - 1; ++i)
                                        {
                                            sfsel.GetSCSF(i, out sc_n, out sf_n);
                                            if (Utils.MergeSurfaces(Level.sectors[sc_n].surfaces[sf_n], surface2) != null)
                                            {
                                                ++merged_count;
                                                break;
                                            }
                                        }
                                        sfsel.DeleteN(sfsel.Count - 1);
                                    }
                                    // After the loop, one surface remains at index 0. Its sector
                                    // and surface numbers are read back from the surface object
                                    // itself, and the selection is cleared before SetCurSF.
                                    int sc_2, sf_2;
                                    sfsel.GetSCSF(0, out sc_2, out sf_2);
                                    JKSurface new_surface = Level.sectors[sc_2].surfaces[sf_2];
                                    sfsel.Clear();
                                    SetCurSF(new_surface.sector.num, new_surface.num);
                                    Utils.PanMessage(Utils.MessageType.Info, merged_count.ToString() + " surfaces merged");
                                }
                                sfsel.DeleteN(c);
                            }
                            break;
                        case MapMode.Vertex:
                            {
                                // Vertex merge uses the vertex selection as it stands; the current
                                // vertex is not added. The count shown is whatever MergeVertices
                                // returns.
                                int merged_count = Utils.MergeVertices(Level, vxsel);
                                Utils.PanMessage(Utils.MessageType.Info, merged_count.ToString() + " vertices merged");
                                vxsel.Clear();
                            }
                            break;
                        case MapMode.Edge:
                            {
                                // Edge mode merges surfaces at the current edge of the current
                                // surface, and the edge selection is cleared only when
                                // MergeSurfacesAt returns true.
                                JKSurface surf = Level.sectors[Cur_SC].surfaces[Cur_SF];
                                Undo.StartUndoRec("Merge surfaces");
                                if (Utils.MergeSurfacesAt(surf, Cur_ED))
                                    edsel.Clear();
                            }
                            break;
                    }
                    SetMapMode(map_mode);
                    break;

                case Keys.B:
                case Keys.D:
                case Keys.H:
					break;

                case Keys.Q:
                case Keys.U:
                case Keys.W:
                case Keys.O:
                    break;
            }
        }

        /// <summary>
        /// Each Goto method sets the current item, switches to its map mode and recenters without
        /// forcing, so the camera moves only when the item's point is off screen.
        /// </summary>
        public void GotoSC(int sc)
        {
            SetCurSC(sc);
            SetMapMode(MapMode.Sector);
            CenterViewOnObject(false);
        }

        public void GotoSF(int sc, int sf)
        {
            SetCurSF(sc, sf);
            SetMapMode(MapMode.Surface);
            CenterViewOnObject(false);
        }

        public void GotoTH(int th)
        {
            SetCurTH(th);
            SetMapMode(MapMode.Thing);
            CenterViewOnObject(false);
        }

        /// <summary>
        /// Jumps to the surface on the other side of the current surface's adjoin, staying in the
        /// current map mode. Does nothing when there is no adjoin.
        /// </summary>
        public void Goto_Adjoin()
        {
            JKSurface surf = Level.sectors[Cur_SC].surfaces[Cur_SF];
            if (surf.adjoin == null)
                return;
            SetCurSF(surf.adjoin.sector.num, surf.adjoin.num);
        }

        /// <summary>
        /// Without force, a rectangle pick spanning the whole viewport, from (0,0) to (vpw, vph),
        /// tests whether pos is visible, and the camera moves only if it is not. With force, the
        /// camera always centers on pos: pos (10, 0, -4) gives CamPos (-10, 0, 4).
        /// </summary>
        public void GotoXYZ(Vec3 pos, bool force)
        {
            //first check if the cog point is at least vaguely on screen...
            if (!force)
            {
                renderer.BeginRectPick(new Vec2(0, 0), new Vec2(renderer.vpw, renderer.vph));
                force = !renderer.IsVertexInRect(pos);
            }
            if (!force)
                return;

            renderer.CamPos = -pos;
        }

        /// <summary>
        /// Picks one representative point for the current item. Sectors and surfaces use vertex 0,
        /// edges use the surface vertex indexed by Cur_ED, and frames use the frame's position when
        /// Cur_FR is not -1 and the thing's position otherwise. Vertices, things and lights use
        /// their own positions.
        /// </summary>
        public void CenterViewOnObject(bool force)
        {
            switch (map_mode)
            {
                case MapMode.Sector:
                    GotoXYZ(Level.sectors[Cur_SC].vertices[0].v, force);
                    break;
                case MapMode.Surface:
                    GotoXYZ(Level.sectors[Cur_SC].surfaces[Cur_SF].vertices[0].v, force);
                    break;
                case MapMode.Edge:
                    GotoXYZ(Level.sectors[Cur_SC].surfaces[Cur_SF].vertices[Cur_ED].v, force);
                    break;
                case MapMode.Vertex:
                    GotoXYZ(Level.sectors[Cur_SC].vertices[Cur_VX].v, force);
                    break;
                case MapMode.Thing:
                    GotoXYZ(Level.things[Cur_TH].pos, force);
                    break;
                case MapMode.Frame:
                    if (Cur_FR != -1)
                    {
                        Vec3 pos;
                        Orient orient;
                        Level.things[Cur_TH].vals[Cur_FR].GetFrame(out pos, out orient);
                        GotoXYZ(pos, force);
                    }
                    else
                        GotoXYZ(Level.things[Cur_TH].pos, force);
                    break;
                case MapMode.Light:
                    GotoXYZ(Level.lights[Cur_LT].Pos, force);
                    break;
            }
        }

        /// <summary>
        /// Returns the level object matching the requested COG type when the map mode allows it; in
        /// Surface mode that can be either the surface or its sector. Any other pairing, such as
        /// asking for a Thing in Sector mode, shows a message and returns null, so callers must
        /// check for null.
        /// </summary>
        public object GetCurObjForCog(COGType ct)
        {
            switch (map_mode)
            {
                case MapMode.Sector:
                    if (ct == COGType.Sector)
                        return Level.sectors[Cur_SC];
                    break;
                case MapMode.Surface:
                    if (ct == COGType.Surface)
                        return Level.sectors[Cur_SC].surfaces[Cur_SF];
                    if (ct == COGType.Sector)
                        return Level.sectors[Cur_SC];
                    break;
                case MapMode.Thing:
                    if (ct == COGType.Thing)
                        return Level.things[Cur_TH];
                    break;
            }
            MessageBox.Show("Ned map is not in the appropriate mode");
            return null;
        }

        /// <summary>
        /// Connects exactly two surfaces: the current one and one other selected surface. With any
        /// other selection count, nothing happens beyond the temporary selection change. The item
        /// editor is refreshed after every two-surface attempt, whether or not it succeeded.
        /// </summary>
        public void ConnectSFs()
        {
            if (map_mode != MapMode.Surface)
                return;
            int temp = sfsel.AddSF(Cur_SC, Cur_SF);
            if (sfsel.Count == 2)
            {
                Undo.StartUndoRec("Connect surfaces");
                int sc1n, sf1n;
                sfsel.GetSCSF(0, out sc1n, out sf1n);
                int sc2n, sf2n;
                sfsel.GetSCSF(1, out sc2n, out sf2n);
                if (Utils.ConnectSurfaces(Level.sectors[sc1n].surfaces[sf1n], Level.sectors[sc2n].surfaces[sf2n]))
                    Utils.PanMessage(Utils.MessageType.Info, "The surfaces successfully connected");
                UpdateItemEditor();
            }
            sfsel.DeleteN(temp);
        }
    }
}
}
