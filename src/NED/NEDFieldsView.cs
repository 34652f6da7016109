using System.Windows.Forms;

namespace Valvilio.NED
{
	public class NEDFieldsView : DataGridView
	{
		/// <summary>
		/// Copy puts only the current row's second cell on the clipboard. It is empty when there is
		/// no row or the value is not a string.
		/// </summary>
		public override DataObject GetClipboardContent()
		{
			DataObject obj = new DataObject();
			obj.SetText(this.CurrentRow?.Cells[1].Value as string ?? string.Empty);
			return obj;
		}
	}
}
