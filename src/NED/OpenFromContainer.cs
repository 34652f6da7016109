using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Valvilio.NED
{
	/// <summary>
	/// Dialog that picks a file inside a container (GOB/GOO). It lists one folder of the
	/// container at a time ("[name]" entries are folders, ".." goes up), filtered by the masks of
	/// the filter chosen; OK (or a double click on a file) sets FileName.
	/// </summary>
	public class OpenFromContainer : Form
	{
		/// <summary>The picked file, as "container>path".</summary>
		public string FileName = string.Empty;

		/// <summary>The container shown; null until SetContainer.</summary>
		public ContainerFile Container;

		readonly List<string> masks = new List<string>();
		FileOperations.MaskedDirectoryControl dir;
		string containerName = string.Empty;

		ListBox LBFiles;
		ComboBox CBFilter;
		Label LBPath;
		Button BNOK, BNCancel;

		public OpenFromContainer()
		{
			InitializeComponent();
			dir = new FileOperations.MaskedDirectoryControl(LBFiles);
		}

		/// <summary>Opens the container; an error message and an empty list when it can't be read.</summary>
		public void SetContainer(string name)
		{
			containerName = name;
			Text = "Open from " + FileOperations.ExtractName(name);
			try
			{
				Container = FileOperations.OpenGameContainer(name);
			}
			catch (Exception ex)
			{
				Container = null;
				Utils.PanMessage(Utils.MessageType.Error, "Can't open " + name + ": " + ex.Message);
			}
			if (Container != null)
			{
				Container.ChDir(string.Empty);
				dir.SetDir(Container);
			}
			Fill();
		}

		/// <summary>
		/// Takes an open-dialog filter ("text|mask;mask|text|mask..."); the first entry is used.
		/// </summary>
		public void SetFilter(string filter)
		{
			masks.Clear();
			CBFilter.Items.Clear();
			string[] parts = (filter ?? string.Empty).Split('|');
			for (int i = 0; i + 1 < parts.Length; i += 2)
			{
				CBFilter.Items.Add(parts[i]);
				masks.Add(parts[i + 1]);
			}
			if (masks.Count == 0)
			{
				CBFilter.Items.Add("All files");
				masks.Add("*");
			}
			CBFilter.SelectedIndex = 0;
			Fill();
		}

		/// <summary>The entries shown, in order (folders as "[name]", ".." first below the root).</summary>
		public ListBox.ObjectCollection Entries
		{
			get { return LBFiles.Items; }
		}

		/// <summary>The mask of the filter chosen ("*" before SetFilter).</summary>
		public string Mask
		{
			get { return CBFilter.SelectedIndex >= 0 && CBFilter.SelectedIndex < masks.Count ? masks[CBFilter.SelectedIndex] : "*"; }
		}

		/// <summary>Shows the current folder of the container.</summary>
		void Fill()
		{
			if (Container == null)
			{
				LBFiles.Items.Clear();
				LBPath.Text = string.Empty;
				return;
			}
			dir.SetMask(Mask);
			if (!string.IsNullOrEmpty(Container.CurDir))
				LBFiles.Items.Insert(0, new FileOperations.MaskedDirectoryControl.ListEntry("..", null));
			LBPath.Text = FileOperations.ExtractName(containerName) + ">" + Container.CurDir;
		}

		/// <summary>Goes into a folder (".." goes up) of the current folder.</summary>
		public void EnterDir(string name)
		{
			if (Container == null)
				return;
			string cur = Container.CurDir ?? string.Empty;
			string target;
			if (name == "..")
			{
				int p = cur.LastIndexOf('\\');
				target = p == -1 ? string.Empty : cur.Substring(0, p);
			}
			else
			{
				target = string.IsNullOrEmpty(cur) ? name : cur + "\\" + name;
				// ChDir wants the folder as the container spells it.
				foreach (string d in Container.Dirs)
					if (d.Equals(target, StringComparison.InvariantCultureIgnoreCase))
						target = d;
			}
			Container.ChDir(target);
			Fill();
		}

		/// <summary>
		/// Picks the entry: a folder is entered (false), a file sets FileName (true).
		/// </summary>
		public bool Choose(FileOperations.MaskedDirectoryControl.ListEntry e)
		{
			if (e == null || Container == null)
				return false;
			if (e.FInfo == null)
			{
				EnterDir(e.Name);
				return false;
			}
			string cur = Container.CurDir ?? string.Empty;
			FileName = containerName + ">" + (cur.Length == 0 ? e.Name : cur + "\\" + e.Name);
			return true;
		}

		void LBFiles_DoubleClick(object sender, EventArgs e)
		{
			if (Choose(LBFiles.SelectedItem as FileOperations.MaskedDirectoryControl.ListEntry))
			{
				DialogResult = DialogResult.OK;
				Close();
			}
		}

		void BNOK_Click(object sender, EventArgs e)
		{
			if (Choose(LBFiles.SelectedItem as FileOperations.MaskedDirectoryControl.ListEntry))
			{
				DialogResult = DialogResult.OK;
				Close();
			}
		}

		void CBFilter_SelectedIndexChanged(object sender, EventArgs e)
		{
			Fill();
		}

		void InitializeComponent()
		{
			LBPath = new Label();
			LBFiles = new ListBox();
			CBFilter = new ComboBox();
			BNOK = new Button();
			BNCancel = new Button();
			SuspendLayout();
			LBPath.Location = new Point(8, 8);
			LBPath.Size = new Size(424, 18);
			LBPath.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			LBFiles.Name = "LBFiles";
			LBFiles.Location = new Point(8, 28);
			LBFiles.Size = new Size(424, 300);
			LBFiles.IntegralHeight = false;
			LBFiles.MultiColumn = true;
			LBFiles.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			LBFiles.DoubleClick += LBFiles_DoubleClick;
			CBFilter.Name = "CBFilter";
			CBFilter.DropDownStyle = ComboBoxStyle.DropDownList;
			CBFilter.Location = new Point(8, 338);
			CBFilter.Size = new Size(250, 21);
			CBFilter.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			CBFilter.SelectedIndexChanged += CBFilter_SelectedIndexChanged;
			BNOK.Text = "Open";
			BNOK.Location = new Point(276, 337);
			BNOK.Size = new Size(75, 23);
			BNOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			BNOK.Click += BNOK_Click;
			BNCancel.Text = "Cancel";
			BNCancel.DialogResult = DialogResult.Cancel;
			BNCancel.Location = new Point(357, 337);
			BNCancel.Size = new Size(75, 23);
			BNCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			ClientSize = new Size(440, 368);
			Controls.Add(LBPath);
			Controls.Add(LBFiles);
			Controls.Add(CBFilter);
			Controls.Add(BNOK);
			Controls.Add(BNCancel);
			AcceptButton = BNOK;
			CancelButton = BNCancel;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Name = "OpenFromContainer";
			Text = "Open from container";
			ResumeLayout(false);
		}
	}
}
