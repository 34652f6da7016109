/*
 * Shows an open-file dialog, and when the chosen file is a container, a second OpenFromContainer
 * dialog given that path and the same filter. Cancelling the second dialog returns to the first.
 * filepath seeds the first dialog and receives the result only when true is returned.
 */
using System.Windows.Forms;

namespace Valvilio.NED
{
	public static class FileDialogs
	{
		public static bool Execute(string filter, ref string filepath)
		{
			OpenFileDialog fd = new OpenFileDialog();
			fd.Filter = filter;
			
			fd.FileName = filepath;
			
			while (true)
				{					
				if (fd.ShowDialog () != DialogResult.OK)
					return false;
				if (FileOperations.IsContainer (fd.FileName))
					{
					OpenFromContainer o = new OpenFromContainer ();
					o.SetContainer (fd.FileName);
					o.SetFilter (filter);
					if (o.ShowDialog ()==DialogResult.OK)
						{
						filepath = o.FileName;
						return true;
						}
					}
				else
					{
					filepath = fd.FileName;
					return true;
					}
				}
			}
    }
}
