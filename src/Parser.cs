using System;
using System.Collections.Generic;

namespace Valvilio
{
	/// <summary>
	/// Turns the Lexer's tokens of a COG code section into statement trees for the Compiler, one
	/// top-level statement per FormStatement call. Expressions evaluate against the COG's symbols
	/// and syscalls.
	/// </summary>
	public class Parser
	{
		#region Statements

		public class StatementList : List<Statement>
		{
			public override string ToString()
			{
				string total = string.Empty;
				foreach (Statement s in this)
					total += s.ToString() + " ";
				return total;
			}
		}

		public abstract class Statement
		{
		}

		/// <summary>
		/// "name:". Message handlers are labels; they compile to no instruction.
		/// </summary>
		public class LabelStatement : Statement
		{
			public string Name;
			public override string ToString() { return Name + ":"; }
		}

		public class ExpressionStatement : Statement
		{
			public Expression Expression;
			public override string ToString() { return Expression + ";"; }
		}

		/// <summary>
		/// An empty branch is null.
		/// </summary>
		public class IfStatement : Statement
		{
			public Expression CondExpression;
			public Statement TrueStatement;
			public Statement FalseStatement;
			public override string ToString() { return "if (" + CondExpression + ") ..."; }
		}

		public class WhileStatement : Statement
		{
			public Expression Expression;
			public Statement Statement;
			public override string ToString() { return "while (" + Expression + ") ..."; }
		}

		/// <summary>
		/// Each expression may be null; a null CondExpression loops for ever.
		/// </summary>
		public class ForStatement : Statement
		{
			public Expression InitExpression;
			public Expression CondExpression;
			public Expression IterExpression;
			public Statement Statement;
			public override string ToString() { return "for (" + InitExpression + "; " + CondExpression + "; " + IterExpression + ") ..."; }
		}

		/// <summary>
		/// "{ ... }". Empty statements are left out, so Statements holds no null.
		/// </summary>
		public class CompoundStatement : Statement
		{
			public StatementList Statements = new StatementList();
			public override string ToString() { return "{ " + Statements + "}"; }
		}

		public class ReturnStatement : Statement
		{
			public override string ToString() { return "return;"; }
		}

		public class StopStatement : Statement
		{
			public override string ToString() { return "stop;"; }
		}

		public class CallStatement : Statement
		{
			public string Label;
			public override string ToString() { return "call " + Label + ";"; }
		}

		public class GotoStatement : Statement
		{
			public string Label;
			public override string ToString() { return "goto " + Label + ";"; }
		}

		#endregion

		#region Expressions

		/// <summary>
		/// Evaluate never returns null: the VM reads the result's AsBool for jumps and waits.
		/// </summary>
		public abstract class Expression
		{
			public abstract Flex Evaluate();
		}

		/// <summary>
		/// A number, string or vector literal, typed by Lexer.Token.Flex. Each evaluation gives a
		/// copy, so a symbol assigned from it never shares the literal.
		/// </summary>
		public class LiteralExpression : Expression
		{
			public Flex Value;
			public Lexer.TokenType Type;
			public override Flex Evaluate() { return Value.Clone(); }
			public override string ToString()
			{
				if (Type == Lexer.TokenType.String)
					return "\"" + Value.Text + "\"";
				if (Type == Lexer.TokenType.Vector)
					return "'" + Value.Text + "'";
				return Value.Text;
			}
		}

		/// <summary>
		/// A bare name: the COG symbol of that name, created as a local 0 when unknown.
		/// </summary>
		public class IdentifierExpression : Expression
		{
			public COG Cog;
			public string Identifier;
			public override Flex Evaluate()
			{
				COG.Symbol symbol = Cog.GetOrCreateIdentifierSymbol(Identifier);
				if ((object)symbol.Value == null)
					symbol.Value = Flex.From(0);
				return symbol.Value;
			}
			public override string ToString() { return Identifier; }
		}

		/// <summary>
		/// "name[index]": the symbol declared index places after name (COG.RetrieveSubscriptValue).
		/// </summary>
		public class SubscriptExpression : Expression
		{
			public COG Cog;
			public string Identifier;
			public Expression Index;
			public override Flex Evaluate()
			{
				Flex value = Cog.RetrieveSubscriptValue(Identifier, Index.Evaluate());
				return (object)value == null ? Flex.From(0) : value;
			}
			public override string ToString() { return Identifier + "[" + Index + "]"; }
		}

