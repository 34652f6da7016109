/*
 * A list of InventoryBin entries with lookup by numeric ID or by case-insensitive name. The copy
 * constructor deep-copies through InventoryBin.Clone, and Process forwards time to every bin. The
 * Stream constructor parses one bin per line: name, ID, min, max and flags, then any extra columns
 * as arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Globalization;

namespace Valvilio
{
    public class InventoryBinSet : List<InventoryBin>
    {
        public int Length => Count;
        /// <summary>
        /// The conversion builds a new array, so changes to that array do not reach the set.
        /// </summary>
        public static implicit operator InventoryBin[](InventoryBinSet s) => s.ToArray();

        /// <summary>
        /// Linear scan that returns the first bin whose ID equals the Flex as an int, or null. With
        /// duplicate IDs only the first bin is reachable here.
        /// </summary>
        public InventoryBin this[Flex bin]
        {
            get
            {
                foreach (InventoryBin b in this)
                {
                    if (b.ID == bin.AsInt)
                    {
                        return b;
                    }
                }

                return null;
            }
        }

        public InventoryBinSet()
        {
        }

        public InventoryBinSet(InventoryBinSet s)
        {
            foreach (InventoryBin e in s)
            {
                this.Add(e.Clone());
            }
        }

        public InventoryBin Find(string name)
        {
            foreach (InventoryBin b in this)
            {
                if (b.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                {
                    return b;
                }
            }

            return null;
        }

        public void Process(double dt, double truedt)
        {
            foreach (var e in this)
            {
                e.Process(dt, truedt);
            }
        }

        public InventoryBinSet(Stream s)
        {
            // A null stream yields an empty set.
            if (s == null) return;

            Tokenizer tok = new Tokenizer(s);

            while (!tok.EndOfStream)
            {
                string line = tok.ReadLine();
                // An empty line ends parsing just as "end" does, so any later lines are ignored.
                if (string.IsNullOrEmpty(line) || line.Equals("end", StringComparison.InvariantCultureIgnoreCase))
                    break;

                string[] parts = line.Split(new char[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);

                // Lines with fewer than five tab- or space-separated columns are logged and
                // skipped.
                if (parts.Length < 5)
                {
                    Log.Warning("items.dat is specifying too few columns for inventory bin: " + line);
                    continue;
                }

                try
                {
                    InventoryBin e = new InventoryBin();
                    e.Name = parts[0];
                    e.ID = int.Parse(parts[1]);
                    e.Min = double.Parse(parts[2], CultureInfo.InvariantCulture);
                    e.Max = double.Parse(parts[3], CultureInfo.InvariantCulture);
                    e.Flags = (InventoryBin.Flag)JK.ParseFlags(parts[4]);

                    // A seven-column line, for example, yields two Args taken from columns six and
                    // seven.
                    int numArgs = parts.Length - 5;
                    e.Args = new Flex[numArgs];
                    for (int i = 0; i < numArgs; ++i)
                    {
                        e.Args[i] = Flex.From(parts[5 + i], Flex.NativeType.Auto);
                    }

                    // A bin starts with Amount equal to Min when Min is positive; otherwise it
                    // keeps 0.
                    if (e.Min > 0.0)
                    {
                        e.Amount = Flex.From(e.Min);
                    }

                    this.Add(e);
                }
                catch (Exception err)
                {
                    // A bad number or flag field logs a warning and skips only that line.
                    Log.Warning("Failed to parse \"" + line + "\" for items.dat: " + err.Message);
                    continue;
                }
            }
        }
    }
}
