/*
 * Keeps the OpenGL state for an orthographic 3D editor view. The camera basis (XVec, YVec, ZVec,
 * CamPos, scale) and the viewport size define the projection and modelview matrices, and each
 * screen-to-world query rebuilds them before reading them back. Mouse positions become rays that
 * are intersected with planes or snapped to a grid defined by GridPos and its axes. Rectangle
 * picking builds four side planes once and then tests vertices against them, while point picking
 * runs BeginPick, then Pick* calls that tag geometry with ids, then EndPick, which fills Selected
 * nearest first. Draw methods emit immediate-mode primitives, framed by BeginScene and EndScene.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Valvilio.NED
{
    public class Renderer : RendererBase
    {
        public override void SetupViewport(Rectangle windowClient, Box2 displayRCMM)
        {
            // The base class does its own viewport work first; the copied size is what
            // SetRenderMatrix and SetPickMatrix use to size the view volume.
            base.SetupViewport(windowClient, displayRCMM);
            vpx = windowClient.Left;
            vpy = windowClient.Top;
            vpw = windowClient.Width;
            vph = windowClient.Height;
        }

        /// <summary>
        /// Client-area rectangle from the last SetupViewport call, in pixels; vpw and vph set the
        /// projection's width and aspect.
        /// </summary>
        public int vpx;
        public int vpy;
        public int vpw;
        public int vph;

        /// <summary>
        /// Bounds on each coordinate's magnitude; GetXYZOnPlaneAt rejects intersections at or
        /// beyond them.
        /// </summary>
        public const int XRange = 20000;
        public const int YRange = 20000;
        public const int ZRange = 20000;

        /// <summary>
        /// Pixels per world unit at scale 1, so an 800-pixel-wide viewport shows 50 units.
        /// </summary>
        public const int ppunit = 16;

        /// <summary>
        /// Capacity, in uint slots, of the unmanaged buffer that GL selection mode writes hit
        /// records into.
        /// </summary>
        private const int SelectBufEntries = 2048;

        #region Variables - Camera, Selection

        public Vec3 CamPos = Vec3.Zero; // position of camera
        public Vec3 XVec = Vec3.PosX; // x-axis of camera
        public Vec3 YVec = Vec3.PosY; // y-axis of camera

        public Vec3 ZVec = Vec3.PosZ;
        // normal to screen (z-axis), XVec and ZVec should be orthogonal/orthonormal at all times
        public Vec3 GridPos = Vec3.Zero; // origin of grid
        public Vec3 GridXVec = Vec3.PosX; // x-axis of grid
        public Vec3 GridYVec = Vec3.PosY; // y-axis of grid
        public Vec3 GridNormal = Vec3.PosZ; // normal to grid (z-axis), GridXVec and GridNormal should always be orthogonal

        /// <summary>
        /// Multiplies the visible world width: larger values show more of the scene, smaller values
        /// zoom in.
        /// </summary>
        public double scale = 1; // scale of camera

        /// <summary>
        /// Pick ids from the last EndPick, sorted from nearest to farthest hit.
        /// </summary>
        public List<int> Selected = new List<int>(); // selected indicies

        /// <summary>
        /// Non-zero only between BeginPick and EndPick; EndPick frees the buffer and resets this to
        /// zero.
        /// </summary>
        private IntPtr pSelectBuf = IntPtr.Zero; // selection buffer

        /// <summary>
        /// The four side planes from the last BeginRectPick; until BeginRectPick runs they are
        /// Plane3.Zero.
        /// </summary>
        private Plane3 lplane = Plane3.Zero;
        private Plane3 rplane = Plane3.Zero;
        private Plane3 uplane = Plane3.Zero;
        private Plane3 bplane = Plane3.Zero; // rect-selection planes

        #endregion

        private Color4 curcolor = Color4.white();

        /// <summary>
        /// Spacing of DrawGrid's dots, snap step of GetNearestGrid and spacing of DrawGrid's lines,
        /// all in world units.
        /// </summary>
        public double GridDot = 0.2;
        public double GridStep = 0.2;
        public double GridLine = 1;

        #region Renderer Constructor

        public Renderer(Control ctrl) : base(ctrl.Handle, 32, 16, 8, 0, true)
        {
            // Clears and presents one frame so the window shows a blank color buffer right after
            // creation.
            using (Context)
            {
                gl.Disable(gl.LIGHTING);

                gl.FrontFace(gl.CCW);
                gl.Clear(gl.COLOR_BUFFER_BIT);
                gl.SwapBuffers(hDC);
            }
        }

        #endregion

        public void SetRenderMatrix()
        {
            gl.MatrixMode(gl.PROJECTION);
            gl.LoadIdentity();
            // Visible world width and height of the orthographic volume. With vpw 800, vph 600 and
            // scale 1, width is 800/16 = 50 and height is 600/800·50 = 37.5. So x spans −25..25
            // and y spans −18.75..18.75, with depth −10000..10000.
            double width = vpw / (double)ppunit * scale;
            double height = vph / (double)vpw * width;
            gl.Ortho(-width / 2, width / 2, -height / 2, height / 2, -10000, 10000);
            // The modelview matrix is set last, which leaves MODELVIEW as the current matrix mode.
            SetCamera();
        }

        public unsafe Vec2 ProjectPoint(Vec3 v)
        {
            using (Context)
            {
                // Matrices are rebuilt first so the read-back reflects the current camera and
                // scale, not whatever state the last draw left.
                SetRenderMatrix();
                double* mvmatrix = stackalloc double[16];
                double* projmatrix = stackalloc double[16];
                int* viewport = stackalloc int[4];
                gl.GetDoublev(gl.MODELVIEW_MATRIX, (IntPtr)mvmatrix);
                gl.GetDoublev(gl.PROJECTION_MATRIX, (IntPtr)projmatrix);
                gl.GetIntegerv(gl.VIEWPORT, (IntPtr)viewport);
                double wx, wy, wz;
                gl.uProject(v.x, v.y, v.z, (IntPtr)mvmatrix, (IntPtr)projmatrix, (IntPtr)viewport, (IntPtr)(&wx),
                    (IntPtr)(&wy), (IntPtr)(&wz));
                // GL window y grows upward from the bottom. Subtracting it from the viewport
                // height gives a top-down y that matches mouse coordinates, e.g. wy 100 in a
                // 600-pixel viewport becomes 500.
                return new Vec2(wx, viewport[3] - wy);
            }
        }

        public unsafe Vec3 UnprojectPoint(Vec3 v)
        {
            using (Context)
            {
                SetRenderMatrix();
                double* mvmatrix = stackalloc double[16];
                double* projmatrix = stackalloc double[16];
                int* viewport = stackalloc int[4];
                gl.GetDoublev(gl.MODELVIEW_MATRIX, (IntPtr)mvmatrix);
                gl.GetDoublev(gl.PROJECTION_MATRIX, (IntPtr)projmatrix);
                gl.GetIntegerv(gl.VIEWPORT, (IntPtr)viewport);
                double wx, wy, wz;
                // The input y is flipped the same way ProjectPoint flips its output, and v.z is a
                // depth value in 0..1 rather than a world coordinate.
                gl.uUnProject(v.x, viewport[3] - v.y, v.z, (IntPtr)mvmatrix, (IntPtr)projmatrix, (IntPtr)viewport, (IntPtr)(&wx),
                    (IntPtr)(&wy), (IntPtr)(&wz));
                return new Vec3(wx, wy, wz);
            }
        }

        public unsafe bool GetXYZOnPlaneAt(Vec2 pt, Vec3 pnormal, Vec3 p, out Vec3 v)
        {
            using (Context)
            {
                SetRenderMatrix();
                double* mvmatrix = stackalloc double[16];
                double* projmatrix = stackalloc double[16];
                int* viewport = stackalloc int[4];
                gl.GetDoublev(gl.MODELVIEW_MATRIX, (IntPtr)mvmatrix);
                gl.GetDoublev(gl.PROJECTION_MATRIX, (IntPtr)projmatrix);
                gl.GetIntegerv(gl.VIEWPORT, (IntPtr)viewport);
                double wx, wy, wz;

                // Unprojecting the same pixel at depths 0 and 1 gives the near and far ends of the
                // ray through that pixel.
                gl.uUnProject(pt.x, viewport[3] - pt.y, 0, (IntPtr)mvmatrix, (IntPtr)projmatrix, (IntPtr)viewport, (IntPtr)(&wx),
                    (IntPtr)(&wy), (IntPtr)(&wz));
                Vec3 p0 = new Vec3(wx, wy, wz);

                gl.uUnProject(pt.x, viewport[3] - pt.y, 1, (IntPtr)mvmatrix, (IntPtr)projmatrix, (IntPtr)viewport, (IntPtr)(&wx),
                    (IntPtr)(&wy), (IntPtr)(&wz));
                Vec3 p1 = new Vec3(wx, wy, wz);

                // The plane is written as n·x = d, with d taken from the given point on it.
                double d = pnormal * p;
                // Fails when the ray misses the plane or the hit lies at or beyond any axis range;
                // only accepted points are rounded.
                bool b =
                    Utils.PlaneLineXn(pnormal, d, p0, p1, out v)
                    &&
                    Math.Abs(v.x) < XRange &&
                    Math.Abs(v.y) < YRange &&
                    Math.Abs(v.z) < ZRange;
                if (b)
                    Utils.JKRound(ref v);
                return b;
            }
        }

        public unsafe bool GetXYZOnPlaneAtNew(Vec2 pt, Vec3 pnormal, Vec3 p, out Vec3 v)
        {
            using (Context)
            {
                SetRenderMatrix();
                double* mvmatrix = stackalloc double[16];
                double* projmatrix = stackalloc double[16];
                int* viewport = stackalloc int[4];
                gl.GetDoublev(gl.MODELVIEW_MATRIX, (IntPtr)mvmatrix);
                gl.GetDoublev(gl.PROJECTION_MATRIX, (IntPtr)projmatrix);
                gl.GetIntegerv(gl.VIEWPORT, (IntPtr)viewport);
                double wx, wy, wz;
                gl.uUnProject(pt.x, viewport[3] - pt.y, 0, (IntPtr)mvmatrix, (IntPtr)projmatrix, (IntPtr)viewport, (IntPtr)(&wx),
                    (IntPtr)(&wy), (IntPtr)(&wz));
                Vec3 p0 = new Vec3(wx, wy, wz);
                gl.uUnProject(pt.x, viewport[3] - pt.y, 1, (IntPtr)mvmatrix, (IntPtr)projmatrix, (IntPtr)viewport, (IntPtr)(&wx),
                    (IntPtr)(&wy), (IntPtr)(&wz));
                Vec3 p1 = new Vec3(wx, wy, wz);

                // Uses the same ray as GetXYZOnPlaneAt, but the plane point goes straight to
                // PlaneLineXnNew, with no range limit and no rounding.
                return Utils.PlaneLineXnNew(pnormal, p, p0, p1, out v);
            }
        }

        public void GetNearestGrid(ref Vec3 v)
        {
            // The coordinates of v along the grid axes are rounded to multiples of GridStep, then
            // the point is rebuilt from GridPos, which drops any offset along the normal. With
            // GridStep 0.2, a coordinate of 0.33 becomes round(1.65) = 2 steps, giving 0.4.
            double invstep = 1.0 / GridStep;
            double p1 = GridXVec * (v - GridPos);
            double p2 = GridYVec * (v - GridPos);
            p1 = Math.Round(p1 * invstep) * GridStep;
            p2 = Math.Round(p2 * invstep) * GridStep;
            v.x = GridPos.x + p1 * GridXVec.x + p2 * GridYVec.x;
            v.y = GridPos.y + p1 * GridXVec.y + p2 * GridYVec.y;
            v.z = GridPos.z + p1 * GridXVec.z + p2 * GridYVec.z;
        }

        public bool GetGridAt(Vec2 pt, out Vec3 v)
        {
            // Casts the ray through the pixel onto the grid plane; returns false when it misses or
            // the hit exceeds the axis ranges.
            bool b = GetXYZOnPlaneAt(pt, GridNormal, GridPos, out v);
            if (b)
                Utils.JKRound(ref v);
            return b;
        }

        public void SetCamera()
        {
            gl.MatrixMode(gl.MODELVIEW);
            gl.LoadIdentity();
            // Views from the origin along −ZVec with YVec as up, so ZVec points toward the viewer.
            // The translation by CamPos is applied to points before this rotation.
            gl.uLookAt(Vec3.Zero, -ZVec, YVec);
            gl.Translate(CamPos);
        }

        public void SetPointSize(double s)
        {
            using (Context)
            {
                gl.PointSize((float)s);
            }
        }

        #region Rect-pick functions

        public void BeginRectPick(Vec2 pt1, Vec2 pt2)
        {
            double tvar;
            // Corners are reordered so pt1 holds the smaller x and y and pt2 the larger, which
            // makes the plane orientation below independent of drag direction.
            if (pt1.x > pt2.x)
            {
                tvar = pt2.x;
                pt2.x = pt1.x;
                pt1.x = tvar;
            }
            if (pt1.y > pt2.y)
            {
                tvar = pt2.y;
                pt2.y = pt1.y;
                pt1.y = tvar;
            }

            using (Context)
            {
                Vec3 v1, v2, v3;
                // Each side plane passes through two points unprojected from one corner at depths
                // 0 and 1, so it contains the view direction. A third point lies along that
                // rectangle edge. The cross-product order then fixes which side IsInFront treats
                // as inside.
                v1 = UnprojectPoint(pt1.At3DZ(0));
                v2 = UnprojectPoint(pt1.At3DZ(1));
                v3 = UnprojectPoint(new Vec3(pt1.x, pt2.y, 0));
                lplane = new Plane3(((v3 - v1) ^ (v2 - v1)).Unit, v1);
                v1 = UnprojectPoint(new Vec3(pt2.x, pt1.y, 0));
                v2 = UnprojectPoint(new Vec3(pt2.x, pt1.y, 1));
                v3 = UnprojectPoint(pt2.At3DZ(0));
                rplane = new Plane3(((v2 - v1) ^ (v3 - v1)).Unit, v1);
                v1 = UnprojectPoint(pt1.At3DZ(0));
                v2 = UnprojectPoint(pt1.At3DZ(1));
                v3 = UnprojectPoint(new Vec3(pt2.x, pt1.y, 0));
                uplane = new Plane3(((v2 - v1) ^ (v3 - v1)).Unit, v1);
                v1 = UnprojectPoint(new Vec3(pt1.x, pt2.y, 0));
                v2 = UnprojectPoint(new Vec3(pt1.x, pt2.y, 1));
                v3 = UnprojectPoint(pt2.At3DZ(0));
                bplane = new Plane3(((v3 - v1) ^ (v2 - v1)).Unit, v1);
            }
        }

        public void EndRectPick()
        {
        }

        public bool IsPolygonInRect(Polygon p)
        {
            // Every vertex must be inside, so a polygon that is only partly in the rectangle is
            // not selected; a polygon with no vertices counts as inside.
            foreach (var v in p.vertices)
                if (!IsVertexInRect(v.v))
                    return false;

            return true;
        }

        public bool ArePolygonsInRect(IEnumerable<Polygon> ps)
        {
            // Empty input returns true.
            foreach (Polygon p in ps)
                if (!IsPolygonInRect(p))
                    return false;

            return true;
        }

        public bool IsLineInRect(Vec3 v1, Vec3 v2)
        {
            return IsVertexInRect(v1) && IsVertexInRect(v2);
        }

        public static bool IsInFront(Vec3 v, Plane3 p)
        {
            // The test is strictly positive, so a point lying exactly on a plane counts as
            // outside.
            return (v - p.Point) * p.n > 0;
        }

        public bool IsVertexInRect(Vec3 v)
        {
            // Inside means in front of all four planes. Depth is not tested, so the region is an
            // unbounded prism along the view direction.
            return
                IsInFront(v, lplane) &&
                IsInFront(v, rplane) &&
                IsInFront(v, uplane) &&
                IsInFront(v, bplane);
        }

        #endregion

        #region Picking functions

        public void BeginPick(Vec2 pt)
        {
            // A second BeginPick only warns; it still allocates a new buffer and restarts
            // selection.
            if (pSelectBuf != IntPtr.Zero)
                Utils.PanMessage(Utils.MessageType.Warning, "BeginPick called when pick is already active");

            using (Context)
            {
                // Room for 2048 uint values; GL writes hit records here while in SELECT mode.
                pSelectBuf = Marshal.AllocHGlobal(SelectBufEntries * sizeof(uint));
                gl.SelectBuffer(SelectBufEntries, pSelectBuf);
                gl.RenderMode(gl.SELECT);
                gl.Disable(gl.CULL_FACE);
                // One name is pushed so the Pick* methods can replace it with each id via
                // LoadName.
                gl.InitNames();
                gl.PushName(0);
                SetPickMatrix(pt);
            }
        }

        private void SetPickMatrix(Vec2 pt)
        {
            using (Context)
            {
                unsafe
                {
                    int* viewport = stackalloc int[4];
                    gl.GetIntegerv(gl.VIEWPORT, (IntPtr)viewport);
                    gl.MatrixMode(gl.PROJECTION);
                    gl.LoadIdentity();
                    // Restricts the view volume to a 4×4-pixel region centered on the flipped
                    // mouse point. It then applies the same orthographic volume as
                    // SetRenderMatrix, so picks match what was drawn.
                    gl.uPickMatrix(pt.x, viewport[3] - pt.y, 4, 4, (IntPtr)viewport);
                    double width = vpw / (double)ppunit * scale;
                    double height = vph / (double)vpw * width;
                    gl.Ortho(-width / 2, width / 2, -height / 2, height / 2, -10000, 10000);
                }

                SetCamera();
            }
        }

        public void RenderPoly(Polygon p)
        {
            gl.Begin(gl.POLYGON);
            foreach (var v in p.vertices)
                gl.Vertex(v.v);
            gl.End();
        }

        public void RenderLine(Vec3 v1, Vec3 v2)
        {
            gl.Begin(gl.LINES);
            gl.Vertex(v1);
            gl.Vertex(v2);
            gl.End();
        }

        public void PickPolygon(Polygon p, int id)
        {
            using (Context)
            {
                // Replaces the top of the name stack, so any hit from the following geometry is
                // recorded under id.
                gl.LoadName((uint)id);
                RenderPoly(p);
            }
        }

        public void PickPolygons(IEnumerable<Polygon> ps, int id)
        {
            using (Context)
            {
                gl.LoadName((uint)id);
                foreach (Polygon p in ps)
                    RenderPoly(p);
            }
        }

        public void PickPolygons(IEnumerable<JKSurface> ps, int id)
        {
            using (Context)
            {
                gl.LoadName((uint)id);
                // Each surface is cast to Polygon for rendering.
                foreach (Polygon p in ps)
                    RenderPoly(p);
            }
        }

        public void PickLine(Vec3 v1, Vec3 v2, int id)
        {
            using (Context)
            {
                gl.LoadName((uint)id);
                RenderLine(v1, v2);
            }
        }

        public void PickVertex(Vec3 v, int id)
        {
            using (Context)
            {
                gl.LoadName((uint)id);
                DrawVertex(v);
            }
        }


        public unsafe void EndPick()
        {
            if (pSelectBuf == IntPtr.Zero)
            {
                Utils.PanMessage(Utils.MessageType.Warning, "EndPick called when pick is not active");
                return;
            }
            using (Context)
            {
                gl.Flush();
                // Hit count returned by RenderMode for the geometry drawn since BeginPick.
                int hits = gl.RenderMode(gl.SELECT);
                Selected.Clear();

                List<double> ldepth = new List<double>();

                // Each hit record holds a name count, the minimum depth, the maximum depth, and
                // then that many names, all as 32-bit values.
                int* ptrval = (int*)pSelectBuf;

                for (int i = 0; i < hits; i++)
                {
                    int names = *ptrval++;
                    // The minimum depth is an unsigned 32-bit value scaled to 0..1, e.g.
                    // 0x80000000 gives about 0.5. The pointer then skips past it and the maximum
                    // depth.
                    double z1 = *(uint*)ptrval / 4294967295.0;
                    ptrval += 2;
                    for (int j = 0; j < names; j++)
                    {
                        // Insertion sort by depth: a name goes before the first entry deeper than
                        // it, so Selected ends nearest first and equal depths keep hit order. With
                        // depths 0.4 then 0.2, the second name is inserted at index 0.
                        int insertpos = Selected.Count;
                        for (int k = 0; k < Selected.Count; k++)
                        {
                            if (z1 < ldepth[k])
                            {
                                insertpos = k;
                                break;
                            }
                        }
                        Selected.Insert(insertpos, *ptrval);
                        ldepth.Insert(insertpos, z1);
                        ptrval++;
                    }
                }
                // Returns to normal rendering before the buffer is freed, so GL stops writing into
                // it first.
                gl.RenderMode(gl.RENDER);
                gl.Disable(gl.CULL_FACE);

                Marshal.FreeHGlobal(pSelectBuf);
                pSelectBuf = IntPtr.Zero;
            }
        }

        #endregion

        #region Rendering functions and setup functions

        public void BeginScene()
        {
            // Scene geometry is drawn as untextured outlines, and the matrices are rebuilt from
            // the current camera.
            gl.Disable(gl.TEXTURE_2D);
            gl.PolygonMode(gl.FRONT_AND_BACK, gl.LINE);
            SetRenderMatrix();
        }

        public void EndScene()
        {
            // Restores filled polygons so later drawing outside a scene is not left in wireframe.
            gl.PolygonMode(gl.FRONT_AND_BACK, gl.FILL);
        }


        public void SetColor(Color4 clr)
        {
            // The stored color and the GL color change together.
            curcolor = clr;
            gl.Color(clr);
        }

        public enum CullMode
        {
            None,
            Front,
            Back,
        }

        public void SetCulling(CullMode cm)
        {
            switch (cm)
            {
                case CullMode.None:
                    gl.Disable(gl.CULL_FACE);
                    break;

                case CullMode.Back:
                    gl.Enable(gl.CULL_FACE);
                    gl.CullFace(gl.BACK);
                    break;

                case CullMode.Front:
                    gl.Enable(gl.CULL_FACE);
                    gl.CullFace(gl.FRONT);
                    break;
            }
        }

        public void DrawPolygonsAt(IEnumerable<Poly3> polys, Vec3 pos, Orient orient)
        {
            // Vertices are rotated about the local origin by the pitch, yaw and roll matrix, then
            // offset by pos.
            Mat4 rotmat = Utils.CreateRotMatrix(orient.pitch, orient.yaw, orient.roll);
            foreach (Poly3 p in polys)
            {
                gl.Begin(gl.POLYGON);
                foreach (var v in p)
                    gl.Vertex(pos + v.Transformed(rotmat));
                gl.End();
            }
        }

        public void DrawPolygonsAt(Polygons polys, Vec3 pos, Orient orient)
        {
            DrawPolygonsAt(polys.Poly3, pos, orient);
        }

        public void DrawPolygons(IEnumerable<Poly3> polys)
        {
            foreach (var p3 in polys)
                DrawPolygon(p3);
        }

        public void DrawPolygon(Poly3 poly)
        {
            gl.Begin(gl.POLYGON);
            foreach (var v in poly)
                gl.Vertex(v);
            gl.End();
        }

        public void DrawPolygon(Polygon poly)
        {
            gl.Begin(gl.POLYGON);
            foreach (Vertex v in poly.vertices)
                gl.Vertex(v.v);
            gl.End();
        }

        public void DrawPolygon(JKSurface surf)
        {
            DrawPolygon((Polygon)surf);
        }

        public void DrawPolygons(JKSurfaces surfs)
        {
            foreach (var p in surfs)
                DrawPolygon(p);
        }

        public void DrawVertex(Vec3 v)
        {
            gl.Begin(gl.POINTS);
            gl.Vertex(v);
            gl.End();
        }

        public void DrawCircle(Vec3 c, double rad)
        {
            Poly3 circle = new Poly3();
            // Places 36 vertices, one every 10 degrees, by rotating XVec scaled to the radius
            // about ZVec. The circle therefore lies in the screen plane around c.
            for (double i = 0; i < 360; i += 10)
                circle.Add(c + (XVec * rad).Transformed(Mat4.RotationAroundAxis(ZVec, MathLib.ToRad(i))));
            DrawPolygon(circle);
        }

        public void DrawLine(Vec3 a, Vec3 b)
        {
            gl.Begin(gl.LINES);
            gl.Vertex(a);
            gl.Vertex(b);
            gl.End();
        }

        public void DrawVertices(JKVertices verts)
        {
            gl.Begin(gl.POINTS);
            foreach (JKVertex v in verts)
                gl.Vertex(v.v);
            gl.End();
        }

        public void DrawGrid()
        {
            // Dot rows run from −(n/2−1) to n/2−1 using integer division. If GridSize were 4 and
            // GridDot 0.2, n would be 20 and i would span −9..9, giving 19×19 dots that stop short
            // of the edge.
            int gridlines = (int)Math.Round(GlobalVars.GridSize / GridDot);
            for (int i = -(gridlines / 2 - 1); i <= gridlines / 2 - 1; i++)
                for (int j = -(gridlines / 2 - 1); j <= gridlines / 2 - 1; j++)
                    DrawVertex(GridPos + i * GridDot * GridXVec + j * GridDot * GridYVec);

            // Lines include both edges. With GridSize 4 and GridLine 1, n is 4 and i spans −2..2,
            // so there are five lines each way, each reaching ±maxgrid = ±2.
            gridlines = (int)Math.Round(GlobalVars.GridSize / GridLine);
            double maxgrid = GlobalVars.GridSize / 2.0;
            for (int i = -(gridlines / 2); i <= gridlines / 2; i++)
                DrawLine(GridPos + (i * GridLine) * GridXVec + maxgrid * GridYVec,
                    GridPos + (i * GridLine) * GridXVec + -maxgrid * GridYVec);
            for (int i = -(gridlines / 2); i <= gridlines / 2; i++)
                DrawLine(GridPos + maxgrid * GridXVec + (i * GridLine) * GridYVec,
                    GridPos + -maxgrid * GridXVec + (i * GridLine) * GridYVec);

            // draw axes
            SetColor(GlobalVars.clGridX);
            // Axes run from GridPos in the positive directions only, for half the grid width; the
            // Y-axis color stays current afterwards.
            DrawLine(GridPos, GridPos + maxgrid * GridXVec);
            SetColor(GlobalVars.clGridY);
            DrawLine(GridPos, GridPos + maxgrid * GridYVec);
        }

        protected override uint LoadTexture(string filename)
        {
            return 0;
        }

        #endregion

        #region renderer movement

        /// <summary> SetX: sets XVec to a normalized vector, YVec to ZVec^XVec and then XVec to YVec^ZVec</summary>
        public void SetX(Vec3 v)
        {
            XVec = v.Unit;
            YVec = ZVec ^ XVec;
            // The second cross product removes any component of v along ZVec, so XVec ends
            // perpendicular to both YVec and ZVec.
            XVec = YVec ^ ZVec;
        }

        /// <summary> SetY: sets YVec to a normalized vector, XVec to YVec^ZVec and then YVec to ZVec^XVec</summary>
        public void SetY(Vec3 v)
        {
            YVec = v.Unit;
            XVec = YVec ^ ZVec;
            // Likewise, YVec ends perpendicular to both XVec and ZVec.
            YVec = ZVec ^ XVec;
        }

        /// <summary> SetZ: sets ZVec to a normalized vector, stops if the vector has no length.</summary>
        public void SetZ(Vec3 v)
        {
            Vec3 vec = v.Unit;
            // A zero-length input leaves ZVec unchanged. XVec and YVec are not updated here, so
            // they are perpendicular to the new ZVec only after SetX or SetY runs.
            if (MathLib.CompareScalar(vec.Magnitude, 0) == 0) return;
            ZVec = vec;
        }


        /// <summary> SetGridNormal: sets GridNormal to a normalized vector, stops if there are errors.</summary>
        /// <param name="v">Unnormalized vector</param>
        public void SetGridNormal(Vec3 v)
        {
            Vec3 vec = v.Unit;
            // A zero-length input leaves GridNormal as it was; the grid axes are not recomputed
            // here.
            if (MathLib.CompareScalar(vec.Magnitude, 0) == 0) return;
            GridNormal = vec;
        }

        public void SetGridXNormal(Vec3 v)
        {
            Vec3 vec = v.Unit;
            if (MathLib.CompareScalar(vec.Magnitude, 0) == 0) return;

            GridXVec = vec;
            // GridYVec is rebuilt perpendicular to GridNormal and GridXVec.
            GridYVec = GridNormal ^ GridXVec;
        }

        public void SetGridYNormal(Vec3 v)
        {
            GridYVec = v.Unit;
            // GridXVec is derived from GridYVec and GridNormal in the same way.
            GridXVec = GridYVec ^ GridNormal;
        }

        #endregion
    }
}
