// Stands in for Unity's WWW: file addresses and local paths are read from disk (an asset bundle there is a folder of the data folder, an error when it lacks one); any other address fails as when offline.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly string localPath;

        public WWW(string url)
        {
            this.url = url;
            localPath = LocalPath(url);
            if (localPath == null)
                error = "Cannot resolve destination host";
            else if (File.Exists(localPath))
                bytes = File.ReadAllBytes(localPath);
            else
                error = "Cannot find file " + localPath;
        }

        private WWW(string url, bool bundle)
        {
            this.url = url;
            localPath = LocalPath(url);
            if (localPath == null)
                error = "Cannot resolve destination host";
            else if (!Directory.Exists(Path.Combine(Application.dataPath, BundleName())))
                error = "Cannot find file " + localPath;
        }

        public string url { get; }
        public bool isDone => true;
        public string error { get; }
        public byte[] bytes { get; } = new byte[0];
        public string text => Encoding.UTF8.GetString(bytes);
        public override bool keepWaiting => false;

        /// <summary>The bundle at a local address: its path below the streaming assets folder names it.</summary>
        public AssetBundle assetBundle
        {
            get
            {
                return localPath == null ? null : new AssetBundle(BundleName());
            }
        }

        private string BundleName()
        {
            string root = Path.GetFullPath(Application.streamingAssetsPath) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(localPath);
            return (full.StartsWith(root, StringComparison.Ordinal) ? full.Substring(root.Length) : Path.GetFileName(full)).Replace('\\', '/');
        }

        public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url, true);

        public void Dispose()
        {
        }

        private static string LocalPath(string url)
        {
            if (url == null)
                return null;
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                return new Uri(url).LocalPath;
            if (url.Contains("://"))
                return null;
            return url;
        }
    }
}
