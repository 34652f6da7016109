using System;
using System.Windows.Forms;

namespace Valvilio.NED
{
	/// <summary>
	/// The settings dialog, and the loading and saving of the settings shared by the game and the
	/// editor.
	/// </summary>
	public class Options : Form
	{
		/// <summary>Loads the settings; false aborts start-up.</summary>
		public static bool LoadSettings()
		{
			return true;
		}

		public static void SaveSettings(bool editor)
		{
			return;
		}

		/// <summary>Switches the editor between the JK and the MOTS game.</summary>
		public static void SetMOTS(bool mots)
		{
			throw new NotImplementedException();
		}

		public static void Download(string url, string[] files, string destDir, StartupSplash owner, bool quiet)
		{
			throw new NotImplementedException();
		}
	}
}
