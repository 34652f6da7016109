/*
 * Adapts an arbitrary Stream to BaseFile; OpenGameFile uses it for embedded resources when no file
 * is found on disk or in a container. Length and Position use Stream.Length and Stream.Position,
 * which throw NotSupportedException on a stream that cannot seek.
 */
using System.IO;

namespace Valvilio.NED
{
    public class StreamFile :
        BaseFile
    {
        public Stream f;

        public StreamFile(Stream _f)
        {
            f = _f;
        }

        /// <summary>
        /// These factories return DiskFile objects, as DiskFile's own do, not StreamFile ones.
        /// </summary>
        public static DiskFile OpenRead(string path)
        {
            return (new DiskFile(File.OpenRead(path)));
        }

        public static DiskFile OpenWrite(string path)
        {
            return (new DiskFile(File.Create(path)));
        }

        public override string FullName
        {
            get
            {
                // There is no file name, so both names are the fixed text "stream".
                return "stream";
            }
        }

        public override string ShortName
        {
            get
            {
                return "stream";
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

        public override byte[] Read(int count)
        {
            byte[] buf = new byte[count];
            f.Read(buf, 0, count);
            return buf;
        }

        public override void Write(byte[] buf)
        {
            f.Write(buf, 0, buf.Length);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
                f.Dispose();
        }
    }
}
