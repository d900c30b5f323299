/*
 * Wraps UnityWebRequest in promises for talking to one configurable server base address. Each
 * public static entry point builds a full URL by joining the shared base with a protocol path,
 * then passes the work to an instance method that starts a coroutine on the lazily created
 * singleton component. The coroutine sends the request, waits for it, and settles the promise
 * through the resolve and reject callbacks it was handed. JSON replies go through SettleReply,
 * which parses them, shows a localized toast for a nonzero error code and resolves anyway, while
 * the string and byte paths resolve with the raw body. Dictionary-based JSON posts also get
 * default fields and an MD5 signature added before sending.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using LitJson;
using System;
using System.Text;
using Promises;
using Utils;

namespace Rebellion{
    /// <summary>
    /// Derives from MonoBehaviour so that requests can run as coroutines through StartCoroutine on
    /// the one component that Instance creates.
    /// </summary>
    public class HttpClient:MonoBehaviour{

        /// <summary>
        /// Holds the component created by Instance, which reuses it while it is non-null.
        /// </summary>
        private static HttpClient mInstance = null;

        /// <summary>
        /// Base address prefixed to every protocol path. SetUrl replaces it for every URL built
        /// afterwards, while requests already started keep the string they were built with.
        /// </summary>
        private static string url = "https://api.example/api";

        /// <summary>
        /// When true, each coroutine logs the URL before sending and the error and body afterwards.
        /// The signed dictionary post also logs every field, including _sign.
        /// </summary>
        public static bool openLog = true;

        /// <summary>
        /// Creates the host GameObject on first use. DontDestroyOnLoad keeps it, and therefore
        /// every running request coroutine, alive across scene loads.
        /// </summary>
        public static HttpClient Instance {
            get {
                if (mInstance == null) {
                    GameObject obj = new GameObject("_HTTPClient");
                    DontDestroyOnLoad(obj);
                    mInstance = obj.AddComponent<HttpClient>();
                }
                return mInstance;
            }
        }

		/// <summary>
		/// An instance method that writes the static field, so calling it on any instance changes
		/// the base URL for all callers.
		/// </summary>
		public void SetUrl(string url) {
			HttpClient.url = url;
		}

        /// <summary>
        /// 解析JSON数据
        /// </summary>
        public static IPromise<JsonData> ParseJsonData(string str) {
            // Settles before returning: the promise is already resolved with the parsed data, or
            // rejected with the parser's exception.
            Promise2<JsonData> p = new Promise2<JsonData>();

            try {
                JsonData jsonData = JsonMapper.ToObject(str);
                p.Resolve(jsonData);
            }
            catch (Exception e) {
                p.Reject(e);
            }

            return p;
        }

        /// <summary>
        /// POST JSON协议
        /// </summary>
        public static IPromise<JsonData> PostJson(string protocol, WWWForm form) {
            // Capacity covers base, slash and protocol exactly. For example, a 10-character base
            // and "login" give 10 + 1 + 5 = 16.
            StringBuilder sb = new StringBuilder(url.Length + protocol.Length + 1);
            sb.Append(url);
            sb.Append("/");
            sb.Append(protocol);

            return Instance.PostJsonImpl(sb.ToString(), form);
        }

        /// <summary>
        /// POST JSON协议
        /// </summary>
        public static IPromise<JsonData> PostJson(string protocol, Dictionary<string,string> postDic) {
            StringBuilder sb = new StringBuilder(url.Length + protocol.Length + 1);
            sb.Append(url);
            sb.Append("/");
            sb.Append(protocol);

            return Instance.PostJsonImpl(sb.ToString(), postDic);
        }

        /// <summary>
        /// GET JSON协议
        /// </summary>
        public static IPromise<JsonData> GetJson(string protocol) {
            StringBuilder sb = new StringBuilder(url.Length + protocol.Length + 1);
            sb.Append(url);
            sb.Append("/");
            sb.Append(protocol);

            return Instance.GetJsonImpl(sb.ToString());
        }

        /// <summary>
        /// Hands the promise's resolve and reject callbacks to the coroutine, which settles the
        /// promise when the request finishes.
        /// </summary>
        IPromise<JsonData> PostJsonImpl(string protocol, Dictionary<string,string> postDic) {
            return new Promise2<JsonData>((resolve, reject) => {
                StartCoroutine(PostJsonCoroutine(protocol, postDic, resolve, reject));
            });
        }

        IPromise<JsonData> PostJsonImpl(string protocol, WWWForm form) {
            return new Promise2<JsonData>((resolve, reject) => {
                StartCoroutine(PostJsonCoroutine(protocol, form, resolve, reject));
            });
        }

        IPromise<JsonData> GetJsonImpl(string protocol) {
            return new Promise2<JsonData>((resolve, reject) => {
                StartCoroutine(GetJsonCoroutine(protocol, resolve, reject));
            });
        }

        IEnumerator PostJsonCoroutine(string protocol, WWWForm form, Action<JsonData> resolved, Action<Exception> rejected) {
            // A null form rejects at once and no request is created or sent.
            if (form != null) {
                UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequest.Post(protocol, form);
                try {
                    if (openLog) {
                        Debug.Log("Post start:"+protocol);
                    }
                    yield return www.SendWebRequest();
                    if (openLog) {
                        Debug.Log("Post end."+www.error+","+www.downloadHandler.text);
                    }
                    // Only transport failures reject here. A reply with an HTTP error status still
                    // reaches SettleReply, which rejects only if the body is not JSON with an
                    // integer error field.
                    if (www.isNetworkError) {
                        rejected(new ApplicationException(www.error));
                    }
                    else {
                        SettleReply(www.downloadHandler.text, resolved, rejected);
                    }
                }
                finally {
                    // Disposal runs on every exit from the try, including an exception thrown by
                    // the resolved callback.
                    www.Dispose();
                }
            }
            else {
                rejected(new ApplicationException("form is null"));
            }
        }

        IEnumerator PostJsonCoroutine(string protocol, Dictionary<string, string> postDic, Action<JsonData> resolved, Action<Exception> rejected) {
            if (postDic!=null) {
                // The defaults are written into the caller's own dictionary, so the caller sees
                // them afterwards, and values the caller already set are kept.
                if (!postDic.ContainsKey("uuid")){
                    postDic.Add("uuid", LoginManager.DeviceUuid);
                }
                if (!postDic.ContainsKey("version")){
                    postDic.Add("version", GameConfig.Version);
                }
                if (!postDic.ContainsKey("channel")) {
                    postDic.Add("channel", "taptap");
                }

                // The timestamp is sent only when _time is absent. The session token is never sent
                // as a field, but it always prefixes the signed text.
                ulong time = ServerSettings.ServerTimestamp;
                string key = ServerSettings.SessionToken;
                if (!postDic.ContainsKey("_time")) {
                    postDic.Add("_time", time.ToString());
                }

                // The keys are sorted with the default string comparer, so the signature does not
                // depend on the dictionary's enumeration order.
                List<string> keyList = new List<string>();
                foreach(KeyValuePair<string,string> kvp in postDic)
                {
                    keyList.Add(kvp.Key);
                }

                keyList.Sort();

                // The signed text is the token followed by key=value pairs joined with &. For
                // example, token T with pairs a=1 and b=2 in sorted order gives "Ta=1&b=2". Values
                // are appended as they are, without escaping.
                StringBuilder buider = new StringBuilder();
                buider.Append(key);

                int count = keyList.Count;
                for (int i = 0; i < count; i++)
                {
                    string k = keyList[i];
                    buider.Append(k);
                    buider.Append("=");
                    buider.Append(postDic[k]);
                    if (i!=count-1) {
                        buider.Append("&");
                    }
                }

                // The signature is computed before _sign is added, so a computed _sign never feeds
                // into itself. If the caller supplied _sign, that value is kept instead, and it
                // was also included in the signed text.
                string sign = GeometryUtils.Md5Hex(buider.ToString());

                if (!postDic.ContainsKey("_sign")) {
                    postDic.Add("_sign", sign);
                }

                // The request is built from the dictionary after all additions, so the fields sent
                // are the signed set plus _sign.
                UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequest.Post(protocol, postDic);
                try {
                    if (openLog) {
                        StringBuilder builder = new StringBuilder();
                        foreach(KeyValuePair<string,string> kvp in postDic) {
                            builder.Append(kvp.Key);
                            builder.Append(":");
                            builder.Append(kvp.Value);
                            builder.Append(",");
                        }
                        Debug.Log("Post start:" + protocol+","+builder.ToString());
                    }
                    yield return www.SendWebRequest();
                    if (openLog) {
                        Debug.Log("Post end."+protocol+','+www.error+","+www.downloadHandler.text);
                    }
                    if (www.isNetworkError) {
                        rejected(new ApplicationException(www.error));
                    }
                    else {
                        SettleReply(www.downloadHandler.text, resolved, rejected);
                    }
                }
                finally {
                    www.Dispose();
                }
            }
            else {
                // A null dictionary rejects at once, with no defaults added and no request made.
                rejected(new ApplicationException("dic is null"));
            }
        }

        /// <summary>
        /// The GET path does no null check, adds no fields and computes no signature; the URL is
        /// its only input.
        /// </summary>
        IEnumerator GetJsonCoroutine(string protocol, Action<JsonData> resolved, Action<Exception> rejected) {
            UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequest.Get(protocol);
            try {
                if (openLog){
                    Debug.Log("Post start:" + protocol);
                }
                yield return www.SendWebRequest();
                if (openLog) {
                    Debug.Log("Post end."+ www.error + "," + www.downloadHandler.text);
                }
                if (www.isNetworkError) {
                    rejected(new ApplicationException(www.error));
                }
                else {
                    SettleReply(www.downloadHandler.text, resolved, rejected);
                }
            }
            finally {
                www.Dispose();
            }
        }

        /// <summary>
        /// The reply must be JSON with an integer "error" field, else the promise rejects. A nonzero
        /// code shows a toast, but the promise still resolves with the full JSON, so callers must
        /// check the code themselves.
        /// </summary>
        private void SettleReply(string text, Action<JsonData> resolved, Action<Exception> rejected) {
            JsonData jsonData;
            int code;
            try {
                jsonData = JsonMapper.ToObject(text);
                code = (int)jsonData["error"];
            }
            catch (Exception e) {
                rejected(e);
                return;
            }
            // The toast is shown before resolved runs, so it appears even if the callback throws.
            ShowErrorToast(code);
            resolved(jsonData);
        }

        private void ShowErrorToast(int code) {
            // Zero means success. Any other code is turned into its decimal string and used as the
            // localization key for the toast text.
            if (code!=0) {
                Toast toast = Toast.Create(LocalizationManager.Translate(code.ToString()), null);
                toast.CloseOnTouch = true;
                toast.AutoHide = true;
            }
        }

        /// <summary>
        /// 以二进制通过POST方式将文件上传到服务器
        /// </summary>
        /// <param name="protocol">URL.</param>
        /// <param name="uid">Uid.</param>
        /// <param name="filePath">File path.</param>
        /// <param name="version">data version</param>
        public static IPromise<string> Upload(string protocol, string uid, string filePath,int version) {

            // This promise is only ever resolved, on both the success and the failure path. A
            // failure therefore reaches the caller as the exception's message string, in the same
            // form as a server reply body.
            var httpResult = new Promise2<string>();

            // Reads the local file's bytes by sending a GET to a file URL built from filePath,
            // using the same coroutine as ordinary byte downloads.
            Instance.DownloadImpl("file:///" + filePath)
            .Then<string>(content =>{

                // The upload URL is built only after the file read succeeds. If reading fails, the
                // error handler below receives that failure and nothing is posted.
                StringBuilder sb = new StringBuilder(url.Length + protocol.Length + 1);
                sb.Append(url);
                sb.Append("/");
                sb.Append(protocol);

                WWWForm form = new WWWForm();
                form.AddField("uid", uid);
                form.AddField("version",version);

                // The file bytes go into a binary field named "data" with file name "data", while
                // uid and version travel as plain form fields.
                form.AddBinaryData("data", content,"data");

                return Instance.PostStringImpl(sb.ToString(), form);
            })
            .Then(result => {
                httpResult.Resolve(result);
            }, error =>
            {
                // The exception is turned into its message and resolved, not rejected, matching
                // the rule noted for httpResult.
                httpResult.Resolve(error.Message);
            });

            return httpResult;
        }

        /// <summary>
        /// Unlike the JSON dictionary overload, this string path posts the dictionary unchanged,
        /// with no default fields and no signature.
        /// </summary>
        IPromise<string> PostStringImpl(string protocol, Dictionary<string,string> postDic) {
            return new Promise2<string>((resolve, reject) => {
                StartCoroutine(PostStringCoroutine(protocol, postDic, resolve, reject));
            });
        }

        IPromise<string> PostStringImpl(string protocol, WWWForm form)
        {
            return new Promise2<string>((resolve, reject) => {
                StartCoroutine(PostStringCoroutine(protocol, form, resolve, reject));
            });
        }

        IPromise<string> GetStringImpl(string protocol)
        {
            return new Promise2<string>((resolve, reject) => {
                StartCoroutine(GetStringCoroutine(protocol, resolve, reject));
            });
        }

        IEnumerator PostStringCoroutine(string protocol, WWWForm form, Action<string> resolved, Action<Exception> rejected)
        {
            if (form != null) {
                UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequest.Post(protocol, form);
                try {
                    if (openLog)
                    {
                        Debug.Log("Post start:" + protocol);
                    }
                    yield return www.SendWebRequest();
                    if (openLog)
                    {
                        Debug.Log("Post end." + www.error + "," + www.downloadHandler.text);
                    }
                    if (www.isNetworkError) {
                        rejected(new ApplicationException(www.error));
                    }
                    else {
                        // The body is passed on unparsed, so the string paths do no error-code
                        // check and show no toast.
                        resolved(www.downloadHandler.text);
                    }
                }
                finally {
                    www.Dispose();
                }
            }
            else {
                rejected(new ApplicationException("form is null"));
            }
        }


        /// <summary>
        /// Mirrors the form overload, except that a null dictionary rejects with "dic is null"
        /// instead.
        /// </summary>
        IEnumerator PostStringCoroutine(string protocol, Dictionary<string, string> postDic, Action<string> resolved, Action<Exception> rejected)
        {
            if (postDic!=null) {
                UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequest.Post(protocol, postDic);
                try {
                    if (openLog)
                    {
                        Debug.Log("Post start:" + protocol);
                    }
                    yield return www.SendWebRequest();
                    if (openLog)
                    {
                        Debug.Log("Post end."+ www.error +"," + www.downloadHandler.text);
                    }
                    if (www.isNetworkError) {
                        rejected(new ApplicationException(www.error));
                    }
                    else {
                        resolved(www.downloadHandler.text);
                    }
                }
                finally {
                    www.Dispose();
                }
            }
            else {
                rejected(new ApplicationException("dic is null"));
            }
        }

        IEnumerator GetStringCoroutine(string protocol, Action<string> resolved, Action<Exception> rejected)
        {
            UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequest.Get(protocol);
            try {
                if (openLog)
                {
                    Debug.Log("Get start:" + protocol);
                }
                yield return www.SendWebRequest();
                if (openLog)
                {
                    Debug.Log("Get end."+ www.error + "," + www.downloadHandler.text);
                }
                // As in the other coroutines, only a network error rejects; an HTTP error status
                // resolves with whatever body came back.
                if (www.isNetworkError) {
                    rejected(new ApplicationException(www.error));
                }
                else {
                    resolved(www.downloadHandler.text);
                }
            }
            finally {
                www.Dispose();
            }
        }

        /// <summary>
        /// Sends a POST with uid as its only form field to the base URL plus protocol, and resolves
        /// with the raw body bytes.
        /// </summary>
        public static IPromise<byte[]> Download(string protocol, string uid) {
            StringBuilder sb = new StringBuilder(url.Length + protocol.Length + 1);
            sb.Append(url);
            sb.Append("/");
            sb.Append(protocol);

            WWWForm form = new WWWForm();
            form.AddField("uid", uid);
            return Instance.DownloadImpl(sb.ToString(), form);
        }

        IPromise<byte[]> DownloadImpl(string protocol, WWWForm form) {
            return new Promise2<byte[]>((resolve, reject) => {
                StartCoroutine(DownloadCoroutine(protocol, form, resolve, reject));
            });
        }

        /// <summary>
        /// Upload uses this overload with a file URL to load local bytes before posting them.
        /// </summary>
        IPromise<byte[]> DownloadImpl(string protocol)
        {
            return new Promise2<byte[]>((resolve, reject) => {
                StartCoroutine(DownloadCoroutine(protocol, resolve, reject));
            });
        }

        IEnumerator DownloadCoroutine(string protocol, WWWForm form, Action<byte[]> resolved, Action<Exception> rejected) {
            if (form != null) {
                UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequest.Post(protocol, form);
                try {
                    if (openLog)
                    {
                        Debug.Log("Post start:" + protocol);
                    }
                    yield return www.SendWebRequest();
                    if (openLog)
                    {
                        // The log line reads the body as text even when it is binary, while the
                        // resolution below uses the raw bytes.
                        Debug.Log("Post end."+ www.error + "," + www.downloadHandler.text);
                    }
                    if (www.isNetworkError) {
                        rejected(new ApplicationException(www.error));
                    }
                    else {
                        // Any completed reply resolves as bytes, including a body returned with an
                        // HTTP error status.
                        resolved(www.downloadHandler.data);
                    }
                }
                finally {
                    www.Dispose();
                }
            }
            else {
                rejected(new ApplicationException("form is null"));
            }
        }

        IEnumerator DownloadCoroutine(string protocol, Action<byte[]> resolved, Action<Exception> rejected)
        {
            UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequest.Get(protocol);
            try {
                if (openLog)
                {
                    Debug.Log("Get start:" + protocol);
                }
                yield return www.SendWebRequest();
                if (openLog)
                {
                    Debug.Log("Get end."+ www.error + "," + www.downloadHandler.text);
                }
                // For a file URL, a missing or unreadable file is expected to surface here as the
                // error that rejects, which Upload then resolves as a message string.
                if (www.isNetworkError) {
                    rejected(new ApplicationException(www.error));
                }
                else {
                    resolved(www.downloadHandler.data);
                }
            }
            finally {
                www.Dispose();
            }
        }
    }
}
