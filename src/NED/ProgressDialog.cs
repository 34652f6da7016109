using System;
using System.Drawing;
using System.Windows.Forms;

namespace Valvilio.NED
{
	/// <summary>
	/// A progress window for long jobs of the editor's UI thread (GOB extraction, loading of
	/// wireframes): Reset shows it, Message and Step update it, Cleanup closes it.
	/// </summary>
	public static class ProgressDialog
	{
		static Form form;
		static Label label;
		static ProgressBar bar;

		/// <summary>The position of the bar, from 0 to Maximum.</summary>
		public static int Position { get; private set; }

		public static int Maximum { get; private set; }

		/// <summary>The last text given to Message.</summary>
		public static string Text { get; private set; } = string.Empty;

		public static bool Visible
		{
			get { return form != null && form.Visible; }
		}

		/// <summary>Shows the window with an empty message and the bar at start of max.</summary>
		public static void Reset(int max, int start)
		{
			Maximum = Math.Max(0, max);
			Position = Math.Max(0, Math.Min(start, Maximum));
			Text = string.Empty;
			if (form == null || form.IsDisposed)
				Create();
			label.Text = Text;
			bar.Maximum = Math.Max(1, Maximum);
			bar.Value = Math.Min(Position, bar.Maximum);
			if (!form.Visible)
			{
				Form owner = GlobalVars.NedMain;
				if (owner != null && !owner.IsDisposed && owner.Visible)
					form.Show(owner);
				else
					form.Show();
			}
			Refresh();
		}

		public static void Message(string msg)
		{
			Text = msg ?? string.Empty;
			if (form == null || form.IsDisposed)
				return;
			label.Text = Text;
			Refresh();
		}

		/// <summary>Moves the bar one step on; it stops at the maximum.</summary>
		public static void Step()
		{
			if (Position < Maximum)
				Position++;
			if (form == null || form.IsDisposed)
				return;
			bar.Value = Math.Min(Position, bar.Maximum);
			Refresh();
		}

		/// <summary>Closes the window.</summary>
		public static void Cleanup()
		{
			if (form != null)
			{
				if (!form.IsDisposed)
				{
					form.Hide();
					form.Dispose();
				}
				form = null;
				label = null;
				bar = null;
			}
		}

		static void Refresh()
		{
			// The jobs run on the UI thread without returning to the message loop, so the window
			// is painted here.
			if (form.Visible)
				form.Update();
		}

		static void Create()
		{
			form = new Form();
			label = new Label();
			bar = new ProgressBar();
			form.SuspendLayout();
			label.AutoEllipsis = true;
			label.Location = new Point(12, 12);
			label.Size = new Size(360, 20);
			label.Name = "LBMessage";
			bar.Location = new Point(12, 38);
			bar.Size = new Size(360, 20);
			bar.Minimum = 0;
			bar.Name = "PBProgress";
			form.ClientSize = new Size(384, 72);
			form.Controls.Add(label);
			form.Controls.Add(bar);
			form.FormBorderStyle = FormBorderStyle.FixedDialog;
			form.ControlBox = false;
			form.MinimizeBox = false;
			form.MaximizeBox = false;
			form.ShowInTaskbar = false;
			form.StartPosition = FormStartPosition.CenterScreen;
			form.Text = "Please wait";
			form.ResumeLayout(false);
		}
	}
}
