/*
 * Runs the editor's per-tick update, draws the 2D map view, and handles project save, GOB
 * extraction and a few tools. Process is the frame driver: it checks the selection, applies
 * pending edits, syncs cameras with the 3D preview and the game, manages the background lighting
 * thread, advances the renderer and then calls Redraw. Redraw sets up GL state and an offscreen
 * buffer, calls DrawInternal for world geometry, switches to a pixel-space projection for DrawGUI,
 * and then presents the frame. The lighting worker and the UI thread share the flags
 * wantCalcLight, lightsDirty, calcingLights, lightsFinished and calcLightProgress, and neither
 * side locks them. Saving and extraction copy GOB entries to disk only when they resolve inside
 * the target directory, then write templates and the .jed level.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Valvilio.GUI;

namespace Valvilio.NED {
    public partial class NedMain : BaseForm {

        /// <summary>
        /// Called at the start of every Process tick, before DrawInternal indexes arrays with
        /// Cur_SC, Cur_SF and the other cursor values. When the current selection no longer matches
        /// the level, it re-applies the current map mode.
        /// </summary>
        public void VerifySelection() {
            if (!IsSelValid)
                SetMapMode(map_mode);
        }

        /// <summary>
        /// Each call handles one frame: it measures the time since the last call, updates state,
        /// advances the renderer and redraws. Every Process call ends in a Redraw unless it returns
        /// early.
        /// </summary>
        public void Process() {
            long Ticks = PerfTimer.Timestamp;
            double dTime = PerfTimer.TimeBetween(lastTimestamp, Ticks);
            // A zero or negative interval returns before lastTimestamp is stored, so the next call
            // measures from the same older timestamp.
            if (dTime <= 0)
                return;
            double dSec;
            // The renderer step is capped at 50 ms so a long stall does not produce one huge jump.
            // For example, a 0.2 s gap becomes dSec = 0.05, while 0.016 s passes through
            // unchanged.
            if (dTime > 0.05)
                dSec = 0.05;
            else
                dSec = dTime;
            lastTimestamp = Ticks;
            VerifySelection();

            VerifyMultiSelection();

            // updatestuff is a one-shot request flag. It is cleared before EditObject runs, so a
            // request raised during that call is still handled on the next tick.
            if (updatestuff) {
                updatestuff = false;
                EditObject();
            }

            #region Camera Syncing
            // Camera sync only runs while the game side is running and the sync option is on.
            // Otherwise the neo checkbox is left exactly as it is.
            if (ValvilioMain.ValvilioRunning && GlobalVars.ValvilioSyncCameras) {
                if (NedFocused && GlobalVars.Preview3D.Visible && (GlobalVars.Preview3D.renderer != null)) {
                    if (Game.LocalPlayer != null) {
                        Game.LocalPlayer.Teleport(GlobalVars.Preview3D.renderer.CamPos);
                        // Pitch and yaw are negated when copied from the preview camera to the
                        // player's aim, because the two use opposite angle signs.
                        Game.LocalPlayer.SetAimPitch(-GlobalVars.Preview3D.renderer.CamOrient.pitch);
                        Game.LocalPlayer.SetAimYaw(-GlobalVars.Preview3D.renderer.CamOrient.yaw);
                    }
                    // WasNeo holds the user's own neo setting, captured only once when sync first
                    // takes over. Repeated ticks then do not overwrite it with the forced true
                    // value.
                    if (!Program.MainForm.WasNeo.HasValue)
                        Program.MainForm.WasNeo = Program.MainForm.neo.Checked;

                    Program.MainForm.neo.Checked = true;
                }
                else {
                    // When NED loses focus or the preview hides, the saved setting is restored and
                    // WasNeo is cleared. The next sync therefore captures a fresh value.
                    if (Program.MainForm.WasNeo.HasValue) {
                        Program.MainForm.neo.Checked = Program.MainForm.WasNeo.Value;
                        Program.MainForm.WasNeo = null;
                    }
                }
            }
            #endregion

            // While automatic lighting is on, the worker thread is started lazily, once, and this
            // method only reads the flags it publishes. The sector and level change notifications
            // run here on the UI thread after a finished pass.
            if (GlobalVars.CalculateLightsAuto) {
                wantCalcLight = true;
                if (calcLightThread == null) {
                    calcLightThread = new System.Threading.Thread(CalcLightThread);
                    calcLightThread.Start();
                }
                #region Additional runs where the calc thread is running
                if (calcingLights && !disableLightCalc)
                    PNEDStatus.Text = "Calculating light " + calcLightProgress + "%...";

                // lightsFinished is consumed here. Resetting it first ensures each completed pass
                // triggers exactly one round of SectorChanged calls for every sector plus one
                // LevelChanged.
                if (lightsFinished) {
                    lightsFinished = false;
                    PNEDStatus.Text = "Idle";
                    foreach (JKSector sc in Level.sectors)
                        SectorChanged(sc, false);
                    LevelChanged(false);
                }
                #endregion
            }
            else {
                wantCalcLight = false;
                // The reference is dropped here only once the thread has ended. A running thread
                // stops on its own after its current sleep, once it sees wantCalcLight is false.
                if (calcLightThread != null && !calcLightThread.IsAlive)
                    calcLightThread = null;
                // The status text is cleared only when it is non-empty, so the label is not
                // written again on every tick while lighting is off.
                if (!string.IsNullOrEmpty(PNEDStatus.Text))
                    PNEDStatus.Text = string.Empty;
            }

            // renderer is null until the render control has a renderer, so this step and Redraw
            // both do nothing before that point.
            if (renderer != null)
                renderer.Process(dSec);
            Redraw();
        }

        /// <summary>
        /// This property is true whenever light calculation is turned off or an edit has marked the
        /// lights dirty again. In either case the pass now in progress covers out-of-date input.
        /// </summary>
        public bool WantLightCalcCancel {
            get { return (disableLightCalc || lightsDirty); }
        }

        /// <summary>
        /// This is the worker loop. It wakes every 350 ms, runs a full lighting pass only when
        /// lightsDirty is set, and exits once wantCalcLight goes false or NED stops running.
        /// </summary>
        void CalcLightThread() {
            while (wantCalcLight) {
                if (!NedRunning) {
                    wantCalcLight = false;
                    break;
                }

                if (!disableLightCalc) {
                    if (lightsDirty) {
                        #region CalcAndStuff
                        calcLightProgress = 0;
                        calcingLights = true;
                        // lightsDirty is cleared before the pass starts, not after. An edit made
                        // during the calculation sets it again and is caught by the check below.
                        lightsDirty = false;
                        // The multi-selection is filled with every sector index, so each pass
                        // relights the whole level, not only the changed sectors.
                        SCMultiSel scmult = new SCMultiSel();
                        for (int i = 0; i < Level.sectors.Count; i++)
                            scmult.AddSC(i);
                        if (GlobalVars.NewLightCalc)
                            Utils.CalcLightingNew(Level, scmult, true);
                        else
                            Utils.CalcLighting(Level, scmult, true);
                        // If the level changed while lights were being calculated, the result is
                        // treated as stale. Progress drops to 0 and no finish is reported, and the
                        // next loop iteration runs a new pass.
                        if (lightsDirty) {
                            calcLightProgress = 0;
                            lightsFinished = false;
                        }
                        else {
                            calcLightProgress = 100;
                            lightsFinished = true;
                        }
                        calcingLights = false;
                        #endregion
                    }
                }
                else
                    lightsFinished = false;

                System.Threading.Thread.Sleep(350);
            }

            // The thread clears its own reference on exit, so a later Process tick with automatic
            // lighting on starts a new one.
            calcLightThread = null;
        }

        public Renderer renderer { get { return renderControl1.renderer; } }

        /// <summary>
        /// Draws one frame into the render control. It returns early when there is no renderer or
        /// the form is hidden. All GL calls are made inside the renderer's context scope.
        /// </summary>
        public void Redraw() {
            if (renderer == null)
                return;
            if (!Visible)
                return;
            using (renderer.Context) {
                bool Enhanced = true;
                if (Enhanced) {
                    gl.Enable(gl.LINE_SMOOTH);
                    gl.Enable(gl.POINT_SMOOTH);
                    gl.Enable(gl.POLYGON_SMOOTH);
                }
                else {
                    gl.Disable(gl.LINE_SMOOTH);
                    gl.Disable(gl.POINT_SMOOTH);
                    gl.Disable(gl.POLYGON_SMOOTH);
                }
                // The scene is drawn into the renderer's FBO at the form size, with 4 passed as
                // the last argument when smoothing is enabled. PopFBO below resolves it before the
                // swap.
                renderer.PushFBO(renderer.fbo, renderer, Width, Height, Enhanced ? 4 : 1);
                renderer.SetViewport(renderControl1.ClientRectangle.Width, renderControl1.ClientRectangle.Height);
                gl.ClearColor(GlobalVars.clMapBack);
                gl.Clear(gl.COLOR_BUFFER_BIT | gl.DEPTH_BUFFER_BIT);

                // Stencil, blend and texture state are pushed here and each is popped after the
                // FBO is resolved. Depth testing is off, so draw order alone decides what ends up
                // on top in DrawInternal.
                renderer.PushStencil(RendererBase.Stencil.Off);
                renderer.PushBlend(RendererBase.Blend.Normal);
                renderer.PushTextureEnable(true);
                gl.Disable(gl.DEPTH_TEST);
                gl.BlendFunc(gl.SRC_ALPHA, gl.ONE_MINUS_SRC_ALPHA);

                renderer.BeginScene();
                DrawInternal();
                renderer.EndScene();

                // After the scene, the projection is replaced with an orthographic matrix built
                // from the control's client rectangle and the modelview is reset. DrawGUI
                // therefore draws in the same coordinates as the mouse positions it uses.
                gl.MatrixMode(gl.PROJECTION);
                gl.LoadMatrixd((double[])Mat4.Ortho(new Box2(this.renderControl1.ClientRectangle)));
                gl.MatrixMode(gl.MODELVIEW);
                gl.LoadIdentity();
                DrawGUI();

                RendererBase.FinishFBOStruct fss = new RendererBase.FinishFBOStruct();
                // resolveOverride is set to 0 explicitly, not left to the struct's default
                // construction.
                fss.resolveOverride = 0;
                renderer.PopFBO(fss);

                renderer.PopBlend();
                renderer.PopTextureEnable();
                renderer.PopStencil();

                gl.SwapBuffers(renderer.hDC);
            }
        }

        /// <summary>
        /// Draws overlays for active mouse operations: a line from the cleave or sector-create
        /// origin to the cursor, and the rubber-band selection rectangle.
        /// </summary>
        void DrawGUI() {
            if (CleaveStarted || SCCreateStarted)
                renderer.DrawLine(CleaveOrgXY, DrawToXY, Color4.red());
            if (RectSelStarted) {
                // The rectangle starts from Box2.Expandable and grows to contain both corners. It
                // comes out correct whichever direction the user dragged, for example from (50,10)
                // to (20,40) gives the box 20..50 by 10..40.
                Box2 r = Box2.Expandable;
                r.Expand(RectOrgXY);
                r.Expand(RectLastXY);
                renderer.DrawRectangle(r, Color4.red());
            }
        }

        void DrawThing(JKThing thing) {
            DrawThingAt(thing, thing.pos, thing.orient);
        }

        /// <summary>
        /// Every call draws the thing's point at the given position. A box or model outline is
        /// added only in the Boxes or Wireframes view, and any other ThingView value shows the
        /// point alone.
        /// </summary>
        void DrawThingAt(JKThing thing, Vec3 pos, Orient orient) {
            renderer.DrawVertex(pos);

            switch (GlobalVars.ThingView) {
                case ThingView.Boxes:
                    // A box without area, or a missing model, ends the method after the point is
                    // drawn, so those things show only as a dot.
                    if (!thing.box.HasArea)
                        return;
                    renderer.DrawPolygonsAt(thing.box.Faces, pos, orient);
                    break;
                case ThingView.Wireframes:
                    if (thing.model == null)
                        return;
                    foreach (JKModel.Mesh mesh in thing.model.meshes) {
                        renderer.DrawPolygonsAt(mesh.faces, pos, orient);
                    }
                    break;
            }
        }

        /// <summary>
        /// Draws the map in layers: grid, vertices in vertex mode, sector geometry, things, lights,
        /// frames, extra objects and the preview camera. Then come the multi-selection and finally
        /// the current selection. With depth testing off, each later layer paints over the earlier
        /// ones.
        /// </summary>
        void DrawInternal() {
            //general
            gl.PointSize(1f);
            renderer.SetColor(GlobalVars.clGrid);
            renderer.DrawGrid();

            //vertices
            if (map_mode == MapMode.Vertex) {
                gl.PointSize(4f);
                renderer.SetColor(GlobalVars.clVertex);
                foreach (JKSector sc in Level.sectors) {
                    if (Toolbar.IsLayerVisible(sc.layer))
                        renderer.DrawVertices(sc.vertices);
                }
                gl.PointSize(1f);
            }

            // Sector surfaces are drawn twice, with opposite face culling and a different color
            // each time. Faces pointing toward or away from the viewer therefore get separate
            // colors. Sectors on hidden layers are skipped in both passes.
            renderer.SetColor(GlobalVars.clMapGeoBack);
            renderer.SetCulling(Renderer.CullMode.Back);
            foreach (JKSector sc in Level.sectors) {
                if (Toolbar.IsLayerVisible(sc.layer))
                    renderer.DrawPolygons(sc.surfaces);
            }
            renderer.SetColor(GlobalVars.clMapGeo);
            renderer.SetCulling(Renderer.CullMode.Front);
            foreach (JKSector sc in Level.sectors) {
                if (Toolbar.IsLayerVisible(sc.layer))
                    renderer.DrawPolygons(sc.surfaces);
            }
            renderer.SetCulling(Renderer.CullMode.None);

            //things
            gl.PointSize(4f);
            // By C# precedence this reads (!ThingsHidden && !AllSectors3DOPreview) || thing mode.
            // Thing mode always shows things, even when they are hidden or the 3DO preview flag is
            // set.
            if (!ThingsHidden && !AllSectors3DOPreview || (map_mode == MapMode.Thing)) {
                renderer.SetColor(GlobalVars.clThing);
                foreach (JKThing th in Level.things)
                    if (Toolbar.IsLayerVisible(th.layer))
                        DrawThing(th);
            }
            // Lights follow the same pattern: they are shown unless hidden, and always shown in
            // light mode.
            if (!LightsHidden || (map_mode == MapMode.Light)) {
                renderer.SetColor(GlobalVars.clLight);
                foreach (JedLight lt in Level.lights) {
                    if (Toolbar.IsLayerVisible(lt.layer))
                        renderer.DrawVertex(lt.Pos);
                }
            }

            // Frame mode marks each visible thing's position and every frame value it carries.
            // DrawFrame ignores template values that are not frames.
            if (map_mode == MapMode.Frame) {
                renderer.SetColor(GlobalVars.clFrame);
                renderer.SetPointSize(4.0);
                foreach (JKThing th in Level.things) {
                    if (Toolbar.IsLayerVisible(th.layer)) {
                        renderer.DrawVertex(th.pos);
                        foreach (TemplateValue tp in th.vals)
                            DrawFrame(tp);
                    }
                }
            }

            //extra
            renderer.SetColor(GlobalVars.clExtra);
            renderer.SetCulling(Renderer.CullMode.None);
            // Extra objects are type-tested in the order Vertex, ExtraLine, Polygon. An object of
            // any other type is silently not drawn.
            foreach (Object o in ExtraObjs) {
                if (o is Vertex)
                    renderer.DrawVertex((o as Vertex).v);
                else if (o is ExtraLine)
                    renderer.DrawLine((o as ExtraLine).v1, (o as ExtraLine).v2);
                else if (o is Polygon)
                    renderer.DrawPolygon((o as Polygon));
            }

            // The 3D preview's camera position is marked with a small circle of radius 0.1, so the
            // user can see where the preview is looking from.
            if (GlobalVars.Preview3D.renderer != null) {
                renderer.DrawCircle(GlobalVars.Preview3D.renderer.CamPos, .1);
            }

            //selection
            switch (map_mode) {
                // Multi-selected sectors, surfaces and edges use the same two-pass,
                // opposite-culling scheme as the base geometry, in the selection colors.
                case MapMode.Sector:
                    //background
                    renderer.SetColor(GlobalVars.clMSelBack);
                    renderer.SetCulling(Renderer.CullMode.Back);
                    for (int i = 0; i < scsel.Count; i++) {
                        JKSector sc = Level.sectors[scsel.GetSC(i)];
                        renderer.DrawPolygons(sc.surfaces);
                    }
                    //foreground
                    renderer.SetColor(GlobalVars.clMSel);
                    renderer.SetCulling(Renderer.CullMode.Front);
                    for (int i = 0; i < scsel.Count; i++) {
                        JKSector sc = Level.sectors[scsel.GetSC(i)];
                        renderer.DrawPolygons(sc.surfaces);
                    }
                    break;
                case MapMode.Surface:
                    renderer.SetColor(GlobalVars.clMSelBack);
                    renderer.SetCulling(Renderer.CullMode.Back);
                    for (int i = 0; i < sfsel.Count; i++) {
                        int sci, sfi;
                        sfsel.GetSCSF(i, out sci, out sfi);
                        JKSurface sf = Level.sectors[sci].surfaces[sfi];
                        renderer.DrawPolygon(sf);
                    }
                    renderer.SetColor(GlobalVars.clMSel);
                    renderer.SetCulling(Renderer.CullMode.Front);
                    for (int i = 0; i < sfsel.Count; i++) {
                        int sci, sfi;
                        sfsel.GetSCSF(i, out sci, out sfi);
                        JKSurface sf = Level.sectors[sci].surfaces[sfi];
                        renderer.DrawPolygon(sf);
                    }
                    break;
                case MapMode.Edge:
                    renderer.SetColor(GlobalVars.clMSelBack);
                    renderer.SetCulling(Renderer.CullMode.Back);
                    for (int i = 0; i < edsel.Count; i++) {
                        int sci, sfi, edi;
                        edsel.GetSCSFED(i, out sci, out sfi, out edi);
                        JKSurface sf = Level.sectors[sci].surfaces[sfi];
                        // An edge index refers to the segment from vertex edi to the next vertex
                        // given by NextVX. The selected edge is drawn as that single line.
                        renderer.DrawLine(sf.vertices[edi].v, sf.vertices[sf.NextVX(edi)].v);
                    }
                    renderer.SetColor(GlobalVars.clMSel);
                    renderer.SetCulling(Renderer.CullMode.Front);
                    for (int i = 0; i < edsel.Count; i++) {
                        int sci, sfi, edi;
                        edsel.GetSCSFED(i, out sci, out sfi, out edi);
                        JKSurface sf = Level.sectors[sci].surfaces[sfi];
                        renderer.DrawLine(sf.vertices[edi].v, sf.vertices[sf.NextVX(edi)].v);
                    }
                    break;
                case MapMode.Vertex:
                    renderer.SetColor(GlobalVars.clMSel);
                    renderer.SetPointSize(4.0);
                    for (int i = 0; i < vxsel.Count; i++) {
                        int sci, vxi;
                        vxsel.GetSCVX(i, out sci, out vxi);
                        renderer.DrawVertex(Level.sectors[sci].vertices[vxi].v);
                    }
                    break;
                case MapMode.Thing:
                    renderer.SetColor(GlobalVars.clMSel);
                    for (int i = 0; i < thsel.Count; i++)
                        DrawThing(Level.things[thsel.GetTH(i)]);
                    break;
                case MapMode.Frame:
                    renderer.SetColor(GlobalVars.clMSel);
                    for (int i = 0; i < frsel.Count; i++) {
                        int thi, fri;
                        frsel.GetTHFR(i, out thi, out fri);
                        // A frame index of -1 refers to the thing itself, not one of its frames,
                        // and nothing is drawn for it in the multi-selection.
                        if (fri != -1)
                            DrawFrame(Level.things[thi].vals[fri]);
                    }
                    break;
                case MapMode.Light:
                    renderer.SetColor(GlobalVars.clMSel);
                    for (int i = 0; i < ltsel.Count; i++)
                        renderer.DrawVertex(Level.lights[ltsel.GetLT(i)].Pos);
                    break;
            }
            // This is the default highlight color. It stays in effect for the frame-mode case when
            // Cur_FR is -1, which sets no color of its own.
            renderer.SetColor(GlobalVars.clMapSel);
            // The current selection is drawn last so it sits above the multi-selection. Its color
            // depends on whether it is also in the multi-selection: the Find calls return -1 when
            // it is not.
            if (IsSelValid)
                switch (map_mode) {
                    case MapMode.Sector: {
                            JKSector sec = Level.sectors[Cur_SC];
                            if (scsel.FindSC(Cur_SC) == -1)
                                renderer.SetColor(GlobalVars.clMapSelBack);
                            else
                                renderer.SetColor(GlobalVars.clSelMselBack);
                            renderer.SetCulling(Renderer.CullMode.Back);
                            renderer.DrawPolygons(sec.surfaces);

                            if (scsel.FindSC(Cur_SC) == -1)
                                renderer.SetColor(GlobalVars.clMapSel);
                            else
                                renderer.SetColor(GlobalVars.clSelMsel);
                            renderer.SetCulling(Renderer.CullMode.Front);
                            renderer.DrawPolygons(sec.surfaces);

                            // The sector's first vertex is also marked, when the sector has any
                            // vertices.
                            if (sec.vertices.Count > 0)
                                renderer.DrawVertex(sec.vertices[0].v);
                        }
                        break;
                    case MapMode.Surface: {
                            if (sfsel.FindSF(Cur_SC, Cur_SF) == -1)
                                renderer.SetColor(GlobalVars.clMapSelBack);
                            else
                                renderer.SetColor(GlobalVars.clSelMselBack);
                            renderer.SetCulling(Renderer.CullMode.Back);
                            renderer.DrawPolygon(Level.sectors[Cur_SC].surfaces[Cur_SF]);
                            if (sfsel.FindSF(Cur_SC, Cur_SF) == -1)
                                renderer.SetColor(GlobalVars.clMapSel);
                            else
                                renderer.SetColor(GlobalVars.clSelMsel);
                            renderer.SetCulling(Renderer.CullMode.Front);
                            renderer.DrawPolygon(Level.sectors[Cur_SC].surfaces[Cur_SF]);

                            // A short green line of 0.15 units along the surface normal, starting
                            // from the centroid, shows which way the surface faces.
                            JKSurface sec = Level.sectors[Cur_SC].surfaces[Cur_SF];
                            renderer.SetColor(Color4.green(0.5));
                            renderer.DrawLine(sec.Centroid, sec.Centroid + (sec.normal * 0.15));
                            renderer.SetPointSize(4.0);
                            renderer.DrawVertex(sec.Centroid);
                        }
                        break;
                    case MapMode.Edge: {
                            JKSurface sf = Level.sectors[Cur_SC].surfaces[Cur_SF];
                            if (edsel.FindED(Cur_SC, Cur_SF, Cur_ED) == -1)
                                renderer.SetColor(GlobalVars.clMapSel);
                            else
                                renderer.SetColor(GlobalVars.clSelMsel);
                            Vec3 v1 = sf.vertices[Cur_ED].v, v2 = sf.vertices[sf.NextVX(Cur_ED)].v;
                            renderer.DrawLine(v1, v2);
                            renderer.SetPointSize(4.0);
                            renderer.DrawVertex(v1);
                            // The tick starts at the edge midpoint and runs along normal ^ edge,
                            // which is perpendicular to the edge within the surface plane. For
                            // v1=(0,0,0), v2=(2,0,0) and normal (0,0,1), the cross product is
                            // (0,2,0), so the tick goes from (1,0,0) to (1,1,0).
                            Vec3 ta = v2 - v1;
                            v2 = v1 + ta * .5; Vec3 cross = sf.normal ^ ta; v1 = v2 + cross * .5;
                            renderer.DrawLine(v2, v1);
                        }
                        break;
                    case MapMode.Thing: {
                            if (thsel.FindTH(Cur_TH) == -1)
                                renderer.SetColor(GlobalVars.clMapSel);
                            else
                                renderer.SetColor(GlobalVars.clSelMsel);
                            DrawSelThing(Level.things[Cur_TH]);
                        }
                        break;
                    case MapMode.Frame:
                        if (Cur_FR == -1)
                            renderer.DrawVertex(Level.things[Cur_TH].pos);
                        else {
                            if (frsel.FindFR(Cur_TH, Cur_FR) == -1)
                                renderer.SetColor(GlobalVars.clMapSel);
                            else
                                renderer.SetColor(GlobalVars.clSelMsel);
                            DrawSelFrame(Cur_TH, Cur_FR);
                        }
                        break;
                    case MapMode.Vertex: {
                            if (vxsel.FindVX(Cur_SC, Cur_VX) == -1)
                                renderer.SetColor(GlobalVars.clMapSel);
                            else
                                renderer.SetColor(GlobalVars.clSelMsel);
                            renderer.DrawVertex(Level.sectors[Cur_SC].vertices[Cur_VX].v);
                        }
                        break;
                    case MapMode.Light: {
                            if (ltsel.FindLT(Cur_LT) == -1)
                                renderer.SetColor(GlobalVars.clMapSel);
                            else
                                renderer.SetColor(GlobalVars.clSelMsel);
                            // Cur_LT is checked against the light count before indexing, and the
                            // light is drawn with a circle showing its range.
                            if (Cur_LT < Level.lights.Count) {
                                JedLight lt = Level.lights[Cur_LT];
                                renderer.DrawVertex(lt.Pos);
                                renderer.DrawCircle(lt.Pos, lt.range);
                            }
                        }
                        break;
                    case MapMode.Extra: {
                            renderer.SetColor(GlobalVars.clMSel);
                            // In extra mode the current object is drawn in the multi-selection
                            // color and uses the same type tests as the extra-object layer above.
                            Object o = ExtraObjs[Cur_EX];
                            if (o is Vertex)
                                renderer.DrawVertex((o as Vertex).v);
                            else if (o is ExtraLine)
                                renderer.DrawLine((o as ExtraLine).v1, (o as ExtraLine).v2);
                            else if (o is Polygon)
                                renderer.DrawPolygon((o as Polygon));
                        }
                        break;
                }
        }

        /// <summary>
        /// Only template values of frame type are drawn. The orientation from GetFrame is read but
        /// not used, so each frame shows as a single point.
        /// </summary>
        void DrawFrame(TemplateValue tv) {
            if (tv.adjType != AdjType.Frame)
                return;
            Vec3 pos; Orient orient;
            tv.GetFrame(out pos, out orient);
            renderer.DrawVertex(pos);
        }

        /// <summary>
        /// Draws a selected frame as a point, the owner thing's shape placed at the frame's
        /// position and orientation, and a heading marker. An fr of -1 draws nothing.
        /// </summary>
        void DrawSelFrame(int th, int fr) {
            if (fr == -1) return;

            JKThing thing = Level.things[th];
            Vec3 pos; Orient orient;
            thing.vals[fr].GetFrame(out pos, out orient);
            renderer.DrawVertex(pos);
            renderer.SetCulling(Renderer.CullMode.None);
            DrawThingAt(thing, pos, orient);

            // A 0.2-unit local +Y vector is rotated by the orientation to draw a heading marker
            // from the position.
            // Roll turns about this forward vector and leaves it alone, so only pitch (about X)
            // and yaw (about Z, the second slot) are applied.
            Vec3 p2 = new Vec3(0, 0.2, 0);
            Utils.RotateVector(ref p2, orient.pitch, orient.yaw, 0);
            renderer.DrawLine(pos, pos + p2);
        }

        /// <summary>
        /// Culling is turned off so every face of the thing's box or model is drawn in the
        /// selection color. The heading marker uses the same pitch and yaw rotation as
        /// DrawSelFrame.
        /// </summary>
        void DrawSelThing(JKThing thing) {
            renderer.SetCulling(Renderer.CullMode.None);
            DrawThing(thing);

            Vec3 p2 = new Vec3(0, 0.2, 0);
            Utils.RotateVector(ref p2, thing.orient.pitch, thing.orient.yaw, 0);
            renderer.DrawLine(thing.pos, thing.pos + p2);
        }

        #region Misc File Functions
        /// <summary>
        /// On first show, the render control is initialized before the editor reset. Then the item
        /// editor is shown and the toolbar defaults are applied.
        /// </summary>
        private void NedMain_Shown(object sender, EventArgs e) {
            renderControl1.Init();
            GlobalVars.ItemEdit.Show();
            ResetEditor(true);
            Toolbar.SetDefaults();
        }
        /// <summary>
        /// If the user cancels the save prompt, the new project is not created. Otherwise the MOTS
        /// option is cleared and a fresh project replaces the current one.
        /// </summary>
        private void New1_Click(object sender, EventArgs e) {
            if (!AskSave())
                return;
            ResettingEditor();
            PMsg.Text = string.Empty;
            Options.SetMOTS(false);
            NewProject();
            ResetEditor(true);
        }
        /// <summary>
        /// Returns true when it is fine to discard the level. That is the case when nothing
        /// changed, when the user picks No, or when Yes leads to a save that completes. Cancel,
        /// closing the box, or a save that is aborted returns false.
        /// </summary>
        public bool AskSave() {
            if (!changed)
                return true;
            switch (MessageBox.Show("The project was changed. Save?", "NED", MessageBoxButtons.YesNoCancel)) {
                case DialogResult.Yes:
                    return SaveProject();
                case DialogResult.No:
                    return true;
                default:
                    return false;
            }
        }

        public bool SaveProject() {
            return SysSaveProject(AskSaveAs);
        }
        /// <summary>
        /// When askSave is false, the level is written over its own file with the extension changed
        /// to .jed, after BackUpFile. Otherwise a save dialog picks the target, and dismissing it
        /// returns false with nothing written.
        /// </summary>
        public bool SysSaveProject(bool askSave) {
            // The name is taken from LevelFile before SaveJEDTo changes LevelFile. UpdateLevelFile
            // can then map the episode's old entry to the new file name.
            string name = FileOperations.ExtractName(LevelFile);
            string filename;
            if (!askSave) {
                filename = FileOperations.ChangeFileExt(LevelFile, ".jed");
                FileOperations.BackUpFile(filename);
            } else {
                SaveFileDialog sfd = new SaveFileDialog();
                sfd.Filter = "JED Files (*.JED)|*.JED";
                sfd.Title = "Select a file to save to";
                sfd.FileName = FileOperations.ChangeFileExt(FileOperations.ExtractName(LevelFile), ".jed");
                if (sfd.ShowDialog(this) != DialogResult.OK)
                    return false;
                filename = sfd.FileName;
            }

            bool convertDuringPublish = false;
            // A non-empty ProjectGob means the level came from a GOB. The user is offered
            // extraction of its contents next to the saved .jed, and Cancel aborts the whole save.
            if (!string.IsNullOrEmpty(GlobalVars.ProjectGob)) {
                convertDuringPublish = true;
                string projdir = Path.GetDirectoryName(filename);
                DialogResult dr = MessageBox.Show("It looks like you're saving a .jed project from a JKL embedded in a GOB. Would you like to extract " + Path.GetFileName(GlobalVars.ProjectGob) + " to the the output directory?\n" + projdir, "Extract GOB", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                if (dr == DialogResult.Cancel)
                    return false;
                else if (dr == DialogResult.Yes) {
                    GOB g = new GOB(false, GlobalVars.ProjectGob);
                    Dictionary<string, string> conflicts = new Dictionary<string, string>();
                    foreach (string qq in g) {
                        string full = Path.Combine(projdir, qq);
                        // GOB entries whose combined path resolves outside the project directory
                        // are skipped. An entry such as "..\x" under C:\p resolves to C:\x and is
                        // never written.
                        if (!IsInsideDir(projdir, full))
                            continue;
                        string fulldir = Path.GetDirectoryName(full);
                        if (!Directory.Exists(fulldir))
                            Directory.CreateDirectory(fulldir);
                        // Files that already exist are set aside and only written if the user
                        // agrees below. Empty entries among the new files are skipped.
                        if (File.Exists(full))
                            conflicts.Add(qq, full);
                        else {
                            using (MemoryStream ms = g[qq]) {
                                if (ms.Length == 0)
                                    continue;
                                byte[] b = new byte[ms.Length];
                                ms.Read(b, 0, b.Length);
                                File.WriteAllBytes(full, b);
                            }
                        }
                    }
                    if (conflicts.Count > 0) {
                        DialogResult dd = MessageBox.Show("Found " + conflicts.Count + " conflicts where file(s) already exist in project directory.\nDo you want to overwrite them with the GOB's data?", "Overwrite Project Files", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                        // Cancel here returns false without saving the level, but entries already
                        // written in the loop above stay on disk.
                        if (dd == DialogResult.Cancel)
                            return false;
                        else if (dd == DialogResult.Yes) {
                            foreach (string qq in conflicts.Keys) {
                                using (MemoryStream ms = g[qq]) {
                                    byte[] b = new byte[ms.Length];
                                    ms.Read(b, 0, b.Length);
                                    File.WriteAllBytes(conflicts[qq], b);
                                }
                            }
                        }
                    }
                }
            }

            SaveJEDTo(filename);

            GlobalVars.EpisodeEdit.UpdateLevelFile(name, filename);
            GlobalVars.EpisodeEdit.Save();

            // This runs whenever the level came from a GOB, even if extraction was declined. The
            // mots or master template file is then saved in the project directory, chosen by the
            // level's MOTS flag.
            if (convertDuringPublish) {
                Templates.SaveToFile(Path.Combine(GlobalVars.ProjectDir, Level.mots ? "mots.tpl" : "master.tpl"));
            }
            return true;
        }
        /// <summary>
        /// Extraction happens in two phases. First, entries inside dstpath are sorted into new and
        /// existing files, and the user decides on overwrites. Then the chosen files are written
        /// with progress. Cancel at the prompt returns before any file is written.
        /// </summary>
        public void ExtractProject(string gobpath, string dstpath, bool convertJKLToJED) {
            // A .goo extension, matched case-insensitively, marks a MOTS archive. It selects
            // mots.tpl instead of master.tpl for both loading and saving templates.
            bool mots = gobpath.EndsWith(".goo", StringComparison.InvariantCultureIgnoreCase);
            GOB g = new GOB(false, gobpath);
            Dictionary<string, string> done = new Dictionary<string, string>();
            Dictionary<string, string> conflicts = new Dictionary<string, string>();
            foreach (string qq in g) {
                string full = Path.Combine(dstpath, qq);
                if (!IsInsideDir(dstpath, full))
                    continue;
                if (File.Exists(full))
                    conflicts.Add(qq, full);
                else
                    done.Add(qq, full);
            }
            if (conflicts.Count > 0) {
                DialogResult dd = MessageBox.Show("Found " + conflicts.Count + " conflicts where file(s) already exist in project directory.\nDo you want to overwrite them with the GOB's data?", "Overwrite Project Files", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                if (dd == DialogResult.Cancel)
                    return;
                else if (dd == DialogResult.Yes) {
                    foreach (string qq in conflicts.Keys)
                        done.Add(qq, conflicts[qq]);
                }
            }
            ProgressDialog.Reset(done.Keys.Count, 0);
            ProgressDialog.Message("Extracting GOB");
            foreach (string qq in done.Keys) {
                string path = done[qq];
                string dir = Path.GetDirectoryName(path);
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                using (MemoryStream ms = g[qq]) {
                    // Empty entries are not written, but they still advance the progress dialog,
                    // so the step count matches done.Keys.Count.
                    if (ms.Length > 0) {
                        byte[] b = new byte[ms.Length];
                        ms.Read(b, 0, b.Length);
                        File.WriteAllBytes(path, b);
                    }
                }
                ProgressDialog.Step();
            }
            ProgressDialog.Cleanup();
            Templates.Clear();
            Templates.LoadFromFile(mots ? "mots.tpl" : "master.tpl");
            // ProjectDir is pointed at dstpath while the extracted .jkl files are read, so lookups
            // resolve against the new project. It is set back to the old value at the end.
            string old = GlobalVars.ProjectDir;
            GlobalVars.ProjectDir = dstpath;
            string jkldir = Path.Combine(dstpath, "jkl");
            if (Directory.Exists(jkldir)) {
                string[] jklfiles = Directory.GetFiles(jkldir, "*.jkl");
                if (jklfiles.Length > 0) {
                    foreach (string s in jklfiles) {
                        JKLevel l = new JKLevel();
                        // Each .jkl is read into its own JKLevel, which is published through
                        // LevelOverride during the load. Its templates are added before the level
                        // itself is loaded, and a .jed of the same base name is written when
                        // conversion is requested.
                        GlobalVars.LevelOverride = l;
                        Templates.AddFromJKL(s);
                        l.LoadFromJKL(s);
                        if (convertJKLToJED)
                            l.SaveToJED(Path.Combine(dstpath, Path.GetFileNameWithoutExtension(s) + ".jed"));
                        GlobalVars.LevelOverride = null;
                    }
                }
            }

            Templates.SaveToFile(Path.Combine(dstpath, mots ? "mots.tpl" : "master.tpl"));

            GlobalVars.ProjectDir = old;
        }
        /// <summary>
        /// Both paths are made absolute, and the root gets a trailing separator before the
        /// case-insensitive prefix test. Without it, C:\proj would also match C:\project2\a. An
        /// empty baseDir means the current directory.
        /// </summary>
        private static bool IsInsideDir(string baseDir, string path) {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
        public void SaveJEDTo(string name) {
            // Layer visibility from the toolbar is stored in the level first, so it is saved with
            // the .jed.
            Level.layerVisString = Toolbar.GetLVISString();
            Level.SaveToJED(name);
            // After a successful write, the level counts as saved and named. Later saves go
            // straight to LevelFile without a dialog, and AskSave no longer prompts until the next
            // change.
            AskSaveAs = false;
            NewLevel = false;
            changed = false;
            LevelFile = name;
            AddRecent(name);
            SetLevelName();
        }
        private void NewMOTSProject1_Click(object sender, EventArgs e) {
            if (!AskSave())
                return;
            ResettingEditor();
            PMsg.Text = string.Empty;
            Options.SetMOTS(true);
            NewProject();
            ResetEditor(true);
        }
        #endregion

        #region Extra Objects
        /// <summary>
        /// Returns the index the new vertex will have, which is the count before adding, for
        /// example 3 when three objects already exist.
        /// </summary>
        public int AddExtraVertex(Vec3 a, string name) {
            ExtraVertex v = new ExtraVertex();
            v.v = a;
            v.Name = name;
            int i = ExtraObjs.Count;
            ExtraObjs.Add(v);
            return i;
        }
        public void ClearExtraObjs() {
            ExtraObjs.Clear();
            // Cur_EX is reset to -1 because the list it indexed is now empty.
            Cur_EX = -1;
            ExtraObjsName = string.Empty;
        }
        #endregion

        #region Window Activation
        protected override void WndProc(ref Message m) {
            // A Win32 WM_ACTIVATE with low word 2 means activation by a mouse click. The flag
            // records this so the click that activated the window can be handled.
            if (m.Msg == 0x0006 && ((int)m.WParam & 0xFFFF) == 2) {
                handleFirstClickOnActivated = true;
            }
            base.WndProc(ref m);
            // On application activation, where a nonzero WParam means activating, every other open
            // form is raised first and NED last. NED therefore ends up in front of its own tool
            // windows.
            if (m.Msg == 0x001C) {
                if (m.WParam != IntPtr.Zero) /*0 is being deactivated*/ {
                    foreach (Form F in Application.OpenForms) //bring all our forms to the front
                        if (F != this)
                            F.BringToFront();
                    BringToFront(); //bring NED to the absolute front
                }
            }
        }
        #endregion

        #region Calculate Angle
        /// <summary>
        /// Measures the angle between the current surface and one other selected surface. It then
        /// moves the map grid onto their common line so the grid's plane is perpendicular to that
        /// line. vangle is left unchanged if a precondition fails.
        /// </summary>
        public void CalcAngle(ref double vangle) {
            if (map_mode != MapMode.Surface) {
                MessageBox.Show("You must be in surface mode");
                return;
            }
            // The current surface is added to the multi-selection, which must then hold exactly
            // two surfaces. Otherwise the position returned by AddSF is deleted again and the
            // method stops.
            int o = sfsel.AddSF(Cur_SC, Cur_SF);
            if (sfsel.Count != 2) {
                sfsel.DeleteN(o);
                MessageBox.Show("You must have 2 surfaces selected");
                return;
            }
            JKSurface sf1, sf2;
            // Whichever slot the current surface occupies, sf1 always ends up as the current
            // surface and sf2 as the other one.
            if (sfsel.FindSF(Cur_SC, Cur_SF) == 0) {
                int sci, sfi;
                sfsel.GetSCSF(0, out sci, out sfi);
                sf1 = Level.sectors[sci].surfaces[sfi];
                sfsel.GetSCSF(1, out sci, out sfi);
                sf2 = Level.sectors[sci].surfaces[sfi];
            }
            else {
                int sci, sfi;
                sfsel.GetSCSF(0, out sci, out sfi);
                sf2 = Level.sectors[sci].surfaces[sfi];
                sfsel.GetSCSF(1, out sci, out sfi);
                sf1 = Level.sectors[sci].surfaces[sfi];
            }
            sfsel.Clear();
            double dot = sf1.normal * sf2.normal;
            // The result is 180 minus the angle between the normals. For example, perpendicular
            // normals (dot 0) give 90, and equal normals (dot 1) give 180, meaning the surfaces
            // lie flat against each other. vangle is written before the coplanar check below.
            vangle = 180 - MathLib.ToDeg(Math.Acos(dot));
            Vec3 cross = (sf1.normal ^ sf2.normal).Unit;
            if (cross.Magnitude == 0) {
                MessageBox.Show("The surfaces are already coplanar");
                return;
            }
            // cross2 lies in sf2's plane, perpendicular to the common line. Intersecting the line
            // from sf2's first vertex along cross2 with sf1's plane gives a point on both planes,
            // which becomes the grid origin.
            Vec3 cross2 = (sf2.normal ^ cross);
            Vec3 XOrg = sf1.vertices[0].v;
            Vec3 XOrg2 = sf2.vertices[0].v;
            Vec3 XPos;
            if (!Utils.PlaneLineXnNew(sf1.normal, XOrg, XOrg2, XOrg2 + cross2, out XPos))
                Utils.PanMessage(Utils.MessageType.Warning, "Something something dark side");
            renderer.GridPos = XPos;
            // The grid's normal is set to the direction of the common line, and its X axis to the
            // in-plane direction cross2.
            renderer.SetGridNormal(cross);
            renderer.SetGridXNormal(cross2);
        }
        #endregion
    }
}
