using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

namespace Rebellion
{
    /// <summary>
    /// Runs requests off the main thread and hands their results to the callbacks in Update, on
    /// the main thread. "UPDATE_DOWNLOAD" (parameters: url, file path) saves the url's content to
    /// the file and reports "UPDATE_DOWNLOAD_ONFILECOMPLETE" with the file name; a failed download
    /// is logged and reports "UPDATE_FILE_ERROR" with the file name. Its one caller,
    /// GameStartupResCheck, sends no other kind.
    /// </summary>
    public class ThreadManager : MonoBehaviour
    {
        private static readonly System.Net.Http.HttpClient http = new System.Net.Http.HttpClient();
        private readonly Queue<Action> results = new Queue<Action>();

        public void AddEvent(EventRequest request, Action<string, EventArgs> callback)
        {
            Task.Run(() => Run(request, callback));
        }

        private void Run(EventRequest request, Action<string, EventArgs> callback)
        {
            if (request.EventName != "UPDATE_DOWNLOAD")
            {
                return;
            }
            var url = (string)request.Parameters[0];
            var path = (string)request.Parameters[1];
            try
            {
                var bytes = http.GetByteArrayAsync(url).GetAwaiter().GetResult();
                var folder = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                File.WriteAllBytes(path, bytes);
                Post(() => callback?.Invoke("UPDATE_DOWNLOAD_ONFILECOMPLETE", new FileCompleteEventArgs { FileName = path }));
            }
            catch (Exception ex)
            {
                Post(() =>
                {
                    Debug.LogWarning("download failed: " + url + " " + ex.Message);
                    callback?.Invoke("UPDATE_FILE_ERROR", new FileCompleteEventArgs { FileName = path });
                });
            }
        }

        private void Post(Action action)
        {
            lock (results)
            {
                results.Enqueue(action);
            }
        }

        private void Update()
        {
            while (true)
            {
                Action next;
                lock (results)
                {
                    if (results.Count == 0)
                    {
                        return;
                    }
                    next = results.Dequeue();
                }
                next();
            }
        }
    }
}
