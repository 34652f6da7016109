/*
 * Flattens a parser statement tree into a linear list of instructions plus a table of labels.
 * Compile pushes each statement on a stack while it emits code, and every Add helper tags its
 * instruction with the innermost statement and its position in the list. For if, while and for,
 * conditional and plain jumps are emitted with unset targets and patched to numeric indices once
 * the code they skip has been emitted. Call and goto keep label names, which are matched against
 * Labels elsewhere.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Valvilio
{
    public class Compiler
    {
        [DebuggerDisplay("Name = {}")]
        public class InstructionList : List<Compiler.Instruction>
        {
            /// <summary>
            /// Joins the instructions' text with wide spacing, for display in a debugger.
            /// </summary>
            public override string ToString()
            {
                string s = String.Empty;
                foreach (Compiler.Instruction i in this)
                {
                    s += i.ToString() + "       ";
                }
                return s;
            }
        }

        /// <summary>
        /// Index is the position of the instruction that follows the label. A label at the very end
        /// holds Instructions.Count, one past the last instruction.
        /// </summary>
        public class LabelEntry
        {
            public string Label;
            public int Index;

            public override string ToString()
            {
                return Label + " -> " + Index.ToString();
            }
        }

        /// <summary>
        /// Labels in declaration order. A duplicate name is added again rather than rejected.
        /// </summary>
        public List<LabelEntry> Labels = new List<LabelEntry>();
        public InstructionList Instructions = new InstructionList();

        /// <summary>
        /// All compilation happens here, with top-level statements emitted in order, so the lists
        /// are complete once construction returns.
        /// </summary>
        public Compiler(Parser.StatementList statements)
        {
            foreach (Parser.Statement s in statements)
            {
                Compile(s);
            }
        }

        /// <summary>
        /// The innermost statement is at the end. The Add helpers read it as their source
        /// statement, so they may only run inside Compile; with the stack empty, the lookup at
        /// Count - 1 throws.
        /// </summary>
        private List<Parser.Statement> StatementStack = new List<Parser.Statement>();

        private EvaluateExpressionInstruction AddExpression(Parser.Expression expression)
        {
            // Index is taken before the Add call, so an instruction's Index always equals its
            // position in Instructions.
            EvaluateExpressionInstruction i = new EvaluateExpressionInstruction(Instructions.Count, StatementStack[StatementStack.Count - 1], expression);
            Instructions.Add(i);
            return i;
        }

        private JumpInstruction AddJump()
        {
            JumpInstruction i = new JumpInstruction(Instructions.Count, StatementStack[StatementStack.Count - 1]);
            Instructions.Add(i);
            return i;
        }

        private JumpZeroInstruction AddJumpZero()
        {
            JumpZeroInstruction i = new JumpZeroInstruction(Instructions.Count, StatementStack[StatementStack.Count - 1]);
            Instructions.Add(i);
            return i;
        }

        private JumpNonZeroInstruction AddJumpNonZero()
        {
            JumpNonZeroInstruction i = new JumpNonZeroInstruction(Instructions.Count, StatementStack[StatementStack.Count - 1]);
            Instructions.Add(i);
            return i;
        }

        public ReturnInstruction AddReturn()
        {
            ReturnInstruction i = new ReturnInstruction(Instructions.Count, StatementStack[StatementStack.Count - 1]);
            Instructions.Add(i);
            return i;
        }

        public CallInstruction AddCall(string label)
        {
            CallInstruction i = new CallInstruction(Instructions.Count, StatementStack[StatementStack.Count - 1], label);
            Instructions.Add(i);
            return i;
        }

        public GotoInstruction AddGoto(string label)
        {
            GotoInstruction i = new GotoInstruction(Instructions.Count, StatementStack[StatementStack.Count - 1], label);
            Instructions.Add(i);
            return i;
        }

        /// <summary>
        /// Push and pop bracket _Compile so nested statements tag their own instructions, and the
        /// parent is the source again afterwards.
        /// </summary>
        private void Compile(Parser.Statement statement)
        {
            StatementStack.Add(statement);
            _Compile(statement);
            StatementStack.RemoveAt(StatementStack.Count - 1);
        }

        private void _Compile(Parser.Statement statement)
        {
            // A label emits no instruction; it only records the index of whatever is emitted next.
            if (statement is Parser.LabelStatement)
            {
                Parser.LabelStatement labelstatement = statement as Parser.LabelStatement;
                LabelEntry labelentry = new LabelEntry();
                labelentry.Label = labelstatement.Name;
                labelentry.Index = Instructions.Count;
                Labels.Add(labelentry);
                return;
            }

            if (statement is Parser.ExpressionStatement)
            {
                AddExpression((statement as Parser.ExpressionStatement).Expression);
                return;
            }

            if (statement is Parser.IfStatement)
            {
                Parser.IfStatement ifstatement = statement as Parser.IfStatement;
                AddExpression(ifstatement.CondExpression);
                // If with no else: JZ skips the true branch. With the condition at 0, JZ at 1 and
                // the body at 2 to 4, the JZ target becomes 5.
                if (ifstatement.TrueStatement != null && ifstatement.FalseStatement == null)
                {
                    //               [...cond...]
                    JumpZeroInstruction jzi = AddJumpZero();
                    //               [...true...]
                    Compile(ifstatement.TrueStatement);
                    jzi.TargetIndex = Instructions.Count;
                    return;
                }
                // Else with no true branch: JNZ skips the false branch when the condition is
                // nonzero.
                if (ifstatement.TrueStatement == null && ifstatement.FalseStatement != null)
                {
                    //               [...cond...]
                    JumpNonZeroInstruction jnzi = AddJumpNonZero();
                    //               [..false...]
                    Compile(ifstatement.FalseStatement);
                    jnzi.TargetIndex = Instructions.Count;
                    return;
                }
                // Both branches: JZ lands on the start of the else code, and a JMP after the true
                // code skips it. With condition 0, JZ 1, true code 2 to 3, JMP 4 and else code 5
                // to 6, JZ targets 5 and JMP targets 7.
                if (ifstatement.TrueStatement != null && ifstatement.FalseStatement != null)
                {
                    //               [...cond...]
                    JumpZeroInstruction jzi = AddJumpZero();
                    //               [...true...]
                    Compile(ifstatement.TrueStatement);
                    JumpInstruction ji = AddJump();
                    jzi.TargetIndex = Instructions.Count;
                    Compile(ifstatement.FalseStatement);
                    ji.TargetIndex = Instructions.Count;
                }
                // With both branches null, only the condition is evaluated.
                return;
            }

            if (statement is Parser.WhileStatement)
            {
                // loopindex: [..expression...]
                // ...............( cond == 0) jump quitindex        else next
                // ....statement...
                // ...............( jump loopindex                    )
                //
                // quitindex: [.......]
                Parser.WhileStatement whilestatement = statement as Parser.WhileStatement;
                EvaluateExpressionInstruction expinstruction = AddExpression(whilestatement.Expression);
                JumpZeroInstruction jzinstruction = AddJumpZero();
                if (whilestatement.Statement != null)
                {
                    Compile(whilestatement.Statement);
                }
                JumpInstruction jinstruction = AddJump();
                // The back jump targets the condition itself, so the condition is re-evaluated on
                // each pass. JZ is patched last, to the first index after the loop.
                jinstruction.TargetIndex = expinstruction.Index;
                jzinstruction.TargetIndex = Instructions.Count;
                return;
            }

            if (statement is Parser.ForStatement)
            {
                // [...init...]
                // loopindex: [...exp...]
                // ................( cond == 0) jump quitindex        else next
                // ......body...
                // [...iterexpr...]
                // ................( jump loopindex                    )
                // quitindex:
                Parser.ForStatement forstatement = statement as Parser.ForStatement;
                if (forstatement.InitExpression != null)
                {
                    AddExpression(forstatement.InitExpression);
                }
                // Taken after the init code, so each iteration returns to the condition rather
                // than re-running init.
                int loopindex = Instructions.Count;
                JumpZeroInstruction jzinstruction = null;
                // With no condition there is no JZ, and the loop can be left only through return,
                // stop or goto.
                if (forstatement.CondExpression != null)
                {
                    AddExpression(forstatement.CondExpression);
                    jzinstruction = AddJumpZero();
                }
                if (forstatement.Statement != null)
                {
                    Compile(forstatement.Statement);
                }
                if (forstatement.IterExpression != null)
                {
                    AddExpression(forstatement.IterExpression);
                }
                {
                    JumpInstruction i = AddJump();
                    i.TargetIndex = loopindex;
                }
                if (jzinstruction != null)
                {
                    jzinstruction.TargetIndex = Instructions.Count;
                }
                return;
            }

            if (statement is Parser.CompoundStatement)
            {
                foreach (Parser.Statement w in (statement as Parser.CompoundStatement).Statements)
                {
                    Compile(w);
                }
                return;
            }

            // Return and stop both compile to the same RET instruction.
            if (statement is Parser.ReturnStatement)
            {
                AddReturn();
                return;
            }

            if (statement is Parser.StopStatement)
            {
                AddReturn();
                return;
            }

            if (statement is Parser.CallStatement)
            {
                Parser.CallStatement callstatement = statement as Parser.CallStatement;
                AddCall(callstatement.Label);
                return;
            }

            if (statement is Parser.GotoStatement)
            {
                Parser.GotoStatement gotostatement = statement as Parser.GotoStatement;
                AddGoto(gotostatement.Label);
                return;
            }

            // Unknown statement types are logged and produce no instruction, so later indices
            // shift back by nothing.
            Log.Warning("Unhandled statement type " + statement.GetType().ToString());
        }

        /// <summary>
        /// Base for every instruction. Index is fixed at creation, and SourceStatement is the
        /// statement being compiled when it was emitted.
        /// </summary>
        public class Instruction
        {
            public readonly int Index;
            public readonly Parser.Statement SourceStatement;
            public Instruction(int _Index, Parser.Statement _SourceStatement)
            {
                this.Index = _Index;
                this.SourceStatement = _SourceStatement;
            }
        }

        public class EvaluateExpressionInstruction : Instruction
        {
            public readonly Parser.Expression Expression;

            public EvaluateExpressionInstruction(int _Index, Parser.Statement _SourceStatement, Parser.Expression _Expression)
                : base(_Index, _SourceStatement)
            {
                this.Expression = _Expression;
            }
            public override string ToString()
            {
                return Index.ToString() + ": EXP " + Expression.ToString();
            }
        }

        public class JumpInstruction : Instruction
        {
            /// <summary>
            /// Stays int.MinValue until _Compile patches it once the jump target is known.
            /// </summary>
            public int TargetIndex = int.MinValue;
            public JumpInstruction(int _Index, Parser.Statement _SourceStatement)
                : base(_Index, _SourceStatement)
            {
            }
            public override string ToString()
            {
                return Index.ToString() + ": JMP " + TargetIndex.ToString();
            }
        }

        public class JumpZeroInstruction : Instruction
        {
            /// <summary>
            /// Patched to the first index after the skipped code; taken when the evaluated
            /// condition is zero.
            /// </summary>
            public int TargetIndex = int.MinValue;
            public JumpZeroInstruction(int _Index, Parser.Statement _SourceStatement)
                : base(_Index, _SourceStatement)
            {
            }
            public override string ToString()
            {
                return Index.ToString() + ": JZ " + TargetIndex.ToString();
            }
        }

        public class JumpNonZeroInstruction : Instruction
        {
            /// <summary>
            /// Patched like JZ but taken when the condition is nonzero, for if statements that have
            /// only an else branch.
            /// </summary>
            public int TargetIndex = int.MinValue;
            public JumpNonZeroInstruction(int _Index, Parser.Statement _SourceStatement)
                : base(_Index, _SourceStatement)
            {
            }
            public override string ToString()
            {
                return Index.ToString() + ": JNZ " + TargetIndex.ToString();
            }
        }

        public class ReturnInstruction : Instruction
        {
            public ReturnInstruction(int _Index, Parser.Statement _SourceStatement)
                : base(_Index, _SourceStatement)
            {
            }
            public override string ToString()
            {
                return Index.ToString() + ": RET";
            }
        }

        public class CallInstruction : Instruction
        {
            /// <summary>
            /// The label is kept by name. This class does not check that a matching LabelEntry
            /// exists.
            /// </summary>
            public string Label;
            public CallInstruction(int _Index, Parser.Statement _SourceStatement, string _Label)
                : base(_Index, _SourceStatement)
            {
                Label = _Label;
            }
            public override string ToString()
            {
                return Index.ToString() + ": CALL " + Label;
            }
        }

        public class GotoInstruction : Instruction
        {
            public string Label;
            public GotoInstruction(int _Index, Parser.Statement _SourceStatement, string _Label)
                : base(_Index, _SourceStatement)
            {
                Label = _Label;
            }
            public override string ToString()
            {
                return Index.ToString() + ": GOTO " + Label;
            }
        }

    }
}
