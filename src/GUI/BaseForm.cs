/*
 * Form base that skips handle creation once disposed and otherwise applies the application icon.
 */
using System.Windows.Forms;
using Valvilio.Properties;

namespace Valvilio.GUI
{
	public class BaseForm : Form
	{
		protected override void CreateHandle()
		{
			if (this.IsDisposed)
				return;
			base.CreateHandle();
			this.Icon = Resources.valvilio;
		}
	}
}
