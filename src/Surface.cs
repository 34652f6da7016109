/*
 * Holds one level polygon: indices into the shared JKL vertex and texture-vertex arrays, plus its
 * flags, lighting, material and animation state. Process runs each frame to step the material cel
 * animation, add UVScroll into UVOffset and expire scorch marks. VBOShit triangulates the polygon
 * with GetTriangulationIndices and writes one unshared vertex per triangle corner into a
 * VBOHelper. It rebuilds only when the cached pregeo* inputs differ from the current ones. Texture
 * lazily fetches and caches a renderer texture entry; the Cel and TextureId setters clear that
 * cache. Dispose hands any buffer id to the renderer's gc_bufferids list under its lock.
 */
using System;
using System.Collections.Generic;

namespace Valvilio
{
    public class Surface : IDisposable
    {
        /// <summary>
        /// Level data whose Vertices and TextureVertices arrays every Vertex entry indexes into;
        /// assigned once by the constructor.
        /// </summary>
        public readonly JKL jkl;

        /// <summary>
        /// Each scorch's time counts down in Process and the scorch is removed at zero or below;
        /// AccumulateSpecialLights turns each scorch that has a poly into a light.
        /// </summary>
        public List<Scorch> Scorches = new List<Scorch>();

        public List<COG> CapturedCOGs = new List<COG>();

        /// <summary>
        /// For a unit normal, the dot product with +Z is the cosine of the slope, so a flat floor
        /// (1.0) passes and a 60 degree slope (0.5) fails against cos 46 degrees, about 0.695.
        /// </summary>
        public static bool CheckFloorAngle(Vec3 normal)
        {
            // farthest you can walk up a slope is 45 degrees
            return (normal * new Vec3(0, 0, 1)) >= Math.Cos(MathLib.ToRad(46.0));
        }


        public Vec3 Center = Vec3.Zero;
        /// <summary>
        /// Remembers which MaterialName matEntry was looked up for, so MaterialAttributes queries
        /// the database again only when the name changes.
        /// </summary>
        private string matEntryMat = string.Empty;

        // Set to zero to stop.
        // High light: 20, 20, -40
        public Vec3 SlideVec = Vec3.Zero;

        // Set to zero to stop.
        public Vec2 UVScroll = Vec2.Zero;
        /// <summary>
        /// Grows by UVScroll * dt in Process and is added to texture coordinates in VBOShit; any
        /// change makes the next VBOShit call rebuild.
        /// </summary>
        public Vec2 UVOffset = Vec2.Zero;

        public Plane3 Plane;

        public AnimFlag AnimFlags;
        /// <summary>
        /// While above zero and a material name is set, Process advances AnimTime and derives Cel
        /// from it; a non-looping animation that reaches its last cel resets this to zero.
        /// </summary>
        public double AnimFPS;

        public double AnimTime;

        private int _Cel;

        private Valvilio.NED.MaterialAttributeEditor.MatEntry matEntry;
        private Valvilio.NED.MaterialAttributeEditor.MatAttributes matAttributes;

        /// <summary>
        /// Makes Dispose(bool) run its body only once.
        /// </summary>
        private bool disposed;
        // precached geometry things
        private int pregeoNumVerts = 0;
        /// <summary>
        /// The pregeo* fields record the inputs of the last VBOShit build; when all of them match
        /// the current inputs, VBOShit returns false without writing anything.
        /// </summary>
        private bool pregeoTextured = false;
        private bool pregeoTransparent = false;
        private int pregeoTexWidth = 0;
        private int pregeoTexHeight = 0;
        private Vec2 pregeoUVOffset = Vec2.Zero;
        private bool pregeoVertexLight;
        private bool pregeoVertexColored;
        /// <summary>
        /// ClearPrecachedGeometry queues a nonzero id on the renderer's gc_bufferids list and then
        /// zeroes it; the finalizer only logs a warning if it is still nonzero.
        /// </summary>
        private uint pregeoBufferID = 0U;
        /// <summary>
        /// Static counter shared by all surfaces, incremented once per rebuild in VBOShit.
        /// </summary>
        public static uint GeometryRebuilds;
        public int vboNumVert = 0;
        /// <summary>
        /// First slot of this surface in the VBO; -1 until the first rebuild takes
        /// vbo.CurrentIndex, and later rebuilds write over the same range.
        /// </summary>
        public int vboStartVert = -1;

