using System;
using System.Windows.Forms;
using Valvilio.GUI;

namespace Valvilio.NED
{
	/// <summary>
	/// Base of the editor's tool windows (UrqForm). While AllowClose is false, closing a tool
	/// window by the user only hides it, so it keeps its state and can be shown again; the editor
	/// sets AllowClose when it closes itself.
	/// </summary>
	public class SubForm : BaseForm
	{
		public static bool AllowClose;

		public SubForm()
		{
			ShowInTaskbar = false;
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (!AllowClose && e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				Hide();
				return;
			}
			base.OnFormClosing(e);
		}
	}
}
