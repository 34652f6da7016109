/*
 * Collects the cog file names listed in an items data file. Each line containing cog= adds the
 * text that follows it to COGs, and reading stops at the first empty line or at the end of the
 * stream.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Valvilio.NED
{
    public class ItemsDatFile
    {
        public List<string> COGs = new List<string>();

        public void Load(string fname)
        {
            // The list is cleared before opening the file, so a failed open leaves it empty rather
            // than holding names from a previous load.
            COGs.Clear();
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
                // The match is case-insensitive and can fall anywhere in the line. For "x
                // cog=door.cog", ia is 2 and the substring starts at 6, giving "door.cog".
                // Everything after the marker is kept, up to the end of the line.
                int ia = str.IndexOf("cog=", StringComparison.InvariantCultureIgnoreCase);
                if (ia != -1)
                    COGs.Add(str.Substring(ia + 4));
            }
        }
    }
}