        private CollisionSurface _CollisionSurface;
        public Sector Sector;
        /// <summary>
        /// Static, so the colormap mismatch warning is logged at most once across all surfaces.
        /// </summary>
        private static bool warnedmismatch;
        /// <summary>
        /// Cached texture entry, cleared by the Cel and TextureId setters and by the Texture getter
        /// when the entry is invalid or shows another cel.
        /// </summary>
        private Renderer.MATTextureEntry _Texture;
        /// <summary>
        /// Index into the level's MaterialNames; -1 makes Texture return null.
        /// </summary>
        private int _TextureId = -1;

        public Flag Flags;
        public FaceFlag FaceFlags;
        public GeoModeType GeoMode;
        public LightModeType LightMode;
        public TextureModeType TextureMode;
        public double ExtraLight;
        public int AdjoinId = -1;
        public Vertex[] Vertices;
        /// <summary>
        /// Read by GetVertexColors at the same index as Vertices, so it needs at least
        /// Vertices.Length entries.
        /// </summary>
        public VertexIntensity[] Intensities;
        /// <summary>
        /// Setting this forces the next VBOShit call to rebuild; VBOShit clears it.
        /// </summary>
        public bool IntensitiesDirty = true;
        public Vec3 Normal = Vec3.Zero;

        /// <summary>
        /// The first axis is the unit direction of the first non-degenerate edge from
        /// RightVectorVertices, the second is Normal ^ that direction, the third is Normal, and the
        /// fourth argument is the first vertex position.
        /// </summary>
        public Mat4 ProjectionMatrix
        {
            get
            {
                Vec3 normal = Normal;
                Vertex[] vs = RightVectorVertices;
                Vec3 vector1 = (jkl.Vertices[vs[1].VertexId] - jkl.Vertices[vs[0].VertexId]).Unit;
                Vec3 vector3 = normal ^ vector1;
                return new Mat4(vector1, vector3, normal, jkl.Vertices[vs[0].VertexId]);
            }
        }

        /// <summary>
        /// The inverse is recomputed on every access; SlideWall clears its position so only the
        /// rotation part applies.
        /// </summary>
        public Mat4 UnprojectionMatrix { get { return ProjectionMatrix.Inverse; } }

        /// <summary>
        /// The setter clears the cached texture only on a real change, so the next Texture access
        /// fetches the new cel.
        /// </summary>
        public int Cel
        {
            get { return _Cel; }
            set
            {
                if (_Cel == value) return;
                _Cel = value;
                _Texture = null;
            }
        }

        /// <summary>
        /// Returns null when the database has no entry for the material name; otherwise the class
        /// attributes are fetched once and kept.
        /// </summary>
        public Valvilio.NED.MaterialAttributeEditor.MatAttributes MaterialAttributes
        {
            get
            {
                if (matEntryMat != MaterialName)
                {
                    matEntryMat = MaterialName;
                    matEntry = Audio.materialsDB.GetMat(MaterialName);
                }
                if (matEntry != null)
                {
                    if (matAttributes == null) matAttributes = Audio.materialsDB.GetClass(matEntry.Class);
                }
                else matAttributes = null;
                return matAttributes;
            }
        }


        /// <summary>
        /// Pairs Vertices[0] with the first later vertex at least 0.0001 from it, e.g. if vertex 1
        /// duplicates vertex 0 the pair is [0] and [2]; if every vertex coincides it falls back to
        /// Vertices[1].
        /// </summary>
        public Vertex[] RightVectorVertices
        {
            get
            {
                var startVertices = new Vertex[2];
                startVertices[0] = Vertices[0];
                int startEvi = 1;
                for (int i = 1; i < Vertices.Length; i++)
                {
                    if ((jkl.Vertices[Vertices[i].VertexId] - jkl.Vertices[startVertices[0].VertexId]).Magnitude >= 0.0001)
                    {
                        startEvi = i;
                        break;
                    }
                }
                startVertices[1] = Vertices[startEvi];
                return startVertices;
            }
        }

