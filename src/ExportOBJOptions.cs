/*
 * Builds a fixed-size dialog whose rows are laid out top to bottom by AddNumber and AddCheck. Each
 * helper places its control at the shared y cursor and then moves the cursor down, so the order of
 * the calls sets the order on screen, and the buttons and the final height depend on y after the
 * last row. The static fields only seed the controls. They are written back only in the OK click
 * handler, so Cancel or closing the window leaves them unchanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Valvilio
{
	/// <summary>
	/// Options dialog of the OBJ export. The options are static, so they persist between exports;
	/// OK stores the controls' values into them. The default RotX of -90 turns the Z-up level into
	/// the Y-up OBJ that the generated import script expects.
	/// </summary>
	public class ExportOBJOptions : Form
	{
		public static double ScaleVal = 1, RotX = -90, RotY, RotZ;
		public static bool SingleSidedAdjoins = true, CombineLevelAndThings, EnableBackfaceCulling = true, OpenFolderWhenDone;

		readonly NumericUpDown scale, rotX, rotY, rotZ;
		readonly CheckBox singleSided, combine, backface, openFolder;
		/// <summary>
		/// Top of the next row in pixels. Each number row adds 30 and each check row adds 26, so
		/// with the eight rows y ends at 12 + 4*30 + 4*26 = 236.
		/// </summary>
		int y = 12;

		public ExportOBJOptions()
		{
			Text = "Export OBJ";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			// Provisional size; it is replaced at the end of the constructor, once y shows how
			// tall the rows are.
			ClientSize = new Size(300, 300);

			scale = AddNumber("Scale", ScaleVal, 0.0001m, 10000m, 4);
			rotX = AddNumber("Rotate X (degrees)", RotX, -360, 360, 1);
			rotY = AddNumber("Rotate Y (degrees)", RotY, -360, 360, 1);
			rotZ = AddNumber("Rotate Z (degrees)", RotZ, -360, 360, 1);
			singleSided = AddCheck("Export each adjoin surface once", SingleSidedAdjoins);
			combine = AddCheck("Combine level and things into one object", CombineLevelAndThings);
			backface = AddCheck("Enable backface culling on level materials", EnableBackfaceCulling);
			openFolder = AddCheck("Open the folder when done", OpenFolderWhenDone);

			// Both buttons sit 8 pixels below the last row, at y + 8 = 244 with the current rows.
			Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(124, y + 8), Size = new Size(80, 26) };
			Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(210, y + 8), Size = new Size(80, 26) };
			ok.Click += (s, e) =>
			{
				// Converts the control values from decimal to double; they already lie within each
				// control's Minimum and Maximum.
				ScaleVal = (double)scale.Value;
				RotX = (double)rotX.Value;
				RotY = (double)rotY.Value;
				RotZ = (double)rotZ.Value;
				SingleSidedAdjoins = singleSided.Checked;
				CombineLevelAndThings = combine.Checked;
				EnableBackfaceCulling = backface.Checked;
				OpenFolderWhenDone = openFolder.Checked;
			};
			Controls.Add(ok);
			Controls.Add(cancel);
			AcceptButton = ok;
			CancelButton = cancel;
			// Fits the height to the rows: an 8-pixel gap, the 26-pixel buttons and a 12-pixel
			// margin, so y = 236 gives 282.
			ClientSize = new Size(300, y + 46);
		}

		NumericUpDown AddNumber(string label, double value, decimal min, decimal max, int decimals)
		{
			Controls.Add(new Label { Text = label, Location = new Point(12, y + 3), AutoSize = true });
			NumericUpDown n = new NumericUpDown { Location = new Point(170, y), Width = 118, Minimum = min, Maximum = max, DecimalPlaces = decimals };
			// Clamps the stored value into the control's range before assigning it, because
			// NumericUpDown rejects an out-of-range Value. For example, a ScaleVal of 0 shows as
			// 0.0001, and a RotX of 400 shows as 360.
			n.Value = Math.Max(min, Math.Min(max, (decimal)value));
			Controls.Add(n);
			y += 30;
			return n;
		}

		CheckBox AddCheck(string label, bool value)
		{
			CheckBox c = new CheckBox { Text = label, Checked = value, Location = new Point(12, y), AutoSize = true };
			Controls.Add(c);
			// Check rows are 4 pixels shorter than number rows.
			y += 26;
			return c;
		}
	}
}
