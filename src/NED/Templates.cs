/*
 * Keeps the shared template list. JKTemplate is one named entry with a parent name, a description,
 * a bounding box and name=value fields. The static Templates class holds every loaded entry in All
 * and looks entries up by case-insensitive name. Entries come from tpl text files through
 * LoadFromFile, where "#" lines before a template line supply its description and box. They also
 * come from a level file's templates section or from single lines through AddFromString.
 * SaveToFile writes the list back in the same comment-plus-line layout. Inheritance is resolved by
 * following Parent names through All; an empty name or "none" means no parent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Bitmap = System.Drawing.Bitmap;

namespace Valvilio.NED
{
    public class JKTemplate
    {
        public string Name;
        /// <summary>
        /// Looked up by name through IndexOfName, so "none", an empty value or a name not in All
        /// ends any parent walk.
        /// </summary>
        public string Parent;
        public string desc;

        /// <summary>
        /// The same name may occur more than once here; lookups such as GetTPLField take the first
        /// match.
        /// </summary>
        public TemplateValues vals = new TemplateValues();

        // The used bounding box for this template
        public Box3 box;

        // Make a string of this template. Useful for saving to the tpl file.
        public string AsString
        {
            get
            {
                // Name and parent are padded to 17 characters plus a space, and each value adds
                // another leading space. The result still reads back through AddFromString because
                // that splits on runs of whitespace.
                string str = Name.PadRight(17) + " " + Parent.PadRight(17) + " ";
                foreach (TemplateValue val in vals)
                    str += " " + val.name + "=" + val.AsString;
                return str;
            }
        }

        // Resources required by this template
        public string resourceSummary
        {
            get
            {
                var chain = TemplateChain;
                return "import/export disabled";
            }
        }

        // Prepare for writing to JKL
        public JKLevel.ClassSaveToJKL.UsedListMatrix BuildUsedListMatrix(bool generateStaticJKL)
        {
            // Adds this template's name first and then each ancestor's name in chain order, then
            // calls Finish(false).
            var um = new JKLevel.ClassSaveToJKL.UsedListMatrix(generateStaticJKL);
            foreach (JKTemplate tpl in TemplateChain)
                um.AddTemplate(tpl.Name);
            um.Finish(false);
            return um;
        }

        // Return a list of all templates in this template's chain
        public JKTemplate[] TemplateChain
        {
            get
            {
                var lst = new List<JKTemplate>();
                JKTemplate curTpl = this;
                // Stops when a template is already listed, so a parent cycle such as a→b→a yields
                // [a, b]. It also stops when a parent name is not found. Insert at Count appends
                // to the list.
                while (curTpl != null && !lst.Contains(curTpl))
                {
                    lst.Insert(lst.Count, curTpl);
                    int tplidx = Templates.IndexOfName(curTpl.Parent);
                    if (tplidx == -1)
                        break;
                    curTpl = Templates.All[tplidx];
                }
                return lst.ToArray();
            }
        }

        /// <summary>
        /// Creates one TemplateValue for every value under every property key, so repeated keys
        /// give several values with the same name. The types are looked up from the field name
        /// before the text is assigned through Val. Description and box are not set here.
        /// </summary>
        public static JKTemplate FromValvilioTemplate(Template s)
        {
            JKTemplate jkt = new JKTemplate();
            jkt.Name = s.Name;
            jkt.Parent = s.ParentName;
            foreach (string key in s.Properties.Keys)
            {
                foreach (Flex val in s.Properties[key])
                {
                    TemplateValue newval = new TemplateValue();
                    jkt.vals.Add(newval);
                    newval.name = key;
                    newval.vType = Values.GetTPLVType(newval.name);
                    newval.adjType = Values.GetTPLType(newval.name);
                    newval.Val(val.Text);
                }
            }

            return jkt;
        }
    }

    public static class Templates
    {
        /// <summary>
        /// Indices into this list shift whenever an entry is removed, so an index from IndexOfName
        /// is only good until the next removal.
        /// </summary>
        public static List<JKTemplate> All = new List<JKTemplate>(); // A list of the templates added. Does include master and mots tpl

        // Returns the index of the template with the name, if it exists
        public static int IndexOfName(string name)
        {
            // "none" and empty names always give -1, even if an entry has that name. Otherwise
            // this is a linear, case-insensitive search that returns the first match.
            if (string.IsNullOrEmpty(name) || name.Equals("none", StringComparison.InvariantCultureIgnoreCase))
                return -1;
            for (int i = 0; i < All.Count; i++)
                if (All[i].Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                    return i;
            return -1;
        }

        // Returns a template based on an index
        public static JKTemplate Get(int i)
        {
            // Out-of-range indices return null instead of throwing.
            if (i < 0 || i >= All.Count)
                return null;
            return All[i];
        }

        // Find a value of a template, with all the parents
        public static TemplateValue GetTPLField(string tpl, string field)
        {
            // The child's own value wins over any inherited one. For example, if template a has
            // parent b and only b has "size", b's value is returned. The depth limit of 100 ends
            // the walk when parents form a cycle.
            for (int depth = 0; depth < 100; depth++)
            {
                if (tpl.Equals("none", StringComparison.InvariantCultureIgnoreCase))
                    return null;
                var tplidx = IndexOfName(tpl);
                if (tplidx == -1)
                    return null;
                var cur = All[tplidx];
                foreach (TemplateValue val in cur.vals)
                    if (val.name.Equals(field, StringComparison.InvariantCultureIgnoreCase))
                        return val;
                tpl = cur.Parent;
            }
            return null;
        }

        // Clears all templates
        public static void Clear()
        {
            All.Clear();
        }

        // Populate templates from a .jkl file
        public static void AddFromJKL(string jklpath)
        {
            using (BaseFile file = FileOperations.OpenGameFile(jklpath))
            {
                // The whole file is read into memory before it is tokenized.
                Tokenizer tokens = new Tokenizer(new MemoryStream(file.Read(file.Length)));
                if (tokens.SeekToLine(("section: templates")))
                {
                    // Skips two tokens before reading the template count.
                    tokens.EatToken(2);
                    var count = tokens.ReadInt();
                    var templates = JK.ParseTemplates(tokens, count);

                    foreach (Template tpl in templates)
                    {
                        // A later entry with the same name replaces the earlier one after a
                        // warning, and the new entry goes at the end of All.
                        var exIdx = IndexOfName(tpl.Name);
                        if (exIdx != -1)
                        {
                            Utils.PanMessage(Utils.MessageType.Warning, "Template already specified " + tpl.Name + ", removing previous");
                            All.RemoveAt(exIdx);
                        }
                        All.Add(JKTemplate.FromValvilioTemplate(tpl));
                    }
                }
            }
        }

        // Add a from a string, eg.'bulletFlame GenericPuff  model3d=blaster_bullet.3do movesize=0.1'
        public static int AddFromString(string ln, string desc = null, Box3? box = null)
        {
            // For the example above, Name is bulletFlame, Parent is GenericPuff, and there are two
            // values. A token that does not split into exactly two non-empty parts around '=',
            // such as "flag" or "a=", is dropped.
            string[] elements = ln.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (elements.Length < 2)
                return -1;
            // A duplicate name returns -1 and leaves All unchanged.
            if (IndexOfName(elements[0]) != -1)
                return -1; // Already exists

            var newtpl = new JKTemplate();
            newtpl.Name = elements[0];
            // The index is taken before Add, so it is the new entry's position, that is, the last
            // one.
            var ret = All.Count;
            All.Add(newtpl);

            newtpl.Parent = elements[1];

            for (int i = 2; i < elements.Length; i++)
            {
                string[] sides = elements[i].Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                if (sides.Length == 2)
                {
                    var val = new TemplateValue();
                    newtpl.vals.Add(val);
                    val.name = sides[0].Trim();
                    val.vType = Values.GetTPLVType(val.name);
                    val.adjType = Values.GetTPLType(val.name);
                    // The raw text goes straight into stringval here, unlike FromValvilioTemplate,
                    // which passes it through Val.
                    val.stringval = sides[1].Trim();
                }
            }

            newtpl.desc = desc ?? string.Empty;
            newtpl.box = box ?? Box3.Empty;

            return ret;
        }

        // Save into a file
        public static void SaveToFile(string filepath)
        {
            // Overwrites the file. Each entry becomes three lines, for example "# DESC Fire", "#
            // BBOX: -0.1 -0.1 0 0.1 0.1 0.2" and the template line, which is the layout
            // LoadFromFile reads back.
            using (StreamWriter writer = File.CreateText(filepath))
            {
                foreach (JKTemplate val in All)
                {
                    writer.WriteLine("# DESC " + val.desc);
                    // The "0.######" format keeps up to six decimals and drops trailing zeros, so
                    // 0.5 is written as "0.5" and 2 as "2".
                    writer.WriteLine("# BBOX: " + val.box.Left.ToString("0.######")
                        + " " + val.box.Back.ToString("0.######")
                        + " " + val.box.Bottom.ToString("0.######")

                        + " " + val.box.Right.ToString("0.######")
                        + " " + val.box.Front.ToString("0.######")
                        + " " + val.box.Top.ToString("0.######")
                        );
                    writer.WriteLine(val.AsString);
                }
            }
        }

        // Load all
        public static void LoadFromFile(string name)
        {
            // The list is cleared first, so a missing file leaves it empty rather than unchanged.
            Clear();

            string desc = string.Empty;
            Box3 box = Box3.Empty;

            System.IO.Stream st = Jeddata.GetFile(name);
            if (st == null)
            {
                // No templates file (none beside the program or in the project): the list stays empty.
                Utils.PanMessage(Utils.MessageType.Warning, "Templates file " + name + " not found");
                return;
            }
            using (StreamReader file = new StreamReader(st))
            {
                // The description and box from "#" lines build up until the next template line,
                // which takes them and resets them. A "#" must stand as its own token; "#x y" is
                // passed to AddFromString as a template line.
                while (!file.EndOfStream)
                {
                    string ln = file.ReadLine();
                    string[] elements = ln.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (elements.Length == 0)
                        continue;
                    if (elements[0] == "#")
                    {
                        if (elements.Length < 2)
                            continue;
                        if (elements[1].Equals("DESC:", StringComparison.InvariantCultureIgnoreCase))
                        {
                            int idx = ln.IndexOf("DESC:", StringComparison.InvariantCultureIgnoreCase);
                            // With "DESC:", the text after the colon is kept, for example "# DESC:
                            // Fire trail" gives "Fire trail".
                            desc = ln.Substring(idx + 5).Trim();
                        }
                        else if (elements[1].Equals("DESC", StringComparison.InvariantCultureIgnoreCase))
                        {
                            int idx = ln.IndexOf("DESC", StringComparison.InvariantCultureIgnoreCase);
                            // This is the form SaveToFile writes, for example "# DESC Fire trail"
                            // gives "Fire trail".
                            desc = ln.Substring(idx + 4).Trim();
                        }
                        else if (elements.Length >= 8)
                        {
                            // Any other "#" line with at least 8 tokens is read as a box from
                            // tokens 2 to 7, for example "# BBOX: -0.1 -0.1 0 0.1 0.1 0.2".
                            // Shorter "#" lines are ignored.
                            box.Left = double.Parse(elements[2]);
                            box.Back = double.Parse(elements[3]);
                            box.Bottom = double.Parse(elements[4]);

                            box.Right = double.Parse(elements[5]);
                            box.Front = double.Parse(elements[6]);
                            box.Top = double.Parse(elements[7]);
                        }
                    }
                    else
                    {
                        // A duplicate name makes AddFromString return -1 and the line is dropped,
                        // but the pending description and box are still reset.
                        AddFromString(ln, desc, box);
                        desc = string.Empty;
                        box = Box3.Empty;
                    }
                }
            }
        }
    }
}
