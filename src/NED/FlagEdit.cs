using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Valvilio.NED
{
	/// <summary>
	/// Check-list dialogs for the flag fields of sectors, surfaces, things and lights. Every bit
	/// with a name in the game's flag enum is listed by name; bits without a name are listed as
	/// "Bit n" when they are set (all 32 for an enum without names), so no bit is lost. Cancel
	/// leaves the flags as they were.
	/// </summary>
	public static class FlagEdit
	{
		public static void EditSectorFlags(ref uint flags)
		{
			Edit("Sector flags", typeof(Sector.Flag), ref flags);
		}

		public static void EditAdjoinFlags(ref uint flags)
		{
			Edit("Adjoin flags", typeof(Adjoin.Flag), ref flags);
		}

		public static void EditSurfaceFlags(ref uint flags)
		{
			Edit("Surface flags", typeof(Surface.Flag), ref flags);
		}

		public static void EditFaceFlags(ref uint flags)
		{
			Edit("Face flags", typeof(Surface.FaceFlag), ref flags);
		}

		public static void EditThingFlags(ref uint flags)
		{
			Edit("Thing flags", typeof(Thing.Flag), ref flags);
		}

		public static void EditLightFlags(ref uint flags)
		{
			Edit("Light flags", typeof(LightFlag), ref flags);
		}

		/// <summary>One row of the list: the bit and the text shown.</summary>
		public class Entry
		{
			public uint Bit;
			public string Text;

			public override string ToString()
			{
				return Text;
			}
		}

		/// <summary>
		/// The rows for an enum and a value: the named single bits in bit order, then the set bits
		/// without a name (every bit when the enum names none).
		/// </summary>
		public static List<Entry> Entries(Type enumType, uint flags)
		{
			var names = new Dictionary<uint, string>();
			foreach (string n in Enum.GetNames(enumType))
			{
				uint v = Convert.ToUInt32(Enum.Parse(enumType, n), CultureInfo.InvariantCulture);
				// Only single bits; the first name of a bit wins.
				if (v != 0 && (v & (v - 1)) == 0 && !names.ContainsKey(v))
					names[v] = n;
			}
			var list = new List<Entry>();
			for (int i = 0; i < 32; i++)
			{
				uint bit = 1u << i;
				string n;
				if (names.TryGetValue(bit, out n))
					list.Add(new Entry { Bit = bit, Text = "0x" + bit.ToString("X8") + "  " + n });
				else if (names.Count == 0 || (flags & bit) != 0)
					list.Add(new Entry { Bit = bit, Text = "0x" + bit.ToString("X8") + "  Bit " + i });
			}
			return list;
		}

		static void Edit(string title, Type enumType, ref uint flags)
		{
			List<Entry> entries = Entries(enumType, flags);
			using (var f = new Form())
			using (var list = new CheckedListBox())
			using (var ok = new Button())
			using (var cancel = new Button())
			using (var value = new Label())
			{
				f.Text = title;
				f.FormBorderStyle = FormBorderStyle.SizableToolWindow;
				f.StartPosition = FormStartPosition.CenterParent;
				f.ShowInTaskbar = false;
				f.ClientSize = new Size(300, 420);
				list.CheckOnClick = true;
				list.IntegralHeight = false;
				list.Location = new Point(6, 6);
				list.Size = new Size(288, 350);
				list.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
				uint start = flags;
				foreach (Entry e in entries)
					list.Items.Add(e, (start & e.Bit) != 0);
				value.Location = new Point(6, 362);
				value.Size = new Size(288, 18);
				value.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
				value.Text = "0x" + start.ToString("X8");
				list.ItemCheck += (s, e) =>
				{
					uint v = start;
					for (int i = 0; i < list.Items.Count; i++)
					{
						bool on = i == e.Index ? e.NewValue == CheckState.Checked : list.GetItemChecked(i);
						uint b = ((Entry)list.Items[i]).Bit;
						v = on ? v | b : v & ~b;
					}
					value.Text = "0x" + v.ToString("X8");
				};
				ok.Text = "OK";
				ok.DialogResult = DialogResult.OK;
				ok.Location = new Point(138, 388);
				ok.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
				cancel.Text = "Cancel";
				cancel.DialogResult = DialogResult.Cancel;
				cancel.Location = new Point(219, 388);
				cancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
				f.Controls.Add(list);
				f.Controls.Add(value);
				f.Controls.Add(ok);
				f.Controls.Add(cancel);
				f.AcceptButton = ok;
				f.CancelButton = cancel;
				if (f.ShowDialog(GlobalVars.NedMain) != DialogResult.OK)
					return;
				uint result = flags;
				for (int i = 0; i < list.Items.Count; i++)
				{
					uint b = ((Entry)list.Items[i]).Bit;
					result = list.GetItemChecked(i) ? result | b : result & ~b;
				}
				flags = result;
			}
		}
	}
}
