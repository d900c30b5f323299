using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;

namespace Rebellion
{
    /// <summary>
    /// The player's account on the game server: the session, the login type, the profile shown
    /// on the title screen, the server's settings and its clock. Success is announced with the
    /// events LOGIN_SUCCESS, LOGIN_NAME_CHANGE and LOGIN_HEAD_CHANGE.
    /// </summary>
    public class LoginManager : GameModule
    {
        private const string SessionKey = "login_session";
        private const string GuestSessionKey = "login_guest_session";
        private const string LoginTypeKey = "login_type";
        private const string DeviceUuidKey = "device_uuid";

        /// <summary>
        /// Session of the current account, sent with every request. Empty before the first login.
        /// </summary>
        public static string Session
        {
            get { return PlayerPrefs.GetString(SessionKey, ""); }
            private set { PlayerPrefs.SetString(SessionKey, value); }
        }

        /// <summary>
        /// Session of the guest account of this device, kept after a switch to another account so
        /// that the guest progress can be merged into it.
        /// </summary>
        public static string GuestSession
        {
            get { return PlayerPrefs.GetString(GuestSessionKey, ""); }
            private set { PlayerPrefs.SetString(GuestSessionKey, value); }
        }

        public static LoginType CurrentLoginType
        {
            get { return (LoginType)PlayerPrefs.GetInt(LoginTypeKey, (int)LoginType.None); }
            private set { PlayerPrefs.SetInt(LoginTypeKey, (int)value); }
        }

        /// <summary>
        /// Id of this install, made once and kept.
        /// </summary>
        public static string DeviceUuid
        {
            get
            {
                string uuid = PlayerPrefs.GetString(DeviceUuidKey, "");
                if (string.IsNullOrEmpty(uuid))
                {
                    uuid = Guid.NewGuid().ToString("N");
                    PlayerPrefs.SetString(DeviceUuidKey, uuid);
                    PlayerPrefs.Save();
                }
                return uuid;
            }
        }

        public bool IsLoggedIn { get; private set; }
        public int Uid { get; private set; }
        public string Nickname { get; private set; } = "";
        public string Avatar { get; private set; } = "";

