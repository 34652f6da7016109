/*
 * Copying from this grid yields only the text of the current row's second cell, or an empty
 * DataObject when that text is missing or empty.
 */
using System.Windows.Forms;

namespace Valvilio.NED
{
	public class NEDFieldsView : DataGridView
	{
		public override DataObject GetClipboardContent()
		{
			DataObject obj = new DataObject();
			string text = this.CurrentRow?.Cells[1].Value as string;
			if (!string.IsNullOrEmpty(text))
			{
				obj.SetText(text);
			}
			return obj;
		}
	}
}