        /// <summary>
        /// SlideVec is stored first, so it stays set even when the early return below skips
        /// UVScroll and the Scrolling flag.
        /// </summary>
        public void SlideWall(Vec3 slideVec)
        {
            this.SlideVec = slideVec;

            // Base width 320 becomes 640, 160 or 40; the flags are checked in that order, so
            // double scale wins if several are set.
            double texwidth = 320;
            if ((Flags & Flag.DoubleTextureScale) != 0)
                texwidth *= 2;
            else if ((Flags & Flag.HalfTextureScale) != 0)
                texwidth /= 2;
            else if ((Flags & Flag.EighthTextureScale) != 0)
                texwidth /= 8;

            var startVertices = RightVectorVertices;
            if (startVertices[0].TexVertexId == -1 || startVertices[1].TexVertexId == -1) return;

            // Texture-space direction of the same edge that ProjectionMatrix uses as its first
            // axis; its angle aligns the slide with the texture.
            Vec2 dirVector = jkl.TextureVertices[startVertices[1].TexVertexId] - jkl.TextureVertices[startVertices[0].TexVertexId];

            var upmat = this.UnprojectionMatrix;
            upmat.Position = Vec3.Zero;
            // Maps the world slide vector into the surface's plane, rotates it by the texture edge
            // angle and scales it by texwidth; the negated result becomes the scroll rate.
            var trans = Mat4.Scaling(texwidth) * Mat4.RotationAroundAxis(upmat.Up, dirVector.Angle) *  upmat;
            this.UVScroll = -this.SlideVec.Transformed2D(trans);
            Flags |= Flag.Scrolling;
        }

        public Surface(JKL _jkl)
        {
            this.jkl = _jkl;
        }

        /// <summary>
        /// Finalizer path: Dispose(false) does not release the buffer id and only logs a warning if
        /// one remains.
        /// </summary>
        ~Surface()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// An explicit Dispose queues the buffer through ClearPrecachedGeometry; the finalizer path
        /// only warns.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed) return;
            if (disposing)
            {
                // clear vbo
                ClearPrecachedGeometry();
            }
            else
            {
                if (pregeoBufferID != 0)
                    Log.Warning("Looks like surface is being disposed by GC with a VBO still present; allowing to leak");
            }
            disposed = true;
        }

        /// <summary>
        /// Zeroing pregeoNumVerts makes the next VBOShit comparison fail, since any polygon of at
        /// least three vertices gives at least 3, so the surface rebuilds into its kept
        /// vboStartVert slot.
        /// </summary>
        public void ClearPrecachedGeometry()
        {
            // If the renderer is missing or disposed, the buffer id is kept and the other fields
            // are still reset.
            if (Game.Renderer != null && !Game.Renderer.Disposed)
            {
                if (pregeoBufferID != 0)
                {
                    // gc_bufferids is shared with the renderer, so additions happen under gc_crit.
                    using (Game.Renderer.gc_crit.Lock)
                    {
                        Game.Renderer.gc_bufferids.Add(pregeoBufferID);
                    }
                    pregeoBufferID = 0;
                }
            }
            pregeoNumVerts = 0;
            pregeoTextured = false;
            pregeoTransparent = false;
            pregeoTexWidth = 0;
            pregeoTexHeight = 0;
            pregeoUVOffset = Vec2.Zero;
        }

        /// <summary>
        /// Per vertex: black when vertex lighting is off, the R, G, B intensities when colored,
        /// otherwise the scalar Light added to black; each result is clamped, and VBOShit sets
        /// alpha afterwards.
        /// </summary>
        private Color4[] GetVertexColors(bool geoLightVertex, bool geoLightVertexColored)
        {
            int l = Vertices.Length;
            var colors = new Color4[l];
            {
                for (int i = 0; i < l; i++)
                {
                    var v = Intensities[i];
                    var cf = new Color4(0, 0, 0);
                    if (geoLightVertex)
                    {
                        if (geoLightVertexColored)
                        {
                            cf.r += v.R;
                            cf.g += v.G;
                            cf.b += v.B;
                        }
                        else
                        {
                            cf += v.Light;
                        }
                    }
                    cf.clamp();
                    colors[i] = cf;
                }
            }
            return colors;
        }

