using System;
using System.Collections.Generic;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// The saved-games store: texts by path ("RingCreator/folder/name") plus the set of folders.
    /// Kept as plain lists so that JsonUtility can persist it (UserConf.SaveUserGames).
    /// </summary>
    [Serializable]
    public class StringStore
    {
        public List<string> folders = new List<string>();
        public List<string> paths = new List<string>();
        public List<string> texts = new List<string>();

        /// <summary>Text stored at the path, or null when there is no such file.</summary>
        public string Load(string path)
        {
            int i = IndexOfFile(path);
            return i >= 0 ? texts[i] : null;
        }

        /// <summary>Writes (or overwrites) the file at the path; missing parent folders are created.</summary>
        public void Save(string path, string text)
        {
            string p = StringStoreOps.Normalize(path);
            if (p.Length == 0)
            {
                throw new ArgumentException("Empty path", nameof(path));
            }
            if (StringStoreOps.IsFolder(this, p))
            {
                throw new InvalidOperationException("A folder exists at " + p);
            }

            int slash = p.LastIndexOf('/');
            if (slash > 0)
            {
                StringStoreOps.CreateFolder(this, p.Substring(0, slash));
            }

            int i = IndexOfFile(p);
            if (i >= 0)
            {
                texts[i] = text ?? "";
            }
            else
            {
                paths.Add(p);
                texts.Add(text ?? "");
            }
        }

        internal int IndexOfFile(string path)
        {
            return paths.IndexOf(StringStoreOps.Normalize(path));
        }
    }
}
