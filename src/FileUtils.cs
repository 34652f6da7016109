using System.IO;

namespace Valvilio
{
	public static class FileUtils
	{
		/// <summary>
		/// Copies the contents of input directory to output directory.
		/// </summary>
		/// <param name="sourceDir">The directory to copy from.</param>
		/// <param name="destDir">The directory to copy to.</param>
		/// <param name="overwrite">Overwrite existing extisting files on conflict.</param>
		/// <param name="subfolders">Should this recursively call CopyDirectoryContents on subfolders.</param>
		public static void CopyDirectoryContents(string sourceDir, string destDir, bool overwrite = true, bool subfolders = true)
		{
			// make sure everything is ready to go
			if (!Directory.Exists(sourceDir)) { return; }
			// A missing source returns without creating anything. Otherwise the destination is
			// created here, so each recursive call makes its own subfolder.
			if (!Directory.Exists(destDir)) { Directory.CreateDirectory(destDir); }
			foreach (string srcFile in Directory.GetFiles(sourceDir))
			{
				string dstFile = Path.Combine(destDir, Path.GetFileName(srcFile));
				// Existing files are skipped here when overwrite is false, which is why the copy
				// below can always pass true.
				if (overwrite || !File.Exists(dstFile))
				{
					File.Copy(srcFile, dstFile, true);
				}
			}
			if (!subfolders) { return; }
			foreach (string subDir in Directory.GetDirectories(sourceDir))
			{
				CopyDirectoryContents(subDir, Path.Combine(destDir, Path.GetFileName(subDir)), overwrite, subfolders);
			}
		}
	}
}
