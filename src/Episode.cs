/*
 * Reads an episode description from a stream: a quoted title line, a type number and a count, then
 * one entry per row until the stream ends, an empty token or "end" is reached. Each row sets every
 * field of an Entry, and the finished list is sorted by level number. The title-and-type
 * constructor instead starts with no entries.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace Valvilio
{
    public class Episode
    {
        public enum EpisodeType
        {
            Singleplayer = 1,
            JediTraining = 2,
            CaptureTheFlag = 8,
        }

        public enum EntryType
        {
            Level,
            Cutscene,
            Decide
        }

        /// <summary>
        /// One row of the episode list; the -1 and "invalid" defaults stay only when an Entry is
        /// built directly, since the stream constructor sets every field.
        /// </summary>
        public class Entry
        {
            public EntryType Type = EntryType.Level;
            public int ID = -1; // Level only
            public int CDSong = -1;
            public int Level = -1;
            public string File = "invalid";
            public int LightPow = -1; // Level only
            public int DarkPow = -1; // Level only
            public int GotoA = -1; // Decide only
            public int GotoB = -1; // Decide only
        }

        public Episode(string _Title, EpisodeType _Type)
        {
            Title = _Title;
            Type = _Type;
        }

        public Episode(Stream s)
        {
            Tokenizer tok = new Tokenizer(s);

            // Double quotes are trimmed from both ends of the whole line, so a line "Main" yields
            // Main.
            Title = tok.ReadLine().Trim(new char[] { '"' });

            // One token is skipped before the type number, and again before the count.
            tok.EatToken();
            Type = (EpisodeType)tok.ReadInt();

            tok.EatToken();
            int num = tok.ReadInt();

            while (!tok.EndOfStream)
            {
                string id = tok.ReadToken();
                // Parsing stops at the first empty token or "end" in any letter case, whatever
                // count was read above.
                if (string.IsNullOrEmpty(id) || id.Equals("end", StringComparison.InvariantCultureIgnoreCase)) break;

                Episode.Entry ent = new Entry();
                // The token's last character is dropped before parsing, so "10:" gives ID 10. A
                // remainder that is not an integer makes int.Parse throw out of the constructor.
                ent.ID = int.Parse(id.Substring(0, id.Length - 1));
                ent.CDSong = tok.ReadInt();
                ent.Level = tok.ReadInt();
                string type = tok.ReadToken();
                if (type.Equals("cut", StringComparison.InvariantCultureIgnoreCase))
                {
                    ent.Type = EntryType.Cutscene;
                }
                else if (type.Equals("decide", StringComparison.InvariantCultureIgnoreCase))
                {
                    ent.Type = EntryType.Decide;
                }
                else
                {
                    // Any kind word other than cut or decide makes the entry a Level.
                    ent.Type = EntryType.Level;
                }

                ent.File = tok.ReadToken();
                ent.LightPow = tok.ReadInt();
                ent.DarkPow = tok.ReadInt();
                ent.GotoA = tok.ReadInt();
                ent.GotoB = tok.ReadInt();

                this.Entries.Add(ent);

            }

            // Sorts ascending by Level; List.Sort is not stable, so entries sharing a Level may
            // come out in any order.
            this.Entries.Sort((a, b) =>
            {
                if (a.Level < b.Level) return -1;
                if (a.Level == b.Level) return 0;
                return 1;
            });
        }

        public EpisodeType Type;
        public string Title = string.Empty;
        public List<Entry> Entries = new List<Entry>();
    }
}
