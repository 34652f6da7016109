/*
 * Parses a text animation-class description into numbered modes, each holding named sub-mode
 * entries, plus a joint table, and answers lookups over them. The constructor reads tokens until
 * an end keyword or the end of the stream. Each mode keyword opens a new Mode that the following
 * entry and basedon lines attach to, and a joints keyword switches the remaining lines to joint
 * assignments. GetEntry searches one mode and falls back along basedOn links, while
 * GetAnyOfEntries gathers matches across every mode with no fallback. The static helpers convert
 * between sub-mode numbers and names, but only SubModeFromInt looks at the game type.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Valvilio
{
    public class AnimClass
    {
        public readonly string Name;

        /// <summary>
        /// Loops over the names in the given order and, for each, over every mode in Modes order,
        /// so results are grouped by name rather than by mode. A name repeated in the input adds
        /// its entries again. An empty input or no matches gives an empty array, never null.
        /// </summary>
        public Mode.Entry[] GetAnyOfEntries(IEnumerable<string> names)
        {
            var entries = new List<Mode.Entry>();

            foreach (string name in names)
            {
                foreach (var mind in Modes)
                {
                    foreach (var entry in mind.Entries)
                    {
                        if (!name.Equals(entry.Name, StringComparison.InvariantCultureIgnoreCase))
                            continue;

                        entries.Add(entry);
                    }
                }
            }

            return entries.ToArray();
        }

        public static string SubModeFromInt(int submode)
        {
            if (JK.GameType == GameType.IJIF)
            {
                string[] submodes =
                {
                    "fallforward", "leapright", "leapleft", "climbtohang", "climbtoclimb", "reserved", "grabarms", "hit2", "hit", "victory", "walk2attack", "crawl2stand", "stand2crawl", "walk2stand", "stand2walk", "fire4", "fire3", "fire2", "holsterweapon", "aimweapon", "drawweapon", "activatehigh", "hitsider", "hitsidel", "hitheadr", "hitheadl", "land", "jumprollfwd", "jumprollback", "mount2mledge", "mount1mstep", "divefromsurface", "mountfromwater", "whipswing", "whipswingmount", "whipclimbdismount", "whipclimbright", "whipclimbleft", "whipclimbdown", "whipclimbup", "whipclimbidle", "whipclimbmount", "climbpullingup", "climbwallright", "climbwallleft", "climbwalldown", "climbwallup", "climbwallidle", "mountwall", "hangshimright", "hangshimleft", "hangledge", "grabledge", "mountledge", "pullitem", "pushitem", "pushpullready", "pickup", "fidget2", "fidget", "death2", "death", "fall", "rising", "jumpfwd", "jumpup", "jumpready", "leap", "slidedownback", "slidedownfwd", "turnright", "turnleft", "straferight", "strafeleft", "hopright", "hopleft", "hopback", "walkback", "run", "walk", "stand", "--RESERVED--",
                };
                // Indy sub-mode numbers count down from the end of the table, so index is length
                // minus one minus value. With 82 names, submode 0 maps to index 81 and submode 81 maps to
                // index 0.
                int neg = submodes.Length - 1 - submode;
                // Values below 0, or at or above the table length, fall outside the table and give
                // "invalid" instead of throwing.
                if (neg < 0 || neg >= submodes.Length)
                    return "invalid";
                return submodes[neg];
            }

            // For other game types the number indexes JKSubModeStrings directly, so 0 is
            // "--RESERVED--", 1 is "stand" and 42 is "drawsaber". Anything outside 0..42 gives
            // "invalid".
            int pos = submode;
            if (pos < 0 || pos >= JKSubModeStrings.Length)
                return "invalid";

            return JKSubModeStrings[pos];
        }

        /// <summary>
        /// Searches only JKSubModeStrings, whatever JK.GameType is, so it inverts only the non-IJIF
        /// branch of SubModeFromInt. "WALK" gives 2 because case is ignored, and a name found only
        /// in the IJIF table, such as "whipswing", gives -1.
        /// </summary>
        public static int FindSubModeIndex(string submode)
        {
            // The array is read once here because the property builds a new array on every access.
            string[] submodes = JKSubModeStrings;
            for (int i = 0; i < submodes.Length; i++)
            {
                if (!submodes[i].Equals(submode, StringComparison.InvariantCultureIgnoreCase))
                    continue;

                return i;
            }
            
            return -1;
        }

        /// <summary>
        /// Expression-bodied, so each access allocates a fresh 43-element array, and a caller that
        /// modifies it affects no one else.
        /// </summary>
        public static string[] JKSubModeStrings => new[]
        {
            "--RESERVED--", "stand", "walk", "run", "walkback", "strafeleft", "straferight", "death", "fire", "fire3", "fire4", "death2", "hit", "hit2", "rising", "toss", "place", "drop", "fire2", "fall", "land", "crouchforward", "crouchback", "activate", "magic", "choke", "leap", "jump", "reserved", "block", "block2", "turnleft", "turnright", "fidget", "fidget2", "magic2", "magic3", "victory", "windup", "holster", "drawfists", "drawgun", "drawsaber",
        };

        /// <summary>
        /// Several Indy members share numbers with the JK ones; GunDrawn and IndyWhipDrawn are both
        /// 1, for example. A value cast from a file number is therefore compared only by number,
        /// and its ToString may show either name.
        /// </summary>
        public enum ModeType
        {
            Invalid = -1,

            Default = 0,
            GunDrawn = 1,
            SaberDrawn = 2,
            UnarmedSwimming = 3,
            GunSwimming = 4,
            SaberSwimming = 5,

            IndyWhipDrawn = 1,
            IndyPistolDrawn = 2,
            IndyRifleDrawn = 3,
            IndyShotgunDrawn = 4,
            IndyBazookaDrawn = 5,
            IndyGrenadeDrawn = 6,
            IndyMacheteDrawn = 7,
            IndyUnarmedSwimming = 8,
            IndyWhipSwimming = 9,
            IndyPistolSwimming = 10,
            IndyRifleSwimming = 11,
            IndyShotgunSwimming = 12,
            IndyBazookaSwimming = 13,
            IndyGrenadeSwimming = 14,
            IndyMacheteSwimming = 15,
            IndyUnarmedCrawling = 16,
            IndyWeap1Crawling = 17,
            IndyWeap2Crawling = 18,
            IndyWeap3Crawling = 19,
            IndyWeap4Crawling = 20,
            IndyWeap5Crawling = 21,
            IndyWeap6Crawling = 22,
            IndyWeap7Crawling = 23,
        }

        public enum JointType
        {
            IndyHead = 0,
            IndyNeck = 1,
            IndyHip = 2,
            IndyFire1 = 3,
            IndyFire2 = 4,
            IndyAim1 = 5,
            IndyAim2 = 6,
            /// <summary>
            /// These are aliases for 3 and 4, so in Joints they share keys with IndyFire1 and
            /// IndyFire2.
            /// </summary>
            PrimaryWeaponFire = IndyFire1,
            SecondaryWeaponFire = IndyFire2,
            // joint numbers of the turret joints in .pup files are not settled
            TurretPitch = 7,
            TurretYaw = 8,
        }

        /// <summary>
        /// Filled from the joints section, with the first number on a line cast to JointType as the
        /// key and the second as the value. A repeated joint number keeps the last value read.
        /// </summary>
        public Dictionary<JointType, int> Joints = new Dictionary<JointType, int>();
        /// <summary>
        /// Kept in file order. GetEntry uses only the first Mode with a given number, so a later
        /// duplicate is never searched by it.
        /// </summary>
        public List<Mode> Modes = new List<Mode>();

        public class Mode
        {
            public ModeType mode = ModeType.Invalid;
            public ModeType basedOn = ModeType.Invalid;

            public List<Entry> Entries = new List<Entry>();

            public class Entry
            {
                public string Name = string.Empty;
                public string KEYFile = string.Empty;
                public Animation.Flag Flags;
                public int LowPriority;
                public int HighPriority;
            }
        }

        /// <summary>
        /// Entry and basedon lines must come after a mode line, because they attach to currentMode.
        /// Once joints has been seen, every later token other than mode, basedon or end is read as
        /// a joint pair instead of an entry.
        /// </summary>
        public AnimClass(string n, Stream s)
        {
            Name = n;

            Tokenizer t = new Tokenizer(s);

            bool readJoints = false;

            Mode currentMode = null;

            while (!t.EndOfStream)
            {
                string tok = t.ReadToken();
                // Anything after the first empty token or end keyword is ignored.
                if (string.IsNullOrEmpty(tok) || tok.Equals("end", StringComparison.InvariantCultureIgnoreCase))
                    break;

                if (tok.Equals("mode", StringComparison.InvariantCultureIgnoreCase))
                {
                    currentMode = new Mode();
                    Modes.Add(currentMode);

                    currentMode.mode = (ModeType) t.ReadInt();
                    continue;
                }

                if (tok.Equals("basedon", StringComparison.InvariantCultureIgnoreCase))
                {
                    currentMode.basedOn = (ModeType) t.ReadInt();
                    continue;
                }

                if (tok.Equals("joints", StringComparison.InvariantCultureIgnoreCase))
                {
                    readJoints = true;
                    continue;
                }

                // An entry line is read as name, KEY file, flags, low priority and high priority,
                // in that order.
                if (!readJoints)
                {
                    Mode.Entry entry = new Mode.Entry();
                    currentMode.Entries.Add(entry);

                    entry.Name = tok;
                    entry.KEYFile = t.ReadToken();
                    entry.Flags = (Animation.Flag) t.ReadFlags();
                    entry.LowPriority = t.ReadInt();
                    entry.HighPriority = t.ReadInt();
                }
                else
                {
                    Joints[(JointType) int.Parse(tok)] = t.ReadInt();
                }
            }
        }

        /// <summary>
        /// Takes the first Mode whose number equals mode and returns its entry named subMode,
        /// ignoring case. If that mode lacks the name, the search restarts at its basedOn mode. For
        /// example, with mode 1 based on 0, asking mode 1 for "fire" when only mode 0 lists it
        /// returns mode 0's entry. Null is returned when no mode matches or the chain ends at
        /// Invalid.
        /// </summary>
        public Mode.Entry GetEntry(ModeType mode, string subMode)
        {
            foreach (Mode m in Modes)
            {
                if (m.mode != mode)
                    continue;

                foreach (var e in m.Entries)
                {
                    if (e.Name.Equals(subMode, StringComparison.InvariantCultureIgnoreCase))
                        return e;
                }

                if (m.basedOn == ModeType.Invalid)
                    return null;

                return GetEntry(m.basedOn, subMode);
            }

            return null;
        }
    }
}