        /// <summary>
        /// Walks inward from both ends of the vertex list. For 5 vertices it yields (4,1,0),
        /// (4,2,1), (3,2,4): even steps advance the low end and odd steps pull the high end down. A
        /// triangle gets 2,1,0, the same reversed winding.
        /// </summary>
        public static int[] GetTriangulationIndices(int numVertices)
        {
            var indices = new int[(numVertices - 2) * 3];
            {   // Triangulate concave and convex polygons, discarding vertices as needed
                if (numVertices <= 3)
                {
                    indices[0] = 2;
                    indices[1] = 1;
                    indices[2] = 0;
                }
                else
                    unsafe
                    {
                        fixed (int* a = indices)
                        {
                            int* pIndex = a;
                            int loopEnd = numVertices - 2;
                            int firstIndex = 0;
                            int secondIndex;
                            int arrayLen = (int)numVertices - 1;
                            int nextIndex = 1;
                            for (int i = 0; i < loopEnd; i++)
                            {
                                secondIndex = nextIndex;
                                *(pIndex++) = arrayLen;
                                *(pIndex++) = secondIndex;
                                *(pIndex++) = firstIndex;
                                if ((i & 1) != 0)
                                {
                                    firstIndex = arrayLen--;
                                }
                                else
                                {
                                    firstIndex = secondIndex;
                                    nextIndex = secondIndex + 1;
                                }
                            }
                        }
                    }
            }
            return indices;
        }

        public bool IsHorizon
        {
            get { return ((Flags & Flag.Horizon) != 0); }
        }

        public bool IsCeiling
        {
            get { return ((Flags & Flag.Ceiling) != 0); }
        }

        public bool IsTransparent
        {
            get { return ((FaceFlags & FaceFlag.Transparent) != 0); }
        }

        /// <summary>
        /// Takes the larger of the enabled sector and surface extra light, then adds 1 each for
        /// ceiling or horizon, FullyLit mode and irMode; e.g. 0.3 and 0.5 with a FullyLit ceiling
        /// gives 2.5.
        /// </summary>
        public double GetBaseLight(bool geoLightExtraSector, bool geoLightExtraSurface, bool irMode)
        {
            double surfaceLight = 0;
            if (geoLightExtraSector) surfaceLight = Math.Max(surfaceLight, Sector.ExtraLight);
            if (geoLightExtraSurface) surfaceLight = Math.Max(surfaceLight, ExtraLight);
            // rules involving +1
            if (IsCeiling || IsHorizon) ++surfaceLight;
            // fullBrite modes
            if (LightMode == LightModeType.FullyLit) ++surfaceLight;
            // ir flicker lights
            if (irMode) ++surfaceLight;
            return surfaceLight;
        }

