/*
 * Presents one entry of a container as a read-only file by opening the container's disk file
 * separately and mapping Position onto the entry's byte range. FullName takes the container>entry
 * form, so ShortName yields the bare entry name, as res.gob>mat\a.mat gives a.mat.
 */
using System;

namespace Valvilio.NED
{
    public class SubFile : BaseFile
    {
        public int off, size;
        public BaseFile f;
        public string Name;

        public SubFile(string fn, string name, int apos, int asize)
        {
            Name = fn + ">" + name;
            off = apos;
            size = asize;

            // fn is a disk path without '>', so this opens a DiskFile that this SubFile owns and
            // closes in Dispose.
            f = FileOperations.OpenFileRead(fn);
            f.Position = off;
        }

        public override string FullName
        {
            get
            {
                return Name;
            }
        }

        public override string ShortName
        {
            get
            {
                return FileOperations.ExtractName(Name);
            }
        }

        public override byte[] Read(int count)
        {
            return f.Read(count);
        }

        public override void Write(byte[] buf)
        {
            throw new Exception("subfile doesnt support writing");
        }

        public override int Length
        {
            get { return size; }
        }

        public override int Position
        {
            // Positions are relative to the entry start: with off 1000, an underlying position of
            // 1040 reads as 40, and setting 0 seeks the container to 1000.
            get { return f.Position - off; }
            set { f.Position = value + off; }
        }
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
                f.Dispose();
        }
    }
}
