using System.IO;
using System.Windows.Forms;

namespace Valvilio
{
	public static class Jeddata
	{
		/// <summary>
		/// Helpful for including jeddata in builds as a resource.
		/// </summary>
		/// <param name="name">Name of the embedded file.</param>
		/// <returns>File stream or null if none found.</returns>
		public static Stream GetEmbeddedFile(string name)
		{
			return Resource.GetFile(name);
		}

		public static Stream GetDefaultMasterJKTemplates(bool mots)
		{
			return GetEmbeddedFile(mots ? "mots.tpl" : "master.tpl");
		}

		/// <summary>
		/// Gets a jeddata file from wherever they could be
		/// </summary>
		/// <param name="name">file name. without jeddata/</param>
		/// <returns>A stream of the input jeddata file. Might fallback to the artists jeddata, or possibly even the embedded jeddata, but if this all returns null, someone didnt listen in artist 101.</returns>
		public static Stream GetFile(string name) { string test; return GetFile(name, out test); }
		/// <summary>
		/// Looks in the project folder, then BaseDir/jeddata, then embedded resources. The first
		/// match wins. localFilePath is empty when the embedded source is used, and the returned
		/// stream may be null.
		/// </summary>
		public static Stream GetFile(string name, out string localFilePath)
		{
			// firstly, if its in the project dir itself, go for that
			if (!string.IsNullOrEmpty(Valvilio.NED.GlobalVars.ProjectDir) && Directory.Exists(Valvilio.NED.GlobalVars.ProjectDir)) {
				// Project files are looked up directly under the project folder. User files sit
				// under a jeddata subfolder.
				string artistJedPath = Path.Combine(Valvilio.NED.GlobalVars.ProjectDir, name);
				if (File.Exists (artistJedPath)) {
					localFilePath = artistJedPath;
					return File.OpenRead (artistJedPath);
				}
			}
			// secondly, the userdir.. reeee
			if (!string.IsNullOrEmpty(Valvilio.NED.GlobalVars.BaseDir) && Directory.Exists(Valvilio.NED.GlobalVars.BaseDir)) {
				string userJedDir = Path.Combine (Valvilio.NED.GlobalVars.BaseDir, "jeddata");
				if (Directory.Exists (userJedDir)) {
					string userJedPath = Path.Combine (userJedDir, name);
					if (File.Exists (userJedPath)) {
						localFilePath = userJedPath;
						return File.OpenRead (userJedPath);
					}
				}
			}
			// finally, jeddata itself
			localFilePath = string.Empty;
			return GetEmbeddedFile(name);
		}
	}
}
