/*
 * Writes game records to disk and reads them back into a StringStore, using a SharedGames folder
 * under the app's persistent data path unless another root is passed. Exports either serialize a
 * Game through GamePayload or write JSON text the caller already built, and create the target
 * folder first. Imports read the raw file text and require GameRecordIo to recognize it as a game
 * or a list. They then save that unchanged text under a unique name in the store.
 * ListSharedGameFiles is the shared file source for both bulk imports, so its patterns decide
 * which files they see.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Assets.Scripts.Conf;
using UnityEngine;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Save/load game files in a folder under the app data path:
    /// &lt;persistentDataPath&gt;/SharedGames.
    /// </summary>
    public static class GamePayloadFile
    {
        public const string UrlExportExtension = ".txt";

        public static readonly string[] DefaultImportExtensions = new string[] { ".arcoring", ".arcoring.json", ".json", ".txt" };

        /// <summary>Default extension for game exports.</summary>
        public static string DefaultExtension => ".arcoring.json";

        /// <summary>Back-compat: full-URL exports stay .txt; game payloads use .arcoring.json.</summary>
        public static string GetExportExtension(string content)
        {
            if (!string.IsNullOrWhiteSpace(content)
                && content.TrimStart().StartsWith("http", StringComparison.OrdinalIgnoreCase))
                return UrlExportExtension;
            return DefaultExtension;
        }

        /// <summary>Share folder below the persistent data path (or the given override).</summary>
        public static string GetShareFolderPath(string overridePersistentDataPath = null)
            => Path.Combine(string.IsNullOrWhiteSpace(overridePersistentDataPath) ? Application.persistentDataPath : overridePersistentDataPath, "SharedGames");

        /// <summary>
        /// Returns full paths of top-level files ending in .arcoring.json, .json or .txt, sorted
        /// case-insensitively; a missing folder gives an empty array instead of an exception.
        /// </summary>
        public static string[] ListSharedGameFiles(string overridePersistentDataPath = null)
        {
            string share = GetShareFolderPath(overridePersistentDataPath);
            if (!Directory.Exists(share))
                return Array.Empty<string>();
            string[] gameFiles = Directory.GetFiles(share, "*" + DefaultExtension, SearchOption.TopDirectoryOnly);
            // "*.json" also matches every .arcoring.json file, so the same path appears in two
            // arrays; the case-insensitive set below keeps one copy of each.
            string[] jsonFiles = Directory.GetFiles(share, "*.json", SearchOption.TopDirectoryOnly);
            string[] textFiles = Directory.GetFiles(share, "*.txt", SearchOption.TopDirectoryOnly);
            var unique = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string file in gameFiles)
                unique.Add(file);
            foreach (string file in jsonFiles)
                unique.Add(file);
            foreach (string file in textFiles)
                unique.Add(file);
            string[] files = new string[unique.Count];
            unique.CopyTo(files);
            // Sorting fixes the order callers see, and ImportLatestFromShareFolder relies on this
            // order to break ties in write time.
            Array.Sort(files, StringComparer.OrdinalIgnoreCase);
            return files;
        }

        /// <summary>
        /// Imports the most recently written file from the share folder (if any) into the store.
        /// Returns the new game path or null when nothing to import.
        /// </summary>
        public static string ImportLatestFromShareFolder(StringStore store, string parentPath, string overridePersistentDataPath = null)
        {
            if (store == null) throw new ArgumentNullException(nameof(store));
            string[] files = ListSharedGameFiles(overridePersistentDataPath);
            if (files.Length == 0)
                return null;
            // Scans every listed file for the newest UTC write time; a file whose time can't be
            // read is skipped rather than failing the whole scan.
            string latest = null;
            DateTime latestTime = DateTime.MinValue;
            foreach (string file in files)
            {
                DateTime written;
                try
                {
                    written = File.GetLastWriteTimeUtc(file);
                }
                catch
                {
                    continue;
                }
                // Using >= means that on equal write times the file later in sorted order wins,
                // e.g. a.json and b.json written at the same instant → b.json is imported.
                if (written >= latestTime)
                {
                    latestTime = written;
                    latest = file;
                }
            }
            // latest stays null only when every time lookup failed, and then nothing is imported.
            if (string.IsNullOrEmpty(latest))
                return null;
            // Exceptions from ImportIntoStore, such as an unreadable file or unrecognized content,
            // are not caught here and reach the caller.
            return ImportIntoStore(store, parentPath, latest);
        }

        /// <summary>
        /// Imports all game files in the folder as separate games in the store.
        /// </summary>
        public static int ImportAllFromShareFolder(StringStore store, string parentPath, out string[] importedPaths, string overridePersistentDataPath = null)
        {
            if (store == null) throw new ArgumentNullException(nameof(store));
            string[] files = ListSharedGameFiles(overridePersistentDataPath);
            var paths = new List<string>();
            // Each file is imported on its own into parentPath, so three valid files give three
            // store entries, suffixed if names clash; an exception drops only that one file.
            foreach (string file in files)
            {
                try
                {
                    string newPath = ImportIntoStore(store, parentPath, file);
                    paths.Add(newPath);
                }
                catch
                {
                    // Skip files that fail to import.
                }
            }

            // The returned count equals importedPaths.Length and covers only successful imports.
            importedPaths = paths.ToArray();
            return importedPaths.Length;
        }

        // ---------- Export helpers ----------

        public static void ExportToFile(Game game, string filePath, bool includeSolution)
        {
            if (game == null) throw new ArgumentNullException(nameof(game));
            if (string.IsNullOrWhiteSpace(filePath)) throw new ArgumentException("Empty filePath", nameof(filePath));
            // Parent folders are created on demand; a bare file name has an empty directory part
            // and is written relative to the current directory.
            string dir = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            // includeSolution is handed to GamePayload.FromGame, which decides how it affects the
            // JSON.
            string json = GamePayload.FromGame(game, includeSolution).ToJson();
            File.WriteAllText(filePath, json);
        }

        public static string ExportToShareFolder(Game game, string baseName, bool includeSolution)
        {
            // An empty base name becomes a local-time stamp in yyyyMMdd_HHmmss form, and the
            // extension is always .arcoring.json whatever the content; ExportToFile creates the
            // share folder.
            if (string.IsNullOrWhiteSpace(baseName)) baseName = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            string share = GetShareFolderPath(null);
            string fileName = baseName + DefaultExtension;
            string path = Path.Combine(share, fileName);
            ExportToFile(game, path, includeSolution);
            return path;
        }

        /// <summary>
        /// Writes pre-serialized payload JSON to the share folder using <see cref="GetExportExtension"/>.
        /// </summary>
        public static string ExportPayloadJsonToShareFolder(string payloadJson, string baseName)
        {
            if (string.IsNullOrWhiteSpace(payloadJson)) throw new ArgumentException("Empty payloadJson", nameof(payloadJson));
            if (string.IsNullOrWhiteSpace(baseName)) baseName = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            string share = GetShareFolderPath(null);
            Directory.CreateDirectory(share);
            // Unlike ExportToShareFolder, the name goes through SanitizeName and the extension
            // follows the content, so a URL string lands in "<name>.txt" and JSON in
            // "<name>.arcoring.json".
            string name = SanitizeName(baseName) + GetExportExtension(payloadJson);
            string path = Path.Combine(share, name);
            ExportPayloadJsonToFile(payloadJson, path);
            return path;
        }

        public static void ExportPayloadJsonToFile(string payloadJson, string filePath)
        {
            if (string.IsNullOrWhiteSpace(payloadJson)) throw new ArgumentException("Empty payloadJson", nameof(payloadJson));
            if (string.IsNullOrWhiteSpace(filePath)) throw new ArgumentException("Empty filePath", nameof(filePath));
            string dir = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(filePath, payloadJson);
        }

        // ---------- Import helpers ----------

        public static Game ImportGameFromFile(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath)) throw new ArgumentException("Empty filePath", nameof(filePath));
            // Only single-game records pass: GameRecordIo.TryDeserialize reports a list as an
            // error, and that message is rethrown as InvalidOperationException.
            string raw = File.ReadAllText(filePath);
            Game g;
            string error;
            if (!GameRecordIo.TryDeserialize(raw, out g, out error))
                throw new InvalidOperationException(error ?? "Invalid game record");
            return g;
        }

        public static string ImportIntoStore(StringStore store, string parentPath, string filePath, string preferredName = null)
        {
            if (store == null) throw new ArgumentNullException(nameof(store));
            if (string.IsNullOrWhiteSpace(filePath)) throw new ArgumentException("Empty filePath", nameof(filePath));

            // Either a single game or a list is accepted; parsing only validates the text, and the
            // raw text is what gets stored.
            string raw = File.ReadAllText(filePath);
            Game g;
            GameList gl;
            string parseError;
            // parseError is not used, so callers always see the same generic message.
            if (!GameRecordIo.TryDeserializeRecord(raw, out g, out gl, out parseError))
                throw new InvalidOperationException("File does not contain a valid game record.");

            // Name choice: a sanitized preferredName if given, else the file name without
            // extension, else a timestamp.
            string name = SanitizeName(preferredName);
            if (string.IsNullOrWhiteSpace(name))
            {
                name = SanitizeName(Path.GetFileNameWithoutExtension(filePath));
                // GetFileNameWithoutExtension strips only the last extension, so
                // "level1.arcoring.json" would give "level1.arcoring"; this branch removes the
                // whole double extension to get "level1".
                if (filePath.EndsWith(DefaultExtension, StringComparison.OrdinalIgnoreCase))
                {
                    string fileName = Path.GetFileName(filePath);
                    name = SanitizeName(fileName.Substring(0, fileName.Length - DefaultExtension.Length));
                }
            }
            if (string.IsNullOrWhiteSpace(name))
                name = DateTime.Now.ToString("yyyyMMdd_HHmmss");

            // A null or empty parentPath falls back to the RingCreator folder, which is created in
            // the store if it isn't a folder yet.
            string folder = string.IsNullOrEmpty(parentPath) ? "RingCreator" : parentPath;
            if (!StringStoreOps.IsFolder(store, folder)) StringStoreOps.CreateFolder(store, folder);

            string targetPath = StringStoreOps.CombinePath(folder, name);
            // If a folder already has the plain name, targetPath is cleared so the suffix loop
            // must run.
            if (StringStoreOps.IsFolder(store, targetPath))
                targetPath = null;
            // Appends _1, _2, … until a path is neither a folder nor an existing entry, e.g. with
            // "level1" and "level1_1" taken the game is saved as "level1_2".
            int suffix = 1;
            while (string.IsNullOrEmpty(targetPath) || StringStoreOps.Exists(store, targetPath))
            {
                string suffixed = name + "_" + suffix;
                targetPath = StringStoreOps.CombinePath(folder, suffixed);
                if (!StringStoreOps.IsFolder(store, targetPath) && !StringStoreOps.Exists(store, targetPath))
                    break;
                suffix++;
            }

            // The file's raw text is stored unchanged, so the entry keeps whatever form the file
            // held, JSON or share URL.
            store.Save(targetPath, raw);
            return targetPath;
        }

        // ---------- Internals ----------

        private static string SanitizeName(string name)
        {
            // Null or whitespace-only input yields null, which ImportIntoStore treats as "no name
            // given".
            if (string.IsNullOrWhiteSpace(name)) return null;
            name = name.Trim();
            // Both slash kinds become underscores, so a name like "a/b" is stored as "a_b".
            name = name.Replace("/", "_").Replace("\\", "_");
            const int MaxLength = 80;
            // The limit applies after trimming and before callers add an extension, e.g. a
            // 100-character name keeps its first 80 characters.
            if (name.Length > MaxLength)
                name = name.Substring(0, MaxLength);
            return name;
        }
    }
}
