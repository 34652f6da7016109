/*
 * Locates and caches game resources by file name, drawing on loose files in a list of search
 * folders, GOB archives, in-memory registered payloads and a built-in assets archive. GetFile is
 * the central lookup. Each Get* method reduces a name to its lowercase file name, calls GetFile
 * once, builds the object from the stream and stores it, or null on failure, in a case-insensitive
 * dictionary for that type. Precache lists record names per type in a non-static and a static
 * half, and an entry's index forms its compact ID. Precache walks these lists to load everything
 * up front behind a progress window. All state is static and shared, and Cleanup empties the
 * caches and precache lists and can also unload GOBs and folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace Valvilio
{
    static public class Resource
    {
        /// <summary>
        /// Search order for loose files: LocateDiskFile and _AddGOB scan these in insertion order,
        /// so an earlier folder wins. AddDirectory keeps entries unique, ignoring case.
        /// </summary>
        static public List<string> Directories = new List<string>();
        /// <summary>
        /// Loaded archives in load order. GetFile scans from the end, so a GOB added later
        /// overrides a file of the same name in an earlier one. Cleanup disposes and removes them.
        /// </summary>
        static public List<GOB> GOBs = new List<GOB>();

        /// <summary>
        /// Set by AddEpisodeDirectory even when that folder does not exist and so is never added to
        /// Directories.
        /// </summary>
        static public string EpisodeDir = string.Empty;

        /// <summary>
        /// Keys ignore case. GetFile uses these only for .wav names and only after disk files and
        /// GOBs, so a real file of the same name wins.
        /// </summary>
        static public Dictionary<string, RegisteredSoundBuffer> RegisteredSoundBuffers = new Dictionary<string, RegisteredSoundBuffer>(StringComparer.InvariantCultureIgnoreCase);
        /// <summary>
        /// Used by GetAnimation only when no file of that name is found by GetFile.
        /// </summary>
        static public Dictionary<string, RegisteredAnimation> RegisteredAnimations = new Dictionary<string, RegisteredAnimation>(StringComparer.InvariantCultureIgnoreCase);
        /// <summary>
        /// Used by GetMaterial only when GetFile finds nothing. The first registration for a name
        /// is kept.
        /// </summary>
        static public Dictionary<string, RegisteredMaterial> RegisteredMemoryMaterials = new Dictionary<string, RegisteredMaterial>(StringComparer.InvariantCultureIgnoreCase);

        #region Flavors and PrecacheTypes
        /// <summary>
        /// Pairs an in-memory payload with the fromStatic flag given at registration. The three
        /// Registered* classes differ only in the payload type.
        /// </summary>
        public class RegisteredSoundBuffer
        {
            public readonly bool fromStatic;
            public readonly byte[] filebuffer;

            public RegisteredSoundBuffer(bool _fromStatic, byte[] _filebuffer)
            {
                fromStatic = _fromStatic;
                filebuffer = _filebuffer;
            }
        }
        public class RegisteredAnimation
        {
            public readonly bool fromStatic;
            public readonly Animation anim;

            public RegisteredAnimation(bool _fromStatic, Animation _anim)
            {
                fromStatic = _fromStatic;
                anim = _anim;
            }
        }
        public class RegisteredMaterial
        {
            public readonly bool fromStatic;
            public readonly Material mat;

            public RegisteredMaterial(bool _fromStatic, Material _mat)
            {
                fromStatic = _fromStatic;
                mat = _mat;
            }
        }

        /// <summary>
        /// One named resource in a precache list. RegisterPrecacheEntry sets ID to the entry's
        /// index in its list, with bit 0x8000 set for the static list.
        /// </summary>
        public class PrecacheEntry
        {
            public PrecacheType Type;
            public int ID;
            public string Name;
            public override string ToString() { return string.Format("{0}  {1}   {2}", Type, ID, Name); }
        }

        /// <summary>
        /// These exist only while Precache runs. ProgressStart and ProgressTick use them without a
        /// null check, so both must be set before either is called.
        /// </summary>
        static public Form ProgressForm = null;
        static public ProgressBar ProgressBar = null;
        /// <summary>
        /// Expected and completed tick counts. ProgressTick turns their ratio into a whole percent.
        /// </summary>
        static public int progresstotal = 0;
        static public int progresscur = 0;

        /// <summary>
        /// Built on first use by PrecacheLists and reset to null by Cleanup, which discards every
        /// entry and every assigned ID.
        /// </summary>
        static private List<PrecacheEntry>[][] _PrecacheLists = null;

        /// <summary>
        /// Values index the first dimension of the precache lists. NumTypes is the count of types,
        /// not a real type.
        /// </summary>
        public enum PrecacheType
        {
            Material = 0,
            Sound = 1,
            AIClass = 2,
            Model = 3,
            Sprite = 4,
            KeyFrame = 5,
            AnimClass = 6,
            Template = 7,
            SoundClass = 8,
            Cog = 9,
            NumTypes = 10,
        };
        #endregion

        #region Public Functions

        /// <summary>
        /// Collects every file that matches fileFilter in resourceSubDir under each search folder,
        /// in Directories order. Subfolders that are missing are skipped, and a name present in two
        /// folders appears twice. For example, with Directories a and b, subfolder mat, and both
        /// holding x.mat, the result lists a's x.mat and then b's.
        /// </summary>
        static public string[] AccumulateSubDirectoryFinalPaths(string resourceSubDir, string fileFilter = "*.*")
        {
            var AccumulatedPaths = new List<string>();

            foreach (var primaryDir in Directories)
            {
                var secondaryDir = Path.Combine(primaryDir, resourceSubDir);
                if (Directory.Exists(secondaryDir))
                {
                    AccumulatedPaths.AddRange(Directory.GetFiles(secondaryDir, fileFilter));
                }
            }

            return AccumulatedPaths.ToArray();
        }

        /// <summary>
        /// EpisodeDir is set first and in every case, so it can name a folder that AddDirectory
        /// then skips as missing.
        /// </summary>
        static public void AddEpisodeDirectory(string dir)
        {
            Resource.EpisodeDir = dir;
            AddDirectory(dir);
        }

        static public void AddDirectory(string dir, bool warnIfNotExist = true)
        {
            // Directories keep their case (file systems may be case-sensitive); the check below
            // removes duplicates that differ only by case. '\' in names such as "misc\cmp" becomes
            // the platform's separator. Folders that do not exist are skipped without a message.
            dir = dir.Replace('\\', Path.DirectorySeparatorChar);
            if (!Directory.Exists(dir)) return;

            if (!Directories.Exists(d => d.Equals(dir, StringComparison.InvariantCultureIgnoreCase))) Directories.Add(dir);
        }

        /// <summary>
        /// Returns the new GOB, or null when the file is missing, empty or unreadable. A found file
        /// is appended to GOBs even when a GOB for the same path is already loaded; GetGOB is the
        /// variant that reuses one.
        /// </summary>
        static public GOB AddGOB(string gobpath, bool level, string reason, bool warnIfNotExist = true)
        {
            return _AddGOB(gobpath, level, warnIfNotExist);
        }
        /// <summary>
        /// Relative names are searched in Directories, then the executable's folder, then the
        /// current folder. The first folder holding exactly one match is used and the search stops
        /// there. A folder with no match, or with several matches for a wildcard pattern, is passed
        /// over. The GOB constructor receives the negation of level.
        /// </summary>
        static private GOB _AddGOB(string gobpath, bool level, bool warnIfNotExist)
        {
            // An absolute path is opened directly; it must not reach Directory.GetFiles below as a
            // pattern.
            if (IsAbsolutePath(gobpath))
            {
                // Missing and zero-length files are both rejected before a GOB is built.
                if (!File.Exists(gobpath) || new FileInfo(gobpath).Length <= 0)
                {
                    Log.Error("So like " + gobpath + " is crap");
                    return null;
                }
                var gob = new GOB(!level, gobpath);
                GOBs.Add(gob);
                return gob;
            }

            var paths = new List<string>(Directories);
            paths.Add(Program.ExecutableDirectory);
            paths.Add(Directory.GetCurrentDirectory());
            foreach (var path in paths)
            {
                var files = Directory.GetFiles(path, gobpath);
                // Patterns match case-sensitively on some file systems; a plain name is then
                // matched ignoring case.
                if (files.Length == 0 && gobpath.IndexOfAny(new char[] { '*', '?' }) == -1)
                    files = Array.FindAll(Directory.GetFiles(path), f => Path.GetFileName(f).Equals(gobpath, StringComparison.InvariantCultureIgnoreCase));
                if (files.Length == 1)
                {
                    // An error while checking or opening the archive is logged and ends the search
                    // with null; the next folder is not tried.
                    try
                    {
                        var file = files[0];
                        if (!File.Exists(file) || new FileInfo(file).Length <= 0)
                        {
                            Log.Error("Seems like " + file + " is bad so we dont do it");
                            return null;
                        }
                        var gob = new GOB(!level, file);
                        GOBs.Add(gob);
                        return gob;
                    }
                    catch (Exception err)
                    {
                        Log.Error(err);
                        return null;
                    }
                }
            }

            if (warnIfNotExist) Log.Error("Couldn't find GOB: " + gobpath);
            return null;
        }

        /// <summary>
        /// Reuses an already-loaded GOB whose file name matches name, ignoring case and folders,
        /// whatever level it was loaded with. Otherwise it loads the GOB through AddGOB and logs an
        /// error if the file is missing.
        /// </summary>
        static public GOB GetGOB(string name, bool level, string reason)
        {
            foreach (var gob in GOBs)
            {
                if (Path.GetFileName(name).Equals(Path.GetFileName(gob.path), StringComparison.InvariantCultureIgnoreCase)) return gob;
            }
            return AddGOB(name, level, reason);
        }

        /// <summary>
        /// Finds a loose file by its file name alone. Each search folder is listed at top level
        /// only, in Directories order, and the first case-insensitive match is returned, or null if
        /// none matches. For example "mat/wall.mat" is reduced to "wall.mat" and matches a file
        /// named WALL.MAT in any listed folder.
        /// </summary>
        static public string LocateDiskFile(string name)
        {
            // An absolute path that exists is returned as-is; a missing one is looked up by its
            // file name like any other name.
            if (!string.IsNullOrEmpty(name) && IsAbsolutePath(name) && File.Exists(name))
            {
                return name;
            }
            try
            {
                // Splits on '\' and '/' on every platform.
                name = GOB.GetFileName(name);
            }
            catch (Exception e)
            {
                // If GOB.GetFileName throws, the warnings are logged and the search goes on with
                // the name unchanged.
                Log.Warning("LocateDiskFile CANT FIND: " + name);
                Log.Warning(e);
            }

            foreach (var dir in Directories)
            {
                // The folders are listed again on every call.
                foreach (var file in Directory.GetFiles(dir))
                {
                    if (Path.GetFileName(file).Equals(name, StringComparison.InvariantCultureIgnoreCase)) return file;
                }
            }
            return null;
        }

        /// <summary>
        /// Rooted paths on any platform; false for names that are no valid path at all.
        /// </summary>
        static bool IsAbsolutePath(string name)
        {
            try
            {
                return Path.IsPathRooted(name);
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        static public Stream GetFile(string name)
        {
            GOB dsoucrgob;
            return GetFile(name, out dsoucrgob);
        }
        /// <summary>
        /// Returns an open stream owned by the caller, or null. Sources are tried in a fixed order
        /// and the first hit wins: a loose file in the search folders, then GOBs newest first, then
        /// name as a plain path, then a registered sound buffer for .wav names, then the built-in
        /// assets GOB. sourceGob is set only when the stream comes from a GOB, so callers can tell
        /// archive contents from loose files.
        /// </summary>
        static public Stream GetFile(string name, out GOB sourceGob)
        {
            sourceGob = null;
            // A null or empty name stops here, before any search or logging.
            if (string.IsNullOrEmpty(name)) return null;
            var filepath = LocateDiskFile(name);
            if (!string.IsNullOrEmpty(filepath))
            {
                return File.OpenRead(filepath);
            }
            // Counting down gives GOBs loaded later priority over earlier ones.
            for (int i = GOBs.Count - 1; i >= 0; i--)
            {
                var gob = GOBs[i];
                // Matched by file name, ignoring case and the folders on either side.
                var gobname = gob.FindFile(name);
                if (gobname != null)
                {
                    sourceGob = gob;
                    return gob[gobname];
                }
            }

            if (File.Exists(name))
            {
                return File.OpenRead(name);
            }

            RegisteredSoundBuffer registeredSoundBuffer;
            // Registered buffers are checked only for .wav names. A registered name without that
            // extension is never returned here.
            if(name.EndsWith(".wav", StringComparison.InvariantCultureIgnoreCase))
            {
                if (Resource.RegisteredSoundBuffers.TryGetValue(name, out registeredSoundBuffer))
                {
                    // Each call wraps the same registered array in a new stream, so reading one
                    // stream does not move the position of another.
                    return new MemoryStream(registeredSoundBuffer.filebuffer);
                }
            }

            // The null-conditional call skips this source when no assets GOB is loaded.
            var entry = Program.valvilioAssetsGOB?.FindFile(name);
            if (entry != null)
            {
                sourceGob = Program.valvilioAssetsGOB;
                return Program.valvilioAssetsGOB[entry];
            }

            return null;
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException when the name, ignoring case, is already
        /// registered. ClearRegisteredSoundBuffers has to run before that name can be registered
        /// again.
        /// </summary>
        static public void RegisterSoundBuffer(string filename, bool fromStatic, byte[] buf)
        {
            RegisteredSoundBuffers.Add(filename, new RegisteredSoundBuffer(fromStatic, buf));
        }
        /// <summary>
        /// Cleanup does not empty the registries; only these Clear methods remove entries.
        /// </summary>
        static public void ClearRegisteredSoundBuffers()
        {
            RegisteredSoundBuffers.Clear();
        }
        /// <summary>
        /// Same duplicate rule as RegisterSoundBuffer: a repeated name throws instead of replacing
        /// the entry.
        /// </summary>
        static public void RegisterMemoryAnimation(string filename, bool fromStatic, Animation anim)
        {
            RegisteredAnimations.Add(filename, new RegisteredAnimation(fromStatic, anim));
        }
        static public void ClearRegisteredMemoryAnimations()
        {
            RegisteredAnimations.Clear();
        }
        /// <summary>
        /// Unlike the sound and animation registries, a repeated name is logged and the first
        /// material is kept.
        /// </summary>
        static public void RegisterMemoryMaterial(string filename, bool fromStatic, Material mat)
        {
            if (RegisteredMemoryMaterials.ContainsKey(filename))
            {
                Log.Warning("RegisterMemoryMaterial " + filename + " already has an entry.. ignoring i guess");
                return;
            }
            RegisteredMemoryMaterials.Add(filename, new RegisteredMaterial(fromStatic, mat));
        }
        static public void ClearRegisteredMemoryMaterials()
        {
            RegisteredMemoryMaterials.Clear();
        }

        /// <summary>
        /// Changes only the caption. The bar keeps its position across phases because progresscur
        /// is not reset here.
        /// </summary>
        static public void ProgressStart(string name)
        {
            ProgressForm.Text = "Precaching " + name + "...";
            ProgressForm.Update();
        }

        /// <summary>
        /// Adds one to the count and redraws only when the whole percent rises, so the bar updates
        /// at most once per percent. For example, with progresstotal 200 the first tick goes from 0
        /// to 0 and does not redraw, and the second goes from 0 to 1 and sets the bar to 1. When
        /// progresstotal is zero or less the tick is dropped, which also avoids dividing by zero.
        /// </summary>
        static public void ProgressTick()
        {
            if (progresstotal <= 0) return;
            var before = progresscur * 100 / progresstotal;
            progresscur++;
            var after = progresscur * 100 / progresstotal;
            if (after > before)
            {
                // Ticks can outnumber progresstotal, so after can pass 100. Once the bar shows
                // 100, those extra ticks are ignored.
                if (after > 100 && ProgressBar.Value >= 100)
                    return;

                ProgressBar.Value = after;
                ProgressBar.Update();
            }
        }

        /// <summary>
        /// Loads every precached name up front when Program.PrecacheAssets is set, behind a small
        /// tool window owned by the main form. Each phase calls the normal Get* method, so the
        /// results land in the same caches that later lookups use. Template and Cog entries are not
        /// loaded by any phase.
        /// </summary>
        static public void Precache()
        {
            if (!Program.PrecacheAssets) return;

            #region Progress Form
            ProgressForm = new Form();
            ProgressForm.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ProgressForm.ControlBox = false;
            ProgressForm.TopMost = false;
            ProgressForm.StartPosition = FormStartPosition.CenterScreen;
            ProgressForm.Size = new System.Drawing.Size(375, 35);

            ProgressBar = new ProgressBar();
            ProgressBar.Dock = DockStyle.Fill;
            ProgressBar.Style = ProgressBarStyle.Blocks;

            ProgressForm.Controls.Add(ProgressBar);
            ProgressForm.Show(Program.MainForm);
            ProgressForm.Update();

            // Both counters restart at zero on each run. The total is summed from the list sizes
            // before any loading starts.
            progresstotal = 0;
            progresscur = 0;
            progresstotal += GetTotalPrecacheEntries(PrecacheType.Material);
            progresstotal += GetTotalPrecacheEntries(PrecacheType.Sound);
            progresstotal += GetTotalPrecacheEntries(PrecacheType.AIClass);
            progresstotal += GetTotalPrecacheEntries(PrecacheType.Model);
            progresstotal += GetTotalPrecacheEntries(PrecacheType.Sprite);
            progresstotal += GetTotalPrecacheEntries(PrecacheType.KeyFrame);
            progresstotal += GetTotalPrecacheEntries(PrecacheType.AnimClass);
            progresstotal += GetTotalPrecacheEntries(PrecacheType.SoundClass);
            progresstotal += GetTotalPrecacheEntries(PrecacheType.Material);
            #endregion

            ProgressStart("materials");
            foreach (var entry in GetCombinedPrecacheEntries(PrecacheType.Material))
            {
                Resource.GetMaterial(entry.Name);
                Resource.ProgressTick();
            }

            ProgressStart("sounds");
            foreach (var entry in GetCombinedPrecacheEntries(PrecacheType.Sound))
            {
                Audio.GetSound(entry.Name, Audio.DimensionMode._3DPositional, false);
                Resource.ProgressTick();
            }

            ProgressStart("AI classes");
            foreach (var entry in GetCombinedPrecacheEntries(PrecacheType.AIClass))
            {
                Resource.GetAIClass(entry.Name);
                Resource.ProgressTick();
            }

            ProgressStart("models");
            foreach (var entry in GetCombinedPrecacheEntries(PrecacheType.Model))
            {
                Resource.GetModel(entry.Name);
                Resource.ProgressTick();
            }

            ProgressStart("sprites");
            foreach (var entry in GetCombinedPrecacheEntries(PrecacheType.Sprite))
            {
                Resource.GetSprite(entry.Name);
                Resource.ProgressTick();
            }

            ProgressStart("animations");
            foreach (var entry in GetCombinedPrecacheEntries(PrecacheType.KeyFrame))
            {
                Resource.GetAnimation(entry.Name);
                Resource.ProgressTick();
            }

            ProgressStart("puppets");
            foreach (var entry in GetCombinedPrecacheEntries(PrecacheType.AnimClass))
            {
                Resource.GetAnimClass(entry.Name);
                Resource.ProgressTick();
            }

            ProgressStart("sound classes");
            foreach (var entry in GetCombinedPrecacheEntries(PrecacheType.SoundClass))
            {
                Resource.GetSoundClass(entry.Name);
                Resource.ProgressTick();
            }

            // Must follow the material phase, because PrecacheTextures walks the Materials cache
            // that phase fills and ticks once per loaded material.
            ProgressStart("textures");
            Resource.PrecacheTextures(true);

            // Close progress form.
            ProgressForm.Close();
            ProgressForm.Dispose();
            // Nulling both fields marks that no progress window is active.
            ProgressForm = null;
            ProgressBar = null;
        }

        /// <summary>
        /// Asks the renderer for a texture for every cel of every loaded material. It uses the
        /// current level's first colormap, or "dflt.cmp" when there is no level or no colormap.
        /// Materials cached as null are skipped and do not tick. Without a renderer nothing
        /// happens. The using block disposes the object returned by Game.Renderer.Context when the
        /// loop ends.
        /// </summary>
        static public void PrecacheTextures(bool updateprogress)
        {
            if (Game.Renderer == null) return;

            using (Game.Renderer.Context)
            {
                string clmnname = "dflt.cmp";
                if (Game.Level != null && Game.Level.ColormapNames.Count > 0)
                {
                    clmnname = Game.Level.ColormapNames[0];
                }

                foreach (string name in Resource.Materials.Keys)
                {
                    Material mat = Resource.Materials[name];
                    if (mat != null)
                    {
                        // One tick per material, not per cel, so progress counts materials.
                        for (int i = 0; i < mat.NumCels; i++) Game.Renderer.GetTexture(name, clmnname, i, true, true);
                        if (updateprogress) Resource.ProgressTick();
                    }
                }
            }
        }
        #endregion

        #region  Precache lists
        /// <summary>
        /// Indexed as [type][0 for non-static, 1 for static]. On first access it is created with an
        /// empty pair of lists for each type below NumTypes.
        /// </summary>
        static public List<PrecacheEntry>[][] PrecacheLists
        {
            get
            {
                if (Resource._PrecacheLists == null)
                {
                    Resource._PrecacheLists = new List<PrecacheEntry>[(int)PrecacheType.NumTypes][];
                    for (int i = 0; i < (int)PrecacheType.NumTypes; i++)
                    {
                        Resource._PrecacheLists[i] = new List<PrecacheEntry>[2];
                        Resource._PrecacheLists[i][0] = new List<PrecacheEntry>();
                        Resource._PrecacheLists[i][1] = new List<PrecacheEntry>();
                    }
                }
                return Resource._PrecacheLists;
            }
        }
        static public List<PrecacheEntry> GetPrecacheList(PrecacheType type, bool fromStatic)
        {
            return PrecacheLists[(int)type][fromStatic ? 1 : 0];
        }
        /// <summary>
        /// Adds a name once per type. A name already in either half, ignoring case, is skipped, and
        /// so is any non-Template name that GetFile cannot find. The new ID is the list index, with
        /// 0x8000 added for static entries; for example, the fourth static model gets 3 | 0x8000 =
        /// 32771. IDs stay distinct only while each list holds fewer than 32768 entries.
        /// </summary>
        static public void RegisterPrecacheEntry(PrecacheType type, bool fromStatic, string name)
        {
            if (FindPrecacheEntry(type, name) != null) return;
            if (type != PrecacheType.Template && GetFile(name) == null) return;

            var list = GetPrecacheList(type, fromStatic);
            var entry = new PrecacheEntry();
            entry.Type = type;
            entry.ID = (list.Count | (fromStatic ? 0x8000 : 0));
            entry.Name = name;
            list.Add(entry);
        }
        /// <summary>
        /// Reverses the ID scheme: bit 15 picks the list and the remaining bits are the index. For
        /// example, ID 32771 arrives as the short -32765. Bit 15 is set, so the static list is
        /// chosen, and clearing that bit and casting back gives index 3. An index outside the list
        /// returns null.
        /// </summary>
        static public PrecacheEntry FindPrecacheEntry(PrecacheType type, short id)
        {
            bool fromstatic;
            if ((id & 0x8000) != 0) // 32768
            {
                fromstatic = true;
                id = (short)(id & (~0x8000));
            }
            else
            {
                fromstatic = false;
            }
            var list = GetPrecacheList(type, fromstatic);
            if (id < 0 || id >= list.Count) return null;
            return list[id];
        }
        /// <summary>
        /// Names are compared ignoring case. With fromStatic null the non-static list is checked
        /// first, so a name in both halves returns the non-static entry.
        /// </summary>
        static public PrecacheEntry FindPrecacheEntry(PrecacheType type, string name, bool? fromStatic = null)
        {
            if (fromStatic == null || fromStatic == false)
            {
                foreach (var entry in GetPrecacheList(type, false))
                {
                    if (entry.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)) return entry;
                }
            }
            if (fromStatic == null || fromStatic == true)
            {
                foreach (var entry in GetPrecacheList(type, true))
                {
                    if (entry.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)) return entry;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns -1 when no entry matches.
        /// </summary>
        static public int FindPrecacheEntryId(PrecacheType type, string name, bool? fromStatic = null)
        {
            var entry = FindPrecacheEntry(type, name, fromStatic);
            if (entry == null) return -1;
            return entry.ID;
        }
        /// <summary>
        /// With fromStatic null, both halves are counted.
        /// </summary>
        static public int GetTotalPrecacheEntries(PrecacheType type, bool? fromStatic = null)
        {
            int count = 0;
            if (fromStatic == null || fromStatic == false)
            {
                count += GetPrecacheList(type, false).Count;
            }
            if (fromStatic == null || fromStatic == true)
            {
                count += GetPrecacheList(type, true).Count;
            }
            return count;
        }
        /// <summary>
        /// Non-static entries come before static ones, which sets the load order Precache uses.
        /// </summary>
        static public PrecacheEntry[] GetCombinedPrecacheEntries(PrecacheType type)
        {
            var list = new List<PrecacheEntry>();
            list.AddRange(GetPrecacheList(type, false));
            list.AddRange(GetPrecacheList(type, true));
            return list.ToArray();
        }
        #endregion

        #region Cleanup (game end)
        /// <summary>
        /// Empties every resource cache and discards the precache lists, disposing models on the
        /// way. When unloadGOBs is set, non-core GOBs are disposed and removed, and core GOBs too
        /// when unloadCoreGOBs is also set. skipgob is kept in either case. The Registered*
        /// registries and EpisodeDir are left as they are.
        /// </summary>
        static public void Cleanup(bool unloadCoreGOBs, bool unloadGOBs, bool clearDirectories, string reason, GOB skipgob = null)
        {
            Log.Info(string.Format("Cleanup unloadCoreGOBs:{0}  unloadGOBs:{1}   clearDirs:{2}  reason:{3}   skipgob:{4}", unloadCoreGOBs, unloadGOBs, clearDirectories, reason, skipgob == null ? "null" : Path.GetFileName(skipgob.path)));
            Colormaps.Clear();
            Materials.Clear();
            Animations.Clear();
            // Only models are disposed. The null-conditional call skips names that are cached as
            // failed loads.
            foreach (Model model in Models.Values) model?.Dispose();
            Models.Clear();
            AnimClasses.Clear();
            SoundClasses.Clear();
            AIClasses.Clear();
            Sprites.Clear();
            // The next access to PrecacheLists builds empty lists, so IDs handed out earlier no
            // longer resolve.
            _PrecacheLists = null;

            if (unloadGOBs)
            {
                #region Dispose non-core gobs
                // The loop runs over a copy because GOBs is changed inside it.
                foreach (var gob in GOBs.ToArray())
                {
                    if (gob == skipgob)
                        continue;

                    if (unloadCoreGOBs || !gob.IsCore)
                    {
                        gob.Dispose();
                        GOBs.Remove(gob);
                    }
                }
                #endregion
            }

            // Clear directories last. This is in case things call for the original 
            // GOB's ref from a directory call.
            if (clearDirectories) Resource.Directories.Clear();
        }
        #endregion

        #region Cacheing resources as needed

        /// <summary>
        /// Each cache maps a lowercase file name to its loaded object. A null value records a
        /// failed load, so later calls return null without searching or logging again.
        /// </summary>
        static public Dictionary<string, Colormap> Colormaps = new Dictionary<string, Colormap>(StringComparer.InvariantCultureIgnoreCase);
        static public Dictionary<string, Material> Materials = new Dictionary<string, Material>(StringComparer.InvariantCultureIgnoreCase);
        static public Dictionary<string, Animation> Animations = new Dictionary<string, Animation>(StringComparer.InvariantCultureIgnoreCase);
        static public Dictionary<string, Model> Models = new Dictionary<string, Model>(StringComparer.InvariantCultureIgnoreCase);
        static public Dictionary<string, AnimClass> AnimClasses = new Dictionary<string, AnimClass>(StringComparer.InvariantCultureIgnoreCase);
        static public Dictionary<string, SoundClass> SoundClasses = new Dictionary<string, SoundClass>(StringComparer.InvariantCultureIgnoreCase);
        static public Dictionary<string, AIClass> AIClasses = new Dictionary<string, AIClass>(StringComparer.InvariantCultureIgnoreCase);
        static public Dictionary<string, Sprite> Sprites = new Dictionary<string, Sprite>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Unlike most getters here, this one returns null for a null or empty name before
        /// normalizing it.
        /// </summary>
        static public Colormap GetColormap(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;

            #region Format and seek cache
            // Reducing to the lowercase file name makes "cmp/Dflt.CMP" and "dflt.cmp" share one
            // cache entry. "none" means no resource.
            name = Path.GetFileName(name.ToLowerInvariant());
            if (string.IsNullOrEmpty(name) || name == "none") return null;
            #endregion
            if (!Colormaps.ContainsKey(name))
            {
                var file = GetFile(name);

                if (file == null)
                {
                    Log.Error("Could not find colormap " + name);
                    Colormaps[name] = null;
                }
                else
                {
                    Colormaps[name] = new Colormap(name, file);
                }
            }
            return Colormaps[name];
        }

        /// <summary>
        /// Tries a file through GetFile, then a registered in-memory material, then the shared
        /// dflt.mat fallback. The fallback is cached under the requested name, and dflt.mat itself
        /// falls back to null, which ends the recursion. If the Material constructor throws, a
        /// warning is logged and null is cached, with no fallback.
        /// </summary>
        static public Material GetMaterial(string name)
        {
            #region Format and seek cache
            name = Path.GetFileName(name.ToLowerInvariant());
            if (string.IsNullOrEmpty(name) || name == "none") return null;
            #endregion
            if (!Materials.ContainsKey(name))
            {
                GOB sourcegob;
                var file = GetFile(name, out sourcegob);

                if (file == null)
                {
                    RegisteredMaterial regli;
                    if (RegisteredMemoryMaterials.TryGetValue(name, out regli))
                    {
                        Materials[name] = regli.mat;
                    }
                    else
                    {
                        Log.Error("Could not find material " + name);
                       Materials[name] = name == "dflt.mat" ? null : GetMaterial("dflt.mat");
                    }
                }
                else
                {
                    Material material = null;
                    try
                    {
                        // The stock flag comes from the source GOB. Loose files have no source GOB
                        // and pass false.
                        material = new Material(name, file, sourcegob?.IsStock ?? false);
                    }
                    catch (Exception e)
                    {
                        Log.Warning(e);
                    }
                    Materials[name] = material;
                }
            }
            return Materials[name];
        }

        /// <summary>
        /// Like GetMaterial but with no default: a name found neither as a file nor as a registered
        /// animation is cached as null. An exception from the Animation constructor propagates and
        /// nothing is cached, so the next call tries again.
        /// </summary>
        static public Animation GetAnimation(string name)
        {
            #region Format and seek cache
            name = Path.GetFileName(name.ToLowerInvariant());
            if (string.IsNullOrEmpty(name) || name == "none") return null;
            #endregion
            if (!Animations.ContainsKey(name))
            {
                var file = GetFile(name);
                if (file == null)
                {
                    RegisteredAnimation regli;
                    if (RegisteredAnimations.TryGetValue(name, out regli))
                    {
                        Animations[name] = regli.anim;
                    }
                    else
                    {
                        Log.Error("Could not find animation " + name);
                        Animations[name] = null;
                    }
                }
                else
                {
                    Animations[name] = new Animation(name, file);
                }
            }
            return Animations[name];
        }

        /// <summary>
        /// Looks up a model by precache ID. The int is cast to short so that IDs with bit 0x8000
        /// set keep their static flag when FindPrecacheEntry decodes them.
        /// </summary>
        static public Model GetModelById(int id)
        {
            var entry = FindPrecacheEntry(PrecacheType.Model, (short)id);
            if (entry == null) return null;
            return GetModel(entry.Name);
        }

        /// <summary>
        /// A missing model falls back to the shared dflt.3do, cached under the requested name.
        /// dflt.3do itself caches null.
        /// </summary>
        static public Model GetModel(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;

            #region Format and seek cache
            name = Path.GetFileName(name.ToLowerInvariant());
            if (string.IsNullOrEmpty(name) || name == "none") return null;
            #endregion
            if (!Models.ContainsKey(name))
            {
                var file = GetFile(name);
                if (file == null)
                {
                    Log.Error("Could not find model " + name);
                    Models[name] = name == "dflt.3do" ? null : GetModel("dflt.3do");
                }
                else
                {
                    Models[name] = new Model(name, file);
                }
            }
            return Models[name];
        }

        /// <summary>
        /// Scans only puppets already in the cache and returns the first one with any mode entry
        /// naming keyfile, ignoring case. Which match comes first depends on the dictionary's
        /// enumeration order.
        /// </summary>
        static public AnimClass FindAnimClassThatReferencesKEY(string keyfile)
        {
            foreach (var animclass in AnimClasses.Values)
            {
                foreach (var mode in animclass.Modes)
                {
                    foreach (var e in mode.Entries)
                    {
                        if (e.KEYFile.Equals(keyfile, StringComparison.InvariantCultureIgnoreCase))
                            return animclass;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Puppet files use the same cache-or-null pattern as GetAnimation, with no fallback and no
        /// registry.
        /// </summary>
        static public AnimClass GetAnimClass(string name)
        {
            #region Format and seek cache
            name = Path.GetFileName(name.ToLowerInvariant());
            if (string.IsNullOrEmpty(name) || name == "none") return null;
            #endregion
            if (!AnimClasses.ContainsKey(name))
            {
                var file = GetFile(name);
                if (file == null)
                {
                    Log.Error("Could not find puppet " + name);
                    AnimClasses[name] = null;
                }
                else
                {
                    AnimClasses[name] = new AnimClass(name, file);
                }
            }
            return AnimClasses[name];
        }

        /// <summary>
        /// Same cache-or-null pattern; a missing sound class is logged once and then stays null.
        /// </summary>
        static public SoundClass GetSoundClass(string name)
        {
            #region Format and seek cache
            name = Path.GetFileName(name.ToLowerInvariant());
            if (string.IsNullOrEmpty(name) || name == "none") return null;
            #endregion
            if (!SoundClasses.ContainsKey(name))
            {
                var file = GetFile(name);
                if (file == null)
                {
                    Log.Error("Could not find soundclass " + name);
                    SoundClasses[name] = null;
                }
                else
                {
                    SoundClasses[name] = new SoundClass(name, file);
                }
            }
            return SoundClasses[name];
        }

        /// <summary>
        /// The cache key is whichever file name was loaded. For example, on Easy with only "foo.ai"
        /// present, "foo.ai0" is not cached and GetFile fails for it. The plain "foo.ai" is then
        /// loaded, stored under "foo.ai" and returned.
        /// </summary>
        static public AIClass GetAIClass(string name, Game.DifficultyType? difficulty = null)
        {
            name = Path.GetFileName(name.ToLowerInvariant());
            if (string.IsNullOrEmpty(name) || name == "none") return null;
            // A null difficulty takes the game's current setting.
            difficulty = difficulty ?? Game.Difficulty;
            var realname = name;
            bool hasdifficulty = false;
            // Difficulty picks a suffixed file first. For example, "foo.ai" is looked up as
            // "foo.ai0" on Easy and "foo.ai2" on Hard. Any other difficulty uses the plain name.
            if (difficulty == Game.DifficultyType.Easy)
            {
                realname += "0";
                hasdifficulty = true;
            }
            else if (difficulty == Game.DifficultyType.Hard)
            {
                realname += "2";
                hasdifficulty = true;
            }
            if (!AIClasses.ContainsKey(realname)) // if uses difficulty and file doesnt exist or doesnt use difficulty
            {
                var content = GetFile(realname);
                if (content == null)
                {
                    if (!hasdifficulty)
                    {
                        Log.Error("Could not find aiclass " + realname);
                        AIClasses[realname] = null;
                    }
                    else
                    {
                        //then try without difficulty
                        realname = name;
                        content = GetFile(realname);
                        if (content == null)
                        {
                            Log.Error("Could not find aiclass " + realname);
                            AIClasses[realname] = null;
                        }
                    }
                }
                if (content != null)
                {
                    AIClasses[realname] = new AIClass(realname, content);
                }
            }
            return AIClasses[realname];
        }

        /// <summary>
        /// Sprites follow the same pattern: the first request loads and caches the sprite, and a
        /// missing file is cached as null.
        /// </summary>
        static public Sprite GetSprite(string name)
        {
            #region Format and seek cache
            name = Path.GetFileName(name.ToLowerInvariant());
            if (string.IsNullOrEmpty(name) || name == "none") return null;
            #endregion
            if (!Sprites.ContainsKey(name))
            {
                var file = GetFile(name);
                if (file == null)
                {
                    Log.Error("Could not find sprite " + name);
                    Sprites[name] = null;
                }
                else
                {
                    Sprites[name] = new Sprite(name, file);
                }
            }
            return Sprites[name];
        }
        #endregion
    }
}
