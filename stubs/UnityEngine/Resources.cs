// Stand-in for UnityEngine.Resources: loads assets by path from the game's data folder (Application.dataPath) or from assets the host registered.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Registered = new Dictionary<string, Object>();
        static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
        static readonly HashSet<string> s_TextExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { ".txt", ".json", ".bytes", ".csv", ".xml", ".yaml", ".yml", ".html", ".htm", ".fnt", ".kv", ".lua", ".sql", ".md", ".tsv" };

        /// <summary>Host side: makes an asset (a prefab built in code, a sprite ...) loadable under a path.</summary>
        internal static void Register(string path, Object asset) => s_Registered[Normalize(path)] = asset;

        internal static void ResetAll()
        {
            s_Registered.Clear();
            s_Cache.Clear();
        }

        static string Normalize(string path) => path.Replace('\\', '/').Trim('/');

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            path = Normalize(path);
            if (s_Registered.TryGetValue(path, out Object registered) && !Object.IsDead(registered) && systemTypeInstance.IsInstanceOfType(registered))
                return registered;
            foreach (string file in FilesFor(path))
            {
                Object asset = FromFile(path, file, systemTypeInstance);
                if (asset != null) return asset;
            }
            return null;
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            if (assetToUnload is GameObject || assetToUnload is Component)
            {
                Debug.LogError("UnloadAsset may only be used on individual assets and can not be used on GameObject's / Components / AssetBundles or GameManagers");
                return;
            }
            foreach (var pair in new List<KeyValuePair<string, Object>>(s_Cache))
                if (ReferenceEquals(pair.Value, assetToUnload)) s_Cache.Remove(pair.Key);
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.SetDone();
            return op;
        }

        static IEnumerable<string> FilesFor(string path)
        {
            string full = Path.Combine(Application.dataPath, path);
            string dir = Path.GetDirectoryName(full);
            string name = Path.GetFileName(full);
            if (!Directory.Exists(dir)) yield break;
            var files = new List<string>(Directory.GetFiles(dir, name + ".*"));
            files.Sort(StringComparer.Ordinal);
            foreach (string file in files)
            {
                if (file.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
                if (Path.GetFileNameWithoutExtension(file) == name) yield return file;
            }
            if (File.Exists(full)) yield return full;
        }

        /// <summary>Text files become TextAssets, .prefab files blank prefab GameObjects; other asset types
        /// (Sprite, AudioClip ...) are plain instances named after the file (art is not loaded).</summary>
        static Object FromFile(string assetPath, string file, Type type)
        {
            string ext = Path.GetExtension(file);
            string key = assetPath + "|" + ext + "|" + type.FullName;
            if (s_Cache.TryGetValue(key, out Object cached) && !Object.IsDead(cached)) return cached;
            string name = Path.GetFileNameWithoutExtension(file);
            Object asset = null;
            bool isPrefab = ext.Equals(".prefab", StringComparison.OrdinalIgnoreCase);
            if (isPrefab)
            {
                if (type.IsAssignableFrom(typeof(GameObject))) asset = new GameObject(name, true);
                else if (typeof(Component).IsAssignableFrom(type)) return null;
            }
            else if (type == typeof(TextAsset) || (type == typeof(Object) && (s_TextExtensions.Contains(ext) || ext.Length == 0)))
            {
                asset = new TextAsset(name, File.ReadAllBytes(file));
            }
            else if (typeof(ScriptableObject).IsAssignableFrom(type) && type != typeof(ScriptableObject) && !type.IsAbstract)
            {
                var so = ScriptableObject.CreateInstance(type);
                string text = File.ReadAllText(file).Trim();
                if (text.StartsWith("{")) JsonUtility.FromJsonOverwrite(text, so);
                asset = so;
            }
            else if (type != typeof(Object) && type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type) && !type.IsAbstract
                     && type.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                asset = (Object)Activator.CreateInstance(type, true);
            }
            if (asset == null) return null;
            asset.name = name;
            s_Cache[key] = asset;
            return asset;
        }
    }
}