        // May recreate vbo based on GeoMode and texture reused shit and IndensitiesDirty.
        public bool VBOShit(VBOHelper vbo, bool runtime, bool geoLightVertex, bool geoLightVertexColored)
        {
            // Without a texture nothing is written and the cached state is left as it was.
            var tex = this.Texture;
            if (tex == null) return false;

            // Triangles share no vertices, so a pentagon needs (5 - 2) * 3 = 9.
            int numVert = (Vertices.Length - 2) * 3;
            int[] indices = GetTriangulationIndices(Vertices.Length);
            bool textured = GeoMode == GeoModeType.Textured;
            bool transparent = IsTransparent;
            // did anything change?
            if (pregeoNumVerts == numVert
                && pregeoTextured == textured
                && pregeoTransparent == transparent
                && pregeoTexWidth == tex.origWidth
                && pregeoTexHeight == tex.origHeight
                && !IntensitiesDirty
                && pregeoVertexLight == geoLightVertex
                && pregeoVertexColored == geoLightVertexColored
                && pregeoUVOffset == UVOffset) return false;
            // The new inputs are recorded before writing, so a repeat call with the same inputs
            // returns false.
            ++GeometryRebuilds;
            pregeoNumVerts = numVert;
            pregeoTextured = textured;
            pregeoTransparent = transparent;
            pregeoTexWidth = tex.origWidth;
            pregeoTexHeight = tex.origHeight;
            pregeoUVOffset = UVOffset;
            pregeoVertexLight = geoLightVertex;
            pregeoVertexColored = geoLightVertexColored;
            IntensitiesDirty = false;
            // index buffer setup
            if (vboStartVert == -1)
            {
                vboStartVert = vbo.CurrentIndex;
            }
            vboNumVert = numVert;
            var colors = GetVertexColors(geoLightVertex, geoLightVertexColored);

            // texture scale
            Vec2 divby;
            // IJIF texture coordinates are used as they are; other game types divide by the
            // original size capped at 256, so a 512x128 texture divides by (256, 128).
            if (JK.GameType == GameType.IJIF)
            {
                divby = new Vec2(1, 1);
            }
            else
            {
                // this is retarded; IJIFs are a pain to convert again.
                divby = new Vec2(Math.Min(tex.origWidth, 256), Math.Min(tex.origHeight, 256));
            }
            // texture offset
            var uvOffset = UVOffset;

            // standard TBN space
            var ttan = Vec3.Zero;
            var tbitan = Vec3.Zero;

            // Uses consecutive vertex triples, not the triangulation order, and stops at the first
            // triple whose UV determinant cva is nonzero. Missing texture vertices use unit axes,
            // giving cva = 1. The whole surface gets one tangent and bitangent.
            for (int i = 0; i < this.Vertices.Length - 2; i++)
            {
                var e1 = jkl.Vertices[Vertices[i + 1].VertexId] - jkl.Vertices[Vertices[i + 0].VertexId];
                var e2 = jkl.Vertices[Vertices[i + 2].VertexId] - jkl.Vertices[Vertices[i + 0].VertexId];

                Vec2 d1, d2;
                if (Vertices[i + 0].TexVertexId == -1 || Vertices[i + 1].TexVertexId == -1 || Vertices[i + 2].TexVertexId == -1)
                {
                    d1 = Vec2.PosX;
                    d2 = Vec2.PosY;
                }
                else
                {
                    d1 = (jkl.TextureVertices[Vertices[i + 1].TexVertexId] - jkl.TextureVertices[Vertices[i + 0].TexVertexId]).DivComps(divby) + uvOffset;
                    d2 = (jkl.TextureVertices[Vertices[i + 2].TexVertexId] - jkl.TextureVertices[Vertices[i + 0].TexVertexId]).DivComps(divby) + uvOffset;
                }
                var cva = d1.x * d2.y - d2.x * d1.y;
                if (cva != 0.0)
                {
                    var nrm = 1.0 / cva;
                    ttan.x = nrm * (d2.y * e1.x - d1.y * e2.x);
                    ttan.y = nrm * (d2.y * e1.y - d1.y * e2.y);
                    ttan.z = nrm * (d2.y * e1.z - d1.y * e2.z);
                    ttan = ttan.Unit;
                    tbitan.x = nrm * (-d2.x * e1.x + d1.x * e2.x);
                    tbitan.y = nrm * (-d2.x * e1.y + d1.x * e2.y);
                    tbitan.z = nrm * (-d2.x * e1.z + d1.x * e2.z);
                    tbitan = tbitan.Unit;
                    break; // yep.
                }
            }
            // sanity check
            if (ttan.Magnitude == 0.0 || tbitan.Magnitude == 0.0)
            {
                // huh! will this even work?
                ttan = Vec3.PosX;
                // Reached when no triple produced a nonzero tangent and bitangent, leaving them at
                // zero.
                tbitan = Vec3.PosY;
            }
            // standard TBN space done

            // initialize our verts
            int numIndices = 0;
            // Each triangle corner is written to its own consecutive slot starting at
            // vboStartVert, with its color taken by polygon vertex index.
            for (int x = 0; x < numVert / 3; x++)
            {
                for (int y = 0; y < 3; y++)
                {
                    // we don't share vertices explicitly, because we can't.
                    // we can't, because we need per-vertex normals.
                    int vpbase = indices[x * 3 + y];
                    var v = Vertices[vpbase];
                    Vec4 tv;
                    // The coordinate is (texture vertex + UVOffset) divided by divby; untextured
                    // surfaces and missing texture vertices get (0, 0).
                    if (textured && v.TexVertexId != -1)
                    {
                        Vec2 tc = jkl.TextureVertices[v.TexVertexId] + UVOffset;
                        tc = tc.DivComps(divby);
                        tv.x = (float)tc.x;
                        tv.y = (float)tc.y;
                        tv.z = 0.0;
                        tv.w = 1.0;
                    }
                    else
                    {
                        tv.x = 0.0;
                        tv.y = 0.0;
                        tv.z = 0.0;
                        tv.w = 1.0;
                    }
                    var whatthefuck = colors[vpbase];
                    // Transparent faces get alpha 0.5 except in IJIF, where alpha stays 1.
                    whatthefuck.a = transparent && JK.GameType != GameType.IJIF ? 0.5f : 1.0f;
                    vbo.WriteVert(vboStartVert + numIndices, jkl.Vertices[v.VertexId], Normal, tv, whatthefuck, ttan, tbitan);
                    ++numIndices;
                }
            }

            // r07: well, crap, need it
            if (runtime)
            {
                // Only runtime calls push this surface's range with UpdateSelfBuffer.
                vbo.UpdateSelfBuffer(vboStartVert, vboNumVert);
            }

            // True means the vertex range was rewritten.
            return true;
        }

