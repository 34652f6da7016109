using System;
using System.Windows.Forms;

namespace Valvilio.NED
{
	/// <summary>
	/// The "Episode" tab: edits the project's episode.jk.
	/// </summary>
	public class EpisodeEdit : UserControl
	{
		/// <summary>Renames the level file oldName to newFile in the episode.</summary>
		public void UpdateLevelFile(string oldName, string newFile)
		{
			throw new NotImplementedException();
		}

		public void Save()
		{
			throw new NotImplementedException();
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
	}
}
