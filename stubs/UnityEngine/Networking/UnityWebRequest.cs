// Stand-in for UnityEngine.Networking.UnityWebRequest: no network traffic. file:// addresses are read from disk, addresses on this machine (localhost) go to the in-process game server stand-in (stubs/GameServer), and any other address fails as when offline.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";

        private readonly Dictionary<string, string> _fields;

        public string url { get; set; }
        public string method { get; set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isDone { get; private set; }
        public long responseCode { get; private set; }
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();

        public UnityWebRequest(string url, string method, IDictionary<string, string> fields = null)
        {
            this.url = url;
            this.method = method;
            _fields = fields == null ? new Dictionary<string, string>() : new Dictionary<string, string>(fields);
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET);
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            return new UnityWebRequest(uri, kHttpVerbPOST, formData == null ? null : formData.Fields);
        }

        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            return new UnityWebRequest(uri, kHttpVerbPOST, formFields);
        }

        /// <summary>
        /// Runs the request at once; the returned operation is already done.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                Fail("Malformed URL");
            }
            else if (uri.IsFile)
            {
                if (File.Exists(uri.LocalPath))
                    Succeed(File.ReadAllBytes(uri.LocalPath));
                else
                    Fail("Cannot open file " + uri.LocalPath);
            }
            else if (uri.IsLoopback && GameServerStandIn.GameServer.Current != null)
            {
                // A protocol that the server stand-in does not answer fails as when offline.
                string body = GameServerStandIn.GameServer.Current.Handle(uri.AbsolutePath, _fields);
                if (body == null)
                    Fail("Cannot connect to destination host");
                else
                    Succeed(Encoding.UTF8.GetBytes(body));
            }
            else
            {
                Fail("Cannot resolve destination host");
            }
            isDone = true;
            return new UnityWebRequestAsyncOperation(this);
        }

        private void Succeed(byte[] data)
        {
            responseCode = 200;
            downloadHandler.data = data;
        }

        private void Fail(string message)
        {
            isNetworkError = true;
            error = message;
            downloadHandler.data = new byte[0];
        }

        /// <summary>
        /// Nothing is released here, whereas Unity's Dispose frees the request's native memory and
        /// its handlers.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; } = new byte[0];
        public string text => data == null ? "" : Encoding.UTF8.GetString(data);
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; }

        public UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
            // The operation is finished as soon as it is made; in Unity it completes on a later
            // frame, after the transfer ends.
            SetDone();
        }
    }
}