        /// <summary>
        /// Writes four ints in a fixed order that SerializeFrom reads back in the same order; the
        /// two must change together.
        /// </summary>
        public void SerializeTo(ZipUtil zip)
        {
            zip.WriteInt((int)GeoMode);
            zip.WriteInt((int)Flags);
            zip.WriteInt((int)FaceFlags);
            zip.WriteInt(Cel);
        }
        public void SerializeFrom(ZipUtil zip)
        {
            GeoMode = (GeoModeType)zip.ReadInt();
            Flags = (Flag)zip.ReadInt();
            FaceFlags = (FaceFlag)zip.ReadInt();
            // Going through the Cel property clears the cached texture if the cel changed.
            Cel = zip.ReadInt();
        }
        /// <summary>
        /// Linear search of the level's surface list on each call; -1 if this surface is not in it.
        /// </summary>
        public int ID { get { return Game.Level.Surfaces.IndexOf(this); } }

        public override string ToString()
        {
            return "Surface:" + ID + " geo:" + GeoMode + " flags:" + Flags;
        }

        public CollisionSurface CollisionSurface
        {
            get
            {
                // Built on first access with Game.Level and reused afterwards.
                if (_CollisionSurface == null) _CollisionSurface = new CollisionSurface(Game.Level, this);
                return _CollisionSurface;
            }
        }