		/// <summary>
		/// "( expr )", and the argument list of a syscall, whose Expression is then a left-associative
		/// chain of "," BinaryExpressions (null for no arguments).
		/// </summary>
		public class ParenthesisWrapperExpression : Expression
		{
			public Expression Expression;
			public override Flex Evaluate() { return Expression == null ? Flex.From(0) : Expression.Evaluate(); }
			public override string ToString() { return "(" + Expression + ")"; }
		}

		/// <summary>
		/// "-x", "!x", "~x" (a unary "+" is dropped by the parser).
		/// </summary>
		public class UnaryExpression : Expression
		{
			public string Operator;
			public Expression Operand;
			public override Flex Evaluate()
			{
				Flex v = Operand.Evaluate();
				switch (Operator)
				{
					case "-": return -v;
					case "!": return Flex.From(!v);
					default: return ~v;
				}
			}
			public override string ToString() { return Operator + Operand; }
		}

		/// <summary>
		/// A binary operator, assignment ("=", Left an IdentifierExpression or SubscriptExpression)
		/// and the comma (evaluates both, gives the right) included. "&amp;&amp;" and "||" short-circuit.
		/// </summary>
		public class BinaryExpression : Expression
		{
			public COG Cog;
			public string Operator;
			public Expression Left;
			public Expression Right;
			public override Flex Evaluate()
			{
				if (Operator == "=")
				{
					Flex value = Right.Evaluate();
					SubscriptExpression subscript = Left as SubscriptExpression;
					if (subscript != null)
						return Cog.AssignSubscriptValue(subscript.Identifier, subscript.Index.Evaluate(), value);
					Cog.GetOrCreateIdentifierSymbol((Left as IdentifierExpression).Identifier).Value = value;
					return value;
				}
				if (Operator == "&&")
					return Flex.From(Left.Evaluate().AsBool && Right.Evaluate().AsBool);
				if (Operator == "||")
					return Flex.From(Left.Evaluate().AsBool || Right.Evaluate().AsBool);

				Flex a = Left.Evaluate();
				Flex b = Right.Evaluate();
				switch (Operator)
				{
					case ",": return b;
					case "+": return a + b;
					case "-": return a - b;
					case "*": return a * b;
					case "/": return a / b;
					case "%": return a % b;
					case "|": return a | b;
					case "&": return a & b;
					case "^": return a ^ b;
					case "==": return Flex.From(a == b);
					case "!=": return Flex.From(a != b);
					case "<": return Flex.From(a < b);
					case ">": return Flex.From(a > b);
					case "<=": return Flex.From(a <= b);
					default: return Flex.From(a >= b); // ">=" and the Lexer's "=>"
				}
			}
			public override string ToString()
			{
				if (Operator == ",")
					return Left + ", " + Right;
				return Left + " " + Operator + " " + Right;
			}
		}

		/// <summary>
		/// "Name(args)". The COG gets the arguments flattened and evaluated left to right, and the
		/// Arguments tree itself (SendMessage reads the message name from it). A null result, such as
		/// SendMessageEx to a cog without that label, becomes -1.
		/// </summary>
		public class SyscallExpression : Expression
		{
			public COG Cog;
			public Expression Subject;
			public ParenthesisWrapperExpression Arguments;
			public override Flex Evaluate()
			{
				List<Flex> args = new List<Flex>();
				Flatten(Arguments.Expression, args);
				Flex result = Cog.ExecuteSysCall((Subject as IdentifierExpression).Identifier, args.ToArray(), Arguments);
				return (object)result == null ? Flex.From(-1) : result;
			}
			private static void Flatten(Expression e, List<Flex> args)
			{
				if (e == null)
					return;
				BinaryExpression comma = e as BinaryExpression;
				if (comma != null && comma.Operator == ",")
				{
					Flatten(comma.Left, args);
					Flatten(comma.Right, args);
					return;
				}
				args.Add(e.Evaluate());
			}
			public override string ToString() { return Subject.ToString() + Arguments; }
		}

		#endregion

		private class ParseException : Exception
		{
			public ParseException(string message) : base(message) { }
		}

		private readonly COG Cog;
		private readonly Lexer Lexer;

		/// <summary>
		/// Exit labels of the loops being parsed, innermost last; "break" jumps to the last one.
		/// </summary>
		private readonly List<string> BreakLabels = new List<string>();
		private readonly List<bool> BreakUsed = new List<bool>();
		private int LabelCounter = 0;

		public Parser(COG cog, Lexer lexer)
		{
			Cog = cog;
			Lexer = lexer;
		}

