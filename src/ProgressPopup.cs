using System;
using System.Drawing;
using System.Windows.Forms;

namespace Valvilio
{
	/// <summary>
	/// A small progress window for one long phase of work run on the UI thread. It shows itself
	/// when made, advances one step per ProgressTick, and closes on Dispose.
	/// </summary>
	public class ProgressPopup : IDisposable
	{
		private Form form;
		private ProgressBar bar;
		private int total;
		private int current;

		public ProgressPopup(string caption, int total)
		{
			this.total = total;
			this.current = 0;

			this.form = new Form();
			this.form.Text = caption;
			this.form.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.form.ControlBox = false;
			this.form.ShowInTaskbar = false;
			this.form.StartPosition = FormStartPosition.CenterScreen;
			this.form.Size = new Size(375, 60);

			this.bar = new ProgressBar();
			this.bar.Dock = DockStyle.Fill;
			this.bar.Style = ProgressBarStyle.Blocks;
			this.bar.Minimum = 0;
			this.bar.Maximum = 100;
			this.form.Controls.Add(this.bar);

			if (Program.MainForm != null && !Program.MainForm.IsDisposed)
				this.form.Show(Program.MainForm);
			else
				this.form.Show();
			this.form.Update();
		}

		/// <summary>
		/// Counts one step done. The bar is only redrawn when the whole percentage changes, and it
		/// stays at 100 once the count passes the total.
		/// </summary>
		public void ProgressTick()
		{
			if (this.form == null || this.total <= 0) return;
			int before = (int)((long)this.current * 100 / this.total);
			this.current++;
			int after = (int)((long)this.current * 100 / this.total);
			if (after > before)
			{
				this.bar.Value = Math.Min(after, 100);
				this.bar.Update();
			}
		}

		public void Dispose()
		{
			if (this.form == null) return;
			this.form.Close();
			this.form.Dispose();
			this.form = null;
			this.bar = null;
		}
	}
}
