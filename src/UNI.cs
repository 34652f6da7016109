/*
 * Builds a named list of entries from a stream. The text is tokenized, passed through
 * TurdBlaster.BlastAway and lexed, then read as a count followed by name, ID and description
 * groups. Get looks up a description by name.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Valvilio
{
	public class UNI
	{
		public class Entry
		{
			public string Name = String.Empty;
			public int ID;
			public string Description = String.Empty;

			public override string ToString()
			{
				return Name + " (" + ID + "): " + Description;
			}
		}

		public readonly string Name;
		public List<Entry> Entries = new List<Entry>();

		/// <summary>
		/// The search is linear and case-insensitive, so with duplicate names the first one wins.
		/// It returns an empty string when no name matches.
		/// </summary>
		public string Get(string name)
		{
			foreach (Entry entry in Entries)
				if (entry.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
					return entry.Description;
			return String.Empty;
		}

		public override string ToString()
		{
			return Name + " (" + Entries.Count + ")";
		}

		public UNI(string n, Stream s)
		{
			Name = n;

			// A null stream leaves the list empty.
			if (s == null)
				return;

			Tokenizer tok = new Tokenizer(s);
			string code = TurdBlaster.BlastAway(n, tok);

			Lexer lex = new Lexer(n, code, false);

			lex.Cycle();
			// The first token is the entry count, and int.Parse throws if that token is not an
			// integer.
			int size = int.Parse(lex.CurToken.Text);
			lex.Cycle();

			// Reading stops early at an "end" token or when tokens run out, so the count is only
			// an upper bound.
			for (int i = 0; i < size; i++)
			{
				if (lex.CurToken == null || lex.CurToken.Text.Equals("end", StringComparison.InvariantCultureIgnoreCase))
					break;

				Entry entry = new Entry();
				entry.Name = lex.CurToken.Text;
				lex.Cycle();

				if (lex.CurToken == null)
					break;

				int id;
				// Text that is not an integer is converted through Flex instead.
				if (!int.TryParse(lex.CurToken.Text, out id))
					id = Flex.From(lex.CurToken.Text, Flex.NativeType.Auto).AsInt;
				entry.ID = id;
				lex.Cycle();
				
				// A missing description leaves the entry's Description as an empty string.
				if (lex.CurToken != null)
				{
					entry.Description = lex.CurToken.Text;
					lex.Cycle();
				}

				Entries.Add(entry);
			}
		}
	}
}
