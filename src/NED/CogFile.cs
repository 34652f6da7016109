using System;
using System.IO;

namespace Valvilio.NED
{
    public class CogFile
    {

        public COGValues vals = new COGValues();

        /// <summary>
        /// Keeps every symbol; LoadNoLocals drops local and Msg symbols.
        /// </summary>
        public void Load(string fname)
        {
            LoadFile(fname, true);
        }

        public void LoadNoLocals(string fname)
        {
            LoadFile(fname, false);
        }

        public int Count
        {
            get
            {
                return vals.Count;
            }
        }

        public COGValue this[int i]
        {
            get 
            {
                return vals[i];
            }
        }

        void Clear()
        {
            vals.Clear();
        }


        /// <summary>
        /// Returns the next line with // comments cut and spaces and tabs trimmed, skipping lines
        /// that become blank; null at end or at a raw empty line.
        /// </summary>
        string GetLine(Tokenizer t)
        {
            while (!t.EndOfStream)
            {
                string str = t.ReadLine();
                if (string.IsNullOrEmpty(str))
                    break;
                int ia = str.IndexOf("//");
                if (ia != -1)
                    str = str.Substring(0, ia);
                str = str.Trim(new char[] { ' ', '\t' });
                if (string.IsNullOrEmpty(str))
                    continue;
                return str;
            }
            return null;
        }

        void LoadFile(string fname, bool locals)
        {
            // Cleared first, so a missing file leaves no symbols from a previous load.
            vals.Clear();
            MemoryStream stream = null;
            using (BaseFile fi = FileOperations.OpenGameFile(fname))
            {
                if (fi != null)
                    stream = new MemoryStream(fi.Read(fi.Length));
            }
            if (stream == null)
                return;

            Tokenizer tokb = new Tokenizer(stream);
            while (true)
            {
                string str = GetLine(tokb);
                if (string.IsNullOrEmpty(str))
                    break;
                // Lines before "symbols" are ignored.
                if (!str.Equals("symbols", StringComparison.InvariantCultureIgnoreCase))
                    continue;
                while (true)
                {
                    str = GetLine(tokb);
                    if (string.IsNullOrEmpty(str) || str.Equals("end", StringComparison.InvariantCultureIgnoreCase))
                        break;
                   COGValue val = COGValue.FromString(str);
                    if (val == null)
                    {
                        Log.Error("Couldnt parse symbol string into cogvalue: " + str);
                        // A bad symbol is logged and skipped; the rest still load.
                        continue;
                    }
                    if (!locals)
                    {
                        if (val.local == true)
                            continue;
                        if (val.cogType == COGType.Msg)
                            continue;//We don't care about taunts. If they're from outside cog, they'll be included via externs
                    }
                    vals.Add(val);
                }
                // Only the first symbols section is read.
                return;
            }
        }
    }
}