        /// <summary>
        /// Does nothing while a recording plays. The material name comes from the jkl argument, not
        /// Game.Level as in MaterialName.
        /// </summary>
        public void Process(Renderer r, JKL jkl, double dt)
        {
            if (Game.IsPlayingRecording) return;

            string matName;
            if (TextureId < 0 || TextureId >= jkl.MaterialNames.Count)
                matName = string.Empty;
            else
                matName = jkl.MaterialNames[TextureId];

            if (!string.IsNullOrEmpty(matName) && AnimFPS > 0)
            {
                // AnimTime advances even if the material fails to load, so the cel jumps ahead
                // once it does.
                AnimTime += dt;
                Material mat = Resource.GetMaterial(matName);
                if (mat != null)
                {
                    // E.g. AnimTime 0.26 at 10 fps gives round(2.6) = 3; with 4 cels and no
                    // looping, 3 reaches the last cel and finishes, while looping maps 5 to 5 % 4
                    // = 1.
                    Cel = (int)Math.Round(AnimTime * AnimFPS);
                    bool finished = false;
                    if ((AnimFlags & AnimFlag.Looping) == 0)
                    {
                        if (Cel >= mat.NumCels - 1)
                        {
                            Cel = mat.NumCels - 1;
                            finished = true;
                        }
                    }
                    else
                    {
                        Cel %= mat.NumCels;
                    }
                    // The skip flags only raise the minimum cel to 1 or 2, keeping the first
                    // frames out of the animation.
                    if ((AnimFlags & AnimFlag.SkipOneFrame) != 0) Cel = Math.Max(Cel, 1);
                    if ((AnimFlags & AnimFlag.SkipTwoFrames) != 0) Cel = Math.Max(Cel, 2);
                    // Clearing AnimFPS stops later calls from re-entering the animation block.
                    if (finished)
                    {
                        AnimTime = 0;
                        AnimFPS = 0;
                        AnimFlags = 0;
                    }
                }
            }

            // Scrolling runs on every call, whether or not an animation plays.
            UVOffset += UVScroll * dt;

            for (int i = 0; i < Scorches.Count; i++)
            {
                Scorches[i].time -= dt;
                if (Scorches[i].time <= 0)
                {
                    Scorches.RemoveAt(i);
                    // Steps back after RemoveAt so the element shifted into slot i is not skipped.
                    i--;
                }
            }
        }

        /// <summary>
        /// Each scorch with a polygon adds an unshadowed light 0.05 units off the polygon centroid
        /// along its plane normal, with strength 0.16 times HeatAmount.
        /// </summary>
        public void AccumulateSpecialLights(List<WorldRenderer.LightInstance> lights)
        {
            foreach (var scorch in Scorches)
            {
                if (scorch.poly == null) continue;
                Vec3 pos = scorch.poly.Centroid + scorch.poly.Plane.Value.n * 0.05;
                var light = new WorldRenderer.LightInstance();
                lights.Add(light);
                light.Position = pos;
                light.Color = scorch.ScorchColor;
                light.Value = 0.16 * scorch.HeatAmount;
                light.CastShadows = false;
            }
        }

        public int TextureId
        {
            get { return _TextureId; }
            // Clears the cached texture only on a real change.
            set
            {
                if (_TextureId == value) return;
                _TextureId = value;
                _Texture = null;
            }
        }

        public string MaterialName
        {
            get
            {
                // Null for -1 or any out-of-range index.
                if (TextureId < 0 || TextureId >= Game.Level.MaterialNames.Count) return null;
                return Game.Level.MaterialNames[TextureId];
            }
        }

        /// <summary>
        /// Always returns the level's first colormap, or empty if there is none; the sector's
        /// colormap is only compared to it for the one-time warning.
        /// </summary>
        public string ColormapName
        {
            get
            {
                if (Game.Level.ColormapNames.Count == 0) return string.Empty;
                if (!Game.Level.ColormapNames[0].Equals(Sector.ColormapName) && !warnedmismatch)
                {
                    Log.Warning("Master colormap and sector colormap mismatch.. using level master?");
                    warnedmismatch = true;
                }
                return Game.Level.ColormapNames[0];
            }
        }

        /// <summary>
        /// Drops the cache when the entry is no longer Valid or when the material's final cel for
        /// Cel differs from the cached cel. A fresh fetch passes true unless the surface is horizon
        /// or ceiling. The as cast yields null for any non-MAT entry.
        /// </summary>
        public Renderer.TextureEntry Texture
        {
            get
            {
                if (_Texture != null && !_Texture.Valid) _Texture = null;
                if (TextureId == -1) return null;
                if (_Texture != null)
                {
                    int finalCel = _Texture.Material != null ? _Texture.Material.GetFinalCel(Cel) : Cel;
                    if (finalCel != _Texture.Cel) _Texture = null;
                }
                if (_Texture == null)
                {
                    _Texture = Game.Renderer.GetTexture(MaterialName, ColormapName, Cel, false, (Flags & (Flag.Horizon | Flag.Ceiling)) == 0) as Renderer.MATTextureEntry;
                }
                return _Texture;
            }
        }

