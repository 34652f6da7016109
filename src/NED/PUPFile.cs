using System;
using System.Collections.Generic;
using System.IO;

namespace Valvilio.NED
{
    public class PUPFile
    {
        public List<string> keys = new List<string>();

        /// <summary>
        /// Keeps the first token of each line when its extension is .key, in any case; stops at the
        /// first empty line.
        /// </summary>
        public void Load(string fname)
        {
            keys.Clear();
            Stream stream;
            try
            {
                using (BaseFile fi = FileOperations.OpenGameFile(fname))
                {
                    stream = new MemoryStream(fi.Read(fi.Length));
                }
            }
            catch
            {
                return;
            }

            Tokenizer tok = new Tokenizer(stream);
            while (!tok.EndOfStream)
            {
                string str = tok.ReadLine();
                if (string.IsNullOrEmpty(str))
                    break;
                int ia = str.IndexOfAny(new char[] { ' ', '\t' });
                // A line with no space or tab is skipped, even if it is a bare key name.
                if (ia != -1)
                {
                    string down = str.Substring(0, ia);
                    if (FileOperations.ExtractExt(down).Equals(".key", StringComparison.InvariantCultureIgnoreCase))
                        keys.Add(down);
                }
            }
        }
    }
}