		/// <summary>
		/// Returns the next top-level statement. Null with error false only at the end of the tokens;
		/// on a syntax error it logs, consumes at least one token and returns null with error true.
		/// </summary>
		public Statement FormStatement(out bool error)
		{
			error = false;
			while (Is(Lexer.TokenType.Control, ";"))
				Lexer.Cycle();
			if (Lexer.CurToken == null)
				return null;

			int start = Lexer.TokenIndex;
			try
			{
				BreakLabels.Clear();
				BreakUsed.Clear();
				Statement statement = ParseStatement();
				if (statement != null)
					return statement;
				// Only an empty statement can give null, and those were skipped above.
				throw new ParseException("empty statement");
			}
			catch (Exception ex)
			{
				error = true;
				Lexer.Token at = Lexer.CurToken;
				Log.Error("COG " + Cog.Name + ": syntax error at token " + Lexer.TokenIndex + " (" + (at == null ? "end of code" : at.Text) + "): " + ex.Message);
				// A token that cannot start a statement is skipped alone; otherwise parsing
				// resumes after the ';' or '}' that ends the failed statement.
				if (Lexer.TokenIndex <= start)
				{
					Lexer.Cycle();
					return null;
				}
				while (Lexer.CurToken != null && !Is(Lexer.TokenType.Control, ";") && !Is(Lexer.TokenType.Control, "}"))
					Lexer.Cycle();
				if (Lexer.CurToken != null)
					Lexer.Cycle();
				return null;
			}
		}

		#region Token access

		private bool Is(Lexer.TokenType type, string text)
		{
			Lexer.Token t = Lexer.CurToken;
			return t != null && t.Type == type && t.Text == text;
		}

		private bool IsKeyword(string text)
		{
			Lexer.Token t = Lexer.CurToken;
			return t != null && t.Type == Lexer.TokenType.Keyword && t.Text.Equals(text, StringComparison.InvariantCultureIgnoreCase);
		}

		private void Expect(Lexer.TokenType type, string text)
		{
			if (!Is(type, text))
				throw new ParseException("expected '" + text + "'");
			Lexer.Cycle();
		}

		private string ExpectIdentifier()
		{
			Lexer.Token t = Lexer.CurToken;
			if (t == null || t.Type != Lexer.TokenType.Identifier)
				throw new ParseException("expected a name");
			Lexer.Cycle();
			return t.Text;
		}

		private string NewLabel(string kind)
		{
			return "$" + kind + (++LabelCounter).ToString();
		}

		#endregion

		#region Statement parsing

		/// <summary>
		/// Parses one statement; returns null for an empty one (";").
		/// </summary>
		private Statement ParseStatement()
		{
			Lexer.Token t = Lexer.CurToken;
			if (t == null)
				throw new ParseException("unexpected end of code");

			if (Is(Lexer.TokenType.Control, ";"))
			{
				Lexer.Cycle();
				return null;
			}
			if (Is(Lexer.TokenType.Control, "{"))
			{
				Lexer.Cycle();
				CompoundStatement compound = new CompoundStatement();
				while (!Is(Lexer.TokenType.Control, "}"))
				{
					Statement s = ParseStatement();
					if (s != null)
						compound.Statements.Add(s);
				}
				Lexer.Cycle();
				return compound;
			}
			if (t.Type == Lexer.TokenType.Identifier && Lexer.NextToken != null &&
				Lexer.NextToken.Type == Lexer.TokenType.Control && Lexer.NextToken.Text == ":")
			{
				Lexer.Cycle();
				Lexer.Cycle();
				return new LabelStatement() { Name = t.Text };
			}
			if (Is(Lexer.TokenType.Control, "}"))
				throw new ParseException("'}' without '{'");
			if (t.Type == Lexer.TokenType.Keyword)
				return ParseKeywordStatement(t.Text.ToLowerInvariant());

			ExpressionStatement es = new ExpressionStatement() { Expression = ParseExpression() };
			Expect(Lexer.TokenType.Control, ";");
			return es;
		}

