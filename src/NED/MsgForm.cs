using System;
using System.Drawing;
using System.Windows.Forms;

namespace Valvilio.NED
{
	/// <summary>
	/// The "Messages" tab: the editor's message log. Utils.PanMessage appends to it.
	/// </summary>
	public class MsgForm : UserControl
	{
		/// <summary>Oldest lines are dropped beyond this many.</summary>
		public const int MaxMessages = 1000;

		ListBox LBMessages;
		ContextMenuStrip CMMessages;

		public MsgForm()
		{
			InitializeComponent();
		}

		/// <summary>The lines shown, oldest first.</summary>
		public ListBox.ObjectCollection Messages
		{
			get { return LBMessages.Items; }
		}

		/// <summary>
		/// Empties the log of the editor's Messages tab; does nothing while there is no editor.
		/// </summary>
		public static void Clear()
		{
			var f = GlobalVars.MsgForm;
			if (f != null)
				f.ClearMessages();
		}

		public void ClearMessages()
		{
			if (InvokeRequired)
			{
				BeginInvoke(new Action(ClearMessages));
				return;
			}
			LBMessages.Items.Clear();
		}

		/// <summary>
		/// Appends one line; may be called from any thread.
		/// </summary>
		public void AddMessage(Utils.MessageType type, string msg)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new Action<Utils.MessageType, string>(AddMessage), type, msg);
				return;
			}
			string prefix;
			switch (type)
			{
			case Utils.MessageType.Warning: prefix = "Warning: "; break;
			case Utils.MessageType.Error: prefix = "Error: "; break;
			default: prefix = string.Empty; break;
			}
			LBMessages.BeginUpdate();
			while (LBMessages.Items.Count >= MaxMessages)
				LBMessages.Items.RemoveAt(0);
			LBMessages.Items.Add(prefix + msg);
			LBMessages.TopIndex = LBMessages.Items.Count - 1;
			LBMessages.EndUpdate();
		}

		/// <summary>Brings the Messages tab to the front.</summary>
		public new void Show()
		{
			if (IsHandleCreated)
			{
				if (GlobalVars.NedMain != null)
					GlobalVars.NedMain.tabControl3.SelectedTab = GlobalVars.NedMain.tabMessages;
			}
			else
			{
				base.Show();
			}
		}

		void MIClear_Click(object sender, EventArgs e)
		{
			ClearMessages();
		}

		void MICopy_Click(object sender, EventArgs e)
		{
			if (LBMessages.Items.Count == 0)
				return;
			var sb = new System.Text.StringBuilder();
			foreach (object o in LBMessages.Items)
				sb.AppendLine(o.ToString());
			Clipboard.SetText(sb.ToString());
		}

		void InitializeComponent()
		{
			LBMessages = new ListBox();
			CMMessages = new ContextMenuStrip();
			SuspendLayout();
			CMMessages.Items.Add("Copy all", null, MICopy_Click);
			CMMessages.Items.Add("Clear", null, MIClear_Click);
			LBMessages.Dock = DockStyle.Fill;
			LBMessages.IntegralHeight = false;
			LBMessages.HorizontalScrollbar = true;
			LBMessages.Name = "LBMessages";
			LBMessages.ContextMenuStrip = CMMessages;
			Controls.Add(LBMessages);
			Name = "MsgForm";
			Size = new Size(423, 152);
			ResumeLayout(false);
		}
	}
}
