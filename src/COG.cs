/*
 * Holds one loaded COG script and the engine side of running it. The constructor parses the symbol
 * table, and BuildCode turns the code section into a VirtualMachine; Message and Process then
 * queue named messages on that machine and step it within a time budget. Calls from scripts into
 * the engine arrive at ExecuteSysCall, which dispatches them by lowercased name in one large
 * switch, then broadcasts the call to peers unless the COG's flags or a fixed name list keep it
 * local. Calls received from peers re-enter through ExecuteSysCallFromNetworkMessage without a COG
 * or syntax tree. Static tables shared by every COG hold the last hundred syscalls, the JK string
 * buffer, open forms and bitmaps, while the heap, timers, pulse, sleep start and in-view cursor
 * are kept per instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing;
using System.Globalization;

namespace Valvilio
{
    /// <summary>
    /// This is the COG which realtime executes its logic.
    /// </summary>
    public class COG
    {
        /// <summary>
        /// Built by BuildCode. It stays null when the code section is missing or loading threw;
        /// HasMessage then reports no handlers, Message and _Message return without running
        /// anything, and Process skips its stepping loop.
        /// </summary>
        public VirtualMachine VM;
        /// <summary>
        /// Script-managed array created by heapnew and dropped by heapfree. It is null until
        /// heapnew runs, and heapget and heapset refuse every index while it is null.
        /// </summary>
        private Flex[] Heap;

        /// <summary>
        /// Match sender to source and get a symbol's value.  For example:
        /// 
        ///     SENDER _player_thing
        ///    SOURCE _wall1
        ///    WALL_1=player_thing
        /// 
        /// When called with message param 'sender' and type 'thing' and val '_player_thing', this will scan
        /// the symbols for a symbol that has the matching type and matching value.
        /// 
        /// If it finds a symbol that matches these it will return  the symbol.
        /// otherwise return null
        /// </summary>
        /// <param name="type"></param>
        /// <param name="val"></param>
        public COG.Symbol GetSenderSymbol(string type, Flex val)
        {
            // Linear scan in declaration order, so when two symbols share a type and a value, the
            // earlier one wins. Types are compared case-insensitively and values with the ==
            // operator on Flex.
            foreach (COG.Symbol symbol in Symbols)
            {
                if (symbol.Type.Equals(type, StringComparison.InvariantCultureIgnoreCase))
                    if (symbol.Value == val)
                        return symbol;
            }
            // With no match, GetSenderId falls back to LinkId 0 and GetSenderMask to the All mask.
            return null;
        }

        /// <summary>
        /// Returns the matching symbol's LinkId as a Flex, or 0 when no symbol matches. Message
        /// blocks only -1, which the nolink attribute sets, so a sender with no matching symbol
        /// still gets through.
        /// </summary>
        public Flex GetSenderId(string type, Flex val)
        {
            COG.Symbol symbol = GetSenderSymbol(type, val);
            if (symbol != null)
                return Flex.From(symbol.LinkId);
            return Flex.From(0);
        }

        /// <summary>
        /// With no matching symbol the All mask is returned, so the type filter in Message lets any
        /// source thing through.
        /// </summary>
        public Thing.ThingTypeFlag GetSenderMask(string type, Flex val)
        {
            COG.Symbol symbol = GetSenderSymbol(type, val);
            if (symbol != null)
                return symbol.Mask;
            return Thing.ThingTypeFlag.All;
        }

        /// <summary>
        /// Get a symbol with a specific name
        /// </summary>
        /// <param name="identifier"></param>
        /// <returns></returns>
        public COG.Symbol GetIdentifierSymbol(string identifier)
        {
            // Case-insensitive name lookup that returns the first symbol with that name, whatever
            // its type; null when none matches.
            foreach (COG.Symbol symbol in Symbols)
                if (symbol.Name.Equals(identifier, StringComparison.InvariantCultureIgnoreCase))
                    return symbol;
            return null;
        }

        /// <summary>
        /// The COG's position in the level's COG list, found by a linear IndexOf on every read, so
        /// it is -1 when the COG is not in that list. Syscalls use this index as the COG id:
        /// setmastercog, setactioncog, sendmessage and sendmessageex all index level.COGs with it,
        /// and getselfcog, getmastercog and loadcog return it.
        /// </summary>
        public int ID
        {
            get
            {
                return Game.Level.COGs.IndexOf(this);
            }
        }

        /// <summary>
        /// Get a symbol providing a specific name;  if the symbol doesn't exist,
        /// create it.
        /// </summary>
        /// <param name="identifier"></param>
        /// <returns></returns>
        public COG.Symbol GetOrCreateIdentifierSymbol(string identifier)
        {
            // An existing symbol is returned as it is, whatever its type or Local flag.
            COG.Symbol symbol = GetIdentifierSymbol(identifier);
            if (symbol != null)
                return symbol;

            // New symbols are appended after every declared one, marked Local and set to 0.
            // Because they land at the end of the list, subscripting forward from one of them
            // leaves the list at once and returns False.
            symbol = new Symbol();
            Symbols.Add(symbol);
            symbol.Local = true;
            symbol.Name = identifier;
            symbol.Value = Flex.From(0);
            return symbol;
        }

        /// <summary>
        /// Subscript a symbol.  Basically symbols are sequentially declared in the COG object.. but
        /// the script can also access subscripted symbols in consecutive order from one parent symbol.
        /// </summary>
        /// <param name="identifier"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public Flex RetrieveSubscriptValue(string identifier, Flex index)
        {
            // The identifier is looked up, or created, before anything else, so an undeclared name
            // becomes a new last symbol and the index then counts from there. Example: with
            // symbols a, b and c at positions 3, 4 and 5, a[2] reads position 5, which is c, and
            // a[-1] reads position 2.
            Symbol temp = GetOrCreateIdentifierSymbol(identifier);
            if (identifier == null)
            {
                Log.Warning("Couldn't find subscript identifier " + identifier);
                return Flex.False;
            }

            // Subscripting relies only on list order, so the position of the parent symbol in
            // Symbols is the base of every element.
            int start = Symbols.IndexOf(temp);
            // Negative indexes reach symbols declared before the parent; positive ones reach
            // symbols declared after it, whatever their names or types.
            int usable = start + (int)index.AsInt;

            // Any position outside the symbol list gives False and a warning instead of an
            // exception.
            if (usable < 0 || usable >= Symbols.Count)
            {
                Log.Warning("Subscript went out of range of symbol list " + identifier + "[" + index.AsInt + "]");
                return Flex.False;
            }

            Symbol symbol = Symbols[usable];
                
            // A null value is replaced by 0 in the symbol itself, so every later read of that
            // element also sees 0.
            if (symbol.Value == null)
            {
                Log.Error("Uh oh, symbol " + symbol.Name + " was null.. substituting for blank");
                symbol.Value = Flex.From(0);
            }

            return symbol.Value;
        }

        /// <summary>
        /// Uses the same addressing as RetrieveSubscriptValue: base position of the named symbol
        /// plus the index. The Flex passed in is stored in the target symbol, and val is returned
        /// on success, False when the position lies outside the list.
        /// </summary>
        public Flex AssignSubscriptValue(string identifier, Flex index, Flex val)
        {
            Symbol temp = GetOrCreateIdentifierSymbol(identifier);

            if (identifier == null)
            {
                Log.Warning("Couldn't find subscript identifier " + identifier);
                return Flex.False;
            }

            int start = Symbols.IndexOf(temp);
            int usable = start + (int)index.AsInt;

            if (usable < 0 || usable >= Symbols.Count)
            {
                Log.Warning("Subscript went out of range of symbol list " + identifier + "[" + index.AsInt + "]");
                return Flex.False;
            }

            var symbol = Symbols[usable];
            symbol.Value = val;
            return val;
        }

        /// <summary>
        /// Shared by every COG and by calls received from the network; both execution paths trim it
        /// to the newest 100 entries before adding.
        /// </summary>
        private static List<SyscallStruct> _RecentSyscalls = new List<SyscallStruct>();

        /// <summary>
        /// Returns a copy, so an array already handed out does not change when later syscalls are
        /// recorded.
        /// </summary>
        public static SyscallStruct[] RecentSyscalls
        {
            get
            {
                return _RecentSyscalls.ToArray();
            }
        }

        /// <summary>
        /// One text buffer for every COG at once. The jkstringconcat calls append to it,
        /// jkstringclear empties it, and jkstringoutput and jkstringget read it without clearing
        /// it.
        /// </summary>
        private static string JKString = string.Empty;

        /// <summary>
        /// Script-created windows keyed by JKForm.ID. Entries are removed by formdestroy and by the
        /// window's own FormClosed handler.
        /// </summary>
        private static Dictionary<int, JKForm> Forms = new Dictionary<int, JKForm>();
        /// <summary>
        /// Live JKBitmap objects keyed by ID. The JKBitmap constructor inserts each new bitmap and
        /// bitmapdestroy removes it.
        /// </summary>
        private static Dictionary<int, JKBitmap> Bitmaps = new Dictionary<int, JKBitmap>();

        /// <summary>
        /// Execute a syscall (function call) and return power! :D
        /// </summary>
        /// <param name="syscall"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public Flex ExecuteSysCall(string syscall, Flex[] args, Parser.Expression expression)
        {
            // The call always runs locally first, and its result is stored in sc before any
            // broadcast, so the struct handed to the network already holds the local return value.
            SyscallStruct sc = new SyscallStruct(this);
            sc.syscall = syscall;
            sc.args = args;
            // The syntax tree is kept because sendmessage and sendmessageex read message names
            // from it; sendmessage refuses a call whose expression is null.
            sc.expression = expression;
            sc.Return = _ExecuteSysCall(sc);

            // Replication is on by default. NoSync or Local on this COG turns it off, and so does
            // any syscall name in the list below.
            bool replicate = true;
            if (replicate && (Flags & Flag.NoSync) != 0)
                replicate = false;
            if (replicate && (Flags & Flag.Local) != 0)
                replicate = false;
            // check exception list
            if (replicate)
            {
                // Names are matched case-insensitively, and a match keeps the call on this machine
                // only. The list mixes thing creation, message and timer calls, local sound and
                // POV calls, vector math and many getters that only read state.
                foreach (string check in new string[] {
                    "creatething",
                    "createthingatpos",
                    "createthingatposnr",
                    "fireprojectile",
                    "x",
                    "getparam",
                    "getsenderref",
                    "getsourceref",
                    "getsenderid",
                    "getsendertype",
                    "getsourcetype",
                    "sendmessage",
                    "returnex",
                    "settimerex",
                    "setpulse",
                    "sleep",
                    "waitforstop",

                    "playsoundlocal",
                    "getdifficulty",
                    "getautoreload",
                    "getautopickup",
                    "getautoswitch",
                    "getphysicsflags",
                    "getthingflags",
                    "getactorflags",
                    "getselfcog",
                    "getmastercog",
                    "setmastercog",
                    "getthingclasscog",
                    "getmapmodeflags",
                    "getleveltime",
                    "getflexgametime",
                    "getgametime",
                    "setpovshake",

                    "vectorx",
                    "vectory",
                    "vectorz",
                    "vectordot",
                    "vectoradd",
                    "vectorsub",
                    "vectordist",
                    "vectorlen",
                    "vectorset",
                    "vectorscale",
                    "vectornorm",

                    "getthinglvec",
                    "jkplaypovkey",
                    "getthingsignature",
                    "getkeylen",
                    "getthinguserdata",
                    "getsectorcount",
                    "getnumsectorsurfaces",
                    "getcurweaponmode",
                    "getweaponpriority",
                    "getfacegeomode",

                    "getsurfacenormal",
                    "getsectorsurfaceref",

                    "getsurfacevertexpos",
                    "getsectorvertexpos",
                    "getthingsector",
                    "getthinglvec",
                    "getthingthrust",
                    "getthingvel",
                    "getthingmass",
                    "gethealth",
                    "getthinghealth",
                    "getthinglight",

                    "getactorweapon",
                    "getinv",
                    "getinvmax",
                    "getinvmin",
                    "firstthinginview",
                    "nextthinginview",
                    "haslos",
                    "isinvactivated",
                    "isinvavailable",
                    "getthingpos",

                    "jkgetflags",
                    "jkgetsuperflags",
                    "jkgetlocalplayer",
                    "getlocalplayerthing",
                    "ismulti",
                    "getthingattachflags",
                    "getplayerteam",
                    "getnumplayers",
                    "getnumplayersinteam",
                    "getabsolutemaxplayers",
                    "getplayerthing",
                    "getmaxplayers",
                    "gettimelimit",
                    "isserver",
                    "getthingmodel",
                    "getthingfireoffset",
                    "syncthingpos",
                    "getmultimodeflags",
                    "rand",

                    "randvec",
                    "isthingmoving",
                    "ismoving",
                    "getcurframe",
                    "getsoundlen",
                    "getsurfacecenter",
                    "surfacecenter",
                    "getfacetype",
                    "getsurfacecel",
                    "getwallcel",

                    "getsurfacecount",
                    "getthinggeomode",
                    "getthingtype",
                    "getnumsectorvertices",
                    "firstthinginsector",
                    "nextthinginsector",
                    "bittest",
                    "getthingtemplate",
                    "getsectorflags",
                })
                {
                    if (check.Equals(sc.syscall, StringComparison.InvariantCultureIgnoreCase))
                    {
                        replicate = false;
                        break;
                    }
                }
            }

            // The call has already run here; only the other peers run the copy.
            if (replicate)
                Net.Broadcast(new Net.MsgSyscall(Net.LocalPeer, sc), false);

            // The oldest entries are dropped first, so after the Add the list holds at most 100
            // syscalls.
            while (_RecentSyscalls.Count >= 100)
                _RecentSyscalls.RemoveAt(0);
            _RecentSyscalls.Add(sc);
            return sc.Return;
        }

        /// <summary>
        /// Do not call unless via network message pump
        /// </summary>
        /// <param name="sc"></param>
        /// <returns></returns>
        public static Flex ExecuteSysCallFromNetworkMessage(SyscallStruct sc)
        {
            // Runs a peer's syscall without any further broadcast and records it like a local one.
            // sc.cog may be null on this path; the heap syscalls, filewritetext, sendmessageex and
            // getselfcog check for that.
            sc.Return = _ExecuteSysCall(sc);

            while (_RecentSyscalls.Count >= 100)
                _RecentSyscalls.RemoveAt(0);
            _RecentSyscalls.Add(sc);
            return sc.Return;
        }

        /// <summary>
        /// A negative maxArgs means exactly minArgs. Example: CheckArgs(sc, args, 1, 2) accepts one
        /// or two arguments, CheckArgs(sc, args, 3) accepts only three, and a null argument array
        /// always fails. On failure a warning with the syscall name is logged and the caller
        /// returns False.
        /// </summary>
        private static bool CheckArgs(SyscallStruct sc, Flex[] args, int minArgs, int maxArgs = -1)
        {
            if (maxArgs < 0)
                maxArgs = minArgs;
            if (args == null || args.Length < minArgs || args.Length > maxArgs)
            {
                CogLogWarning(sc, sc.syscall + " called with wrong arg count");
                return false;
            }
            return true;
        }

        /// <summary>
        /// The three CogLog helpers prefix each message with the calling COG's Name so log lines
        /// show which script made the call.
        /// </summary>
        private static void CogLogInfo(SyscallStruct sc, string s)
        {
            Log.Info(sc.cog.Name + ": " + s);
        }
        private static void CogLogWarning(SyscallStruct sc, string s)
        {
            Log.Warning(sc.cog.Name + ": " + s);
        }
        private static void CogLogError(SyscallStruct sc, string s)
        {
            Log.Error(sc.cog.Name + ": " + s);
        }



        /// <summary>
        /// Joint Specific Construct:
        /// 
        /// Used by all in-game calls that reference COG internals.
        /// </summary>
        /// <param name="sc"></param>
        /// <returns></returns>
        private static Flex _ExecuteSysCall(SyscallStruct sc)
        {
            // Every syscall, local or received from a peer, increments the world renderer's
            // TotalSyscalls counter.
            WorldRenderer.TotalSyscalls++;
            string syscall = sc.syscall;
            Flex[] args = sc.args;

            // A missing level only logs a warning; execution still continues into the dispatch
            // below.
            JKL level = Game.Level;
            if (level == null)
                CogLogWarning(sc, "Executing syscall " + syscall + " even though JKL is not loaded or hasnt finished loading");
            // The message the calling COG's VM is running now. It is null for calls without a COG
            // and when the VM has no current call; getsender, getsource, returnex, getparam and
            // setparam read it.
            var msg = sc.cog != null ? sc.cog.ExecutingMessage : null;

            // Lowercasing makes every case label below match however the script capitalised the
            // call.
            syscall = syscall.ToLowerInvariant();
            // A call counts as coming from a cutscene COG when there is no COG or the COG carries
            // NoSync; playmode and fireprojectile receive this flag.
            bool cutsceneCOG = sc.cog == null || (sc.cog.Flags & Flag.NoSync) != 0;

            #region   COG WaR
            Flex x = Flex.False;
            // Plugins see every call first. When OnExecuteCOGVerb returns true, its value in x is
            // returned and the built-in handling is skipped, so a plugin can replace any syscall
            // below.
            if (PluginManager.OnExecuteCOGVerb(syscall, args, ref x))
                return x;
            switch (syscall)
            {
                // Reads one slot of the calling COG's heap. A missing heap or any index outside 0
                // to Length-1 logs an error and returns False.
                case "heapget":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        if (sc.cog == null)
                        {
                            CogLogError(sc, "Can't manipulate heap on nonlocal syscall" );
                            return Flex.False;
                        }
                        int position = args[0].AsInt;
                        if (sc.cog.Heap == null || position < 0 || position >= sc.cog.Heap.Length)
                        {
                            CogLogError(sc, "Heapget index " + position + " out of bounds, heap length " + (sc.cog.Heap == null ? 0 : sc.cog.Heap.Length));
                            return Flex.False;
                        }
                        return sc.cog.Heap[position];
                    }
                // Stores the Flex argument itself in the slot and returns True; bounds are checked
                // the same way as heapget.
                case "heapset":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        if (sc.cog == null)
                        {
                            CogLogError(sc, "Can't manipulate heap on nonlocal syscall");
                            return Flex.False;
                        }
                        int position = args[0].AsInt;
                        if (sc.cog.Heap == null || position < 0 || position >= sc.cog.Heap.Length)
                        {
                            CogLogError(sc, "Heapset index " + position + " out of bounds, heap length " + (sc.cog.Heap == null ? 0 : sc.cog.Heap.Length));
                            return Flex.False;
                        }
                        sc.cog.Heap[position] = args[1];
                        return Flex.True;
                    }
                // Drops the whole heap, so heapget and heapset fail until heapnew runs again.
                // Takes no argument check.
                case "heapfree":
                    {
                        if (sc.cog == null)
                        {
                            CogLogError(sc, "Can't manipulate heap on nonlocal syscall");
                            return Flex.False;
                        }
                        sc.cog.Heap = null;
                        return Flex.True;
                    }
                // With one argument it is the size and every slot starts at 0; with two, args[0]
                // is the fill value and args[1] the size. Example: heapnew(5) gives five zeros,
                // heapnew(7, 3) gives three slots holding 7. Any previous heap is replaced.
                case "heapnew":
                    {
                        if (!CheckArgs(sc, args, 1, 2))
                            return Flex.False;
                        if (sc.cog == null)
                        {
                            CogLogError(sc, "Can't manipulate heap on nonlocal syscall");
                            return Flex.False;
                        }
                        // Picks the size from args[1] when two arguments are given, else from
                        // args[0].
                        int iheapSize = args[args.Length == 2 ? 1 : 0].AsInt;
                        sc.cog.Heap = new Flex[iheapSize];
                        for (int fill = 0; fill < sc.cog.Heap.Length; fill++)
                            sc.cog.Heap[fill] = args.Length == 2 ? args[0] : Flex.From(0);
                        return Flex.True;
                    }
                // With no host peer known, the caller counts as the server and gets True;
                // otherwise the host peer's IsUs decides.
                case "isserver":
                    {
                        Net.Peer host = Net.HostPeer;
                        if (host == null)
                            return Flex.True;
                        return Flex.From(host.IsUs);
                    }


                // The five getsender and getsource calls return fields of the message the calling
                // COG is running, and False when none is running.
                case "getsenderid":
                    if (msg == null)
                        return Flex.False;
                    return msg.SenderID;
                case "getsenderref":
                    if (msg == null)
                        return Flex.False;
                    return msg.SenderRef;
                case "getsendertype":
                    if (msg == null)
                        return Flex.False;
                    return msg.SenderType;
                case "getsourceref":
                    if (msg == null)
                        return Flex.False;
                    return msg.SourceRef;
                case "getsourcetype":
                    if (msg == null)
                        return Flex.False;
                    return msg.SourceType;

                // Sets Return on the running message; Message hands that value back to whoever
                // sent the message. The argument count is checked by hand here rather than with
                // CheckArgs.
                case "returnex":
                    if (msg == null)
                        return Flex.False;
                    if (args == null || args.Length != 1)
                    {
                        CogLogWarning(sc, syscall + " called with wrong arg count");
                        return Flex.False;
                    }
                    msg.Return = args[0];
                    return Flex.True;

                // A false argument first shows a modal message box; in either case the world
                // renderer is then asked to shut down.
                case "jkendlevel":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        if (!args[0].AsBool)
                            System.Windows.Forms.MessageBox.Show("FAILED LOL");
                        Game.WorldRenderer.WantShutdown = true;
                        return Flex.True;
                    }
                case"jkstringclear":
                    {
                        JKString = string.Empty;
                        return Flex.True;
                    }
                 // Ids of 1000 and above are looked up in cogstrings.uni and lower ids in
                 // jkstrings.uni. The key is COG_ followed by the id padded to five digits, so id
                 // 42 becomes COG_00042 in jkstrings.uni, and the text found is appended to the
                 // shared buffer.
                 case"jkstringconcatunistring":
                   {
                       if (!CheckArgs(sc, args, 1))
                           return Flex.False;
                       UNI pUNI = null;
                       if (args[0].AsInt >= 1000)
                           pUNI = Game.Renderer.GetUNI("cogstrings.uni");
                       else
                           pUNI = Game.Renderer.GetUNI("jkstrings.uni");

                       string text = "COG_" + args[0].AsInt.ToString("00000");
                       string t = pUNI.Get(text);
                       JKString += t;
                       return Flex.True;
                   }
                // Appends the argument's Text form unchanged.
                case "jkstringconcatasciistring":
                   {
                       if (!CheckArgs(sc, args, 1))
                           return Flex.False;
                       JKString += args[0].Text;
                       return Flex.True;
                   }
                case "jkstringconcatint":
                   {
                       if (!CheckArgs(sc, args, 1))
                           return Flex.False;
                       JKString += args[0].AsInt.ToString();
                       return Flex.True;
                   }
                // Appends the number with six fixed decimals in invariant culture, so 1.5 becomes
                // 1.500000 whatever the machine's locale is.
                case "jkstringconcatflex":
                   {
                       if (!CheckArgs(sc, args, 1))
                           return Flex.False;
                       JKString += args[0].AsDouble.ToString("#0.000000", CultureInfo.InvariantCulture);
                       return Flex.True;
                   }
                // Appends the vector as <x y z> with the same six-decimal format, for example
                // <1.000000 0.000000 -2.500000>.
                case "jkstringconcatvector":
                   {
                       if (!CheckArgs(sc, args, 1))
                           return Flex.False;
                       Vec3 v3 = args[0].AsVec3;
                       JKString += "<" + v3.x.ToString("#0.000000", CultureInfo.InvariantCulture) + " " + v3.y.ToString("#0.000000", CultureInfo.InvariantCulture) + " " + v3.z.ToString("#0.000000", CultureInfo.InvariantCulture) + ">";
                       return Flex.True;
                   }
                // The format text must contain %d exactly once, so splitting on it gives two
                // pieces. Example: 5 with "Ammo %d left" appends "Ammo 5 left"; a format with no
                // %d or with two of them returns False and appends nothing.
                case "jkstringconcatformattedint":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        int val = args[0].AsInt;
                        string[] pieces = args[1].Text.Split(new string[] { "%d" }, StringSplitOptions.None);
                        if (pieces.Length != 2)
                            return Flex.False;
                        JKString += pieces[0] + val + pieces[1];
                        return Flex.True;
                    }
                // Returns the shared buffer as a string Flex and leaves it unchanged.
                case "jkstringget":
                    {
                        return Flex.From(JKString, Flex.NativeType.String);
                    }
                // Shows the shared buffer on the HUD; the text stays in the buffer until
                // jkstringclear.
                case "jkstringoutput":
                    {
                        Game.WorldRenderer.AddHUDMessage(JKString);
                        return Flex.True;
                    }
                case "print":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Game.WorldRenderer.AddHUDMessage(args[0].Text);
                        return Flex.True;
                    }
                // Both names go through Flex.Text, so integers and flexes appear in the Flex's own
                // text form.
                case "printint":
                case "printflex":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Game.WorldRenderer.AddHUDMessage(args[0].Text);
                        return Flex.True;
                    }

                ///
                /// Critical
                /// 
                /// SetActionCOG sets the current Action Cog.. in the world renderer crosshairs.. 
                /// So, X,C,Q, and space
                /// 
                case "setactioncog":
                    {
                        // args[0] is a COG id and args[1] a function mask. An id outside the COG
                        // list or a zero mask clears both the action COG and its mask; True is
                        // returned either way.
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        uint flags = (uint)args[1].AsInt;
                        int id = args[0].AsInt;
                        // null cog
                        if (id < 0 || id >= level.COGs.Count || flags == 0)
                        {
                            level.ActionCOG = null;
                            level.ActionCOGFunctionMask = 0;
                        }
                        else
                        {
                            level.ActionCOG = level.COGs[id];
                            level.ActionCOGFunctionMask = flags;
                        }
                        return Flex.True;
                    }
                // Returns -1 when no action COG is set, otherwise that COG's index.
                case "getactioncog":
                    {
                        if (level.ActionCOG == null)
                            return Flex.From(-1);
                        return Flex.From(level.ActionCOG.ID);
                    }

                // An id outside the COG list clears the master COG instead of failing; True is
                // returned in both cases.
                case "setmastercog":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        int id = args[0].AsInt;
                        if (id < 0 || id >= level.COGs.Count)
                            level.MasterCOG = null;
                        else
                            level.MasterCOG = level.COGs[id];
                        return Flex.True;
                    }
                case "getmastercog":
                    {
                        if (level.MasterCOG == null)
                            return Flex.From(-1);
                        return Flex.From(level.MasterCOG.ID);
                    }
                // Returns -1 for calls without a COG, such as those received from peers.
                case "getselfcog":
                    {
                        return Flex.From(sc.cog != null ? sc.cog.ID : -1);
                    }
                // Returns the id of the thing's COG field, or -1 when it has none, and logs a
                // warning whenever a COG is found.
                case "getthingcapturecog":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        if (pThing.COG == null)
                            return Flex.From(-1);
                        CogLogWarning(sc, "GetThingCaptureCog may not be returning desired result");
                        return Flex.From(pThing.COG.ID);
                    }
                // args[1] picks the bin through the player's inventory indexer. The result is -1
                // when the thing is not a Player, the bin is missing or the bin has no COG.
                case "getinvcog":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Player player = args[0].AsThing as Player;
                        if (player == null)
                            return Flex.From(-1);
                        InventoryBin invBin = player.Inventory[args[1]];
                        if (invBin == null)
                            return Flex.From(-1);
                        if (invBin.COG == null)
                            return Flex.From(-1);
                        return Flex.From(invBin.COG.ID);
                    }

                case "getthingcollidesize":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        return Flex.From(pThing.Size);
                    }
                case "setthingcollidesize":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        pThing.Size = args[1].AsDouble;
                        return Flex.True;
                    }
                // Splits the text on '=' and spaces into name and value pairs and hands each pair
                // to Thing.ParseArg. Example: "mass=5 size=0.1" gives the pairs mass/5 and
                // size/0.1, and an odd trailing token is ignored. The first pair ParseArg rejects
                // ends the loop with False, while pairs applied before it stay applied.
                case "parsearg":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        string[] toks = args[1].Text.Split(new char[]{ '=', ' '}, StringSplitOptions.RemoveEmptyEntries);
                        for (int i = 0; i < toks.Length - 1; i += 2)
                            if (!pThing.ParseArg(toks[i], toks[i + 1]))
                            {
                                CogLogWarning(sc, "ParseArg did nothing with " + toks[0] + "=" + toks[1]);
                                return Flex.False;
                            }
                        return Flex.True;
                    }
                // args[1] plus one is the bin tried. Example: args[1] of 3 sends autoselect with
                // parameter 1.0 to bin 4's COG; a positive reply returns 4, and anything else,
                // including a missing bin or COG, returns 1.
                case "autoselectweapon":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Player player = args[0].AsThing as Player;
                        if (player == null)
                            return Flex.False;
                        Flex i = Flex.From(args[1].AsInt + 1);
                        InventoryBin invBin = player.Inventory[i];
                        if (invBin == null)
                            return Flex.From(1);
                        if (invBin.COG == null)
                            return Flex.From(1);
                        Flex val = invBin.COG.Message("autoselect", player, Flex.From(1.0));
                        if (val.AsDouble > 0.0)
                            return i;
                        return Flex.From(1);
                    }
                // Values below 120 are stored as they are; larger values are first passed through
                // JK.BinToWeapon.
                case "setcurweapon":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Player player = args[0].AsThing as Player;
                        if (player == null)
                            return Flex.False;
                        player.CurrentWeapon = args[1].AsInt < 120 ? args[1] : JK.BinToWeapon(args[1]);
                            return Flex.True;
                    }
                // Under GameType.IJIF the result is always 0 with a warning; otherwise it is the
                // player's CurrentWeapon.
                case "getcurweapon":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Player player = args[0].AsThing as Player;
                        if (player == null)
                            return Flex.False;
                        if (JK.GameType == GameType.IJIF)
                        {
                            CogLogWarning(sc, "HAXX to make indy doors not freeze;  getcurweapon always return 0");
                            return Flex.From(0);
                        }
                        return player.CurrentWeapon;
                    }
                case "getweaponbin":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        return JK.WeaponToBin(args[0]);
                    }
                // Returns the level's frame count converted to a double.
                case "jkgetopenframes":
                    {
                        return Flex.From((double)level.FrameCount);
                    }
                case "jkgetsabercam":
                    {
                        return Flex.From(Game.SaberCam);
                    }

                ///
                /// Camera
                /// 
                case "getcurrentcamera":
                    {
                        // The camera mode enum is returned as its integer value.
                        return Flex.From((int)Game.WorldRenderer.CameraMode);
                    }
                // The integer argument is cast straight to the camera mode enum and applied.
                case "setcurrentcamera":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        int i = args[0].AsInt;
                        Game.WorldRenderer.CameraMode = (WorldRenderer.CameraModeType)i;
                        return Flex.True;
                    }
                // Switches between ThirdPerson and FirstPerson only; any mode other than
                // ThirdPerson goes to ThirdPerson.
                case "cyclecamera":
                    {
                        Game.WorldRenderer.CameraMode = Game.WorldRenderer.CameraMode == WorldRenderer.CameraModeType.ThirdPerson ? WorldRenderer.CameraModeType.FirstPerson : WorldRenderer.CameraModeType.ThirdPerson;
                        return Flex.True;
                    }
                // args[0] is the camera mode, args[1] is passed as it is, and args[2] is divided
                // by 1000, so 500 arrives as 0.5.
                case "setcamerazoom":
                    {
                        if (!CheckArgs(sc, args, 3))
                            return Flex.False;
                        Game.WorldRenderer.SetCameraZoom((WorldRenderer.CameraModeType)args[0].AsInt, (double)args[1], (double)args[2] / 1000);
                        return Flex.True;
                    }
                // Only args[0] is used, as the field-of-view override; the other two arguments
                // satisfy the count check but are not read.
                case "setcamerafov":
                    {
                        if (!CheckArgs(sc, args, 3))
                            return Flex.False;
                        CogLogWarning(sc, "Unknown params setcamerafov");
                        Game.WorldRenderer.CamFOVOverride = args[0].AsDouble;
                        return Flex.True;
                    }
                // Clears the field-of-view override; both arguments are required by the count
                // check and then ignored.
                case "resetcamerafov":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        CogLogWarning(sc, "Unknown params resetcamerafov");
                        Game.WorldRenderer.CamFOVOverride = null;
                        return Flex.True;
                    }
                // CamEntries is indexed by the integer in args[0]; the three interp setters each
                // write one field of that entry.
                case "setcameralookinterp":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Game.WorldRenderer.CamEntries[args[0].AsInt].LookInterp = args[1].AsBool;
                        return Flex.True;
                    }
                case "setcameraposinterp":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Game.WorldRenderer.CamEntries[args[0].AsInt].PosInterp = args[1].AsBool;
                        return Flex.True;
                    }
                case "setcamerainterpspeed":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Game.WorldRenderer.CamEntries[args[0].AsInt].InterpTime = args[1].AsDouble;
                        return Flex.True;
                    }
                // args[0] is cast to a camera mode and used as the CamEntries index; args[1] may
                // resolve to a thing or to null.
                case "setcamerafocus":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        WorldRenderer.CameraModeType i = (WorldRenderer.CameraModeType)args[0].AsInt;
                        Thing t = args[1].AsThing;
                        Game.WorldRenderer.CamEntries[(int)i].Thing = t;
                        return Flex.True;
                    }
                case "setcamerasecondaryfocus":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        WorldRenderer.CameraModeType i = (WorldRenderer.CameraModeType)args[0].AsInt;
                        Thing t = args[1].AsThing;
                        Game.WorldRenderer.CamEntries[(int)i].SecondaryFocus = t;
                        return Flex.True;
                    }
                // Falls back to the local player when the entry has no focus thing.
                case "getprimaryfocus":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        WorldRenderer.CameraModeType i = (WorldRenderer.CameraModeType)args[0].AsInt;
                        return Flex.From(Game.WorldRenderer.CamEntries[(int)i].Thing != null ? Game.WorldRenderer.CamEntries[(int)i].Thing : Game.LocalPlayer);
                    }

                ///
                /// Targeting
                /// 
                case "jkendtarget":
                    // Clears the world renderer's current target.
                    Game.WorldRenderer.Target = null;
                    return Flex.True;

                case "jksettarget":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Game.WorldRenderer.Target = args[0].AsThing;
                        return Flex.True;
                    }
                // Copies the three integer arguments into TargetColors slots 0, 1 and 2.
                case "jksettargetcolors":
                    {
                        if (!CheckArgs(sc, args, 3))
                            return Flex.False;
                        for (int i = 0; i < 3; i++)
                            Game.WorldRenderer.TargetColors[i] = args[i].AsInt;
                        return Flex.True;
                    }
                // Sends skill to the target's COG with the other thing as source, the target as
                // sender and args[2] and args[3] as the first two params. A null reply, which
                // Message returns whenever it does not run the message, becomes True with a
                // warning.
                case "skilltarget":
                    {
                        if (!CheckArgs(sc, args, 4))
                            return Flex.False;
                        Thing target = args[0].AsThing;
                        if (target == null || target.Destroyed)
                            return Flex.False;
                        Thing other = args[1].AsThing;
                        if (other == null || other.Destroyed)
                            return Flex.False;
                        if (target.COG == null)
                            return Flex.False;
                        Flex val = target.COG.Message("skill", other, target, args[2], args[3]);
                        if (val == null)
                        {
                            CogLogWarning(sc, "skilltarget()'s  target is valid but may not support skill message.  defaulting to true");
                            val = Flex.True;
                        }
                        return val;
                    }
                // Collects clones of the player's bins flagged DroppedToBackpack with an amount
                // above zero, then spawns a +backpack thing at the player's sector and position
                // and stores that set in it. Returns -1 when nothing qualifies or the spawned
                // thing is not an ItemThing.
                case "createbackpack":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Player player = args[0].AsThing as Player;
                        if (player == null)
                            return Flex.False;
                        InventoryBinSet pBackpack = new InventoryBinSet();
                        foreach (InventoryBin bin in player.Inventory)
                        {
                            if ((bin.Flags & InventoryBin.Flag.DroppedToBackpack) == 0)
                                continue;
                            if (bin.Amount.AsDouble <= 0)
                                continue;
                            pBackpack.Add(bin.Clone());
                        }
                        if (pBackpack.Count == 0)
                        {
                            CogLogInfo(sc, "Player had nothing.. dropping no backpack");
                            return Flex.From(-1);
                        }
                        ItemThing backpack = Thing.Create(player, level, player.SectorId, player.Position, Orient.Zero, "+backpack", Game.Renderer, true) as ItemThing;
                        if (backpack == null)
                            return Flex.From(-1);
                        backpack.BackpackInventory = pBackpack;
                        return Flex.From(backpack);
                    }
                // Only an ItemThing with the Backpack item flag and stored contents qualifies.
                // Each stored amount is added to the player with ChangeInv, then the backpack
                // thing is destroyed.
                case "pickupbackpack":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Player player = args[0].AsThing as Player;
                        if (player == null)
                            return Flex.False;
                        ItemThing backpack = args[1].AsThing as ItemThing;
                        if (backpack == null || (backpack.ItemFlags & ItemThing.ItemFlag.Backpack) == 0)
                            return Flex.False;
                        if (backpack.BackpackInventory == null)
                            return Flex.False;
                        foreach (InventoryBin bin in backpack.BackpackInventory)
                            player.ChangeInv(Flex.From(bin.ID), bin.Amount);
                        backpack.Destroy();
                        return Flex.True;
                    }


                // Writes the actor's ExtraSpeed; things that are not actors return False.
                case "setactorextraspeed":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Actor p = args[0].AsThing as Actor;
                        if (p == null)
                            return Flex.False;
                        p.ExtraSpeed = args[1].AsDouble;
                        return Flex.True;
                    }

                ///
                /// Map Mode
                /// 
                case "getmapmodeflags":
                    {
                        // Map mode flags are returned as their integer value.
                        return Flex.From((int)level.MapModeFlags);
                    }
                // Bitwise clear, flags AND NOT argument. Example: flags 6 cleared with 2 leaves 4.
                case "clearmapmodeflags":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        level.MapModeFlags = (JKL.MapModeFlag)((int)level.MapModeFlags & ~(int)args[0].AsInt);
                        return Flex.True;
                    }
                // Bitwise OR into the current flags; bits already set stay set.
                case "setmapmodeflags":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        level.MapModeFlags = (JKL.MapModeFlag)((int)level.MapModeFlags | (int)args[0].AsInt);
                        return Flex.True;
                    }

                // Same lookup as getthingcapturecog without the warning: the thing's COG index, or
                // -1 when it has none.
                case "getthingclasscog":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing thing = args[0];
                        if (thing == null)
                            return Flex.False;
                        if (thing.COG == null)
                            return Flex.From(-1);
                        return Flex.From(thing.COG.ID);
                    }
                // Polls rather than blocks. The first call records the wall-clock start and
                // returns True, later calls return True until args[0] seconds have passed, and the
                // call that sees the time elapsed resets the start and returns False. Example:
                // sleep(0.5) returns True repeatedly, then False once half a second has gone by
                // since the first call.
                case "sleep":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        // The default DateTime marks that no sleep is in progress; the start time
                        // is one field per COG.
                        if (sc.cog.SleepTimeStart == new DateTime())
                        {
                            sc.cog.SleepTimeStart = DateTime.UtcNow;
                            return Flex.True;
                        }
                        TimeSpan span = (DateTime.UtcNow.Subtract(sc.cog.SleepTimeStart));
                        if (span.TotalSeconds < args[0].AsDouble)
                            return Flex.True;
                        sc.cog.SleepTimeStart = new DateTime();
                        return Flex.False;
                    }
                // True while the thing still moves; False once it has stopped or when the argument
                // does not resolve to a thing.
                case "waitforstop":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing thing = args[0].AsThing;
                        if (thing == null)
                            return Flex.False;
                        if (!thing.IsMoving)
                            return Flex.False;
                        return Flex.True;
                    }
                // True while the channel plays; False once it has stopped or when the id is
                // unknown.
                case "waitforsound":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Audio.Channel channel = Audio.GetChannelById(args[0].AsInt);
                        if (channel == null)
                            return Flex.False;
                        if (!channel.IsPlaying)
                            return Flex.False;
                        return Flex.True;
                    }


                ///
                /// Messages
                /// 
                case "sendtrigger":
                    {
                        // Builds a trigger message: args[1] is the source, args[2] to args[5] the
                        // four params, and the sender is the local player's id, or -1 without one,
                        // with the string thing as its type. args[0] is not read. Game.SendTrigger
                        // delivers it.
                        if (!CheckArgs(sc, args, 6))
                            return Flex.False;
                        MessageStruct triggerMsg = new MessageStruct("trigger");
                        triggerMsg.SourceRef = args[1];
                        triggerMsg.Params[0] = args[2];
                        triggerMsg.Params[1] = args[3];
                        triggerMsg.Params[2] = args[4];
                        triggerMsg.Params[3] = args[5];
                        triggerMsg.SenderRef = Flex.From(Game.LocalPlayer?.ID ?? -1);
                        triggerMsg.SenderType = Flex.From("thing", Flex.NativeType.String);
                        Game.SendTrigger(triggerMsg);
                        return Flex.True;
                    }
                // args[0] is the target COG index. Outside GameType.IJIF the message name comes
                // from the call's syntax tree, not from args[1]'s value: the right side of the
                // argument expression is cast to an identifier and its text is used. Under IJIF
                // the value 27 maps to user0 and any other value fails.
                case "sendmessage":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        int target = args[0].AsInt;
                        if (target < 0 || target >= level.COGs.Count)
                        {
                            CogLogWarning(sc, "Tried to sendmessage to invalid cog id " + target);
                            return Flex.False;
                        }
                        COG pCog = level.COGs[target];
                        // Without a syntax tree the name cannot be read, so the call is refused
                        // with a warning.
                        if (sc.expression == null)
                        {
                            CogLogWarning(sc, "Can't process SendMessage sent by net");
                            return Flex.False;
                        }
                        string message = null;
                        Parser.Expression expr = ((sc.expression as Parser.ParenthesisWrapperExpression).Expression as Parser.BinaryExpression).Right;
                        if (JK.GameType != GameType.IJIF)
                            message = (expr as Parser.IdentifierExpression).Identifier;
                        else if (args[1].AsInt == 27)
                            message = "user0";
                        else
                        {
                            CogLogWarning(sc, "LOL sendmessage dunno " + args[1].Text);
                            return Flex.False;
                        }
                        // The target's handler result is discarded; sendmessage itself returns
                        // True.
                        pCog.Message(message);
                        return Flex.True;
                    }
                // Six arguments: target COG index, message, and four params. The name is read from
                // the syntax tree as in sendmessage, but further down: four Left steps and then
                // one Right, where sendmessage takes a single Right for its two arguments.
                case "sendmessageex":
                    {
                        if (!CheckArgs(sc, args, 6))
                            return Flex.False;
                        int target = args[0].AsInt;
                        if (target < 0 || target >= level.COGs.Count)
                        {
                            CogLogWarning(sc, "SendMessageEx called with bad target cog ID " + target);
                            return Flex.False;
                        }

                        COG pCog = level.COGs[target];
                        string message = null;
                        if (JK.GameType != GameType.IJIF)
                            message = (((((((sc.expression as Parser.ParenthesisWrapperExpression).Expression as Parser.BinaryExpression).Left as Parser.BinaryExpression).Left as Parser.BinaryExpression).Left as Parser.BinaryExpression).Left as Parser.BinaryExpression).Right as Parser.IdentifierExpression).Identifier;
                        else if (args[1].AsInt == 27)
                            message = "user0";
                        else
                        {
                            CogLogWarning(sc, "LOL sendmessageex dunno " + args[1].Text);
                            return Flex.False;
                        }

                        // Without a calling COG only a warning is logged, and -1 is sent in place
                        // of the COG id.
                        if (sc.cog == null)
                        {
                            CogLogWarning(sc, "SendMessageEx doesn't have cog;  cannot provide valid sender ref");
                        }

                        // The local player is the source, typed Thing, and the calling COG's id is
                        // the sender, typed Cog. Because the sender type is Cog, Message skips its
                        // link and mask checks. The handler's return value becomes this syscall's
                        // result.
                        return pCog.Message(message, Flex.From(Game.LocalPlayer), MessageParamType.Thing,
                            sc.cog != null ? Flex.From(sc.cog.ID) : Flex.From(-1), MessageParamType.Cog,
                            args[2],
                            args[3],
                            args[4],
                            args[5]);
                    }
                // Always returns 99, with a warning each time.
                case "getperformancelevel":
                    {
                        CogLogWarning(sc, "indy getperformancelevel hardcoded to return 99");
                        return Flex.From(99);
                    }
                // Counts every known network peer.
                case "getnumplayers":
                    {
                        return Flex.From(Net.Peers.Count);
                    }
                // Counts the peers whose Team equals args[0] cast to a team.
                case "getnumplayersinteam":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Game.Team team = (Game.Team)args[0].AsInt;
                        int nums = 0;
                        foreach (Net.Peer peer in Net.Peers)
                            if (peer.Team == team)
                                nums++;
                        return Flex.From(nums);
                    }
                // Only the local player has a number, 0; every other thing gives -1.
                case "getplayernum":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing thing = args[0].AsThing;
                        if (thing == null)
                        {
                            CogLogWarning(sc, "Tried to get player num for nonexistant thing");
                            return Flex.From(-1);
                        }
                        if (thing == Game.LocalPlayer)
                            return Flex.From(0);
                        return Flex.From(-1);
                    }
                // Only player number 0 resolves, to the local player's id; any other number gives
                // -1.
                case "getplayerthing":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        if (args[0].AsInt != 0)
                            return Flex.From(-1);
                        return Flex.From(Game.LocalPlayer.ID);
                    }
                // The team is read from the thing's network peer; a thing without a peer logs a
                // warning and returns False.
                case "getplayerteam":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing thing = args[0].AsThing;
                        if (thing == null)
                            return Flex.False;
                        Net.Peer peer = thing.Peer;
                        if (peer == null)
                        {
                            CogLogWarning(sc, "Tried to call getplayerteam on thing with no net peer");
                            return Flex.False;
                        }
                        return Flex.From((int)peer.Team);
                    }
                case "setplayerteam":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing thing = args[0].AsThing;
                        if (thing == null)
                            return Flex.False;
                        Net.Peer peer = thing.Peer;
                        if (peer == null)
                        {
                            CogLogWarning(sc, "Tried to call setplayerteam on thing with no net peer");
                            return Flex.False;
                        }
                        peer.Team = (Game.Team)args[1].AsInt;
                        return Flex.True;
                    }
                // The index must fit the running message's Params array, which MessageStruct
                // creates with four entries.
                case "getparam":
                    {
                        if (msg == null)
                            return Flex.False;
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        int p = args[0].AsInt;
                        if (p < 0 || p >= msg.Params.Length)
                            return Flex.False;
                        return msg.Params[p];
                    }
                // Changes the running message's param in place, so later code in the same handler
                // reads the new value.
                case "setparam":
                    {
                        if (msg == null)
                            return Flex.False;
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        int p = args[0].AsInt;
                        if (p < 0 || p >= msg.Params.Length)
                            return Flex.False;
                        msg.Params[p] = args[1];
                        return Flex.True;
                    }

                // No loading happens here: the first argument is logged and returned unchanged, so
                // the script keeps using the value it passed.
                case "loadmodel":
                case "loadkeyframe":
                case "loadsound":
                case "loadtemplate":
                case "loaddummy":
                    {
                        CogLogInfo(sc, syscall + " returning original argument " + args[0].Text);
                        return args[0];
                    }
                // Local clock time packed as a vector of hour, minute and second; 14:05:09 gives
                // (14, 5, 9).
                case "getsystime":
                    {
                        DateTime pTime = DateTime.Now;
                        return Flex.From( new Vec3( pTime.Hour, pTime.Minute, pTime.Second ));
                    }
                // Local date packed as a vector of year, month and day.
                case "getsysdate":
                    {
                        DateTime pDate = DateTime.Now;
                        return Flex.From(new Vec3(pDate.Year, pDate.Month, pDate.Day));
                    }
                // All three names return the level's TotalTime.
                case "getleveltime":
                case "getflexgametime":
                case "getgametime":
                    {
                        return Flex.From(level.TotalTime);
                    }

                // True when the two values share any set bit: 6 and 2 give True, 4 and 2 give
                // False.
                case "bittest":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        return Flex.From((args[0] & args[1]).AsBool);
                    }
                // Returns the OR of the two values; neither argument is changed.
                case "bitset":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        return (args[0] | args[1]);
                    }
                // args[0] with the bits of args[1] removed, passed through uint before becoming a
                // double; 7 and 2 give 5.
                case "bitclear":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        return Flex.From((double)(uint)(args[0].AsInt & ~args[1].AsInt));
                    }

                // args[1] is the string id, picked from the two UNI files with the same split at
                // 1000 as jkstringconcatunistring; args[0] is not read. When the UNI file is not
                // available nothing is shown but True is still returned.
                case "jkprintunistring":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        UNI pUNI = null;
                        if (args[1].AsInt >= 1000)
                            pUNI = Game.Renderer.GetUNI("cogstrings.uni");
                        else
                            pUNI = Game.Renderer.GetUNI("jkstrings.uni");
                        if (pUNI != null)
                        {
                            string text = "COG_" + args[1].AsInt.ToString("00000");
                            string t = pUNI.Get(text);
                            Game.WorldRenderer.AddHUDMessage(t);
                        }
                        return Flex.True;
                    }
                // Takes one or three integers; with one, the same value fills all three PlaySong
                // parameters. Returns the channel id, or False when no channel is made.
                case "playsong":
                    {
                        if (args == null || (args.Length != 1 && args.Length != 3))
                        {
                            CogLogWarning(sc, syscall + " called with wrong arg count");
                            return Flex.False;
                        }
                        CogLogInfo(sc, "Play song " + args[0].AsInt);
                        Audio.Channel channel = (args.Length == 3) ? Audio.PlaySong(args[0].AsInt, args[1].AsInt, args[2].AsInt) : Audio.PlaySong(args[0].AsInt, args[0].AsInt, args[0].AsInt);
                        if (channel == null)
                            return Flex.False;
                        return Flex.From(channel.ID);
                    }
                // Same shape as playsong with text arguments; one argument fills all three
                // PlayMusic parameters.
                case "playmusic":
                    {
                        if (args == null || (args.Length != 1 && args.Length != 3))
                        {
                            CogLogWarning(sc, syscall + " called with wrong arg count");
                            return Flex.False;
                        }
                        CogLogInfo(sc, "Play music " + args[0].Text);
                        Audio.Channel channel = (args.Length == 3) ? Audio.PlayMusic(args[0].Text, args[1].Text, args[2].Text)
                            : Audio.PlayMusic(args[0].Text, args[0].Text, args[0].Text);
                        if (channel == null)
                            return Flex.False;
                        return Flex.From(channel.ID);
                    }
                // MusicVol is stored first, even when there is no song channel or music is not
                // allowed, in which case False is returned. Otherwise the song channel moves
                // toward the new volume, with 0.3 as the second SetTargetVolume argument.
                case "setmusicvol":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Audio.MusicVol = args[0].AsDouble;
                        
                        Audio.Channel channel = Audio.Song;
                        if (channel == null || !Audio.AllowMusic)
                            return Flex.False;
                        CogLogInfo(sc, string.Format("Set music volume to {0}", args[0].AsDouble));
                        channel.SetTargetVolume(args[0].AsDouble, .3);
                        return Flex.True;
                    }                
                // args[1] is the target volume and args[2] the second SetTargetVolume argument,
                // the slot setmusicvol fills with 0.3.
                case "changesoundvol":
                    {
                        if (!CheckArgs(sc, args, 3))
                            return Flex.False;
                        Audio.Channel channel = Audio.GetChannelById(args[0].AsInt);
                        if (channel == null)
                            return Flex.False;
                        channel.SetTargetVolume(args[1].AsDouble, args[2].AsDouble);
                        return Flex.True;
                    }
                case "changesoundpitch":
                    {
                        if (!CheckArgs(sc, args, 3))
                            return Flex.False;
                        Audio.Channel channel = Audio.GetChannelById(args[0].AsInt);
                        if (channel == null)
                            return Flex.False;
                        channel.SetTargetPitch(args[1].AsDouble, args[2].AsDouble);
                        return Flex.True;
                    }
                // args[1] is required by the count check but is not read.
                case "stopsound":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Audio.Channel channel = Audio.GetChannelById(args[0].AsInt);
                        if (channel == null)
                            return Flex.False;
                        channel.Stop();
                        return Flex.True;
                    }

                ///
                /// Vector syscalls
                /// 
                case "vectorx":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        return Flex.From(args[0].AsVec3.x);
                    }
                case "vectory":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        return Flex.From(args[0].AsVec3.y);
                    }
                case "vectorz":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        return Flex.From(args[0].AsVec3.z);
                    }
                // Returns the result of the Vec3 * Vec3 operator applied to the two vectors.
                case "vectordot":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        return Flex.From((args[0].AsVec3) * (args[1].AsVec3));
                    }
                case "vectoradd":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        return Flex.From(args[0].AsVec3 + args[1].AsVec3);
                    }
                case "vectorsub":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        return Flex.From(args[0].AsVec3 - args[1].AsVec3);
                    }
                case "vectordist":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        // Magnitude of the difference: (1, 0, 0) and (4, 4, 0) give 5.
                        Vec3 v = args[0].AsVec3 - args[1].AsVec3;
                        return Flex.From(v.Magnitude);
                    }
                case "vectorlen":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Vec3 v = args[0].AsVec3;
                        return Flex.From(v.Magnitude);
                    }
                case "vectorset":
                    {
                        if (!CheckArgs(sc, args, 3))
                            return Flex.False;
                        return Flex.From(new Vec3(args[0].AsDouble, args[1].AsDouble, args[2].AsDouble));
                    }
                case "vectorscale":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        return Flex.From(args[0].AsVec3 * args[1].AsDouble);
                    }
                // Returns the vector's Unit property.
                case "vectornorm":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Vec3 v = args[0].AsVec3;
                        return Flex.From(v.Unit);
                    }
                // Returns the result of the Vec3 ^ operator on the two vectors.
                case "vectorcross":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        return Flex.From((args[0].AsVec3) ^ (args[1].AsVec3));
                    }

                ///
                /// Actions
                /// 
                case "damagething":
                    {
                        // Argument order is thing, damage amount, damage type flags, then the
                        // thing credited with the damage; the level's TotalTime is recorded as the
                        // time. Returns what Thing.Damage returns, or -1 when the target does not
                        // resolve.
                        if (!CheckArgs(sc, args, 4))
                            return Flex.False;
                        Thing pThing = args[0].AsThing;
                        if (pThing == null)
                            return Flex.From(-1);
                        return Flex.From(pThing.Damage(new DamageInfo(args[3].AsThing, args[1].AsDouble, (DamageInfo.TypeFlag)args[2].AsInt, Game.Level.TotalTime)));   
                    }
                // Returns the thing's Owner, or -1 when the thing does not resolve.
                case "getthingparent":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing pThing = args[0].AsThing;
                        if (pThing == null)
                            return Flex.From(-1);
                        return Flex.From(pThing.Owner);
                    }
                // Returns the thing's UniqueID, the value getthingbysignature searches for.
                case "getthingsignature":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing pThing = args[0].AsThing;
                        if (pThing == null)
                            return Flex.From(-1);
                        return Flex.From(pThing.UniqueID);
                    }
                case "applyforce":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        pThing.ApplyForce(args[1]);
                        return Flex.True;
                    }
                case "destroything":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        pThing.Destroy();
                        return Flex.True;
                    }
                // Adds the calling COG to the thing's captured list once, so repeated calls add no
                // duplicates; without a COG nothing is added but True is still returned.
                case "capturething":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        if (sc.cog != null && !pThing.CapturedCOGs.Contains(sc.cog))
                            pThing.CapturedCOGs.Add(sc.cog);
                        return Flex.True;
                    }
                // Removes every occurrence of the calling COG from the captured list.
                case "releasething":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;

                        if (sc.cog != null)
                            while (pThing.CapturedCOGs.Contains(sc.cog))
                                pThing.CapturedCOGs.Remove(sc.cog);

                        return Flex.True;
                    }
                // Looks the keyframe up by name and returns its Length; an unknown name logs a
                // warning and returns False.
                case "getkeylen":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        if (args[0] == null)
                            return Flex.False;
                        Animation anim = Resource.GetAnimation(args[0].Text);
                        if (anim == null)
                        {
                            CogLogWarning(sc, "Couldn't find keyframe " + args[0].Text);
                            return Flex.False;
                        }
                        return Flex.From(anim.Length);
                    }
                // At least four arguments; more only log a warning. args[2] is passed as the first
                // of two integer parameters and args[2] plus 2 as the second, with args[3] as
                // animation flags. Returns PlayKey's result.
                case "playkey":
                    {
                        if (args == null || args.Length < 4)
                        {
                            CogLogWarning(sc, syscall + " called with wrong arg count");
                            return Flex.False;
                        }
                        else if (args.Length > 4)
                        {
                            CogLogWarning(sc, "PlayKey extra params ignored");
                        }

                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        Animation anim = Resource.GetAnimation(args[1].Text);
                        if (anim == null)
                        {
                            CogLogWarning(sc, "Couldn't find keyframe " + args[1].Text);
                            return Flex.False;
                        }
                        return Flex.From(pThing.PlayKey(anim, args[2].AsInt, args[2].AsInt + 2, (Animation.Flag)args[3].AsInt));
                    }
                case "stopkey":
                    {
                        if (!CheckArgs(sc, args, 3))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        pThing.StopAnimation(args[1].AsInt, args[2].AsDouble);
                        return Flex.True;
                    }
                case "jkdisablesaber":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Actor pActor = args[0].AsThing as Actor;
                        if (pActor == null)
                            return Flex.False;
                        pActor.SaberEnable = false;
                        return Flex.True;
                    }
                // Four arguments are required but args[3] is not read. SaberHitStuff is cleared on
                // every enable.
                case "jkenablesaber":
                    {
                        if (!CheckArgs(sc, args, 4))
                            return Flex.False;
                        Actor pActor = args[0].AsThing as Actor;
                        if (pActor == null)
                            return Flex.False;
                        pActor.SaberEnable = true;
                        pActor.SaberDamage = args[1].AsDouble;
                        pActor.SaberEnableLength = args[2].AsDouble;
                        pActor.SaberHitStuff.Clear();
                        return Flex.True;
                    }
                // Nine arguments in this order: actor, side material, tip material, base radius,
                // tip radius, length, then the wall-hit, flesh-hit and clash templates.
                case "jksetsaberinfo":
                    {
                        if (!CheckArgs(sc, args, 9))
                            return Flex.False;
                        Actor pActor = args[0].AsThing as Actor;
                        if (pActor == null)
                            return Flex.False;

                        CogLogInfo(sc, "Saber info from " + sc.cog.Name);
                        pActor.SaberMaterialSide = args[1].Text;
                        pActor.SaberMaterialTip = args[2].Text;
                        pActor.SaberBaseRadius = args[3].AsDouble;
                        pActor.SaberTipRadius = args[4].AsDouble;
                        pActor.SaberLength = args[5].AsDouble;
                        pActor.SaberTemplateWallHit = args[6].Text;
                        pActor.SaberTemplateFleshHit = args[7].Text;
                        pActor.SaberTemplateClash = args[8].Text;

                        return Flex.True;
                    }
                // Four arguments: position offset, orientation offset and their two reset speeds,
                // written straight to the world renderer.
                case "setpovshake":
                    {
                        if (!CheckArgs(sc, args, 4))
                            return Flex.False;
                        Game.WorldRenderer.POVShakePosition = args[0].AsVec3;
                        Game.WorldRenderer.POVShakeOrient = args[1].AsOrient;
                        Game.WorldRenderer.POVShakePositionResetSpeed = args[2].AsDouble;
                        Game.WorldRenderer.POVShakeOrientResetSpeed = args[3].AsDouble;
                        return Flex.True;
                    }
                // Acts only for the local player; any other thing returns False.
                case "jksetwaggle":
                    {
                        if (!CheckArgs(sc, args, 3))
                            return Flex.False;
                        if (args[0].AsThing != Game.LocalPlayer)
                            return Flex.False;
                        Game.WorldRenderer.Waggle = args[1].AsVec3;
                        Game.WorldRenderer.WaggleSpeed = args[2].AsDouble;
                        return Flex.True;
                    }
                // An unknown model name returns False and leaves the POV model unchanged; a found
                // one gets a fresh ModelState.
                case "jksetpovmodel":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Player p = args[0].AsThing as Player;
                        if (p == null)
                            return Flex.False;
                        Model pModel = Resource.GetModel(args[1].Text);
                        if (pModel == null)
                            return Flex.False;
                        p.POVModel = pModel;
                        p.POVModelState = new ModelState(p.POVModel);
                        return Flex.True;
                    }
                // Needs a POV model already set by jksetpovmodel. args[2] is passed to both
                // integer parameters of PlayKey, where playkey adds 2 to the second.
                case "jkplaypovkey":
                    {
                        if (!CheckArgs(sc, args, 4))
                            return Flex.False;
                        Player p = args[0].AsThing as Player;
                        if (p == null)
                            return Flex.From(-1);

                        if (p.POVModel == null || p.POVModelState == null)
                            return Flex.From(-1);
                        Animation anim = Resource.GetAnimation(args[1].Text);
                        if (anim == null)
                            return Flex.From(-1);
                        return Flex.From(p.POVModelState.PlayKey(anim, args[2].AsInt, args[2].AsInt, (Animation.Flag)args[3].AsInt));
                    }
                case "jkstoppovkey":
                    {
                        if (!CheckArgs(sc, args, 3))
                            return Flex.False;
                        Player p = args[0].AsThing as Player;
                        if (p == null)
                            return Flex.False;
                        if (p.POVModel == null || p.POVModelState == null)
                            return Flex.False;
                        p.POVModelState.StopAnimation(args[1].AsInt, args[2].AsDouble);
                        return Flex.True;
                    }
                // Only for a real player type with an AnimClass. The model becomes a node override
                // at the node stored under joint type 3, and nothing happens when the joint table
                // has three or fewer entries.
                case "jksetweaponmesh":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Player p = args[0].AsThing as Player;
                        if (p == null || p.AnimClass == null)
                            return Flex.False;
                        if (!p.IsRealPlayerType)
                            return Flex.False;
                        Model pModel = Resource.GetModel(args[1].Text);
                        if (pModel == null)
                            return Flex.False;
                        int iNode = 3;
                        if (iNode >= p.AnimClass.Joints.Count)
                            return Flex.False;
                        int idx = p.AnimClass.Joints[(AnimClass.JointType)iNode];
                        p.ModelState.ModelNodeOverrides[idx] = pModel;
                        return Flex.True;
                    }
                // Under GameType.IJIF two arguments are taken and 0 is passed as the second value;
                // other game types take three and pass args[2].
                case "activateweapon":
                    {
                        if (JK.GameType == GameType.IJIF)
                        {
                            if (!CheckArgs(sc, args, 2))
                                return Flex.False;
                            Player pPlayer = args[0].AsThing as Player;
                            if (pPlayer == null)
                                return Flex.False;
                            return pPlayer.ActivateWeapon(args[1], Flex.From(0));
                        }
                        else
                        {
                            if (!CheckArgs(sc, args, 3))
                                return Flex.False;
                            Player pPlayer = args[0].AsThing as Player;
                            if (pPlayer == null)
                                return Flex.False;
                            return pPlayer.ActivateWeapon(args[1], args[2]);
                        }
                    }
                // Under GameType.IJIF one argument is taken and 0 is passed; other game types take
                // two and pass args[1].
                case "deactivateweapon":
                    {
                        if (JK.GameType == GameType.IJIF)
                        {
                            if (!CheckArgs(sc, args, 1))
                                return Flex.False;
                            Player pPlayer = args[0].AsThing as Player;
                            if (pPlayer == null)
                                return Flex.False;
                            return pPlayer.DeactivateWeapon(Flex.From(0));
                        }
                        else
                        {
                            if (!CheckArgs(sc, args, 2))
                                return Flex.False;
                            Player pPlayer = args[0].AsThing as Player;
                            if (pPlayer == null)
                                return Flex.False;
                            return pPlayer.DeactivateWeapon(args[1]);
                        }
                    }
                case "changefirerate":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Player pPlayer = args[0].AsThing as Player;
                        if (pPlayer == null)
                            return Flex.False;
                        pPlayer.FireRate = args[1];
                        return Flex.True;
                    }

                case "aiclearmode":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Actor pActor = args[0].AsThing as Actor;
                        if (pActor == null || pActor.Brain == null)
                            return Flex.False;
                        pActor.Brain.ClearFlags((Brain.Flag)args[1].AsInt);
                        return Flex.True;
                    }
                case "aigetmode":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Actor pActor = args[0].AsThing as Actor;
                        if (pActor == null || pActor.Brain == null)
                            return Flex.False;
                        return Flex.From((int)pActor.Brain.Flags);
                    }
                case "aisetmode":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Actor pActor = args[0].AsThing as Actor;
                        if (pActor == null || pActor.Brain == null)
                            return Flex.False;
                        pActor.Brain.SetFlags((Brain.Flag)args[1].AsInt);
                        return Flex.True;
                    }
                // The current brain is discarded first, and a new one is built only if the AI
                // class name resolves, so an unknown name leaves the actor without a brain while
                // still returning True.
                case "aisetclass":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Actor pActor = args[0].AsThing as Actor;
                        if (pActor == null)
                            return Flex.False;
                        pActor.Brain = null;
                        pActor.AIClass = Resource.GetAIClass(args[1].Text);
                        if (pActor.AIClass != null)
                            pActor.Brain = new Brain(pActor, pActor.AIClass);
                        return Flex.True;
                    }
                case "aisetmovething":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Actor pActor = args[0].AsThing as Actor;
                        if (pActor == null || pActor.Brain == null)
                            return Flex.False;
                        pActor.Brain.SetMoveTarget(args[1].AsThing);
                        return Flex.True;
                    }
                // Writes the actor's MaxThrust; the call still requires an existing brain to
                // succeed.
                case "aisetmovespeed":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Actor pActor = args[0].AsThing as Actor;
                        if (pActor == null || pActor.Brain == null)
                            return Flex.False;
                        pActor.MaxThrust = args[1].AsDouble;
                        return Flex.True;
                    }
                // Points the brain at the position of one of the actor's own frames; an invalid
                // frame index logs a warning and returns False.
                case "aisetlookframe":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Actor pActor = args[0].AsThing as Actor;
                        if (pActor == null || pActor.Brain == null)
                            return Flex.False;
                        Thing.Frame tFrame = pActor.GetFrame(args[1].AsInt);
                        if (tFrame == null)
                        {
                            CogLogWarning(sc, "aisetlookframe tried to get invalid frame " + args[1].AsInt);
                            return Flex.False;
                        }
                        pActor.Brain.SetLookTarget(tFrame.Position);
                        return Flex.True;
                    }
                case "aisetmoveframe":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Actor pActor = args[0].AsThing as Actor;
                        if (pActor == null || pActor.Brain == null)
                            return Flex.False;
                        Thing.Frame tFrame = pActor.GetFrame(args[1].AsInt);
                        if (tFrame == null)
                        {
                            CogLogWarning(sc, "aisetmoveframe tried to get invalid frame " + args[1].AsInt);
                            return Flex.False;
                        }
                        pActor.Brain.SetMoveTarget(tFrame.Position);
                        return Flex.True;
                    }
                case "aisetlookpos":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Actor pActor = args[0].AsThing as Actor;
                        if (pActor == null || pActor.Brain == null)
                            return Flex.False;
                        pActor.Brain.SetLookTarget(args[1].AsVec3);
                        return Flex.True;
                    }
                case "aisetmovepos":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Actor pActor = args[0].AsThing as Actor;
                        if (pActor == null || pActor.Brain == null)
                            return Flex.False;
                        pActor.Brain.SetMoveTarget(args[1].AsVec3);
                        return Flex.True;
                    }
                case "aigetmovepos":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Actor pActor = args[0].AsThing as Actor;
                        if (pActor == null || pActor.Brain == null)
                            return Flex.False;
                        return Flex.From(pActor.Brain.MoveTarget);
                    }
                case "aisetfiretarget":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Actor pActor = args[0].AsThing as Actor;
                        if (pActor == null || pActor.Brain == null)
                            return Flex.False;
                        pActor.Brain.SetAttackTarget(args[1].AsThing);
                        return Flex.True;
                    }
                // At least two arguments; extras are logged and ignored. The cutscene flag worked
                // out at the top is passed to PlayMode.
                case "playmode":
                    {
                        if (args == null || args.Length < 2)
                        {
                            CogLogWarning(sc, syscall + " called with wrong arg count");
                            return Flex.False;
                        }
                        if (args.Length != 2)
                            CogLogWarning(sc, string.Format("{0} called with {1} args, expected 2.. ignoring rest", syscall, args.Length));

                        Actor pActor = args[0].AsThing as Actor;
                        if (pActor == null)
                            return Flex.False;
                        return pActor.PlayMode(args[1], cutsceneCOG);
                    }
                case "getthingtemplate":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        return Flex.From(pThing.TemplateName, Flex.NativeType.String);
                    }
                case "getcollidetype":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        return Flex.From((int)pThing.CollideType);
                    }
                case "setcollidetype":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        pThing.CollideType = (Thing.Collide)args[1].AsInt;
                        return Flex.True;
                    }
                // Returns -1 when the thing has no model, otherwise the model name as a string.
                case "getthingmodel":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        if (pThing.Model == null)
                            return Flex.From(-1);
                        return Flex.From(pThing.Model.Name, Flex.NativeType.String);
                    }
                // An unknown name sets the model to null and keeps the old ModelState; a found
                // model gets a new ModelState.
                case "setthingmodel":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        Model pModel = Resource.GetModel(args[1].Text);
                        pThing.Model = pModel;
                        if (pModel != null)
                            pThing.ModelState = new ModelState(pModel);
                        return Flex.True;
                    }
                case "setthingfireoffset":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing pThing = args[0].AsThing;
                        if (pThing == null)
                            return Flex.False;
                        pThing.FireOffset = args[1].AsVec3;
                        return Flex.True;
                    }
                case "getthingfireoffset":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing pThing = args[0].AsThing;
                        if (pThing == null)
                            return Flex.False;
                        return Flex.From(pThing.FireOffset);
                    }
                case "getthinguserdata":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        return pThing.UserData;
                    }
                case "setthinguserdata":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        pThing.UserData = args[1];
                        return Flex.True;
                    }
                case "getphysicsflags":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        return Flex.From((int)pThing.PhysicsFlags);
                    }
                // ORs the bits into the physics flags; clearphysicsflags below removes bits with
                // AND NOT.
                case "setphysicsflags":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        pThing.PhysicsFlags = (Thing.PhysicsFlag)((int)pThing.PhysicsFlags | (int)args[1].AsInt);
                        return Flex.True;
                    }
                case "clearphysicsflags":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        pThing.PhysicsFlags = (Thing.PhysicsFlag)((int)pThing.PhysicsFlags & ~(int)args[1].AsInt);
                        return Flex.True;
                    }

                ///
                /// Sectors
                /// 
                case "setsectorthrust":
                // Thrust is args[1] scaled by args[2] without normalising, so the vector's own
                // length counts too; (0, 0, 2) with 3 gives (0, 0, 6).
                case "sectorthrust":
                    {
                        if (!CheckArgs(sc, args, 3))
                            return Flex.False;
                        Sector pSector = level.GetSectorByIndex(args[0].AsInt);
                        if (pSector == null)
                            return Flex.False;
                        pSector.Thrust = args[1].AsVec3 * args[2].AsDouble;
                        return Flex.True;
                    }
                case "getsectortint":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Sector pSector = level.GetSectorByIndex(args[0].AsInt);
                        if (pSector == null)
                            return Flex.False;
                        return Flex.From(pSector.Tint);
                    }
                // The vector argument is cast to Color4 and stored as the sector tint.
                case "setsectortint":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Sector pSector = level.GetSectorByIndex(args[0].AsInt);
                        if (pSector == null)
                            return Flex.False;
                        pSector.Tint = (Color4)args[1].AsVec3;
                        return Flex.True;
                    }

                case "getsectorcount":
                    {
                        return Flex.From(level.Sectors.Count);
                    }
                case "getnumsectorsurfaces":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        return Flex.From(level.GetSectorByIndex(args[0].AsInt).NumSurfaces);
                    }

                ///
                /// Options
                /// 
                case "getdifficulty":
                    {
                        // The four option getters return their enum values as integers.
                        return Flex.From((int)Game.Difficulty);
                    }
                case "getautopickup":
                    {
                        return Flex.From((int)Game.AutoPickup);
                    }
                case "getautoreload":
                    {
                        return Flex.From((int)Game.AutoReload);
                    }
                case "getautoswitch":
                    {
                        return Flex.From((int)Game.AutoSwitch);
                    }

                ///
                /// Jedi Knight specific lol
                /// 
                case "getcurweaponmode":
                    {
                        // Reads only the local player and ignores any arguments: 1 while firing
                        // secondary, 0 while firing primary, -1 when not firing.
                        if (Game.LocalPlayer.firing)
                        {
                            if (Game.LocalPlayer.secondaryfire)
                                return Flex.From(1);
                            else
                                return Flex.From(0);
                        }
                        else
                            return Flex.From(-1);
                    }
                // Sends autoselect to the bin's COG with args[2] as the param and returns that
                // COG's reply directly; -1 when there is no bin or no COG.
                case "getweaponpriority":
                    {
                        if (!CheckArgs(sc, args, 3))
                            return Flex.False;
                        Player player = args[0].AsThing as Player;
                        if (player == null)
                            return Flex.False;
                        InventoryBin invBin = player.Inventory[args[1]];
                        if (invBin == null)
                            return Flex.From(-1);
                        if (invBin.COG == null)
                            return Flex.From(-1);
                        return invBin.COG.Message("autoselect", player, args[2]);
                    }

                ///
                /// Actor Specific
                /// 
                case "setarmedmode":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Player p = args[0].AsThing as Player;
                        if (p == null)
                            return Flex.False;
                        p.Armed = (Actor.ArmedMode)args[1].AsInt;
                        return Flex.True;
                    }
                case "selectweapon":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Player p = args[0].AsThing as Player;
                        if (p == null)
                            return Flex.False;
                        p.SelectWeapon(args[1]);
                        return Flex.True;
                    }


                ///
                /// Surfaces
                /// 
                case "getfacegeomode":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        return Flex.From((int)args[0].AsSurface.GeoMode);
                    }
                case "setfacegeomode":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Surface pSurface = args[0].AsSurface;
                        if (pSurface == null)
                            return Flex.False;
                        pSurface.GeoMode = (Surface.GeoModeType)args[1].AsInt;
                        return Flex.True;
                    }
                case "getsurfacenormal":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        return Flex.From(args[0].AsSurface.Normal);
                    }
                case "getnumsurfacevertices":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        return Flex.From(args[0].AsSurface.Vertices.Length);
                    }
                // The vertex index is checked against the surface's Intensities, and that entry's
                // R, G and B are returned as a vector.
                case "getsurfacevertexlightrgb":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Surface pSurface = args[0].AsSurface;
                        int iVertex = args[1].AsInt;
                        if (iVertex < 0 || iVertex >= pSurface.Intensities.Length)
                        {
                            CogLogWarning(sc, "getsurfacevertexlightrgb tried to get invalid vertex " + iVertex + " for surface " + pSurface.ID + ", " + pSurface.Intensities.Length + " intensities exist");
                            return Flex.False;
                        }
                        Surface.VertexIntensity vI = pSurface.Intensities[iVertex];
                        return Flex.From(new Vec3(vI.R, vI.G, vI.B));
                    }
                // Components x, y and z of args[2] become R, G and B, and IntensitiesDirty is set
                // on the surface.
                case "setsurfacevertexlightrgb":
                    {
                        if (!CheckArgs(sc, args, 3))
                            return Flex.False;
                        Surface pSurface = args[0].AsSurface;
                        int iVertex = args[1].AsInt;
                        if (iVertex < 0 || iVertex >= pSurface.Intensities.Length)
                        {
                            CogLogWarning(sc, "setsurfacevertexlightrgb tried to get invalid vertex " + iVertex + " for surface " + pSurface.ID + ", " + pSurface.Intensities.Length + " intensities exist");
                            return Flex.False;
                        }
                        Surface.VertexIntensity vI = pSurface.Intensities[iVertex];
                        vI.R = args[2].AsVec3.x;
                        vI.G = args[2].AsVec3.y;
                        vI.B = args[2].AsVec3.z;
                        pSurface.IntensitiesDirty = true;
                        return Flex.True;
                    }
                // Computed as the sector's SurfaceStart plus args[1]; start 120 with index 3 gives
                // surface 123.
                case "getsectorsurfaceref":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        return Flex.From(level.GetSectorByIndex(args[0].AsInt).SurfaceStart + args[1].AsInt);
                    }
                // A surface without a material name gives an empty string.
                case "getsurfacemat":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Surface pSurface = args[0].AsSurface;
                        if (pSurface == null)
                            return Flex.False;
                         return Flex.From(pSurface.MaterialName != null ? pSurface.MaterialName : string.Empty, Flex.NativeType.String);
                    }

                ///
                /// Things
                /// 
                case "getthingcount":
                    {
                        // Returns the level's NumThingIndices.
                        return Flex.From(level.NumThingIndices);
                    }
                
                // Two lookups, both bounds-checked: the surface's vertex slot gives a level vertex
                // id, and that id picks the position from the level's vertex list.
                case "getsurfacevertexpos":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Surface aSurface = args[0].AsSurface;
                        int iVertex = args[1].AsInt;
                        if (iVertex < 0 || iVertex >= aSurface.Vertices.Length)
                            return Flex.False;
                        int iVertexReference = aSurface.Vertices[iVertex].VertexId;
                        if (iVertexReference < 0 || iVertexReference >= level.Vertices.Count)
                            return Flex.False;
                        return Flex.From(level.Vertices[iVertexReference]);
                    }
                // Maps a sector-local vertex index through the sector's Vertices array into the
                // level's vertex list.
                case "getsectorvertexpos":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Sector pSector = level.GetSectorByIndex(args[0].AsInt);
                        if (pSector == null)
                            return Flex.False;
                        return Flex.From(level.Vertices[pSector.Vertices[args[1].AsInt]]);
                    }
                // -1 when the thing does not resolve or has no sector, otherwise the sector's ID.
                case "getthingsector":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.From(-1);
                        Sector pSector = pThing.Sector;
                        if (pSector == null)
                            return Flex.From(-1);
                        return Flex.From(pSector.ID);
                    }
                case "getattachflags":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        return Flex.From((int)pThing.AttachFlags);
                    }
                case "setattachflags":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        pThing.AttachFlags = (Thing.AttachFlag)args[1].AsInt;
                        return Flex.True;
                    }
                // Attaches args[0] to args[1] with InheritMovement as the only attach flag.
                case "attachthingtothing":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing pThing = args[0];
                        Thing pOtherThing = args[1];
                        if (pThing == null)
                            return Flex.False;
                        if (pOtherThing == null)
                            return Flex.False;
                        pThing.Attach(pOtherThing, Thing.AttachFlag.InheritMovement);
                        return Flex.True;
                    }
                // Same as attachthingtothing with the attach flags taken from args[2].
                case "attachthingtothingex":
                    {
                        if (!CheckArgs(sc, args, 3))
                            return Flex.False;
                        Thing pThing = args[0];
                        Thing pOtherThing = args[1];
                        if (pThing == null)
                            return Flex.False;
                        if (pOtherThing == null)
                            return Flex.False;
                        pThing.Attach(pOtherThing, (Thing.AttachFlag)args[2].AsInt);
                        return Flex.True;
                    }
                // Maps a joint type number to the node index stored in the thing's AnimClass; -1
                // when there is no AnimClass or the number is outside the joint table.
                case "getthingjointnode":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null || pThing.AnimClass == null)
                            return Flex.From(-1);
                        int iNode = args[1].AsInt;
                        if (iNode < 0 || iNode >= pThing.AnimClass.Joints.Count)
                            return Flex.From(-1);
                        return Flex.From(pThing.AnimClass.Joints[(AnimClass.JointType)iNode]);
                    }
                // Attaches with ModelNode, using args[2] as node index, args[3] as position offset
                // and args[4] as orientation offset.
                case "attachthingtothingnode":
                    {
                        if (!CheckArgs(sc, args, 5))
                            return Flex.False;
                        Thing pThing = args[0];
                        Thing pOtherThing = args[1];
                        if (pThing == null)
                            return Flex.False;
                        if (pOtherThing == null)
                            return Flex.False;
                        pThing.Attach(pOtherThing, Thing.AttachFlag.ModelNode, args[2].AsInt, args[3].AsVec3, args[4].AsOrient);
                        return Flex.True;
                    }
                case "detachthing":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        pThing.Detach();
                        return Flex.True;
                    }
                // A thing that does not resolve gives a zero vector with a warning rather than
                // False; getthinguvec and getthingrvec do the same.
                case "getthinglvec":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                        {
                            CogLogWarning(sc, "Bad thing for vec " + args[0].Text);
                            return Flex.From(Vec3.Zero);
                        }
                        Orient o = pThing.Orientation;
                        return Flex.From(o.Forward);
                    }
                case "getthinguvec":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                        {
                            CogLogWarning(sc, "Bad thing for vec " + args[0].Text);
                            return Flex.From(Vec3.Zero);
                        }
                        Orient o = pThing.Orientation;
                        return Flex.From(o.Up);
                    }
                case "getthingrvec":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                        {
                            CogLogWarning(sc, "Bad thing for vec " + args[0].Text);
                            return Flex.From(Vec3.Zero);
                        }
                        Orient o = pThing.Orientation;
                        return Flex.From(o.Right);
                    }
                // Builds an orientation facing along args[1] with +Z as the up reference.
                case "setthinglook":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        Orient newO = Orient.FromVec(args[1].AsVec3, Vec3.PosZ);
                        pThing.Orientation = newO;
                        return Flex.True;
                    }
                case "setthingcurlightmode":
                case "setthinglightmode":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        pThing.LightMode = (Surface.LightModeType)args[1].AsInt;
                        return Flex.True;
                    }

                ///
                /// Thing motion
                /// 
                case "getthingthrust":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        return Flex.From(((Thing)args[0]).Thrust);
                    }
                case "setthingthrust":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        ((Thing)args[0]).Thrust = args[1].AsVec3;
                        return Flex.True;
                    }
                case "getthingvel":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                        {
                            CogLogWarning(sc, "GetThingVel has invalid thing " + args[0].ToString());
                            return Flex.From(Vec3.Zero);
                        }
                        return Flex.From(pThing.Velocity);
                    }
                case "getthingrotvel":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        return Flex.From(((Thing)args[0]).AngularVelocity);
                    }

                ///
                /// Thing type flags
                /// Any type
                /// 
                case "getitemflags":
                // All six names read the same TypeFlags field, so item, weapon, explosion,
                // particle and actor flags share one storage on the thing.
                case "getweaponflags":
                case "getexplosionflags":
                case "getparticleflags":
                case "getactorflags":
                case "gettypeflags":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        return Flex.From((int)pThing.TypeFlags);
                    }
                // ORs the argument's bits into TypeFlags for all six names.
                case "setitemflags":
                case "setweaponflags":
                case "setexplosionflags":
                case "setparticleflags":
                case "setactorflags":
                case "settypeflags":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        pThing.TypeFlags |= (uint)args[1].AsInt;
                        return Flex.True;
                    }
                // Removes the argument's bits from TypeFlags for all six names.
                case "clearitemflags":
                case "clearweaponflags":
                case "clearexplosionflags":
                case "clearparticleflags":
                case "clearactorflags":
                case "cleartypeflags":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        uint iFlagsToClear = (uint)args[1].AsInt;
                        // When the thing is the local player and the main form's cheatInvunerable
                        // box is checked, the bit with value 8 is taken out of the mask first, so
                        // that bit stays set.
                        if (pThing == Game.LocalPlayer && Program.MainForm.cheatInvunerable.Checked)
                            iFlagsToClear &= ~8u;
                        pThing.TypeFlags &= ~iFlagsToClear;
                        return Flex.True;
                    }
                case "getthingflags":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        return Flex.From((int)pThing.Flags);
                    }
                // Delegates to the thing and returns its result.
                case "setthingflags":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        return pThing.SetThingFlags(args[1]);
                    }
                case "clearthingflags":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        return pThing.ClearThingFlags(args[1]);
                    }
                case "getthingmass":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        return Flex.From(pThing.Mass);
                    }
                case "setthingmass":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        pThing.Mass = args[1].AsDouble;
                        return Flex.True;
                    }

                ///
                /// Thing attributes 
                /// 
                case "healthing":
                    {
                        // Passes the amount to Thing.Heal and returns True.
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        pThing.Heal(args[1].AsDouble);
                        return Flex.True;
                    }
                case "gethealth":
                case "getthinghealth":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        return Flex.From(pThing.Health);
                    }
                case "sethealth":
                case "setthinghealth":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        pThing.Health = (args[1].AsDouble);
                        return Flex.True;
                    }
                case "getthinglight":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        return Flex.From(pThing.Light);
                    }
                // Takes three or four arguments. With four, args[1] is a color and the two numbers
                // after it move one place right; with three the color is white. Example: (thing,
                // 0.5, 2) uses white, 0.5 and 2, while (thing, color, 0.5, 2) uses that color, 0.5
                // and 2.
                case "thinglight":
                case "setthinglight":
                    {
                        if (args == null || (args.Length < 3))
                        {
                            CogLogWarning(sc, syscall + " called with wrong arg count");
                            return Flex.False;
                        }
                        bool useColor = args.Length == 4;

                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        var color = useColor ? args[1].AsColor4 : Color4.white();
                        // When the renderer's color extensions are on and the caller is
                        // force_deadlysight.cog, the color comes from args[1]'s numeric value
                        // instead: exactly 1.0 gives red, anything else white.
                        if (WorldRenderer.ColorExtensions && sc.cog != null && sc.cog.Name.Equals("force_deadlysight.cog", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (args[1].AsDouble == 1.0)
                                color = Color4.red();
                            else
                                color = Color4.white();
                        }

                        pThing.SetLight(args[useColor ? 2 : 1].AsDouble, color, args[useColor ? 3 : 2].AsDouble);
                        return Flex.True;
                    }

                case "setheadlightintensity":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Actor actor = args[0].AsThing as Actor;
                        if (actor == null)
                            return Flex.False;
                        actor.LightIntensity = args[1].AsDouble;
                        return Flex.True;
                    }

                // Returns the index of the first model node whose name matches case-insensitively,
                // or -1.
                case "getnodebyname":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing pThing = args[0].AsThing;
                        if (pThing == null || pThing.Model == null)
                            return Flex.From(-1);
                        for (int i = 0; i < pThing.Model.Nodes.Count; i++)
                        {
                            if (pThing.Model.Nodes[i].Name.Equals(args[1].Text, StringComparison.InvariantCultureIgnoreCase))
                                return Flex.From(i);
                        }
                        return Flex.From(-1);
                    }
                // Returns the matching node's MeshIndex rather than the node's own index.
                case "getmeshbyname":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing pThing = args[0].AsThing;
                        if (pThing == null || pThing.Model == null)
                            return Flex.From(-1);
                         foreach (Model.Node node in pThing.Model.Nodes)
                         {
                             if (node.Name.Equals(args[1].Text, StringComparison.InvariantCultureIgnoreCase))
                                return Flex.From(node.MeshIndex);
                         }
                        return Flex.From(-1);
                    }

                ///
                /// Here's a rundown of what we're going to use below
                /// 
                /// 
                /// IsThingModelName = Canonval Model Name
                /// IsLevelName = JKL compare file names (JK1CTF_4Ctorrum.jkl, NS1REALM2.jkl)
                /// 

                case "isthingmodelname":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing pThing = args[0].AsThing;
                        if (pThing == null || pThing.Model == null)
                            return Flex.False;
                        return Flex.From(pThing.Model.Name.Equals(args[1].Text, StringComparison.InvariantCultureIgnoreCase));
                    }
                // Compares file names without directory or extension, case-insensitively, so a
                // level named foo.jkl matches FOO and FOO.JKL.
                case "islevelname":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        string l1 = Path.GetFileNameWithoutExtension(Game.Level.Name);
                        string l2 = Path.GetFileNameWithoutExtension(args[0].Text);
                        return Flex.From(l1.Equals(l2, StringComparison.InvariantCultureIgnoreCase));
                    }

                ///
                /// Syscalls here are used by late incarnation NS cogs
                /// 
                case "disableirmode":
                    Game.Renderer.IRMode = false;
                    return Flex.True;
                // Both arguments are only logged before IR mode is switched on.
                case "enableirmode":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        CogLogInfo(sc, "enable IR mode called with params " + args[0] + ", " + args[1] );
                        Game.Renderer.IRMode = true;
                        return Flex.True;
                    }
                // args[0] is only logged; args[1] to args[3] are added to the current tint without
                // scaling.
                case "adddynamictint":
                    {
                        if (!CheckArgs(sc, args, 4))
                            return Flex.False;
                        CogLogInfo(sc, "add dynamictint called for " + args[0]);
                        Game.Renderer.DynamicTint = Game.Renderer.DynamicTint + new Color4(args[1].AsDouble, args[2].AsDouble, args[3].AsDouble);
                        return Flex.True;
                    }
                // Components are divided by 255 before being added, so 255 adds 1.0 and 51 adds
                // 0.2.
                case "adddynamicadd":           
                    {
                        if (!CheckArgs(sc, args, 4))
                            return Flex.False;
                        CogLogInfo(sc, "add adddynamicadd called for " + args[0]);
                        Game.Renderer.DynamicAdd = Game.Renderer.DynamicAdd + new Color4(
                            args[1].AsDouble / (double)255,
                            args[2].AsDouble / (double)255,
                            args[3].AsDouble / (double)255);
                        return Flex.True;
                    }
                // Nine numbers form three colors from consecutive triples, and args[9] is passed
                // as the last ColorEffect argument.
                case "modifycoloreffect":
                case "newcoloreffect":
                    {
                        if (!CheckArgs(sc, args, 10))
                            return Flex.False;
                        Color4 pColorA = new Color4(args[0].AsDouble, args[1].AsDouble, args[2].AsDouble);
                        Color4 pColorB = new Color4(args[3].AsDouble, args[4].AsDouble, args[5].AsDouble);
                        Color4 pColorC = new Color4(args[6].AsDouble, args[7].AsDouble, args[8].AsDouble);
                        Game.Renderer.ColorEffect(pColorA, pColorB, pColorC, args[9].AsDouble);
                        return Flex.True;
                    }
                case "freecoloreffect":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Game.Renderer.FreeColorEffect(args[0]);
                        return Flex.True;
                    }

                ///
                /// Inventory 
                /// 
                case "changeinv":
                    {
                        // Returns what Thing.ChangeInv returns.
                        if (!CheckArgs(sc, args, 3))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        return pThing.ChangeInv(args[1], args[2]);
                    }
                case "setinv":
                    {
                        if (!CheckArgs(sc, args, 3))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        return pThing.SetInventory(args[1], args[2]);
                    }
                case "amputatejoint":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        pThing.AmputateJoint(args[1]);
                        return Flex.True;
                    }
                // Adds args[1] to the current velocity instead of replacing it.
                case "addthingvel":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing thing = args[0];
                        if (thing == null)
                            return Flex.False;
                        thing.Velocity += ((Vec3)args[1]);
                        return Flex.True;
                    }
                case "setthingvel":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing thing = args[0];
                        if (thing == null)
                            return Flex.False;
                        thing.Velocity = args[1].AsVec3;
                        return Flex.True;
                    }
                case "setthingrotvel":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing thing = args[0];
                        if (thing == null)
                            return Flex.False;
                        thing.AngularVelocity = args[1].AsOrient;
                        return Flex.True;
                    }



                // Only args[2] is stored, as the actor's weapon template name; args[1] is required
                // by the count check but not read.
                case "setactorweapon":
                    {
                        if (!CheckArgs(sc, args, 3))
                            return Flex.False;
                        Actor pActor = args[0].AsThing as Actor;
                        if (pActor == null)
                            return Flex.False;
                        pActor.WeaponTemplate = args[2].Text;
                        return Flex.True;
                    }
                // Returns the actor's weapon template as a string; args[1] is not read.
                case "getactorweapon":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Actor pActor = args[0].AsThing as Actor;
                        if (pActor == null)
                            return Flex.False;
                        return Flex.From(pActor.WeaponTemplate, Flex.NativeType.String);
                    }
                // Returns the bin's Amount Flex itself.
                case "getinv":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Player pPlayer = args[0].AsThing as Player;
                        if (pPlayer == null)
                            return Flex.False;
                        InventoryBin invBin = pPlayer.Inventory[args[1]];
                        if (invBin == null)
                            return Flex.False;
                        return invBin.Amount;
                    }
                case "getinvmax":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Player pPlayer = args[0].AsThing as Player;
                        if (pPlayer == null)
                            return Flex.False;
                        InventoryBin invBin = pPlayer.Inventory[args[1]];
                        if (invBin == null)
                            return Flex.False;
                        return Flex.From(invBin.Max);
                    }
                case "getinvmin":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Player pPlayer = args[0].AsThing as Player;
                        if (pPlayer == null)
                            return Flex.False;
                        InventoryBin invBin = pPlayer.Inventory[args[1]];
                        if (invBin == null)
                            return Flex.False;
                        return Flex.From(invBin.Min);
                    }
                // args[0] is the item and args[1] the actor taking it; both extra Taken arguments
                // are false.
                case "takeitem":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        ItemThing itemThing = args[0].AsThing as ItemThing;
                        if (itemThing == null)
                            return Flex.False;
                        Actor actor = args[1].AsThing as Actor;
                        if (actor == null)
                            return Flex.False;
                        itemThing.Taken(actor, false, false);
                        return Flex.True;
                    }
                // Runs the view query once, stores the results on the calling COG and sets the
                // cursor to the last entry, then falls into nextthinginview to return the first
                // id. args[1] and args[2] are passed as numbers and args[3] as a type flag mask.
                case "firstthinginview":
                    {
                        if (!CheckArgs(sc, args, 4))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.From(-1);
                        sc.cog.FirstThingInViewResult = pThing.GetThingsInView(args[1].AsDouble, args[2].AsDouble, (Thing.ThingTypeFlag)args[3].AsInt);
                        sc.cog.FirstThingInViewIndex = sc.cog.FirstThingInViewResult.Length - 1;
                        goto case "nextthinginview";
                    }
                // Walks the stored results from the end toward the start and returns -1 once the
                // cursor passes 0. Example: three results give the ids of entries 2, 1 and 0, then
                // -1. The cursor lives on the COG, so a new firstthinginview restarts the scan.
                case "nextthinginview":
                    return sc.cog.FirstThingInViewIndex < 0 ? Flex.From(-1) : Flex.From(sc.cog.FirstThingInViewResult[sc.cog.FirstThingInViewIndex--].ID);
                case "haslos":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing pA = args[0];
                        if (pA == null)
                            return Flex.False;
                        Thing pB = args[1];
                        if (pB == null)
                            return Flex.False;
                        return Flex.From(pA.HasLOS(pB));
                    }
                // Combines A's forward vector with the unit direction from A to B using the Vec3 *
                // operator, the same operator vectordot uses.
                case "thingviewdot":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing pA = args[0];
                        if (pA == null)
                            return Flex.False;
                        Thing pB = args[1];
                        if (pB == null)
                            return Flex.False;
                        Orient o = pA.Orientation;
                        return Flex.From(o.Forward * (pB.Position - pA.Position).Unit);
                    }
                case "setinvavailable":
                    {
                        if (!CheckArgs(sc, args, 3))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        return pThing.SetInventoryAvailable(args[1], args[2]);
                    }
                case "setinvactivated":
                    {
                        if (!CheckArgs(sc, args, 3))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        return pThing.SetInventoryActivated(args[1], args[2]);
                    }
                case "isinvactivated":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Player p = args[0].AsThing as Player;
                        if (p == null)
                            return Flex.False;
                        InventoryBin invBin = p.Inventory[args[1]];
                        if (invBin == null)
                            return Flex.False;
                        return invBin.Activated;
                    }
                case "isinvavailable":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Player p = args[0].AsThing as Player;
                        if (p == null)
                            return Flex.False;
                        InventoryBin invBin = p.Inventory[args[1]];
                        if (invBin == null)
                            return Flex.False;
                        return invBin.Available;
                    }
                // Passes args[2] first and args[1] second to ActivateBin.
                case "activatebin":
                    {
                        if (!CheckArgs(sc, args, 3))
                            return Flex.False;
                        Player p = args[0].AsThing as Player;
                        if (p == null)
                            return Flex.False;
                        return p.ActivateBin(args[2], args[1]);
                    }
                case "deactivatebin":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Player p = args[0].AsThing as Player;
                        if (p == null)
                            return Flex.False;
                        return p.DeactivateBin(args[1]);
                    }


                ///
                /// Positioning
                /// 
                case "teleportthing":
                    {
                        // Copies only the other thing's position; setthingpos below goes through
                        // Thing.Teleport instead.
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing thing = args[0];
                        if (thing == null)
                            return Flex.False;
                        Thing otherThing = args[1];
                        if (otherThing == null)
                            return Flex.False;
                        thing.Position = otherThing.Position;
                        return Flex.True;
                    }
                case "stopthing":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing thing = args[0];
                        if (thing == null)
                            return Flex.False;
                        thing.Velocity = Vec3.Zero;
                        thing.AngularVelocity = Orient.Zero;
                        return Flex.True;
                    }
                case "getthingpos":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        return Flex.From(pThing.Position);
                    }
                // Uses Thing.Teleport with the vector argument.
                case "setthingpos":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        pThing.Teleport(args[1].AsVec3);
                        return Flex.True;
                    }


                ///
                /// Flags
                /// Flags may be split among types
                ///
                case "jkgetflags":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Actor pActor = args[0].AsThing as Actor;
                        if (pActor == null)
                            return Flex.False;
                        return pActor.GetJKFlags();
                    }
                case "jksetflags":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Actor pActor = args[0].AsThing as Actor;
                        if (pActor == null)
                            return Flex.False;
                        return pActor.SetJKFlags(args[1]);
                    }
                case "jkclearflags":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Actor pActor = args[0].AsThing as Actor;
                        if (pActor == null)
                            return Flex.False;
                        return pActor.ClearJKFlags(args[1]);
                    }

                // Super flags always act on the local player; in the set and clear calls the
                // single argument is the flag value.
                case "jkgetsuperflags":
                    {
                        Player p = Game.LocalPlayer;
                        if (p == null)
                            return Flex.False;
                        return p.GetSuperFlags();
                    }
                case "jksetsuperflags":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Player p = Game.LocalPlayer;
                        if (p == null)
                            return Flex.False;
                        return p.SetSuperFlags(args[0]);
                    }
                case "jkclearsuperflags":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Player p = Game.LocalPlayer;
                        if (p == null)
                            return Flex.False;
                        return p.ClearSuperFlags(args[0]);
                    }
                // A true argument clears AdjoinsDisabled and a false one sets it.
                case "setsectoradjoins":
                case "sectoradjoins":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Sector pSector = level.GetSectorByIndex(args[0].AsInt);
                        if (pSector == null)
                            return Flex.False;
                        if (args[1].AsBool)
                            pSector.Flags &= ~Sector.Flag.AdjoinsDisabled;
                        else
                            pSector.Flags |= Sector.Flag.AdjoinsDisabled;
                        return Flex.True;
                    }
                case "getsectorlight":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Sector pSector = level.GetSectorByIndex(args[0].AsInt);
                        if (pSector == null)
                            return Flex.False;
                        return Flex.From(pSector.ExtraLight);
                    }
                // args[1] and args[2] are passed to Sector.SetLight.
                case "setsectorlight":
                case "sectorlight":
                    {
                        if (!CheckArgs(sc, args, 3))
                            return Flex.False;
                        Sector pSector = level.GetSectorByIndex(args[0].AsInt);
                        if (pSector == null)
                            return Flex.False;
                        pSector.SetLight(args[1].AsDouble, args[2].AsDouble);
                        return Flex.True;
                    }

                // Ten arguments: firing thing, two template names, an integer, a position vector,
                // an orientation, a number, projectile flags and two more numbers; the cutscene
                // flag is added last. Returns -1 without a firer.
                case "fireprojectile":
                    {
                        if (!CheckArgs(sc, args, 10))
                            return Flex.False;
                        Thing p = args[0];
                        if (p == null)
                            return Flex.From(-1);

                        string s1 = args[1].Text;
                        string s2 = args[2].Text;
                        Vec3 v3 = args[4].AsVec3;
                        Orient o = args[5].AsOrient;
                        return Flex.From(p.FireProjectile(s1, s2, false, args[3].AsInt, v3, o, args[6].AsDouble, (WeaponThing.FireProjectileFlag)args[7].AsInt, args[8].AsDouble, args[9].AsDouble, cutsceneCOG));
                    }


                /// 
                /// Make a thing!
                ///  
                case "creatething":
                // args[0] is a template name, checked first so an unknown template returns -1
                // before anything is made; args[1] is the thing whose sector, position and
                // orientation the new thing takes.
                case "createthingnr":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing posThing = args[1];
                        if (posThing == null)
                            return Flex.From(-1);

                        if (JK.GetTemplate(args[0].Text) == null)
                        {
                            CogLogWarning(sc, "CreateThing template is invalid " + args[0].Text);
                            return Flex.From(-1);
                        }
                        Thing pNew = Thing.Create(posThing, level, posThing.SectorId, posThing.Position, posThing.Orientation, args[0].Text, Game.Renderer, false);
                        pNew.SectorId = posThing.SectorId;
                        
                        // some content references no frames of its own, so copy the frames of the position thing
                        pNew.ParseArg("numframes", Flex.From(posThing.Frames.Count));
                        foreach (Thing.Frame f in posThing.Frames)
                            pNew.ParseArg("frame", f.AsFlex);

                        // Returns the new thing's ID.
                        return Flex.From(pNew.ID);
                    }

                // args[1] is the sector, args[2] the position and args[3] orientation text read by
                // JK.ParsePYR.
                case "createthingatpos":
                    {
                        if (!CheckArgs(sc, args, 4))
                            return Flex.False;

                        int sector = args[1].AsInt;
                        level.GetSectorByIndex(sector);
                        Vec3 pos = args[2].AsVec3;
                        // A zero position is taken to mean args[2] held a thing index, and that
                        // thing's position is used instead; index 0 or an unknown thing returns
                        // -1.
                        if (pos == Vec3.Zero)
                        {
                            Thing posThing = args[2].AsInt == 0 ? null : level.GetThingByIndex(args[2].AsInt);
                            if (posThing == null)
                            {
                                CogLogWarning(sc, "posThing bad during createthingatpos " + args[2].Text);
                                return Flex.From(-1);
                            }
                            CogLogInfo(sc, "CreateThingAtPos passed thing id as position? " + args[2].Text);

                            pos = posThing.Position;
                        }
                        Orient dir = JK.ParsePYR(args[3].Text);

                        return Flex.From(Thing.Create(null, level, sector, pos, dir, args[0].Text, Game.Renderer, false).ID);
                    }
                // An unknown sector only logs; the thing is still created at args[2] with zero
                // orientation.
                case "createthingatposnr":
                    {
                        if (!CheckArgs(sc, args, 4))
                            return Flex.False;

                        int sector = args[1].AsInt;
                        Sector p1 = level.GetSectorByIndex(sector);
                        if (p1 == null)
                        {
                            CogLogInfo(sc, "Sector bad during createthingatposnr " + sector);
                        }


                        Orient dir = Orient.Zero;
                        return Flex.From(Thing.Create(null, level, sector, args[2].AsVec3, dir, args[0].Text, Game.Renderer, false).ID);
                    }

                case "jkgetlocalplayer":
                case "getlocalplayerthing":
                    {
                        Player p = Game.LocalPlayer;
                        if (p == null)
                            return Flex.From(-1);
                            return Flex.From(p.ID);
                    }
                // Always returns 1.
                case "getmultimodeflags":
                    return Flex.From((int)1);

                // Broadcasts the thing's position to peers and returns True.
                case "syncthingpos":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing pThing = args[0].AsThing;
                        if (pThing == null)
                            return Flex.False;
                        Net.Broadcast(new Net.MsgSyncThingPos(Net.LocalPeer, pThing));
                        return Flex.True;
                    }
                case "ismulti":
                    {
                        return Flex.From(Game.IsMultiplayer);
                    }
                // issmith always gives True and issmithdebug always False.
                case "issmith":
                    return Flex.True;
                case "issmithdebug":
                    return Flex.False;
                case "transforminto":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Actor pActor = args[0].AsThing as Actor;
                        if (pActor == null)
                            return Flex.False;
                        pActor.TransformInto(args[1].Text);
                        return Flex.True;
                    }

                // The attach target is converted with as Surface here and as Thing below, so a
                // target of the other kind gives a null conversion.
                case "getthingattachsurface":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing pThing = args[0].AsThing;
                        if (pThing == null)
                            return Flex.From(-1);
                        return Flex.From(pThing.AttachedTo as Surface);
                    }
                case "getthingattachthing":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing pThing = args[0].AsThing;
                        if (pThing == null)
                            return Flex.From(-1);
                        return Flex.From(pThing.AttachedTo as Thing);
                    }

                ///
                /// Math constructs
                /// 
                case "arccosine":
                    {
                        // Inverse trig results are converted to degrees: arccosine(0.5) gives 60.
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        return Flex.From(MathLib.ToDeg(Math.Acos(args[0].AsDouble)));
                    }
                case "arcsine":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        return Flex.From(MathLib.ToDeg(Math.Asin(args[0].AsDouble)));
                    }
                case "arctangent":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        return Flex.From(MathLib.ToDeg(Math.Atan(args[0].AsDouble)));
                    }
                case "ceiling":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        return Flex.From(Math.Ceiling(args[0].AsDouble));
                    }
                case "floor":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        return Flex.From(Math.Floor(args[0].AsDouble));
                    }
                case "power":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        return Flex.From(Math.Pow(args[0].AsDouble, args[1].AsDouble));
                    }
                // Input is in degrees: cosine(60) gives 0.5.
                case "cosine":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        return Flex.From(Math.Cos(MathLib.ToRad(args[0].AsDouble)));
                    }
                case "sine":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        return Flex.From(Math.Sin(MathLib.ToRad(args[0].AsDouble)));
                    }
                case "squareroot":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        return Flex.From(Math.Sqrt(args[0].AsDouble));
                    }
                // Uniform in min up to max; when max is not greater than min the result is 0.0.
                case "randbetween":
                case "randomflex":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        double min = args[0].AsDouble;
                        double max = args[1].AsDouble;
                        if (max <= min)
                            return Flex.From(0.0);
                        return Flex.From(min + (Program.random.NextDouble() * (max - min)));
                    }
                // Rounds a scaled random double, so the result lies in min to max inclusive; 1 and
                // 3 give 1, 2 or 3. When max is not greater than min the result is 0.
                case "randomint":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        int min = args[0].AsInt;
                        int max = args[1].AsInt;
                        if (max <= min)
                            return Flex.From(0);
                        return Flex.From(min + (int)Math.Round(Program.random.NextDouble() * (max - min)));
                    }
                // True only for a surface whose AdjoinId is not -1.
                case "isadjoin":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Surface pSurface = args[0].AsSurface;
                        if (pSurface == null || pSurface.AdjoinId == -1)
                            return Flex.False;
                        return Flex.True;
                    }
                // Actors use their AimOrientation; other things fall back to their body
                // orientation. The head pitch and head PYR getters below follow the same rule.
                case "getthingheadlvec":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing pThing = args[0].AsThing;
                        if (pThing == null)
                            return Flex.False;
                        Orient o;
                        Actor dude = pThing as Actor;
                        if (dude != null)
                            o = dude.AimOrientation;
                        else
                            o = pThing.Orientation;
                        return Flex.From(o.Forward);

                    }
                case "getthingheadpitch":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing pThing = args[0].AsThing;
                        if (pThing == null)
                            return Flex.False;
                        Actor dude = pThing as Actor;
                        if (dude != null)
                            return Flex.From(dude.HeadPitch);
                        else
                            return Flex.From(pThing.Orientation.pitch);
                    }
                case "getthingheadpyr":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing pThing = args[0].AsThing;
                        if (pThing == null)
                            return Flex.False;
                        Actor dude = pThing as Actor;
                        if (dude != null)
                            return Flex.From(dude.AimOrientation);
                        else
                            return Flex.From(pThing.Orientation);
                    }
                // Only actors change: the requested orientation's forward vector is turned into an
                // aim relative to the body orientation, and its pitch and yaw are applied. Other
                // things return True unchanged.
                case "setthingheadpyr":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing pThing = args[0].AsThing;
                        if (pThing == null)
                            return Flex.False;
                        CogLogWarning(sc, "SetThingHeadPYR might be broken");
                        Actor dude = pThing as Actor;
                        if (dude != null)
                        {
                            Orient o = dude.Orientation;
                            Orient requested = args[1].AsOrient;
                            Orient aim = o.DetermineAimOrientation(requested.Forward);
                            dude.SetAimPitch(aim.pitch);
                            dude.SetAimYaw(aim.yaw);
                        }
                        return Flex.True;
                    }
                case "getthingpyr":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing pThing = args[0].AsThing;
                        if (pThing == null)
                            return Flex.False;
                        return Flex.From(pThing.Orientation);
                    }
                // Returns the orientation the thing had before the change.
                case "setthingpyr":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing pThing = args[0].AsThing;
                        if (pThing == null)
                            return Flex.False;
                        Orient old = pThing.Orientation;
                        pThing.Orientation = args[1].AsOrient;
                        return Flex.From(old);
                    }
                // Sets position and sector directly, without Teleport.
                case "setthingposex":
                    {
                        if (!CheckArgs(sc, args, 3))
                            return Flex.False;
                        Thing pThing = args[0].AsThing;
                        if (pThing == null)
                            return Flex.False;
                        pThing.Position = args[1].AsVec3;
                        pThing.SectorId = args[2].AsInt;
                        return Flex.True;
                    }
                // The orientation is built from args[2] and args[3]; args[1] is not read.
                case "setthingrluvecs":
                    {
                        if (!CheckArgs(sc, args, 4))
                            return Flex.False;
                        Thing pThing = args[0].AsThing;
                        if (pThing == null)
                            return Flex.False;
                        CogLogWarning(sc, "SetThingRLUVecs maynot be good");
                        pThing.Orientation = Orient.FromVec(sc.args[2].AsVec3, args[3].AsVec3);
                        return Flex.True;
                    }
                // Returns the sector id the thing had before the change.
                case "setthingsector":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing pThing = args[0].AsThing;
                        if (pThing == null)
                            return Flex.False;
                        int old = pThing.SectorId;
                        pThing.SectorId = args[1].AsInt;
                        return Flex.From(old);
                    }

                case "getthingairdrag":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing pThing = args[0].AsThing;
                        if (pThing == null)
                            return Flex.False;
                        return Flex.From(pThing.AirDrag);
                    }
                case "getthingeyeoffset":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing pThing = args[0].AsThing;
                        if (pThing == null)
                            return Flex.False;
                        return Flex.From(pThing.EyeOffset);
                    }
                case "getthingheadpitchmax":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing pThing = args[0].AsThing;
                        if (pThing == null)
                            return Flex.False;
                        Actor dude = pThing as Actor;
                        if (dude == null)
                            return Flex.False;
                        return Flex.From(dude.MaxHeadPitch);
                    }
                case "getthingheadpitchmin":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing pThing = args[0].AsThing;
                        if (pThing == null)
                            return Flex.False;
                        Actor dude = pThing as Actor;
                        if (dude == null)
                            return Flex.False;
                        return Flex.From(dude.MinHeadPitch);
                    }
                case "getthingjumpspeed":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing pThing = args[0].AsThing;
                        if (pThing == null)
                            return Flex.False;
                        Actor dude = pThing as Actor;
                        if (dude == null)
                            return Flex.False;
                        return Flex.From(dude.JumpSpeed);
                    }

                case "setthingairdrag":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing pThing = args[0].AsThing;
                        if (pThing == null)
                            return Flex.False;
                        pThing.AirDrag = args[1].AsDouble;
                        return Flex.True;
                    }
                case "setthingeyeoffset":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing pThing = args[0].AsThing;
                        if (pThing == null)
                            return Flex.False;
                        pThing.EyeOffset = args[1].AsVec3;
                        return Flex.True;
                    }
                // args[1] becomes the minimum head pitch and args[2] the maximum.
                case "setthingheadpitchminmax":
                    {
                        if (!CheckArgs(sc, args, 3))
                            return Flex.False;
                        Thing pThing = args[0].AsThing;
                        if (pThing == null)
                            return Flex.False;
                        Actor dude = pThing as Actor;
                        if (dude == null)
                            return Flex.False;
                        dude.MinHeadPitch = args[1].AsDouble;
                        dude.MaxHeadPitch = args[2].AsDouble;
                        return Flex.True;
                    }
                case "setthingjumpspeed":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing pThing = args[0].AsThing;
                        if (pThing == null)
                            return Flex.False;
                        Actor dude = pThing as Actor;
                        if (dude == null)
                            return Flex.False;
                        dude.JumpSpeed = args[1].AsDouble;
                        return Flex.True;
                    }
                case "setthingparent":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing pThing = args[0].AsThing;
                        if (pThing == null)
                            return Flex.False;
                        pThing.Owner = args[1].AsThing;
                        return Flex.True;
                    }

                ///
                /// Random
                /// 
                case "rand":
                    {
                        return Flex.From(Program.random.NextDouble());
                    }
                // Each component is uniform in -1 up to 1.
                case "randvec":
                    {
                        return Flex.From(new Vec3() { x = (Program.random.NextDouble() - 0.5) * 2.0, y = (Program.random.NextDouble() - 0.5) * 2.0, z = (Program.random.NextDouble() - 0.5) * 2.0 });
                    }
                case "setthingpulse":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing pThing = args[0].AsThing;
                        if (pThing == null)
                            return Flex.False;
                        pThing.ThingPulseRate = args[1].AsDouble;
                        return Flex.True;
                    }
                case "setthingtimer":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing pThing = args[0].AsThing;
                        if (pThing == null)
                            return Flex.False;
                        if (pThing.COGTimer > 0.0)
                            CogLogWarning(sc, "SetThingTimer called on thing with already set timer;  just changing timer value");
                        pThing.COGTimer = args[1].AsDouble;
                        return Flex.True;
                    }
                // Sets the calling COG's pulse interval; Process sends pulse whenever PulseTimer
                // reaches it, and zero or less stops pulses.
                case "setpulse":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        if (sc.cog != null)
                            sc.cog.PulseRate = args[0].AsDouble;
                        return Flex.True;
                    }
                ///
                /// Life
                /// 
                case "killtimerex":
                    {
                        // Removes every timer entry with that id.
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        if (sc.cog == null)
                            return Flex.True;
                        for (int i = 0; i < sc.cog.Timers.Count; i++)
                        {
                            if (sc.cog.Timers[i].ID == args[0].AsInt)
                            {
                                sc.cog.Timers.RemoveAt(i);
                                // Steps back after a removal so the entry that moved into slot i
                                // is checked as well.
                                i--;
                            }
                        }
                        return Flex.True;
                    }
                case "setlifeleft":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing p = args[0];
                        if (p == null)
                            return Flex.False;
                        p.Timer = args[1].AsDouble;
                        return Flex.True;
                    }
                case "getlifeleft":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing p = args[0];
                        if (p == null)
                            return Flex.False;
                        return Flex.From(p.Timer);
                    }
                // Sets the single timer of the COG, replacing any earlier value; Process sends
                // timer once when it runs out.
                case "settimer":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        if (sc.cog != null)
                            sc.cog.Timer = args[0].AsDouble;
                        return Flex.True;
                    }
                // args[0] is the delay, args[1] the id, and args[2] and args[3] become params 0
                // and 1 of the timer message, whose SenderID is the id. Several entries may share
                // an id; killtimerex removes them all.
                case "settimerex":
                    {
                        if (!CheckArgs(sc, args, 4))
                            return Flex.False;
                        int id = args[1].AsInt;
                        if (sc.cog != null)
                        {
                            TimerEntry t = new TimerEntry(args[0].AsDouble, id, args[2], args[3]);
                            sc.cog.Timers.Add(t);
                        }

                        return Flex.True;
                    }
                case "getthingattachflags":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing thing = args[0];
                        if (thing == null)
                            return Flex.False;
                        return Flex.From((int)thing.AttachFlags);
                    }
                case "isthingcrouching":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing thing = args[0];
                        if (thing == null)
                            return Flex.False;
                        if ((thing.PhysicsFlags & Thing.PhysicsFlag.IsCrouching) != 0)
                            return Flex.True;
                        return Flex.False;
                    }
                case "isthingmoving":
                case "ismoving":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing thing = args[0];
                        if (thing == null)
                            return Flex.False;
                        return Flex.From(thing.IsMoving);
                    }
                // Visible means present in the world renderer's current render list; False when
                // there is no list.
                case "isthingvisible":
                case "isvisible":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing thing = args[0];
                        if (thing == null)
                            return Flex.False;
                        if (Game.WorldRenderer.RenderList == null)
                            return Flex.False;
                        return Flex.From(Game.WorldRenderer.RenderList.Contains(thing));
                    }
                case "getcurframe":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing thing = args[0];
                        if (thing == null)
                            return Flex.From(-1);
                        return Flex.From(thing.CurFrame);
                    }
                // Calls MoveToFrame with the same arguments as movetoframe.
                case "rotatepivot":
                    {
                        if (!CheckArgs(sc, args, 3))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        pThing.MoveToFrame(args[1].AsInt, args[2].AsDouble);
                        return Flex.True;
                    }
                case "movetoframe":
                    {
                        if (!CheckArgs(sc, args, 3))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        pThing.MoveToFrame(args[1].AsInt, args[2].AsDouble);
                        return Flex.True;
                    }
                // After the jump the sector id is set to -1; args[2] is required but not read.
                case "jumptoframe":
                    {
                        if (!CheckArgs(sc, args, 3))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.False;
                        pThing.JumpToFrame(args[1].AsInt);
                        pThing.SectorId = -1;
                        return Flex.True;
                    }

                ///
                /// Audio
                /// 
                case "getsoundlen":
                    {
                        // The text -1 returns 0.0 without a lookup, as does a sound that cannot be
                        // found.
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        if (args[0].Text == "-1")
                            return Flex.From(0.0);
                        Audio.Sound pSound = Audio.GetSound(args[0].Text, Audio.DimensionMode._2D);
                        if (pSound == null)
                            return Flex.From(0.0);
                        return Flex.From(pSound.Length);
                    }
                case "playsoundglobal":
                case "playvoicelocal":
                case "playsoundlocal":
                    // Four arguments: sound name, volume, a third value that is not read, and
                    // flags whose lowest bit requests looping. Exactly five arguments log a
                    // warning. Returns the channel id, or -1 for the text -1 or a failed play.
                    if (args == null || args.Length < 4)
                    {
                        CogLogWarning(sc, syscall + " called with wrong arg count");
                        return Flex.From(-1);
                    }
                    else if (args.Length == 5)
                    {
                        CogLogWarning(sc, syscall + " called with more than 4 params;  extra params ignored");
                    }

                    if (args[0].Text == "-1")
                        return Flex.From(-1);

                    bool bLoopable = ((int)args[3].AsInt & 1) != 0;
                    Audio.Channel channel1 = Audio.PlaySound(args[0].Text, Audio.DimensionMode._2D, bLoopable);
                    if (channel1 == null)
                        return Flex.From(-1);
                    channel1.Volume = args[1].AsDouble;
                    channel1.Play();
                    return Flex.From(channel1.ID);

                // Six arguments: sound, position, volume, minimum and maximum distance, and flags
                // with looping in the lowest bit.
                case "playsoundpos":
                    {
                        if (!CheckArgs(sc, args, 6))
                            return Flex.False;

                        if (args[0].Text == "-1")
                            return Flex.From(-1);
                        bool bLoopablePos = ((int)args[5].AsInt & 1) != 0;
                        Audio.Channel channel = Audio.PlaySound(args[0].Text, Audio.DimensionMode._3DPositional, bLoopablePos);
                        if (channel == null)
                            return Flex.From(-1);
                        channel.SetPosition(args[1], Vec3.Zero);
                        channel.Volume = args[2];
                        channel.SetMinMaxDistance(args[3].AsDouble, args[4].AsDouble);
                        channel.Play();
                        return Flex.From(channel.ID);
                    }
                case "playsoundclass":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing pThing = args[0];
                        if (pThing == null)
                            return Flex.From(-1);
                        Audio.Channel channel = pThing.PlaySound((SoundClass.Mode)args[1].AsInt);
                        if (channel == null)
                            return Flex.From(-1);
                        return Flex.From(channel.ID);
                    }
                // Four arguments are required but only the thing and the sound name are used, at
                // volume 1.0.
                case "playvoice":
                    if (!CheckArgs(sc, args, 4))
                        return Flex.False;
                    CogLogWarning(sc, "PlayVoice not probably impplementatorated rightly");
                    Thing pPlayVoiceThing = args[0];
                    if (pPlayVoiceThing == null)
                        return Flex.From(-1);
                    Audio.Channel channel2 = pPlayVoiceThing.PlaySound(args[1].Text, 1.0, -1, -1, (SoundClass.Entry.Flag)0);
                    if (channel2 == null)
                        return Flex.From(-1);
                    return Flex.From(channel2.ID);
                // args[0] is the sound, args[1] the thing, args[2] to args[4] are passed through,
                // and args[5] holds the sound flags.
                case "playsoundthing":
                    {
                        if (!CheckArgs(sc, args, 6))
                            return Flex.False;
                        Thing pThing = args[1];
                        if (pThing == null)
                            return Flex.From(-1);
                        SoundClass.Entry.Flag iFlags = (SoundClass.Entry.Flag)args[5].AsInt;
                        Audio.Channel channel = pThing.PlaySound(args[0].Text, args[2], args[3], args[4], iFlags);
                        if (channel == null)
                            return Flex.From(-1);
                        return Flex.From(channel.ID);
                    }

                ///
                /// Sectors
                /// 
                case "setsurfacelight":
                    {
                        // args[1] becomes the surface's ExtraLight; args[2] is not read.
                        if (!CheckArgs(sc, args, 3))
                            return Flex.False;
                        Surface p = args[0].AsSurface;
                        if (p == null)
                            return Flex.False;
                        p.ExtraLight = args[1].AsDouble;
                        return Flex.True;
                    }

                case "getsurfacelight":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Surface p = args[0].AsSurface;
                        if (p == null)
                            return Flex.False;
                        return Flex.From(p.ExtraLight);
                    }
                case "clearfacetype":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Surface p = args[0].AsSurface;
                        if (p == null)
                            return Flex.False;
                        p.FaceFlags = (Surface.FaceFlag)((int)p.FaceFlags & ~(int)args[1].AsInt);
                        return Flex.True;
                    }

                // Surfaces without a valid adjoin index give False; the adjoin setters below check
                // the same range.
                case "getadjoinflags":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Surface p = args[0].AsSurface;
                        if (p == null)
                            return Flex.False;
                        if (p.AdjoinId < 0 || p.AdjoinId >= level.Adjoins.Count)
                            return Flex.False;
                        return Flex.From((int)level.Adjoins[p.AdjoinId].Flags);
                    }
                case "clearadjoinflags":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Surface p = args[0].AsSurface;
                        if (p == null)
                            return Flex.False;
                        if (p.AdjoinId < 0 || p.AdjoinId >= level.Adjoins.Count)
                            return Flex.False;
                        Adjoin a = level.Adjoins[p.AdjoinId];
                        a.Flags = (Adjoin.Flag)((int)a.Flags & ~(int)args[1].AsInt);
                        return Flex.True;
                    }
                case "setadjoinflags":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Surface p = args[0].AsSurface;
                        if (p == null)
                            return Flex.False;
                        if (p.AdjoinId < 0 || p.AdjoinId >= level.Adjoins.Count)
                            return Flex.False;
                        Adjoin a = level.Adjoins[p.AdjoinId];
                        a.Flags = (Adjoin.Flag)((int)a.Flags | (int)args[1].AsInt);
                        return Flex.True;
                    }

                // Finds the surface on the other side: the adjoin's MirrorAdjoinId is compared
                // with every surface's AdjoinId in a linear scan, and the first match's index is
                // returned.
                case "getsurfaceadjoin":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Surface p = args[0].AsSurface;
                        if (p == null)
                            return Flex.From(-1);
                        if (p.AdjoinId == -1)
                            return Flex.From(-1);
                        Adjoin a = level.Adjoins[p.AdjoinId];
                        for (int i = 0; i < level.Surfaces.Count; i++)
                            if (level.Surfaces[i].AdjoinId == a.MirrorAdjoinId)
                                return Flex.From(i);
                        return Flex.From(-1);
                    }
                case "getsurfacesector":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Surface p = args[0].AsSurface;
                        if (p == null)
                            return Flex.From(-1);
                        return Flex.From(p.Sector.ID);
                    }
                case "getsectorcenter":
                case "sectorcenter":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Sector p = level.GetSectorByIndex(args[0].AsInt);
                        if (p == null)
                            return Flex.False;
                        return Flex.From(p.Center);
                    }
                case "getsurfacecenter":
                case "surfacecenter":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Surface p = args[0].AsSurface;
                        if (p == null)
                            return Flex.False;
                        return Flex.From(p.Center);
                    }
                // Sets only the material's AnimFPS; args[2] is not read.
                case "materialanim":
                    {
                        if (!CheckArgs(sc, args, 3))
                            return Flex.False;
                        CogLogWarning(sc, "MaterialAnim is hacky");
                        Material mat = Resource.GetMaterial(args[0].Text);
                        if (mat != null)
                        {
                            mat.AnimFPS = args[1].AsDouble;
                            return Flex.True;
                        }
                        return Flex.False;
                    }

                case "setmaterialcel":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Material mat = Resource.GetMaterial(args[0].Text);
                        if (mat != null)
                        {
                            mat.BaseCelOverride = (args[1].AsInt);
                            return Flex.True;
                        }
                        return Flex.False;
                    }

                // Requests one texture per cel of the material, with args[1] as the second name.
                case "precachetexturenoupscale":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Material mat = Resource.GetMaterial(args[0].Text);
                        if (mat != null)
                        {
                            for (int i = 0; i < mat.NumCels; i++)
                                Game.Renderer.GetTexture(args[0].Text, args[1].Text, i, true, false);
                            return Flex.True;
                        }
                        return Flex.False;
                    }

                // Restarts the surface animation from time 0 with the given rate and flags;
                // stopsurfaceanim zeroes all three.
                case "surfaceanim":
                    {
                        if (!CheckArgs(sc, args, 3))
                            return Flex.False;
                        Surface pSurface = args[0].AsSurface;
                        if (pSurface == null)
                            return Flex.False;
                        pSurface.AnimFPS = args[1].AsDouble;
                        pSurface.AnimTime = 0.0;
                        pSurface.AnimFlags = (Surface.AnimFlag) args[2].AsInt;
                        return Flex.True;
                    }
                case "stopsurfaceanim":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Surface pSurface = args[0].AsSurface;
                        if (pSurface == null)
                            return Flex.False;
                        pSurface.AnimFPS = 0.0;
                        pSurface.AnimFlags = 0;
                        pSurface.AnimTime = 0.0;
                        return Flex.True;
                    }
                // The direction is normalised and the speed divided by 10, so direction (0, 0, 5)
                // with speed 20 slides by (0, 0, 2).
                case "slidesurface":
                case "slidewall":
                    {
                        if (!CheckArgs(sc, args, 3))
                            return Flex.False;
                        Surface pSurface = args[0].AsSurface;
                        if (pSurface == null)
                            return Flex.False;
                        pSurface.SlideWall(args[1].AsVec3.Unit * (args[2].AsDouble / 10.0));
                        return Flex.True;
                    }
                case "setsurfaceflags":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Surface pSurface = args[0].AsSurface;
                        if (pSurface == null)
                            return Flex.False;
                        pSurface.Flags = (Surface.Flag)((int)pSurface.Flags | (int)args[1].AsInt);
                        return Flex.True;
                    }
                case "clearsurfaceflags":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Surface p = args[0].AsSurface;
                        if (p == null)
                            return Flex.False;
                        p.Flags = (Surface.Flag)((int)p.Flags & ~(int)args[1].AsInt);
                        return Flex.True;
                    }
                case "getsurfaceflags":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Surface p = args[0].AsSurface;
                        if (p == null)
                            return Flex.False;
                        return Flex.From((int)p.Flags);
                    }
                // Returns the surface's FaceFlags; setfacetype ORs bits into them and
                // clearfacetype removes bits.
                case "getfacetype":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Surface p = args[0].AsSurface;
                        if (p == null)
                            return Flex.False;
                        return Flex.From((int)p.FaceFlags);
                    }
                case "setfacetype":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Surface p = args[0].AsSurface;
                        if (p == null)
                            return Flex.False;
                        p.FaceFlags = (Surface.FaceFlag)((int)p.FaceFlags | (int)args[1].AsInt);
                        return Flex.True;
                    }
                case "getsurfacecel":
                case "getwallcel":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Surface p = args[0].AsSurface;
                        if (p == null)
                            return Flex.False;
                        return Flex.From(p.Cel);
                    }

                ///
                /// Surfaces
                /// 
                case "getsurfacecount":
                    {
                        return Flex.From(level.Surfaces.Count);
                    }
                // Looks the material up by case-insensitive name in the level's material list and
                // stores its index.
                case "setsurfacemat":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Surface p = args[0].AsSurface;
                        if (p == null)
                            return Flex.False;

                        bool found = false;
                        for (int i = 0; i < level.MaterialNames.Count; i++)
                        {
                            if (level.MaterialNames[i].Equals(args[1].Text, StringComparison.InvariantCultureIgnoreCase))
                            {
                                p.TextureId = i;
                                found = true;
                                break;
                            }
                        }
                        // With no name match, the argument's integer value is used as the index
                        // directly.
                        if (!found)
                        {
                            p.TextureId = args[1].AsInt;
                        }
                        return Flex.True;
                    }

                case "setsurfacecel":
                case "setwallcel":

                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Surface p = args[0].AsSurface;
                        if (p == null)
                            return Flex.False;
                        p.Cel = (args[1].AsInt);
                        return Flex.True;
                    }
                case "getthinggeomode":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing p = args[0];
                        if (p == null)
                            return Flex.False;
                        return Flex.From((int)p.Geo);
                    }
                case "setthinggeomode":
                case "setthingcurgeomode":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Thing p = args[0];
                        if (p == null)
                            return Flex.False;
                        p.Geo = (Thing.GeoMode)(int)args[1].AsInt;
                        return Flex.True;
                    }

                case "getthingtype":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Thing p = args[0];
                        if (p == null)
                            return Flex.False;
                        return Flex.From(p.TypeBit);
                    }

                case "getnumsectorvertices":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Sector p = level.GetSectorByIndex(args[0].AsInt);
                        if (p == null)
                            return Flex.False;
                        return Flex.From(p.Vertices.Length);
                    }

                case "getsectorcolormap":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Sector s = level.GetSectorByIndex(args[0].AsInt);
                        if (s == null)
                            return Flex.False;
                        return Flex.From(s.ColormapName, Flex.NativeType.String);
                    }
                // args[1] is an index into the level's colormap names; an index out of range
                // returns False.
                case "setsectorcolormap":
                case "setcolormap":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Sector s = level.GetSectorByIndex(args[0].AsInt);
                        if (s == null)
                            return Flex.False;
                        int name = args[1].AsInt;
                        if (name < 0 || name >= level.ColormapNames.Count)
                            return Flex.False;
                        s.ColormapName = level.ColormapNames[name];
                        return Flex.True;
                    }
                case "setsectorsound":
                case "sectorsound":
                    {
                        if (!CheckArgs(sc, args, 3))
                            return Flex.False;
                        Sector s = level.GetSectorByIndex(args[0].AsInt);
                        if (s == null)
                            return Flex.False;
                        s.SoundName = args[1].Text;
                        s.SoundVolume = args[2].AsDouble;
                        return Flex.True;
                    }
                case "getsectorflags":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Sector s = level.GetSectorByIndex(args[0].AsInt);
                        if (s == null)
                            return Flex.False;
                        return Flex.From((int)s.Flags);
                    }
                case "clearsectorflags":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Sector s = level.GetSectorByIndex(args[0].AsInt);
                        if (s == null)
                            return Flex.False;
                        s.Flags = (Sector.Flag)((int)s.Flags & ~(int)args[1].AsInt);
                        return Flex.True;
                    }
                case "setsectorflags":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Sector s = level.GetSectorByIndex(args[0].AsInt);
                        if (s == null)
                            return Flex.False;
                        s.Flags = (Sector.Flag)((int)s.Flags | (int)args[1].AsInt);
                        return Flex.True;
                    }

                // Scans the level's things from the start and returns the ID of the first one that
                // is neither destroyed nor disabled and lies in the sector.
                case "firstthinginsector":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Sector p = level.GetSectorByIndex(args[0].AsInt);
                        if (p == null)
                            return Flex.From(-1);
                        Thing[] things = level.Things;
                        for (int i = 0; i < things.Length; i++)
                        {
                            Thing thing = things[i];
                            if (!thing.Destroyed && !thing.Disabled && thing.Sector == p)
                                return Flex.From(thing.ID);
                        }
                        return Flex.From(-1);
                    }
                // Continues after array index args[1], or from the start when only the sector is
                // given, and returns the array index of the next match. Example: (sector, 4)
                // checks index 5 onward.
                case "nextthinginsector":
                    {
                        if (args == null || (args.Length != 1 && args.Length != 2))
                        {
                            CogLogWarning(sc, syscall + " called with wrong arg count");
                            return Flex.False;
                        }
                        Sector p = level.GetSectorByIndex(args[0].AsInt);
                        if (p == null)
                            return Flex.From(-1);
                        int index = (args.Length == 2 ? args[1].AsInt : -1) + 1;
                        for (; index < level.Things.Length; index++)
                        {
                            if (!level.Things[index].Destroyed && !level.Things[index].Disabled && level.Things[index].Sector == p)
                            {
                                return Flex.From(index);
                            }
                        }
                        return Flex.From(-1);
                    }
                // Scans backward from args[1] minus one, or from the last thing when only the
                // sector is given, and returns the array index of the match.
                case "prevthinginsector":
                    {
                        if (args == null || (args.Length != 1 && args.Length != 2))
                        {
                            CogLogWarning(sc, syscall + " called with wrong arg count");
                            return Flex.False;
                        }
                        Sector p = level.GetSectorByIndex(args[0].AsInt);
                        if (p == null)
                            return Flex.From(-1);
                        int index = (args.Length == 2 ? args[1].AsInt : level.Things.Length) - 1;
                        for (; index >= 0; index--)
                        {
                            if (!level.Things[index].Destroyed && !level.Things[index].Disabled && level.Things[index].Sector == p)
                            {
                                return Flex.From(index);
                            }
                        }
                        return Flex.From(-1);
                    }


                ///
                /// loadcog needs fixed when it's more valid and "working"
                /// 
                case "loadcog":
                    {
                        // Loads the named file as a new COG with the Global flag and no input
                        // values, appends it to the level's list and returns its index; -1 when
                        // the file is missing.
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Stream iStream = Resource.GetFile(args[0].Text);
                        if (iStream == null)
                            return Flex.From(-1);

                        COG pLoadedCog = new COG(args[0].Text, iStream, COG.Flag.Global, new Flex[0]);
                        level.COGs.Add(pLoadedCog);
                        return Flex.From(pLoadedCog.ID);
                    }

                /// 
                /// make a window or something!
                /// 
                case "formcreate":
                    {
                        // args are title, width and height; the window is shown at once and its id
                        // returned.
                        if (!CheckArgs(sc, args, 3))
                            return Flex.False;
                        JKForm form = new JKForm(args[0].Text, args[1].AsInt, args[2].AsInt);
                        Forms.Add(form.ID, form);
                        return Flex.From(form.ID);
                    }
                case "formdestroy":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        JKForm form = args[0].AsForm;
                        if (form == null)
                            return Flex.False;
                        form.Form.Close();
                        Forms.Remove(form.ID);
                        return Flex.True;
                    }
                // Scripts hold controls by their window handle converted to an int, and the flow
                // calls turn it back with Control.FromHandle.
                case "formgetflow":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        JKForm form = args[0].AsForm;
                        if (form == null)
                            return Flex.False;
                        IntPtr ptr = form.Flow.Handle;
                        return Flex.From(ptr.ToInt32());
                    }
                // The nested panel copies the parent's Tag, the owning Form, so buttons added to
                // it can still find the form id.
                case "flowaddflow":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        FlowLayoutPanel flow = Control.FromHandle(new IntPtr(args[0].AsInt)) as FlowLayoutPanel;
                        if (flow == null)
                            return Flex.False;
                        FlowLayoutPanel f = new FlowLayoutPanel();
                        flow.Controls.Add(f);
                        f.Tag = flow.Tag;
                        IntPtr ptr = f.Handle;
                        return Flex.From(ptr.ToInt32());
                    }
                case "flowaddlabel":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        FlowLayoutPanel flow = Control.FromHandle(new IntPtr(args[0].AsInt)) as FlowLayoutPanel;
                        if (flow == null)
                            return Flex.False;
                        Label f = new Label();
                        f.Text = args[1].Text;
                        flow.Controls.Add(f);
                        return Flex.True;
                    }
                // Sets a flow break after the last control added to the panel.
                case "flowbreak":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        FlowLayoutPanel flow = Control.FromHandle(new IntPtr(args[0].AsInt)) as FlowLayoutPanel;
                        if (flow == null)
                            return Flex.False;
                        flow.SetFlowBreak(flow.Controls[flow.Controls.Count - 1], true);
                        return Flex.True;
                    }
                // args[1] is the button text and args[2] its tag string.
                case "flowaddbutton":
                    {
                        if (!CheckArgs(sc, args, 3))
                            return Flex.False;
                        FlowLayoutPanel flow = Control.FromHandle(new IntPtr(args[0].AsInt)) as FlowLayoutPanel;
                        if (flow == null)
                            return Flex.False;
                        Button f = new Button();
                        f.AutoSize = true;
                        f.Text = args[1].Text;
                        f.Tag = (object)args[2].Text;
                        // A click sends formevent to the COG that made the button: the form id
                        // from the Form's Tag is the source and the button's tag string the
                        // sender, both typed System. The lambda captures sc, so events keep going
                        // to that COG after this syscall returns.
                        f.Click += (object o, EventArgs e) => sc.cog.Message("formevent", Flex.From((int)((flow.Tag as Form).Tag)), MessageParamType.System, Flex.From((o as Button).Tag as string, Flex.NativeType.String), MessageParamType.System, null, null, null, null);
                        flow.Controls.Add(f);
                        return Flex.True;
                    }
                // Returns the picture box's handle as the id the setmaterialpreview calls expect.
                case "flowaddmaterialpreview":
                    {
                        if (!CheckArgs(sc, args, 3))
                            return Flex.False;
                        FlowLayoutPanel flow = Control.FromHandle(new IntPtr(args[0].AsInt)) as FlowLayoutPanel;
                        if (flow == null)
                            return Flex.False;
                        PictureBox pb = new PictureBox();
                        pb.BackColor = Color.Black;
                        pb.Width = args[1].AsInt;
                        pb.Height = args[2].AsInt;
                        pb.BorderStyle = BorderStyle.FixedSingle;
                        pb.SizeMode = PictureBoxSizeMode.Zoom;
                        flow.Controls.Add(pb);
                        IntPtr ptr = pb.Handle;
                        return Flex.From(ptr.ToInt32());
                    }
                // Clears the image first, so a failed lookup leaves it empty. Renders with the
                // level's first colormap and shows the first bitmap GenerateBitmap gives back.
                case "setmaterialpreviewmaterial":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        PictureBox pb = Control.FromHandle(new IntPtr(args[0].AsInt)) as PictureBox;
                        if (pb == null)
                            return Flex.False;
                        pb.Image = null;
                        Material mat = Resource.GetMaterial(args[1].Text);
                        if (mat == null)
                            return Flex.False;
                        if (Game.Level.ColormapNames.Count <= 0)
                        {
                            CogLogError(sc, "WTF:  setmaterialpreviewmaterial  tryin to call with no colormaps");
                            return Flex.False;
                        }
                        var colormap = Resource.GetColormap(Game.Level.ColormapNames[0]);
                        Bitmap bmp;
                        Bitmap bmp2;
                        mat.GenerateBitmap(out bmp, out bmp2, colormap);
                        pb.Image = bmp;
                        return Flex.True;
                    }
                // Same as setmaterialpreviewmaterial but shows the second bitmap GenerateBitmap
                // gives back.
                case "setmaterialpreviewemissive":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        PictureBox pb = Control.FromHandle(new IntPtr(args[0].AsInt)) as PictureBox;
                        if (pb == null)
                            return Flex.False;
                        pb.Image = null;
                        Material mat = Resource.GetMaterial(args[1].Text);
                        if (mat == null)
                            return Flex.False;
                        var colormap = Resource.GetColormap(Game.Level.ColormapNames[0]);
                        Bitmap bmp;
                        Bitmap bmp2;
                        mat.GenerateBitmap(out bmp, out bmp2, colormap);
                        pb.Image = bmp2;
                        return Flex.True;
                    }

                ///
                /// tree of creation
                /// 
                case "bitmapcreate":
                    {
                        // Makes a blank 32-bit ARGB bitmap of the given size and returns its id.
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        JKBitmap bitmap = new JKBitmap(args[0].AsInt, args[1].AsInt);
                        return Flex.From(bitmap.ID);
                    }
                case "bitmapload":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Bitmap bmp = Image.FromStream(Resource.GetFile(args[0].Text)) as Bitmap;
                        if (bmp == null)
                            return Flex.From(-1);
                        JKBitmap bitmap = new JKBitmap(bmp);
                        return Flex.From(bitmap.ID);
                    }
                case "bitmaprenderworld":
                    {
                        if (!CheckArgs(sc, args, 4))
                            return Flex.False;
                        Thing pAt = args[0].AsThing;
                        if (pAt == null)
                            return Flex.From(-1);
                        Bitmap bmp = Program.MainForm.worldRenderer1.RenderWorldBitmap(pAt, args[1].AsInt, args[2].AsInt, args[3].AsDouble);
                        if (bmp == null)
                            return Flex.From(-1);
                        JKBitmap bitmap = new JKBitmap(bmp);
                        return Flex.From(bitmap.ID);
                    }
                // Nine arguments: sound channel id, width, height, audio channel number,
                // background color, base color, a power value, peak color and peak size. FFT is
                // switched on for the channel before its spectrum is read.
                case "bitmaprendersoundspectrum":
                    {
                        if (!CheckArgs(sc, args, 9))
                            return Flex.False;
                        Audio.Channel pChannel = Audio.GetChannelById(args[0].AsInt);
                        if (pChannel == null)
                            return Flex.False;
                        pChannel.EnableFFT = true;
                        int width = args[1].AsInt;
                        int height = args[2].AsInt;
                        int channel = args[3].AsInt;
                        Color4 base0 = args[4].AsColor4;
                        Color4 base1 = args[5].AsColor4;
                        double power0 = args[6].AsDouble;
                        Color4 peak0 = args[7].AsColor4;
                        double peakSize = args[8].AsDouble;
                        double gain = 1.0;
                        Bitmap specBitmap = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                        using (Graphics graphics = Graphics.FromImage(specBitmap))
                        {
                            Box2 backgroundRect = new Box2(Vec2.Zero, new Vec2(specBitmap.Size));
                            var mode = graphics.CompositingMode;
                            // SourceCopy makes the fill replace pixels, alpha included, instead of
                            // blending over them; the previous mode is restored before the
                            // spectrum is drawn.
                            graphics.CompositingMode = CompositingMode.SourceCopy;
                            graphics.FillRectangle(new SolidBrush(base0), backgroundRect);
                            graphics.CompositingMode = mode;
                            // 0.1 and the channel number are passed to GetSpectrum, and gain stays
                            // fixed at 1.0.
                            double[] noticeMeWorldLeader = pChannel.GetSpectrum(0.1, channel);
                            StartupSplash.RenderSpectrum(graphics, noticeMeWorldLeader, gain, backgroundRect, 1.0, base1, (float)power0, peak0, (float)peakSize);
                        }
                        return Flex.From(new JKBitmap(specBitmap).ID);
                    }
                // Disposes the bitmap and removes it from the shared table, which frees its id for
                // the next JKBitmap.
                case "bitmapdestroy":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        JKBitmap bitmap = args[0].AsBitmap;
                        if (bitmap == null)
                            return Flex.False;
                        bitmap.Dispose();
                        Bitmaps.Remove(bitmap.ID);
                        return Flex.True;
                    }

                ///
                /// string convert!
                /// 
                case "tostring":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        return Flex.From(args[0].Text, Flex.NativeType.String);
                    }



                ///
                /// Graphics stuffs
                /// 
                case "bitmapclear":
                    {
                        // SourceCopy makes a transparent fill color replace the pixels instead of
                        // blending over them.
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        JKBitmap bitmap = args[0].AsBitmap;
                        if (bitmap == null)
                            return Flex.False;
                        var mode = bitmap.Graphics.CompositingMode;
                        bitmap.Graphics.CompositingMode = CompositingMode.SourceCopy;
                        bitmap.Graphics.FillRectangle(new SolidBrush(args[1].AsColor4), bitmap.Rectangle);
                        bitmap.Graphics.CompositingMode = mode;
                        return Flex.True;
                    }
                // Draws the second bitmap onto the first at the origin.
                case "bitmapdrawbitmap":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        JKBitmap bitmapA = args[0].AsBitmap;
                        if (bitmapA == null)
                            return Flex.False;
                        JKBitmap bitmapB = args[1].AsBitmap;
                        if (bitmapB == null)
                            return Flex.False;
                        bitmapA.Graphics.DrawImage(bitmapB.Bitmap, Vec2.Zero);
                        return Flex.True;
                    }
                // Seven arguments: bitmap, two point coordinates each for start and end, color and
                // pen width.
                case "bitmapdrawline":
                    {
                        if (!CheckArgs(sc, args, 7))
                            return Flex.False;
                        JKBitmap bitmap = args[0].AsBitmap;
                        if (bitmap == null)
                            return Flex.False;
                        Vec2 p0 = new Vec2(args[1].AsDouble, args[2].AsDouble);
                        Vec2 p1 = new Vec2(args[3].AsDouble, args[4].AsDouble);
                        Color4 p2 = args[5].AsColor4;
                        double width = args[6].AsDouble;
                        bitmap.Graphics.DrawLine(new Pen(p2, (float)width), p0, p1);
                        return Flex.True;
                    }

                // At least four arguments: color bitmap, material name, a second name, an integer,
                // and optionally an emissive bitmap.
                case "bitmapgeneratemat":
                    {
                        if (args == null || args.Length < 4)
                        {
                            CogLogWarning(sc, syscall + " called with wrong arg count");
                            return Flex.False;
                        }
                        JKBitmap bitmapColor = args[0].AsBitmap;
                        if (bitmapColor == null)
                            return Flex.False;
                        // Flushing the Graphics makes pending drawing land in the pixels before
                        // the texture is built from them.
                        bitmapColor.Graphics.Flush(FlushIntention.Flush);
                        JKBitmap bitmapEmissive = null;
                        if (args.Length > 4)
                        {
                            bitmapEmissive = args[4].AsBitmap;
                            bitmapEmissive.Graphics.Flush(FlushIntention.Flush);
                        }

                        string matName = args[1].Text;

                        // Registers the name with the level once, so setsurfacemat can then find
                        // it by name.
                        if (!level.MaterialNames.Contains(matName))
                            level.MaterialNames.Add(matName);

                        // Names ending in .mat are passed with save set to true.
                        bool save = matName.EndsWith(".mat", StringComparison.InvariantCultureIgnoreCase);

                        var textures = Program.MainForm.worldRenderer1.renderer.GenerateTexture(matName, args[2].Text, args[3].AsInt, save, null, bitmapColor.Bitmap, bitmapEmissive != null ? bitmapEmissive.Bitmap : null, null, true);
                        // Returns the texture id, or -1 when GenerateTexture gives null.
                        int? idd = (int?)textures?.ID;

                        return Flex.From(idd.HasValue ? idd.GetValueOrDefault() : -1);
                    }

                ///
                /// win32 bits:
                /// 
                case "messagebox":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        MessageBox.Show(args[0].Text);
                        return Flex.True;
                    }
                // Bit 1 of args[0] set opens a save dialog, clear an open dialog; args[1] is the
                // file filter. Cancel returns -1, otherwise the chosen path as a string.
                case "browsefile":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        if (((int)args[0] & 1) != 0)
                        {
                            SaveFileDialog dlg = new SaveFileDialog();
                            dlg.Filter = args[1].Text;
                            if (dlg.ShowDialog(Program.MainForm) != DialogResult.OK)
                                return Flex.From(-1);
                            return Flex.From(dlg.FileName, Flex.NativeType.String);
                        }
                        else
                        {
                            OpenFileDialog dlg = new OpenFileDialog();
                            dlg.Filter = args[1].Text;
                            if (dlg.ShowDialog(Program.MainForm) != DialogResult.OK)
                                return Flex.From(-1);
                            return Flex.From(dlg.FileName, Flex.NativeType.String);
                        }
                    }

                ///
                /// file i/o
                /// 
                case "filewritetext":
                    {
                        // Requires a calling COG, so calls received from peers write nothing.
                        // args[0] is the path and args[1] the text; any exception gives False.
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        if (sc.cog == null)
                        {
                            CogLogWarning(sc, "Can't write files on nonlocal syscall");
                            return Flex.False;
                        }
                        try
                        {
                            File.WriteAllText(args[0].Text, args[1].Text);
                            return Flex.True;
                        }
                        catch { }
                        return Flex.False;
                    }
                case "getnumtemplates":
                    {
                        return Flex.From(JK.Templates.Count);
                    }
                case "gettemplatename":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        int i = args[0].AsInt;
                        if (i < 0 || i >= JK.Templates.Count)
                            return Flex.False;
                        return Flex.From(JK.Templates[i].Name, Flex.NativeType.String);
                    }
                // Returns the template's property value, or False when the template name is
                // unknown.
                case "gettemplateproperty":
                    {
                        if (!CheckArgs(sc, args, 2))
                            return Flex.False;
                        Template t = JK.GetTemplate(args[0].Text);
                        if (t == null)
                            return Flex.False;
                        return t.GetFinalProperty(args[1].Text);
                    }
                case "getnummaterialcels":
                    {
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Material mat = Resource.GetMaterial(args[0].Text);
                        if (mat == null)
                            return Flex.False;
                        return Flex.From(mat.NumCels);
                    }
                ///
                /// Goalz
                /// 
                case "setgoalflags":
                    {
                        // args[1] is the goal index and args[2] the flags, cast through uint.
                        if (!CheckArgs(sc, args, 3))
                            return Flex.False;
                        Player plr = args[0].AsThing as Player;
                        if (plr == null)
                            return Flex.False;
                        plr.SetGoalFlags(args[1].AsInt, (Player.GoalFlag)(uint)args[2].AsInt);
                        return Flex.True;
                    }
                case "cleargoalflags":
                    {
                        if (!CheckArgs(sc, args, 3))
                            return Flex.False;
                        Player plr = args[0].AsThing as Player;
                        if (plr == null)
                            return Flex.False;
                        plr.ClearGoalFlags(args[1].AsInt, (Player.GoalFlag)(uint)args[2].AsInt);
                        return Flex.True;
                    }

                ///
                /// MOTS
                /// 
                case "jkstartupcutscene":
                    {
                        // Passes the name to Smush.Test and returns True.
                        if (!CheckArgs(sc, args, 1))
                            return Flex.False;
                        Smush.Test(args[0].Text);
                        return Flex.True;
                    }

                ///
                /// deus
                /// 
                case "getcurrentcameraposition":
                    {
                        // Gives a zero vector when there is no world renderer or camera.
                        if (Game.WorldRenderer == null || Game.WorldRenderer.Camera == null)
                            return Flex.From(Vec3.Zero);
                        return Flex.From(Game.WorldRenderer.Camera.Position);
                    }
                // Exactly one vector argument; the result is whatever GetSectorByPoint returns,
                // wrapped in a Flex.
                case "findsectoratpos":
                case "getsectoratpos":
                    {
                        if (args == null || args.Length != 1)
                        {
                            CogLogWarning(sc, syscall + " called with wrong arg count");
                            return Flex.False;
                        }
                        Vec3 position = args[0].AsVec3;
                        return Flex.From(Game.Level.GetSectorByPoint(position));
                    }

                // Linear scan of the level's things for a matching UniqueID, the value
                // getthingsignature returns; -1 when none matches.
                case "getthingbysignature":
                    {
                        if (args == null || args.Length != 1)
                        {
                            CogLogWarning(sc, syscall + " called with wrong arg count");
                            return Flex.False;
                        }
                        int uniqueID = args[0].AsInt;
                        Thing[] things = Game.Level.Things;
                        for (int i = 0; i < things.Length; i++)
                        {
                            Thing thing = things[i];
                            if (thing.UniqueID == uniqueID)
                                return Flex.From(thing);
                        }
                        return Flex.From(-1);
                    }

                // Unknown names leave the switch, reach the warning below and return False.
                default:
                    break;
            }
            #endregion
            CogLogWarning(sc, "Unrecognized syscall " + syscall);
            return Flex.False;
        }

        /// <summary>
        /// Returns null for an id that is not in the table.
        /// </summary>
        public static JKForm FormFromID(int id)
        {
            if (!Forms.ContainsKey(id))
                return null;
            return Forms[id];
        }
        /// <summary>
        /// Returns null for an id that is not in the table.
        /// </summary>
        public static JKBitmap BitmapFromID(int id)
        {
            if (!Bitmaps.ContainsKey(id))
                return null;
            return Bitmaps[id];
        }

        /// <summary>
        /// Name of this COG
        /// </summary>
        public readonly string Name = string.Empty;

        /// <summary>
        /// Whether this COG still has to be sent the startup message
        /// </summary>
        public bool NeedStartup = true;

        /// <summary>
        /// Send the 'created' message to things we create
        /// </summary>
        public List<Thing> ThingsCreated = new List<Thing>();

        /// <summary>
        /// Zambie brains!i!!!!
        /// Symbols
        /// </summary>
        public List<Symbol> Symbols = new List<Symbol>();

        /// <summary>
        /// Send any trigger messages right when that crap comes upon us
        /// </summary>
        public List<MessageStruct> Triggers = new List<MessageStruct>();
        // Dirty Hax to scan for touched by things in view.. ugh
        Thing[] FirstThingInViewResult = new Thing[0];
        /// <summary>
        /// Cursor into FirstThingInViewResult; nextthinginview reads and then decrements it, and -1
        /// means empty or used up.
        /// </summary>
        int FirstThingInViewIndex = -1;

        /// <summary>
        /// Name only: no symbols, no code and a null VM.
        /// </summary>
        public COG(string n)
        {
            Name = n;
        }

        /// <summary>
        /// Parses the text in stream order: an optional leading flags token, then the symbols
        /// section up to end, then the code section. Any exception is logged, and the COG keeps
        /// whatever was built before it, possibly without a VM.
        /// </summary>
        public COG(string n, Stream s, COG.Flag defaultFlags = 0, Flex[] inputSymbolValues = null)
        {
            Name = n;
            Flags = defaultFlags;
            try
            {
                Tokenizer tok = new Tokenizer(s);
                // The first token is read in any case; only when it is flags do the parsed flags
                // replace defaultFlags.
                if (tok.ReadToken().Equals("flags", StringComparison.InvariantCultureIgnoreCase))
                    Flags = (COG.Flag)tok.ReadFlags();

                if (!tok.SeekToLine("symbols"))
                {
                    Log.Warning("Could not find cog symbols");
                }
                else
                {
                    int inputIndex = 0;
                    // Each line is one symbol until a line starting with end; an empty line or the
                    // end of the stream also stops the loop, with a warning.
                    while (true)
                    {
                        if (tok.EndOfStream)
                        {
                            Log.Warning("Abrupt end of stream when parsing cog symbols for " + Name);
                            break;
                        }
                        string line = tok.ReadLine();
                        if (string.IsNullOrEmpty(line))
                        {
                            Log.Warning("Abrupt end of text when parsing cog symbols for " + Name);
                            break;
                        }

                        // strip whitespace around '='
                        string[] parts = line.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                        // Rejoins the parts split at '=' with surrounding spaces removed. Example:
                        // "int x = 5 local" becomes "int x=5 local", which tokenizes to int, x=5
                        // and local.
                        line = string.Empty;
                        for (int i = 0; i < parts.Length; i++)
                        {
                            line += parts[i].Trim();
                            if (i < parts.Length - 1)
                                line += "=";
                        }

                        // Spaces, tabs and commas all separate tokens.
                        string[] toks = line.Split(new char[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries);
                        if (toks.Length == 0)
                            continue;
                        if (toks[0].Equals("end", StringComparison.InvariantCultureIgnoreCase))
                            break;
                        if (toks.Length < 2)
                        {
                            Log.Warning("Cog symbol must have at least 2 components in cog " + Name + ": " + line);
                            continue;
                        }

                        // The first token is the type, the second is name or name=value, and every
                        // later token is an attribute.
                        Symbol symbol = new Symbol();
                        symbol.Type = toks[0];
                        // DefaultMask is applied first; a mask attribute later replaces it.
                        symbol.Mask = Symbol.DefaultMask(symbol.Type);
                        string[] nameParts = toks[1].Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                        if (nameParts.Length == 0)
                        {
                            Log.Error("Could not identify symbol name in line " + line);
                            continue;
                        }
                        symbol.Name = nameParts[0];
                        // The declared value is parsed with automatic type detection; without one
                        // the Symbol default of 0 stays.
                        if (nameParts.Length >= 2)
                            symbol.Value = Flex.From(nameParts[1], Flex.NativeType.Auto);

                        for (int i = 2; i < toks.Length; i++)
                        {
                            string[] attr = toks[i].Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                            if (attr.Length == 0)
                            {
                                Log.Error("Found no pieces trying to interpret cog symbol attributes " + line);
                                break;
                            }
                            if (attr[0].Equals("local", StringComparison.InvariantCultureIgnoreCase))
                                symbol.Local = true;
                            // A trailing semicolon is stripped, so linkid=1; gives 1.
                            if (attr[0].Equals("linkid", StringComparison.InvariantCultureIgnoreCase))
                            {
                                if (attr[1].EndsWith(";"))
                                    attr[1] = attr[1].Substring(0, attr[1].Length - 1);
                                symbol.LinkId = Flex.From(attr[1], Flex.NativeType.Int).AsInt;
                            }
                            // -1 marks the symbol as unlinked; Message refuses messages whose
                            // sender resolves to it.
                            if (attr[0].Equals("nolink", StringComparison.InvariantCultureIgnoreCase))
                                symbol.LinkId = -1;
                            // The value may come as mask=X or as the next token in mask X. The
                            // text -1 gives All, and any other text goes through JK.ParseFlags.
                            if (attr[0].Equals("mask", StringComparison.InvariantCultureIgnoreCase))
                            {
                                string maskValue;
                                if (attr.Length >= 2)
                                    maskValue = attr[1];
                                else
                                {
                                    if (i + 1 >= toks.Length)
                                    {
                                        Log.Warning(n + " has symbol marked with mask but doesn't seem to specify a value.. ignoring");
                                        continue;
                                    }
                                    maskValue = toks[i + 1];
                                }
                                if (maskValue == "-1")
                                    symbol.Mask = Thing.ThingTypeFlag.All;
                                else
                                    symbol.Mask = (Thing.ThingTypeFlag)(int)JK.ParseFlags(maskValue);
                            }
                            if (attr[0].Equals("desc", StringComparison.InvariantCultureIgnoreCase))
                                symbol.Description = attr[1];
                        }

                        // Input values are taken in declaration order, skipping message and local
                        // symbols, and replace declared defaults. Example: with thing a, message
                        // m, int b local and surface c, inputs 10 and 20 go to a and c.
                        if (!symbol.Type.Equals("message", StringComparison.InvariantCultureIgnoreCase) && !symbol.Local && inputSymbolValues != null && inputIndex < inputSymbolValues.Length)
                        {
                            symbol.Value = inputSymbolValues[inputIndex];
                            inputIndex++;
                        }
                        Symbols.Add(symbol);
                    }
                }

                // The text after the code line is passed through TurdBlaster.BlastAway and the
                // result is compiled by BuildCode.
                if (!tok.SeekToLine("code"))
                {
                    Log.Warning("Could not find cog code");
                }
                else
                {
                    string code = TurdBlaster.BlastAway(Name, tok);
                    BuildCode(Name, code);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failure loading COG " + n);
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Pulls statements from the parser until it returns null without an error. A statement
        /// that fails, by its error flag or by an exception, is dropped and parsing continues, so
        /// the rest of the script still compiles. The list is compiled and wrapped in a new
        /// VirtualMachine, replacing any earlier one.
        /// </summary>
        public void BuildCode(string name, string cogDump)
        {
            Lexer lexer = new Lexer(name, cogDump, true);
            Parser parser = new Parser(this, lexer);
            Parser.StatementList statements = new Parser.StatementList();
            while (true)
            {
                bool error;
                Parser.Statement statement = null;
                try
                {
                    statement = parser.FormStatement(out error);
                }
                catch
                {
                    error = true;
                    statement = null;
                    Log.Error("buildcode havin issues buildin someones statement");
                }
                // A null statement with the error flag set is skipped and the loop continues.
                if (statement == null)
                {
                    if (!error)
                        break;
                }
                else
                    statements.Add(statement);
            }
            Compiler compiler = new Compiler(statements);

            // These four file names, compared lowercased, get the Disabled flag, which makes
            // Process and Message skip the COG; the VM is still built.
            if (new List<string>(new string[] { "flicker.cog", "3do.cog", "easy_particle.cog", "00_sectorliteanimflicker2.cog" }).Contains(Name.ToLowerInvariant()))
            {
                Log.Warning("Detected " + Name + "; disabling while valvilio cog VM sux  LOL");
                Flags |= COG.Flag.Disabled;
            }

            VM = new VirtualMachine(this, compiler);
            // Logs when the script has a sighted handler.
            if (HasMessage("sighted"))
                Log.Info(Name + " has sighted message");
        }

        /// <summary>
        /// Flags, state, other foundational crap
        /// </summary>
        [Flags]
        public enum Flag : uint
        {
            Debug = 1,
            /// <summary>
            /// Checked by Process and Message; BuildCode sets it for its listed script names.
            /// </summary>
            Disabled = 2,
            ActivePulse = 4,
            ActiveTimer = 8,
            Paused = 16,
            Unknown = 32,
            /// <summary>
            /// Keeps this COG's syscalls from being broadcast.
            /// </summary>
            Local = 64,
            Server = 128,
            /// <summary>
            /// Given to COGs created by loadcog.
            /// </summary>
            Global = 256,
            /// <summary>
            /// Keeps syscalls from being broadcast and makes the COG count as a cutscene COG for
            /// playmode and fireprojectile.
            /// </summary>
            NoSync = 512
        }

        /// <summary>
        /// One declared or runtime-created script variable. Order in the COG's list matters,
        /// because subscripting reaches neighbouring symbols by position.
        /// </summary>
        public class Symbol
        {
            public string Type = string.Empty;
            public string Name = string.Empty;
            public Flex Value = Flex.From(0);
            public bool Local = false;
            public string Description = string.Empty;
            /// <summary>
            /// 0 by default; the linkid attribute sets it and nolink sets -1, which blocks messages
            /// from that sender.
            /// </summary>
            public int LinkId = 0;
            /// <summary>
            /// Selects which source thing types may deliver messages through this symbol;
            /// DefaultMask fills it at parse time.
            /// </summary>
            public Thing.ThingTypeFlag Mask = 0;

            /// <summary>
            /// Sector and surface symbols default to Player-only sources and every other type to
            /// All, so a surface symbol ignores messages sourced by other thing types unless a mask
            /// attribute widens it.
            /// </summary>
            public static Thing.ThingTypeFlag DefaultMask(string type)
            {
                type = type.ToLowerInvariant();
                switch (type)
                {
                    case "sector":
                        return Thing.ThingTypeFlag.Player;
                    case "surface":
                        return Thing.ThingTypeFlag.Player;
                    default:
                        return Thing.ThingTypeFlag.All;
                }
            }
            public override string ToString()
            {
                return Type + ": " + Name + "=" + (Value == null ? "null" : Value.Text) + " (" + (Local ? "Local" : "Global") + ") " + Description;
            }
        }
        /// <summary>
        /// Record of one syscall: the calling COG, null when it came from the network, plus name,
        /// evaluated arguments, syntax tree and result. Kept in the recent-syscall list and handed
        /// to the network broadcast.
        /// </summary>
        public class SyscallStruct
        {
            public readonly COG cog;
            public string syscall;
            public Flex[] args;
            public Parser.Expression expression;
            public Flex Return;
            public SyscallStruct(COG _cog)
            {
                cog = _cog;
            }
            public override string ToString()
            {
                // NET marks a call that has no COG.
                return (cog != null ? cog.Name : "NET") + ": " + ((Return == null ? "null" : Return.Text) + " = " + syscall + "(" + (expression == null ? "null" : expression.ToString() ) + ");");
            }
        }

        /// <summary>
        /// Script-created tool window with one docked flow panel. The Form's Tag holds the form id
        /// and the panel's Tag holds the Form, which is how button clicks find the form id.
        /// </summary>
        public class JKForm
        {
            private static int IDGen = 0;

            public readonly int ID;
            public Form Form;
            public FlowLayoutPanel Flow;
            public JKForm(string title, int width, int height)
            {
                // Ids come from a static counter starting at 1 and are never reused.
                ID = ++IDGen;
                Form = new Form();
                Form.FormBorderStyle = FormBorderStyle.SizableToolWindow;
                Form.Tag = ID;
                Form.Text = title;
                Form.StartPosition = FormStartPosition.WindowsDefaultLocation;
                Form.Width = width;
                Form.Height = height;
                Form.ControlBox = true;
                Form.MinimizeBox = false;
                Form.MaximizeBox = false;
                Form.FormClosed += new FormClosedEventHandler(Form_FormClosed);
                Flow = new FlowLayoutPanel();
                Flow.Tag = Form;
                Form.Controls.Add(Flow);
                Flow.Dock = DockStyle.Fill;
                // Shown modeless, owned by the main form.
                Form.Show(Program.MainForm);
            }

            /// <summary>
            /// Runs when the window closes, by the user or by formdestroy; formdestroy's own Remove
            /// afterwards finds the key already gone, which Dictionary.Remove tolerates.
            /// </summary>
            void Form_FormClosed(object sender, FormClosedEventArgs e)
            {
                COG.Forms.Remove(ID);
            }
        }

        /// <summary>
        /// Drawable bitmap whose Graphics stays open for its lifetime. The id is the smallest
        /// non-negative integer not in use, so destroyed ids are reused: with ids 0 and 2 live, the
        /// next bitmap gets 1.
        /// </summary>
        public class JKBitmap : IDisposable
        {
            public readonly int ID;
            public Bitmap Bitmap;
            public Graphics Graphics;
            private bool disposed = false;

            public Rectangle Rectangle
            {
                get { return new Rectangle(0, 0, Bitmap.Width, Bitmap.Height); }
            }

            /// <summary>
            /// Bitmaps made from a size are always 32-bit ARGB.
            /// </summary>
            public JKBitmap(int width, int height)
                : this(new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb))    // Do everything with 32bppARGB
            {
            }

            public JKBitmap(Bitmap _Bitmap)
            {
                // Probes 0, 1, 2 and so on until a free id is found, then registers the bitmap
                // under it.
                for (int i = 0; ; i++)
                    if (!COG.Bitmaps.ContainsKey(i))
                    {
                        ID = i;
                        COG.Bitmaps.Add(i, this);
                        break;
                    }
                Bitmap = _Bitmap;
                Graphics = Graphics.FromImage(Bitmap);
            }

            /// <summary>
            /// The finalizer only marks the object disposed; the Bitmap and Graphics are released
            /// only through Dispose(), and the table entry is removed only by bitmapdestroy.
            /// </summary>
            ~JKBitmap()
            {
                Dispose(false);
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Guarded by the disposed flag, so a second call does nothing.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (disposed)
                    return;
                if (disposing)
                {
                    if (Graphics != null)
                    {
                        Graphics.Dispose();
                        Graphics = null;
                    }
                    if (Bitmap != null)
                    {
                        Bitmap.Dispose();
                        Bitmap = null;
                    }
                }
                disposed = true;
            }
        }

        /// <summary>
        /// Lolololol Timer entries wtf
        /// </summary>
        public class TimerEntry
        {
            /// <summary>
            /// The id given in settimerex; it becomes the timer message's SenderID.
            /// </summary>
            public int ID = -1;
            /// <summary>
            /// Time left, in Process's dt units; Process subtracts dt each frame and fires at zero
            /// or below.
            /// </summary>
            public double Timer;
            public Flex Arg0;
            public Flex Arg1;
            public TimerEntry(double _Timer, int _ID, Flex _Arg0, Flex _Arg1)
            {
                Timer = _Timer;
                ID = _ID;
                Arg0 = _Arg0;
                Arg1 = _Arg1;
            }
        }

        /// <summary>
        /// One message delivery: name, sender and source with their numeric types, four params and
        /// the handler's return value. Refs start at -1 and params at 0 when the sender supplies
        /// nothing.
        /// </summary>
        public class MessageStruct
        {
            public string Name;
            public Flex SenderID = Flex.From(-1);
            public Flex SenderRef = Flex.From(-1);
            public Flex SenderType = Flex.From(0);
            public Flex SourceRef = Flex.From(-1);
            public Flex SourceType = Flex.From(0);
            public Flex[] Params = new Flex[] { Flex.From(0), Flex.From(0), Flex.From(0), Flex.From(0) };
            /// <summary>
            /// -1 unless the handler sets it with returnex.
            /// </summary>
            public Flex Return = Flex.From(-1);
            public MessageStruct(string _Name)
            {
                Name = _Name;
            }
            public override string ToString()
            {
                return Name + " (sender " + SenderRef.ToString() + ") (source " + SourceRef.ToString() + ")";
            }

            /// <summary>
            /// Writes eleven strings in a fixed order; SerializeFrom must read them back in exactly
            /// that order.
            /// </summary>
            public void SerializeTo(ZipUtil zip)
            {
                zip.WriteString(Name);
                zip.WriteString(SenderID.Text);
                zip.WriteString(SenderRef.Text);
                zip.WriteString(SenderType.Text);
                zip.WriteString(SourceRef.Text);
                zip.WriteString(SourceType.Text);
                zip.WriteString(Params[0].Text);
                zip.WriteString(Params[1].Text);
                zip.WriteString(Params[2].Text);
                zip.WriteString(Params[3].Text);
                zip.WriteString(Return.Text);
            }
            /// <summary>
            /// Each text is parsed again with automatic type detection, so each value comes back in
            /// the type that detection picks for its text.
            /// </summary>
            public static MessageStruct SerializeFrom(ZipUtil zip)
            {
                MessageStruct msg = new MessageStruct(zip.ReadString())
                {
                    SenderID = Flex.From(zip.ReadString(), Flex.NativeType.Auto),
                    SenderRef = Flex.From(zip.ReadString(), Flex.NativeType.Auto),
                    SenderType = Flex.From(zip.ReadString(), Flex.NativeType.Auto),
                    SourceRef = Flex.From(zip.ReadString(), Flex.NativeType.Auto),
                    SourceType = Flex.From(zip.ReadString(), Flex.NativeType.Auto),

                };
                msg.Params[0] = Flex.From(zip.ReadString(), Flex.NativeType.Auto);
                msg.Params[1] = Flex.From(zip.ReadString(), Flex.NativeType.Auto);
                msg.Params[2] = Flex.From(zip.ReadString(), Flex.NativeType.Auto);
                msg.Params[3] = Flex.From(zip.ReadString(), Flex.NativeType.Auto);
                msg.Return = Flex.From(zip.ReadString(), Flex.NativeType.Auto);
                return msg;
            }

            /// <summary>
            /// Clones the five ref and type fields and the four params; Return is not copied, so
            /// the copy starts at -1.
            /// </summary>
            public MessageStruct Clone()
            {
                MessageStruct a = new MessageStruct(Name)
                {
                    SenderID = SenderID.Clone(),
                    SenderRef = SenderRef.Clone(),
                    SenderType = SenderType.Clone(),
                    SourceRef = SourceRef.Clone(),
                    SourceType = SourceType.Clone()
                };
                a.Params[0] = Params[0].Clone();
                a.Params[1] = Params[1].Clone();
                a.Params[2] = Params[2].Clone();
                a.Params[3] = Params[3].Clone();
                return a;
            }
        }

        /// <summary>
        /// Seconds of VM stepping allowed per _Message or Process call; the rest waits for the next
        /// Process. Zero or less allows one step per call.
        /// </summary>
        public static double MaxSynchronousTime = 0.05;

        /// <summary>
        /// The message of the VM's current call, or null when no call is running.
        /// </summary>
        public COG.MessageStruct ExecutingMessage
        {
            get
            {
                if (VM.CurrentCall == null)
                    return null;
                return VM.CurrentCall.Message;
            }
        }


        /// <summary>
        /// Send a message with no sender or source
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Flex Message(string name)
        {
            // No sender or source: both refs are -1 and typed None, so the link and mask checks
            // are skipped.
            return Message(name, Flex.From(-1), MessageParamType.None, Flex.From(-1), MessageParamType.None);
        }
        /// <summary>
        /// The thing goes in the sender slot, typed Thing, with no source; the mask check is
        /// skipped but the link check still applies.
        /// </summary>
        public Flex Message(string name, Thing senderRef)
        {
            return Message(name, Flex.From(-1), MessageParamType.None, Flex.From(senderRef), MessageParamType.Thing);
        }
        public Flex Message(string name, Thing sourceRef, Surface senderRef, Flex param0 = null, Flex param1 = null, Flex param2 = null, Flex param3 = null)
        {
            return Message(name, Flex.From(sourceRef), MessageParamType.Thing, Flex.From(senderRef), MessageParamType.Surface, param0, param1, param2, param3);
        }
        /// <summary>
        /// The sender is typed System, so the link and mask checks are skipped.
        /// </summary>
        public Flex Message(string name, Thing sourceRef, Flex senderRef)
        {
            return Message(name, Flex.From(sourceRef), MessageParamType.Thing, senderRef, MessageParamType.System);
        }
        public Flex Message(string name, Thing sourceRef, Thing senderRef, Flex param0 = null, Flex param1 = null, Flex param2 = null, Flex param3 = null)
        {
            return Message(name, Flex.From(sourceRef), MessageParamType.Thing, Flex.From(senderRef), MessageParamType.Thing, param0, param1, param2, param3);
        }
        public Flex Message(string name, Thing sourceRef, Sector senderRef, Flex param0 = null, Flex param1 = null, Flex param2 = null, Flex param3 = null)
        {
            return Message(name, Flex.From(sourceRef), MessageParamType.Thing, Flex.From(senderRef), MessageParamType.Sector, param0, param1, param2, param3);
        }
        /// <summary>
        /// Case-insensitive search of the VM's labels; false when there is no VM.
        /// </summary>
        public bool HasMessage(string name)
        {
            if (VM == null)
                return false;
            foreach (var label in VM.Labels)
            {
                if (label.Label.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Returns null whenever the message is not run: disabled COG, no VM, no handler label,
        /// failed link or mask check, or _Message refusing it. Otherwise returns msg.Return, which
        /// stays -1 unless the handler called returnex; because _Message may stop early, the
        /// handler may not have finished yet.
        /// </summary>
        public Flex Message(string name, Flex sourceRef, MessageParamType sourceType, Flex senderRef, MessageParamType senderType, Flex param0 = null, Flex param1 = null, Flex param2 = null, Flex param3 = null, bool forceSynchronous = false)
        {
            if ((Flags & Flag.Disabled) != 0)
                return null;
            if (VM == null)
                return null;
            if (!HasMessage(name))
                return null;
            MessageStruct msg = new MessageStruct(name);
            msg.SourceRef = sourceRef;
            msg.SourceType = Flex.From((int)sourceType);
            msg.SenderRef = senderRef;
            msg.SenderType = Flex.From((int)senderType);
            // The sender type's enum name is matched case-insensitively against symbol types, so a
            // Thing sender finds thing symbols whose value equals senderRef.
            msg.SenderID = GetSenderId(senderType.ToString(), senderRef);

            // prevent a message from being sent if the sender isn't linked to this COG
            // or the source doesn't match the symbol's mask
            if (senderType == MessageParamType.Sector || senderType == MessageParamType.Surface || senderType == MessageParamType.Thing)
            {
                // Example: a surface symbol with its default Player mask shares no type bit with a
                // non-player source thing, so such a message is dropped.
                if (sourceType == MessageParamType.Thing)
                {
                    Thing source = sourceRef.AsThing;
                    if (source == null)
                    {
                        Log.Info("Skipping message-  it's supposed to be sourced by thing but thing is invalid");
                        return null;
                    }
                    Thing.ThingTypeFlag types = GetSenderMask(senderType.ToString(), senderRef);
                    if ((source.ThingTypeFlags & types) == 0)
                        return null;
                }
                // Only -1 blocks; a sender with no matching symbol gets 0 and passes.
                if (msg.SenderID.AsInt == -1)
                {
                    Log.Info("Preventing message " + name + " to " + this.Name + " from " + senderType.ToString() + " " + senderRef.Text + " due to nolink");
                    return null;
                }
            }
            // Null params keep the zero defaults from MessageStruct.
            if (param0 != null)
                msg.Params[0] = param0;
            if (param1 != null)
                msg.Params[1] = param1;
            if (param2 != null)
                msg.Params[2] = param2;
            if (param3 != null)
                msg.Params[3] = param3;
            if (!_Message(msg, forceSynchronous))
                return null;

            return msg.Return;
        }

        /// <summary>
        /// Queues msg on the VM and runs it as far as allowed. Returns false when there is no
        /// level, the level is in Simulation, msg or VM is null, a pulse is already on the call
        /// stack, or the VM refuses the message; otherwise true, even when the handler is still
        /// running.
        /// </summary>
        public bool _Message(MessageStruct msg, bool forceSynchronous)
        {
            if (Game.Level == null || Game.Level.Simulation)
                return false;
            if (msg == null)
                return false;

            // Delivering startup clears NeedStartup, so Process stops sending it.
            if (msg.Name.Equals("startup", StringComparison.InvariantCultureIgnoreCase))
                NeedStartup = false;
            // A created message removes the first matching thing from ThingsCreated.
            if (msg.Name.Equals("created", StringComparison.InvariantCultureIgnoreCase))
            {
                foreach (Thing t in ThingsCreated)
                {
                    if (t.ID == msg.SenderRef.AsInt)
                    {
                        ThingsCreated.Remove(t);
                        break;
                    }
                }
            }

            if (VM == null)
            {
                return false;
            }


            // prevent pushing a pulse while one is still on the call stack
            if (msg.Name.Equals("pulse", StringComparison.InvariantCultureIgnoreCase) && VM.HasMessageOnCallStack("pulse"))
            {
                return false;
            }

            // A false result from VM.Message means nothing was queued, and _Message reports false.
            if (VM.Message(msg) == false)
            {
                return false;
            }

            var sw_start = DateTime.UtcNow;
            // With forceSynchronous the loop steps until the call finishes, even through waiting
            // steps; otherwise it stops at the first waiting step or when the time budget runs
            // out, leaving the rest to Process.
            while (VM.CurrentCall != null)
            {
                VM.Step(out bool waiting);
                if (!forceSynchronous)
                {
                    if (waiting)
                        break;
                    if (MaxSynchronousTime <= 0.0)
                        break;
                    if (DateTime.UtcNow.Subtract(sw_start).TotalSeconds >= MaxSynchronousTime)
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// Moves queued Triggers onto the end of FrozenTriggers, keeping earlier frozen ones first;
        /// Process delivers them once the VM is idle.
        /// </summary>
        public void FreezeTriggers()
        {
            List<MessageStruct> messages = new List<MessageStruct>();
            if (FrozenTriggers != null && FrozenTriggers.Length > 0)
                messages.AddRange(FrozenTriggers);
            if (Triggers.Count > 0)
            {
                messages.AddRange(Triggers);
                Triggers.Clear();
            }
            FrozenTriggers = messages.ToArray();
        }
        private MessageStruct[] FrozenTriggers;
        /// <summary>
        /// Single countdown set by settimer; 0 means no timer.
        /// </summary>
        public double Timer = 0.0;
        /// <summary>
        /// Interval between pulse messages; 0 or less turns pulses off.
        /// </summary>
        public double PulseRate = 0.0;
        public double PulseTimer = 0.0;
        /// <summary>
        /// The default DateTime means no sleep is in progress.
        /// </summary>
        public DateTime SleepTimeStart = new DateTime();
        public COG.Flag Flags = 0;

        public List<COG.TimerEntry> Timers = new List<TimerEntry>();

        /// <summary>
        /// Per-frame work in a fixed order: continue an unfinished VM call within the time budget,
        /// send startup while it is pending, send created for each thing queued since the last
        /// frame, deliver frozen triggers once the VM is idle, then advance the pulse, the single
        /// timer and the timer entries by dt. A disabled COG does none of this.
        /// </summary>
        public void Process(double dt, double truedt)
        {
            if ((Flags & Flag.Disabled) != 0)
                return;

            if (VM != null)
            {
                var sw_start = DateTime.UtcNow;
                while (VM.CurrentCall != null)
                {
                    VM.Step(out bool waiting);
                    if (waiting)
                        break;
                    if (MaxSynchronousTime <= 0.0)
                        break;
                    var sw_end = DateTime.UtcNow;
                    var t = sw_end.Subtract(sw_start);
                    if (t.TotalSeconds >= MaxSynchronousTime)
                        break;
                }
            }
            // Sent every frame until a delivery reaches _Message and clears NeedStartup.
            if (NeedStartup)
                this.Message("startup");
            // The list is copied and cleared before sending, so things added during the created
            // handlers wait for the next frame.
            Thing[] things = ThingsCreated.ToArray();
            ThingsCreated.Clear();
            foreach (Thing thing in things)
            {
                this.Message("created", thing);
            }
            // Once the VM is idle the frozen triggers are cleared; they are delivered first only
            // when the script has a trigger handler.
            if (VM == null || VM.CurrentCall == null)
            {
                if (FrozenTriggers != null && FrozenTriggers.Length != 0 && HasMessage("trigger"))
                {
                    foreach (MessageStruct msg in FrozenTriggers)
                        _Message(msg, false);
                }
                FrozenTriggers = null;
            }


            // Example: PulseRate 0.5 with dt 0.2 fires on the third frame at 0.6 and resets to 0,
            // so the 0.1 overshoot is not carried over.
            if (PulseRate <= 0.0)
                this.PulseTimer = 0.0;
            else
            {
                this.PulseTimer += dt;
                if (PulseTimer >= PulseRate)
                {
                    PulseTimer = 0.0;
                    PerfTimer pt = new PerfTimer();
                    pt.Start();
                    this.Message("pulse");
                    pt.Stop();
                }
            }
            // Counts down by dt and sends timer once when it reaches zero or below, then stays at
            // 0 until settimer sets it again.
            if (Timer > 0.0)
            {
                Timer -= dt;
                if (Timer <= 0.0)
                {
                    Timer = 0.0;
                    this.Message("timer");
                }
            }
            // Iterates a copy so entries can be removed during the loop. Each expired entry is
            // removed before its message is sent, so an entry a handler adds with settimerex is
            // not visited until the next frame.
            foreach (TimerEntry entry in Timers.ToArray())
            {
                entry.Timer -= dt;
                if (entry.Timer <= 0.0)
                {
                    Timers.Remove(entry);
                    MessageStruct timerMSG = new MessageStruct("timer");
                    timerMSG.SenderID = Flex.From(entry.ID);
                    timerMSG.Params[0] = entry.Arg0;
                    timerMSG.Params[1] = entry.Arg1;
                    _Message(timerMSG, false);
                    continue;
                }
            }
        }
        public override string ToString()
        {
            return Name + " " + Symbols.Count.ToString() + " symbols";
        }

        /// <summary>
        /// Stored as integers in SourceType and SenderType for getsourcetype and getsendertype, and
        /// their names are matched against symbol types in GetSenderId.
        /// </summary>
        public enum MessageParamType
        {
            // do not change these values
            None = 0,
            System = 1,
            Unknown0 = 2,
            Thing = 3,
            Unknown1 = 4,
            Sector = 5,
            Surface = 6,
            Unknown2 = 7,
            Unknown3 = 8,
            Cog = 9
        };
    }

}
