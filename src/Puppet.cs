/*
 * Parses a token stream of animation settings into modes and a joint map, then answers lookups by
 * mode and submode. In the constructor, "mode N" opens a mode and "basedon N" gives it a fallback
 * mode. Every other token starts a five-field entry until "joints" switches all later pairs into
 * Joints, and "end" or an empty token stops parsing. GetEntry finds a submode by name in one mode
 * and falls back along basedOn, while GetAnyOfEntries collects entries by name across all modes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Valvilio
{
    public class Puppet
    {
        public enum ModeType
        {
            Invalid = -1,
            Default = 0,
            GunDrawn = 1,
            SaberDrawn = 2,
            UnarmedSwimming = 3,
            GunSwimming = 4,
            SaberSwimming = 5,
        }

        /// <summary>
        /// GetEntry matches members by name against entry names, so renaming a member changes which
        /// entry it finds. Values continue upward after each explicit one; for example, Windup = 38
        /// makes Holster 39 and DrawSaber 42.
        /// </summary>
        public enum SubModeType
        {
            Invalid = -1,
            Stand,      //00
            Walk,       //01
            Run,        //02
            WalkBack,   
            StrafeLeft, 
            StrafeRight,
            Death,      //06
            Death2,     //07
            Fire,       //08
            Hit,        //09
            Rising,     //10
            Drop,       //11
            Fall,       //12
            Activate,
            Leap,       //14
            Toss,       //15
            Place,
            Magic,      //17
            Fire2,      //18
            Choke,      //19
            Land,
            TurnLeft,   //21
            TurnRight,  //22
            CrouchBack, //23
            Fidget = 33,
            Fidget2,    //34
            Magic2,     //35
            Magic3,     //36
            Windup = 38,
            Holster,
            DrawFists,
            DrawGun,
            DrawSaber,
            Victory = 100,
        }

        public class Mode
        {
            public class Entry
            {
                public string Name = String.Empty;
                public string KEYFile = String.Empty;
                public Animation.Flag Flags;
                public int LowPriority;
                public int HighPriority;
            }
            public ModeType mode = ModeType.Invalid;
            /// <summary>
            /// Invalid means no fallback, and GetEntry returns null there.
            /// </summary>
            public ModeType basedOn = ModeType.Invalid;
            public List<Entry> Entries = new List<Entry>();
        }
        public ModeType CurrentMode;
        public SubModeType CurrentSubMode;

        public List<Mode> Modes = new List<Mode>();

        /// <summary>
        /// Filled from the joints section: the first integer of each pair is the key and the next
        /// is the value. A repeated key keeps its last value.
        /// </summary>
        public Dictionary<int, int> Joints = new Dictionary<int, int>();

        /// <summary>
        /// Results are ordered by names first, then Modes, then entries. A name found in several
        /// modes yields every match, and a name listed twice yields its matches twice.
        /// </summary>
        public Mode.Entry[] GetAnyOfEntries(IEnumerable<string> names)
        {
            List<Mode.Entry> ret = new List<Mode.Entry>();
            foreach (string s in names)
            {
                foreach (Mode m in Modes)
                {
                    foreach (Mode.Entry e in m.Entries)
                        if (s.Equals(e.Name, StringComparison.InvariantCultureIgnoreCase))
                            ret.Add(e);
                }
            }
            return ret.ToArray();
        }

        public Puppet.Mode.Entry GetEntry(ModeType mode, SubModeType subMode)
        {
            string reqName = subMode.ToString();
            // Only the first mode with the requested type is examined; later modes of the same
            // type are never reached.
            foreach (Mode m in Modes)
                if (m.mode == mode)
                {
                    foreach (Mode.Entry s in m.Entries)
                        if (s.Name.Equals(reqName, StringComparison.InvariantCultureIgnoreCase))
                            return s;
                    if (m.basedOn == ModeType.Invalid)
                        return null;
                    // Recursion follows the basedOn chain until the name matches or a mode without
                    // a fallback is reached. A fallback type with no mode in Modes falls through
                    // to the final null.
                    return GetEntry(m.basedOn, subMode);
                }
            return null;
        }


        public Puppet(string n, Stream s)
        {
            if (Program.DumpDebug)
            {
                // The stream must be seekable. Its text is written to a debug file, then Position
                // is rewound so the tokenizer starts where parsing began.
                long start = s.Position;
                StreamReader bitch = new StreamReader(s);
                File.WriteAllText("c:\\valvilio\\tmp\\" + n, bitch.ReadToEnd());
                s.Position = start;
            }
            Tokenizer tokenizer = new Tokenizer(s);
            bool jointSection = false;
            Mode currentMode = null;
            while (!tokenizer.EndOfStream)
            {
                string token = tokenizer.ReadToken();
                if (string.IsNullOrEmpty(token))
                    break;

                // Tokens after "end" are never read.
                if (token.Equals("end", StringComparison.InvariantCultureIgnoreCase))
                    break;

                if (token.Equals("mode", StringComparison.InvariantCultureIgnoreCase))
                {
                    currentMode = new Mode();
                    this.Modes.Add(currentMode);
                    currentMode.mode = (ModeType)tokenizer.ReadInt();
                    continue;
                }
                if (token.Equals("basedon", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Both basedon and plain entries need a mode token before them, because
                    // currentMode starts as null.
                    currentMode.basedOn = (ModeType)tokenizer.ReadInt();
                    continue;
                }
                if (token.Equals("joints", StringComparison.InvariantCultureIgnoreCase))
                {
                    // From here to the end, each token is read as a joint key followed by an
                    // integer value. No token switches back to entries, and int.Parse throws on a
                    // non-integer key.
                    jointSection = true;
                    continue;
                }

                if (!jointSection)
                {
                    // Entry fields are read in a fixed order: name, KEY file, flags, low priority,
                    // high priority.
                    Mode.Entry newEntry = new Mode.Entry();
                    currentMode.Entries.Add(newEntry);
                    newEntry.Name = token;
                    newEntry.KEYFile = tokenizer.ReadToken();
                    newEntry.Flags = (Animation.Flag)tokenizer.ReadFlags();
                    newEntry.LowPriority = tokenizer.ReadInt();
                    newEntry.HighPriority = tokenizer.ReadInt();
                }
                else
                {
                    //token is really the key here!
                    Joints[int.Parse(token)] = tokenizer.ReadInt();
                }
            }
        }
    }
}