        /// <summary>
        /// Reads the server's settings; the callback runs once they are known, or at once with the
        /// defaults when the server cannot be reached.
        /// </summary>
        public void FetchConfig(Action callback)
        {
            HttpClient.PostJson("config", new Dictionary<string, string>()).Then(response =>
            {
                if ((int)response["error"] == 0)
                {
                    JsonData data = response["data"];
                    JsonData value;
                    if (data.TryGetValue("min_version", out value))
                    {
                        ServerSettings.TimeScale = double.Parse(value.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                    }
                    if (data.TryGetValue("time", out value))
                    {
                        ServerSettings.SyncServerTime((int)value);
                    }
                    // The gold and the hero's parts that a hero upgrade to each level costs.
                    foreach (var setting in new[] { ("upgrade_gold", ServerSettings.LevelRewards), ("upgrade_parts", ServerSettings.ScoreThresholds) })
                        if (data.TryGetValue(setting.Item1, out value))
                            foreach (string level in value.Keys)
                                setting.Item2[int.Parse(level)] = (int)value[level];
                    // The box coins that open a normal and a gold reward chest.
                    if (data.TryGetValue("normal_box_cost", out value)) ServerSettings.RetryLimit = (int)value;
                    if (data.TryGetValue("gold_box_cost", out value)) ServerSettings.TimeoutSeconds = (int)value;
                    // The diamonds of a paid revive (RespawnUI).
                    if (data.TryGetValue("revival_cost", out value)) ServerSettings.ItemCount = (int)value;
                }
                callback?.Invoke();
            }, error => callback?.Invoke());
        }

        /// <summary>
        /// Logs in again with the stored session.
        /// </summary>
        public void LoginWithSession()
        {
            var data = new Dictionary<string, string>();
            data.Add("session", Session);
            Login("login/session", data, CurrentLoginType, null);
        }

        public void LoginAsGuest(Action<bool> callback)
        {
            var data = new Dictionary<string, string>();
            data.Add("guest", DeviceUuid);
            Login("login/guest", data, LoginType.Guest, callback);
        }

        /// <summary>
        /// QQ and WeChat sign-in go through the platforms' SDKs, which this build does not have:
        /// nobody is signed in and the callback gets false.
        /// </summary>
        public void LoginThirdParty(LoginPlatform platform, Action<bool> callback)
        {
            Debug.Log("sign-in with " + platform + " is not available");
            callback?.Invoke(false);
        }

        /// <summary>
        /// Moves the guest account's progress into the current account.
        /// </summary>
        public void MergeGuestAccount(Action callback)
        {
            var data = new Dictionary<string, string>();
            data.Add("session", Session);
            data.Add("guest_session", GuestSession);
            HttpClient.PostJson("login/merge", data).Then(response =>
            {
                if ((int)response["error"] == 0)
                {
                    GuestSession = "";
                    callback?.Invoke();
                }
            }, error => Debug.LogError(error.Message));
        }

        /// <summary>
        /// Reads the server clock into ServerSettings, then calls back. An unreachable server keeps
        /// the last offset and does not call back.
        /// </summary>
        public void SyncServerTime(Action callback)
        {
            HttpClient.PostJson("time", new Dictionary<string, string>()).Then(response =>
            {
                if ((int)response["error"] == 0)
                {
                    ServerSettings.SyncServerTime((int)response["data"]["time"]);
                    callback?.Invoke();
                }
            }, error => Debug.LogError(error.Message));
        }

        /// <summary>
        /// Downloads an avatar picture; the callback gets it only when the download succeeds. Pictures
        /// are not decoded (nothing is drawn): the texture is a blank placeholder named after the
        /// address.
        /// </summary>
        public void LoadTexture(string url, Action<Texture2D> callback)
        {
            if (string.IsNullOrEmpty(url))
                return;
            HttpClient.Instance.StartCoroutine(DownloadTexture(url, callback));
        }

        private IEnumerator DownloadTexture(string url, Action<Texture2D> callback)
        {
            UnityWebRequest www = UnityWebRequest.Get(url);
            try
            {
                yield return www.SendWebRequest();
                if (!www.isNetworkError)
                {
                    var texture = new Texture2D(2, 2);
                    texture.name = url;
                    callback?.Invoke(texture);
                }
            }
            finally
            {
                www.Dispose();
            }
        }

        private void Login(string path, Dictionary<string, string> data, LoginType type, Action<bool> callback)
        {
            HttpClient.PostJson(path, data).Then(response =>
            {
                if ((int)response["error"] != 0)
                {
                    callback?.Invoke(false);
                    return;
                }
                JsonData user = response["data"];
                Session = (string)user["session"];
                if (type == LoginType.Guest)
                {
                    GuestSession = Session;
                }
                CurrentLoginType = type;
                PlayerPrefs.Save();
                JsonData value;
                if (user.TryGetValue("uid", out value))
                    Uid = (int)value;
                if (user.TryGetValue("nickname", out value))
                    Nickname = (string)value;
                if (user.TryGetValue("avatar", out value))
                    Avatar = (string)value;
                IsLoggedIn = true;
                // The account (gold, heroes, pets, forge, achievements, shop) loads after each
                // login; Launcher waits for it before the game scene.
                ModuleLocator.Get<PlayerData>()?.RequestUserInfo();
                EventBus.Raise("LOGIN_NAME_CHANGE");
                EventBus.Raise("LOGIN_HEAD_CHANGE");
                EventBus.Raise("LOGIN_SUCCESS");
                callback?.Invoke(true);
            }, error =>
            {
                Debug.LogError(error.Message);
                callback?.Invoke(false);
            });
        }
    }
}
