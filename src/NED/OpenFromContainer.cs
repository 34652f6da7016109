using System;
using System.Windows.Forms;

namespace Valvilio.NED
{
	/// <summary>
	/// Dialog that picks a file inside a container (GOB/GOO).
	/// </summary>
	public class OpenFromContainer : Form
	{
		/// <summary>The picked file, as "container>path".</summary>
		public string FileName = string.Empty;

		public void SetContainer(string name)
		{
			throw new NotImplementedException();
		}

		public void SetFilter(string filter)
		{
			throw new NotImplementedException();
		}
	}
}
