// Stand-in for the Unity engine's Resources: the assets the start registers, and the game's data files in one folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly string[] s_TextExtensions = { ".txt", ".xml", ".json", ".bytes", ".csv", ".html", ".htm", ".yaml", ".fnt" };
        static readonly Dictionary<string, Object> s_Registered = new Dictionary<string, Object>();
        static readonly Dictionary<(string, Type), Object> s_Loaded = new Dictionary<(string, Type), Object>();

        // The folder of data files; Load("Data/Weapons") reads Root/Data/Weapons.xml (or .json, .txt, .bytes...).
        public static string Root { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        // For the start: an asset (a prefab, a sprite, a ScriptableObject...) that Load finds at that path.
        public static void Add(string path, Object asset) => s_Registered[path] = asset;

        public static Object Load(string path) => Load(path, typeof(Object));

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (s_Registered.TryGetValue(path, out Object asset) && Fit(asset, systemTypeInstance) is Object found)
                return found;
            if (s_Loaded.TryGetValue((path, systemTypeInstance), out Object loaded) && loaded)
                return loaded;
            Object fromFile = LoadFile(path, systemTypeInstance);
            if (fromFile != null)
                s_Loaded[(path, systemTypeInstance)] = fromFile;
            return fromFile;
        }

        // The asset as that type: itself, or a prefab's component of that type.
        static Object Fit(Object asset, Type type)
        {
            if (!asset)
                return null;
            if (type.IsInstanceOfType(asset))
                return asset;
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(type))
                return go.GetComponent(type);
            return null;
        }

        static Object LoadFile(string path, Type type)
        {
            string basePath = Path.Combine(Root, path);
            if (typeof(ScriptableObject).IsAssignableFrom(type) && File.Exists(basePath + ".json"))
            {
                string json = File.ReadAllText(basePath + ".json");
                ScriptableObject so = ScriptableObject.Create(type, o => JsonUtility.FromJsonOverwrite(json, o));
                so.name = Path.GetFileName(path);
                return so;
            }
            // Only a ScriptableObject read from a .json file or a TextAsset comes from a file; any
            // other type with no registered asset gives null in this stub, unlike Unity, which
            // also loads textures, audio and other imported assets from a Resources folder.
            if (!type.IsAssignableFrom(typeof(TextAsset)))
                return null;
            string file = s_TextExtensions.Select(ext => basePath + ext).FirstOrDefault(File.Exists);
            if (file == null)
                return null;
            return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
        }

        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();

        // Every asset in the folder at that path and its subfolders.
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string prefix = path.TrimEnd('/') + "/";
            var paths = new SortedSet<string>(s_Registered.Keys.Where(k => k.StartsWith(prefix, StringComparison.Ordinal)));
            string folder = Path.Combine(Root, path);
            if (Directory.Exists(folder))
                foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                    paths.Add(Path.ChangeExtension(Path.GetRelativePath(Root, file), null).Replace(Path.DirectorySeparatorChar, '/'));
            return paths.Select(p => Load(p, systemTypeInstance)).Where(a => a != null).ToArray();
        }

        /// <summary>
        /// The request is already done, with its asset set, when it is returned, unlike Unity,
        /// where it finishes on a later frame.
        /// </summary>
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => new ResourceRequest(Load<T>(path));
    }
}
