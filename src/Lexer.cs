using System.Collections.Generic;
using System;

namespace Valvilio
{
	/// <summary>
	/// Splits script text into tokens in one character pass, then merges two-character operators
	/// and marks keywords. TokenIndex is the cursor for LastToken, CurToken and NextToken.
	/// </summary>
	public class Lexer
	{
		#region Storage

		/// <summary>
		/// Token metadata.
		/// </summary>
		public class Token
		{
			public TokenType Type;
			public string Text = string.Empty;
			public override string ToString()
			{
				return Type.ToString() + ": " + Text;
			}

			/// <summary>
			/// Gets a flex representing this token.
			/// </summary>
			public Flex Flex
			{
				get
				{
					if (Type == TokenType.Number)
					{
						// A number without '.' takes the Int path, which includes hex such as
						// "0x10".
						if (Text.IndexOf('.') != -1)
							return Flex.From(Text, Flex.NativeType.Double);
						return Flex.From(Text, Flex.NativeType.Int);
					}
					if (Type == TokenType.Vector)
						return Flex.From(Text, Flex.NativeType.Vector);
					return Flex.From(Text, Flex.NativeType.String);
				}
			}
		}

		/// <summary>
		/// A list of tokens in a COG script.
		/// </summary>
		[System.Diagnostics.DebuggerDisplay("Name = {}")]
		public class TokenList : List<Token>
		{
			public override string ToString()
			{
				string total = string.Empty;
				foreach (Token t in this)
					total += t.Text;
				return total;
			}
		}

		#endregion

		#region Definitions

		public List<Token> Tokens = new List<Token>();

		/// <summary>
		/// Identifierifier for tokens.
		/// </summary>
		public enum TokenType
		{
			Unknown = -1,
			Delimiter = 0,
			Label,
			Control,
			Operator,
			ExpressionForming,
			Identifier,
			Keyword,
			Number,
			String,
			Vector,
		}

		#endregion

		public int TokenIndex = 0;

		public override string ToString()
		{
			return (LastToken == null ? "null" : LastToken.Text) + "        " +
				(CurToken == null ? "null" : CurToken.Text) + "        " +
				(NextToken == null ? "null" : NextToken.Text);
		}

		/// <summary>
		/// Gets the token at the last token index.
		/// </summary>
		public Token LastToken { get { return TokenIndex <= 0 ? null : Tokens[TokenIndex - 1]; } }

		/// <summary>
		/// Gets the token at the current token index.
		/// </summary>
		public Token CurToken { get { return TokenIndex < 0 || TokenIndex >= Tokens.Count ? null : Tokens[TokenIndex]; } }

		/// <summary>
		/// Gets the token at the current token index + 1.
		/// </summary>
		public Token NextToken { get { return TokenIndex >= Tokens.Count - 1 ? null : Tokens[TokenIndex + 1]; } }

		public void Remove(Token token)
		{
			if (token == null)
				return;
			int index = Tokens.IndexOf(token);
			if (index == -1)
				return;
			// Removing a token before the cursor steps it back, so CurToken stays on the same
			// token.
			if (index < TokenIndex)
				--TokenIndex;
			Tokens.RemoveAt(index);
		}

		/// <summary>
		/// Cycles to the next token. Stops at the end.
		/// </summary>
		/// <returns>True if there are more tokens, false if at the end.</returns>
		public bool Cycle()
		{
			// Cycle leaves TokenIndex one past the end, where CurToken is null.
			++TokenIndex;
			if (TokenIndex >= Tokens.Count)
				return false;
			return true;
		}

