/*
 * Keeps the folder list and the parallel path and text lists of a StringStore consistent while
 * entries are created, deleted, renamed, moved and listed. Each public entry point normalizes its
 * paths first, so " a/b/ " and "a/b" name the same entry. Folders are stored as full paths, and
 * CreateFolder adds each ancestor as its own entry. Delete, Rename and Move find a folder's
 * contents by its path plus "/" as prefix, and Relocate rewrites those prefixes in place.
 */
using System;
using System.Collections.Generic;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>Folder operations on a <see cref="StringStore"/>. Paths use '/'; the root folder is "RingCreator".</summary>
    public static class StringStoreOps
    {
        /// <summary>
        /// Root name checked by IsProtectedRoot, created by EnsureProtectedRoot and used as the
        /// parent of the import folder.
        /// </summary>
        private const string ProtectedRootName = "RingCreator";
        private const string ImportFolderName = "Imported";

        /// <summary>
        /// A null store has no entries, so IsFolder, IsFile and Exists return false for it.
        /// </summary>
        public static bool IsFolder(StringStore store, string path)
        {
            return store != null && store.folders.Contains(Normalize(path));
        }

        public static bool IsFile(StringStore store, string path)
        {
            return store != null && store.IndexOfFile(path) >= 0;
        }

        public static bool Exists(StringStore store, string path)
        {
            return IsFolder(store, path) || IsFile(store, path);
        }

        /// <summary>Creates the folder and its missing parents; throws when a file is in the way.</summary>
        public static void CreateFolder(StringStore store, string path)
        {
            string p = Normalize(path);
            if (p.Length == 0)
            {
                throw new ArgumentException("Empty folder path", nameof(path));
            }

            // Walks from the top: for "a/b/c" it checks and adds "a", then "a/b", then "a/b/c"; a
            // file at any level throws, and folders added before that stay in the list.
            string[] parts = p.Split('/');
            string current = "";
            foreach (string part in parts)
            {
                current = CombinePath(current, part);
                if (IsFile(store, current))
                {
                    throw new InvalidOperationException("A file exists at " + current);
                }
                // An existing folder is left alone, so creating it again changes nothing.
                if (!store.folders.Contains(current))
                {
                    store.folders.Add(current);
                }
            }
        }

        /// <summary>Deletes a file, or a folder with everything in it. False when nothing is there.</summary>
        public static bool Delete(StringStore store, string path)
        {
            string p = Normalize(path);
            if (store == null || p.Length == 0)
            {
                return false;
            }

            // A file is checked first; removing the same index from paths and texts keeps the two
            // lists aligned.
            int i = store.IndexOfFile(p);
            if (i >= 0)
            {
                store.paths.RemoveAt(i);
                store.texts.RemoveAt(i);
                return true;
            }

            if (!IsFolder(store, p))
            {
                return false;
            }

            // The trailing "/" keeps "a/bc" when "a/b" is deleted.
            string prefix = p + "/";
            store.folders.RemoveAll(f => f == p || f.StartsWith(prefix, StringComparison.Ordinal));
            // Runs backwards so each RemoveAt shifts only entries already checked.
            for (int k = store.paths.Count - 1; k >= 0; k--)
            {
                if (store.paths[k].StartsWith(prefix, StringComparison.Ordinal))
                {
                    store.paths.RemoveAt(k);
                    store.texts.RemoveAt(k);
                }
            }
            return true;
        }

        /// <summary>Gives a file or folder a new name in the same parent folder.</summary>
        public static bool Rename(StringStore store, string path, string newName)
        {
            // The new name is a single segment: empty names and names with "/" are refused, and
            // "R/old" renamed to "new" becomes "R/new".
            string p = Normalize(path);
            if (store == null || string.IsNullOrEmpty(newName) || newName.Contains("/") || !Exists(store, p))
            {
                return false;
            }

            string target = CombinePath(ParentOf(p), newName);
            // Renaming to the current name succeeds without changing anything.
            if (target == p)
            {
                return true;
            }
            // An existing file or folder at the target makes it fail instead of overwriting.
            if (Exists(store, target))
            {
                return false;
            }

            Relocate(store, p, target);
            return true;
        }

        /// <summary>Moves a file or folder into the destination folder, keeping its name.</summary>
        public static bool Move(StringStore store, string srcPath, string destFolder)
        {
            string src = Normalize(srcPath);
            string dest = Normalize(destFolder);
            if (store == null || !Exists(store, src) || !IsFolder(store, dest))
            {
                return false;
            }
            // A folder can't go into itself or below itself, such as "a" into "a/b".
            if (dest == src || dest.StartsWith(src + "/", StringComparison.Ordinal))
            {
                return false;
            }

            string target = CombinePath(dest, NameOf(src));
            // Moving an entry into the folder that already holds it finds the entry itself here
            // and returns false.
            if (Exists(store, target))
            {
                return false;
            }

            Relocate(store, src, target);
            return true;
        }

        /// <summary>Direct children of a folder, folders first, each group by name; null when it is no folder.</summary>
        public static IEnumerable<NodeInfo> List(StringStore store, string folder)
        {
            // Anything that is not a stored folder gives null rather than an empty list.
            string f = Normalize(folder);
            if (!IsFolder(store, f))
            {
                return null;
            }

            var subFolders = new List<string>();
            var files = new List<string>();
            foreach (string d in store.folders)
            {
                // Matching by parent path takes only direct children: for "a", "a/b" counts but
                // "a/b/c" does not.
                if (ParentOf(d) == f && d != f)
                {
                    subFolders.Add(d);
                }
            }
            foreach (string p in store.paths)
            {
                if (ParentOf(p) == f)
                {
                    files.Add(p);
                }
            }
            // Both groups sort by ordinal ignoring case, and folders are added before files.
            subFolders.Sort(StringComparer.OrdinalIgnoreCase);
            files.Sort(StringComparer.OrdinalIgnoreCase);

            var result = new List<NodeInfo>();
            foreach (string d in subFolders)
            {
                result.Add(new NodeInfo(NameOf(d), true, d));
            }
            foreach (string p in files)
            {
                result.Add(new NodeInfo(NameOf(p), false, p));
            }
            return result;
        }

        /// <summary>
        /// Both parts are normalized; an empty parent gives the name, an empty name the parent, so
        /// ("RingCreator", "Imported/") gives "RingCreator/Imported".
        /// </summary>
        public static string CombinePath(string parent, string name)
        {
            string p = Normalize(parent);
            string n = Normalize(name);
            if (p.Length == 0)
            {
                return n;
            }
            return n.Length == 0 ? p : p + "/" + n;
        }

        /// <summary>The root folder "RingCreator" may not be deleted, renamed or moved.</summary>
        public static bool IsProtectedRoot(string path)
        {
            // The comparison is exact and case-sensitive after Normalize, so only "RingCreator"
            // matches.
            return Normalize(path) == ProtectedRootName;
        }

        /// <summary>Creates the root folder when missing; true when the store changed.</summary>
        public static bool EnsureProtectedRoot(StringStore store)
        {
            // Returns false for a null store or when the root already exists.
            if (store == null || IsFolder(store, ProtectedRootName))
            {
                return false;
            }
            CreateFolder(store, ProtectedRootName);
            return true;
        }

        /// <summary>Folder that receives games imported from files.</summary>
        public static string GetImportFolderPath()
        {
            return CombinePath(ProtectedRootName, ImportFolderName);
        }

        internal static string Normalize(string path)
        {
            // A null path becomes empty; whitespace is trimmed before slashes, so " /a/b/ "
            // becomes "a/b", and inner double slashes stay.
            return (path ?? "").Trim().Trim('/');
        }

        private static string ParentOf(string path)
        {
            // A top-level entry has parent ""; "a/b/c" gives "a/b".
            int slash = path.LastIndexOf('/');
            return slash > 0 ? path.Substring(0, slash) : "";
        }

        private static string NameOf(string path)
        {
            int slash = path.LastIndexOf('/');
            // "a/b/c" gives "c"; a path without a slash is its own name.
            return slash >= 0 ? path.Substring(slash + 1) : path;
        }

        private static void Relocate(StringStore store, string from, string to)
        {
            // Renames "from" and everything under from plus "/": from "R/x" to "R/y", "R/x/z"
            // becomes "R/y/z" and "R/xy" stays. Entries change in place, so paths stay aligned
            // with texts.
            string prefix = from + "/";
            for (int i = 0; i < store.folders.Count; i++)
            {
                string d = store.folders[i];
                if (d == from)
                {
                    store.folders[i] = to;
                }
                else if (d.StartsWith(prefix, StringComparison.Ordinal))
                {
                    store.folders[i] = to + d.Substring(from.Length);
                }
            }
            for (int i = 0; i < store.paths.Count; i++)
            {
                string p = store.paths[i];
                if (p == from)
                {
                    store.paths[i] = to;
                }
                else if (p.StartsWith(prefix, StringComparison.Ordinal))
                {
                    store.paths[i] = to + p.Substring(from.Length);
                }
            }
        }
    }
}
