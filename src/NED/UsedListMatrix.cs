using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Valvilio.NED
{
	public partial class JKLevel
	{
		public partial class ClassSaveToJKL
		{
			/// <summary>
			/// The set of resources a level or template uses, closed over their dependencies, and
			/// written out as a GOB.
			/// </summary>
			public class UsedListMatrix
			{
				/// <summary>
				/// When set, SaveGOB packs a level text as jkl\static.jkl: the file at staticJKLPath,
				/// or, when that is not set, one written from the templates and resource lists.
				/// </summary>
				public bool generateStaticJKL;
				/// <summary>
				/// The JKL file packed into the GOB.
				/// </summary>
				public string staticJKLPath;

				public const string StaticJKLName = @"jkl\static.jkl";

				/// <summary>
				/// Templates used, parents before children.
				/// </summary>
				public readonly List<string> templates = new List<string>();
				/// <summary>
				/// Resource file names (no folder), each once, in first-use order.
				/// </summary>
				public readonly List<string> files = new List<string>();

				readonly HashSet<string> templateSet = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
				readonly HashSet<string> fileSet = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

				public UsedListMatrix(bool _generateStaticJKL)
				{
					generateStaticJKL = _generateStaticJKL;
				}

				/// <summary>
				/// Adds a template, its ancestors, the templates its values name and the resource
				/// files its values name.
				/// </summary>
				public void AddTemplate(string name)
				{
					if (string.IsNullOrEmpty(name) || templateSet.Contains(name))
						return;
					int idx = Templates.IndexOfName(name);
					if (idx == -1)
						return;
					templateSet.Add(name);
					JKTemplate tpl = Templates.All[idx];
					AddTemplate(tpl.Parent);
					templates.Add(tpl.Name);
					foreach (TemplateValue val in tpl.vals)
					{
						if (val.adjType == AdjType.Template)
							AddTemplate(val.AsString);
						else if (val.adjType != AdjType.Unknown && val.adjType != AdjType.Frame)
							AddFile(val.AsString);
					}
				}

				/// <summary>
				/// Adds one resource file by name ("none", "-1" and empty names are ignored).
				/// </summary>
				public void AddFile(string name)
				{
					if (string.IsNullOrEmpty(name))
						return;
					name = name.Trim();
					if (name.Length == 0 || name == "-1" || name.Equals("none", StringComparison.InvariantCultureIgnoreCase))
						return;
					if (fileSet.Add(name))
						files.Add(name);
				}

				/// <summary>
				/// Adds what the files in the set use, until nothing new comes: a model's materials,
				/// a sound class's sounds, a puppet's keyframes, a cog's resources and templates.
				/// With includeProjectData, also the project's own misc\items.dat and
				/// misc\models.dat and what they name.
				/// </summary>
				public void Finish(bool includeProjectData)
				{
					if (includeProjectData)
					{
						foreach (string dat in new[] { "items.dat", "models.dat" })
						{
							string path = Path.Combine(Path.Combine(GlobalVars.ProjectDir ?? string.Empty, "misc"), dat);
							if (!string.IsNullOrEmpty(GlobalVars.ProjectDir) && File.Exists(path))
								AddFile(dat);
						}
					}
					// files grows while it is walked; each file is looked at once.
					for (int i = 0; i < files.Count; i++)
					{
						string name = files[i];
						string ext = Path.GetExtension(name).ToLowerInvariant();
						try
						{
							switch (ext)
							{
								case ".3do":
									{
										T3DOFile f = new T3DOFile();
										f.Load(name);
										foreach (string m in f.mats)
											AddFile(m);
									}
									break;
								case ".snd":
									{
										SNDFile f = new SNDFile();
										f.Load(name);
										foreach (string w in f.wavs)
											AddFile(w);
									}
									break;
								case ".pup":
									{
										PUPFile f = new PUPFile();
										f.Load(name);
										foreach (string k in f.keys)
											AddFile(k);
									}
									break;
								case ".cog":
									{
										CogFile f = new CogFile();
										f.Load(name);
										for (int v = 0; v < f.Count; v++)
											AddCogValue(f[v]);
									}
									break;
								case ".dat":
									if (name.Equals("items.dat", StringComparison.InvariantCultureIgnoreCase))
									{
										ItemsDatFile f = new ItemsDatFile();
										f.Load(name);
										foreach (string c in f.COGs)
											AddFile(c);
									}
									else if (name.Equals("models.dat", StringComparison.InvariantCultureIgnoreCase))
									{
										ModelsDatFile f = new ModelsDatFile();
										f.Load(name);
										foreach (string m in f.a3dos)
											AddFile(m);
										foreach (string s in f.snds)
											AddFile(s);
									}
									break;
							}
						}
						catch (Exception e)
						{
							Utils.PanMessage(Utils.MessageType.Warning, "Can't read " + name + ": " + e.Message);
						}
					}
				}

				void AddCogValue(COGValue val)
				{
					string s = val.AsString;
					switch (val.cogType)
					{
						case COGType.Template:
							AddTemplate(s);
							break;
						case COGType.AI:
						case COGType.KEY:
						case COGType.MAT:
						case COGType.Model:
						case COGType.Wav:
							AddFile(s);
							break;
					}
				}

				/// <summary>
				/// The folder of a resource inside a GOB, from its extension.
				/// </summary>
				public static string GOBFolder(string name)
				{
					switch (Path.GetExtension(name).ToLowerInvariant())
					{
						case ".mat": return "mat";
						case ".3do": return "3do";
						case ".key": return @"3do\key";
						case ".snd": return @"misc\snd";
						case ".pup": return @"misc\pup";
						case ".ai":
						case ".ai0":
						case ".ai2": return @"misc\ai";
						case ".cmp": return @"misc\cmp";
						case ".spr": return @"misc\spr";
						case ".par": return @"misc\par";
						case ".per": return @"misc\per";
						case ".dat": return "misc";
						case ".cog": return "cog";
						case ".jkl": return "jkl";
						default: return "sound";
					}
				}

				/// <summary>
				/// Writes a GOB (new form) with the static level text (see generateStaticJKL) and
				/// every file of the set that can be found; a file that can't is reported and left out.
				/// </summary>
				public void SaveGOB(string path)
				{
					List<KeyValuePair<string, byte[]>> entries = new List<KeyValuePair<string, byte[]>>();
					if (generateStaticJKL)
					{
						byte[] jkl;
						if (!string.IsNullOrEmpty(staticJKLPath))
							jkl = File.ReadAllBytes(staticJKLPath);
						else
							jkl = Encoding.ASCII.GetBytes(StaticJKLText());
						entries.Add(new KeyValuePair<string, byte[]>(StaticJKLName, jkl));
					}
					foreach (string name in files)
					{
						byte[] data = null;
						using (BaseFile f = FileOperations.OpenGameFile(name))
						{
							if (f != null)
							{
								f.Position = 0;
								data = f.Read(f.Length);
							}
						}
						if (data == null)
						{
							Utils.PanMessage(Utils.MessageType.Warning, "GOB: left out " + name + " (not found)");
							continue;
						}
						entries.Add(new KeyValuePair<string, byte[]>(GOBFolder(name) + "\\" + name, data));
					}
					using (FileStream s = File.Create(path))
						GOB.WriteArchive(s, entries, true);
				}

				/// <summary>
				/// A level text with only the templates and resource lists of the set.
				/// </summary>
				public string StaticJKLText()
				{
					StringBuilder sb = new StringBuilder();
					sb.Append("SECTION: JK\r\n\r\n");
					WriteList(sb, "sounds", ".wav");
					WriteList(sb, "materials", ".mat");
					WriteList(sb, "aiclass", ".ai", ".ai0", ".ai2");
					WriteList(sb, "models", ".3do");
					WriteList(sb, "sprites", ".spr");
					WriteList(sb, "keyframes", ".key");
					WriteList(sb, "animclass", ".pup");
					WriteList(sb, "soundclass", ".snd");
					WriteList(sb, "cogscripts", ".cog");
					sb.Append("SECTION: TEMPLATES\r\n\r\n");
					sb.Append("World templates ").Append(templates.Count).Append("\r\n");
					foreach (string name in templates)
					{
						JKTemplate tpl = Templates.Get(Templates.IndexOfName(name));
						if (tpl != null)
							sb.Append(tpl.AsString).Append("\r\n");
					}
					sb.Append("end\r\n");
					return sb.ToString();
				}

				void WriteList(StringBuilder sb, string section, params string[] exts)
				{
					List<string> names = new List<string>();
					foreach (string f in files)
						foreach (string ext in exts)
							if (f.EndsWith(ext, StringComparison.InvariantCultureIgnoreCase))
								names.Add(f);
					sb.Append("SECTION: ").Append(section.ToUpperInvariant()).Append("\r\n\r\n");
					sb.Append("World ").Append(section).Append(' ').Append(names.Count).Append("\r\n");
					for (int i = 0; i < names.Count; i++)
						sb.Append(i).Append(":\t").Append(names[i]).Append("\r\n");
					sb.Append("end\r\n\r\n");
				}
			}
		}
	}
}
