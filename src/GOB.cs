using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Valvilio
{
    /// <summary>
    /// Read-only view of a GOB archive, in either form: the new one ("GOB ", version, index offset;
    /// entries with 128-character inner paths) or the old one ("GOB\x0A", index offset; entries
    /// with 13-character names). Entry names are inner paths with '\' separators, for example
    /// "mat\wall.mat"; lookups ignore case and accept '/' as well. A missing file gives an empty
    /// archive instead of an exception, since Program opens assets.gob whether or not it exists; a
    /// file that is present but is not a GOB throws InvalidDataException.
    /// The index is read once, when the archive is made; the file is not kept open: each read
    /// opens it.
    /// </summary>
    public partial class GOB : IDisposable, IEnumerable<string>
    {
        public string path;
        public bool IsCore, IsStock;

        public string Path
        {
            get { return path; }
        }

        /// <summary>
        /// One index entry: inner path ('\' separators), byte offset and length in the file.
        /// </summary>
        public struct IndexEntry
        {
            public string Name;
            public long Offset, Length;

            public IndexEntry(string name, long offset, long length)
            {
                Name = name;
                Offset = offset;
                Length = length;
            }
        }

        public const int NewFormVersion = 0x14;
        public const int NewFormNameLength = 128;
        public const int OldFormNameLength = 13;

        /// <summary>
        /// Names are stored and read as Latin-1, one byte a character.
        /// </summary>
        public static readonly Encoding NameEncoding = Encoding.GetEncoding(28591);

        // Replaced as a whole, never changed in place, so an enumeration can go on while the
        // archive is disposed.
        string[] names = new string[0];
        Dictionary<string, IndexEntry> entries = new Dictionary<string, IndexEntry>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> byFileName = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly object sync = new object();

        /// <summary>
        /// True when the archive was read in the new ("GOB ") form.
        /// </summary>
        public bool IsNewForm { get; private set; }

        public GOB(bool isCore, string path)
        {
            this.path = path;
            IsCore = isCore;
            IsStock = isCore;
            ReadIndexFromFile();
        }

        /// <summary>
        /// The entry's bytes in a new MemoryStream at position 0, or null when the archive has no
        /// such entry (or is disposed, or its file is gone).
        /// </summary>
        public MemoryStream this[string name]
        {
            get
            {
                byte[] data = ReadEntry(name);
                if (data == null)
                    return null;
                return new MemoryStream(data, 0, data.Length, false, true);
            }
        }

        /// <summary>
        /// The inner path of the first entry (in index order) whose file name equals the file name
        /// of name, ignoring case and folders on either side, or null: FindFile("a.mat") and
        /// FindFile("3do/mat/A.MAT") both find "mat.mat".
        /// </summary>
        public string FindFile(string name)
        {
            string fileName = GetFileName(name);
            if (string.IsNullOrEmpty(fileName))
                return null;
            lock (sync)
            {
                string inner;
                return byFileName.TryGetValue(fileName, out inner) ? inner : null;
            }
        }

        /// <summary>
        /// Inner paths of the entries whose extension is ext, ignoring case; ext may be given with
        /// or without its dot (".jkl" or "jkl").
        /// </summary>
        public string[] GetFilesWithExtension(string ext)
        {
            if (ext == null)
                ext = string.Empty;
            if (ext.Length > 0 && ext[0] != '.')
                ext = "." + ext;
            List<string> result = new List<string>();
            foreach (string name in this)
            {
                string fileName = GetFileName(name);
                int dot = fileName.LastIndexOf('.');
                string e = dot == -1 ? string.Empty : fileName.Substring(dot);
                if (e.Equals(ext, StringComparison.OrdinalIgnoreCase))
                    result.Add(name);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Enumerates the inner paths in index order, each name once. The enumeration runs over
        /// the index as it was when it began, even if the archive is disposed meanwhile.
        /// </summary>
        public IEnumerator<string> GetEnumerator()
        {
            string[] snapshot;
            lock (sync)
            {
                snapshot = names;
            }
            return ((IEnumerable<string>)snapshot).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            lock (sync)
                ClearIndex();
        }

        /// <summary>
        /// Inner path form of a name: '/' becomes '\' and leading separators are dropped.
        /// </summary>
        public static string NormalizeName(string name)
        {
            if (name == null)
                return null;
            return name.Replace('/', '\\').TrimStart('\\');
        }

        /// <summary>
        /// The part after the last '\' or '/', so "mat\a.mat" gives "a.mat" on every platform
        /// (Path.GetFileName splits only on the platform's own separators).
        /// </summary>
        public static string GetFileName(string name)
        {
            if (name == null)
                return null;
            int i = name.LastIndexOfAny(new char[] { '\\', '/' });
            return i == -1 ? name : name.Substring(i + 1);
        }

        /// <summary>
        /// Reads the index of either form from s (positioned anywhere; it must be seekable). Entries
        /// that point past the end of the stream are skipped with a warning. Names are cut at their
        /// first NUL and normalized with NormalizeName.
        /// </summary>
        public static List<IndexEntry> ReadIndex(Stream s, out bool newForm)
        {
            BinaryReader br = new BinaryReader(s);
            s.Position = 0;
            if (s.Length < 8)
                throw new InvalidDataException("GOB too short");
            byte[] magic = br.ReadBytes(4);
            if (magic[0] != 'G' || magic[1] != 'O' || magic[2] != 'B')
                throw new InvalidDataException("not a GOB archive");

            newForm = magic[3] == ' ';
            long indexOffset;
            int nameLength;
            if (newForm)
            {
                if (s.Length < 12)
                    throw new InvalidDataException("GOB header too short");
                br.ReadUInt32(); // version
                indexOffset = br.ReadUInt32();
                nameLength = NewFormNameLength;
            }
            else
            {
                indexOffset = br.ReadUInt32();
                nameLength = OldFormNameLength;
            }

            if (indexOffset + 4 > s.Length)
                throw new InvalidDataException("GOB index offset past the end of the file");
            s.Position = indexOffset;
            long count = br.ReadUInt32();
            long entrySize = 8 + nameLength;
            if (indexOffset + 4 + count * entrySize > s.Length)
                throw new InvalidDataException("GOB index runs past the end of the file");

            List<IndexEntry> list = new List<IndexEntry>((int)count);
            for (long i = 0; i < count; i++)
            {
                long offset = br.ReadUInt32();
                long length = br.ReadUInt32();
                byte[] nb = br.ReadBytes(nameLength);
                int end = Array.IndexOf(nb, (byte)0);
                if (end == -1)
                    end = nb.Length;
                string name = NormalizeName(NameEncoding.GetString(nb, 0, end).Trim());
                if (string.IsNullOrEmpty(name))
                    continue;
                if (offset + length > s.Length)
                {
                    Log.Warning("GOB entry " + name + " lies past the end of the archive; skipped");
                    continue;
                }
                list.Add(new IndexEntry(name, offset, length));
            }
            return list;
        }

        /// <summary>
        /// Writes a whole archive in one go: the new form with the index right after the 12-byte
        /// header, or the old form with the index at the end. Names are checked with
        /// ValidateName.
        /// </summary>
        public static void WriteArchive(Stream s, IList<KeyValuePair<string, byte[]>> files, bool newForm)
        {
            List<string> validated = new List<string>();
            foreach (var kv in files)
                validated.Add(ValidateName(kv.Key, newForm));

            BinaryWriter bw = new BinaryWriter(s);
            long start = s.Position;
            long entrySize = 8 + (newForm ? NewFormNameLength : OldFormNameLength);
            long[] offsets = new long[files.Count];

            if (newForm)
            {
                bw.Write(Encoding.ASCII.GetBytes("GOB "));
                bw.Write((uint)NewFormVersion);
                bw.Write((uint)12);
                long dataStart = 12 + 4 + files.Count * entrySize;
                s.Position = start + dataStart;
            }
            else
            {
                bw.Write(Encoding.ASCII.GetBytes("GOB\x0A"));
                bw.Write((uint)0);
            }

            for (int i = 0; i < files.Count; i++)
            {
                offsets[i] = s.Position - start;
                byte[] data = files[i].Value ?? new byte[0];
                bw.Write(data);
            }

            long end = s.Position;
            long indexOffset = newForm ? 12 : end - start;
            s.Position = start + indexOffset;
            WriteIndex(bw, validated, offsets, files, newForm);
            long after = s.Position;
            if (!newForm)
            {
                s.Position = start + 4;
                bw.Write((uint)indexOffset);
            }
            s.Position = Math.Max(end, after);
            bw.Flush();
        }

        static void WriteIndex(BinaryWriter bw, List<string> names, long[] offsets, IList<KeyValuePair<string, byte[]>> files, bool newForm)
        {
            bw.Write((uint)names.Count);
            for (int i = 0; i < names.Count; i++)
                WriteIndexEntry(bw, names[i], offsets[i], files[i].Value == null ? 0 : files[i].Value.Length, newForm);
        }

        /// <summary>
        /// One index entry: offset, length and the NUL-padded name of the form's fixed width.
        /// </summary>
        public static void WriteIndexEntry(BinaryWriter bw, string name, long offset, long length, bool newForm)
        {
            if (offset > uint.MaxValue || length > uint.MaxValue)
                throw new IOException("GOB entries must lie within the first 4 GB");
            bw.Write((uint)offset);
            bw.Write((uint)length);
            byte[] nb = new byte[newForm ? NewFormNameLength : OldFormNameLength];
            byte[] src = NameEncoding.GetBytes(name);
            Array.Copy(src, nb, Math.Min(src.Length, nb.Length - 1));
            bw.Write(nb);
        }

        /// <summary>
        /// The name as it is stored. The new form keeps the inner path ('\' separators, no leading
        /// separator, no drive or "..") and allows 127 characters; the old form has no folders, so
        /// only the file name is kept, at most 12 characters. Throws ArgumentException for a name
        /// that can't be stored.
        /// </summary>
        public static string ValidateName(string name, bool newForm)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("empty GOB entry name");
            string n = NormalizeName(name);
            if (!newForm)
                n = GetFileName(n);
            else
            {
                int colon = n.IndexOf(':');
                if (colon != -1)
                    n = n.Substring(colon + 1).TrimStart('\\');
                foreach (string part in n.Split('\\'))
                    if (part == "..")
                        throw new ArgumentException("GOB entry name may not leave the archive: " + name);
            }
            int max = (newForm ? NewFormNameLength : OldFormNameLength) - 1;
            if (n.Length == 0 || n.Length > max || NameEncoding.GetByteCount(n) > max)
                throw new ArgumentException("GOB entry name must have 1 to " + max + " characters: " + name);
            if (n.IndexOf('\0') != -1)
                throw new ArgumentException("GOB entry name may not contain NUL: " + name);
            return n;
        }

        byte[] ReadEntry(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            lock (sync)
            {
                IndexEntry e;
                if (!entries.TryGetValue(NormalizeName(name), out e))
                    return null;
                try
                {
                    using (FileStream fs = OpenShared(path))
                    {
                        if (e.Offset + e.Length > fs.Length)
                            return null;
                        byte[] data = new byte[e.Length];
                        fs.Position = e.Offset;
                        int got = 0;
                        while (got < data.Length)
                        {
                            int n = fs.Read(data, got, data.Length - got);
                            if (n <= 0)
                                return null;
                            got += n;
                        }
                        return data;
                    }
                }
                catch (IOException)
                {
                    return null;
                }
                catch (UnauthorizedAccessException)
                {
                    return null;
                }
            }
        }

        static FileStream OpenShared(string p)
        {
            return new FileStream(p, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        }

        void ClearIndex()
        {
            names = new string[0];
            entries.Clear();
            byFileName.Clear();
        }

        void ReadIndexFromFile()
        {
            ClearIndex();
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return;

            List<IndexEntry> list;
            bool newForm;
            using (FileStream fs = OpenShared(path))
                list = ReadIndex(fs, out newForm);
            IsNewForm = newForm;

            // A name listed twice keeps its first place in the order and the data of its last
            // entry.
            List<string> order = new List<string>();
            foreach (IndexEntry e in list)
            {
                if (!entries.ContainsKey(e.Name))
                {
                    order.Add(e.Name);
                    string fileName = GetFileName(e.Name);
                    if (!byFileName.ContainsKey(fileName))
                        byFileName[fileName] = e.Name;
                }
                entries[e.Name] = e;
            }
            names = order.ToArray();
        }
    }
}
