/*
 * Makes sure the local resource folder holds the game's files, then brings them up to date from a
 * server. Start calls CheckExtractResource, which either accepts an earlier copy or runs
 * ExtractResource to copy every file listed in the bundled allfiles.txt manifest out of the app
 * content folder. Every outcome of that step then starts the UpdateResource coroutine.
 * UpdateResource compares the server manifest with the local one by per-file integer checksums,
 * queues downloads on a ThreadManager component and polls completedFiles, which OnThreadEvent
 * fills as the worker reports finished files. When the pass ends, control goes back to
 * ResourceManager through FinishUpdate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;

namespace Rebellion
{
    public class GameStartupResCheck : MonoBehaviour
    {
        /// <summary>
        /// Absolute resource root ending in a slash; every manifest entry is a path relative to it,
        /// and download targets are built as this root plus the entry.
        /// </summary>
        private string resRootPath;

        public bool IsReady { get; private set; }

        /// <summary>
        /// Unity runs Awake as soon as the component is added, so the ThreadManager and resRootPath
        /// exist before Start begins the extraction check.
        /// </summary>
        private void Awake()
        {
            IsReady = false;
            threadManager = gameObject.AddComponent<ThreadManager>();
            InitDataPath();
        }

        private void Start()
        {//进来检查一下解压，下载资源
            CheckExtractResource();
        }
        /// <summary>
        /// Sums the expected sizes of finished downloads. Each completed name has the root prefix
        /// cut off to get its manifest-relative key, which is looked up in fileSizes, and names
        /// with no entry add 0. For example, with root "/data/res/" the name
        /// "/data/res/ui/a.bundle" gives the key "ui/a.bundle". Every name must be at least as long
        /// as resRootPath, or Substring throws.
        /// </summary>
        private long GetCompletedSize()
        {
            long tmpCurrSize = 0;
            long tmpTargetSize = 0;
            string tmpUpdateFile = string.Empty;
            string tmpUpdateRootDir = resRootPath;
            for (int i = 0, cnt = completedFiles.Count; i < cnt; ++i)
            {
                tmpTargetSize = 0;
                tmpUpdateFile = completedFiles[i].Substring(tmpUpdateRootDir.Length);
                if (fileSizes.TryGetValue(tmpUpdateFile, out tmpTargetSize))
                {
                    tmpCurrSize += tmpTargetSize;
                }
            }
            return tmpCurrSize;
        }
        private void InitDataPath()
        {
            // The root is resolved once and the same string goes to ResourceManager, so both sides
            // build paths from one root.
            resRootPath = getDataPath();
            ResourceManager.SetDataPath(resRootPath);
            Debug.Log("DataPath:" + resRootPath);
        }

        #region 检查解压资源
        /// <summary>
        /// Picks the resource root for each platform: persistent data on mobile, a res folder
        /// beside the project's Assets folder in the editor, and the streaming assets folder
        /// elsewhere. For example, an editor dataPath of "/proj/Assets" is cut at its last slash,
        /// giving "/proj/res/". If the persistent data folder does not exist, that choice is
        /// replaced by a path under PathConfig. Every branch ends the path with a slash, which
        /// later concatenations rely on.
        /// </summary>
        public static string getDataPath()
        {
            string dataPath = string.Empty;
            string resRootDirName = "res";

            if (Application.isMobilePlatform)
            {
                dataPath = Application.persistentDataPath + "/" + resRootDirName + "/";
            }
            else if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
            {
                int index = Application.dataPath.LastIndexOf('/');
                dataPath = Application.dataPath.Substring(0, index + 1) + resRootDirName + "/";
            }
            else
            {
                dataPath = Application.streamingAssetsPath + "/";
            }

            if (!Directory.Exists(Application.persistentDataPath))
            {
                dataPath = PathConfig.RootFolder + "/" + PathConfig.AppFolderName + "/" + resRootDirName + "/";
            }

            return dataPath;
        }
        //检查解压
        public void CheckExtractResource()
        {
            // An earlier extraction counts only when the root folder, its manifest and the saved
            // completion flag all agree. The flag alone would miss a deleted folder, and the files
            // alone would miss a copy that stopped before the flag was set.
            Debug.Log("CheckExtractResource()");
            bool isExists = Directory.Exists(resRootPath);
            bool isBaseFileExists = File.Exists(resRootPath + "allfiles.txt");
            bool isExtractSuccess = isExists & isBaseFileExists;
            bool isExtractSuccessKey = PlayerPrefs.GetInt(ExtractCompleteKey) == 1;
            if (isExtractSuccess && isExtractSuccessKey)
            {
                Debug.Log("CheckExtractResource()解包完成");
                EventBus.Broadcast("EXTRACT_FINISH");
                startChekUpdateResource();
                return;
            }

            StartCoroutine(ExtractResource());
        }

        /// <summary>
        /// Set to 1 only after a full extraction pass, or when there is nothing to copy. It is
        /// reset to 0 at the start of each pass, so a pass that stops midway is redone on the next
        /// launch.
        /// </summary>
        private const string ExtractCompleteKey = "PLAYERPREF_ISEXTRACT_COMPLETE";
        private static string appContentPath;
        /// <summary>
        /// Location of the bundled files, cached after the first call. On Android it is a jar:file
        /// URL into the package, which File cannot read, so the Android branches of ExtractResource
        /// fetch through WWW instead.
        /// </summary>
        public static string AppContentPath()
        {
            if (!string.IsNullOrEmpty(appContentPath))
            {
                return appContentPath;
            }
            RuntimePlatform platform = Application.platform;
            if (platform == RuntimePlatform.IPhonePlayer)
            {
                appContentPath = Application.dataPath + "/Raw/";
            }
            else if (platform == RuntimePlatform.Android)
            {
                appContentPath = "jar:file://" + Application.dataPath + "!/assets/";
            }
            else
            {
                appContentPath = Application.dataPath + "/StreamingAssets/";
            }
            return appContentPath;
        }


        public bool hasAgreeDownloadRes;
        /// <summary>
        /// Copies the bundled files into the resource root, yielding between steps. The manifest is
        /// copied first, then each file it names, one per frame.
        /// </summary>
        private IEnumerator ExtractResource()
        {
            Debug.Log(" 进来准备解压");
            PlayerPrefs.SetInt(ExtractCompleteKey, 0);
            string tmpPersistentDataPath = resRootPath;
            string tmpStreamingAssetsPath = AppContentPath();

            // When the root already is the content folder, nothing needs copying, so it is marked
            // extracted and goes straight to the update check.
            if (string.Equals(tmpPersistentDataPath, tmpStreamingAssetsPath, StringComparison.OrdinalIgnoreCase))
            {
                PlayerPrefs.SetInt(ExtractCompleteKey, 1);
                EventBus.Broadcast("EXTRACT_FINISH");
                startChekUpdateResource();
                yield break;
            }

            // Removing the old root first drops the leftovers of any earlier partial copy before
            // the files are written again.
            if (Directory.Exists(tmpPersistentDataPath))
            {
                Directory.Delete(tmpPersistentDataPath, true);
            }
            Directory.CreateDirectory(tmpPersistentDataPath);
            Debug.Log(" 创建目录" + tmpPersistentDataPath);
            var infile = tmpStreamingAssetsPath + "allfiles.txt";
            var outfile = tmpPersistentDataPath + "allfiles.txt";

            Debug.Log("存在Infile," + File.Exists(infile) + " : " + infile);
            Debug.Log("存在Outfile," + File.Exists(outfile) + " : " + outfile);

            if (File.Exists(outfile))
            {
                File.Delete(outfile);
            }
            bool isFirstFileSuccessfulExtract = false;
            if (Application.platform == RuntimePlatform.Android)
            {
                Debug.Log("正在加载文件: " + infile);
                var www = new WWW(infile);
                yield return www;
                Debug.Log("加载文件完毕: " + www.isDone);
                if (www.isDone)
                {
                    Debug.Log(" 写入基本文件" + outfile);
                    File.WriteAllBytes(outfile, www.bytes);
                    isFirstFileSuccessfulExtract = true;
                }

                if (null != www)
                {
                    www.Dispose();
                }

                www = null;
                yield return 0;
            }
            else
            {
                if (File.Exists(infile))
                {
                    File.Copy(infile, outfile, true);
                    isFirstFileSuccessfulExtract = true;
                }
            }

            yield return new WaitForEndOfFrame();
            // Without a manifest copy there is no file list, so extraction stops here. The flag
            // stays 0, the update check still runs, and the next launch tries to extract again.
            if (!isFirstFileSuccessfulExtract)
            {
                startChekUpdateResource();
                yield break;
            }

            Debug.Log(" 准备获取所有文件：" + outfile);
            string[] allLines = File.ReadAllLines(outfile);
            for (int i = 0, allLinesLength = allLines.Length; i < allLinesLength; i++)
            {
                string fileMd5 = allLines[i];
                Debug.Log("file:" + fileMd5);
                // Each line is split on commas and only field 0, the relative path, is used here.
                // A line such as "ui/a.bundle,12345" copies ui/a.bundle from the content folder to
                // the same relative path under the root.
                string[] substring = fileMd5.Split(',');
                infile = tmpStreamingAssetsPath + substring[0];
                outfile = tmpPersistentDataPath + substring[0];
                Debug.Log("解压文件Infile" + File.Exists(infile) + " : " + infile);
                Debug.Log("解压文件Outfile" + File.Exists(outfile) + " : " + outfile);
                // Subfolders named in the relative path are created before writing, since
                // File.Copy and File.WriteAllBytes do not create missing directories.
                var dirPath = Path.GetDirectoryName(outfile);
                if (!Directory.Exists(dirPath))
                {
                    Directory.CreateDirectory(dirPath);
                }

                if (Application.platform == RuntimePlatform.Android)
                {
                    var www = new WWW(infile);
                    yield return www;
                    if (www.isDone)
                    {
                        File.WriteAllBytes(outfile, www.bytes);
                    }

                    www.Dispose();
                    www = null;
                    yield return 0;
                }
                else
                {
                    if (File.Exists(outfile))
                    {
                        File.Delete(outfile);
                    }

                    File.Copy(infile, outfile, true);
                }
                // Yielding after every file spreads the copy over many frames instead of blocking
                // a single one.
                yield return new WaitForEndOfFrame();
            }

            yield return new WaitForEndOfFrame();
            // Reached only after every manifest line has been handled.
            PlayerPrefs.SetInt(ExtractCompleteKey, 1);
            Debug.Log(" 解包完成");
            EventBus.Broadcast("EXTRACT_FINISH");
            startChekUpdateResource();
        }
        #endregion

        /// <summary>
        /// Entry point for the update pass, called at the end of every extraction outcome.
        /// </summary>
        public void startChekUpdateResource()
        {
            StartCoroutine(UpdateResource());
        }
        /// <summary>
        /// Gives a time-based string that UpdateResource appends as a query value to every request
        /// URL of one pass.
        /// </summary>
        private string GetTimeStamp()
        {
            return DateTime.Now.ToString("yyyymmddhhmmss");
        }
        /// <summary>
        /// Clears the download bookkeeping and fetches the server manifest. It then builds local
        /// and server maps from path to checksum, downloads each file whose local copy is missing
        /// or whose checksum differs, and reports completion. completedFiles must be cleared here
        /// because IsFileCompleted treats any recorded path as done.
        /// </summary>
        private IEnumerator UpdateResource()
        {
            completedFiles.Clear();
            fileSizes.Clear();
            totalDownloadSize = 0;
            var tmpOutPath = resRootPath;
            var tmpCurrentTimeStr = GetTimeStamp();
            var tmpServerResUrl = "http://resserver.example/res/";

            //获取当前最新文件目录
            string allfilesDownLoadUrl = tmpServerResUrl + "allfiles.txt" + "?v=" + tmpCurrentTimeStr;
            Debug.LogWarning("LoadUpdate---->>>" + allfilesDownLoadUrl);

            // The manifest request gets 5 seconds of real time, which the time scale does not
            // stretch. On timeout the pass ends through FinishUpdate with nothing compared or
            // downloaded.
            float tmpStartTime = Time.realtimeSinceStartup;
            WWW www = new WWW(allfilesDownLoadUrl);
            while (!www.isDone)
            {
                if (Time.realtimeSinceStartup - tmpStartTime >= 5f)
                {
                    Debug.Log("下载allfiles失败");
                    www.Dispose();
                    www = null;
                    ModuleLocator.Get<ResourceManager>().FinishUpdate();
                    yield break;
                }
                yield return null;
            }

            yield return www;
            // A failed request also ends the pass through FinishUpdate, leaving the local files
            // and the local manifest unchanged.
            if (www.error != null)
            {
                Debug.Log("下载allfiles失败");
                OnUpdateFailed("无法检测资源是否完整, 请检查网络, " + www.error);
                www.Dispose();
                www = null;
                ModuleLocator.Get<ResourceManager>().FinishUpdate();
                yield break;
            }

            Debug.Log("download allfiles success");
            if (!Directory.Exists(tmpOutPath))
            {
                Directory.CreateDirectory(tmpOutPath);
            }

            // Local manifest as a map from path to checksum. Only the first line for each path is
            // kept, and lines with fewer than two fields are skipped. Each listed path is marked
            // ready before any comparison, so files from earlier runs count as ready even when
            // they are not downloaded again. int.Parse throws if the second field is not an
            // integer.
            var tmpLocalFileInfoALines = new Dictionary<string, int>();
            var tmpLocalAllfilePath = tmpOutPath + "allfiles.txt";
            string[] tmpLocalFileInfoFileds = string.Empty.Split('|');
            string[] tmpLocalFileInfoPart = string.Empty.Split(',');
            //检查本地目录是否一致 

            if (File.Exists(tmpLocalAllfilePath))
            {
                using (var reader = new StreamReader(tmpLocalAllfilePath))
                {
                    string line = null;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (!string.IsNullOrEmpty(line))
                        {
                            tmpLocalFileInfoPart = line.Split(',');
                            if (tmpLocalFileInfoPart.Length > 1 && !tmpLocalFileInfoALines.ContainsKey(tmpLocalFileInfoPart[0]))
                            {
                                int tmpCRC = int.Parse(tmpLocalFileInfoPart[1]);
                                tmpLocalFileInfoALines.Add(tmpLocalFileInfoPart[0], tmpCRC);
                                ModuleLocator.Get<ResourceManager>().MarkResourceReady(tmpLocalFileInfoPart[0]);
                            }
                        }

                    }

                }
            }


            // The raw bytes are kept so the server manifest can be saved unchanged later, once the
            // download results are known.
            var serverFileBytes = www.bytes;
            var resVersionData = www.text;
            www.Dispose();
            www = null;
            var resVerLines = resVersionData.Split('\n');
            var fileRelativePath = string.Empty;
            var tmpNeedUpdateFiles = new Dictionary<string, int>();
            var tmpFileInfoLines = new List<string>(resVerLines);
            // Lines are split on '\n' with '\r' removed. Empty lines, lines with an empty path and
            // lines with no comma are skipped. Lines are walked from last to first, and a path is
            // added only if it is absent, so for duplicates the last line wins: "a,1" followed by
            // "a,2" yields a→2.
            for (var i = tmpFileInfoLines.Count - 1; i >= 0; --i)
            {
                fileRelativePath = tmpFileInfoLines[i].Replace("\r", "");
                if (string.IsNullOrEmpty(tmpFileInfoLines[i]))
                {
                    continue;
                }
                tmpLocalFileInfoFileds = fileRelativePath.Split(',');
                if (string.IsNullOrEmpty(tmpLocalFileInfoFileds[0]) || tmpLocalFileInfoFileds.Length <= 1)
                {
                    continue;
                }
                if (!tmpNeedUpdateFiles.ContainsKey(tmpLocalFileInfoFileds[0]))
                {
                    int tmpCRC = int.Parse(tmpLocalFileInfoFileds[1]);
                    tmpNeedUpdateFiles.Add(tmpLocalFileInfoFileds[0], tmpCRC);
                }
            }
            // This time is taken once, so the 120-second limit covers the whole download loop
            // rather than each file. After it runs out, each later file's wait exits on its first
            // check unless that file is already recorded, and the file then counts as not
            // downloaded.
            var tmpStartTime2 = Time.realtimeSinceStartup;
            var tmpAllDownloaded = true;
            foreach (var tmpServerFileInfoPair in tmpNeedUpdateFiles)
            {
                var tmpFileRelativePath = tmpServerFileInfoPair.Key;
                var tmpDownloadFileAbsPath2 = (tmpOutPath + tmpFileRelativePath).Trim();
                // An entry whose resolved path falls outside the root, such as one beginning with
                // "../", is skipped. It is neither downloaded nor marked ready.
                if (!IsInsideRoot(tmpOutPath, tmpDownloadFileAbsPath2))
                {
                    Debug.LogWarning("skip file outside res root: " + tmpFileRelativePath);
                    continue;
                }

                //创建目录
                var dirPath = Path.GetDirectoryName(tmpDownloadFileAbsPath2);
                if (!Directory.Exists(dirPath))
                {
                    Directory.CreateDirectory(dirPath);
                }


                //url
                var fileUrl = tmpServerResUrl + tmpFileRelativePath + "?v=" + tmpCurrentTimeStr;
                // A download is needed when the file is missing, or when it exists, the local
                // manifest lists it and the two checksums differ. For example, local 123 against
                // server 456 downloads, while a file that is present but absent from the local
                // manifest is kept as it is.
                bool needDownload = !File.Exists(tmpDownloadFileAbsPath2);
                if (false == needDownload && tmpLocalFileInfoALines.ContainsKey(tmpFileRelativePath))
                {
                    var localCRC = tmpLocalFileInfoALines[tmpFileRelativePath];
                    var serverCRC = tmpServerFileInfoPair.Value;
                    needDownload = localCRC != serverCRC;
                }
                if (needDownload)
                {
                    // The old copy is deleted first, so a failed download leaves nothing outdated
                    // at that path.
                    if (File.Exists(tmpDownloadFileAbsPath2))
                    {
                        File.Delete(tmpDownloadFileAbsPath2);
                    }
                    Debug.Log("downloading:" + fileUrl);
                    //下载
                    DownloadFile(fileUrl, tmpDownloadFileAbsPath2);

                    while (!IsFileCompleted(tmpDownloadFileAbsPath2))
                    {
                        if (Time.realtimeSinceStartup - tmpStartTime2 >= 120.0f)
                        {
                            break;
                        }
                        yield return new WaitForEndOfFrame();
                    }

                    //资源下载完成
                    if (IsFileCompleted(tmpDownloadFileAbsPath2))
                    {
                        ModuleLocator.Get<ResourceManager>().MarkResourceReady(tmpFileRelativePath);
                    }
                    else
                    {
                        tmpAllDownloaded = false;
                    }
                }
            }

            //写入文件
            if (tmpAllDownloaded)
            {
                File.WriteAllBytes(tmpOutPath + "allfiles.txt", serverFileBytes);
            }
            yield return new WaitForEndOfFrame();
            // Both counts are the number of server manifest lines, empty lines included, and
            // OnUpdateComplete does not use them.
            OnUpdateComplete(tmpFileInfoLines.Count, tmpFileInfoLines.Count);
        }

        private void OnUpdateComplete(int current, int total)
        {
            OnResourceInited();
        }

        private void OnUpdateFailed(string message)
        {
            Debug.Log("更新失败");
        }

        /// <summary>
        /// Names the worker reported as finished, each stored once. The list is cleared at the
        /// start of every update pass.
        /// </summary>
        private List<string> completedFiles = new List<string>();
        private Dictionary<string, long> fileSizes = new Dictionary<string, long>();
        private long totalDownloadSize;
        private ThreadManager threadManager;
        private bool IsFileCompleted(string path)
        {
            return completedFiles.Contains(path);
        }

        /// <summary>
        /// Both paths are resolved with Path.GetFullPath, which removes ".." segments. The root
        /// gets a trailing separator so that a sibling such as "/data/res2/x" does not match the
        /// root "/data/res". The ordinal comparison is case-sensitive.
        /// </summary>
        private static bool IsInsideRoot(string rootPath, string filePath)
        {
            string root = Path.GetFullPath(rootPath);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            string full = Path.GetFullPath(filePath);
            return full.StartsWith(root, StringComparison.Ordinal);
        }

        /// <summary>
        /// Packs the URL and the destination path, in that order, as the parameters of an
        /// UPDATE_DOWNLOAD request and queues it on the ThreadManager with OnThreadEvent as the
        /// callback.
        /// </summary>
        private void DownloadFile(string url, string path)
        {
            object[] obj = new object[] { url, path };
            EventRequest msg = new EventRequest();
            msg.EventName = "UPDATE_DOWNLOAD";
            msg.Parameters.AddRange(obj);
            threadManager.AddEvent(msg, OnThreadEvent);
        }

        /// <summary>
        /// Only UPDATE_DOWNLOAD_ONFILECOMPLETE with FileCompleteEventArgs changes state, adding the
        /// file name to completedFiles once. Other events, and null or other argument types, are
        /// ignored.
        /// </summary>
        private void OnThreadEvent(string eventName, EventArgs args)
        {
            switch (eventName)
            {
                case "UPDATE_FINISH":
                    break;
                case "UPDATE_EXTRACT":
                    break;
                case "UPDATE_DOWNLOAD_ONFILECOMPLETE":
                    if (args != null)
                    {
                        if (args is FileCompleteEventArgs)
                        {
                            FileCompleteEventArgs fileArgs = (FileCompleteEventArgs)args;
                            if (false == completedFiles.Contains(fileArgs.FileName))
                            {
                                completedFiles.Add(fileArgs.FileName);
                            }
                        }
                    }
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Reached after every update pass that received a server manifest; the failure paths in
        /// UpdateResource call FinishUpdate directly.
        /// </summary>
        public void OnResourceInited()
        {
            Debug.Log("资源更新下载完成");
            ModuleLocator.Get<ResourceManager>().FinishUpdate();
        }
    }
}
