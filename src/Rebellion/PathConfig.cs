using UnityEngine;

namespace Rebellion
{
    /// <summary>
    /// The fallback data folder, root + "/" + app folder, that GameStartupResCheck uses when
    /// persistentDataPath does not exist.
    /// </summary>
    public static class PathConfig
    {
        /// <summary>
        /// The root folder.
        /// </summary>
        public static string RootFolder => Application.temporaryCachePath;

        /// <summary>
        /// The app's folder under the root.
        /// </summary>
        public static string AppFolderName => "Rebellion";
    }
}
