using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Valvilio.NED
{
	/// <summary>
	/// Pickers for the geometry, texture and lighting modes of a surface: a list of the modes of
	/// the game's enum (each value once, by its first name); the current mode is selected, and
	/// OK takes the one picked. Cancel leaves the mode as it was.
	/// </summary>
	public static class SCFieldPicker
	{
		public static void PickGeo(ref int mode)
		{
			Pick("Geometry mode", typeof(Surface.GeoModeType), ref mode);
		}

		public static void PickTex(ref int mode)
		{
			Pick("Texture mode", typeof(Surface.TextureModeType), ref mode);
		}

		public static void PickLightMode(ref int mode)
		{
			Pick("Lighting mode", typeof(Surface.LightModeType), ref mode);
		}

		/// <summary>The (value, "value - name") pairs of an enum, each value once, in value order.</summary>
		public static List<KeyValuePair<int, string>> Modes(Type enumType)
		{
			var seen = new SortedDictionary<int, string>();
			foreach (string n in Enum.GetNames(enumType))
			{
				int v = Convert.ToInt32(Enum.Parse(enumType, n), CultureInfo.InvariantCulture);
				if (!seen.ContainsKey(v))
					seen[v] = v.ToString(CultureInfo.InvariantCulture) + " - " + n;
			}
			return new List<KeyValuePair<int, string>>(seen);
		}

		static void Pick(string title, Type enumType, ref int mode)
		{
			List<KeyValuePair<int, string>> modes = Modes(enumType);
			using (var f = new Form())
			using (var list = new ListBox())
			using (var ok = new Button())
			using (var cancel = new Button())
			{
				f.Text = title;
				f.FormBorderStyle = FormBorderStyle.FixedToolWindow;
				f.StartPosition = FormStartPosition.CenterParent;
				f.ShowInTaskbar = false;
				f.ClientSize = new Size(220, 190);
				list.Location = new Point(6, 6);
				list.Size = new Size(208, 144);
				list.IntegralHeight = false;
				foreach (var m in modes)
				{
					int i = list.Items.Add(m.Value);
					if (m.Key == mode)
						list.SelectedIndex = i;
				}
				list.DoubleClick += (s, e) => { if (list.SelectedIndex != -1) f.DialogResult = DialogResult.OK; };
				ok.Text = "OK";
				ok.DialogResult = DialogResult.OK;
				ok.Location = new Point(58, 158);
				cancel.Text = "Cancel";
				cancel.DialogResult = DialogResult.Cancel;
				cancel.Location = new Point(139, 158);
				f.Controls.Add(list);
				f.Controls.Add(ok);
				f.Controls.Add(cancel);
				f.AcceptButton = ok;
				f.CancelButton = cancel;
				if (f.ShowDialog(GlobalVars.NedMain) == DialogResult.OK && list.SelectedIndex != -1)
					mode = modes[list.SelectedIndex].Key;
			}
		}
	}
}
