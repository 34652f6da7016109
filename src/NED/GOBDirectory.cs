using System;
using System.Collections.Generic;
using System.IO;

namespace Valvilio.NED
{
    /// <summary>
    /// A GOB archive of the old form as an editor container. The index is read by the same reader
    /// as the game's GOB class, which takes either form, so only the writer differs from
    /// GOB2Directory. Files maps inner paths ('\' separators) to offset and size; Dirs holds every
    /// folder and parent folder that occurs in them.
    /// </summary>
    public class GOBDirectory : ContainerFile
    {
        public GOBDirectory(string _name)
            : base(_name)
        {
        }

        /// <summary>
        /// Runs from the base constructor, so it uses base fields only. It also takes a new
        /// snapshot of the file, so a change is read once and not on every later access.
        /// </summary>
        protected override void Refresh()
        {
            ClearIndex();
            Dirs.Clear();
            HasDirs = false;

            List<GOB.IndexEntry> list;
            bool newForm;
            using (FileStream fs = new FileStream(Name, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                list = GOB.ReadIndex(fs, out newForm);

            HashSet<string> seenDirs = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            foreach (GOB.IndexEntry e in list)
            {
                FInfo fi = new FInfo();
                fi.offs = (int)e.Offset;
                fi.size = (int)e.Length;
                Files[e.Name] = fi;

                // "a\b\c.mat" adds "a" and "a\b".
                int p = e.Name.IndexOf('\\');
                while (p != -1)
                {
                    string d = e.Name.Substring(0, p);
                    if (seenDirs.Add(d))
                        Dirs.Add(d);
                    p = e.Name.IndexOf('\\', p + 1);
                }
            }
            HasDirs = Dirs.Count > 0;

            if (fc != null)
                fc = new FileChangeControl(Name);
        }

        public override ContainerCreator GetContainerCreator(string name)
        {
            return new GOBCreator(name);
        }
    }
}
