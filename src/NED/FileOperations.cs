/*
 * Resolves and opens the editor's files, whether plain disk paths or container entries written as
 * container>inner\path. OpenFileRead splits at '>' and keeps opened containers in the shared
 * Containers cache, returning a DiskFile or an entry's file. OpenGameFile searches the project
 * folder, then a fixed list of project subfolders and game containers per extension, then embedded
 * resources. Path helpers convert backslash paths to this system's form and, off Windows, match
 * folder names without case. WildCardMask implements the '?' and '*' patterns used for listings.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;

namespace Valvilio.NED
{
    public static class FileOperations
    {
        public static string FindProjDirFile(string name)
        {
            string ext = ExtractExt(name).ToLowerInvariant();

            List<string> path_list = new List<string>();
            // The empty entry tries the project folder itself first; .uni files are also sought in
            // misc and ui. The first existing path wins, and an empty string means none was found.
            path_list.Add("");
            if (ext == ".uni")
            {
                path_list.Add("misc\\");
                path_list.Add("ui\\");
            }

            foreach (string ext_path in path_list)
            {
                string fpath = Path.Combine(Path.Combine(GlobalVars.ProjectDir, ext_path), name);
                if (File.Exists(fpath))
                    return fpath;
            }

            return string.Empty;
        }

        /// <summary>
        /// Replacing '&gt;' lets the Path functions look inside archives: "res.gob&gt;mat\a.mat"
        /// gives ".mat".
        /// </summary>
        /// <summary>
        /// A path with '\' separators (the editor's and the game's own form) as a path of this
        /// system: on Linux '\' becomes '/'. Unchanged on Windows.
        /// </summary>
        public static string SysPath(string path)
        {
            if (string.IsNullOrEmpty(path) || Path.DirectorySeparatorChar == '\\')
                return path;
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// A disk path as it exists here: SysPath, then, where a part is not there as spelled, the
        /// entry of that folder whose name differs only by case (Linux file systems are
        /// case-sensitive, game and project folders come from Windows). A path that does not
        /// exist is returned in its SysPath form.
        /// </summary>
        public static string LocalPath(string path)
        {
            path = SysPath(path);
            if (string.IsNullOrEmpty(path) || Path.DirectorySeparatorChar == '\\' || File.Exists(path) || Directory.Exists(path))
                return path;
            char sep = Path.DirectorySeparatorChar;
            string[] parts = path.Split(sep);
            // An empty first part means the path began at the root, so the walk starts from the
            // separator; otherwise the first part is resolved against the working folder.
            string cur = parts[0].Length == 0 ? sep.ToString() : parts[0];
            if (parts[0].Length != 0 && !Directory.Exists(cur))
            {
                string found = FindEntry(".", cur);
                if (found == null)
                    return path;
                cur = found;
            }
            for (int i = 1; i < parts.Length; i++)
            {
                // Empty parts come from doubled or trailing separators and are skipped.
                if (parts[i].Length == 0)
                    continue;
                string next = Path.Combine(cur, parts[i]);
                // Each part is tried as spelled and only then matched without case, so an exact
                // name wins. Example: game/MAT/a.mat on a disk holding game/mat/a.mat resolves MAT
                // to game/mat, then a.mat under it. A part that matches nothing returns the
                // SysPath form.
                if (!File.Exists(next) && !Directory.Exists(next))
                {
                    string found = FindEntry(cur, parts[i]);
                    if (found == null)
                        return path;
                    next = found;
                }
                cur = next;
            }
            return cur;
        }

        /// <summary>
        /// Returns the first entry of dir whose name equals name ignoring case, as a bare name when
        /// dir is "." so the result stays relative. Returns null when the folder is missing,
        /// nothing matches, or listing throws.
        /// </summary>
        static string FindEntry(string dir, string name)
        {
            try
            {
                if (!Directory.Exists(dir))
                    return null;
                foreach (string e in Directory.GetFileSystemEntries(dir))
                    if (Path.GetFileName(e).Equals(name, StringComparison.InvariantCultureIgnoreCase))
                        return dir == "." ? Path.GetFileName(e) : e;
            }
            catch (Exception)
            {
            }
            return null;
        }

        public static string ExtractExt(string path)
        {
            return Path.GetExtension(SysPath(path.Replace('>', '\\')));
        }

        public static string ExtractPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return path;
            return Path.GetDirectoryName(SysPath(path.Replace('>', '\\')));
        }

        public static string ExtractName(string path)
        {
            return Path.GetFileName(SysPath(path.Replace('>', '\\')));
        }

        public static string ExtractNameWithoutExtension(string path)
        {
            return Path.GetFileNameWithoutExtension(SysPath(path.Replace('>', '\\')));
        }

        /// <summary>
        /// Replaces everything from the last '.' in the whole string with ext, or returns path
        /// unchanged when there is no dot: "res.gob" with ".tmp" gives "res.tmp".
        /// </summary>
        public static string ChangeFileExt(string path, string ext)
        {
            int lastix = path.LastIndexOf('.');
            if (lastix == -1)
                return path;

            return path.Substring(0, lastix) + ext;
        }

        /// <summary>
        /// Copies the struct through an unmanaged buffer of Marshal.SizeOf bytes, so the bytes
        /// follow the marshaled layout of T.
        /// </summary>
        public static byte[] StructToBytes<T> (T obj)
        {
            //getting length of structure
            int len = Marshal.SizeOf(typeof(T));
            IntPtr ptr = Marshal.AllocHGlobal(len);

            Marshal.StructureToPtr(obj, ptr, false);
            byte[] buf = new byte[len];
            Marshal.Copy(ptr, buf, 0, len);
            Marshal.FreeHGlobal(ptr);
            return buf;
        }

        /// <summary>
        /// buf must hold at least Marshal.SizeOf(T) bytes from index 0, or Marshal.Copy throws; any
        /// extra bytes are ignored.
        /// </summary>
        public static T BytesToStruct<T>(byte [] buf)
        {
            //getting length of structure
            int len = Marshal.SizeOf(typeof(T));
            IntPtr ptr = Marshal.AllocHGlobal(len);

            Marshal.Copy(buf, 0, ptr, len);
            T result = (T)Marshal.PtrToStructure(ptr, typeof(T));
            Marshal.FreeHGlobal(ptr);

            return result;
        }

        public static string BackUpFile(string file)
        {
            // Returns empty when there is nothing to back up; otherwise it returns the backup
            // path, replacing any earlier backup.
            if (!File.Exists(file))
                return string.Empty;

            // Example: "res.gob" gives extension ".gob", then ".~gob", which is cut to four
            // characters as ".~go", so the backup is "res.~go".
            string ext = ExtractExt(file);
            ext = ext.Insert(1, "~");
            if (ext.Length > 4)
                ext = ext.Substring(0, 4);

            string bkup_filename = ChangeFileExt(file, ext);

            // make sure the file doesnt exist before copying
            if (File.Exists(bkup_filename))
                File.Delete(bkup_filename);

            // do the copying
            File.Copy(file, bkup_filename);

            return bkup_filename;
        }

        /// <summary>
        /// mask holds ';'-separated patterns, each matched separately, so a file matching two
        /// patterns is listed twice. The patterns ignore case (Directory.GetFiles does not on
        /// Linux), and the folder is found as LocalPath finds it. A missing directory gives an
        /// empty list. Returns bare file names.
        /// </summary>
        public static List<string> ListDirMask(string path, string mask)
        {
            List<string> files = new List<string>();
            path = LocalPath(path);
            if (Directory.Exists(path))
            {
                // The folder is listed once and tested against each pattern in turn.
                string[] all = Directory.GetFiles(path);
                foreach (string m in mask.Split(new char [] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    WildCardMask wm = new WildCardMask(m);
                    foreach (string s in all)
                        if (wm.Match(Path.GetFileName(s)))
                            files.Add(Path.GetFileName(s));
                }
            }
            return files;
        }

        /// <summary>
        /// Returns null when the file is absent, so lookups can be chained with ??.
        /// </summary>
        public static BaseFile TryProjectFile(string subdir, string name)
        {
            string fn = LocalPath(Path.Combine(Path.Combine(GlobalVars.ProjectDir, subdir), name));
            if (File.Exists(fn))
                return FileOperations.OpenFileRead(fn);
            return null;
        }

        public static BaseFile OpenFileRead(string path)
        {
            int ppos = path.IndexOf('>');
            // A path without '>' is a plain disk file, resolved case-insensitively through
            // LocalPath.
            if (ppos == -1)
                return DiskFile.OpenRead(LocalPath(path));
            else
            {
                // Everything before '>' is the container's disk path and the cache key; trimming
                // leading slashes from the rest makes res.gob>\mat\a.mat and res.gob>mat\a.mat
                // name the same entry.
                string gob = path.Substring(0, ppos);

                // unify all of runtime/editor directories
                string pathin = path.Substring(ppos + 1).TrimStart(new char[] { '/', '\\' });

                ContainerFile cf;
                if (Containers.ContainsKey(gob))
                    cf = Containers[gob];
                else
                {
                    // close one non-permanent container, before we infinitely increase the number of opened files
                    if (Containers.Count > 10)
                    {
                        // With more than ten cached, the first non-Permanent container found is
                        // disposed and dropped. The break follows Remove at once, because the
                        // enumerator cannot continue over a changed dictionary. If every cached
                        // container is Permanent, none is dropped.
                        foreach (string g in Containers.Keys)
                        {
                            if (Containers[g].Permanent)
                                continue;

                            Containers[g].Dispose();
                            Containers.Remove(g);
                            break;
                        }
                    }

                    cf = OpenContainer(gob);
                    Containers.Add(gob, cf);
                }

                // Mode 0 requests reading; the base OpenFile throws for any other mode and for a
                // name missing from the index.
                return cf.OpenFile(pathin, 0);
            }
        }

        public static BaseFile OpenFileWrite(string path)
        {
            return DiskFile.OpenWrite(path);
        }

        public static bool IsInGOB(string gob, string subdir, string file)
        {
            // Joins with a backslash, the separator used in container entry paths.
            return IsInGOB(gob, subdir + "\\" + file);
        }

        public enum ContainerType { Unknown, GOB, GOB2, GOO, WAD, LAB, LFD, NotFound };

        public static ContainerType WhatContainer(string file)
        {
            // Missing files report NotFound before the extension is examined; the extension test
            // ignores case.
            if (!File.Exists(file))
                return ContainerType.NotFound;

            string ext = Path.GetExtension(file).ToUpperInvariant();
            switch (ext)
            {
                case ".WAD":
                    return ContainerType.WAD;
                case ".LAB":
                    return ContainerType.LAB;
                case ".LFD":
                    return ContainerType.LFD;
                case ".GOO":
                    return ContainerType.GOO;
                case ".GOB":
                    // A .GOB file whose first four bytes are the characters G, O, B and a space is
                    // GOB2, and any other .GOB is GOB. A plain path is passed here, so
                    // OpenFileRead opens a DiskFile, which using closes.
                    using (BaseFile f = OpenFileRead(file))
                    {
                        byte[] head1 = f.Read(4);
                        if (head1[0] == (byte)'G' && head1[1] == (byte)'O' && head1[2] == (byte)'B' && head1[3] == (byte)' ')
                            return ContainerType.GOB2;
                        return ContainerType.GOB;
                    }
                default:
                    return ContainerType.Unknown;
            }
        }
        
        public static bool IsContainer(string file)
        {
            ContainerType t = WhatContainer(file);
            // True for WAD, LAB, LFD, GOO and both GOB kinds.
            return t != ContainerType.Unknown && t != ContainerType.NotFound;
        }

        public static bool IsInContainer(string file)
        {
            return file.IndexOf('>') != -1;
        }

        public static ContainerFile OpenContainer(string gob)
        {
            // GOO files share GOB2Directory with GOB2. NotFound and every other type throw, with
            // the path in the message.
            switch (WhatContainer(gob))
            {
                case ContainerType.GOB:
                    return new GOBDirectory(gob);
                case ContainerType.GOB2:
                case ContainerType.GOO:
                    return new GOB2Directory(gob);
                case ContainerType.NotFound:
                    throw new Exception(gob + " not found");
                default:
                    throw new Exception(gob + " is not a container");
            }
        }

        /// <summary>
        /// Shared cache of open containers keyed by disk path, compared without case. OpenFileRead
        /// evicts from it, and OpenGameContainer pins entries by setting Permanent.
        /// </summary>
        public static Dictionary<string,ContainerFile> Containers = new Dictionary<string,ContainerFile>(StringComparer.InvariantCultureIgnoreCase);

        public static ContainerFile OpenGameContainer(string gob)
        {
            ContainerFile g = null;
            if (Containers.ContainsKey(gob))
                g = Containers[gob];
            
            if (g == null)
            {
                // not yet opened - open it now
                g = FileOperations.OpenContainer(gob);

                if (g == null)
                    return null;

                Containers[gob] = g;
            }

            // Set even on a cached entry, so a container first opened through OpenFileRead becomes
            // exempt from eviction once it is requested here.
            g.Permanent = true;
            return g;            
        }

        public static bool IsInGOB(string gob, string file)
        {
            if (string.IsNullOrEmpty(gob))
                return false;

            ContainerFile f = FileOperations.OpenGameContainer(gob);
            if (f == null)
                return false;

            // file is the entry's inner path with backslashes, such as mat\a.mat, matched against
            // the container's index without case.
            if (!f.FileExists(file))
                return false;

            return true;
        }

        public static BaseFile TryGOBFile(string gob, string subdir, string name)
        {
            if (!IsInGOB(gob, subdir, name))
                return null;

            return OpenFileRead(gob + ">" + subdir + "\\"+ name);
        }

        public static BaseFile OpenGameFile(string name)
        {
            // Disk and container lookups come first, with an embedded resource stream as the
            // fallback; only when both fail is a warning shown and null returned.
            BaseFile f = _OpenGameFile(name);

            if (f != null)
                return f;

            Stream o = Resource.GetFile(name);
            if (o != null)
                return new StreamFile(o);

            string msg = "Can't find file anywhere: " + name;
            Utils.PanMessage(Utils.MessageType.Warning, msg);
            return null;
        }

        static BaseFile _OpenGameFile(string name)
        {
            string jk_dir = GlobalVars.ProjectDir;
            string gob = GlobalVars.ProjectGob;

            // A file at the given relative name directly under the project folder overrides every
            // per-extension search below.
            string full_name = LocalPath(Path.Combine(jk_dir, name));
            if (File.Exists(full_name))
                return FileOperations.OpenFileRead(full_name);

            string ext = Path.GetExtension(name).ToUpperInvariant();
            // Each case tries its candidates left to right and stops at the first non-null. For
            // .MAT that is the project's mat and 3do\mat folders, then the same folders in gob,
            // then in res2_gob. Unlisted extensions fall to the audio check.
            switch (ext)
            {
                case ".JKL":
                    return (TryGOBFile(gob, "jkl", name) ?? TryGOBFile(gob, "mission", name));
                case ".MAT":
                    return (TryProjectFile("mat", name) ?? TryProjectFile("3do\\mat", name) ?? TryGOBFile(gob, "mat", name) ?? TryGOBFile(gob, "3do\\mat", name) ?? TryGOBFile(GlobalVars.res2_gob, "mat", name) ?? TryGOBFile(GlobalVars.res2_gob, "3do\\mat", name));
                case ".DAT":
                    return (TryProjectFile("misc", name) ?? TryGOBFile(gob, "misc", name) ?? TryGOBFile(GlobalVars.res2_gob, "misc", name));
                case ".3DO":
                    return (TryProjectFile("3do", name) ?? TryGOBFile(gob, "3do", name) ?? TryGOBFile(GlobalVars.res2_gob, "3do", name));
                case ".KEY":
                    return (TryProjectFile(@"3do\key", name) ?? TryGOBFile(gob, @"3do\key", name) ?? TryGOBFile(GlobalVars.res2_gob, @"3do\key", name));
                case ".AI0":
                case ".AI2":
                case ".AI":
                    return (TryProjectFile(@"misc\ai", name) ?? TryGOBFile(gob, @"misc\ai", name) ?? TryGOBFile(GlobalVars.res2_gob, @"misc\ai", name));
                case ".CMP":
                    return (TryProjectFile(@"misc\cmp", name) ?? TryGOBFile(gob, @"misc\cmp", name) ?? TryGOBFile(GlobalVars.res2_gob, @"misc\cmp", name));
                case ".PAR":
                    return (TryProjectFile(@"misc\par", name) ?? TryGOBFile(gob, @"misc\par", name) ?? TryGOBFile(GlobalVars.res2_gob, @"misc\par", name));
                case ".PER":
                    return (TryProjectFile(@"misc\per", name) ?? TryGOBFile(gob, @"misc\per", name) ?? TryGOBFile(GlobalVars.res2_gob, @"misc\per", name));
                case ".PUP":
                    return (TryProjectFile(@"misc\pup", name) ?? TryGOBFile(gob, @"misc\pup", name) ?? TryGOBFile(GlobalVars.res2_gob, @"misc\pup", name));
                case ".SND":
                    return (TryProjectFile(@"misc\snd", name) ?? TryGOBFile(gob, @"misc\snd", name) ?? TryGOBFile(GlobalVars.res2_gob, @"misc\snd", name));
                case ".SPR":
                    return (TryProjectFile(@"misc\spr", name) ?? TryGOBFile(gob, @"misc\spr", name) ?? TryGOBFile(GlobalVars.res2_gob, @"misc\spr", name));
                case ".COG":
                    // Cog files are also sought in sp_gob and then mp1_gob through mp3_gob, after
                    // res2_gob.
                    return (TryProjectFile("cog", name) ?? TryGOBFile(gob, "cog", name) ?? TryGOBFile(GlobalVars.res2_gob, "cog", name) ?? TryGOBFile(GlobalVars.sp_gob, "cog", name) ?? TryGOBFile(GlobalVars.mp1_gob, "cog", name) ?? TryGOBFile(GlobalVars.mp2_gob, "cog", name) ?? TryGOBFile(GlobalVars.mp3_gob, "cog", name));
                default:
                {
                    // Any extension in Audio.AcceptableAudioExtensions searches sound, voice and
                    // voiceuu in the project, then sound in gob, then sound and voice in res1_gob.
                    // voiceuu there is searched only when GlobalVars.IsMOTS is set.
                    foreach (string a_ext in Audio.AcceptableAudioExtensions)
                        if (ext.Equals (a_ext, StringComparison.InvariantCultureIgnoreCase))
                        return (TryProjectFile("sound", name) ?? TryProjectFile("voice", name) ?? TryProjectFile("voiceuu", name) ?? TryGOBFile(gob, "sound", name) ?? TryGOBFile(GlobalVars.res1_gob, "sound", name) ?? TryGOBFile(GlobalVars.res1_gob, "voice", name) ?? (GlobalVars.IsMOTS ? TryGOBFile(GlobalVars.res1_gob, "voiceuu", name) :null ));
                }
                // Reached only when the extension matches no case and no audio extension.
                Utils.PanMessage(Utils.MessageType.Warning, "Unrecognized file extension for file " + name);
                break;
            }

            return null;
        }

        /// <summary>
        /// Holds one or more ';'-separated wildcard patterns; a name matches when any single
        /// pattern does, comparing without case.
        /// </summary>
        public class WildCardMask
        {
            public string mask
            {
                get
                {
                    string s = string.Empty;
                    for (int n = 0; n < masks.Count; n++)
                    {
                        s += masks[n];
                        if (n < masks.Count - 1)
                            s += ";";
                    }
                    return s;
                }
                // Splitting drops empty entries and trims each pattern: "*.mat; *.bm;" gives *.mat
                // and *.bm, which the getter joins back as *.mat;*.bm.
                set
                {
                    masks.Clear();
                    foreach (string MaskStr in value.Split(new char [] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                        masks.Add(MaskStr.Trim());
                }
            }

            List<string> masks = new List<string>();

            public WildCardMask() { }
            public WildCardMask(string _mask) { mask = _mask; }

            public bool Match(string s)
            {
                foreach (string m in masks)
                    if (WildCardMatch(m, s))
                        return true;

                return false;
            }

            /// <summary>
            /// Splits s into literal runs and single delimiter characters, in order: "a*.m?t" gives
            /// a, *, .m, ?, t.
            /// </summary>
            string[] SplitAndKeepDelimiters(string s, char[] delims)
            {
                List<string> l = new List<string>();
                int p = 0;
                while (p < s.Length)
                {
                    int d = s.IndexOfAny(delims, p);
                    if (d == -1)
                    {
                        if (p < s.Length)
                            l.Add(s.Substring(p));
                        break;
                    }

                    if (d > p)
                        l.Add(s.Substring(p, d - p));

                    l.Add(s.Substring(d, 1));

                    // move to next char after delim
                    p = d + 1;
                }

                return l.ToArray();
            }

            bool WildCardMatch(string mask, string s)
            {
                string[] marray = SplitAndKeepDelimiters(mask, new char [] { '?', '*' });
                int spos = 0;
                for (int i = 0; i < marray.Length; i++)
                {
                    string blk = marray[i];

                    // A '?' consumes one character, or nothing once s is used up.
                    if (blk == "?")
                    {
                        if (spos >= s.Length)
                            continue;

                        spos++;
                        continue;
                    }

                    if (blk == "*")
                    {
                        // special case
                        if (i == marray.Length - 1)
                        {
                            // last 
                            spos = s.Length;
                            continue;
                        }

                        // When another wildcard follows directly, this star consumes nothing
                        // itself.
                        if (marray[i + 1].IndexOfAny(new char [] { '?', '*' }) != -1)
                            continue;

                        // skip star
                        blk = marray[i + 1];
                        i = i + 1;

                        // advance until we hit it
                        int fpos = s.IndexOf(blk, spos, StringComparison.InvariantCultureIgnoreCase);
                        if (fpos == -1)
                            return false;

                        // skip to matched block
                        spos = fpos + blk.Length;
                        continue;
                    }

                    // A literal must match at spos; near the end of s the substring is shorter
                    // than blk and so compares unequal.
                    if (!s.Substring(spos, Math.Min(s.Length - spos, blk.Length)).Equals(blk, StringComparison.InvariantCultureIgnoreCase))
                        return false;

                    spos += blk.Length;
                }

                // Whole-string match: any characters left over after the last block make it fail.
                return (spos == s.Length);
            }
        }

        /// <summary>
        /// Fills a ListBox with the contents of a ContainerFile's current folder. SetDir must come
        /// first, because SetMask reads Dir.
        /// </summary>
        public class MaskedDirectoryControl
        {
            public System.Windows.Forms.ListBox LBDir;
            public ContainerFile Dir;

            public MaskedDirectoryControl(System.Windows.Forms.ListBox l)
            {
                LBDir = l;
            }

            public void SetDir(ContainerFile d)
            {
                this.Dir = d;

                if (d == null)
                    return;

                // Name column characters times font size, in pixels, truncated: 13 × 8.25 gives
                // 107.
                LBDir.ColumnWidth = (int)((double)Dir.GetColWidth(0) * LBDir.Font.Size);
            }

            public class ListEntry
            {
                public string Name;
                public FInfo FInfo;
                public ListEntry(string _Name, FInfo _FInfo)
                {
                    Name = _Name;
                    FInfo = _FInfo;
                }

                /// <summary>
                /// A null FInfo marks a folder, which is shown in brackets.
                /// </summary>
                public override string ToString()
                {
                    if (FInfo == null)
                        return "[" + Name + "]";

                    return Name;
                }
            }

            public void AddFile(string s, FInfo fi)
            {
                LBDir.Items.Add(new ListEntry(s, fi));
            }

            public void SetMask(string mask)
            {
                WildCardMask m = new FileOperations.WildCardMask();
                m.mask = mask;
                LBDir.BeginUpdate();
                LBDir.Items.Clear();
                // Folders are listed first and unfiltered; only file names are tested against the
                // mask.
                foreach (string s in Dir.ListDirs)
                    AddFile(s, null);

                Dictionary<string, FInfo> fl = Dir.ListFiles;
                foreach (string s in fl.Keys)
                {
                    if (!m.Match(s))
                        continue;

                    AddFile(s, fl[s]);
                }
                LBDir.EndUpdate();
            }
        }
    }
}