		private Statement ParseKeywordStatement(string keyword)
		{
			if (keyword == "else")
				throw new ParseException("'else' without 'if'");
			Lexer.Cycle();
			switch (keyword)
			{
				case "if":
					{
						IfStatement s = new IfStatement();
						s.CondExpression = ParseCondition();
						s.TrueStatement = ParseStatement();
						if (IsKeyword("else"))
						{
							Lexer.Cycle();
							s.FalseStatement = ParseStatement();
						}
						return s;
					}
				case "while":
					{
						WhileStatement s = new WhileStatement();
						s.Expression = ParseCondition();
						BeginLoop();
						s.Statement = ParseStatement();
						return EndLoop(s, null);
					}
				case "for":
					{
						ForStatement s = new ForStatement();
						Expect(Lexer.TokenType.ExpressionForming, "(");
						if (!Is(Lexer.TokenType.Control, ";"))
							s.InitExpression = ParseExpression();
						Expect(Lexer.TokenType.Control, ";");
						// The Lexer drops a ';' that follows another, so "for (a;;b)" arrives as
						// "for (a;b)": a part closed by ')' after a single ';' is the iteration.
						Expression part = null;
						if (!Is(Lexer.TokenType.Control, ";") && !Is(Lexer.TokenType.ExpressionForming, ")"))
							part = ParseExpression();
						if (Is(Lexer.TokenType.Control, ";"))
						{
							Lexer.Cycle();
							s.CondExpression = part;
							if (!Is(Lexer.TokenType.ExpressionForming, ")"))
								s.IterExpression = ParseExpression();
						}
						else
							s.IterExpression = part;
						Expect(Lexer.TokenType.ExpressionForming, ")");
						BeginLoop();
						s.Statement = ParseStatement();
						return EndLoop(s, null);
					}
				case "do":
					{
						// No node or instruction for do/while: "do S while (C);" becomes
						// "{ $do: S if (C) goto $do; }", with the break label after it.
						string top = NewLabel("do");
						BeginLoop();
						Statement body = ParseStatement();
						if (!IsKeyword("while"))
							throw new ParseException("expected 'while' after a do body");
						Lexer.Cycle();
						IfStatement repeat = new IfStatement() { CondExpression = ParseCondition(), TrueStatement = new GotoStatement() { Label = top } };
						Expect(Lexer.TokenType.Control, ";");
						CompoundStatement compound = new CompoundStatement();
						compound.Statements.Add(new LabelStatement() { Name = top });
						if (body != null)
							compound.Statements.Add(body);
						compound.Statements.Add(repeat);
						return EndLoop(null, compound);
					}
				case "break":
					{
						if (BreakLabels.Count == 0)
							throw new ParseException("break outside a loop");
						Expect(Lexer.TokenType.Control, ";");
						BreakUsed[BreakUsed.Count - 1] = true;
						return new GotoStatement() { Label = BreakLabels[BreakLabels.Count - 1] };
					}
				case "return":
					Expect(Lexer.TokenType.Control, ";");
					return new ReturnStatement();
				case "stop":
					Expect(Lexer.TokenType.Control, ";");
					return new StopStatement();
				case "call":
					{
						CallStatement s = new CallStatement() { Label = ExpectIdentifier() };
						Expect(Lexer.TokenType.Control, ";");
						return s;
					}
				case "goto":
					{
						GotoStatement s = new GotoStatement() { Label = ExpectIdentifier() };
						Expect(Lexer.TokenType.Control, ";");
						return s;
					}
				default:
					throw new ParseException("unknown keyword '" + keyword + "'");
			}
		}

		/// <summary>
		/// "( expr )" of an if, while or do.
		/// </summary>
		private Expression ParseCondition()
		{
			Expect(Lexer.TokenType.ExpressionForming, "(");
			Expression e = ParseExpression();
			Expect(Lexer.TokenType.ExpressionForming, ")");
			return e;
		}

		private void BeginLoop()
		{
			BreakLabels.Add(NewLabel("break"));
			BreakUsed.Add(false);
		}

		/// <summary>
		/// Closes a loop; when its body used break, the loop is followed by the break label.
		/// </summary>
		private Statement EndLoop(Statement loop, CompoundStatement compound)
		{
			string label = BreakLabels[BreakLabels.Count - 1];
			bool used = BreakUsed[BreakUsed.Count - 1];
			BreakLabels.RemoveAt(BreakLabels.Count - 1);
			BreakUsed.RemoveAt(BreakUsed.Count - 1);
			if (!used)
				return loop ?? compound;
			if (compound == null)
			{
				compound = new CompoundStatement();
				compound.Statements.Add(loop);
			}
			compound.Statements.Add(new LabelStatement() { Name = label });
			return compound;
		}

		#endregion

		#region Expression parsing

		/// <summary>
		/// Binary operators from the lowest precedence up, as in C; "," is lowest and assignment
		/// (right-associative) is parsed between "," and "||".
		/// </summary>
		private static readonly string[][] BinaryLevels = new string[][]
		{
			new string[] { "||" },
			new string[] { "&&" },
			new string[] { "|" },
			new string[] { "^" },
			new string[] { "&" },
			new string[] { "==", "!=" },
			new string[] { "<", ">", "<=", ">=", "=>" },
			new string[] { "+", "-" },
			new string[] { "*", "/", "%" },
		};

