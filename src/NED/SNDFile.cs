/*
 * Lists the wav names from a sound file. The second whitespace-separated token of each line goes
 * into wavs, until an empty line or the end of the stream.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Valvilio.NED
{
    public class SNDFile
    {
        public List<string> wavs = new List<string>();

        public void Load(string fname)
        {
            // The list is cleared up front, so an unreadable file leaves wavs empty instead of
            // holding the previous load.
            wavs.Clear();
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

                string[] parts = str.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                // Lines with fewer than two tokens are skipped. For "0 door.wav", parts[1] is
                // "door.wav".
                if (parts.Length >= 2)
                {
                    wavs.Add(parts[1]);
                }
            }
        }
    }
}