		public Lexer(string name, string cogDump, bool isCog = true)
		{
			Token curTok = null;
			bool locked = false;
			bool vector = false;

			for (int i = 0; i < cogDump.Length; ++i)
			{
				char cur = cogDump[i];

				// What type of token this character belongs in.
				TokenType type = TokenType.Unknown;
				if (curTok != null)
					type = curTok.Type;

				if (cur == '"')
				{
					type = TokenType.String;
					locked = !locked;
				}
				// Apostrophes inside a string do not open a vector.
				if (!locked && cur == '\'')
				{
					type = TokenType.Vector;
					vector = !vector;
				}

				// Inside a string or vector the type stays fixed, so every character, spaces
				// included, joins the same token.
				if (!vector && !locked) // Track if were in a vector or string. Types must be different, otherwise its just new (valid) characters in the string.
				{
					// Are we not processing a string or vector or dot, etc? (string will be here if this is the end character)
					if (curTok == null || (curTok.Type != TokenType.String && curTok.Type != TokenType.Vector))
					{
						// Can this token be a number?
						if (char.IsDigit(cur) || cur == '.')
							type = TokenType.Number;
					}

					// Is this a delimiter?
					if (cur == ' ')
						type = TokenType.Delimiter;

					// Does this token have any letters?
					if (char.IsLetter(cur) || cur == '_')
					{
						// After a number, 'x' and hex letters stay in it: "0x1F" is one Number.
						// "12g" splits into Number "12" and Identifier "g".
						if (curTok != null && curTok.Type == TokenType.Number)
						{
							if (cur == 'x' || cur == 'X' || (cur >= 'a' && cur <= 'f') || (cur >= 'A' && cur <= 'F'))
								type = TokenType.Number;
							else
								type = TokenType.Identifier;
						}
						else
							type = TokenType.Identifier;
					}

					// Does it contain any special definitions?
					if (cur == ':' || cur == ';' || cur == '{' || cur == '}')
						type = TokenType.Control;
					if (cur == '~' || cur == '-' || cur == '+' || cur == '=' || cur == '/' || cur == '*' || cur == '%' || cur == '^' || cur == '!' || cur == ',' || cur == '<' || cur == '>' || cur == '|' || cur == '&')
						type = TokenType.Operator;
					if (cur == '(' || cur == ')' || cur == '[' || cur == ']')
						type = TokenType.ExpressionForming;

					// Some special cases.
					if (curTok != null && curTok.Type == TokenType.Identifier && type == TokenType.Number)
						type = TokenType.Identifier;
					if (curTok != null && curTok.Type == TokenType.Number)
					{
						if (cur == 'x' || cur == 'X')
							type = TokenType.Number;
					}
					if (curTok != null && curTok.Type == TokenType.Number)
					{
						if (cur == 'f' || cur == 'F')
							type = TokenType.Number;
					}
				}

				// If its a different type to the current one, save the old token and start a new one.
				if (curTok != null && type != curTok.Type)
				{
					Tokens.Add(curTok);
					curTok = null;
				}
				if (curTok == null)
				{
					// Dont start a new token for delimiters.
					if (type == TokenType.Delimiter)
						continue;
					curTok = new Token();
					curTok.Type = type;
				}
				// Break if its a new string or vector and were closed.
				if (curTok.Type == TokenType.String && cur == '"')
					continue;
				if (curTok.Type == TokenType.Vector && cur == '\'')
					continue;

				// Append the character.
				curTok.Text += cur.ToString();

				// Organization tokens wont let anything bind to it. They make up their own tokens.
				if (curTok.Type == TokenType.ExpressionForming ||
					curTok.Type == TokenType.Control ||
					curTok.Type == TokenType.Operator )
				{
					// In COG mode, a ';' right after another ';' token is dropped with a warning.
					// Spaces between them don't count.
					if (isCog && curTok.Text == ";" && Tokens.Count > 0 && Tokens[Tokens.Count - 1].Text == ";" && Tokens[Tokens.Count - 1].Type == TokenType.Control)
						Log.Warning("Skipping duplicate ; in script " + name);
					else
						Tokens.Add(curTok);
					curTok = null;
				}
			}
			// Flushes the last token when the text doesn't end on a boundary.
			if (curTok != null)
			{
				Tokens.Add(curTok);
				curTok = null;
			}

			// A special token concatenator.
			for (int i = 0; i < Tokens.Count; ++i)
			{
				Token last = i > 0 ? Tokens[i - 1] : null;
				curTok = Tokens[i];
				Token next = i < Tokens.Count - 1 ? Tokens[i + 1] : null;

				// Combine double operators.
				if (last != null && last.Type == TokenType.Operator && curTok.Type == TokenType.Operator)
				{
					string comb = last.Text + curTok.Text;
					if (comb == "==" || comb == "!=" ||
						comb == ">=" || comb == "=>" ||
						comb == "<=" || comb == "&&" ||
						comb == "||")
					{
						curTok.Text = comb;
						Tokens.RemoveAt(i - 1);
						--i;
					}
				}

				// Identifier keywords.
				if (curTok.Type == TokenType.Identifier)
				{
					// Keywords match case-insensitively, and Text keeps its original case.
					if (curTok.Text.Equals("return", StringComparison.InvariantCultureIgnoreCase) ||
						curTok.Text.Equals("call", StringComparison.InvariantCultureIgnoreCase) ||
						curTok.Text.Equals("for", StringComparison.InvariantCultureIgnoreCase) ||
						curTok.Text.Equals("do", StringComparison.InvariantCultureIgnoreCase) ||
						curTok.Text.Equals("while", StringComparison.InvariantCultureIgnoreCase) ||
						curTok.Text.Equals("else", StringComparison.InvariantCultureIgnoreCase) ||
						curTok.Text.Equals("stop", StringComparison.InvariantCultureIgnoreCase) ||
						curTok.Text.Equals("if", StringComparison.InvariantCultureIgnoreCase) ||
						curTok.Text.Equals("break", StringComparison.InvariantCultureIgnoreCase) ||
						curTok.Text.Equals("goto", StringComparison.InvariantCultureIgnoreCase))
					{
						curTok.Type = TokenType.Keyword;
					}
				}
			}
		}
	}
}
