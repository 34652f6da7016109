using System;
using System.Collections.Generic;
using System.IO;

namespace Valvilio.NED
{
	/// <summary>
	/// Packs the project folder into a GOB (the new form, "GOB " version 0x14, which the game reads
	/// for .gob and .goo): episode.jk and the files of the game's folders (jkl, cog, mat, 3do with
	/// 3do\mat and 3do\key, misc and its sub-folders, sound, voice, ui), each under its path in the
	/// project. The editor's own files (.jed, templates, backups, autosaves) stay out. With
	/// GlobalVars.GOBSmart only the resources the level uses go in (and the level files).
	/// </summary>
	public class GobProjHelper
	{
		string gobPath;

		/// <summary>The folders packed, relative to the project folder.</summary>
		public static readonly string[] Folders =
		{
			"jkl", "cog", "mat", "3do", @"3do\mat", @"3do\key", "misc", @"misc\ai", @"misc\cmp", @"misc\par",
			@"misc\per", @"misc\pup", @"misc\snd", @"misc\spr", "sound", "voice", "ui", @"ui\bm", @"ui\sft",
		};

		/// <summary>The project files put in the last GOB made, as their GOB names.</summary>
		public List<string> Packed = new List<string>();

		public GobProjHelper(string gobPath)
		{
			this.gobPath = gobPath;
		}

		/// <summary>
		/// The project files to pack, as full paths, each once. used, when not null, keeps only the
		/// files of the jkl folder, episode.jk and the files whose names are in it.
		/// </summary>
		public static List<string> ProjectFiles(string projectDir, ICollection<string> used)
		{
			var result = new List<string>();
			if (string.IsNullOrEmpty(projectDir) || !Directory.Exists(projectDir))
				return result;
			var seen = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
			string episode = Options.FindInDir(projectDir, "episode.jk");
			if (episode != null && File.Exists(episode))
			{
				result.Add(episode);
				seen.Add(episode);
			}
			foreach (string folder in Folders)
			{
				// Each part is looked up ignoring case, as folders copied from Windows keep their case.
				string dir = projectDir;
				foreach (string part in folder.Split('\\'))
				{
					dir = Options.FindInDir(dir, part);
					if (dir == null)
						break;
				}
				if (dir == null || !Directory.Exists(dir))
					continue;
				bool jkl = folder == "jkl";
				foreach (string f in Directory.GetFiles(dir))
				{
					if (seen.Contains(f))
						continue;
					string name = Path.GetFileName(f);
					if (!jkl && used != null && !used.Contains(name))
						continue;
					string ext = Path.GetExtension(name).ToLowerInvariant();
					if (ext == ".bak" || ext == ".tmp" || ext == ".jed")
						continue;
					seen.Add(f);
					result.Add(f);
				}
			}
			return result;
		}

		/// <summary>Writes the GOB; errors are shown in the message panel. True when it was written.</summary>
		public bool Do()
		{
			string proj = GlobalVars.ProjectDir;
			if (string.IsNullOrEmpty(proj) || !Directory.Exists(proj))
			{
				Utils.PanMessage(Utils.MessageType.Error, "The project folder is not set: save the project first");
				return false;
			}
			ICollection<string> used = null;
			if (GlobalVars.GOBSmart)
			{
				try
				{
					var ulm = new JKLevel.ClassSaveToJKL.UsedListMatrix(false);
					using (var sw = new StreamWriter(new MemoryStream()))
						new JKLevel.ClassSaveToJKL(GlobalVars.Level, sw).Save(false, true, ulm);
					ulm.Finish(true);
					used = new HashSet<string>(ulm.files, StringComparer.InvariantCultureIgnoreCase);
				}
				catch (Exception ex)
				{
					Utils.PanMessage(Utils.MessageType.Warning, "Can't list the used files (" + ex.Message + "), packing all project files");
					used = null;
				}
			}
			List<string> files = ProjectFiles(proj, used);
			Packed.Clear();
			try
			{
				using (var creator = new GOB2Creator(gobPath))
				{
					foreach (string f in files)
						Packed.Add(creator.ValidateName(f));
					creator.PrepareHeader(files);
					foreach (string f in files)
						creator.AddFile(FileOperations.OpenFileRead(f));
				}
			}
			catch (Exception ex)
			{
				Utils.PanMessage(Utils.MessageType.Error, "Can't write " + gobPath + ": " + ex.Message);
				return false;
			}
			Utils.PanMessage(Utils.MessageType.Info, "GOB " + gobPath + " made with " + files.Count + " files");
			return true;
		}
	}
}
