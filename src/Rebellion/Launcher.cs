/*
 * Drives the title screen. On start it clears the asset cache when the Android version code
 * differs from the saved one, finds its buttons, plays music and shows the login profile, then
 * waits for the LoginManager module and fetches config. The config decides one of four outcomes:
 * the version is too low to play, the login window opens, a stored session is used, or the save
 * archive loads and the start buttons appear. Button clicks run a server check that the test
 * period is still open, which may ask for a code, then wait for all player data before loading the
 * Game scene.
 */
using DG.Tweening;
using LitJson;
using Newtonsoft.Json;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace Rebellion
{
    public class Launcher : MonoBehaviour
    {
        public AudioClip BGM;
        public Texture[] heads;

        GameObject continueButton;
        GameObject startButton;
        GameObject testButton;//测试中才显示
        /// <summary>
        /// Static and only read in this class; while it is false, each start button runs the server
        /// test check before starting.
        /// </summary>
        private static bool isLogined = false;
        RawImage head;
        Text name;
        Texture defaultHead;
        HorizontalLayoutGroup _hlg;
        GameObject inputCodePanel;
        InputField inputField;
        /// <summary>
        /// Remembers which button started the server check, so the check's success callback either
        /// continues the saved game or starts a fresh one.
        /// </summary>
        bool _isLastGame;
        /// <summary>
        /// Test code sent to the server; it is loaded from PlayerPrefs on start and replaced by the
        /// code typed into the input panel.
        /// </summary>
        string codeStr;
        GameObject _panel;

        /// <summary>
        /// The special __Internal library name binds these functions to native code compiled into
        /// the player build itself.
        /// </summary>
        [DllImport("__Internal")]
        private static extern string getVersion();

        [DllImport("__Internal")]
        private static extern string getBuild();

        void Awake()
        {
            if (GameManager.Instance == null)
            {
            }
        }

        void Start()
        {
            int savedVersionCode = PlayerPrefs.GetInt("versioncode", 0);
            int currVersionCode = GetVersionCode();
            

            Debug.Log($"versioncode: {currVersionCode},versionName:{GetVersionName()}");
            // A saved code of 0 on first run, or any change of build, stores the new code and
            // clears Unity's asset bundle cache, so downloads cached by an earlier build are not
            // reused.
            if (savedVersionCode != currVersionCode)
            {
                PlayerPrefs.SetInt("versioncode", currVersionCode);
                Caching.ClearCache();
            }

            _panel = transform.Find("Panel/HonrizontalLayout").gameObject;
            continueButton = transform.Find("Panel/HonrizontalLayout/ContinueButton").gameObject;
            startButton = transform.Find("Panel/HonrizontalLayout/StartButton").gameObject;

            // The buttons stay hidden until login and archive loading finish; ShowTestUI reveals
            // them.
            startButton.SetActive(false);
            continueButton.SetActive(false);

            testButton = transform.Find("Panel/HonrizontalLayout/TestButton").gameObject;
            testButton.SetActive(false);

            Singleton<SoundManager>.Instance.PlayMusicClip(BGM);
            head = transform.Find("Panel/RightTop/RawImage").GetComponent<RawImage>();
            name = transform.Find("Panel/RightTop/Text").GetComponent<Text>();
            _hlg = transform.Find("Panel/RightTop").GetComponent<HorizontalLayoutGroup>();

            // Profile listeners are registered before UpdateUI, so later name or avatar changes
            // refresh the corner display; OnDestroy removes all three listeners.
            EventBus.AddListener("LOGIN_NAME_CHANGE", UpdateName);
            EventBus.AddListener("LOGIN_HEAD_CHANGE", UpdateHead);

            // The texture set in the scene is kept as the fallback shown when Avatar is empty.
            defaultHead = head.texture;
            inputCodePanel = transform.Find("Panel/InputCodePanel").gameObject;
            inputField = transform.Find("Panel/InputCodePanel/InputField").GetComponent<InputField>();
            codeStr = PlayerPrefs.GetString("TestCode", "");
            UpdateUI();

            EventBus.AddListener("LOGIN_SUCCESS", OnLoginSuccess);
        }

        private void UpdateUI()
        {
            UpdateName();
            UpdateHead();
            LocalPlayerLoadSave();
        }


        /// <summary>
        /// The LoginManager module may not be registered yet when the title screen starts, so the
        /// coroutine polls once per frame until it appears.
        /// </summary>
        private void LocalPlayerLoadSave()
        {
            var localPlayer = ModuleLocator.Get<LoginManager>();
            if (localPlayer == null)
            {
                StartCoroutine(WaitLocalPlayer());
            }
            else
            {
                OnLocalPlayerCreated();
            }
        }

        IEnumerator WaitLocalPlayer()
        {
            while (ModuleLocator.Get<LoginManager>() == null)
            {
                yield return null;
            }
            OnLocalPlayerCreated();
        }

        private void OnLocalPlayerCreated()
        {
            var localPlayer = ModuleLocator.Get<LoginManager>();
            localPlayer.FetchConfig(() =>
            {
                // Runs inside FetchConfig's callback so it compares against the fetched server
                // values. The local version string is parsed as a number and compared with
                // ServerSettings.TimeScale; if it is lower, the panel is hidden and the only
                // action quits. double.Parse throws if the string is not numeric.
                if (double.Parse(GameConfig.Version) < ServerSettings.TimeScale)
                {
                    _panel.SetActive(false);
                    Popup.Create(LocalizationManager.Translate("version_low_tip"))
                    .AddAction(LocalizationManager.Translate("button_ok"), () => Application.Quit());
                    return;
                }
                _panel.SetActive(true);
                // Not logged in: with no stored session the login window opens; otherwise the
                // session is used, and success arrives through the LOGIN_SUCCESS event. Already
                // logged in: the archive loads straight away.
                if (!localPlayer.IsLoggedIn)
                {
                    if (string.IsNullOrEmpty(LoginManager.Session))
                    {
                        Debug.Log("第一次进游戏，自动弹出登录窗口");
                        ClickChangeAccount();
                    }
                    else
                    {
                        localPlayer.LoginWithSession();
                    }
                }
                else
                {
                    ShowBetaTestUI();
                }
            });
        }

        void OnLoginSuccess()
        {
            Debug.Log("登录成功");
            ShowBetaTestUI();
        }

        private void ShowBetaTestUI()
        {
            ModuleLocator.Get<GameSessionManager>().LoadArchive(ShowTestUI);
        }

        /// <summary>
        /// The flag from the archive load decides whether the continue button appears; the start
        /// button is shown and the test button is hidden.
        /// </summary>
        private void ShowTestUI(bool testEnd)
        {
            continueButton.SetActive(testEnd);
            startButton.SetActive(true);
            testButton.SetActive(false);
        }

        /// <summary>
        /// Guards CheckTestEnd against overlapping requests from repeated clicks; both the success
        /// callback and the error callback reset it.
        /// </summary>
        private bool isConnecting = false;
        public void OnStartClicked()
        {
            // IsLoginSuccess may open the login window; it returns false until the game manager is
            // initialised and a login exists, and the click is then dropped.
            if (!IsLoginSuccess())
                return;

            if (isLogined)
            {
                OnStart(false);
            }
            else
            {
                _isLastGame = false;
                CheckTestEnd();
            }

        }

        public void OnLastGameClicked()
        {
            if (!IsLoginSuccess())
                return;

            if (isLogined)
            {
                OnStart(true);
            }
            else
            {
                _isLastGame = true;
                CheckTestEnd();
            }
        }

        /// <summary>
        /// Follows the same path as OnStartClicked and starts a fresh game rather than the saved
        /// archive.
        /// </summary>
        public void OnGuideClicked()
        {
            if (!IsLoginSuccess())
                return;

            if (isLogined)
            {
                OnStart(false);
            }
            else
            {
                _isLastGame = false;
                CheckTestEnd();
            }

        }

        /// <summary>
        /// Posts the version, device id, platform and current test code to the testEnd endpoint.
        /// Error 0 with end false starts the game, saving the code when test mode is on. End true
        /// shows a toast and then either the server's message or the code panel. A non-zero error
        /// is only logged, and a network failure shows a toast.
        /// </summary>
        private void CheckTestEnd()
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("version", GameConfig.Version);
            data.Add("uid", PlayerProfile.Instance.DeviceId);
            data.Add("platform", "android");
            data.Add("code", codeStr);
            // The payload is built before this guard, so a click during a pending request builds
            // it and then returns without sending.
            if (isConnecting)
                return;
            isConnecting = true;
            HttpClient.PostJson("testEnd", data)
                .Then(result =>
                {
                    isConnecting = false;
                    if ((int)result["error"] == 0)
                    {
                        JsonData jsonData = result["data"];
                        bool end = (bool)jsonData["end"];
                        if (end)
                        {
                            Toast.Create("测试结束", transform).CloseOnTouch = true;
                            string message = null;
                            // A missing or empty msg opens the code-entry panel so the player can
                            // try another code; a message is shown in a popup whose OK action does
                            // nothing more.
                            if (jsonData.TryGetValue("msg", out JsonData msgData))
                            {
                                message = (string)msgData;
                            }
                            if (string.IsNullOrEmpty(message))
                            {
                                ShowTestCodePanel();
                            }
                            else
                            {
                                Popup.Create(message).AddAction(LocalizationManager.Translate("button_ok"), () => { });
                            }
                        }
                        else
                        {
                            if (enableTest)
                            {
                                // The accepted code is stored, so it is sent again on the next
                                // launch.
                                PlayerPrefs.SetString("TestCode", codeStr);
                                PlayerPrefs.Save();
                            }
                            OnStart(_isLastGame);
                        }
                    }
                    else
                    {
                        Debug.LogError("测试是否结束返回:" + result["error"]);
                    }

                }, error =>
                {
                    isConnecting = false;
                    Toast.Create("请检查网络", transform).CloseOnTouch = true;
                });
        }

        private void ShowTestCodePanel()
        {
            if (enableTest)
            {
                inputCodePanel.SetActive(true);
            }
        }

        public void HideTestCodePanel()
        {
            inputCodePanel.SetActive(false);
        }

        /// <summary>
        /// Takes the typed code, hides the panel and repeats the server check with that code; an
        /// empty field sends an empty code.
        /// </summary>
        public void TestCodeClickConfirm()
        {
            codeStr = inputField.text;
            inputCodePanel.SetActive(false);
            CheckTestEnd();
        }

        /// <summary>
        /// Continuing first applies the saved archive through UseArchive and loads the scene only
        /// in its callback; a new game loads the scene directly.
        /// </summary>
        private void OnStart(bool isLastGame = false)
        {
            if (isLastGame)
            {
                ModuleLocator.Get<GameSessionManager>().UseArchive(() =>
                {
                    LoadGameScene();
                });
            }
            else
            {
                LoadGameScene();
            }
        }

        private void LoadGameScene()
        {
            StartCoroutine(WaitAllDataLoaded());
        }

        /// <summary>
        /// The scene switch waits, polling once per frame, until PlayerData reports all data
        /// loaded, so the Game scene does not start with partial data.
        /// </summary>
        IEnumerator WaitAllDataLoaded()
        {
            var playerData = ModuleLocator.Get<PlayerData>();
            while (!playerData.IsAllDataLoaded())
            {
                yield return null;
            }
            SceneManager.LoadScene("Game");
        }


        public void ClickChangeAccount()
        {
            Singleton<WindowManager>.Instance.OpenWindow(WindowId.Login, transform, 0.8f);
        }


        /// <summary>
        /// Returns false without prompting when GameManager is missing or not finished
        /// initialising, or when LoginManager is not registered. It opens the login window only
        /// when the player is logged out and no login type is selected.
        /// </summary>
        private bool IsLoginSuccess()
        {
            if (GameManager.Instance == null)
            {
                return false;
            }
            if (!GameManager.Instance.IsInitFinished)
            {
                return false;
            }
            var localPlayer = ModuleLocator.Get<LoginManager>();
            if (localPlayer == null)
                return false;
            if (!localPlayer.IsLoggedIn && LoginManager.CurrentLoginType == LoginType.None)
            {
                ClickChangeAccount();
                return false;
            }
            return true;
        }


        /// <summary>
        /// Disposes the LocalDatabase module before deleting the file at persistentDataPath/data;
        /// if the file is absent, only a log line is written.
        /// </summary>
        public void ClearData()
        {
            string filepath = string.Format("{0}/data", Application.persistentDataPath);
            if (System.IO.File.Exists(filepath))
            {
                ModuleLocator.Get<LocalDatabase>().Dispose();
                System.IO.File.Delete(filepath);
                Debug.Log("Delete data successfully");
            }
            else
            {
                Debug.Log("Delete data failed");
            }
        }

        void OnDestroy()
        {
            EventBus.RemoveListener("LOGIN_NAME_CHANGE", UpdateName);
            EventBus.RemoveListener("LOGIN_HEAD_CHANGE", UpdateHead);
            EventBus.RemoveListener("LOGIN_SUCCESS", OnLoginSuccess);
        }

        private void UpdateName()
        {
            LoginManager player = ModuleLocator.Get<LoginManager>();
            if (player == null)
                return;
            name.text = player.Nickname;
            ContentSizeFitter sizeFitter = name.GetComponent<ContentSizeFitter>();
            if (sizeFitter != null)
            {
                sizeFitter.SetLayoutHorizontal();
            }
        }

        private void UpdateHead()
        {
            LoginManager player = ModuleLocator.Get<LoginManager>();
            if (player == null)
                return;
            if (string.IsNullOrEmpty(player.Avatar))
            {
                head.texture = defaultHead;
            }
            else
            {
                // Avatar values of up to three characters are used as an index into the built-in
                // heads array, wrapped with modulo; with 8 heads, "10" selects heads[2]. A short
                // value that is not an integer, or an empty heads array, leaves the texture
                // unchanged. Longer values go to LoadTexture, and the result is applied in its
                // callback.
                if (player.Avatar.Length <= 3)
                {
                    if (heads.Length != 0)
                    {
                        int id = 0;
                        if (int.TryParse(player.Avatar, out id))
                        {
                            head.texture = heads[id % heads.Length];
                        }
                    }
                }
                else
                {
                    player.LoadTexture(player.Avatar, (texture) => { head.texture = texture; });
                }
            }
        }

        public void Test()
        {
            ClearData();
        }

        /// <summary>
        /// Reads the installed package's versionCode through Unity's Android Java bridge:
        /// UnityPlayer.currentActivity, then its PackageManager, then getPackageInfo for its own
        /// package name with flags 0. These calls work only in an Android player.
        /// </summary>
        public static int GetVersionCode()
        {
            AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject packageManager = currentActivity.Call<AndroidJavaObject>("getPackageManager");
            string packageName = currentActivity.Call<string>("getPackageName");
            AndroidJavaObject packageInfo = packageManager.Call<AndroidJavaObject>("getPackageInfo", packageName, 0);
            int versionCode = packageInfo.Get<int>("versionCode");

            return versionCode;
        }
        /// <summary>
        /// Uses the same call chain as GetVersionCode but reads versionName instead.
        /// </summary>
        public static string GetVersionName()
        {
            AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject packageManager = currentActivity.Call<AndroidJavaObject>("getPackageManager");
            string packageName = currentActivity.Call<string>("getPackageName");
            AndroidJavaObject packageInfo = packageManager.Call<AndroidJavaObject>("getPackageInfo", packageName, 0);
            string versionName = packageInfo.Get<string>("versionName");

            return versionName;
        }

        #region 线上服务端要屏蔽的代码
        /// <summary>
        /// When true, a refused test code opens the code-entry panel and an accepted code is saved
        /// to PlayerPrefs.
        /// </summary>
        private bool enableTest = true;
        #endregion
    }
}
