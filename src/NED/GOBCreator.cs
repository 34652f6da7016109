using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Valvilio.NED
{
    /// <summary>
    /// Writes a GOB of the old form: "GOB\x0A", the index offset, the data, then the index at the
    /// end (13-character names, no folders). GOB2Creator writes the new form through the same
    /// code. PrepareHeader takes every name first; AddFile then takes the files in that order and
    /// disposes each; Dispose writes the index and closes the file.
    /// </summary>
    public class GOBCreator : ContainerCreator
    {
        protected readonly bool newForm;
        List<string> names;
        List<long> offsets = new List<long>();
        List<long> lengths = new List<long>();
        bool finished;

        public GOBCreator(string name)
            : this(name, false)
        {
        }

        protected GOBCreator(string name, bool newForm)
            : base(name)
        {
            this.newForm = newForm;
        }

        int EntrySize
        {
            get { return 8 + (newForm ? GOB.NewFormNameLength : GOB.OldFormNameLength); }
        }

        public override void PrepareHeader(List<string> newfiles)
        {
            if (names != null)
                throw new InvalidOperationException("PrepareHeader called twice");
            names = new List<string>();
            foreach (string n in newfiles)
                names.Add(ValidateName(n));

            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            if (newForm)
            {
                bw.Write(Encoding.ASCII.GetBytes("GOB "));
                bw.Write((uint)GOB.NewFormVersion);
                bw.Write((uint)12);
                // The index goes right after the header; its room is kept free until Dispose.
                bw.Write(new byte[4 + names.Count * EntrySize]);
            }
            else
            {
                bw.Write(Encoding.ASCII.GetBytes("GOB\x0A"));
                bw.Write((uint)0);
            }
            bw.Flush();
            cf.Write(ms.ToArray());
        }

        /// <summary>
        /// Copies the whole of f, from its start, as the next entry, then disposes f.
        /// </summary>
        public override void AddFile(BaseFile f)
        {
            if (names == null)
                throw new InvalidOperationException("PrepareHeader must come before AddFile");
            if (offsets.Count >= names.Count)
                throw new InvalidOperationException("more files added than PrepareHeader named");
            try
            {
                f.Position = 0;
                byte[] data = f.Read(f.Length);
                offsets.Add(cf.Position);
                lengths.Add(data.Length);
                cf.Write(data);
            }
            finally
            {
                f.Dispose();
            }
        }

        /// <summary>
        /// The stored form of a name. A container path "x.gob&gt;mat\a.mat" keeps its inner path.
        /// A disk path inside the project folder keeps its path relative to that folder; any other
        /// disk path keeps its file name only. GOB.ValidateName then applies the form's rules.
        /// </summary>
        public override string ValidateName(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("empty GOB entry name");
            string n = name;
            int gt = n.IndexOf('>');
            if (gt != -1)
                n = n.Substring(gt + 1);
            else if (Path.IsPathRooted(n) || n.IndexOf(':') != -1)
            {
                string proj = GlobalVars.ProjectDir;
                string rel = null;
                if (!string.IsNullOrEmpty(proj))
                {
                    string full = Path.GetFullPath(n);
                    string root = Path.GetFullPath(proj).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    if (full.StartsWith(root, StringComparison.InvariantCultureIgnoreCase))
                        rel = full.Substring(root.Length);
                }
                n = rel ?? GOB.GetFileName(n);
            }
            return GOB.ValidateName(n, newForm);
        }

        void Finish()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write((uint)offsets.Count);
            for (int i = 0; i < offsets.Count; i++)
                GOB.WriteIndexEntry(bw, names[i], offsets[i], lengths[i], newForm);
            bw.Flush();

            if (newForm)
            {
                cf.Position = 12;
                cf.Write(ms.ToArray());
            }
            else
            {
                int indexOffset = cf.Position;
                cf.Write(ms.ToArray());
                cf.Position = 4;
                cf.Write(BitConverter.GetBytes((uint)indexOffset));
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && !finished)
                {
                    finished = true;
                    if (names == null)
                        PrepareHeader(new List<string>());
                    Finish();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
