/*
 * Collects the material names from the model resource section of a 3DO file into mats. An
 * unreadable file or a missing section leaves mats empty.
 */
using System.Collections.Generic;
using System.IO;

namespace Valvilio.NED
{
    public class T3DOFile
    {
        public List<string> mats = new List<string>();

        public void Load(string fname)
        {
            mats.Clear();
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
            if (tok.SeekToLine("section: modelresource"))
            {
                // One token before the count is skipped. Each of the cnt entries then skips one
                // token and keeps the next as the material name.
                tok.EatToken(1);
                int cnt = tok.ReadInt();
                for (int i = 0; i < cnt; i++)
                {
                    tok.EatToken(1);
                    string name = tok.ReadToken();
                    mats.Add(name);
                }
            }
        }
    }
}
