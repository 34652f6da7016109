/*
 * Implements the editor main form's commands for copying sectors, lights, things and frames to a
 * clicked map point, editing a thing's frame list, and turning renderer axes into pitch/yaw/roll.
 * It also handles saving, backup copies, JKL and GOB output, exporting selected sectors as a 3DO
 * or OBJ model, and importing 3DO or 3DS models into a fresh level. The placement commands share
 * one pattern. GetXYZAt turns a screen point into a grid point, the current item is added to its
 * selection, and the copies are offset by the distance from the current item to that point. The
 * new items then become the selection, and each copy is recorded under an undo record opened with
 * StartUndoRec. The JKL save and the game command line both derive the level's JKL name from
 * LevelFile and ProjectDir.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

using Valvilio;
using Valvilio.GUI;


namespace Valvilio.NED
{
    public partial class NedMain : BaseForm
    {
        /// <summary>
        /// Connects exactly two sectors. The current sector is added to the sector selection first,
        /// so one selected sector plus the current one is enough. The value AddSC returned is
        /// handed to DeleteN at the end, so that addition is removed whether or not the connect
        /// ran.
        /// </summary>
        public void ConnectSCs()
        {
            if (map_mode != MapMode.Sector) return;
            int mark = scsel.AddSC(Cur_SC);
            if (scsel.Count == 2) {
                Undo.StartUndoRec("Connect sectors");
                if (Utils.ConnectSectors(Level.sectors[scsel.GetSC(0)], Level.sectors[scsel.GetSC(1)]))
                    Utils.PanMessage(Utils.MessageType.Info, "The sectors successfully connected");
                UpdateItemEditor();
            }
            scsel.DeleteN(mark);
        }

        /// <summary>
        /// Returns false when the point does not hit the grid. Otherwise d is the grid hit, moved
        /// to the nearest grid point when SnapToGrid is on.
        /// </summary>
        public bool GetXYZAt(Vec2 pt, out Vec3 d)
        {
            if (!renderer.GetGridAt(pt, out d))
                return false;
            if (SnapToGrid) renderer.GetNearestGrid(ref d);
            return true;
        }

        /// <summary>
        /// Copies the selected sectors plus the current one. Every copy is shifted by the distance
        /// from the current sector's first vertex to the clicked grid point, so the group keeps its
        /// layout.
        /// </summary>
        public void CopySectorsAt(Vec2 pt)
        {
            Vec3 dest;
            if (!GetXYZAt(pt, out dest))
                return;
            JKSector sec = Level.sectors[Cur_SC];
            // dest becomes an offset. For example, a first vertex at (2,0,0) and a click at
            // (5,1,0) give (3,1,0).
            dest -= sec.vertices[0].v;
            scsel.AddSC(Cur_SC);
            // Index of the first copy. Copies are appended, so they occupy startofs to the end of
            // the list.
            int startofs = Level.sectors.Count;
            Undo.StartUndoRec("Copy sector(s)");
            for (int i = 0; i < scsel.Count; i++)
            {
                sec = Level.sectors[scsel.GetSC(i)];
                JKSector s = Level.NewSector();
                Utils.DuplicateSector(sec, s, sec.vertices[0].v
                    , renderer.GridXVec, renderer.GridYVec, renderer.GridNormal
                    , dest
                    );
                Level.sectors.Add(s);
                Undo.SaveSecUndo(s, Undo.Change.Added, Undo.SectorChange.Both);
            }
            Level.RenumSecs();
            scsel.Clear();
            // RenumSecs runs before this loop so the copies carry their final indices when their
            // adjoins are linked. Surfaces with nadj equal to 1 are handed to MakeAdjoinSCUP
            // together with startofs.
            for (int i = startofs; i < Level.sectors.Count; i++)
            {
                sec = Level.sectors[i];
                foreach (JKSurface s in sec.surfaces)
                    if (s.nadj == 1)
                        Utils.MakeAdjoinSCUP(s, startofs);
                SectorAdded(sec);
                scsel.AddSC(i);
            }
            SetCurSC(startofs);
            // With one copy, the copy is already the current sector, so the selection is left
            // empty.
            if (scsel.Count == 1) scsel.Clear();
        }

        /// <summary>
        /// With no lights yet, a single new light is placed at the clicked point. Otherwise the
        /// selected lights plus the current one are copied, each shifted by the same offset.
        /// </summary>
        public void AddLightsAt(Vec2 pt)
        {
            Vec3 dest;
            if (!GetXYZAt(pt, out dest))
                return;
            Undo.StartUndoRec("Add light(s)");
            if (Level.lights.Count == 0)
            {
                JedLight lit = Level.NewLight();
                lit.Pos = dest;
                Level.lights.Add(lit);
                Undo.SaveLightUndo(lit, Undo.Change.Added);
                LevelChanged(true);
                return;
            }
            // For example, a current light at (1,0,0) and a click at (3,2,0) give an offset of
            // (2,2,0). A selected light at (0,0,5) is then copied to (2,2,5).
            dest -= Level.lights[Cur_LT].Pos;
            ltsel.AddLT(Cur_LT);
            int startofs = Level.lights.Count;
            for (int i = 0; i < ltsel.Count; i++)
            {
                JedLight lit = Level.lights[ltsel.GetLT(i)];
                JedLight l = Level.NewLight();
                l.Assign(lit);
                l.Pos = lit.Pos + dest;
                Level.lights.Add(l);
                Undo.SaveLightUndo(l, Undo.Change.Added);
            }
            ltsel.Clear();
            for (int i = startofs; i < Level.lights.Count; i++)
                ltsel.AddLT(i);
            SetCurLT(startofs);
            // A single copy is already current through SetCurLT, so the selection is cleared
            // rather than holding just that light.
            if (ltsel.Count == 1) ltsel.Clear();
            LevelChanged(true);
        }

        /// <summary>
        /// Mirrors AddLightsAt for things. The copies are shifted by the offset from the current
        /// thing to the click, and any frame values inside them are shifted by the same offset.
        /// </summary>
        public void AddThingsAt(Vec2 pt)
        {
            Vec3 dest;
            if (!GetXYZAt(pt, out dest))
                return;
            Undo.StartUndoRec("Add thing(s)");
            // With an empty thing list, one new thing is added as index 0 and layered. This branch
            // does not use dest.
            if (Level.things.Count == 0)
            {
                JKThing t = Level.NewThing();
                Level.things.Add(t);
                Undo.SaveThingUndo(t, Undo.Change.Added);
                ThingAdded(t);
                LayerThing(0);
                Undo.SaveThingUndo(t, Undo.Change.Added);
                return;
            }
            dest -= Level.things[Cur_TH].pos;
            thsel.AddTH(Cur_TH);
            // When NewOnFloor is set and only one thing is being copied, the thing box's LRF is
            // subtracted from the offset as well.
            if (GlobalVars.NewOnFloor && thsel.Count == 1)
                dest -= Level.things[Cur_TH].box.LRF;
            int startofs = Level.things.Count;
            for (int i = 0; i < thsel.Count; i++)
            {
                JKThing thing = Level.things[thsel.GetTH(i)];
                JKThing t = Level.NewThing();
                t.Assign(thing);
                t.pos = dest + thing.pos;
                // Frame-type template values hold positions, so each is moved by the same offset
                // while its orientation is kept.
                foreach (TemplateValue v in t.vals)
                    if (v.adjType == AdjType.Frame) {
                        Vec3 ppos;
                        Orient pyr;
                        v.GetFrame(out ppos, out pyr);
                        v.SetFrame(ppos + dest, pyr);
                    }
                // num is set to the index the thing is about to take, so LayerThing(t.num) acts on
                // this copy.
                t.num = Level.things.Count;
                Level.things.Add(t);
                LayerThing(t.num);
                ThingAdded(t);
                Undo.SaveThingUndo(t, Undo.Change.Added);
            }
            thsel.Clear();
            for (int i = startofs; i < Level.things.Count; i++)
                thsel.AddTH(i);
            SetCurTH(startofs);
            if (thsel.Count == 1) thsel.Clear();
        }

        /// <summary>
        /// Adds a frame value at the clicked grid point to the current thing, using that thing's
        /// own orientation. The frame goes after the current frame, or at the end when no frame is
        /// current.
        /// </summary>
        public void AddFramesAt(Vec2 pt)
        {
            Vec3 dest;
            if (!GetXYZAt(pt, out dest))
                return;
            JKThing t = Level.things[Cur_TH];
            Undo.StartUndoRec("Add frame");
            Undo.SaveThingUndo(t, Undo.Change.Changed);
            Orient o = t.orient;
            // Builds "(x/y/z:pitch/yaw/roll)" with six decimals. For example, a point (1,2,0.5)
            // with a zero orientation gives
            // "(1.000000/2.000000/0.500000:0.000000/0.000000/0.000000)".
            string FN = "(" + dest.x.ToString("#0.000000") + "/" + dest.y.ToString("#0.000000") + "/" + dest.z.ToString("#0.000000")
                + ":" + o.pitch.ToString("#0.000000") + "/" + o.yaw.ToString("#0.000000") + "/" + o.roll.ToString("#0.000000") + ")";
            TemplateValue v;
            if (Cur_FR == -1)
                v = t.AddValue("frame", FN);
            else
                v = t.InsertValue(Cur_FR + 1, "frame", FN);
            // numframes is kept equal to nframes. It is inserted at index 0 when missing, and
            // otherwise rewritten in place.
            int frameCount = t.nframes;
            int ind = t.vals.IndexOfName("numframes");
            if (ind == -1) t.InsertValue(0, "numframes", frameCount.ToString());
            else t.vals[ind].Val(frameCount.ToString());
            // Inserting numframes at index 0 shifts every value, so the new frame's index is
            // looked up again instead of reusing Cur_FR + 1.
            Cur_FR = t.vals.IndexOf(v);
            SetCurFR(Cur_TH, Cur_FR);
        }

        /// <summary>
        /// Removes the value at index fr only when it exists and is named "frame" (compared
        /// ignoring case). An fr of -1 or one past the end leaves the thing untouched.
        /// </summary>
        public void DeleteFrame(int th, int fr)
        {
            if (fr == -1) return;
            JKThing t = Level.things[th];
            if (fr >= t.vals.Count) return;
            TemplateValue v = t.vals[fr];
            if (!v.name.Equals("frame", StringComparison.InvariantCultureIgnoreCase)) return;
            Undo.SaveThingUndo(t, Undo.Change.Changed);
            t.vals.Remove(v);
            TemplateValue new_v;
            if (fr >= t.vals.Count)
                new_v = t.vals[t.vals.Count - 1];
            else
                new_v = t.vals[fr];
            int frameCount = t.nframes;
            int ind = t.vals.IndexOfName("numframes");
            // When no frames remain, the numframes entry is dropped and the current frame is not
            // reset.
            if (frameCount == 0)
            {
                if (ind != -1) t.vals.RemoveAt(ind);
                return;
            }
            if (ind == -1) t.InsertValue(0, "numframes", frameCount.ToString());
            else t.vals[ind].Val(frameCount.ToString());
            fr = t.vals.IndexOf(new_v);
            fr = -1;
            // NextFrame is stepped from -1 to the end, and fr ends as the last frame
            // index. It stays -1 when no frame is found.
            ind = t.NextFrame(-1);
            while (ind != -1)
            {
                fr = ind;
                ind = t.NextFrame(ind);
            }
            SetCurFR(th, fr);
        }

        /// <summary>
        /// Acts only in Thing mode. LayerThing runs on the selection plus the current thing, and
        /// only the calls that return true are counted in the message.
        /// </summary>
        public void LayerThings()
        {
            if (map_mode != MapMode.Thing) return;
            int layeredCount = 0;
            int old_ind = thsel.AddTH(Cur_TH);
            for (int i = 0; i < thsel.Count; i++)
                if (LayerThing(thsel.GetTH(i)))
                    layeredCount++;
            thsel.DeleteN(old_ind);
            Utils.PanMessage(Utils.MessageType.Info, layeredCount.ToString() + " thing(s) layered");
        }

        /// <summary>
        /// Shared handler for the three thing-view menu items; the sender picks the view.
        /// </summary>
        void WireframesClick(object sender, EventArgs e)
        {
            if (sender == Dots)
            {
                SetThingView(ThingView.Dots);
                return;
            }
            if (sender == Boxes)
            {
                SetThingView(ThingView.Boxes);
                return;
            }
            if (sender == Wireframes)
            {
                SetThingView(ThingView.Wireframes);
                return;
            }
        }

        /// <summary>
        /// The renderer keeps the camera position negated, so p is stored as -p. SetRendFromPYR
        /// then applies camOrient.
        /// </summary>
        public void SetCam(Vec3 p, Orient o)
        {
            renderer.CamPos = -p;
            camOrient = o;
            SetRendFromPYR();
        }

        /// <summary>
        /// Derives pitch, yaw and roll in degrees from three axis vectors. Yaw comes from x's
        /// projection on the x/z plane. Roll comes from x after the yaw is undone. Pitch comes from
        /// z after both yaw and roll are undone.
        /// </summary>
        public static Orient sysGetPYR(Vec3 x, Vec3 y, Vec3 z)
        {
            Orient res = Orient.Zero;
            double d = Math.Sqrt(x.x * x.x + x.z * x.z);
            // When x has no x/z component, d is zero and yaw stays 0, which also avoids dividing
            // by d. For example, x = (0,0,1) gives asin(1) = 90, so yaw = -90, which the step
            // below turns into 270.
            if (MathLib.CompareScalar(d, 0.0) != 0)
                res.yaw = -MathLib.ToDeg(Math.Asin(x.z / d));
            // A negative x.x puts the angle in the back half, so yaw is mirrored to 180 - yaw. For
            // example, x = (-1,0,0) gives 180.
            if (MathLib.CompareScalar(x.x, 0.0) < 0)
                res.yaw = 180.0 - res.yaw;
            if (res.yaw < 0.0) res.yaw += 360.0;
            Vec3 t = x;
            Utils.RotateVector(ref t, 0.0, 0.0, -res.yaw);
            res.roll = MathLib.ToDeg(Math.Acos(t.x));
            // acos covers only 0 to 180 degrees, so the sign of the rotated vector's y component
            // chooses between the angle and 360 minus it. Pitch below uses the same rule.
            if (MathLib.CompareScalar(t.y, 0.0) < 0)
                res.roll = 360.0 - res.roll;
            Vec3 n = z;
            Utils.RotateVector(ref n, 0.0, 0.0, -res.yaw);
            Utils.RotateVector(ref n, 0.0, -res.roll, 0.0);
            res.pitch = MathLib.ToDeg(Math.Acos(n.z));
            if (MathLib.CompareScalar(n.y, 0.0) > 0)
                res.pitch = 360.0 - res.pitch;
            return res;
        }

        public Orient GetPYR()
        {
            return sysGetPYR(renderer.XVec, renderer.YVec, renderer.ZVec);
        }

        void Options1_Click(object sender, EventArgs e)
        {
            Options o = new Options();
            if (o.ShowDialog(this) != DialogResult.OK) return;
            // In the old map-rotation mode, camOrient is recomputed from the renderer's current
            // axes after the dialog closes with OK.
            if (GlobalVars.MapRot == GlobalVars.MapRotation.Old) camOrient = GetPYR();
        }

        void NedMain_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The bounds are saved only in the Normal state, so a maximized or minimized size
            // never replaces the restore size.
            GlobalVars.MWMaxed = WindowState == FormWindowState.Maximized;
            if (WindowState == FormWindowState.Normal)
                GlobalVars.MWinPos = Bounds;
            GlobalVars.Cleanup();
        }

        void NedMain_Load(object sender, EventArgs e)
        {
            NedRunning = true;
            // Empty saved bounds mean there is nothing stored, so the default placement is kept.
            // FitToScreen runs last, after the saved size and state are applied.
            if(!GlobalVars.MWinPos.IsEmpty) Bounds = GlobalVars.MWinPos;
            WindowState = GlobalVars.MWMaxed ? FormWindowState.Maximized : FormWindowState.Normal;
            FitToScreen();
        }

        /// <summary>
        /// True only while NED runs and the active form is either the main form or any SubForm.
        /// </summary>
        public static bool NedFocused
        {
            get {
                if (!NedRunning) return false;
                var af = ActiveForm;
                if (af == null) return false;
                if (af == GlobalVars.NedMain)
                    return true;
                if (af is SubForm) return true;
                return false;
            }
        }

        void N3DPreview1_Click(object sender, EventArgs e)
        {
            GlobalVars.Preview3D.ShowPreview();
        }

        /// <summary>
        /// Shared handler for the map-mode buttons. The sender is compared against each button in
        /// turn.
        /// </summary>
        void BNSC_Click(object sender, EventArgs e)
        {
            if (sender == BNSC)
            {
                SetMapMode(MapMode.Sector);
                return;
            }
            if (sender == BNSF)
            {
                SetMapMode(MapMode.Surface);
                return;
            }
            if (sender == BNED)
            {
                SetMapMode(MapMode.Edge);
                return;
            }
            if (sender == BNVX)
            {
                SetMapMode(MapMode.Vertex);
                return;
            }
            if (sender == BNTH)
            {
                SetMapMode(MapMode.Thing);
                return;
            }
            if (sender == BNLT)
            {
                SetMapMode(MapMode.Light);
                return;
            }
            if (sender == BNEX)
            {
                SetMapMode(MapMode.Extra);
                return;
            }
            if (sender == BNFR)
            {
                SetMapMode(MapMode.Frame);
                return;
            }
        }

        void TemplateCreator1_Click(object sender, EventArgs e)
        {
            LoadTemplates();
            TemplateCreator.CreateTemplate(null);
        }

        void SaveAs1_Click(object sender, EventArgs e)
        {
            SysSaveProject(true);
        }

        void Save1_Click(object sender, EventArgs e)
        {
            SaveProject();
        }

        void Reverttosaved1_Click(object sender, EventArgs e)
        {
            // AskSaveAs means the project has no file to revert to. The confirmation is asked only
            // when ConfirmRevert is on and there are unsaved changes.
            if (AskSaveAs)
            {
                MessageBox.Show("The project wasn't saved!");
                return;
            }
            if (GlobalVars.ConfirmRevert && changed && MessageBox.Show("Revert to Saved?", "Warning", MessageBoxButtons.YesNo) != DialogResult.Yes)
                return;
            OpenProject(LevelFile, OpenMethod.Revert);
        }

        void MakeaBackupCopy1_Click(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(GlobalVars.ProjectDir))
            {
                MessageBox.Show("Save the level first");
                return;
            }
            Directory.CreateDirectory(Path.Combine(GlobalVars.ProjectDir, "backup"));
            string name = String.Empty;
            // Tries names like "level-00.ext" up to "level-99.ext" and stops at the first free
            // one.
            for (int i = 0; i < 100; i++)
            {
                name = Path.Combine(Path.Combine(Path.GetDirectoryName(LevelFile), "backup"), Path.GetFileNameWithoutExtension(LevelFile) + "-" + i.ToString("00") + Path.GetExtension(LevelFile));
                if (!File.Exists(name))
                    break;
            }
            // After the loop, name still existing means all 100 names were taken.
            if (String.IsNullOrEmpty(name) || File.Exists(name))
            {
                MessageBox.Show("You have 100 backup copies! Remove some");
                return;
            }
            File.Copy(LevelFile, name);
            Utils.PanMessage(Utils.MessageType.Info, "Made a backup copy " + name);
        }

        public enum ExportModelMode { JK3do, OBJ }

        /// <summary>
        /// Returns the index of mat in model.mats, comparing names without case. When absent, mat
        /// is appended and its new index returned, so every material is stored once.
        /// </summary>
        int AddMat(JKModel model, string mat)
        {
            for (int i = 0; i < model.mats.Count; i++)
                if (model.mats[i].Equals(mat, StringComparison.InvariantCultureIgnoreCase))
                    return i;
            model.mats.Add(mat);
            return model.mats.Count - 1;
        }

        /// <summary>
        /// Appends one sector's geometry to a mesh with its vertices moved by -center. Each sector
        /// vertex's mark records its index in the mesh so surfaces can look it up.
        /// </summary>
        void AddSecToMesh(JKModel model, JKModel.Mesh mesh, JKSector sec, Vec3 center, bool skipSky)
        {
            foreach (JKVertex v in sec.vertices)
                v.mark = mesh.AddVertex(v.v - center);
            foreach (JKSurface su in sec.surfaces)
            {
                // Surfaces with an adjoin are openings between sectors, so they produce no face.
                // For OBJ output, horizon or ceiling-flagged surfaces are also dropped.
                if (su.adjoin != null) continue;
                if (skipSky && (su.surfaceFlags & (Surface.Flag.Horizon | Surface.Flag.Ceiling)) != 0) continue;
                JKModel.Face f = new JKModel.Face();
                f.imat = AddMat(model, su.material);
                f.ftype = 0;
                if ((su.faceFlags & Surface.FaceFlag.Transparent) != 0)
                    f.ftype = 2; //aditive
                f.geo = (int)su.geo;
                f.light = (int)su.light;
                f.tex = (int)su.tex;
                f.extra_l = su.extraLight;
                // Vertices are added in reverse order, which flips the winding. The import
                // routines read them back in reverse too. Normals are copied only when the surface
                // has them.
                for (int i = su.vertices.Count - 1; i >= 0; i--)
                {
                    Vertex v = su.vertices[i];
                    TexVertex tv = su.texvertices[i];
                    int nn = f.AddVertex(mesh.vertices[v.mark]);
                    f.texvertices[nn].v = tv.v;
                    if (su.vertNormals.Count > 0)
                        f.vertNormals.Add(su.vertNormals[i]);
                }
                mesh.faces.Add(f);
            }
        }

        /// <summary>
        /// Exports the current sector together with the selected ones. Sectors are grouped by layer
        /// into one mesh per layer, and each mesh is named after its layer.
        /// </summary>
        public void ExportModel(string outpath, ExportModelMode mode)
        {
            JKSector sec = Level.sectors[Cur_SC];
            JKModel model = new JKModel();
            Vec3 center = Vec3.Zero;
            // Without a hierarchy, coordinates are taken relative to the current sector's center.
            // With one, they stay absolute so they line up with the copied nodes.
            if (Level.hnodes.Count == 0)
                center = Utils.FindCenter(sec);
            // A private copy of the selection, so emptying it below leaves scsel intact.
            SCMultiSel scs = new SCMultiSel();
            for (int i = 0; i < scsel.Count; i++)
                scs.AddSC(scsel.GetSC(i));
            scs.AddSC(Cur_SC);
            while (scs.Count > 0)
            {
                sec = Level.sectors[scs.GetSC(0)];
                JKModel.Mesh mesh = new JKModel.Mesh();
                mesh.name = Level.layers[sec.layer];
                model.meshes.Add(mesh);
                // Walks backwards so DeleteN(i) never shifts an index still to be visited. Each
                // pass empties one layer from scs until none remain.
                for (int i = scs.Count - 1; i >= 0; i--)
                {
                    JKSector sec2 = Level.sectors[scs.GetSC(i)];
                    if (sec2.layer != sec.layer)
                        continue;
                    sec2.Renumber();
                    AddSecToMesh(model, mesh, sec2, center, mode == ExportModelMode.OBJ);
                    scs.DeleteN(i);
                }
            }
            if (Level.hnodes.Count == 0)
            {
                //no hierarchy means we need a minimal -set
                JKModel.HNode node = new JKModel.HNode();
                model.hnodes.Add(node);
                if (model.meshes.Count == 1)
                {
                    node.nodename = model.meshes[0].name;
                    node.nmesh = 0;
                }
                else
                {
                    // With several meshes, node 0 is a root without a mesh, and each mesh gets its
                    // own child node with parent 0.
                    node.nodename = "$$DUMMY";
                    for (int i = 0; i < model.meshes.Count; i++)
                    {
                        node = new JKModel.HNode();
                        model.hnodes.Add(node);
                        node.nodename = model.meshes[i].name;
                        node.nmesh = i;
                        node.parent = 0;
                    }
                }
            }
            else
            {
                for (int i = 0; i < Level.hnodes.Count; i++)
                {
                    JKModel.HNode node = new JKModel.HNode();
                    node.Assign(Level.hnodes[i]);
                    model.hnodes.Add(node);
                }
                // Existing nodes are matched to meshes by name, ignoring case. A mesh with no
                // match gets a new node under node 0. Afterwards, any node naming no mesh gets
                // nmesh -1.
                for (int i = 0; i < model.meshes.Count; i++)
                {
                    int z = 0;
                    for (int j = 0; j < model.hnodes.Count; j++)
                        if (model.hnodes[j].nodename.Equals(model.meshes[i].name, StringComparison.InvariantCultureIgnoreCase))
                        {
                            z++;
                            model.hnodes[j].nmesh = i;
                        }
                    if (z == 0)
                    {
                        JKModel.HNode node = new JKModel.HNode();
                        node.parent = 0;
                        node.nmesh = i;
                        node.nodename = model.meshes[i].name;
                        model.hnodes.Add(node);
                    }
                }
                // For example, level nodes "root" and "a" with meshes "a" and "b" end as: root
                // nmesh -1, a nmesh 0, and a new node b with parent 0 and nmesh 1.
                for (int i = 0; i < model.hnodes.Count; i++)
                {
                    var node = model.hnodes[i];
                    int z = 0;
                    for (int j = 0; j < model.meshes.Count; j++)
                        if (node.nodename.Equals(model.meshes[j].name, StringComparison.InvariantCultureIgnoreCase)) z++;
                    if (z == 0) node.nmesh = -1;
                }
            }
            // Faces are recalculated only after every face of every mesh is built.
            foreach (var ms in model.meshes)
                foreach (JKModel.Face f in ms.faces)
                    f.Recalc();
            if (mode == ExportModelMode.JK3do)
                model.SaveTo3DO(outpath);
            else
            if (mode == ExportModelMode.OBJ) {
                // For OBJ output, whether sector 0 carries the Preview3DO flag is passed on,
                // together with the master colormap.
                model.SaveToOBJ(outpath, JKModel.OBJScale, (Level.sectors[0].flags & Sector.Flag.Preview3DO) != 0, Level.GetMasterCMP(), JKModel.OBJTextureOutput.Tga);
            }
        }

        void ExportSectoras3DO1_Click(object sender, EventArgs e)
        {
            if (map_mode != MapMode.Sector) return;
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = @"3DO Files (*.3DO)|*.3DO";
            sfd.Title = "Save 3DO";
            if (sfd.ShowDialog() != DialogResult.OK) return;
            ExportModel(sfd.FileName, ExportModelMode.JK3do);
        }

        void ExportSectorasShape1_Click(object sender, EventArgs e)
        {
            String n = String.Empty;
            if (Utils.InputBox("New Shape Name", "Name:", ref n) != DialogResult.OK) return;
            // Only the current sector becomes the shape. The shape file is rewritten and the
            // toolbar list refreshed right away.
            Prefabs.AddPrefab(n, Level.sectors[Cur_SC]);
            Prefabs.SavePrefabs(Path.Combine(GlobalVars.BaseDir, "JedData\\shapes.tpl"));
            Toolbar.UpdatePrefabs();
        }

        /// <summary>
        /// Replaces the level with a loaded 3DO. Each mesh becomes one sector flagged Preview3DO on
        /// a layer named after the mesh, and each face becomes a surface with its material and
        /// modes.
        /// </summary>
        void Import3DO(string name)
        {
            GlobalVars.NedMain.HaltLightCalc();
            JKModel model = new JKModel(name);
            Level.Clear();
            try
            {
                foreach (JKModel.Mesh m in model.meshes)
                {
                    JKSector s = Level.NewSector();
                    s.flags |= Sector.Flag.Preview3DO;
                    s.layer = Level.AddLayer(m.name);
                    Level.sectors.Add(s);
                    for (int i = 0; i < m.vertices.Count; i++)
                    {
                        Vertex v = m.vertices[i];
                        // num is set to the mesh vertex index. The sector's vertices are created
                        // in the same order, so f.vertices[j].num indexes them directly.
                        v.num = i;
                        s.NewVertex().v = v.v;
                    }
                    for (int i = 0; i < m.faces.Count; i++)
                    {
                        JKModel.Face f = m.faces[i] as JKModel.Face;
                        JKSurface fs = s.NewSurface();
                        s.surfaces.Add(fs);
                        fs.adjoin = null;
                        fs.material = model.GetMat(f.imat);
                        
						fs.SetGeo("Import3DO", (Surface.GeoModeType)f.geo);
                        fs.light = (Surface.LightModeType)f.light;
                        fs.tex = (Surface.TextureModeType)f.tex;
                        if ((f.ftype & 2) != 0)
                            fs.faceFlags |= Surface.FaceFlag.Transparent;
                        fs.extraLight = f.extra_l;
                        int cnt = f.vertices.Count;
                        // Reads face vertices in reverse, matching the reversal in AddSecToMesh.
                        // Texture vertices go to index cnt - j - 1, keeping them paired with the
                        // vertex just added.
                        for (int j = cnt - 1; j >= 0; j--)
                        {
                            fs.AddVertex(s.vertices[f.vertices[j].num]);
                            fs.texvertices[cnt - j - 1].Assign(f.texvertices[j]);
                            if (f.vertNormals.Count > 0)
                                fs.vertNormals.Add(f.vertNormals[j]);
                        }
                        fs.Recalc();
                        fs.FindUVScales();
                    }
                }
                for (int i = 0; i < model.hnodes.Count; i++)
                {
                    JKModel.HNode node = Level.New3DONode();
                    node.Assign(model.hnodes[i]);
                    Level.hnodes.Add(node);
                    node.pivot = Vec3.Zero;
                }
            }
            finally
            {
                Undo.ClearUndoBuffer();
                Level.things.Add(Level.NewThing());
                Level.RenumSecs();
                foreach (JKSector s in Level.sectors)
                    s.Renumber();
            }
            GlobalVars.NedMain.ResumeLightCalc();
        }

        /// <summary>
        /// Returns false, with nothing changed, when the folder or scale dialog is cancelled or the
        /// scale is not a positive number. Otherwise the source file is copied into the chosen
        /// folder and becomes LevelFile.
        /// </summary>
        bool Import3DS(string name)
        {
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            fbd.Description = "Select output project folder";
            fbd.ShowNewFolderButton = true;
            if (fbd.ShowDialog() != DialogResult.OK) return false;
            string input = "1.0";
            if (Utils.InputBox("Scale", "Input scale factor", ref input) != DialogResult.OK) return false;
            double qq;
            if (!double.TryParse(input, out qq) || qq <= 0) return false;
            GlobalVars.ProjectDir = fbd.SelectedPath;
            LevelFile = Path.Combine(GlobalVars.ProjectDir, Path.GetFileName(name));
            File.Copy(name, LevelFile, true);
            GlobalVars.NedMain.HaltLightCalc();
            Autodesk3DS au3ds = new Autodesk3DS(name);
            // The model is generated with the chosen scale into the project folder. The conversion
            // below follows the same steps as Import3DO.
            JKModel model = au3ds.GenerateJKModel(GlobalVars.ProjectDir, qq);
            Level.Clear();
            try
            {
                foreach (JKModel.Mesh m in model.meshes)
                {
                    JKSector s = Level.NewSector();
                    s.flags |= Sector.Flag.Preview3DO;
                    s.layer = Level.AddLayer(m.name);
                    Level.sectors.Add(s);
                    for (int i = 0; i < m.vertices.Count; i++)
                    {
                        Vertex v = m.vertices[i];
                        v.num = i;
                        s.NewVertex().v = v.v;
                    }
                    for (int i = 0; i < m.faces.Count; i++)
                    {
                        JKModel.Face f = m.faces[i] as JKModel.Face;
                        JKSurface fs = s.NewSurface();
                        s.surfaces.Add(fs);
                        fs.adjoin = null;
                        fs.material = model.GetMat(f.imat);
                        fs.SetGeo("Import3DS", (Surface.GeoModeType)f.geo);
                        fs.light = (Surface.LightModeType)f.light;
                        fs.tex = (Surface.TextureModeType)f.tex;
                        if ((f.ftype & 2) != 0)
                            fs.faceFlags |= Surface.FaceFlag.Transparent;
                        fs.extraLight = f.extra_l;
                        int cnt = f.vertices.Count;
                        for (int j = cnt - 1; j >= 0; j--)
                        {
                            fs.AddVertex(s.vertices[f.vertices[j].num]);
                            fs.texvertices[cnt - j - 1].Assign(f.texvertices[j]);
                        }
                        fs.Recalc();
                        fs.FindUVScales();
                    }
                }
                for (int i = 0; i < model.hnodes.Count; i++)
                {
                    JKModel.HNode node = Level.New3DONode();
                    node.Assign(model.hnodes[i]);
                    Level.hnodes.Add(node);
                    node.pivot = Vec3.Zero;
                }
            }
            finally
            {
                Undo.ClearUndoBuffer();
                Level.things.Add(Level.NewThing());
                Level.RenumSecs();
                foreach (JKSector s in Level.sectors)
                    s.Renumber();
            }
            GlobalVars.NedMain.ResumeLightCalc();
            return true;
        }

        void SaveJKL1_Click(object sender, EventArgs e)
        {
            DoSaveJKL();
        }

        /// <summary>
        /// For example, a LevelFile of "C:\p\lev.xyz" gives "lev.jkl".
        /// </summary>
        string GenerateJKLFileName()
        {
            return FileOperations.ChangeFileExt(Path.GetFileName(LevelFile), ".jkl");
        }

        /// <summary>
        /// Refuses levels stored in a container or never saved. Otherwise the JKL is written to
        /// GetTargetJKLName and the episode data is saved too.
        /// </summary>
        public bool DoSaveJKL()
        {
            if (FileOperations.IsInContainer(LevelFile))
            {
                Utils.PanMessage(Utils.MessageType.Error, "File is in container - try \"SaveJKL to\"");
                return false;
            }
            if (NewLevel)
            {
                Utils.PanMessage(Utils.MessageType.Error, "Project was never saved");
                return false;
            }
            var name = GetTargetJKLName();
            Directory.CreateDirectory(Path.GetDirectoryName(name));
            // delete old unused file
            var oldName = Path.Combine(GlobalVars.ProjectDir, GenerateJKLFileName());
            if (File.Exists(oldName)) File.Delete(oldName);

            Level.SaveToJKL(name, false);
            GlobalVars.EpisodeEdit.Save();
            return true;
        }

        string GetTargetJKLName() {
            // A .jkl LevelFile is written over in place. Any other level goes to
            // ProjectDir\jkl\<name>.jkl, for example ProjectDir\jkl\lev.jkl for "lev.xyz".
            if (FileOperations.ExtractExt(LevelFile).Equals(".jkl", StringComparison.InvariantCultureIgnoreCase)) return LevelFile;
            return Path.Combine(Path.Combine(GlobalVars.ProjectDir,"jkl"), FileOperations.ChangeFileExt(Path.GetFileName(LevelFile), ".jkl"));
        }

        /// <summary>
        /// Writes the JKL to a chosen path. Unlike DoSaveJKL, no episode data is saved and nothing
        /// is deleted.
        /// </summary>
        void Export1_Click(object sender, EventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "JKL|*.JKL";
            sfd.Title = "Save file as";
            sfd.FileName = FileOperations.ChangeFileExt(FileOperations.ExtractName(LevelFile), ".jkl");
            if (sfd.ShowDialog() != DialogResult.OK) return;
            Level.SaveToJKL(sfd.FileName, false);
        }

        /// <summary>
        /// Same checks as DoSaveJKL, in the other order. GobProjHelper then builds the archive at
        /// name.
        /// </summary>
        public bool GobProj(string name)
        {
            if (NewLevel)
            {
                Utils.PanMessage(Utils.MessageType.Error, "Project was never saved");
                return false;
            }
            if (FileOperations.IsInContainer(LevelFile))
            {
                Utils.PanMessage(Utils.MessageType.Error, "Level is in container - can't gob");
                return false;
            }
            GobProjHelper gob = new GobProjHelper(name);
            gob.Do();
            return true;
        }

        void SaveJKLGob1_Click(object sender, EventArgs e)
        {
            // The JKL is saved first, so the archive holds the current level. The dialog starts in
            // the last archive's folder, or in GameDir\EPISODE.
            if(!DoSaveJKL()) return;
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "GOB Files|*.gob|GOO Files|*.goo";
            sfd.Title = "Select a GOB to create";
            string path = !String.IsNullOrEmpty(lastSaveGob) ? Path.GetDirectoryName(lastSaveGob) : Path.Combine(GlobalVars.GameDir, "EPISODE");
            sfd.InitialDirectory = path;
            // Mots levels default to a .goo archive, others to .gob. FilterIndex picks the
            // matching filter.
            if (isMots)
            {
                sfd.FileName = Path.GetFileNameWithoutExtension(LevelFile) + ".goo";
                sfd.FilterIndex = 2;
                sfd.DefaultExt = "goo";
            }
            else
            {
                sfd.FileName = Path.GetFileNameWithoutExtension(LevelFile) + ".gob";
                sfd.FilterIndex = 1;
                sfd.DefaultExt = "gob";
            }
            if (sfd.ShowDialog() != DialogResult.OK) return;
            lastSaveGob = sfd.FileName;
            GobProj(sfd.FileName);
        }

        public void LoadGOBResources()
        {
            // Existing resources are cleared first, then the JK, JK Resource and DW directories
            // are added. The archives loaded depend on game type, with DW checked before Mots.
            Resource.Cleanup(true, true, true, "NED LoadGOBResources");
            Resource.AddDirectory(GlobalVars.JKDir, true);
            Resource.AddDirectory(FileOperations.LocalPath(Path.Combine(GlobalVars.JKDir, "Resource")), true);
            Resource.AddDirectory(GlobalVars.DWDir, true);
            if (JK.GameType == GameType.DW)
            {
                Resource.AddGOB("dwHD.gob", false, "NED LoadGOBResources");
                Resource.AddGOB("dwMin.gob", false, "NED LoadGOBResources");
                Resource.AddGOB("dwStream.gob", false, "NED LoadGOBResources");
                Resource.AddGOB("dwCD.gob", false, "NED LoadGOBResources");
            }
            else if(isMots)
            {
                Resource.AddGOB("jkmres.goo", false, "NED LoadGOBResources");
                Resource.AddGOB("jkmsndlo.goo", false, "NED LoadGOBResources");
            }
            else
            {
                Resource.AddGOB("res2.gob", false, "NED LoadGOBResources");
                Resource.AddGOB("res1hi.gob", false, "NED LoadGOBResources");
            }
        }

        /// <summary>
        /// Text after the last '&gt;', '\' or '/'. With none of these present, LastIndexOfAny
        /// returns -1 and the whole string is used.
        /// </summary>
        public string LevelFileJKL { get { return LevelFile.Substring(LevelFile.LastIndexOfAny(new[] { '>', '\\', '/' }) + 1); } }

        /// <summary>
        /// Builds the game's argument list. A project GOB, when set, is passed as -path with the
        /// level's own name. Otherwise the project directory and the generated JKL name are used,
        /// for example -path "C:\p" -jkl "lev.jkl".
        /// </summary>
        public string[] GenerateValvilioCmdLine(bool neo, bool mini, bool sync, bool noprecache)
        {
            List<string> para = new List<string>(new[] { "DUMMY", "-ignorejed", "-clearbvhcache" });
            if (Level.mots) para.Add("-mots");
            if (!String.IsNullOrEmpty(GlobalVars.ProjectGob))
            {
                para.AddRange(new[] { "-path", "\"" + GlobalVars.ProjectGob + "\"", "-jkl", "\"" + LevelFileJKL + "\"" });
            }
            else
            {
                // -noprecache is added only in the project-directory branch.
                if (noprecache) para.Add("-noprecache");
                para.AddRange(new[] { "-path", "\"" + GlobalVars.ProjectDir + "\"", "-jkl", "\"" + GenerateJKLFileName() + "\"" });
            }

            if (mini) para.Add("-mini");
            // Teleporting needs the 3D preview to be visible with a renderer and sync to be
            // requested. The preview camera is written as a frame string, in the same form
            // AddFramesAt builds.
            if (GlobalVars.Preview3D.Visible && GlobalVars.Preview3D.renderer != null && sync)
            {
                Value frame = new Value();
                frame.name = "frame";
                frame.SetFrame(GlobalVars.Preview3D.renderer.CamPos, GlobalVars.Preview3D.renderer.CamOrient);
                para.AddRange(new[] { "-teleport", "\"" + frame.AsString + "\"" });
            }
            if(neo) para.Add("-neo");

            return para.ToArray();
        }
    }
}
