// Stand-in for UnityEngine.Application: data and save folders from settings, platform facts, quitting.
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public enum SystemLanguage
    {
        Chinese = 6,
        English = 10,
        ChineseSimplified = 40,
        ChineseTraditional = 41,
        Unknown = 42
    }

    public static class Application
    {
        /// <summary>Saves, databases and the PlayerPrefs file: $UNITY_PERSISTENT_DATA_PATH, else &lt;temp&gt;/Rebellion.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Path.GetTempPath(), "Rebellion");
                Directory.CreateDirectory(path);
                return path.Replace('\\', '/').TrimEnd('/');
            }
        }
        public static string temporaryCachePath
        {
            get
            {
                string path = Path.Combine(persistentDataPath, "Cache");
                Directory.CreateDirectory(path);
                return path.Replace('\\', '/');
            }
        }

        /// <summary>The game's data folder (src/Resources): $UNITY_DATA_PATH, else found by walking up from the program's folder.</summary>
        public static string dataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(AppContext.BaseDirectory, "Resources");
                    for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                    {
                        string candidate = Path.Combine(dir.FullName, "src", "Resources");
                        if (Directory.Exists(candidate)) { path = candidate; break; }
                    }
                }
                return Path.GetFullPath(path).Replace('\\', '/').TrimEnd('/');
            }
        }
        public static string streamingAssetsPath => dataPath + "/StreamingAssets";

        public static RuntimePlatform platform
        {
            get
            {
                // Only desktop players are reported, so isMobilePlatform is always false here,
                // unlike on Android or iOS.
                if (OperatingSystem.IsWindows()) return RuntimePlatform.WindowsPlayer;
                if (OperatingSystem.IsMacOS()) return RuntimePlatform.OSXPlayer;
                return RuntimePlatform.LinuxPlayer;
            }
        }
        /// <summary>
        /// These are fixed values here, whereas Unity gives true for isEditor in the editor and
        /// false for isPlaying outside play mode.
        /// </summary>
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Fixed here, whereas Unity reads the version from the player settings.
        /// </summary>
        public static string version => "1.0";
        public static SystemLanguage systemLanguage
        {
            get
            {
                CultureInfo culture = CultureInfo.CurrentUICulture;
                if (culture.TwoLetterISOLanguageName == "zh")
                    return culture.Name.Contains("Hant") || culture.Name.EndsWith("TW") || culture.Name.EndsWith("HK") ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                if (culture.TwoLetterISOLanguageName == "en" || culture.Equals(CultureInfo.InvariantCulture)) return SystemLanguage.English;
                // Languages other than Chinese and English give Unknown here, whereas Unity names
                // many more.
                return SystemLanguage.Unknown;
            }
        }

        /// <summary>Calls OnApplicationQuit on the scripts, saves PlayerPrefs and tells the host loop to stop (Engine.QuitRequested).</summary>
        public static void Quit()
        {
            if (Engine.QuitRequested) return;
            Engine.QuitRequested = true;
            Engine.BroadcastToAll("OnApplicationQuit");
            PlayerPrefs.Save();
        }
    }
}