		private string CurOperator(string[] operators)
		{
			Lexer.Token t = Lexer.CurToken;
			if (t == null || t.Type != Lexer.TokenType.Operator)
				return null;
			foreach (string op in operators)
				if (t.Text == op)
					return op;
			return null;
		}

		/// <summary>
		/// expr := assign { "," assign }, a left-associative chain.
		/// </summary>
		private Expression ParseExpression()
		{
			Expression left = ParseAssignment();
			while (Is(Lexer.TokenType.Operator, ","))
			{
				Lexer.Cycle();
				left = new BinaryExpression() { Cog = Cog, Operator = ",", Left = left, Right = ParseAssignment() };
			}
			return left;
		}

		private Expression ParseAssignment()
		{
			Expression left = ParseBinary(0);
			if (!Is(Lexer.TokenType.Operator, "="))
				return left;
			if (!(left is IdentifierExpression) && !(left is SubscriptExpression))
				throw new ParseException("only a name or a subscript can be assigned to");
			Lexer.Cycle();
			return new BinaryExpression() { Cog = Cog, Operator = "=", Left = left, Right = ParseAssignment() };
		}

		private Expression ParseBinary(int level)
		{
			if (level >= BinaryLevels.Length)
				return ParseUnary();
			Expression left = ParseBinary(level + 1);
			string op;
			while ((op = CurOperator(BinaryLevels[level])) != null)
			{
				Lexer.Cycle();
				left = new BinaryExpression() { Cog = Cog, Operator = op, Left = left, Right = ParseBinary(level + 1) };
			}
			return left;
		}

		private Expression ParseUnary()
		{
			string op = CurOperator(new string[] { "-", "!", "~", "+" });
			if (op == null)
				return ParsePostfix();
			Lexer.Cycle();
			Expression operand = ParseUnary();
			if (op == "+")
				return operand;
			// A negative number stays a literal of its own type: "-1" is an Int, not -1.0.
			LiteralExpression literal = operand as LiteralExpression;
			if (op == "-" && literal != null && literal.Type == Lexer.TokenType.Number)
			{
				literal.Value = literal.Value.Type == Flex.NativeType.Int ? Flex.From(-literal.Value.AsInt) : Flex.From(-literal.Value.AsDouble);
				return literal;
			}
			return new UnaryExpression() { Operator = op, Operand = operand };
		}

		private Expression ParsePostfix()
		{
			Lexer.Token t = Lexer.CurToken;
			if (t == null)
				throw new ParseException("unexpected end of code in an expression");

			switch (t.Type)
			{
				case Lexer.TokenType.Identifier:
					{
						Lexer.Cycle();
						if (Is(Lexer.TokenType.ExpressionForming, "("))
						{
							Lexer.Cycle();
							ParenthesisWrapperExpression arguments = new ParenthesisWrapperExpression();
							if (!Is(Lexer.TokenType.ExpressionForming, ")"))
								arguments.Expression = ParseExpression();
							Expect(Lexer.TokenType.ExpressionForming, ")");
							return new SyscallExpression() { Cog = Cog, Subject = new IdentifierExpression() { Cog = Cog, Identifier = t.Text }, Arguments = arguments };
						}
						if (Is(Lexer.TokenType.ExpressionForming, "["))
						{
							Lexer.Cycle();
							Expression index = ParseExpression();
							Expect(Lexer.TokenType.ExpressionForming, "]");
							return new SubscriptExpression() { Cog = Cog, Identifier = t.Text, Index = index };
						}
						return new IdentifierExpression() { Cog = Cog, Identifier = t.Text };
					}
				case Lexer.TokenType.Number:
				case Lexer.TokenType.String:
				case Lexer.TokenType.Vector:
					{
						Flex value = t.Flex;
						if ((object)value == null)
							throw new ParseException("bad literal");
						Lexer.Cycle();
						return new LiteralExpression() { Value = value, Type = t.Type };
					}
				case Lexer.TokenType.ExpressionForming:
					if (t.Text == "(")
					{
						Lexer.Cycle();
						ParenthesisWrapperExpression e = new ParenthesisWrapperExpression() { Expression = ParseExpression() };
						Expect(Lexer.TokenType.ExpressionForming, ")");
						return e;
					}
					break;
			}
			throw new ParseException("unexpected '" + t.Text + "' in an expression");
		}

		#endregion
	}
}
