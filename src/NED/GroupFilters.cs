/*
 * Builds a TreeView of grouped lists from a .jlh file and the .jll file of the same name, both
 * read through Jeddata. LoadJLH first loads the .jll sections into a case-insensitive dictionary.
 * It then walks the .jlh lines: "sub" opens a child node, "subend" returns to the parent, and
 * "list" adds a leaf whose Tag is an array of that section's lines. Both parsers stop at the first
 * empty line.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Valvilio.NED
{
	public class GroupFilters
	{
		List<TreeNode> stack = new List<TreeNode>();

		string jllname = string.Empty;
		Dictionary<string, List<string>> jll = new Dictionary<string, List<string>>(StringComparer.InvariantCultureIgnoreCase);
		TreeView tv;
		TreeNode curNode;
		int sp;

		/// <summary>
		/// A line like "[Doors]" opens section "Doors", and a repeated header appends to the same
		/// list. Lines before the first header are dropped.
		/// </summary>
		void LoadJLL(string name)
		{
			List<string> list = null;

			System.IO.Stream st = Jeddata.GetFile(name);
			if (st != null)
			{
				using (Tokenizer tk = new Tokenizer(st))
				{
					while (!tk.EndOfStream)
					{
						string line = tk.ReadLine().Trim();
						if (String.IsNullOrEmpty(line))
							break;
						if (line[0] == '[')
						{
							if (line.Length >= 2)
							{
								string listname = line.Substring(1,line.Length-2).Trim();
								if (jll.ContainsKey(listname))
									list = jll[listname];
								else
								{
									list = new List<string>();
									jll.Add(listname, list);
								}
							}
						}
						else if(list != null)
						{
							list.Add(line);
						}
					}
				}
			}
		}

		GroupFilters(TreeView _tv)
		{
			tv = _tv;
		}

		/// <summary>
		/// After each push, sp equals the stack count. PopNode returns null on an empty stack,
		/// which makes the next sub add at the tree root.
		/// </summary>
		void PushNode(TreeNode node)
		{
			sp = stack.Count + 1;
			stack.Add(node);
		}

		TreeNode PopNode()
		{
			if (sp == 0)
				return null;
			TreeNode node = stack[sp-1];
			stack.RemoveAt(sp-1);
			--sp;
			return node;
		}

		void AddNode(string w)
		{
			PushNode(curNode);
			curNode = (curNode == null) ? tv.Nodes.Add(w) : curNode.Nodes.Add(w);
		}

		/// <summary>
		/// Only the first word names the list and only the second becomes the node text, e.g.
		/// "doors Door things" shows "Door". This must follow a sub, because the leaf goes under
		/// the current node.
		/// </summary>
		void ReadList(string w)
		{
			string[] words = w.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length < 1)
				return;
			string justname = words[0];
			string desc = (words.Length > 1) ? words[1] : justname;
			if (!jll.ContainsKey(justname))
			{
				Utils.PanMessage(Utils.MessageType.Info, "Cannot find list " + w + " in " + jllname);
				return;
			}
			curNode.Nodes.Add(desc).Tag = jll[justname].ToArray();
		}

		void LoadJLH(string fname)
		{
			System.IO.Stream st = Jeddata.GetFile(fname);
			if (st == null)
				return;

			// parse the lists
			jllname = FileOperations.ChangeFileExt(fname, ".jll");
			LoadJLL(jllname);

			// parse the node stuff
			using (Tokenizer tk = new Tokenizer(st))
			{
				while (!tk.EndOfStream)
				{
					string line = tk.ReadLine();
					if (String.IsNullOrEmpty(line))
						break;

					string word = string.Empty;
					string rest = string.Empty;
					int i = line.IndexOfAny(new char[] { ' ', '\t' });
					if (i == -1)
					{
						word = line.Trim();
					}
					else
					{
						word = line.Substring(0, i).Trim();
						rest = line.Substring(i).Trim();
					}
					switch (word.ToLowerInvariant())
					{
						case "list":		ReadList(rest);			break;
						case "sub":			AddNode(rest);			break;
						case "subend":		curNode = PopNode();	break;
					}
				}
			}
		}

		public static void InitializeFromFile(string fname, TreeView tv)
		{
			GroupFilters gf = new GroupFilters(tv);
			gf.LoadJLH(fname);
		}
	}
}
