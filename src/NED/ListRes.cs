/*
 * Gathers the resource file names listed in a JKL level's resource sections into the caller's
 * list, without duplicates. The file is read whole into memory. Then, for each section name in
 * turn, the tokenizer seeks to that section's header and reads entry lines until it reaches End or
 * an empty line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Valvilio.NED
{
    public static class ListRes
    {
        public static void LoadJKLLists(string name, ref List<string> checklist)
        {
            // There is no try/catch here, so a failed open throws to the caller instead of
            // returning quietly.
            Stream stream = null;
            using (BaseFile fi = FileOperations.OpenFileRead(name))
            {
                stream = new MemoryStream(fi.Read(fi.Length));
            }
            Tokenizer tok = new Tokenizer(stream);
            /*JKL has different sections. Each lists resources, which we need for our checking
             * List looks like this

SECTION: sounds
3
0       staples.wav
2       spliton.wav
3       splitoff.wav
End
             */

            string[] skipl = { "sounds", "materials", "models", "aiclass", "sprites", "keyframes", "animclass", "soundclass", "cogscripts" };
            foreach (string s in skipl)
            {
                if (tok.SeekToLine("section: " + s))
                {
                    tok.EatLine(1);
                    while (true)
                    {
                        string str = tok.ReadLine();
                        if (string.IsNullOrEmpty(str) || str.Equals("end", StringComparison.InvariantCultureIgnoreCase))
                            break;

                        // An entry is normally an index followed by a name, so the name is
                        // parts[1]; a single-token line is taken whole. For "0       staples.wav",
                        // res is "staples.wav".
                        string[] parts = str.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                        string res;
                        if (parts.Length == 1)
                            res = parts[0];
                        else
                            res = parts[1];

                        // Duplicates are detected ignoring case, so "Staples.WAV" after
                        // "staples.wav" is not added. Names already in checklist on entry also
                        // count as duplicates.
                        if (!checklist.Contains(res, StringComparer.InvariantCultureIgnoreCase))
                            checklist.Add(res);
                    }
                }
            }
        }
    }
}
