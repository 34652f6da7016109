/*
 * Parses a 3DS chunk stream into editor objects, materials, keyframer hierarchy entries and a
 * frame range, then converts the result into a JKModel. LoadChunk walks the chunk tree
 * recursively. The CurLoad fields hold the currently open parent chunk, and leaf chunks write into
 * them, so a leaf chunk only lands correctly when it follows its parent in the stream.
 * GenerateJKModel works in steps. It finds an image for each textured material next to the source
 * file, writes a .mat for it under the dump directory, and tags every face with its .mat name. It
 * then builds one JK mesh per trimesh, scaling positions by the given factor and texture
 * coordinates by the material's pixel size.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Valvilio.NED;

namespace Valvilio
{
    /// <summary>
    /// Holds everything read from one 3DS stream. The parsing constructor fills these fields once,
    /// and GenerateJKModel only reads them, apart from writing Face.JKMatName.
    /// </summary>
    public class Autodesk3DS
    {
        /// <summary>
        /// A named object from an OBJECT chunk. It owns every TRIMESH chunk found inside that
        /// object.
        /// </summary>
        public class EditorObject
        {
            public string Name;
            public List<TriMesh> TriMeshes = new List<TriMesh>();

            /// <summary>
            /// Sums vertex and face counts over all meshes. Two meshes with 4 and 8 vertices report
            /// 12 verts.
            /// </summary>
            public override string ToString()
            {
                int count_verts = 0;
                int count_tris = 0;
                foreach (var m in TriMeshes)
                {
                    count_verts += m.Vertices.Count;
                    count_tris += m.Faces.Count;
                }
                return string.Format("{0}: {1} meshes; {2} total triangles ({3} verts)", Name, TriMeshes.Count, count_tris, count_verts);
            }
        }

        /// <summary>
        /// GenerateJKModel reads TexVertices by the same index as Vertices, so coordinate i belongs
        /// to vertex i.
        /// </summary>
        public class TriMesh
        {
            public List<Vec3> Vertices = new List<Vec3>();
            public List<Vec2> TexVertices = new List<Vec2>();
            public List<Face> Faces = new List<Face>();
            public List<FaceMaterialList> Materials = new List<FaceMaterialList>();
        }

        /// <summary>
        /// VertIndices index into the owning TriMesh.Vertices. JKMatName stays empty until
        /// GenerateJKModel matches the face to a converted material.
        /// </summary>
        public class Face
        {
            public int[] VertIndices = new int[3];
            public ushort UserData;
            public string JKMatName = String.Empty;
        }

        /// <summary>
        /// FaceIndices index into the owning TriMesh.Faces, not into vertices.
        /// </summary>
        public class FaceMaterialList
        {
            public string Name;
            public int[] FaceIndices;
        }

        /// <summary>
        /// Parent is -1 unless an OBJHIERARCHY chunk sets it. The stored value is read as a signed
        /// short, so a raw 0xFFFF also yields -1.
        /// </summary>
        public class KeyframerObject
        {
            public string Name;
            public int Parent = -1;
        }

        public class Material
        {
            public string Name = "UNNAMED MATERIAL";
            public MaterialType Type;
            public ColorPair Ambient;
            public ColorPair Diffuse;
            public ColorPair Specular;
            public string TextureFilename;
        }

        /// <summary>
        /// Filled by two color subchunks: chunk 0x0011 sets a and chunk 0x0012 sets b. Either can
        /// stay null if its chunk is absent.
        /// </summary>
        public class ColorPair
        {
            public Color4? a;
            public Color4? b;
        }

        /// <summary>
        /// Cast straight from a short in chunk 0xA100, so a stored value above 4 becomes an unnamed
        /// enum value rather than failing.
        /// </summary>
        public enum MaterialType
        {
            Unknown = 0, Flat, Gouraud, Phong, Metal
        }

        /// <summary>
        /// Only IDs named in LoadChunk's switches get any handling. Every other chunk, including
        /// unlisted IDs, is skipped by its size.
        /// </summary>
        private enum ChunkID : ushort
        {

            // Main Node
            MAIN = 0x4D4D,
            VERSION = 0x0002,

            // Editor Node
            EDITOR = 0x3D3D,

            OBJECT = 0x4000,
            TRIMESH = 0x4100,
            VERTLIST = 0x4110,
            FACES = 0x4120,
            FACEMATERIAL = 0x4130,
            SMOOTHGROUP = 0x4150,
            MAPCOORDS = 0x4140,
            LOCALCOORDS = 0x4160,
            LIGHT = 0x4600,  // info for light
            SPOTLIGHT = 0x4610,
            CAMERA = 0x4700,

            MATERIALBLOCK = 0xAFFF,
            MATERIALNAME = 0xA000,
            AMBIENTCOLOR = 0xA010,
            DIFFUSECOLOR = 0xA020,
            SPECULARCOLOR = 0xA030,
            MATINFO = 0xA087,
            TEXMAP1 = 0xA200,
            BUMPMAP = 0xA230,
            REFLECTIONMAP = 0xA220,
            MAPFILENAME = 0xA300,   // ASCIIZ
            MAPPARAMS = 0xA351,

            // Keyframer Node
            KEYFRAMER = 0xB000,
            KFOBJECTDESC = 0xB002,
            SPOTLIGHTINFOBLOCK = 0xB007,
            FRAMESINFO = 0xB008,

            /* subchunks of KFOBJECTDESC */
            OBJHIERARCHY = 0xB010,
            OBJECTPIVOT = 0xB013,
            POSITIONTRACK = 0xB020,
            ROTATIONTRACK = 0xB021,
            SCALETRACK = 0xB022,
            HIERARCHYPOS = 0xB030
        }

        /// <summary>
        /// Holds the IDs of the chunks currently being parsed, with the outermost at the bottom. It
        /// is pushed and popped once per LoadChunk call.
        /// </summary>
        private Stack<ChunkID> ChunkIDStack = new Stack<ChunkID>();

        /// <summary>
        /// Each of these points at the most recently opened parent chunk of its kind and is reset
        /// to null when that chunk ends. A child chunk read outside its parent therefore finds
        /// null.
        /// </summary>
        private EditorObject CurLoadObject;
        private TriMesh CurLoadTrimesh;
        private Material CurLoadMaterial;
        private ColorPair CurLoadColorPair;
        private KeyframerObject CurLoadKeyframerObject;
        /// <summary>
        /// MAPFILENAME also appears under BUMPMAP and REFLECTIONMAP. This flag is true only inside
        /// TEXMAP1, so only the diffuse texture name is kept.
        /// </summary>
        private bool LoadingTexMap1;

        public List<EditorObject> EditorObjects = new List<EditorObject>();
        public List<Material> Materials = new List<Material>();
        public List<KeyframerObject> KeyframerObjects = new List<KeyframerObject>();
        public int StartFrame, EndFrame;
        /// <summary>
        /// Used in log messages and as the directory in which textures are searched.
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// Reads one chunk at the current position: a 2-byte ID and a 4-byte size that counts the
        /// header too. It handles the payload, recurses into subchunks for container IDs, and
        /// finally seeks to the chunk's end, whatever was actually consumed.
        /// </summary>
        private void LoadChunk(ZipUtil zip)
        {
            int ChunkStart = zip.Position;
            var ChunkID = (ChunkID)zip.ReadShort();
            var ChunkSize = (uint)zip.ReadUInt();
            // ChunkStart now holds the end offset. A chunk at position 100 with size 0x20 ends at
            // 132.
            ChunkStart += (int)ChunkSize;

            ChunkIDStack.Push(ChunkID);

            // Container chunks are followed by subchunks, after any fixed payload read below, such
            // as OBJECT's name or LIGHT's position. FACES counts as a container because material
            // and smoothing chunks follow its face data.
            bool load_subchunks = false;
            switch (ChunkID)
            {
                case ChunkID.EDITOR:
                case ChunkID.OBJECT:
                case ChunkID.TRIMESH:
                case ChunkID.FACES:
                case ChunkID.LIGHT:
                case ChunkID.MAIN:
                case ChunkID.AMBIENTCOLOR:
                case ChunkID.DIFFUSECOLOR:
                case ChunkID.SPECULARCOLOR:
                case ChunkID.TEXMAP1:
                case ChunkID.REFLECTIONMAP:
                case ChunkID.BUMPMAP:
                case ChunkID.MATERIALBLOCK:
                case ChunkID.KEYFRAMER:
                case ChunkID.KFOBJECTDESC:
                case ChunkID.FRAMESINFO:
                    load_subchunks = true;
                    break;
            }

            // The payload switch runs before any subchunks, so the parent object a child writes
            // into already exists.
            switch (ChunkID)
            {
                case ChunkID.MATERIALBLOCK:
                    CurLoadMaterial = new Material();
                    Materials.Add(CurLoadMaterial);
                    break;
                // Overwrites the default "UNNAMED MATERIAL" of the current material.
                case ChunkID.MATERIALNAME:
                    CurLoadMaterial.Name = zip.ReadStringSZ();
                    break;
                // Each color chunk starts a new pair; its 0x0011 and 0x0012 subchunks then fill
                // that pair.
                case ChunkID.AMBIENTCOLOR:
                    CurLoadColorPair = new ColorPair();
                    CurLoadMaterial.Ambient = CurLoadColorPair;
                    break;
                case ChunkID.DIFFUSECOLOR:
                    CurLoadColorPair = new ColorPair();
                    CurLoadMaterial.Diffuse = CurLoadColorPair;
                    break;
                case ChunkID.SPECULARCOLOR:
                    CurLoadColorPair = new ColorPair();
                    CurLoadMaterial.Specular = CurLoadColorPair;
                    break;
                // Three bytes scaled to 0..1 with alpha fixed at 1. A byte of 255 gives 1.0 and
                // 128 gives about 0.502.
                case (ChunkID)0x0011:
                    {
                        Color4 col = new Color4();
                        col.a = 1.0;
                        col.r = zip.ReadByte() / 255.0;
                        col.g = zip.ReadByte() / 255.0;
                        col.b = zip.ReadByte() / 255.0;
                        CurLoadColorPair.a = col;
                        break;
                    }
                case (ChunkID)0x0012:
                    {
                        Color4 col = new Color4();
                        col.a = 1.0;
                        col.r = zip.ReadByte() / 255.0;
                        col.g = zip.ReadByte() / 255.0;
                        col.b = zip.ReadByte() / 255.0;
                        CurLoadColorPair.b = col;
                        break;
                    }
                case (ChunkID)0xA100:
                    CurLoadMaterial.Type = (MaterialType)zip.ReadShort();
                    break;
                // The object's zero-terminated name sits before its subchunks, so it must be read
                // here before recursion starts.
                case ChunkID.OBJECT:
                    CurLoadObject = new EditorObject();
                    EditorObjects.Add(CurLoadObject);
                    CurLoadObject.Name = zip.ReadStringSZ();
                    break;
                case ChunkID.TRIMESH:
                    CurLoadTrimesh = new TriMesh();
                    CurLoadObject.TriMeshes.Add(CurLoadTrimesh);
                    break;
                // A count followed by x, y, z floats. Vertices are appended, so a second VERTLIST
                // in the same mesh extends the list instead of replacing it.
                case ChunkID.VERTLIST:
                    {
                        int verts = zip.ReadShort();
                        for (int i = 0; i < verts; ++i)
                        {
                            Vec3 vec;
                            vec.x = zip.ReadFloat();
                            vec.y = zip.ReadFloat();
                            vec.z = zip.ReadFloat();
                            CurLoadTrimesh.Vertices.Add(vec);
                        }
                        break;
                    }
                // Each face is four shorts: three vertex indices, then a word kept as UserData.
                case ChunkID.FACES:
                    {
                        int faces = zip.ReadShort();
                        for (int i = 0; i < faces; i++)
                        {
                            Face f = new Face();
                            CurLoadTrimesh.Faces.Add(f);
                            f.VertIndices[0] = zip.ReadShort();
                            f.VertIndices[1] = zip.ReadShort();
                            f.VertIndices[2] = zip.ReadShort();
                            f.UserData = (ushort)zip.ReadShort();
                        }
                        break;
                    }
                // A material name, a count, then that many face indices into the current mesh's
                // Faces.
                case ChunkID.FACEMATERIAL:
                    {
                        FaceMaterialList fmlist = new FaceMaterialList();
                        CurLoadTrimesh.Materials.Add(fmlist);
                        fmlist.Name = zip.ReadStringSZ();
                        int entries = zip.ReadShort();
                        fmlist.FaceIndices = new int[entries];
                        for (int i = 0; i < entries; ++i)
                        {
                            fmlist.FaceIndices[i] = zip.ReadShort();
                        }
                        break;
                    }
                case ChunkID.TEXMAP1:
                    LoadingTexMap1 = true;
                    break;
                case ChunkID.MAPFILENAME:
                    if (LoadingTexMap1)
                    {
                        CurLoadMaterial.TextureFilename = zip.ReadStringSZ();
                    }
                    break;
                // One u, v float pair per entry, appended in vertex order.
                case ChunkID.MAPCOORDS:
                    {
                        int vecs = zip.ReadShort();
                        for (int i = 0; i < vecs; ++i)
                        {
                            Vec2 vec;
                            vec.x = zip.ReadFloat();
                            vec.y = zip.ReadFloat();
                            CurLoadTrimesh.TexVertices.Add(vec);
                        }
                        break;
                    }
                case ChunkID.KFOBJECTDESC:
                    CurLoadKeyframerObject = new KeyframerObject();
                    KeyframerObjects.Add(CurLoadKeyframerObject);
                    break;
                // The name is followed by two shorts that are skipped, then the parent index.
                case ChunkID.OBJHIERARCHY:
                    CurLoadKeyframerObject.Name = zip.ReadStringSZ();
                    zip.ReadShort();
                    zip.ReadShort();
                    CurLoadKeyframerObject.Parent = (short)zip.ReadShort();
                    break;
                // FRAMESINFO is also listed as a container, so after these two ints any remaining
                // bytes are read as subchunks.
                case ChunkID.FRAMESINFO:
                    StartFrame = zip.ReadInt();
                    EndFrame = zip.ReadInt();
                    break;

                case ChunkID.MATINFO:
                    break;
                case ChunkID.LIGHT:
                    // The light position precedes its subchunks.
                    zip.ReadFloat();
                    zip.ReadFloat();
                    zip.ReadFloat();
                    break;
            }

            // Each nested call leaves the position at its own end, so this loop steps through
            // siblings until the parent's end offset.
            if (load_subchunks)
            {
                while (zip.Position < ChunkStart)
                {
                    LoadChunk(zip);
                }
            }

            // Clears parent state after the children are read, so a later chunk cannot attach to a
            // closed parent.
            switch (ChunkID)
            {
                case ChunkID.MATERIALBLOCK:
                    CurLoadMaterial = null;
                    break;
                case ChunkID.OBJECT:
                    CurLoadObject = null;
                    break;
                case ChunkID.TRIMESH:
                    CurLoadTrimesh = null;
                    break;
                case ChunkID.KFOBJECTDESC:
                    CurLoadKeyframerObject = null;
                    break;
                case ChunkID.TEXMAP1:
                    LoadingTexMap1 = false;
                    break;
            }

            ChunkIDStack.Pop();
            zip.Position = ChunkStart;
        }

        /// <summary>
        /// Parses the stream as a single top-level chunk. Only the first chunk is read, and
        /// anything after its end is ignored.
        /// </summary>
        public Autodesk3DS(string nm, Stream s)
        {
            Name = nm;
            ZipUtil zip = new ZipUtil_Stream(s);

            LoadChunk(zip);

            zip.Close();
        }

        /// <summary>
        /// A name that includes a directory is read from the file system; a bare name is opened
        /// through OpenGameFile. Either way, the whole file is copied into a MemoryStream.
        /// </summary>
        private static Stream FindStream(string name)
        {
            Stream result = null;
            if (FileOperations.ExtractPath(name).Length > 0)
            {
                using (var file = FileOperations.OpenFileRead(name))
                {
                    result = new MemoryStream(file.Read(file.Length));
                }
            }
            else
            {
                using (var file = FileOperations.OpenGameFile(name))
                {
                    result = new MemoryStream(file.Read(file.Length));
                }
            }
            return result;
        }

        public Autodesk3DS(string nm)
            : this(nm, FindStream(nm))
        {

        }

        /// <summary>
        /// Resolves both paths to absolute form and appends a separator to the root. "C:\a"
        /// therefore matches "C:\a\x.png" but not "C:\ab\x.png". An empty folder means the current
        /// directory, and the comparison ignores case.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            var root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Writes .mat files under dumpdir and returns a model of every mesh that ended up with at
        /// least one face, or null when none did.
        /// </summary>
        public JKModel GenerateJKModel(string dumpdir, double scale)
        {
            // Works on a copy so the default material added here never enters Materials. The
            // default has no TextureFilename, so the texture loop only logs a warning for it.
            var mats = new List<Autodesk3DS.Material>(Materials);
            if (mats.Count == 0)
            {
                var m = new Autodesk3DS.Material();
                m.Name = "DEFAULT";
                m.Type = Autodesk3DS.MaterialType.Gouraud;
                m.Ambient = new Autodesk3DS.ColorPair();
                m.Ambient.a = new Color4(0.5, 0.5, 0.5);
                m.Diffuse = new Autodesk3DS.ColorPair();
                m.Diffuse.a = new Color4(0.5, 0.5, 0.5);
                mats.Add(m);
            }

            // Textures are resolved relative to the directory part of Name. Without a valid one
            // they resolve against the current directory.
            var working_dir = Path.GetDirectoryName(this.Name);
            if (string.IsNullOrEmpty(working_dir) || Directory.Exists(working_dir) == false)
            {
                Log.Warning("3ds import " + this.Name + " doesnt specify a valid root directory;  uncertain where to look for textures at");
                working_dir = string.Empty;
            }

            var mats_with_pic = new Dictionary<Autodesk3DS.Material, Bitmap>();
            foreach (var m in mats)
            {
                if (string.IsNullOrEmpty(m.TextureFilename))
                {
                    Log.Warning("3ds import " + this.Name + " specifies no texture filename for material " + m.Name);
                    continue;
                }

                var fn_beg = string.Empty;
                var fn_end = string.Empty;
                bool found = false;

                fn_beg = m.TextureFilename;

                // A .dds reference is replaced by the first existing file with the same base name
                // and an extension from this list, tried in order. "wall.dds" tries wall.bmp, then
                // wall.png, and so on.
                if (fn_beg.EndsWith(".dds", StringComparison.InvariantCultureIgnoreCase))
                {
                    var exts = new[] { ".bmp", ".png", ".jpg", ".jpeg", ".tiff", ".tif", ".gif" };
                    foreach (var ext in exts)
                    {
                        fn_beg = FileOperations.ChangeFileExt(m.TextureFilename, ext);
                        fn_end = Path.Combine(working_dir, fn_beg);
                        if (IsInsideFolder(working_dir, fn_end) && File.Exists(fn_end))
                        {
                            found = true;
                            break;
                        }
                    }

                    if (found == false)
                    {
                        Log.Error("3ds import " + this.Name + " could not load " + m.TextureFilename + "; dds not supported; could not find a jpg/png/etc of same name");
                        fn_beg = string.Empty;
                        fn_end = string.Empty;
                        continue;
                    }
                }
                else
                {
                    fn_end = Path.Combine(working_dir, fn_beg);
                    if (IsInsideFolder(working_dir, fn_end) && File.Exists(fn_end))
                    {
                        found = true;
                    }
                }

                if (found == false)
                {
                    Log.Error("3ds import " + this.Name + " could not find source texture " + fn_beg + " for material name " + m.Name);
                    continue;
                }

                // A file that exists but fails to decode is logged, and its material is left
                // without a picture.
                Bitmap bmp = null;
                try
                {
                    bmp = (Bitmap)Bitmap.FromFile(fn_end);
                }
                catch (Exception ex)
                {
                    Log.Error("3ds import " + this.Name + " trying to load texture " + fn_end + " encountered exception: " + ex.Message);
                    continue;
                }

                mats_with_pic.Add(m, bmp);
            }

            // The output folder is created only when at least one texture loaded.
            string dir_for_mats = Path.Combine(dumpdir, @"3do\mat");
            if (mats_with_pic.Count > 0)
            {
                Directory.CreateDirectory(dir_for_mats);
            }

            var mats_to_jk_mat = new Dictionary<string, string>();
            foreach (var p in mats_with_pic.Keys)
            {
                var bmp = mats_with_pic[p];

                // The .mat name comes from the material name, not the texture file. The directory
                // and last extension are stripped, so "stone.01" becomes "stone.mat".
                var mat_name = Path.GetFileName(p.Name);
                var p_dot = mat_name.LastIndexOf('.');
                if (p_dot != -1)
                {
                    mat_name = mat_name.Substring(0, p_dot);
                }
                var fn = Path.Combine(dir_for_mats, mat_name + ".mat");
                ResPicker.DOMAGICIMPORTBMPSHIT(new Bitmap[] { bmp }, fn, false);
                // Maps each 3DS material name to the full .mat path. Two materials sharing a name
                // make Add throw.
                mats_to_jk_mat.Add(p.Name, fn);
            }

            var mats_for_jk = new List<string>();
            var texscales = new Dictionary<string, Vec2>();
            // First pass: tags each face with its .mat file name, collects the distinct names in
            // first-seen order, and reads each material's pixel size once.
            foreach (var em in this.EditorObjects)
            {
                foreach (var mesh in em.TriMeshes)
                {
                    for (int i = 0; i < mesh.Faces.Count; ++i)
                    {
                        var f = mesh.Faces[i];
                        // determine whats the materail name;  prepare to do lookup
                        var mat_name = string.Empty;
                        foreach (var m in mesh.Materials)
                        {
                            foreach (var index in m.FaceIndices)
                            {
                                if (index == i)
                                {
                                    mat_name = m.Name;
                                    break;
                                }
                            }
                            if (!string.IsNullOrEmpty(mat_name)) break;
                        }
                        if (!mats_to_jk_mat.ContainsKey(mat_name))
                        {
                            Log.Warning("No jk material for " + mat_name);
                            continue;
                        }
                        var jk_mat_name = mats_to_jk_mat[mat_name];

                        if (string.IsNullOrEmpty(jk_mat_name))
                        {
                            Log.Error("3ds import crapped tryin to hook up mesh material name " + mat_name + " to validly imported JK materials");
                            continue;
                        }
                        f.JKMatName = Path.GetFileName(jk_mat_name);
                        if (mats_for_jk.Contains(f.JKMatName) == false)
                        {
                            mats_for_jk.Add(f.JKMatName);
                        }
                        // Reads back the .mat just written to get its width and height, which
                        // later scale the texture coordinates.
                        if (texscales.ContainsKey(f.JKMatName) == false)
                        {
                            using (Stream s = File.OpenRead(jk_mat_name))
                            {
                                var mat = new Valvilio.Material(f.JKMatName, s, true);
                                var texscale = new Vec2(mat.Width, mat.Height);
                                texscales.Add(f.JKMatName, texscale);
                            }
                        }
                    }
                }
            }

            // Second pass: converts each trimesh into a JK mesh named after its object.
            var meshes = new List<JKModel.Mesh>();
            foreach (var obj in EditorObjects)
            {
                if (obj.TriMeshes == null || obj.TriMeshes.Count == 0) continue;

                foreach (var mesh in obj.TriMeshes)
                {
                    var jk_mesh = new JKModel.Mesh();
                    jk_mesh.name = obj.Name;
                    if (string.IsNullOrEmpty(jk_mesh.name))
                    {
                        jk_mesh.name = string.Format("UNNAMED{0}", meshes.Count);
                    }

                    // All source vertices are added first, and mark records the index AddVertex
                    // returned for each.
                    foreach (var v in mesh.Vertices)
                    {
                        var ovi = (int)jk_mesh.AddVertex(v * scale);
                        jk_mesh.vertices[ovi].mark = ovi;
                    }

                    foreach (var fa in mesh.Faces)
                    {
                        try
                        {
                            var jk_f = new JKModel.Face();

                            // A face with no converted material gets index -1. It is still
                            // emitted, with a warning.
                            int mat_index = mats_for_jk.IndexOf(fa.JKMatName);

                            if (mat_index == -1)
                            {
                                Log.Warning("3ds " + this.Name + " generate jk model " + dumpdir + " has bad mat index " + fa.JKMatName);
                            }

                            jk_f.imat = mat_index;
                            jk_f.ftype = (int)JKModel.Face.FaceType.TEXTURED;
                            jk_f.geo = (int)JKModel.Face.GeometryMode.TEXTURE0;
                            jk_f.light = (int)JKModel.Face.LightingMode.GOURAUD;
                            jk_f.tex = (int)JKModel.Face.TextureMode.PERSPECTIVE;
                            jk_f.extra_l = 0.0;

                            for (int i = 0; i < 3; ++i)
                            {
                                var fv = fa.VertIndices[i];

                                // Looks up the corner's vertex again through AddVertex and uses
                                // its mark to select the vertex handed to the face.
                                var nvi = (int)jk_mesh.AddVertex(mesh.Vertices[fv] * scale);
                                var nv = jk_mesh.vertices[nvi];

                                Vec2 tex_scale;
                                if (texscales.ContainsKey(fa.JKMatName))
                                {
                                    tex_scale = texscales[fa.JKMatName];
                                }
                                else
                                {
                                    tex_scale = Vec2.One;
                                }

                                int jk_v_index = jk_f.AddVertex(jk_mesh.vertices[nv.mark]);
                                // Texture coordinates share the vertex index. A vertex without one
                                // gets (0, 0). Otherwise the coordinate is multiplied
                                // component-wise by the material size, so (0.5, 0.25) on a 64×128
                                // material becomes (32, 32).
                                if (fv < mesh.TexVertices.Count)
                                {
                                    jk_f.texvertices[jk_v_index].v = mesh.TexVertices[fv].MultComps(tex_scale);
                                }
                                else
                                {
                                    jk_f.texvertices[jk_v_index].v = Vec2.Zero;
                                }
                            }
                            jk_mesh.faces.Add(jk_f);
                        }
                        catch
                        {
                            Log.Warning("3ds file has shitty triangle");
                            continue;
                        }
                    }

                    // A mesh whose faces were all dropped is left out of the model.
                    if (jk_mesh.faces.Count > 0)
                    {
                        meshes.Add(jk_mesh);
                    }
                }
            }

            if (meshes.Count == 0)
            {
                return null;
            }

            var jkmodel = new JKModel();
            jkmodel.meshes.AddRange(meshes);
            jkmodel.mats.AddRange(mats_for_jk);
            return jkmodel;
        }
    }
}
