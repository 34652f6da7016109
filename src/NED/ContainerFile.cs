/*
 * Base for archive files on disk, whose Files index maps entry paths, compared without case, to
 * offset and size. Refresh, supplied by derived types, runs from the constructor and again
 * whenever FileChangeControl sees the file's size or write time change. ListFiles and ListDirs
 * return the entries directly under CurDir, and OpenFile hands out a SubFile over one entry.
 * AddFiles rebuilds the whole archive through a ContainerCreator and swaps it in.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Valvilio.NED
{
    public abstract class ContainerFile : IDisposable
    {
        public bool Permanent;

        public Dictionary<string, FInfo> Files = new Dictionary<string, FInfo>(StringComparer.InvariantCultureIgnoreCase);
        public List<string> Dirs = new List<string>();

        /// <summary>
        /// Scratch collections reused by ListFiles and ListDirs: each call clears and refills the
        /// same instance it returns, so an earlier result changes on the next call.
        /// </summary>
        public Dictionary<string, FInfo> tmpflist = new Dictionary<string, FInfo>(StringComparer.InvariantCultureIgnoreCase);
        public List<string> tmpdlist = new List<string>();

        public string Name;
        public BaseFile f;
        public FileChangeControl fc;
        public bool HasDirs;

        /// <summary>
        /// Empty means the root; otherwise a folder path without a trailing backslash, as accepted
        /// by ChDir.
        /// </summary>
        public string CurDir = string.Empty;

        public abstract ContainerCreator GetContainerCreator(string name);

        public ContainerFile(string _name)
        {
            Name = _name;
            fc = new FileChangeControl(Name);
            // Runs from the base constructor, before any derived constructor body has executed.
            Refresh();
        }

        protected abstract void Refresh();

        public virtual string GetColName(int n)
        {
            switch (n)
            {
                case 0: return "Name";
                case 1: return "Size";
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Widths are in characters; MaskedDirectoryControl multiplies the Name width by the font
        /// size.
        /// </summary>
        public virtual int GetColWidth(int n)
        {
            if (n == 0)
                return 13;
            return 10;
        }

        public virtual int ColumnCount
        {
            get
            {
                return 2;
            }
        }

        public virtual string FullName
        {
            get
            {
                return Name;
            }
        }

        public virtual string ShortName
        {
            get
            {
                return Path.GetFileName(Name);
            }
        }

        public virtual BaseFile OpenFile(string fname, int mode)
        {

            // Reindexes first so the offsets match the file as it is now on disk.
            if (fc.Changed)
                Refresh();

            if (mode != 0)
                throw new Exception("Cannot write file inside container");

            if (!Files.ContainsKey(fname))
                throw new Exception("File not found " + fname);

            FInfo fi = Files[fname];

            // SubFile opens Name again by itself, so each returned file has its own stream
            // positioned at the entry's offset.
            return new SubFile(Name, fname, fi.offs, fi.size);
        }

        public virtual bool ChDir(string d)
        {
            // Null or empty moves to the root; any other value must be an exact element of Dirs,
            // and List.Contains compares with case, unlike the Files index.
            if (!string.IsNullOrEmpty(d) && !Dirs.Contains(d))
                return false;
            CurDir = d ?? string.Empty;
            return true;
        }

        public virtual void RenameFile(string fname, string newname)
        {

        }

        public bool FileExists(string fname)
        {
            return Files.ContainsKey(fname);
        }

        public virtual Dictionary<string, FInfo> ListFiles
        {
            get
            {
                if (fc.Changed)
                    Refresh();

                tmpflist.Clear();
                string path = CurDir;
                // Example: CurDir mat gives the prefix mat\, so key mat\a.mat is listed as a.mat,
                // while mat\sub\b.mat is skipped because a backslash follows the prefix.
                if (!string.IsNullOrEmpty(path))
                    path = path + "\\";

                foreach (string s in Files.Keys)
                {
                    if (!s.StartsWith(path, StringComparison.InvariantCultureIgnoreCase))
                        continue;

                    if (!IsLastInPath(s, path.Length))
                        continue;

                    tmpflist.Add(GetDirAt(s, path.Length), Files[s]);
                }

                return tmpflist; 
            }
        }

        public bool IsLastInPath(string path, int p)
        {
            // True when no backslash occurs at or after index p, meaning the entry sits directly
            // in the folder named by the first p characters.
            return path.IndexOf('\\', p) == -1;
        }

        public string GetDirAt(string path, int p)
        {
            // Returns the segment from p up to the next backslash or the end: ("mat\sub\b.mat", 4)
            // gives "sub".
            int i = path.IndexOf('\\', p);
            if (i == -1)
                return path.Substring(p);
            return path.Substring(p, i - p);
        }

        public virtual List<string> ListDirs
        {
            get
            {
                if (fc.Changed)
                    Refresh();

                tmpdlist.Clear();
                string path = CurDir;
                if (!string.IsNullOrEmpty(path))
                    path = path + "\\";

                foreach (string s in Dirs)
                {
                    if (!s.StartsWith(path, StringComparison.InvariantCultureIgnoreCase))
                        continue;

                    if (!IsLastInPath(s, path.Length))
                        continue;

                    tmpdlist.Add(GetDirAt(s, path.Length));

                }

                return tmpdlist;
            }
        }

        public virtual FInfo GetFileInfo(string fname)
        {
            if (!Files.ContainsKey(fname))
                return null;
            return Files[fname];
        }

        public virtual bool AddFiles(List<string> addFiles)
        {
            // create a temp file..
            string tmpname = FileOperations.ChangeFileExt(Name, ".tmp");

            // let's create it the gob

            using (ContainerCreator gc = GetContainerCreator(tmpname))
            {
                // new files replace the old ones, therefore we need to remove the old 
                // ones that existed before
                Dictionary<string, FInfo> new_list = new Dictionary<string, FInfo>(Files, StringComparer.InvariantCultureIgnoreCase);

                // Starting from a copy of the current index, an existing entry keyed by the new
                // file's bare name is dropped, and the new disk path is added with a null FInfo,
                // which marks it for reading from disk below. A path listed twice in addFiles
                // makes Dictionary.Add throw.
                foreach (string newfile in addFiles)
                {
                    string fname = FileOperations.ExtractName(newfile);
                    if (Files.ContainsKey(fname))
                        new_list.Remove(fname);

                    new_list.Add(newfile, null);
                }

                // The header receives the keys in the same order the loop below enumerates them,
                // since new_list is not modified in between.
                gc.PrepareHeader(new List<string>(new_list.Keys));
                foreach (string f in new_list.Keys)
                {
                    BaseFile bf;
                    // Entries with an FInfo are copied out of this container through OpenFile;
                    // null ones are opened from disk by their full path.
                    if (new_list[f] != null)
                        bf = OpenFile(f, 0);
                    else
                        bf = FileOperations.OpenFileRead(f);

                    gc.AddFile(bf);
                }
            }

            //when ok, delete the GOB and rename the tmp
            FileOperations.BackUpFile(Name);

            // Runs after the creator has been disposed, so the temporary file is closed before it
            // is moved over the original.
            File.Delete(Name);
            File.Move(tmpname, Name);

            Refresh();

            return true;
        }
        public virtual bool DeleteFiles(List<string> files)
        {
            return false;
        }

        public virtual bool AddFile(string fname)
        {
            List<string> l = new List<string>();
            l.Add(fname);
            return AddFiles(l);
        }
        public bool DeleteFile(string fname)
        {
            List<string> l = new List<string>();
            l.Add(fname);
            return DeleteFiles(l);
        }

        protected virtual void ClearIndex()
        {
            Files.Clear();
        }

        ~ContainerFile()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool disposed = false;

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            disposed = true;
        }
    }
}
