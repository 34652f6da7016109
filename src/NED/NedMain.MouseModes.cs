/*
 * Handles mouse and keyboard input for the level editor form. SetMouseMode picks the cursor and
 * stores mouse_mode, and DoMouseMove reads mouse_mode to send each move to the drag, cleave,
 * sector-create, rectangle-select, grid or camera handler. Each gesture has a start method and an
 * end or proceed method, and they share fields: Do_StartDrag sets DragOrg and DragOrgPos for
 * Do_ProceedDrag, Do_StartRectSelect sets RectOrgXY for Do_EndRectSelect, and Do_StartRotateCam
 * and Do_StartTranslateCam capture the starting camera state. map_mode and the Cur_* indices
 * decide which level objects each operation acts on. NextObject, PreviousObject and
 * SnapGridToObject also read the current object, through the same map_mode switch.
 */
using Valvilio.GUI;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Valvilio.NED
{
    public partial class NedMain : BaseForm
    {
        /// <summary>
        /// Built from the embedded resource bytes the first time it is read, then cached in the
        /// static _SaberCursor, so every later read and every form instance gets the same Cursor
        /// object.
        /// </summary>
        public static Cursor SaberCursor
        {
            get
            {
                if (_SaberCursor == null)
                {
                    _SaberCursor = new Cursor(new MemoryStream(Properties.Resources.saber));
                }
                return _SaberCursor;
            }
        }
        /// <summary>
        /// Cached the same way as SaberCursor; SetMouseMode shows it for Drag mode.
        /// </summary>
        public static Cursor SingleDragCursor
        {
            get
            {
                if (_SingleDragCursor == null)
                {
                    _SingleDragCursor = new Cursor(new MemoryStream(Properties.Resources.dragsingle));
                }
                return _SingleDragCursor;
            }
        }
        /// <summary>
        /// Built lazily and cached like the other two cursors.
        /// </summary>
        public static Cursor MultiDragCursor
        {
            get
            {
                if (_MultiDragCursor == null)
                {
                    _MultiDragCursor = new Cursor(new MemoryStream(Properties.Resources.dragmulti));
                }
                return _MultiDragCursor;
            }
        }

        /// <summary>
        /// Changes the cursor first and then records the mode. A mode that has no case keeps the
        /// current cursor but is still stored in mouse_mode.
        /// </summary>
        public void SetMouseMode(MouseMode mm)
        {
            switch (mm)
            {
                case MouseMode.Select:
                    this.Cursor = Cursors.Default;
                    break;
                case MouseMode.Cleave:
                    this.Cursor = SaberCursor;
                    break;
                case MouseMode.Drag:
                    this.Cursor = SingleDragCursor;
                    break;
                case MouseMode.TranslateCam:
                    this.Cursor = Cursors.SizeAll;
                    break;
                case MouseMode.RotateCam:
                    this.Cursor = Cursors.Default;
                    break;
                case MouseMode.TranslateGrid:
                    this.Cursor = Cursors.SizeAll;
                    break;
                case MouseMode.RotateGrid:
                    this.Cursor = Cursors.Default;
                    break;
                case MouseMode.CreateSector:
                    this.Cursor = Cursors.Default;
                    break;
                case MouseMode.RectSelect:
                    this.Cursor = Cursors.Default;
                    break;
            }
            // DoMouseMove switches on this field, so the next mouse move goes to the handler for
            // the new mode.
            mouse_mode = mm;
        }

        /// <summary>
        /// Runs every hit test between BeginRectPick and EndRectPick, on the rectangle from
        /// RectOrgXY to pt. Only objects on visible layers are tested, and hits are added through
        /// the Do_Sel* methods. Afterwards the form always goes back to Select mode.
        /// </summary>
        void Do_EndRectSelect(Vec2 pt)
        {
            renderer.BeginRectPick(RectOrgXY, pt);
            switch (map_mode)
            {
                case MapMode.Sector:
                    for (int i = 0; i < Level.sectors.Count; i++)
                    {
                        JKSector sc = Level.sectors[i];
                        if (!Toolbar.IsLayerVisible(sc.layer)) continue;
                        // sel starts true and turns false at the first vertex outside the
                        // rectangle, so a sector is picked only when it lies wholly inside. A
                        // sector with no vertices stays true and is picked.
                        bool sel = true;
                        foreach (JKVertex v in sc.vertices)
                        {
                            if (!renderer.IsVertexInRect(v.v))
                            {
                                sel = false;
                                break;
                            }
                        }
                        if (sel)
                        {
                            Do_SelSC(i);
                        }
                    }
                    break;
                case MapMode.Surface:
                    for (int sci = 0; sci < Level.sectors.Count; sci++)
                    {
                        JKSector sc = Level.sectors[sci];
                        if (!Toolbar.IsLayerVisible(sc.layer)) continue;
                        for (int sfi = 0; sfi < sc.surfaces.Count; sfi++)
                        {
                            // A surface is tested as a whole polygon, not one vertex at a time.
                            if (renderer.IsPolygonInRect(sc.surfaces[sfi]))
                            {
                                Do_SelSF(sci, sfi);
                            }
                        }
                    }
                    break;
                case MapMode.Edge:
                    for (int sci = 0; sci < Level.sectors.Count; sci++)
                    {
                        JKSector sc = Level.sectors[sci];
                        if (!Toolbar.IsLayerVisible(sc.layer)) continue;
                        for (int sfi = 0; sfi < sc.surfaces.Count; sfi++)
                        {
                            JKSurface sf = sc.surfaces[sfi];
                            for (int evi = 0; evi < sf.vertices.Count; evi++)
                            {
                                // Edge evi is the segment from vertex evi to vertex NextVX(evi) of
                                // the same surface, and evi is the edge index passed to Do_SelED.
                                if (renderer.IsLineInRect(sf.vertices[evi].v, sf.vertices[sf.NextVX(evi)].v))
                                {
                                    Do_SelED(sci, sfi, evi);
                                }
                            }
                        }
                    }
                    break;
                case MapMode.Vertex:
                    for (int sci = 0; sci < Level.sectors.Count; sci++)
                    {
                        JKSector sc = Level.sectors[sci];
                        if (!Toolbar.IsLayerVisible(sc.layer)) continue;
                        for (int vxi = 0; vxi < sc.vertices.Count; vxi++)
                        {
                            if (renderer.IsVertexInRect(sc.vertices[vxi].v))
                            {
                                Do_SelVX(sci, vxi);
                            }
                        }
                    }
                    break;
                case MapMode.Thing:
                    for (int thi = 0; thi < Level.things.Count; thi++)
                    {
                        JKThing th = Level.things[thi];
                        if (!Toolbar.IsLayerVisible(th.layer)) continue;
                        if (renderer.IsVertexInRect(th.pos))
                        {
                            Do_SelTH(thi);
                        }
                    }
                    break;
                case MapMode.Light:
                    for (int lti = 0; lti < Level.lights.Count; lti++)
                    {
                        JedLight lt = Level.lights[lti];
                        if (!Toolbar.IsLayerVisible(lt.layer)) continue;
                        if (renderer.IsVertexInRect(lt.Pos))
                        {
                            Do_SelLT(lti);
                        }
                    }
                    break;
                case MapMode.Frame:
                    for (int thi = 0; thi < Level.things.Count; thi++)
                    {
                        JKThing th = Level.things[thi];
                        if (!Toolbar.IsLayerVisible(th.layer)) continue;
                        for (int i = 0; i < th.vals.Count; i++)
                        {
                            TemplateValue val = th.vals[i];
                            // Only template values whose adjType is Frame have a position to test.
                            // Their index i into th.vals becomes the frame index given to
                            // Do_SelFR.
                            if (val.adjType == AdjType.Frame)
                            {
                                Vec3 v;
                                Orient o;
                                val.GetFrame(out v, out o);
                                if (renderer.IsVertexInRect(v))
                                {
                                    Do_SelFR(thi, i);
                                }
                            }
                        }
                    }
                    break;
            }
            renderer.EndRectPick();
            // Clearing the flag and returning to Select lets the next Alt+left-drag start a new
            // rectangle from scratch.
            RectSelStarted = false;
            SetMouseMode(MouseMode.Select);
        }

        /// <summary>
        /// Only changes the mode, because Do_ProceedDrag has already moved the objects on every
        /// mouse move.
        /// </summary>
        void Do_EndDrag(Vec2 pt)
        {
            SetMouseMode(MouseMode.Select);
        }

        /// <summary>
        /// Acts only after a cleave has been started. The end point is snapped to the nearest
        /// vertex within 0.2 when snaptovertex is set, or else to the grid when SnapToGrid is on.
        /// If pt misses the grid or the line has zero length, nothing changes and CleaveStarted
        /// stays true.
        /// </summary>
        void Do_EndCleave(Vec2 pt, bool snaptovertex)
        {
            if (CleaveStarted)
            {
                Vec3 v;
                if (renderer.GetGridAt(pt, out v))
                {
                    if (snaptovertex)
                    {
                        Utils.GetNearestVX(Level, ref v, 0.2);
                    }
                    else if (SnapToGrid)
                    {
                        renderer.GetNearestGrid(ref v);
                    }
                    Vec3 v1 = CleaveOrg;
                    // A zero-length line from CleaveOrg gives no direction, so no cutting plane
                    // could be made from it.
                    if (MathLib.CompareScalar((v - v1).Magnitude, 0d) != 0)
                    {
                        // The cutting plane contains both the drawn line and the grid normal (^ is
                        // used here as the cross product). For example, grid normal (0,0,1) and a
                        // line from (0,0,0) to (2,0,0) give (0,2,0), which normalises to (0,1,0).
                        Vec3 newNorm = (renderer.GridNormal ^ (v - v1)).Unit;
                        CleaveBy(newNorm, v1);
                        SetMouseMode(MouseMode.Select);
                        CleaveStarted = false;
                    }
                }
            }
        }

        /// <summary>
        /// Cuts the selected objects with the plane through v with normal norm. Each active case
        /// opens an undo record before it changes geometry. Vertex and Thing modes, and any mode
        /// without a case, do nothing and open no undo record.
        /// </summary>
        public void CleaveBy(Vec3 norm, Vec3 v)
        {
            switch (map_mode)
            {
                case MapMode.Sector:
                    Undo.StartUndoRec("Cleave sector(s)");
                    // The current sector is added so it is cleaved even when it is not in the
                    // selection. The whole selection is cleared once every sector has been cut.
                    scsel.AddSC(Cur_SC);
                    for (int i = 0; i < scsel.Count; i++)
                    {
                        Utils.CleaveSector(Level.sectors[scsel.GetSC(i)], norm, v);
                    }
                    scsel.Clear();
                    break;
                case MapMode.Surface:
                    Undo.StartUndoRec("Cleave surface(s)");
                    // As in sector mode, the current surface joins the selection, and the
                    // selection is cleared after every surface has been cut.
                    sfsel.AddSF(Cur_SC, Cur_SF);
                    for (int i = 0; i < sfsel.Count; i++)
                    {
                        int sci, sfi;
                        sfsel.GetSCSF(i, out sci, out sfi);
                        Utils.CleaveSurface(Level.sectors[sci].surfaces[sfi], norm, v);
                    }
                    sfsel.Clear();
                    break;
                case MapMode.Edge:
                    Undo.StartUndoRec("Cleave Edge");
                    // Only the current edge is cut. The edge selection is neither used nor
                    // cleared.
                    Utils.CleaveEdge(Level.sectors[Cur_SC].surfaces[Cur_SF], Cur_ED, norm, v);
                    break;
                case MapMode.Vertex:
                case MapMode.Thing:
                    break;
            }
        }

        /// <summary>
        /// Starts a drag only when pt hits the grid; otherwise the mode stays Select. DragOrg keeps
        /// the grid point under the cursor and DragOrgPos keeps the current object's reference
        /// point. GetDXYZ and Do_ProceedDrag measure every later move from these two values.
        /// </summary>
        void Do_StartDrag(Vec2 pt)
        {
            Vec3 v;
            if (!renderer.GetGridAt(pt, out v)) return;
            SetMouseMode(MouseMode.Drag);
            DragOrg = v;
            DragOrgPos = GetCurObjRefXYZ();
            switch (map_mode) {
                default:
                    break;
                case MapMode.Sector:
                    Undo.StartUndoRec("Drag sector(s)");
                    break;
                case MapMode.Surface:
                    Undo.StartUndoRec("Drag surface(s)");
                    break;
                case MapMode.Edge:
                    Undo.StartUndoRec("Drag edge(s)");
                    break;
                case MapMode.Vertex:
                    Undo.StartUndoRec("Drag vertices");
                    break;
                case MapMode.Light:
                    Undo.StartUndoRec("Drag light(s)");
                    break;
                case MapMode.Thing:
                    Undo.StartUndoRec("Drag thing(s)");
                    break;
                case MapMode.Frame:
                    Undo.StartUndoRec("Drag frame(s)");
                    break;
                case MapMode.Extra:
                    // Extra objects get no undo record. Instead the listener is told with false at
                    // the start of the drag, while TranslateExtras passes true on each move.
                    if (OnExtraMove != null)
                        OnExtraMove(ExtraObjs[Cur_EX], false);
                    break;
            }
        }

        /// <summary>
        /// Returns the point a drag or snap measures from. Sector and Surface use their first
        /// vertex, Edge uses its start vertex, and Frame with Cur_FR == -1 uses the thing itself.
        /// Extra objects of an unrecognised type, and modes with no case, give Vec3.Zero.
        /// </summary>
        public Vec3 GetCurObjRefXYZ()
        {
            switch (map_mode)
            {
                case MapMode.Sector:
                    return Level.sectors[Cur_SC].vertices[0].v;
                case MapMode.Surface:
                    return Level.sectors[Cur_SC].surfaces[Cur_SF].vertices[0].v;
                case MapMode.Vertex:
                    return Level.sectors[Cur_SC].vertices[Cur_VX].v;
                case MapMode.Edge:
                    return Level.sectors[Cur_SC].surfaces[Cur_SF].vertices[Cur_ED].v;
                case MapMode.Thing:
                    return Level.things[Cur_TH].pos;
                case MapMode.Frame:
                    if (Cur_FR == -1) return Level.things[Cur_TH].pos;
                    Vec3 v;
                    Orient o;
                    Level.things[Cur_TH].vals[Cur_FR].GetFrame(out v, out o);
                    return v;
                case MapMode.Light:
                    return Level.lights[Cur_LT].Pos;
                case MapMode.Extra:
                    object e = ExtraObjs[Cur_EX];
                    if (e is Vertex) return (e as Vertex).v;
                    if (e is ExtraLine) return (e as ExtraLine).v1;
                    if (e is Polygon) return (e as Polygon).vertices[0].v;
                    break;
            }
            return Vec3.Zero;
        }

        /// <summary>
        /// RectLastXY starts at the origin, so the rectangle has zero size until the first
        /// Do_ProceedRectSelect.
        /// </summary>
        public void Do_StartRectSelect(Vec2 pt)
        {
            RectSelStarted = true;
            RectOrgXY = pt;
            RectLastXY = RectOrgXY;
            SetMouseMode(MouseMode.RectSelect);
        }

        /// <summary>
        /// In Select mode, a left-button move with Control starts a drag and with Alt starts a
        /// rectangle select; Control is checked first. During a drag, Shift snaps to vertices, Alt
        /// locks to a grid axis, and snapToY picks the Y axis. The coordinate label updates
        /// whenever the cursor is over the grid.
        /// </summary>
        public void DoMouseMove(MouseEventArgs e)
        {
            // The position comes from Control.MousePosition, mapped into renderControl1 client
            // coordinates, rather than from e. Picking therefore always uses render-control
            // coordinates.
            Vec2 v = new Vec2(renderControl1.PointToClient(Control.MousePosition));
            switch (mouse_mode)
            {
                case MouseMode.Select:
                    if (e.Button == MouseButtons.Left && (ModifierKeys & Keys.Control) != 0)
                        Do_StartDrag(v);
                    else
                    if (e.Button == MouseButtons.Left && (ModifierKeys & Keys.Alt) != 0)
                        Do_StartRectSelect(v);
                    // snapToY is reset on each Select-mode move, so axis locking in a new drag
                    // starts on the X axis unless snapToY is set again after the drag begins.
                    snapToY = false;
                    break;
                case MouseMode.Drag:
                    Do_ProceedDrag(v,
                                   (ModifierKeys & Keys.Shift) != 0,
                                   (ModifierKeys & Keys.Alt) != 0,
                                   snapToY);
                    break;
                case MouseMode.Cleave:
                    Do_ProceedCleave(v, (ModifierKeys & Keys.Shift) != 0);
                    break;
                case MouseMode.CreateSector:
                    Do_ProceedCreateSC(v, (ModifierKeys & Keys.Shift) != 0);
                    break;
                case MouseMode.TranslateGrid:
                    Do_TranslateGrid(v);
                    break;
                case MouseMode.TranslateCam:
                    Do_TranslateCam(v);
                    break;
                case MouseMode.RotateCam:
                    Do_RotateCam(v);
                    break;
                case MouseMode.RectSelect:
                    Do_ProceedRectSelect(v);
                    break;
            }
            // The "#0.0000" format prints at least one integer digit and four decimals, so 0.25
            // shows as 0.2500 and -3 as -3.0000.
            if (renderer.GetGridAt(v, out Vec3 xyz))
                PXYZ.Text = "X,Y,Z: " + string.Format("{0:#0.0000}", xyz.x) + ", " + string.Format("{0:#0.0000}", xyz.y) + ", " + string.Format("{0:#0.0000}", xyz.z);
        }

        /// <summary>
        /// Moves the grid origin to where pt meets the plane through CamPos with normal ZVec. Each
        /// coordinate is floored to a multiple of GridMoveStep: with a step of 0.5, mf is 2, so 1.3
        /// becomes floor(2.6)/2 = 1.0 and -0.2 becomes floor(-0.4)/2 = -0.5. If pt does not meet
        /// the plane, the grid stays where it is.
        /// </summary>
        public void Do_TranslateGrid(Vec2 pt)
        {
            Vec3 v;
            if (!renderer.GetXYZOnPlaneAt(pt, renderer.ZVec, renderer.CamPos, out v)) return;
            double mf = 1.0 / GlobalVars.GridMoveStep;
            v.x = Math.Floor(v.x * mf) / mf;
            v.y = Math.Floor(v.y * mf) / mf;
            v.z = Math.Floor(v.z * mf) / mf;
            renderer.GridPos = v;
        }

        public void Do_StartTranslateCam(Vec2 pt)
        {
            // The guard keeps CamOrgXY from being reset while a pan is already running.
            if (mouse_mode == MouseMode.TranslateCam) return;
            CamOrgXY = pt;
            SetMouseMode(MouseMode.TranslateCam);
        }

        /// <summary>
        /// Both screen points are mapped onto the same camera-facing plane, and the camera moves by
        /// their difference. CamOrgXY is then set to pt, so each mouse move adds only the step
        /// since the previous move.
        /// </summary>
        public void Do_TranslateCam(Vec2 pt)
        {
            Vec3 v1;
            renderer.GetXYZOnPlaneAtNew(CamOrgXY, renderer.ZVec, renderer.CamPos, out v1);
            Vec3 v2;
            renderer.GetXYZOnPlaneAtNew(pt, renderer.ZVec, renderer.CamPos, out v2);
            renderer.CamPos += (v2 - v1);
            CamOrgXY = pt;
        }

        /// <summary>
        /// Moves the preview end point of a new sector, using the same vertex-or-grid snapping as
        /// the cleave. Unlike Do_ProceedCleave, it does not update LastXY.
        /// </summary>
        public void Do_ProceedCreateSC(Vec2 pt, bool snaptovertex)
        {
            if (!SCCreateStarted) return;
            Vec3 v;
            if (renderer.GetGridAt(pt, out v))
            {
                if (snaptovertex)
                {
                    Utils.GetNearestVX(Level, ref v, 0.2);
                }
                else if (SnapToGrid)
                {
                    renderer.GetNearestGrid(ref v);
                }
                DrawToXY = renderer.ProjectPoint(v);
            }
        }

        /// <summary>
        /// GetDXYZ gives the total offset from the drag start. Subtracting how far the object has
        /// already moved turns that into the step for this move. For example, with DragOrgPos
        /// (0,0,0), the object already at (1,0,0) and a wanted total of (3,0,0), d = (0,0,0) -
        /// (1,0,0) + (3,0,0) = (2,0,0), which puts the reference at (3,0,0). Snapping is therefore
        /// worked out from the start position, so earlier snaps do not pile up.
        /// </summary>
        public void Do_ProceedDrag(Vec2 pt, bool snaptovx, bool snaptoaxis, bool yaxis)
        {
            Vec3 f;
            if (!renderer.GetGridAt(pt, out f)) return;
            Vec3 r = DragOrgPos;
            Vec3 d = GetDXYZ(r, f, snaptovx, snaptoaxis, yaxis);

            r = GetCurObjRefXYZ();
            d = DragOrgPos - r + d;
            switch (map_mode)
            {
                case MapMode.Sector:
                    Utils.TranslateSectors(Level, scsel, Cur_SC, d);
                    break;
                case MapMode.Surface:
                    Utils.TranslateSurfaces(Level, sfsel, Cur_SC, Cur_SF, d);
                    break;
                case MapMode.Vertex:
                    Utils.TranslateVertices(Level, vxsel, Cur_SC, Cur_VX, d);
                    break;
                case MapMode.Edge:
                    Utils.TranslateEdges(Level, edsel, Cur_SC, Cur_SF, Cur_ED, d);
                    break;
                case MapMode.Thing:
                    Utils.TranslateThings(Level, thsel, Cur_TH, d, GlobalVars.MoveFrames);
                    break;
                case MapMode.Frame:
                    // Cur_FR == -1 means the thing itself is current, so the thing moves while its
                    // frames stay where they are.
                    if (Cur_FR == -1) Utils.TranslateThingKeepFrame(Level, Cur_TH, d);
                    else Utils.TranslateFrames(Level, frsel, Cur_TH, Cur_FR, d);
                    break;
                case MapMode.Light:
                    Utils.TranslateLights(Level, ltsel, Cur_LT, d);
                    break;
                case MapMode.Extra:
                    TranslateExtras(Cur_EX, d);
                    break;
            }
        }

        /// <summary>
        /// Finds the sector that holds thing n and stores it in th.sec, or null when none is found.
        /// ThingChanged is called in both cases, and the result says whether a sector was found.
        /// </summary>
        public bool LayerThing(int n)
        {
            JKThing th = Level.things[n];
            int sci = Utils.FindSectorForThing(th);
            if (sci == -1)
            {
                th.sec = null;
            }
            else
            {
                th.sec = Level.sectors[sci];
            }
            ThingChanged(th);
            return (sci != -1);
        }
        
        /// <summary>
        /// Moves the extra object by d according to its runtime type. A line moves both end points
        /// and a polygon moves each vertex. The listener is told afterwards with true, whatever the
        /// type.
        /// </summary>
        void TranslateExtras(int curex, Vec3 d)
        {
            object o = ExtraObjs[curex];
            if (o is Vertex) (o as Vertex).v += d; 
            if (o is ExtraLine)
            {
                (o as ExtraLine).v1 += d;
                (o as ExtraLine).v2 += d;
            }
            if (o is Polygon)
            {
                foreach (Vertex v in (o as Polygon).vertices)
                {
                    v.v += d;
                }
            }
            if (OnExtraMove != null)
                OnExtraMove(o, true);
        }

        /// <summary>
        /// Starts from the raw offset d = f - DragOrg. With snaptoaxis, d is projected onto
        /// GridXVec and GridYVec by dot products and only one component is kept. For example, with
        /// axes (1,0,0) and (0,1,0) and d = (3,2,0), pd is (3,2), so the result is (3,0,0), or
        /// (0,2,0) when yaxis is set.
        /// </summary>
        public Vec3 GetDXYZ(Vec3 r, Vec3 f, bool snaptovx, bool snaptoaxis, bool yaxis)
        {
            Vec3 d = f - DragOrg;
            if (snaptoaxis)
            {
                Vec2 pd = default(Vec2);
                pd.x = renderer.GridXVec.x * d.x + renderer.GridXVec.y * d.y + renderer.GridXVec.z * d.z;
                pd.y = renderer.GridYVec.x * d.x + renderer.GridYVec.y * d.y + renderer.GridYVec.z * d.z;
                if (yaxis)
                {
                    d.x = renderer.GridYVec.x * pd.y;
                    d.y = renderer.GridYVec.y * pd.y;
                    d.z = renderer.GridYVec.z * pd.y;
                }
                else
                {
                    d.x = renderer.GridXVec.x * pd.x;
                    d.y = renderer.GridXVec.y * pd.x;
                    d.z = renderer.GridXVec.z * pd.x;
                }
                // Projects the moved reference point r + d along the grid normal onto the grid
                // plane and snaps that projection. Only the correction is added to d, so any
                // distance off the plane is kept. For example, on the plane z = 0, r + d =
                // (1.3,0.7,2) projects to (1.3,0.7,0); if GetNearestGrid returns (1,1,0), d gains
                // (-0.3,0.3,0) and the point lands at (1,1,2).
                if (SnapToGrid)
                {
                    // The grid normal times GridPos gives the plane's offset term for PlaneLineXn;
                    // the line runs from r + d one normal length along GridNormal.
                    double flen = renderer.GridNormal * renderer.GridPos;
                    Vec3 intsect;
                    Utils.PlaneLineXn(renderer.GridNormal, flen, r + d, r + d + renderer.GridNormal, out intsect);
                    Vec3 nest = intsect;
                    renderer.GetNearestGrid(ref nest);
                    d = nest - intsect + d;
                }
                return d;
            }
            // Vertex snapping takes priority over grid snapping. If no vertex lies within 0.2 of r
            // + d, the unsnapped offset is returned. Otherwise d is set so that the reference
            // point lands exactly on that vertex.
            if (snaptovx)
            {
                Vec3 nstvx = r + d;
                if (!Utils.GetNearestVX(Level, ref nstvx, 0.2))
                {
                    return d;
                }
                else d = nstvx - r;
            }
            else if (SnapToGrid)
            {
                double flen = renderer.GridNormal * renderer.GridPos;
                Vec3 intsect;
                Utils.PlaneLineXn(renderer.GridNormal, flen, r + d, r + d + renderer.GridNormal, out intsect);
                Vec3 nest = intsect;
                renderer.GetNearestGrid(ref nest);
                d = nest - intsect + d;
            }
            return d;
        }

        /// <summary>
        /// Only records the latest corner; objects are picked when Do_EndRectSelect runs.
        /// </summary>
        public void Do_ProceedRectSelect(Vec2 pt)
        {
            RectLastXY = pt;
        }

        /// <summary>
        /// Moves the preview end of the cleave line with the same snapping as Do_EndCleave. It also
        /// copies the point into LastXY.
        /// </summary>
        public void Do_ProceedCleave(Vec2 pt, bool snaptovertex)
        {
            if (!CleaveStarted) return;
            Vec3 v;
            if (renderer.GetGridAt(pt, out v))
            {
                if (snaptovertex)
                {
                    Utils.GetNearestVX(Level, ref v, 0.2);
                }
                else if (SnapToGrid)
                {
                    renderer.GetNearestGrid(ref v);
                }
                DrawToXY = renderer.ProjectPoint(v);
                LastXY = DrawToXY;
            }
        }

        /// <summary>
        /// Returns null when the point, in renderControl1 coordinates, lies outside
        /// this.ClientRectangle.
        /// </summary>
        public Vec2? GetMousePos()
        {
            Point pt = renderControl1.PointToClient(Cursor.Position);
            if (!this.ClientRectangle.Contains(pt)) return null;
            return new Vec2(pt);
        }

        /// <summary>
        /// d is the screen offset since Do_StartRotateCam, applied to the saved starting
        /// orientation, so the rotation does not build up from move to move. In the Old scheme,
        /// pixels go straight into roll and pitch: 10 pixels right adds 10 to roll. In the other
        /// scheme, the horizontal offset turns the X/Y axis pair and the vertical offset turns the
        /// Y/Z pair, before Z and then X are applied.
        /// </summary>
        public void Do_RotateCam(Vec2 pt)
        {
            Vec2 d = pt - GOrgXY;
            if (GlobalVars.MapRot == GlobalVars.MapRotation.Old)
            {
                camOrient.roll = GOrg.roll + d.x;
                camOrient.pitch = GOrg.pitch + d.y;
                SetRendFromPYR();
            }
            else
            {
                Vec3 xo = OrgX;
                Vec3 yo = OrgY;
                Vec3 zo = OrgZ;
                RotAxisAngle(ref xo, ref yo, +d.x);
                RotAxisAngle(ref yo, ref zo, +d.y);
                renderer.SetZ(zo);
                renderer.SetX(xo);
            }
        }

        /// <summary>
        /// Records the screen origin, the pitch/yaw/roll and all three camera axes before entering
        /// RotateCam. The guard keeps that snapshot from being overwritten while the rotation is
        /// running.
        /// </summary>
        public void Do_StartRotateCam(Vec2 pt)
        {
            if (mouse_mode == MouseMode.RotateCam) return;
            GOrgXY = pt;
            GOrg = camOrient;
            OrgX = renderer.XVec;
            OrgY = renderer.YVec;
            OrgZ = renderer.ZVec;
            SetMouseMode(MouseMode.RotateCam);
        }

        protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs e)
        {
            DoPreviewKeyDown(e);
        }

        /// <summary>
        /// Marks a key as an input key so the form receives it, unless it is a listed modifier or
        /// function key or Shift, Control or Alt is held. Those keys are left to normal processing.
        /// </summary>
        public void DoPreviewKeyDown(PreviewKeyDownEventArgs e)
        {
            List<Keys> keys = new List<Keys>
            {
                Keys.Control,
                Keys.Alt,
                Keys.Shift,
                Keys.F1,
                Keys.F2,
                Keys.F3,
                Keys.F5,
                Keys.F6,
                Keys.F11,
                Keys.F12,
            };
            if (keys.Contains(e.KeyCode)) return;
            if ((Control.ModifierKeys & (Keys.Shift | Keys.Control | Keys.Alt)) != 0) return;
            e.IsInputKey = true;
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            DoKeyUp(e);
        }

        /// <summary>
        /// Releasing G, R or Space returns whatever mode is active to Select.
        /// </summary>
        public void DoKeyUp(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.G || e.KeyCode == Keys.R || e.KeyCode == Keys.Space)
                SetMouseMode(MouseMode.Select);
        }

        /// <summary>
        /// Sector, Thing and Light modes move forward, wrapping from the last index to 0 and
        /// skipping hidden layers. For example, with 3 sectors, Cur_SC = 2 and sector 0 hidden, the
        /// loop moves to 0, skips it and selects 1. If the loop comes back to the start index,
        /// nothing changes. Surface, Vertex, Edge and Extra modes pass index + 1 to their setters
        /// without checking the range here.
        /// </summary>
        public void NextObject()
        {
            switch (map_mode)
            {
                case MapMode.Sector:
                    int si = Cur_SC;
                    int sc = si;
                    do
                    {
                        if (sc >= Level.sectors.Count - 1) sc = 0;
                        else sc++;
                        if (si == sc) return;
                    } while (!Toolbar.IsLayerVisible(Level.sectors[sc].layer));
                    SetCurSC(sc);
                    break;
                case MapMode.Surface:
                    SetCurSF(Cur_SC, Cur_SF + 1);
                    break;
                case MapMode.Vertex:
                    SetCurVX(Cur_SC, Cur_VX + 1);
                    break;
                case MapMode.Edge:
                    SetCurED(Cur_SC, Cur_SF, Cur_ED + 1);
                    break;
                case MapMode.Thing:
                    int ti = Cur_TH;
                    int thi = ti;
                    do
                    {
                        if (thi >= Level.things.Count - 1) thi = 0;
                        else thi++;
                        if (ti == thi) return;
                    } while (!Toolbar.IsLayerVisible(Level.things[thi].layer));
                    SetCurTH(thi);
                    break;
                case MapMode.Frame:
                    JKThing th = Level.things[Cur_TH];
                    // NextFrame picks which value index follows Cur_FR, and the result is stored
                    // before SetCurFR is called.
                    Cur_FR = th.NextFrame(Cur_FR);
                    SetCurFR(Cur_TH, Cur_FR);
                    break;
                case MapMode.Light:
                    int lti = Cur_LT;
                    int lt = lti;
                    do
                    {
                        if (lt >= Level.lights.Count - 1) lt = 0;
                        else lt++;
                        if (lti == lt) return;
                    } while (!Toolbar.IsLayerVisible(Level.lights[lt].layer));
                    SetCurLT(lt);
                    break;
                case MapMode.Extra:
                    SetCurEX(Cur_EX + 1);
                    break;
            }
        }

        /// <summary>
        /// Mirrors NextObject: the index goes down and wraps from 0 to the last index, skipping
        /// hidden layers, and stops without change when it comes back to the start.
        /// </summary>
        public void PreviousObject()
        {
            switch (map_mode)
            {
                case MapMode.Sector:
                    int si = Cur_SC;
                    int sc = si;
                    do
                    {
                        if (sc < 1) sc = Level.sectors.Count - 1;
                        else sc--;
                        if (si == sc) return;
                    } while (!Toolbar.IsLayerVisible(Level.sectors[sc].layer));
                    SetCurSC(sc);
                    break;
                case MapMode.Surface:
                    SetCurSF(Cur_SC, Cur_SF - 1);
                    break;
                case MapMode.Vertex:
                    SetCurVX(Cur_SC, Cur_VX - 1);
                    break;
                case MapMode.Edge:
                    SetCurED(Cur_SC, Cur_SF, Cur_ED - 1);
                    break;
                case MapMode.Thing:
                    int ti = Cur_TH;
                    int thi = ti;
                    do
                    {
                        if (thi < 1) thi = Level.things.Count - 1;
                        else thi--;
                        if (ti == thi) return;
                    } while (!Toolbar.IsLayerVisible(Level.things[thi].layer));
                    SetCurTH(thi);
                    break;
                case MapMode.Frame:
                    JKThing th = Level.things[Cur_TH];
                    // Cur_FR == -1 (the thing itself) jumps to the last index in vals; any other
                    // value steps back through PrevFrame.
                    if (Cur_FR == -1) Cur_FR = th.vals.Count - 1;
                    else Cur_FR = th.PrevFrame(Cur_FR);
                    SetCurFR(Cur_TH, Cur_FR);
                    break;
                case MapMode.Light:
                    int lti = Cur_LT;
                    int lt = lti;
                    do
                    {
                        if (lt < 1) lt = Level.lights.Count - 1;
                        else lt--;
                        if (lti == lt) return;
                    } while (!Toolbar.IsLayerVisible(Level.lights[lt].layer));
                    SetCurLT(lt);
                    break;
                case MapMode.Extra:
                    SetCurEX(Cur_EX - 1);
                    break;
            }
        }

        /// <summary>
        /// Starts from the current grid origin, normal and X direction and overrides only what the
        /// current object defines. Surface and Edge set all three from the surface normal and the
        /// chosen edge. Extra mode and modes with no case re-apply the unchanged values.
        /// </summary>
        public void SnapGridToObject()
        {
            Vec3 gNorm = renderer.GridNormal;
            Vec3 gXVec = renderer.GridXVec;
            Vec3 gPos = renderer.GridPos;

            switch (map_mode)
            {
                case MapMode.Sector:
                    gPos = Level.sectors[Cur_SC].vertices[0].v;
                    break;
                case MapMode.Surface:
                    JKSurface sf = Level.sectors[Cur_SC].surfaces[Cur_SF];
                    Vec3 v1 = sf.vertices[0].v;
                    Vec3 v2 = sf.vertices[1].v;
                    gPos = v1;
                    gNorm = sf.normal;
                    gXVec = v2 - v1;
                    break;
                case MapMode.Edge:
                    sf = Level.sectors[Cur_SC].surfaces[Cur_SF];
                    v1 = sf.vertices[Cur_ED].v;
                    Vec3 v2b = sf.vertices[sf.NextVX(Cur_ED)].v;
                    gPos = v1;
                    gNorm = sf.normal;
                    gXVec = v2b - v1;
                    break;
                case MapMode.Vertex:
                    // The current vertex is added only long enough to build a plane, and the index
                    // AddVX returns is handed to DeleteN afterwards.
                    int index = vxsel.AddVX(Cur_SC, Cur_VX);
                    // The normal is taken only when exactly three vertices are selected. For
                    // example, p1 = (0,0,0), p2 = (1,0,0) and p3 = (1,1,0) give an X vector of
                    // (1,0,0), a side of (0,1,0) and a normal of (0,0,1).
                    if (vxsel.Count == 3)
                    {
                        int sc, vx;
                        vxsel.GetSCVX(0, out sc, out vx);
                        Vec3 p1 = Level.sectors[sc].vertices[vx].v;
                        vxsel.GetSCVX(1, out sc, out vx);
                        Vec3 p2 = Level.sectors[sc].vertices[vx].v;
                        gXVec = p2 - p1;
                        vxsel.GetSCVX(2, out sc, out vx);
                        p1 = Level.sectors[sc].vertices[vx].v;
                        Vec3 side = p1 - p2;
                        gNorm = gXVec ^ side;
                    }
                    vxsel.DeleteN(index);
                    gPos = Level.sectors[Cur_SC].vertices[Cur_VX].v;
                    break;
                case MapMode.Thing:
                    gPos = Level.things[Cur_TH].pos;
                    break;
                case MapMode.Frame:
                    if (Cur_FR == -1) gPos = Level.things[Cur_TH].pos;
                    else
                    {
                        Orient o;
                        Level.things[Cur_TH].vals[Cur_FR].GetFrame(out gPos, out o);
                    }
                    break;
                case MapMode.Light:
                    gPos = Level.lights[Cur_LT].Pos;
                    break;
            }
            // The origin, normal and X direction are applied in this order after the switch,
            // whatever the mode.
            renderer.GridPos = gPos;
            renderer.SetGridNormal(gNorm);
            renderer.SetGridXNormal(gXVec);
        }
    }
}
