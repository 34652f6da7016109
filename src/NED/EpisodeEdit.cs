using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Valvilio.NED
{
	/// <summary>
	/// The "Episode" tab: edits the project's episode.jk (the title, the type and the list of
	/// levels, cutscenes and decisions the game plays in order). The file is read with the game's
	/// own Episode parser and written back in the same layout.
	/// </summary>
	public class EpisodeEdit : UserControl
	{
		public const string FileName = "episode.jk";

		/// <summary>The episode being edited; never null.</summary>
		public Episode Episode = NewEpisode();

		/// <summary>The file the episode was read from or is saved to; empty without a project.</summary>
		public string EpisodeFile = string.Empty;

		bool updating;

		TextBox EBTitle;
		ComboBox CBType;
		DataGridView DGEntries;
		Button BNAddLevel, BNRemove, BNSave;
		Label LBTitle, LBType;

		static readonly string[] Columns = { "Line", "CD", "Type", "File", "Light", "Dark", "GotoA", "GotoB" };

		public EpisodeEdit()
		{
			InitializeComponent();
			Fill();
		}

		static Episode NewEpisode()
		{
			return new Episode("New episode", Episode.EpisodeType.Singleplayer);
		}

		/// <summary>
		/// Reads episode.jk of the current project (GlobalVars.ProjectDir); an empty episode when
		/// there is no project or no file.
		/// </summary>
		public void LoadEpisode()
		{
			Episode = NewEpisode();
			EpisodeFile = string.Empty;
			if (!string.IsNullOrEmpty(GlobalVars.ProjectDir) && Directory.Exists(GlobalVars.ProjectDir))
			{
				EpisodeFile = Options.FindInDir(GlobalVars.ProjectDir, FileName) ?? Path.Combine(GlobalVars.ProjectDir, FileName);
				if (File.Exists(EpisodeFile))
				{
					try
					{
						using (FileStream fs = File.OpenRead(EpisodeFile))
							Episode = new Episode(fs);
					}
					catch (Exception ex)
					{
						Utils.PanMessage(Utils.MessageType.Warning, "Can't read " + EpisodeFile + ": " + ex.Message);
						Episode = NewEpisode();
					}
				}
			}
			Fill();
		}

		/// <summary>
		/// Renames the level file oldName to newFile in the episode. Names are compared without
		/// their folder and extension; the entry gets newFile's name as a .jkl, the file the game
		/// plays.
		/// </summary>
		public void UpdateLevelFile(string oldName, string newFile)
		{
			Store();
			string oldBase = Path.GetFileNameWithoutExtension(FileOperations.ExtractName(oldName ?? string.Empty));
			string newJkl = Path.GetFileNameWithoutExtension(FileOperations.ExtractName(newFile ?? string.Empty)) + ".jkl";
			foreach (Episode.Entry ent in Episode.Entries)
			{
				if (ent.Type != Episode.EntryType.Level)
					continue;
				if (Path.GetFileNameWithoutExtension(ent.File).Equals(oldBase, StringComparison.InvariantCultureIgnoreCase))
					ent.File = newJkl;
			}
			Fill();
		}

		/// <summary>
		/// Writes episode.jk into the project folder. A project without one gets an episode with
		/// its level as the only entry, so the project GOB can be played. Without a project folder
		/// nothing is written.
		/// </summary>
		public void Save()
		{
			Store();
			if (string.IsNullOrEmpty(GlobalVars.ProjectDir) || !Directory.Exists(GlobalVars.ProjectDir))
				return;
			if (string.IsNullOrEmpty(EpisodeFile) || !Path.GetDirectoryName(EpisodeFile).Equals(GlobalVars.ProjectDir.TrimEnd('\\', '/'), StringComparison.InvariantCultureIgnoreCase))
				EpisodeFile = Options.FindInDir(GlobalVars.ProjectDir, FileName) ?? Path.Combine(GlobalVars.ProjectDir, FileName);
			if (Episode.Entries.Count == 0 && GlobalVars.NedMain != null)
			{
				var ent = new Episode.Entry();
				ent.ID = 10;
				ent.CDSong = 1;
				ent.Level = 1;
				ent.Type = Episode.EntryType.Level;
				ent.File = GlobalVars.NedMain.ShortJKLName;
				ent.LightPow = 0;
				ent.DarkPow = 0;
				ent.GotoA = -1;
				ent.GotoB = -1;
				Episode.Entries.Add(ent);
				if (Episode.Title == "New episode")
					Episode.Title = Path.GetFileNameWithoutExtension(ent.File);
				Fill();
			}
			try
			{
				File.WriteAllText(EpisodeFile, Write(Episode));
			}
			catch (Exception ex)
			{
				Utils.PanMessage(Utils.MessageType.Error, "Can't save " + EpisodeFile + ": " + ex.Message);
			}
		}

		/// <summary>The episode.jk text of ep, in the layout the Episode parser reads.</summary>
		public static string Write(Episode ep)
		{
			CultureInfo ci = CultureInfo.InvariantCulture;
			var sb = new StringBuilder();
			sb.Append('"').Append((ep.Title ?? string.Empty).Replace("\"", "'")).Append("\"\r\n\r\n");
			sb.Append("TYPE ").Append(((int)ep.Type).ToString(ci)).Append("\r\n\r\n");
			sb.Append("SEQ ").Append(ep.Entries.Count.ToString(ci)).Append("\r\n\r\n");
			sb.Append("# <line>: <cd> <level> <type> <file> <lightpow> <darkpow> <gotoA> <gotoB>\r\n\r\n");
			foreach (Episode.Entry e in ep.Entries)
			{
				string type = e.Type == Episode.EntryType.Cutscene ? "CUT" : e.Type == Episode.EntryType.Decide ? "DECIDE" : "LEVEL";
				sb.AppendFormat(ci, "{0}: {1} {2} {3} {4} {5} {6} {7} {8}\r\n",
					e.ID, e.CDSong, e.Level, type, e.File, e.LightPow, e.DarkPow, e.GotoA, e.GotoB);
			}
			sb.Append("\r\nend\r\n");
			return sb.ToString();
		}

		/// <summary>Brings the Episode tab to the front.</summary>
		public new void Show()
		{
			if (IsHandleCreated)
			{
				if (GlobalVars.NedMain != null)
					GlobalVars.NedMain.tabControl1.SelectedTab = GlobalVars.NedMain.tabEpisode;
			}
			else
			{
				base.Show();
			}
		}

		/// <summary>Shows Episode in the controls.</summary>
		void Fill()
		{
			updating = true;
			EBTitle.Text = Episode.Title;
			CBType.SelectedItem = Episode.Type.ToString();
			if (CBType.SelectedIndex == -1)
				CBType.SelectedIndex = 0;
			DGEntries.Rows.Clear();
			foreach (Episode.Entry e in Episode.Entries)
			{
				string type = e.Type == Episode.EntryType.Cutscene ? "CUT" : e.Type == Episode.EntryType.Decide ? "DECIDE" : "LEVEL";
				DGEntries.Rows.Add(e.ID, e.CDSong, type, e.File, e.LightPow, e.DarkPow, e.GotoA, e.GotoB);
			}
			updating = false;
		}

		/// <summary>Takes the edits from the controls into Episode; rows with bad numbers keep their old values.</summary>
		void Store()
		{
			if (updating)
				return;
			Episode.Title = EBTitle.Text;
			Episode.EpisodeType t;
			if (CBType.SelectedItem != null && Enum.TryParse((string)CBType.SelectedItem, out t))
				Episode.Type = t;
			for (int i = 0; i < DGEntries.Rows.Count && i < Episode.Entries.Count; i++)
			{
				DataGridViewRow r = DGEntries.Rows[i];
				Episode.Entry e = Episode.Entries[i];
				int v;
				if (Int(r, 0, out v)) e.ID = v;
				if (Int(r, 1, out v)) e.CDSong = v;
				string type = Convert.ToString(r.Cells[2].Value) ?? string.Empty;
				e.Type = type.Equals("CUT", StringComparison.InvariantCultureIgnoreCase) ? Episode.EntryType.Cutscene
					: type.Equals("DECIDE", StringComparison.InvariantCultureIgnoreCase) ? Episode.EntryType.Decide : Episode.EntryType.Level;
				string file = (Convert.ToString(r.Cells[3].Value) ?? string.Empty).Trim();
				if (file.Length != 0 && file.IndexOf(' ') == -1) e.File = file;
				if (Int(r, 4, out v)) e.LightPow = v;
				if (Int(r, 5, out v)) e.DarkPow = v;
				if (Int(r, 6, out v)) e.GotoA = v;
				if (Int(r, 7, out v)) e.GotoB = v;
			}
		}

		static bool Int(DataGridViewRow r, int c, out int v)
		{
			return int.TryParse(Convert.ToString(r.Cells[c].Value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out v);
		}

		void BNAddLevel_Click(object sender, EventArgs e)
		{
			Store();
			var ent = new Episode.Entry();
			int last = 0;
			foreach (Episode.Entry x in Episode.Entries)
				last = Math.Max(last, x.ID);
			ent.ID = last + 10;
			ent.CDSong = 1;
			ent.Level = Episode.Entries.Count + 1;
			ent.Type = Episode.EntryType.Level;
			ent.File = GlobalVars.NedMain != null ? GlobalVars.NedMain.ShortJKLName : "untitled.jkl";
			ent.LightPow = 0;
			ent.DarkPow = 0;
			ent.GotoA = -1;
			ent.GotoB = -1;
			Episode.Entries.Add(ent);
			Fill();
		}

		void BNRemove_Click(object sender, EventArgs e)
		{
			Store();
			if (DGEntries.CurrentRow == null)
				return;
			int i = DGEntries.CurrentRow.Index;
			if (i >= 0 && i < Episode.Entries.Count)
				Episode.Entries.RemoveAt(i);
			Fill();
		}

		void BNSave_Click(object sender, EventArgs e)
		{
			if (string.IsNullOrEmpty(GlobalVars.ProjectDir))
			{
				MessageBox.Show("Save the project first");
				return;
			}
			Save();
		}

		void InitializeComponent()
		{
			LBTitle = new Label();
			EBTitle = new TextBox();
			LBType = new Label();
			CBType = new ComboBox();
			DGEntries = new DataGridView();
			BNAddLevel = new Button();
			BNRemove = new Button();
			BNSave = new Button();
			SuspendLayout();
			LBTitle.Text = "Title";
			LBTitle.Location = new Point(4, 7);
			LBTitle.Size = new Size(40, 16);
			EBTitle.Name = "EBTitle";
			EBTitle.Location = new Point(46, 4);
			EBTitle.Size = new Size(200, 20);
			EBTitle.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			LBType.Text = "Type";
			LBType.Location = new Point(4, 33);
			LBType.Size = new Size(40, 16);
			CBType.Name = "CBType";
			CBType.DropDownStyle = ComboBoxStyle.DropDownList;
			CBType.Items.AddRange(Enum.GetNames(typeof(Episode.EpisodeType)));
			CBType.Location = new Point(46, 30);
			CBType.Size = new Size(140, 21);
			DGEntries.Name = "DGEntries";
			DGEntries.Location = new Point(4, 58);
			DGEntries.Size = new Size(244, 400);
			DGEntries.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			DGEntries.AllowUserToAddRows = false;
			DGEntries.RowHeadersVisible = false;
			DGEntries.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
			foreach (string c in Columns)
				DGEntries.Columns.Add("C" + c, c);
			BNAddLevel.Text = "Add level";
			BNAddLevel.Location = new Point(4, 464);
			BNAddLevel.Size = new Size(76, 23);
			BNAddLevel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			BNAddLevel.Click += BNAddLevel_Click;
			BNRemove.Text = "Remove";
			BNRemove.Location = new Point(86, 464);
			BNRemove.Size = new Size(76, 23);
			BNRemove.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			BNRemove.Click += BNRemove_Click;
			BNSave.Text = "Save";
			BNSave.Location = new Point(168, 464);
			BNSave.Size = new Size(76, 23);
			BNSave.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			BNSave.Click += BNSave_Click;
			Controls.Add(LBTitle);
			Controls.Add(EBTitle);
			Controls.Add(LBType);
			Controls.Add(CBType);
			Controls.Add(DGEntries);
			Controls.Add(BNAddLevel);
			Controls.Add(BNRemove);
			Controls.Add(BNSave);
			Name = "EpisodeEdit";
			Size = new Size(252, 492);
			ResumeLayout(false);
		}
	}
}
