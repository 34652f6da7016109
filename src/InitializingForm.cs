using System.Drawing;
using System.Windows.Forms;
using Valvilio.GUI;

namespace Valvilio
{
	/// <summary>
	/// Small borderless window shown while the VR runtime starts, before any other window exists.
	/// It only tells the user to wait; the caller shows it, pumps messages once, and closes it.
	/// </summary>
	public class InitializingForm : BaseForm
	{
		private Label message;

		public InitializingForm()
		{
			this.message = new Label();
			this.message.Dock = DockStyle.Fill;
			this.message.TextAlign = ContentAlignment.MiddleCenter;
			this.message.Font = new Font(FontFamily.GenericSansSerif, 12f, FontStyle.Bold);
			this.message.Text = "Initializing VR...";

			this.Text = "Valvilio";
			this.ClientSize = new Size(320, 80);
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.ControlBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.TopMost = true;
			this.Controls.Add(this.message);
		}
	}
}
