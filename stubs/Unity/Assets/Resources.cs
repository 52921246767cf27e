// Plain stand-in for the Unity engine (not Unity): only the members the game calls.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Assets from the resources folder (default: src/Assets/Resources, found upwards from the current directory
    /// and from the program's folder): TextAsset from .txt/.json (also .bytes/.csv/.xml), Sprite and Texture2D from
    /// .png, AudioClip from .wav; GameObject prefabs from the host's registry (Player.RegisterPrefab).
    /// A missing asset gives null, as in Unity. Loaded assets are cached per path and type.
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// Only these extensions are searched, in this order, so a .txt file is found before a
        /// .json file with the same name. Unity also imports other kinds of files, such as .jpg
        /// images and .ogg or .mp3 audio.
        /// </summary>
        private static readonly string[] TextExtensions = { ".txt", ".json", ".bytes", ".csv", ".xml" };
        private static readonly string[] ImageExtensions = { ".png" };
        private static readonly string[] AudioExtensions = { ".wav" };
        private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        private static string root;

        internal static string Root
        {
            get
            {
                if (root == null) root = FindDefaultRoot();
                return root;
            }
            set
            {
                root = value;
                cache.Clear();
            }
        }

        internal static void ClearCache()
        {
            cache.Clear();
        }

        private static string FindDefaultRoot()
        {
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            {
                DirectoryInfo d = new DirectoryInfo(start);
                while (d != null)
                {
                    string candidate = Path.Combine(d.FullName, "src", "Assets", "Resources");
                    if (Directory.Exists(candidate)) return candidate;
                    candidate = Path.Combine(d.FullName, "Assets", "Resources");
                    if (Directory.Exists(candidate)) return candidate;
                    d = d.Parent;
                }
            }
            return Path.Combine(Directory.GetCurrentDirectory(), "src", "Assets", "Resources");
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            path = path.Replace('\\', '/').Trim('/');
            if (systemTypeInstance == typeof(GameObject) || systemTypeInstance == typeof(Object))
            {
                // Prefabs come only from the host's registry and never from files under Root. A
                // GameObject request with no registered prefab therefore gives null, while Unity
                // loads prefab files from its Resources folders.
                GameObject prefab = StandIn.Player.GetPrefab(path);
                if (prefab != null) return prefab;
                if (systemTypeInstance == typeof(GameObject)) return null;
            }
            string key = systemTypeInstance.FullName + "|" + path;
            Object cached;
            if (cache.TryGetValue(key, out cached) && cached) return cached;
            Object asset = LoadFile(path, systemTypeInstance);
            if (asset != null) cache[key] = asset;
            return asset;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            List<T> list = new List<T>();
            foreach (Object o in LoadAll(path, typeof(T)))
            {
                list.Add((T)o);
            }
            return list.ToArray();
        }

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            List<Object> list = new List<Object>();
            path = (path ?? "").Replace('\\', '/').Trim('/');
            Object single = Load(path, systemTypeInstance);
            if (single != null) list.Add(single);
            string dir = Path.Combine(Root, path);
            if (Directory.Exists(dir))
            {
                List<string> files = new List<string>(Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
                files.Sort(StringComparer.Ordinal);
                foreach (string f in files)
                {
                    string rel = Path.GetRelativePath(Root, f).Replace('\\', '/');
                    string ext = Path.GetExtension(rel);
                    if (ext.Length == 0 || ext == ".meta") continue;
                    Object o = Load(rel.Substring(0, rel.Length - ext.Length), systemTypeInstance);
                    if (o != null && !list.Contains(o)) list.Add(o);
                }
            }
            return list.ToArray();
        }

        private static string FindFile(string path, string[] extensions)
        {
            foreach (string ext in extensions)
            {
                string f = Path.Combine(Root, path + ext);
                if (File.Exists(f)) return f;
            }
            return null;
        }

        private static Object LoadFile(string path, Type type)
        {
            string name = Path.GetFileName(path);
            if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                string f = FindFile(path, TextExtensions);
                if (f != null) return new TextAsset(File.ReadAllBytes(f)) { name = name };
            }
            if (type.IsAssignableFrom(typeof(Sprite)) || type.IsAssignableFrom(typeof(Texture2D)))
            {
                string f = FindFile(path, ImageExtensions);
                if (f != null)
                {
                    Texture2D tex = new Texture2D(2, 2);
                    tex.name = name;
                    tex.LoadImage(File.ReadAllBytes(f));
                    if (type.IsAssignableFrom(typeof(Texture2D))) return tex;
                    // The sprite always covers the whole image, with a centred pivot and 100
                    // pixels per unit. Unity takes the rect, pivot and pixels per unit from the
                    // texture's import settings.
                    Sprite s = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100f);
                    s.name = name;
                    return s;
                }
            }
            if (type.IsAssignableFrom(typeof(AudioClip)))
            {
                string f = FindFile(path, AudioExtensions);
                if (f != null) return AudioClip.FromWav(name, File.ReadAllBytes(f));
            }
            return null;
        }
    }

    /// <summary>A text file from Resources.</summary>
    public class TextAsset : Object
    {
        private readonly byte[] data;

        internal TextAsset(byte[] bytes)
        {
            data = bytes;
        }

        /// <summary>The file as UTF-8 text (a byte-order mark is dropped).</summary>
        public string text
        {
            get
            {
                string s = System.Text.Encoding.UTF8.GetString(data);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }

        public override string ToString()
        {
            return text;
        }
    }
}