        public class Scorch
        {
            public Vec3 pt;
            public Poly3 poly;
            public Color4 ScorchColor;
            public Color4 StaticLightColor;
            public double time;

            /// <summary>
            /// Elapsed time is counted from 16: full heat for the first 2.84 seconds, then a linear
            /// fade over 4 seconds. At time 11.16 the elapsed 4.84 minus 2.84 gives 0.5, and time
            /// 9.16 or less gives 0.
            /// </summary>
            public double HeatAmount
            {
                get
                {
                    double elapsed = 16.0 - time;
                    elapsed = Math.Max(0.0, elapsed - 2.84);
                    return MathLib.Clamp((4.0 - elapsed) / 4.0, 0.0, 1.0);
                }
            }
        }

        /// <summary>
        /// Light serves uncolored vertex lighting; R, G and B serve colored vertex lighting in
        /// GetVertexColors.
        /// </summary>
        public class VertexIntensity
        {
            public double Light;
            public double R, G, B;
        }


        /// <summary>
        /// Read by Process: Looping wraps the cel, and the skip flags raise its minimum.
        /// </summary>
        [Flags]
        public enum AnimFlag
        {
            Looping = 0x01,
            SkipOneFrame = 0x02,
            SkipTwoFrames = 0x04
        }

        // Face property bitfield
        [Flags]
        public enum FaceFlag : uint
        {
            TwoSided = 0x01,
            Transparent = 0x02,
            Unknown = 0x04
        }

        // flags, but not a flags type... CRAP RAGE CONTAIN
        public enum GeoModeType
        {
            /// <summary>
            /// VBOShit reads only Textured, to decide whether to emit texture coordinates; None and
            /// NoGeometry are aliases of 0.
            /// </summary>
            NotRendered = 0,
            Vertices,
            Wireframe,
            SolidColor,
            Textured,
            Dunno,
            None = NotRendered,
            NoGeometry = NotRendered
        }

        public enum LightModeType
        {
            FullyLit = 0,
            NotLit,
            Diffuse,
            Gouraud,
            Dunno1,
            Dunno2,
            Dunno3
        }

        public enum TextureModeType
        {
            Affine = 0,
            Perspective = 1,
            Dunno1 = 2,
            Dunno2 = 3,
            Dunno3 = 4
        }

        public struct Vertex
        {
            /// <summary>
            /// Index into jkl.Vertices.
            /// </summary>
            public int VertexId;
            /// <summary>
            /// Index into jkl.TextureVertices; -1 means the corner has no texture coordinate.
            /// </summary>
            public int TexVertexId;
        }

        // The Dark Forces flags that affect geometry and gameplay are bitfield-ized here.
        // the geometry is from jk
        // the other two seem applicable to df, jk, and mots (???)
        [Flags]
        public enum Flag : uint
        {
            Floor = 0x00000001, // walkable floor (uses checkFloorAngle)
            CogLinked = 0x00000002, // has adjoin cog id
            Impassible = 0x00000004, // thou shall not pass
            NotWalkableByAI = 0x00000008, // pretend NULL points to, for ai pathfinding
            /// <summary>
            /// SlideWall reads the three scale flags in the order double, half, eighth.
            /// </summary>
            DoubleTextureScale = 0x00000010,
            HalfTextureScale = 0x00000020,
            EighthTextureScale = 0x00000040,
            NoFallDamage = 0x00000080,
            Unknown0 = 0x00000100,
            Horizon = 0x00000200,
            Ceiling = 0x00000400,
            Scrolling = 0x00000800,
            Icy = 0x00001000,
            VeryIcy = 0x00002000, // increase ice slippy
            Magsealed = 0x00004000, // no markings, feet slide, eternal hold, ceiling wall run
            Unknown1 = 0x00008000,
            Metal = 0x00010000, // surface
            DeepWater = 0x00020000,
            ShallowWater = 0x00040000,
            Dirt = 0x00080000,
            VeryDeepWater = 0x00100000,
            Flipped = 0x80000000
        }
    }
}
