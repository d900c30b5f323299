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
            // Only the cache entry is dropped, so the next Load builds a new object, and the
            // unloaded one stays as it was, unlike Unity, which frees the asset's data.
            foreach (var pair in new List<KeyValuePair<string, Object>>(s_Cache))
                if (ReferenceEquals(pair.Value, assetToUnload)) s_Cache.Remove(pair.Key);
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // The operation is finished at once and nothing is unloaded, whereas Unity's operation
            // runs over later frames and frees unreferenced assets.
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

        /// <summary>A .prefab file is a blank prefab, or, when its text is JSON, the objects it names: each key a component
        /// type (its value the serialized fields, as JsonUtility reads them; a string for an object field names a child path
        /// of the prefab or else an asset path, also inside arrays, lists and nested objects; for the engine's own components,
        /// such as colliders, their properties: "isTrigger", "size", "radius", "offset" ...), "children" the child objects by
        /// name, in the same form, and the object's own "tag", "layer" (a number or a layer name), "active" (false for an
        /// object saved inactive) and "position" (local, [x, y] or [x, y, z]).</summary>
        static GameObject PrefabFromFile(string name, string text)
        {
            var root = new GameObject(name, true);
            text = text.Trim();
            if (!text.StartsWith("{")) return root;
            var fills = new List<KeyValuePair<Component, System.Text.Json.JsonElement>>();
            using (var doc = System.Text.Json.JsonDocument.Parse(text))
            {
                Build(root, doc.RootElement, fills);
                foreach (var fill in fills)
                {
                    JsonUtility.FromJsonOverwrite(fill.Value.GetRawText(), fill.Key);
                    // The engine's own components keep their serialized values in properties (isTrigger, size, radius ...).
                    if (fill.Key.GetType().Assembly == typeof(Object).Assembly)
                        foreach (var p in fill.Value.EnumerateObject())
                        {
                            var property = fill.Key.GetType().GetProperty(p.Name);
                            if (property != null && property.CanWrite && !typeof(Object).IsAssignableFrom(property.PropertyType))
                                property.SetValue(fill.Key, JsonUtility.Read(p.Value, property.PropertyType, property.GetValue(fill.Key)));
                        }
                    References(root, fill.Key, fill.Value);
                    (fill.Key as ISerializationCallbackReceiver)?.OnAfterDeserialize();
                }
            }
            return root;
        }

        static void Build(GameObject go, System.Text.Json.JsonElement element, List<KeyValuePair<Component, System.Text.Json.JsonElement>> fills)
        {
            foreach (var property in element.EnumerateObject())
            {
                if (property.Name == "children")
                {
                    foreach (var child in property.Value.EnumerateObject())
                    {
                        var childObject = new GameObject(child.Name, true);
                        childObject.transform.SetParent(go.transform, false);
                        Build(childObject, child.Value, fills);
                    }
                    continue;
                }
                switch (property.Name)
                {
                    case "tag": go.tag = property.Value.GetString(); continue;
                    case "layer": go.layer = property.Value.ValueKind == System.Text.Json.JsonValueKind.String ? LayerMask.NameToLayer(property.Value.GetString()) : property.Value.GetInt32(); continue;
                    case "active": go.SetActive(property.Value.GetBoolean()); continue;
                    case "position":
                        var p = new float[3];
                        int i = 0;
                        foreach (var c in property.Value.EnumerateArray()) p[i++] = c.GetSingle();
                        go.transform.localPosition = new Vector3(p[0], p[1], p[2]);
                        continue;
                }
                Type type = ComponentType(property.Name) ?? throw new UnityException("prefab " + go.name + ": no component type " + property.Name);
                // A component that an earlier one required is already there: the file holds it once.
                Component existing = go.GetComponent(type);
                Component component = existing != null && existing.GetType() == type ? existing : go.AddComponent(type);
                fills.Add(new KeyValuePair<Component, System.Text.Json.JsonElement>(component, property.Value.Clone()));
            }
        }

        /// <summary>Object fields named by a string (a child path or an asset path), also inside arrays, lists and
        /// nested serializable objects (an event's persistent calls).</summary>
        static void References(GameObject root, object target, System.Text.Json.JsonElement json)
        {
            if (target == null || json.ValueKind != System.Text.Json.JsonValueKind.Object) return;
            foreach (var f in JsonUtility.SerializedFields(target.GetType()))
            {
                if (!json.TryGetProperty(f.Name, out var v)) continue;
                Type type = f.FieldType;
                Type element = type.IsArray ? type.GetElementType() : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
                if (typeof(Object).IsAssignableFrom(type))
                {
                    if (v.ValueKind == System.Text.Json.JsonValueKind.String) f.SetValue(target, Reference(root, v.GetString(), type));
                }
                else if (element != null && v.ValueKind == System.Text.Json.JsonValueKind.Array && f.GetValue(target) is System.Collections.IList items)
                {
                    int i = 0;
                    foreach (var item in v.EnumerateArray())
                    {
                        if (typeof(Object).IsAssignableFrom(element) && item.ValueKind == System.Text.Json.JsonValueKind.String)
                            items[i] = Reference(root, item.GetString(), element);
                        else if (!element.IsValueType) References(root, items[i], item);
                        i++;
                    }
                }
                else if (!type.IsValueType && type != typeof(string)) References(root, f.GetValue(target), v);
            }
        }

        static Object Reference(GameObject root, string path, Type type)
        {
            Transform child = root.transform.Find(path);
            if (child != null)
                return type.IsAssignableFrom(typeof(GameObject)) ? child.gameObject : (Object)child.GetComponent(type);
            Object asset = Load(path, type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) ? typeof(GameObject) : type);
            return asset is GameObject prefab && type != typeof(GameObject) ? prefab.GetComponent(type) : asset;
        }

        static readonly Dictionary<string, Type> s_ComponentTypes = new Dictionary<string, Type>();
        static Type ComponentType(string name)
        {
            if (s_ComponentTypes.TryGetValue(name, out Type found)) return found;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = assembly.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types; }
                foreach (Type t in types)
                    if (t != null && (t.Name == name || t.FullName == name) && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
                        found = found ?? t;
            }
            return s_ComponentTypes[name] = found;
        }

        /// <summary>Text files become TextAssets, .prefab files prefab GameObjects (see PrefabFromFile); other asset types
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
                // Asking for a component type gives null for a prefab file, whereas Unity's Load
                // returns that component of the prefab's root.
                if (type.IsAssignableFrom(typeof(GameObject))) asset = PrefabFromFile(name, File.ReadAllText(file));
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
            // When the requested type is Object, a file that is neither text nor a prefab gives
            // null here, so Load(path) finds no image or sound, whereas Unity would return the
            // asset.
            if (asset == null) return null;
            asset.name = name;
            s_Cache[key] = asset;
            return asset;
        }
    }
}
