/*
 * Reads a models data file into two parallel lists, a3dos and snds. Index i of each list comes
 * from the same entry. If the file cannot be read, both lists are left as they were.
 */
using System.Collections.Generic;
using System.IO;

namespace Valvilio.NED
{
    public class ModelsDatFile
    {
        public List<string> snds = new List<string>();
        public List<string> a3dos = new List<string>();

        public void Load(string fname)
        {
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
            // One leading token is skipped before the entry count. Each entry then skips one token
            // and takes the next two as the model name and the sound name.
            tok.EatToken(1);
            int cnt = tok.ReadInt();
            for (int i = 0; i < cnt; i++)
            {
                tok.EatToken(1);
                a3dos.Add(tok.ReadToken());
                snds.Add(tok.ReadToken());
            }
        }
    }
}
