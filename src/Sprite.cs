/*
 * Parses a whitespace-tokenized sprite definition into a list of entries. Each entry is a material
 * name followed by a fixed sequence of integer, double and vector fields. Parsing stops at end of
 * stream or at an empty name. It also stops, returning from the constructor, at a name with any
 * character outside 32..126. Entries parsed before the stop are kept.
 */
using System.Collections.Generic;
using System.IO;
using System;

namespace Valvilio
{
    public class Sprite
    {
        public List<Entry> Entries = new List<Entry>();
        public Sprite(string n, Stream s)
        {
            Tokenizer tkizer = new Tokenizer(s);
            while (!tkizer.EndOfStream)
            {
                string mat = tkizer.ReadToken();
                foreach (char c in mat)
                {
                    // The constructor returns here, keeping every entry already added.
                    if (c < 32 || c > 126)
                        return;
                }
                if (string.IsNullOrEmpty(mat))
                    break;
                Entry e = new Entry();
                e.Material = mat;
                // The read order is the field order in the file, so reordering these lines changes
                // how the data is parsed.
                e.Type = tkizer.ReadInt();
                e.Width = tkizer.ReadDouble();
                e.Height = tkizer.ReadDouble();
                e.Geo = tkizer.ReadInt();
                e.Light = tkizer.ReadInt();
                e.Tex = tkizer.ReadInt();
                e.ExtraLight = tkizer.ReadDouble();
                e.Offset = tkizer.ReadVec3();
                Entries.Add(e);
            }
        }
        public class Entry
        {
            public string Material;
            public int Type = 0;
            public double Width = 0;
            public double Height = 0;
            public int Geo = 0;
            public int Light = 0;
            public int Tex = 0;
            public double ExtraLight = 0;
            public Vec3 Offset;
        }
    }
}
