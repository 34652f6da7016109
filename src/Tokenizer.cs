/*
 * Reads tokens separated by spaces, tabs, commas or '=' and whole lines from a text stream, skips
 * '#' comments and '//' comments that sit outside double quotes, and converts tokens to numbers,
 * vectors, orientations, boxes, hex values and flags. TurdBlaster uses a Tokenizer to read script
 * lines up to an 'end' line and joins them into one string with comments removed. VirtualMachine
 * runs a compiled instruction list for one COG, with a call stack of messages, a single result
 * register and a label table for calls and gotos. Every read goes through one shared StreamReader,
 * so each call moves the same position and the order of calls decides what each read sees.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Globalization;

namespace Valvilio
{
    /// <summary>
    /// Owns the StreamReader built around the given stream; disposing the Tokenizer disposes that
    /// reader, and by default that also closes the stream.
    /// </summary>
    public class Tokenizer : IDisposable
    {
        public Tokenizer(Stream s)
        {
            sr = new StreamReader(s);
        }

        /// <summary>
        /// Returns true at the first character the char overload calls garbage, so an empty string
        /// returns false.
        /// </summary>
        public static bool IsGarbage(string s)
        {
            foreach (char c in s)
                if (IsGarbage(c))
                    return true;

            return false;
        }

        /// <summary>
        /// A character is garbage only when it is not a letter or digit, punctuation, separator,
        /// whitespace or symbol; for example '\0' gives true, while '\n' gives false because it is
        /// whitespace.
        /// </summary>
        public static bool IsGarbage(char c)
        {
            if (char.IsLetterOrDigit(c))
                return false;

            if (char.IsPunctuation(c))
                return false;

            if (char.IsSeparator(c))
                return false;

            if (char.IsWhiteSpace(c))
                return false;

            if (char.IsSymbol(c))
                return false;

            return true;
        }

        public bool EndOfStream
        {
            get
            {
                return sr.EndOfStream;
            }
        }

        /// <summary>
        /// StreamReader fills its buffer in blocks, so this base stream position usually runs ahead
        /// of the characters actually consumed and is only approximate.
        /// </summary>
        public int RoughStreamPosition
        {
            get
            {
                return (int)sr.BaseStream.Position;
            }
        }

        public Vec2 ReadVec2()
        {
            // The order of the initializer sets the read order: x is read first, then y.
            return new Vec2() {  x = ReadDouble(), y = ReadDouble() };
        }

        public Vec3 ReadVec3()
        {
            // The three components are read in x, y, z order, and the vector goes through
            // JK.ImportVec before it is returned.
            return JK.ImportVec(new Vec3()
            {
                x = ReadDouble(),
                y = ReadDouble(),
                z = ReadDouble(),
            });
        }

        public Orient ReadPYR()
        {
            bool BOGUS;
            return ReadPYR(out BOGUS);
        }

        /// <summary>
        /// Only the roll read reports how it ended, so the flag says whether the line or a comment
        /// came right after the third value; the flags from pitch and yaw are discarded.
        /// </summary>
        public Orient ReadPYR(out bool terminatedDueToNewlineOrComment)
        {
            return new Orient()
            {
                pitch = ReadDouble(),
                yaw = ReadDouble(),
                roll = ReadDouble(out terminatedDueToNewlineOrComment),
            };
        }

        public Box3 ReadBox3()
        {
            // Reads six doubles, min corner first and then max corner, and passes them to Box3 in
            // that order.
            Vec3 min = ReadVec3();
            Vec3 max = ReadVec3();
            return new Box3(min, max);
        }

        public double ReadDouble(out bool terminatedDueToNewlineOrComment)
        {
            string str = ReadToken(out terminatedDueToNewlineOrComment);
            // A trailing 'f' or 'F' is cut off and the rest parsed at once, so '1.5f' yields 1.5
            // and skips the checks below.
            if (str.EndsWith("f", StringComparison.InvariantCultureIgnoreCase))
            {
                return double.Parse(str.Substring(0, str.Length - 1), CultureInfo.InvariantCulture);
            }
            // A token whose first and third characters are dots loses its first character; for
            // example '.0.25' becomes '0.25'.
            if ((str.Length >= 3) && (str[0] == '.') && ((str[2] == '.')))
            {
                str = str.Substring(1);
            }
            // Matches '∞' alone or any two-character token ending in '∞', such as '-∞'; both
            // return 0 with a warning and are not parsed.
            if (((str.Length == 1) && (str[0] == '∞')) || ((str.Length == 2) && (str[1] == '∞')))
            {
                Log.Warning("tried to parse infinity;  replacing with 0");
                return 0.0;
            }
            // The invariant culture makes '.' the decimal point whatever the machine locale; an
            // empty token, returned at end of stream, makes this throw.
            return double.Parse(str, CultureInfo.InvariantCulture);
        }

        public double ReadDouble()
        {
            bool BOGUS;
            return ReadDouble(out BOGUS);
        }

        /// <summary>
        /// Parses with the current culture and throws on a token that is not an integer, while the
        /// overload without parameters falls back instead.
        /// </summary>
        public int ReadInt(out bool terminatedDueToNewlineOrComment)
        {
            return int.Parse(ReadToken(out terminatedDueToNewlineOrComment));
        }

        /// <summary>
        /// Tries an integer first, then a double cut toward zero (so '3.9' gives 3), and if neither
        /// parses it logs an error and returns 0 instead of throwing.
        /// </summary>
        public int ReadInt()
        {
            string str = ReadToken();

            int i;
            if (int.TryParse(str, out i))
                return i;

            double d;
            if (double.TryParse(str, out d))
                return (int)d;

            Log.Error("Tokenizer failed to read expected int;  token value is \"" + str + "\"");
            return 0;
        }

        public uint ReadHex()
        {
            bool BOGUS;
            return ReadHex(out BOGUS);
        }

        public uint ReadHex(out bool terminatedDueToNewlineOrComment)
        {
            // NumberStyles.HexNumber does not accept a '0x' prefix, so '1F' gives 31 but '0x1F'
            // throws.
            return uint.Parse(ReadToken(out terminatedDueToNewlineOrComment), NumberStyles.HexNumber);
        }

        public uint ReadFlags()
        {
            bool BOGUS;
            return ReadFlags(out BOGUS);
        }

        public uint ReadFlags(out bool terminatedDueToNewlineOrComment)
        {
            return JK.ParseFlags(ReadToken(out terminatedDueToNewlineOrComment));
        }

        /// <summary>
        /// Each token read counts as one, including a token cut short by a comment; zero or a
        /// negative count reads nothing.
        /// </summary>
        public void EatToken(int tokensToEat = 1)
        {
            for (int i = 0; i < tokensToEat; i++)
                ReadToken();
        }

        public string ReadToken()
        {
            bool BOGUS;
            return ReadToken(out BOGUS);
        }

        /// <summary>
        /// Builds one token one character at a time. Carriage returns are dropped, and a double
        /// quote toggles quote mode but stays in the token. The outer loop runs again while nothing
        /// has been collected, so runs of delimiters and blank lines produce no empty tokens.
        /// </summary>
        public string ReadToken(out bool terminatedDueToNewlineOrComment)
        {
            StringBuilder sb = new StringBuilder();
            bool insideQuotes = false;

            // this has the side-effect of skipping tokens that consist solely of a separator
            // which fortunately aren't used in the JK file format (but sometimes can be forgotten...)
            do
            {
                // Reset on every pass, so a newline skipped while looking for a non-empty token
                // does not leak into the flag; only the pass that produced the token counts.
                terminatedDueToNewlineOrComment = false;

                while (!sr.EndOfStream)
                {
                    char c = (char)sr.Read();

                    if (c == '\r')
                        continue;

                    if (c == '"')
                        insideQuotes = !insideQuotes;

                    if (c == '\n')
                    {
                        terminatedDueToNewlineOrComment = true;
                        break;
                    }

                    // These delimiters are tested without looking at the quote state, so they also
                    // end a token inside quotes.
                    if (c == ' ' || c == '\t' || c == ',' || c == '=')
                        break;

                    // A '#' outside quotes starts a comment; ReadLine then consumes up to the next
                    // newline with both flags set, so it stops there even if the comment text is
                    // empty.
                    if (!insideQuotes && c == '#')
                    {
                        terminatedDueToNewlineOrComment = true;
                        ReadLine(ignoreAdditionalCommentMarkers: true, allowBlank: true);
                        break;
                    }

                    // Only a slash that comes right after a lone slash starts a comment, so 'a//b'
                    // stays one token, while '//' right after a delimiter begins a comment.
                    if (!insideQuotes && c == '/' && sb.Length == 1 && sb[0] == '/')
                    {
                        // this will eat our prior slash
                        sb = new StringBuilder();

                        terminatedDueToNewlineOrComment = true;
                        ReadLine(ignoreAdditionalCommentMarkers: true, allowBlank: true);
                        break;
                    }

                    sb.Append(c);
                }
            }
            while ((sb.Length == 0) && (!sr.EndOfStream));

            // Empty only when the stream ended before any token character was found.
            return sb.ToString();
        }

        /// <summary>
        /// ReadLine skips blank lines, so eating one line can use up several physical lines.
        /// </summary>
        public void EatLine(int linesToEat = 1)
        {
            for (int i = 0; i < linesToEat; i++)
                ReadLine();
        }

        public string ReadLine()
        {
            return ReadLine(false, false);
        }

        /// <summary>
        /// Collects characters up to a newline and drops carriage returns. If nothing was collected
        /// by the newline, it returns empty when allowBlank is set, and otherwise goes on reading,
        /// so blank and comment-only lines are skipped. At end of stream it returns whatever it
        /// has, which may be empty.
        /// </summary>
        public string ReadLine(bool ignoreAdditionalCommentMarkers, bool allowBlank)
        {
            string str = string.Empty;

            bool insideQuotes = false;

            // this has the side-effect of skipping blank lines
            do
            {
                // Once set, comment mode drops characters until the newline, but a line that
                // already holds text is still returned at that newline.
                bool comment = false;

                while (!sr.EndOfStream)
                {
                    char c = (char)sr.Read();

                    if (c == '\r')
                        continue;

                    if (c == '"')
                        insideQuotes = !insideQuotes;

                    if (c == '\n')
                    {
                        if (string.IsNullOrEmpty(str))
                        {
                            if (allowBlank)
                                return str;
                            // Clearing the flag here lets a line holding only '#' be skipped
                            // without hiding the line after it.
                            comment = false;
                        }
                        else
                            return str;
                    }
                    else if (comment == false)
                    {
                        // With ignoreAdditionalCommentMarkers set, '#' is kept as text; ReadToken
                        // uses this mode when it swallows the rest of a comment line.
                        if (ignoreAdditionalCommentMarkers == false)
                        {
                            if (!insideQuotes && c == '#')
                                comment = true;
                            else
                                str += c;
                        }
                        else
                            str += c;
                    }
                }
            }
            while (!sr.EndOfStream && string.IsNullOrEmpty(str));

            return str;
        }

        public char PeekChar()
        {
            // Peek returns -1 at end of stream, and the cast turns that into the char 0xFFFF.
            return (char)sr.Peek();
        }

        /// <summary>
        /// searches for the first line containing a given substring
        /// returns true and seeks to the beginning of that line if found; else;  seeks to the beginning of the stream and returns false
        /// use with caution!
        /// </summary>
        public bool SeekToLine(string partialContents)
        {
            // Allows a single rewind: if the end is reached first, the search starts again from
            // the beginning, and a second end returns false.
            bool retryOnceInCaseCircumvented = true;

            while (true)
            {
                if (sr.EndOfStream)
                {
                    if (retryOnceInCaseCircumvented)
                    {
                        // Buffered data must be thrown away before the base stream is moved, or
                        // the reader would keep returning characters from the old position.
                        sr.DiscardBufferedData();
                        sr.BaseStream.Position = 0;

                        retryOnceInCaseCircumvented = false;
                        continue;
                    }

                    return false;
                }

                // On a match the reader is left just past this line, so the next read starts on
                // the line after it.
                string line = ReadLine();

                // A case-insensitive substring test on the line as ReadLine returns it, so '#'
                // comments are already removed and blank lines never match.
                if (line.IndexOf(partialContents, StringComparison.InvariantCultureIgnoreCase) != -1)
                    break;
            }
            return true;
        }

        /// <summary>
        /// The one reader every method consumes; Dispose sets it to null.
        /// </summary>
        private StreamReader sr;


        #region IDisposable Members

        /// <summary>
        /// Passes false, so the finalizer does not touch the managed reader.
        /// </summary>
        ~Tokenizer()
        {
            // Finalizer calls Dispose(false)
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // The finalizer is no longer needed because the reader has already been released.
            GC.SuppressFinalize(this);
        }

        // The bulk of the clean-up code is implemented in Dispose(bool)
        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag makes any Dispose call after the first do nothing.
            if (!disposed)
            {
                // If disposing equals true, dispose all managed
                // and unmanaged resources.
                if (disposing)
                {
                    // Dispose managed resources.
                    if (sr != null)
                    {
                        sr.Dispose();
                        sr = null;
                    }
                }
                disposed = true;
            }
        }

        private bool disposed = false;

        #endregion
    }

    /// <summary>
    /// Turns the lines of a script into one string: each line is trimmed and cut at a '//' outside
    /// quotes, whitespace outside quotes becomes spaces, and lines are joined with a space until a
    /// line reads 'end' or 'end;'.
    /// </summary>
    public static class TurdBlaster
    {
        private static string _BlastAway(string Name, Tokenizer t)
        {
            StringBuilder sb = new StringBuilder();

            while (true)
            {
                // If the stream ends without an 'end' line, an error is logged but the text
                // gathered so far is still returned.
                if (t.EndOfStream)
                {
                    Log.Error("Error parsing cog code for " + Name + ", end of stream");
                    break;
                }

                // ReadLine has already removed '#' comments and skipped blank lines; here only
                // spaces and tabs are trimmed.
                string line = t.ReadLine().Trim(new char[] { ' ', '\t' });

                if (!string.IsNullOrEmpty(line))
                {
                    // strip end-of-line comments
                    bool inQuotes = false;
                    for (int i = 0; i < line.Length; ++i)
                    {
                        if (line[i] == '\"')
                            inQuotes = !inQuotes;

                        // A '//' outside double quotes cuts the line; for example 'x = 1; // note'
                        // becomes 'x = 1; '.
                        if (!inQuotes && (i < (line.Length - 1)) && (line.Substring(i, 2) == "//"))
                        {
                            line = line.Substring(0, i);
                            break;
                        }
                    }
                    // A line that ends with a quote still open gets a closing quote, so quote
                    // state never carries into the next line.
                    if (inQuotes)
                    {

                        line = line + "\"";
                        inQuotes = false;

                    }


                    line = line.Trim();

                    // Checked after comments are stripped and the line is trimmed, so 'end //
                    // done' also ends the block.
                    if (line.Equals("end", StringComparison.InvariantCultureIgnoreCase) || line.Equals("end;", StringComparison.InvariantCultureIgnoreCase))
                        break;

                    if (!string.IsNullOrEmpty(line))
                    {
                        inQuotes = false;
                        bool inApostrophes = false;

                        bool onSpacesAllowed = false;

                        foreach (char c in line)
                        {
                            // Outside double quotes each whitespace character becomes one space,
                            // so a tab turns into ' '. Inside double quotes whitespace is copied
                            // as it is, unless an apostrophe span opened earlier on the line is
                            // still open.
                            if ((inQuotes && !inApostrophes) || !char.IsWhiteSpace(c))
                            {
                                onSpacesAllowed = true;

                                if (c == '\"')
                                    inQuotes = !inQuotes;

                                if (!inQuotes && c == '\'')
                                    inApostrophes = !inApostrophes;

                                sb.Append(c);
                            }
                            else
                            {
                                if (onSpacesAllowed)
                                    sb.Append(' ');
                            }
                        }

                        // This trailing space separates this line from the next in the output.
                        sb.Append(' ');
                    }
                }
            }

            return sb.ToString();
        }

        public static string BlastAway(string Name, Tokenizer t)
        {
            // After joining, each backslash followed by 'n' becomes a real newline, inside quoted
            // strings too.
            return _BlastAway(Name, t).Replace(@"\n", "\n");
        }
    }

    /// <summary>
    /// Runs compiled instructions for one COG, one per Step. A message or call pushes a CallEntry
    /// holding where to resume and jumps to the label's index; running off the end of the list or a
    /// return instruction pops it. Each expression result goes to Register, which the conditional
    /// jumps test.
    /// </summary>
    public class VirtualMachine
    {
        public readonly COG COG;

        public List<Compiler.LabelEntry> Labels;

        public Compiler.InstructionList Instructions;

        /// <summary>
        /// -1 means no instruction is current; Step treats any index out of range as the end of the
        /// running call.
        /// </summary>
        public int InstructionIndex = -1;

        public class CallEntry
        {
            public int ReturnInstructionIndex;
            public COG.MessageStruct Message;
        }

        public List<CallEntry> CallStack = new List<CallEntry>();

        /// <summary>
        /// Holds the value of the last evaluated expression, which the jump-if-zero and
        /// jump-if-nonzero instructions test.
        /// </summary>
        public Flex Register = Flex.False;

        public VirtualMachine(COG cog, Compiler compiler)
        {
            this.COG = cog;
            this.Labels = compiler.Labels;
            this.Instructions = compiler.Instructions;
        }

        /// <summary>
        /// Checks every entry on the stack, not just the top one, ignoring case.
        /// </summary>
        public bool HasMessageOnCallStack(string name)
        {
            foreach (CallEntry ce in CallStack)
                if (ce.Message.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                    return true;

            return false;
        }

        public CallEntry CurrentCall
        {
            get
            {
                if (CallStack.Count == 0)
                    return null;

                return CallStack[CallStack.Count - 1];
            }
        }

        /// <summary>
        /// Finds the first label matching the message name, ignoring case, pushes a call that
        /// remembers the current index and jumps there, then returns true. An unknown name changes
        /// nothing and returns false. A message arriving while a call is active goes on top of it,
        /// with a warning except for one COG name.
        /// </summary>
        public bool Message(COG.MessageStruct msg)
        {
            foreach (Compiler.LabelEntry le in Labels)
            {
                if (le.Label.Equals(msg.Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (CurrentCall != null && COG.Name != "18_pipethrust.cog")
                        Log.Warning(COG.Name + " executing new message " + msg.Name + " on COG already running something " + CurrentCall.Message.Name);

                    CallEntry ce = new CallEntry();
                    ce.Message = msg;
                    // When the VM is idle this stores -1, so the later pop puts the VM out of
                    // range and idle again.
                    ce.ReturnInstructionIndex = InstructionIndex;
                    CallStack.Add(ce);

                    InstructionIndex = le.Index;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Shared by all VMs: a rolling window of recently run instructions that holds at most 101
        /// entries.
        /// </summary>
        static List<Compiler.Instruction> _RecentInstructions = new List<Compiler.Instruction>();

        public static Compiler.Instruction[] RecentInstructions
        {
            // Returns a copy, so callers cannot change the window.
            get { return _RecentInstructions.ToArray(); }
        }

        /// <summary>
        /// Runs one instruction. blockingCall is set when a wait or sleep syscall reports it is
        /// still pending; the index is then moved back, so the next Step evaluates the same
        /// instruction again.
        /// </summary>
        public void Step(out bool blockingCall)
        {
            blockingCall = false;

            // An index out of range works as an implicit return: the top call is popped and
            // execution resumes at its saved index. With an empty stack, nothing happens.
            if (InstructionIndex < 0 || InstructionIndex >= Instructions.Count)
            {
                // we have reached the end of the script without a 'elapse' or a 'return'

                CallEntry ce = CurrentCall;
                if (ce != null)
                {
                    CallStack.RemoveAt(CallStack.Count - 1);
                    InstructionIndex = ce.ReturnInstructionIndex;
                }
            }
            else
            {
                Compiler.Instruction instr = Instructions[InstructionIndex];
                // Advanced before the instruction runs, so jumps overwrite it and calls save the
                // following instruction as their return point.
                InstructionIndex++;

                WorldRenderer.TotalInstructions++;

                // Removes from the front, so the window keeps the newest entries; once full, each
                // step drops one and adds one.
                while (_RecentInstructions.Count > 100)
                    _RecentInstructions.RemoveAt(0);

                _RecentInstructions.Add(instr);

                if (instr is Compiler.EvaluateExpressionInstruction)
                {
                    Compiler.EvaluateExpressionInstruction eei = instr as Compiler.EvaluateExpressionInstruction;
                    Register = eei.Expression.Evaluate();

                    // check for special calls that cause the VM to throw up and wait
                    {
                        Parser.SyscallExpression sce = eei.Expression as Parser.SyscallExpression;
                        if (sce != null)
                        {
                            Parser.IdentifierExpression ie = sce.Subject as Parser.IdentifierExpression;
                            if (ie != null)
                            {
                                if (ie.Identifier.Equals("waitforstop", StringComparison.InvariantCultureIgnoreCase) ||
                                    ie.Identifier.Equals("waitforsound", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // A true result means the wait is still pending; moving the
                                    // index back makes the next Step run this syscall again.
                                    if (Register.AsBool)
                                    {
                                        // return true if the waitfor condition is still pending (not deterministic!)
                                        InstructionIndex--;
                                        blockingCall = true;
                                    }
                                }
                                else if (ie.Identifier.Equals("sleep", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    if (Register.AsBool)
                                    {
                                        InstructionIndex--;
                                        blockingCall = true;
                                    }
                                }
                            }
                        }
                    }
                }
                else if (instr is Compiler.JumpInstruction)
                {
                    Compiler.JumpInstruction ji = instr as Compiler.JumpInstruction;
                    InstructionIndex = ji.TargetIndex;
                }
                else if (instr is Compiler.JumpZeroInstruction)
                {
                    Compiler.JumpZeroInstruction jzi = instr as Compiler.JumpZeroInstruction;
                    if (Register.AsBool == false)
                        InstructionIndex = jzi.TargetIndex;
                }
                else if (instr is Compiler.JumpNonZeroInstruction)
                {
                    Compiler.JumpNonZeroInstruction jnzi = instr as Compiler.JumpNonZeroInstruction;
                    if (Register.AsBool == true)
                        InstructionIndex = jnzi.TargetIndex;
                }
                else if (instr is Compiler.CallInstruction)
                {
                    Compiler.CallInstruction ci = instr as Compiler.CallInstruction;

                    // A call is refused once six entries are on the stack; the instruction is
                    // skipped and execution carries on after it.
                    if (CallStack.Count >= 6)
                        Log.Warning("Skipping CALL instruction; callstack has " + CallStack.Count + " entries");
                    else
                    {
                        // If no label matches, nothing is pushed and execution continues with the
                        // next instruction.
                        foreach (Compiler.LabelEntry le in Labels)
                        {
                            if (le.Label.Equals(ci.Label, StringComparison.InvariantCultureIgnoreCase))
                            {
                                CallEntry ce = new CallEntry();
                                // Cloning and then renaming gives the callee the caller's
                                // parameters under the label's name, so HasMessageOnCallStack
                                // finds the label.
                                ce.Message = CurrentCall.Message.Clone(); // parameters are carried through;  vital
                                ce.Message.Name = ci.Label; // but we need to update the name



                                ce.ReturnInstructionIndex = InstructionIndex;
                                CallStack.Add(ce);

                                InstructionIndex = le.Index;
                                break;
                            }
                        }
                    }
                }
                else if (instr is Compiler.GotoInstruction)
                {
                    Compiler.GotoInstruction gti = instr as Compiler.GotoInstruction;

                    // A goto jumps without touching the call stack; an unknown label falls through
                    // to the next instruction.
                    foreach (Compiler.LabelEntry le in Labels)
                    {
                        if (le.Label.Equals(gti.Label, StringComparison.InvariantCultureIgnoreCase))
                        {
                            InstructionIndex = le.Index;
                            break;
                        }
                    }
                }
                else if (instr is Compiler.ReturnInstruction)
                {
                    // Pops the top call and resumes at the index saved when it was pushed.
                    CallEntry ce = CurrentCall;
                    CallStack.RemoveAt(CallStack.Count - 1);
                    InstructionIndex = ce.ReturnInstructionIndex;
                }
            }
        }
    }
}
