// Stand-in for UnityEngine.PlayerPrefs: key/value settings kept in a file in Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        const string FileName = "PlayerPrefs.txt";
        static Dictionary<string, object> s_Values;
        static string s_LoadedFrom;
        static readonly object s_Lock = new object();

        /// <summary>
        /// Values live in a tab-separated text file under Application.persistentDataPath, unlike
        /// Unity, which keeps them in a platform store such as the Windows registry.
        /// </summary>
        static string FilePath => Path.Combine(Application.persistentDataPath, FileName);

        static Dictionary<string, object> Values
        {
            get
            {
                string path = FilePath;
                if (s_Values == null || s_LoadedFrom != path)
                {
                    s_Values = Load(path);
                    s_LoadedFrom = path;
                }
                return s_Values;
            }
        }

        /// <summary>Drops the values held in memory; the next call reads the file again (engine reset).</summary>
        internal static void Forget()
        {
            lock (s_Lock) { s_Values = null; s_LoadedFrom = null; }
        }

        static Dictionary<string, object> Load(string path)
        {
            var values = new Dictionary<string, object>();
            if (!File.Exists(path)) return values;
            foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 3) continue;
                string key = Unescape(parts[1]), raw = Unescape(parts[2]);
                switch (parts[0])
                {
                    case "i": values[key] = int.Parse(raw, CultureInfo.InvariantCulture); break;
                    case "f": values[key] = float.Parse(raw, CultureInfo.InvariantCulture); break;
                    case "s": values[key] = raw; break;
                }
            }
            return values;
        }

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        static string Unescape(string s)
        {
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    char n = s[++i];
                    sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
                }
                else sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// The lock lets any thread call these methods, unlike Unity, whose PlayerPrefs can only be
        /// called from the main thread.
        /// </summary>
        static void Set(string key, object value) { lock (s_Lock) Values[key] = value; }
        static T Get<T>(string key, T defaultValue)
        {
            lock (s_Lock) return Values.TryGetValue(key, out object v) && v is T t ? t : defaultValue;
        }

        public static void SetInt(string key, int value) => Set(key, value);
        public static int GetInt(string key) => Get(key, 0);
        public static int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static float GetFloat(string key) => Get(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Get(key, defaultValue);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static string GetString(string key) => Get(key, "");
        public static string GetString(string key, string defaultValue) => Get(key, defaultValue);
        public static bool HasKey(string key) { lock (s_Lock) return Values.ContainsKey(key); }
        public static void DeleteAll() { lock (s_Lock) Values.Clear(); }

        /// <summary>Writes all values to the file.</summary>
        public static void Save()
        {
            // Only this method writes the file, so unsaved values are lost with the process,
            // unlike Unity, which also saves preferences when the application quits.
            lock (s_Lock)
            {
                var sb = new StringBuilder();
                foreach (var pair in Values)
                {
                    string type = pair.Value is int ? "i" : pair.Value is float ? "f" : "s";
                    string raw = pair.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture)
                               : pair.Value is int i ? i.ToString(CultureInfo.InvariantCulture) : (string)pair.Value;
                    sb.Append(type).Append('\t').Append(Escape(pair.Key)).Append('\t').Append(Escape(raw)).Append('\n');
                }
                File.WriteAllText(FilePath, sb.ToString(), new UTF8Encoding(false));
            }
        }
    }
}
