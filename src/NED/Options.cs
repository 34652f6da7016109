/*
 * Loads, saves and edits the editor settings, which are public static members of GlobalVars
 * reached by reflection through the names in SettingNames. LoadSettings parses the stored
 * "Name=Value" lines through SetSetting and ParseValue, and SaveSettings writes every name back
 * through GetSetting and FormatValue, so the two text forms must stay matched. Both call
 * FindGameFiles, which derives GameDir and the archive paths from IsMOTS and the game folders. The
 * dialog builds controls keyed by member name, copies GlobalVars into them on open and, on OK,
 * checks the number and folder entries before writing anything back and saving at once.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using Valvilio.Properties;

namespace Valvilio.NED
{
	/// <summary>
	/// The settings dialog, and the loading and saving of the settings shared by the game and the
	/// editor.
	/// The settings are the GlobalVars fields listed in SettingNames. They are kept as "Name=Value"
	/// lines in the user setting Settings.Default.NED, which Program saves at exit; the game reads
	/// the game folders (JKDir, MOTSDir, DWDir, IJIFDir) from there too.
	/// </summary>
	public class Options : Form
	{
		/// <summary>
		/// The GlobalVars fields and properties that are saved. Values are written with the
		/// invariant culture; enums by name, Color4 as "r g b a", Rectangle as "x y w h".
		/// </summary>
		public static readonly string[] SettingNames =
		{
			"MWinPos", "MWMaxed", "CFOnTop", "Recent1", "Recent2", "Recent3", "Recent4",
			"ShowInfo", "ShowWarnings", "IsMOTS",
			"P3DOnTop", "P3DFullLit", "P3DColoredLights", "P3DGamma", "P3DVisLayers", "P3DThings",
			"AutoSave", "SaveInterval",
			"ValvilioNeo", "ValvilioSyncCameras", "ValvilioMini", "ValvilioNoPrecache",
			"NewOnFloor", "UndoEnabled", "MoveFrames", "GOBSmart", "CheckOverlaps", "NewLightCalc",
			"ConfirmRevert", "CalculateLightsAuto", "MapRot",
			"JKDir", "MOTSDir", "IJIFDir", "DWDir",
			"ThingView", "DefMSelMode", "GridSize", "P3DStep", "PerpStep", "TXStep", "TXRotStep", "TXScaleStep",
			"DefGridStep", "DefGridLine", "DefGridDot", "DefShape", "DefGridSize", "GridMoveStep",
			"DefTXStep", "DefTXRotStep", "DefTXScaleStep", "DefPerpStep", "DefP3DStep",
			"clMapBack", "clMapGeo", "clMapGeoBack", "clMapSel", "clMapSelBack", "clGrid", "clVertex",
			"clThing", "clFrame", "clLight", "clMSel", "clMSelBack", "clSelMsel", "clSelMselBack",
			"clGridX", "clGridY", "clExtra",
		};

		/// <summary>
		/// Returns the stored line collection, creating an empty one on first use so callers can
		/// enumerate it without a null check.
		/// </summary>
		static StringCollection GetStore()
		{
			if (Settings.Default.NED == null)
				Settings.Default.NED = new StringCollection();
			return Settings.Default.NED;
		}

		/// <summary>
		/// Loads the settings; false aborts start-up. That happens only when the stored settings
		/// cannot be read and the user declines to start over with the defaults.
		/// </summary>
		public static bool LoadSettings()
		{
			StringCollection store;
			// A failure reading the store asks the user: No stops start-up, Yes resets the
			// settings to an empty list, and a failed reset still goes on with an empty list held
			// only in memory.
			try
			{
				store = GetStore();
			}
			catch (Exception ex)
			{
				Log.Error("Settings could not be read: " + ex.Message);
				if (MessageBox.Show("The settings could not be read:\n" + ex.Message + "\n\nStart with the default settings?",
						"Settings", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
					return false;
				try
				{
					Settings.Default.Reset();
					Settings.Default.NED = new StringCollection();
					store = Settings.Default.NED;
				}
				catch (Exception ex2)
				{
					Log.Error("Settings could not be reset: " + ex2.Message);
					store = new StringCollection();
				}
			}

			// Each line is split at its first '=', so a value may hold '=' itself: "Recent1=a=b"
			// sets Recent1 to "a=b". Lines with no name, no '=' or a name outside SettingNames are
			// skipped, and when a name repeats, the last valid line wins.
			foreach (string line in store)
			{
				if (string.IsNullOrEmpty(line))
					continue;
				int eq = line.IndexOf('=');
				if (eq <= 0)
					continue;
				string name = line.Substring(0, eq);
				if (Array.IndexOf(SettingNames, name) == -1)
					continue;
				string value = line.Substring(eq + 1);
				// A value that fails to parse leaves the member as it was, so its default stays.
				if (!SetSetting(name, value))
					Log.Warning("Setting " + name + " has a bad value \"" + value + "\", the default is kept");
			}
			// Run after the loop so the archive paths follow the loaded IsMOTS and game folders.
			FindGameFiles();
			return true;
		}

		/// <summary>
		/// Writes the settings into the store. With flush the settings file is written at once;
		/// otherwise it is written when the program ends (Program saves Settings.Default).
		/// </summary>
		public static void SaveSettings(bool flush)
		{
			// Refreshes GameDir and the archive paths before the settings are written.
			FindGameFiles();
			var lines = new StringCollection();
			foreach (string name in SettingNames)
				lines.Add(name + "=" + GetSetting(name));
			try
			{
				// Replacing the whole collection drops any stored line whose name is no longer in
				// SettingNames.
				Settings.Default.NED = lines;
				if (flush)
					Settings.Default.Save();
			}
			catch (Exception ex)
			{
				Log.Error("Settings could not be saved: " + ex.Message);
			}
		}

		/// <summary>The saved text of one setting.</summary>
		public static string GetSetting(string name)
		{
			object v;
			Type t;
			// An unknown name gives an empty string rather than an error.
			if (!GetMember(name, out v, out t))
				return string.Empty;
			return FormatValue(v);
		}

		/// <summary>Sets one setting from its saved text; false when the text does not fit.</summary>
		public static bool SetSetting(string name, string value)
		{
			object v;
			Type t;
			if (!GetMember(name, out v, out t))
				return false;
			object nv;
			if (!ParseValue(t, value, out nv))
				return false;
			// GetMember has already found either a public static field or a readable and writable
			// property, so when no field matches, the property lookup below finds one.
			FieldInfo f = typeof(GlobalVars).GetField(name, BindingFlags.Public | BindingFlags.Static);
			if (f != null)
			{
				f.SetValue(null, nv);
				return true;
			}
			PropertyInfo p = typeof(GlobalVars).GetProperty(name, BindingFlags.Public | BindingFlags.Static);
			p.SetValue(null, nv, null);
			return true;
		}

		/// <summary>
		/// Looks a name up among the public static members of GlobalVars, fields first; a property
		/// counts only when it can be both read and written, since loading must set what saving
		/// reads. Returns the current value and the declared type that ParseValue needs.
		/// </summary>
		static bool GetMember(string name, out object value, out Type type)
		{
			FieldInfo f = typeof(GlobalVars).GetField(name, BindingFlags.Public | BindingFlags.Static);
			if (f != null)
			{
				value = f.GetValue(null);
				type = f.FieldType;
				return true;
			}
			PropertyInfo p = typeof(GlobalVars).GetProperty(name, BindingFlags.Public | BindingFlags.Static);
			if (p != null && p.CanRead && p.CanWrite)
			{
				value = p.GetValue(null, null);
				type = p.PropertyType;
				return true;
			}
			value = null;
			type = null;
			return false;
		}

		/// <summary>
		/// Turns a value into the text ParseValue reads back: doubles with the round-trip "R"
		/// format so no digits are lost, bools as "1" or "0", and Color4 and Rectangle as four
		/// space-separated numbers, e.g. a Rectangle at 10,20 sized 640 by 480 gives "10 20 640
		/// 480". Everything else goes through Convert with the invariant culture, which gives an
		/// enum its member name.
		/// </summary>
		static string FormatValue(object v)
		{
			CultureInfo ci = CultureInfo.InvariantCulture;
			if (v == null)
				return string.Empty;
			if (v is double)
				return ((double)v).ToString("R", ci);
			if (v is bool)
				return (bool)v ? "1" : "0";
			if (v is Color4)
			{
				Color4 c = (Color4)v;
				return string.Join(" ", c.r.ToString("R", ci), c.g.ToString("R", ci), c.b.ToString("R", ci), c.a.ToString("R", ci));
			}
			if (v is Rectangle)
			{
				Rectangle r = (Rectangle)v;
				return string.Join(" ", r.X.ToString(ci), r.Y.ToString(ci), r.Width.ToString(ci), r.Height.ToString(ci));
			}
			return Convert.ToString(v, ci);
		}

		/// <summary>
		/// Parses text into a value of type t; false, with result left null, for text that doesn't
		/// fit or a type not handled here.
		/// </summary>
		static bool ParseValue(Type t, string s, out object result)
		{
			CultureInfo ci = CultureInfo.InvariantCulture;
			result = null;
			s = s ?? string.Empty;
			if (t == typeof(string))
			{
				result = s;
				return true;
			}
			if (t == typeof(bool))
			{
				// Accepts "1", "0", "true" or "false" in any case with surrounding spaces;
				// anything else leaves result null, so false is returned.
				string l = s.Trim().ToLowerInvariant();
				if (l == "1" || l == "true") result = true;
				else if (l == "0" || l == "false") result = false;
				return result != null;
			}
			if (t == typeof(int))
			{
				int i;
				if (!int.TryParse(s.Trim(), NumberStyles.Integer, ci, out i)) return false;
				result = i;
				return true;
			}
			if (t == typeof(double))
			{
				double d;
				// NaN and infinities are rejected even though double.TryParse accepts them.
				if (!double.TryParse(s.Trim(), NumberStyles.Float, ci, out d) || double.IsNaN(d) || double.IsInfinity(d)) return false;
				result = d;
				return true;
			}
			if (t.IsEnum)
			{
				string n = s.Trim();
				// Names only: the two versions of some editor enums number their members differently.
				foreach (string en in Enum.GetNames(t))
				{
					// Matching ignores case; Enum.Parse is then given the member's exact spelling.
					if (en.Equals(n, StringComparison.InvariantCultureIgnoreCase))
					{
						result = Enum.Parse(t, en);
						return true;
					}
				}
				return false;
			}
			if (t == typeof(Color4) || t == typeof(Rectangle))
			{
				// Runs of spaces count as one separator, but exactly four numbers are needed: "1 2
				// 3" fails.
				string[] parts = s.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length != 4) return false;
				if (t == typeof(Color4))
				{
					var c = new double[4];
					for (int i = 0; i < 4; i++)
						if (!double.TryParse(parts[i], NumberStyles.Float, ci, out c[i])) return false;
					result = new Color4(c[0], c[1], c[2], c[3]);
				}
				else
				{
					var c = new int[4];
					for (int i = 0; i < 4; i++)
						if (!int.TryParse(parts[i], NumberStyles.Integer, ci, out c[i])) return false;
					result = new Rectangle(c[0], c[1], c[2], c[3]);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Finds a file or folder in dir by name, ignoring case (game folders copied to Linux keep
		/// whatever case they had). Returns null when there is none.
		/// </summary>
		public static string FindInDir(string dir, string name)
		{
			// A missing or empty folder gives null, which lets FindGameFile pass a missing
			// subfolder along without its own check.
			if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
				return null;
			// The exact spelling is tried first, which avoids listing the folder when the case
			// already matches.
			string direct = Path.Combine(dir, name);
			if (File.Exists(direct) || Directory.Exists(direct))
				return direct;
			try
			{
				// Otherwise the first entry whose name matches ignoring case is returned; a folder
				// that can't be listed counts as having no match.
				foreach (string e in Directory.GetFileSystemEntries(dir))
					if (Path.GetFileName(e).Equals(name, StringComparison.InvariantCultureIgnoreCase))
						return e;
			}
			catch (Exception)
			{
			}
			return null;
		}

		/// <summary>
		/// Returns the first of names that exists as a file in subdir of gameDir, trying them in
		/// order, so "res1hi.gob" wins over "res1low.gob" when both are there. An empty subdir
		/// searches gameDir itself; a missing subdir or no match gives an empty string.
		/// </summary>
		static string FindGameFile(string gameDir, string subdir, params string[] names)
		{
			string dir = string.IsNullOrEmpty(subdir) ? gameDir : FindInDir(gameDir, subdir);
			foreach (string n in names)
			{
				string f = FindInDir(dir, n);
				if (f != null && File.Exists(f))
					return f;
			}
			return string.Empty;
		}

		/// <summary>
		/// Sets GameDir from IsMOTS and the full paths of the game's resource and episode
		/// archives (res1_gob ... mp3_gob); each is empty when the file is not there.
		/// </summary>
		public static void FindGameFiles()
		{
			// GameDir follows IsMOTS, so IsMOTS must be set before this call.
			GlobalVars.GameDir = GlobalVars.IsMOTS ? GlobalVars.MOTSDir : GlobalVars.JKDir;
			string gd = GlobalVars.GameDir;
			if (GlobalVars.IsMOTS)
			{
				GlobalVars.res1_gob = FindGameFile(gd, "Resource", "jkmsndlo.goo");
				GlobalVars.res2_gob = FindGameFile(gd, "Resource", "jkmres.goo");
				GlobalVars.sp_gob = FindGameFile(gd, "Episode", "jkm.goo");
				GlobalVars.mp1_gob = FindGameFile(gd, "Episode", "jkm_kfy.goo");
				GlobalVars.mp2_gob = FindGameFile(gd, "Episode", "jkm_mp.goo");
				GlobalVars.mp3_gob = FindGameFile(gd, "Episode", "jkm_saber.goo");
			}
			else
			{
				GlobalVars.res1_gob = FindGameFile(gd, "Resource", "res1hi.gob", "res1low.gob");
				GlobalVars.res2_gob = FindGameFile(gd, "Resource", "res2.gob");
				GlobalVars.sp_gob = FindGameFile(gd, "Episode", "jk1.gob");
				GlobalVars.mp1_gob = FindGameFile(gd, "Episode", "jk1ctf.gob");
				GlobalVars.mp2_gob = FindGameFile(gd, "Episode", "jk1mp.gob");
				// The JK branch has no third multiplayer archive, so mp3_gob is cleared rather
				// than keeping a MOTS path.
				GlobalVars.mp3_gob = string.Empty;
			}
		}

		/// <summary>
		/// Switches the editor between the JK and the MOTS game: the game folder and its archives,
		/// the project-type indicator, the templates and the resources.
		/// </summary>
		public static void SetMOTS(bool mots)
		{
			// The globals are switched first; with no main window nothing else is refreshed.
			GlobalVars.IsMOTS = mots;
			FindGameFiles();
			NedMain ned = GlobalVars.NedMain;
			if (ned == null)
				return;
			ned.isMots = mots;
			GlobalVars.Level.mots = mots;
			ned.SetMotsIndicator();
			// While the game runs inside the editor the resources are the game's; the editor
			// takes its own again when the game ends (SaveJKLGOBandTestValvilio1_Click).
			if (!ValvilioMain.ValvilioRunning)
				ned.LoadGOBResources();
			ned.LoadTemplates();
		}

		/// <summary>
		/// Downloads url + each file name into destDir, showing the progress on the owner's title.
		/// Unless quiet, a failure is reported in a message box; it never throws.
		/// </summary>
		public static void Download(string url, string[] files, string destDir, StartupSplash owner, bool quiet)
		{
			// The owner's title is kept so the finally block can restore it whether or not a
			// download fails.
			string oldTitle = owner != null ? owner.Text : null;
			try
			{
				if (!Directory.Exists(destDir))
					Directory.CreateDirectory(destDir);
				using (var wc = new WebClient())
				{
					// Files are fetched one after another; the first failure ends the loop, so
					// later files are not tried and earlier ones stay downloaded.
					for (int i = 0; i < files.Length; i++)
					{
						if (owner != null)
						{
							owner.Text = "Downloading " + files[i] + " (" + (i + 1) + "/" + files.Length + ")";
							owner.Update();
						}
						// A slash is added only when url lacks one: "base" and "a.gob" give
						// "base/a.gob", and "base/" gives the same.
						string src = url.EndsWith("/") ? url + files[i] : url + "/" + files[i];
						// Only the file-name part is kept, so each file lands directly in destDir.
						string dst = Path.Combine(destDir, Path.GetFileName(files[i]));
						// Downloaded next to the target first, so a broken transfer leaves the old
						// file in place.
						string tmp = dst + ".part";
						wc.DownloadFile(src, tmp);
						// File.Move does not overwrite, so an older copy is deleted first.
						if (File.Exists(dst))
							File.Delete(dst);
						File.Move(tmp, dst);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("Download from " + url + " failed: " + ex.Message);
				if (!quiet)
					MessageBox.Show("The download failed:\n" + ex.Message, "Download", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				if (owner != null)
					owner.Text = oldTitle;
			}
		}

		////////////////
		// THE DIALOG
		////////////////

		TabControl tabs;
		Button BNOK, BNCancel;
		/// <summary>
		/// Controls are keyed by GlobalVars member name, so LoadFromGlobals and ApplyToGlobals can
		/// pass each key straight to GetSetting and SetSetting.
		/// </summary>
		readonly Dictionary<string, TextBox> dirBoxes = new Dictionary<string, TextBox>();
		readonly Dictionary<string, CheckBox> checks = new Dictionary<string, CheckBox>();
		readonly Dictionary<string, TextBox> numbers = new Dictionary<string, TextBox>();
		readonly Dictionary<string, Panel> colors = new Dictionary<string, Panel>();
		ComboBox CBMapRot, CBThingView, CBMSelMode;

		/// <summary>
		/// Each row pairs a GlobalVars member name with the check-box label AddChecks shows.
		/// </summary>
		static readonly string[][] CheckTexts =
		{
			new[] { "ShowInfo", "Show info messages" },
			new[] { "ShowWarnings", "Show warnings" },
			new[] { "UndoEnabled", "Enable undo" },
			new[] { "MoveFrames", "Moving a thing moves its frames" },
			new[] { "NewOnFloor", "New things are put on the floor" },
			new[] { "GOBSmart", "Smart GOB (only the used files)" },
			new[] { "CheckOverlaps", "Consistency check looks for overlapping sectors" },
			new[] { "ConfirmRevert", "Confirm revert to saved" },
			new[] { "CalculateLightsAuto", "Calculate lighting automatically" },
			new[] { "NewLightCalc", "New light calculation" },
			new[] { "AutoSave", "Autosave the project" },
			new[] { "CFOnTop", "Placed cogs window on top" },
		};

		static readonly string[][] PreviewChecks =
		{
			new[] { "P3DOnTop", "3D preview on top" },
			new[] { "P3DFullLit", "Full bright" },
			new[] { "P3DColoredLights", "Coloured lights" },
			new[] { "P3DVisLayers", "Only visible layers" },
			new[] { "P3DThings", "Show things" },
		};

		static readonly string[][] GameChecks =
		{
			new[] { "ValvilioNeo", "Run with -neo" },
			new[] { "ValvilioSyncCameras", "Sync the game camera with the 3D preview" },
			new[] { "ValvilioMini", "Small game window" },
			new[] { "ValvilioNoPrecache", "Do not precache" },
		};

		static readonly string[][] DirTexts =
		{
			new[] { "JKDir", "JK folder" },
			new[] { "MOTSDir", "MOTS folder" },
			new[] { "DWDir", "DW folder" },
			new[] { "IJIFDir", "IJIF folder" },
		};

		static readonly string[][] NumberTexts =
		{
			new[] { "SaveInterval", "Autosave interval (s)" },
			new[] { "P3DGamma", "Preview gamma" },
			new[] { "P3DStep", "Preview move step" },
		};

		public Options()
		{
			// The controls and their dictionaries must exist before LoadFromGlobals fills them.
			InitializeComponent();
			LoadFromGlobals();
		}

		/// <summary>Fills the controls from GlobalVars.</summary>
		void LoadFromGlobals()
		{
			foreach (var kv in dirBoxes) kv.Value.Text = GetSetting(kv.Key);
			// Check boxes compare with "1" because FormatValue writes bools that way.
			foreach (var kv in checks) kv.Value.Checked = GetSetting(kv.Key) == "1";
			foreach (var kv in numbers) kv.Value.Text = GetSetting(kv.Key);
			foreach (var kv in colors)
			{
				object v; Type t;
				GetMember(kv.Key, out v, out t);
				// Each colour name is read straight from its member as a Color4.
				kv.Value.BackColor = (Color)(Color4)v;
			}
			// The combos hold enum names from Enum.GetNames, so the current value's name selects
			// the matching item.
			CBMapRot.SelectedItem = GlobalVars.MapRot.ToString();
			CBThingView.SelectedItem = GlobalVars.ThingView.ToString();
			CBMSelMode.SelectedItem = GlobalVars.DefMSelMode.ToString();
		}

		/// <summary>
		/// Checks the entries and copies them into GlobalVars; false (with a message) when an
		/// entry is bad, and then nothing is changed.
		/// </summary>
		public bool ApplyToGlobals()
		{
			// Every number and folder is checked before anything is written, so a bad one leaves
			// GlobalVars as it was. Numbers parse with their member's own type and must not be
			// negative: "-5" is rejected, and "2.5" passes only for a double member.
			foreach (var kv in numbers)
			{
				object v; Type t; object nv;
				GetMember(kv.Key, out v, out t);
				if (!ParseValue(t, kv.Value.Text.Trim(), out nv) || Convert.ToDouble(nv, CultureInfo.InvariantCulture) < 0)
				{
					MessageBox.Show(this, "Bad value: " + kv.Value.Text, "Options");
					kv.Value.Focus();
					return false;
				}
			}
			foreach (var kv in dirBoxes)
			{
				string d = kv.Value.Text.Trim();
				// An empty folder entry is allowed; a non-empty one must exist.
				if (d.Length != 0 && !Directory.Exists(d))
				{
					MessageBox.Show(this, "No such folder: " + d, "Options");
					kv.Value.Focus();
					return false;
				}
			}
			// All entries have passed the checks above, so the writes follow.
			foreach (var kv in dirBoxes) SetSetting(kv.Key, kv.Value.Text.Trim());
			foreach (var kv in checks) SetSetting(kv.Key, kv.Value.Checked ? "1" : "0");
			foreach (var kv in numbers) SetSetting(kv.Key, kv.Value.Text.Trim());
			// Colours are set through the field, converting the panel colour to Color4.
			foreach (var kv in colors)
				typeof(GlobalVars).GetField(kv.Key).SetValue(null, new Color4(kv.Value.BackColor));
			// Combo items are enum names, which SetSetting parses back by name.
			SetSetting("MapRot", (string)CBMapRot.SelectedItem);
			SetSetting("ThingView", (string)CBThingView.SelectedItem);
			SetSetting("DefMSelMode", (string)CBMSelMode.SelectedItem);
			return true;
		}

		void BNOK_Click(object sender, EventArgs e)
		{
			bool wasMots = GlobalVars.IsMOTS;
			// Both folders are joined into one string so a single comparison tells whether either
			// changed.
			string oldDir = GlobalVars.JKDir + "|" + GlobalVars.MOTSDir;
			if (!ApplyToGlobals())
				return;
			// Writes the settings file at once rather than at exit.
			SaveSettings(true);
			NedMain ned = GlobalVars.NedMain;
			if (ned != null)
			{
				ned.UpdateSaveTimer();
				ned.SetMSelMode(GlobalVars.DefMSelMode);
				// SetThingView is called only once the main window has been created.
				if (ned.Created)
					ned.SetThingView(GlobalVars.ThingView);
				// A changed game folder needs the archives, resources and templates reloaded;
				// IsMOTS is passed as it was before OK.
				if (oldDir != GlobalVars.JKDir + "|" + GlobalVars.MOTSDir)
					SetMOTS(wasMots);
				if (GlobalVars.Preview3D != null)
					GlobalVars.Preview3D.ReloadLevel();
			}
			DialogResult = DialogResult.OK;
			Close();
		}

		void BNBrowse_Click(object sender, EventArgs e)
		{
			// The Browse button's Tag holds its row's text box, set when the row is built.
			var tb = (TextBox)((Button)sender).Tag;
			using (var fbd = new FolderBrowserDialog())
			{
				fbd.ShowNewFolderButton = false;
				if (Directory.Exists(tb.Text))
					fbd.SelectedPath = tb.Text;
				if (fbd.ShowDialog(this) == DialogResult.OK)
					tb.Text = fbd.SelectedPath;
			}
		}

		void Color_Click(object sender, EventArgs e)
		{
			// The panel's BackColor holds the picked colour until ApplyToGlobals reads it; Cancel
			// in the colour dialog leaves it unchanged.
			var p = (Panel)sender;
			using (var cd = new ColorDialog())
			{
				cd.Color = p.BackColor;
				cd.FullOpen = true;
				if (cd.ShowDialog(this) == DialogResult.OK)
					p.BackColor = cd.Color;
			}
		}

		TabPage AddPage(string text)
		{
			var tp = new TabPage(text);
			tp.AutoScroll = true;
			tabs.TabPages.Add(tp);
			return tp;
		}

		/// <summary>
		/// Adds one check box per row, 22 pixels apart starting at y, registers each in checks
		/// under its member name, and returns the y below the last.
		/// </summary>
		int AddChecks(TabPage tp, string[][] list, int y)
		{
			foreach (string[] c in list)
			{
				var cb = new CheckBox();
				cb.Text = c[1];
				cb.Name = "CB" + c[0];
				cb.Location = new Point(12, y);
				cb.Size = new Size(380, 20);
				tp.Controls.Add(cb);
				checks[c[0]] = cb;
				y += 22;
			}
			return y;
		}

		/// <summary>
		/// Adds a label and a text box registered in numbers, returning y 26 pixels lower for the
		/// next row.
		/// </summary>
		int AddNumber(TabPage tp, string name, string text, int y)
		{
			var lb = new Label();
			lb.Text = text;
			lb.Location = new Point(12, y + 3);
			lb.Size = new Size(170, 18);
			var tb = new TextBox();
			tb.Name = "TB" + name;
			tb.Location = new Point(190, y);
			tb.Size = new Size(80, 20);
			tp.Controls.Add(lb);
			tp.Controls.Add(tb);
			numbers[name] = tb;
			return y + 26;
		}

		/// <summary>
		/// Returns the combo rather than the next y, so the caller advances y itself; it is not put
		/// in a dictionary and is reached through its own field.
		/// </summary>
		ComboBox AddCombo(TabPage tp, string text, Type enumType, int y)
		{
			var lb = new Label();
			lb.Text = text;
			lb.Location = new Point(12, y + 3);
			lb.Size = new Size(170, 18);
			var cb = new ComboBox();
			cb.DropDownStyle = ComboBoxStyle.DropDownList;
			cb.Items.AddRange(Enum.GetNames(enumType));
			cb.Location = new Point(190, y);
			cb.Size = new Size(120, 21);
			tp.Controls.Add(lb);
			tp.Controls.Add(cb);
			return cb;
		}

		/// <summary>
		/// Builds four pages; on the Colors page each SettingNames entry starting with "cl" gets a
		/// label without that prefix and a clickable panel, rows 26 pixels apart, moving to a new
		/// column 200 pixels right once y passes 360.
		/// </summary>
		void InitializeComponent()
		{
			SuspendLayout();
			tabs = new TabControl();
			tabs.Location = new Point(8, 8);
			tabs.Size = new Size(424, 420);
			tabs.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

			// Game folders
			TabPage tp = AddPage("Game folders");
			int y = 12;
			foreach (string[] d in DirTexts)
			{
				var lb = new Label();
				lb.Text = d[1];
				lb.Location = new Point(12, y + 3);
				lb.Size = new Size(80, 18);
				var tb = new TextBox();
				tb.Name = "TB" + d[0];
				tb.Location = new Point(96, y);
				tb.Size = new Size(232, 20);
				var bn = new Button();
				bn.Text = "Browse...";
				bn.Location = new Point(334, y - 1);
				bn.Size = new Size(72, 22);
				bn.Tag = tb;
				bn.Click += BNBrowse_Click;
				tp.Controls.Add(lb);
				tp.Controls.Add(tb);
				tp.Controls.Add(bn);
				dirBoxes[d[0]] = tb;
				y += 30;
			}

			// Editor
			tp = AddPage("Editor");
			y = AddChecks(tp, CheckTexts, 8);
			y = AddNumber(tp, "SaveInterval", "Autosave interval (s)", y + 4);
			CBMapRot = AddCombo(tp, "Map rotation", typeof(GlobalVars.MapRotation), y);
			y += 26;
			CBThingView = AddCombo(tp, "Show things as", typeof(NedMain.ThingView), y);
			y += 26;
			CBMSelMode = AddCombo(tp, "Multiselection mode", typeof(NedMain.MultiselectMode), y);

			// 3D preview and test run
			tp = AddPage("Preview / Test");
			y = AddChecks(tp, PreviewChecks, 8);
			y = AddNumber(tp, "P3DGamma", "Preview gamma", y + 4);
			y = AddNumber(tp, "P3DStep", "Preview move step", y);
			y = AddChecks(tp, GameChecks, y + 8);

			// Colours
			tp = AddPage("Colors");
			y = 8;
			int x = 12;
			foreach (string name in SettingNames)
			{
				if (!name.StartsWith("cl"))
					continue;
				var lb = new Label();
				lb.Text = name.Substring(2);
				lb.Location = new Point(x, y + 3);
				lb.Size = new Size(100, 18);
				var p = new Panel();
				p.Name = "P" + name;
				p.BorderStyle = BorderStyle.FixedSingle;
				p.Location = new Point(x + 104, y);
				p.Size = new Size(60, 20);
				p.Cursor = Cursors.Hand;
				p.Click += Color_Click;
				tp.Controls.Add(lb);
				tp.Controls.Add(p);
				colors[name] = p;
				y += 26;
				if (y > 360)
				{
					y = 8;
					x += 200;
				}
			}

			BNOK = new Button();
			BNOK.Text = "OK";
			BNOK.Location = new Point(270, 436);
			BNOK.Size = new Size(75, 23);
			BNOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			BNOK.Click += BNOK_Click;
			BNCancel = new Button();
			BNCancel.Text = "Cancel";
			BNCancel.DialogResult = DialogResult.Cancel;
			BNCancel.Location = new Point(352, 436);
			BNCancel.Size = new Size(75, 23);
			BNCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

			ClientSize = new Size(440, 468);
			Controls.Add(tabs);
			Controls.Add(BNOK);
			Controls.Add(BNCancel);
			AcceptButton = BNOK;
			CancelButton = BNCancel;
			FormBorderStyle = FormBorderStyle.Sizable;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Name = "Options";
			Text = "Options";
			ResumeLayout(false);
		}
	}
}
