/*
 * Defines a byte-level file abstraction with reading, writing and seeking, plus a disk-backed
 * implementation. Callers open a DiskFile through its static factories, move Position, and Read or
 * Write whole byte arrays; Length and Position are exposed as int. Derived classes own an
 * underlying stream and release it in their Dispose(bool) override, after calling the base, which
 * only marks the object disposed.
 */
using System;
using System.IO;

namespace Valvilio.NED
{
    public abstract class BaseFile : IDisposable
    {
        private bool disposed;

        public Stream GetStream()
        {
            // Reads Length bytes starting at the current Position, so a caller wanting the whole
            // content must set Position to 0 first; the MemoryStream wraps the freshly read array,
            // so later reads or writes on this file do not affect it.
            return new MemoryStream(Read(Length));
        }

        public abstract string FullName { get; }
        public abstract string ShortName { get; }
        public abstract byte[] Read(int count);
        public abstract void Write(byte[] buf);
        public abstract int Length { get; }
        public abstract int Position { get; set; }

        ~BaseFile()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;
        
            // Only records disposal; releasing the stream is left to the overrides.
            disposed = true;
        }
    }

    public class DiskFile : 
        BaseFile
    {
        public FileStream f;
        
        public DiskFile(FileStream _f)
        {
            f = _f;
        }

        public static DiskFile OpenRead(string path)
        {
            return (new DiskFile(File.OpenRead(path)));
        }

        /// <summary>
        /// File.Create truncates an existing file to zero length or creates a new one.
        /// </summary>
        public static DiskFile OpenWrite(string path)
        {
            return (new DiskFile(File.Create(path)));
        }

        public override string FullName
        {
            get 
            { 
                return f.Name;
            }
        }

        public override string ShortName
        {
            get
            {
                return Path.GetFileName(FullName);
            }
        }

        public override int Length
        {
            get { return (int)f.Length; }
        }

        public override int Position
        {
            get { return (int)f.Position; }
            set { f.Position = value; }
        }

        public override byte [] Read(int count)
        {
            byte [] buf = new byte [count];
            f.Read(buf, 0, count);
            return buf;
        }

        public override void Write(byte [] buf)
        {
            f.Write(buf, 0, buf.Length);
        }

        protected override void Dispose (bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
                f.Dispose();
        }
    }
}
