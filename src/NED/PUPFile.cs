using System;
using System.Collections.Generic;
using System.IO;

namespace Valvilio.NED
{
    public class PUPFile
    {
        public List<string> keys = new List<string>();

        /// <summary>
        /// Keeps the second token of each line when its extension is .key, in any case; stops at the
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
                // An entry line is "name keyfile flags lowpri highpri", as Puppet reads it.
                string[] parts = str.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length >= 2 && FileOperations.ExtractExt(parts[1]).Equals(".key", StringComparison.InvariantCultureIgnoreCase))
                    keys.Add(parts[1]);
            }
        }
    }
}
