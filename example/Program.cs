// The start: a console host that does the engine's part for the first scene (builds it, loads it, runs frames, taps as a player would) and prints the stages the program reaches.
using System;
using System.Collections.Generic;
using System.IO;
using GameServerStandIn;
using Rebellion;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    const string FirstScene = "Loading";

    class Stage
    {
        public string Label;
        public Func<bool> Reached;
        public Action Then;   // the host's tap once the stage is reached
    }

    static readonly List<Stage> s_Stages = new List<Stage>();
    static readonly HashSet<string> s_Raised = new HashSet<string>();
    static int s_LastStageFrame;

    /// <summary>
    /// Chooses a mode from args[0]: "tree" or "battle" runs that example and returns its exit code,
    /// a number caps the frame loop (for example "900" gives 900 frames), and anything else, or no
    /// argument, leaves the cap at 600. Returns 0 only when every stage was reached.
    /// </summary>
    public static int Main(string[] args)
    {
        if (args.Length > 0 && args[0] == "tree") return TreeExample.Run();
        if (args.Length > 0 && args[0] == "battle") return BattleExample.Run();
        // If int.TryParse fails on a non-number such as "abc", n is not used and the cap falls
        // back to 600.
        int maxFrames = args.Length > 0 && int.TryParse(args[0], out int n) ? n : 600;
        // The same path is checked before and after the run, so the output shows whether the
        // database file survived from an earlier run and whether this run left one.
        string dbFile = Application.persistentDataPath + "/data";
        Console.WriteLine("data folder: " + Application.dataPath);
        Console.WriteLine("save folder: " + Application.persistentDataPath);
        Console.WriteLine(File.Exists(dbFile) ? "saved database found from an earlier run: " + dbFile : "no saved database yet: " + dbFile);

        // The game's server is a setting pointing at this machine, where the in-process server stand-in answers.
        GameServer.Current = new GameServer();
        // The environment variable replaces the default server address when set; when it is unset,
        // the built-in default is passed to SetUrl.
        HttpClient.Instance.SetUrl(Environment.GetEnvironmentVariable("REBELLION_SERVER_URL") ?? "http://localhost/api");

        // All three scenes are registered before any load, so each later SceneManager.LoadScene by
        // name, whether from the game's own code or from a stage's tap, finds its builder.
        Engine.RegisterScene(FirstScene, BuildFirstScene);
        Engine.RegisterScene("StartScene", BuildStartScene);
        Engine.RegisterScene("Game", GameScene.Build);
        foreach (string e in new[] { "UPDATE_FINISH", "LOAD_CONFIG_FINISH", "GAME_INIT_FINISH", "LOGIN_SUCCESS" })
        {
            // Each listener captures its own event name and records it in s_Raised. They are added
            // before the first scene loads, so an event raised on the very first frame is still
            // seen.
            string name = e;
            EventBus.AddListener(name, () => s_Raised.Add(name));
        }
        // A session saved by an earlier run on this save folder: the title signs in with it and offers Continue.
        s_SavedSession = LoginManager.Session != "";
        // Must run after s_SavedSession is set, because that flag decides which sign-in stages are
        // added, which button is tapped and where the list stops.
        DefineStages();

        SceneManager.LoadScene(FirstScene);
        int next = 0;
        // The loop stops at the first of three conditions: the frame cap is reached, every stage
        // has passed, or the game requests a quit.
        for (int frame = 1; frame <= maxFrames && next < s_Stages.Count && !Engine.QuitRequested; frame++)
        {
            Engine.Step();
            // The while lets several stages pass in one frame. That happens when their conditions
            // already hold, or when one stage's tap makes the next condition true at once; all of
            // them are then printed with the same frame number.
            while (next < s_Stages.Count && s_Stages[next].Reached())
            {
                Stage stage = s_Stages[next++];
                Console.WriteLine($"[frame {Time.frameCount,3}] {stage.Label}");
                s_LastStageFrame = Time.frameCount;
                // The tap runs right after its label is printed and before the next stage is
                // tested. A tap whose effect is immediate can therefore satisfy the next stage
                // within the same frame.
                stage.Then?.Invoke();
            }
        }
        // Stages are strictly ordered, so everything from the first unreached stage onward is
        // listed as not reached, even stages whose own condition would hold.
        for (int i = next; i < s_Stages.Count; i++) Console.WriteLine("not reached: " + s_Stages[i].Label);
        Application.Quit();
        // The file check comes after Application.Quit, so the printed result shows the save folder
        // as it stands once quitting has run.
        Console.WriteLine("quit; saved database: " + (File.Exists(dbFile) ? dbFile : "none"));
        // The exit code is 0 only when next has walked past every stage.
        return next == s_Stages.Count ? 0 : 1;
    }

    /// <summary>
    /// Builds the stage list. Details are printed by chaining Print last in a condition with
    /// &amp;&amp;. Print always returns true, so it never changes the result, and it runs only when
    /// the earlier checks hold. A condition polled over many frames therefore prints its details
    /// once, on the frame it passes.
    /// </summary>
    static void DefineStages()
    {
        // Unity reports objects kept across scene loads as belonging to a scene named
        // "DontDestroyOnLoad", so this checks both that Awake ran (Timer set) and that the manager
        // was moved there.
        Add("GameManager.Instance created, Awake ran (kept across scene loads)",
            () => UnityEngine.Object.FindObjectOfType<GameManager>() is GameManager gm && gm.Timer != null && gm.gameObject.scene.name == "DontDestroyOnLoad");
        Add("DelayInit: LocalDatabase \"data\" opened with the PlayerProfile and GameSave tables",
            () => ModuleLocator.Get<LocalDatabase>() is LocalDatabase db
                  && Print("  PlayerProfile rows: " + db.GetTable<PlayerProfile>().Count() + ", GameSave rows: " + db.GetTable<GameSave>().Count()));
        Add("GameSettings, ResourceManager and AnalyticsInitializer registered",
            () => ModuleLocator.Get<GameSettings>() != null && ModuleLocator.Get<ResourceManager>() != null && ModuleLocator.Get<AnalyticsInitializer>() != null);
        Add("ResourceManager called ResUpdateFinish: UPDATE_FINISH raised", () => s_Raised.Contains("UPDATE_FINISH"));
        Add("BeginInit registered LoginManager, ChallengeClient, GameSessionManager, PlayerData and ShopManager2",
            () => ModuleLocator.Get<LoginManager>() != null && ModuleLocator.Get<ChallengeClient>() != null && ModuleLocator.Get<GameSessionManager>() != null
                  && ModuleLocator.Get<PlayerData>() != null && ModuleLocator.Get<ShopManager2>() != null);
        // The null check on _instance comes first, so IsLoaded is read only once ConfigManager
        // exists.
        Add("ConfigManager loaded its tables from the data folder: LOAD_CONFIG_FINISH raised",
            () => s_Raised.Contains("LOAD_CONFIG_FINISH") && ConfigManager._instance != null && ConfigManager._instance.IsLoaded);
        Add("GameStatistics, CollectionManager and ProgressStore registered: GAME_INIT_FINISH raised",
            () => s_Raised.Contains("GAME_INIT_FINISH") && ModuleLocator.Get<GameStatistics>() != null && ModuleLocator.Get<CollectionManager>() != null
                  && ModuleLocator.Get<ProgressStore>() != null && GameManager.Instance.IsInitFinished);
        Add("Loading scene: LoadingScene loaded the content bundles; once the tables are loaded it opens StartScene",
            () => SceneManager.GetActiveScene().name == "StartScene");
        // The panel must be active and no Popup open, so a version prompt shown over an active
        // panel does not count as passing the gate.
        Add("Launcher: version gate passed (the server's minimum version is met, the title panel shows)",
            () => Find("Launcher/Panel/HonrizontalLayout") is GameObject panel && panel.activeSelf && UnityEngine.Object.FindObjectOfType<Popup>() == null);
        if (s_SavedSession)
        {
            // A later run: the session that the first run saved in PlayerPrefs is known to the server stand-in, which keeps
            // its accounts in the save folder.
            Add("Launcher: the saved session signs in again at the server stand-in (its accounts kept in the save folder): LOGIN_SUCCESS raised",
                () => s_Raised.Contains("LOGIN_SUCCESS") && ModuleLocator.Get<LoginManager>().IsLoggedIn
                      && Print("  uid " + ModuleLocator.Get<LoginManager>().Uid + ", nickname " + ModuleLocator.Get<LoginManager>().Nickname));
        }
        else
        {
            // Both stages use the same test: the first reports that nobody is signed in, and the
            // second passes in the same frame and taps Button0 of the LoginUI.
            Add("Launcher: sign-in: nobody is signed in", LoginWindowOpen);
            Add("the login window is open", LoginWindowOpen, () => Tap(UnityEngine.Object.FindObjectOfType<LoginUI>().transform, "Buttons/Button0"));
            Add("login window: the guest sign-in asks to confirm",
                () => UnityEngine.Object.FindObjectOfType<Popup>() != null,
                () => Tap(UnityEngine.Object.FindObjectOfType<Popup>().transform, "Panel/Buttons/Button1"));
            // CurrentWindow being null confirms the login window has closed, not just that the
            // sign-in event fired.
            Add("signed in as a guest at the server stand-in: LOGIN_SUCCESS raised, the login window closed",
                () => s_Raised.Contains("LOGIN_SUCCESS") && ModuleLocator.Get<LoginManager>().IsLoggedIn && Singleton<WindowManager>.Instance.CurrentWindow == null
                      && Print("  uid " + ModuleLocator.Get<LoginManager>().Uid + ", nickname " + ModuleLocator.Get<LoginManager>().Nickname));
        }
        // ContinueButton's activeSelf must equal s_SavedSession: hidden on a first run, shown on a
        // later one. GetValueOrDefault prints 0 when the server settings have no entry for level
        // 2.
        Add("Launcher: archive checked, the Start button shows" + (s_SavedSession ? " and Continue (the first run's saved run)" : ""),
            () => Find("Launcher/Panel/HonrizontalLayout/StartButton") is GameObject start && start.activeSelf
                  && Find("Launcher/Panel/HonrizontalLayout/ContinueButton").activeSelf == s_SavedSession
                  && Print("  saved run on the server: " + (ModuleLocator.Get<GameSessionManager>().HasArchiveData
                      ? "archive " + ModuleLocator.Get<GameSessionManager>().ArchiveId + ", chapter " + ModuleLocator.Get<GameSessionManager>().Archive.ChapterUpper + "-" + ModuleLocator.Get<GameSessionManager>().Archive.ChapterLower
                      : "none")
                  + "; hero upgrade to level 2 (the server's settings): " + ServerSettings.LevelRewards.GetValueOrDefault(2) + " gold, " + ServerSettings.ScoreThresholds.GetValueOrDefault(2) + " parts"),
            () =>
            {
                // Taps Continue when a saved session exists, otherwise Start, matching the label
                // built above.
                Tap(UnityEngine.Object.FindObjectOfType<Launcher>().transform, "Panel/HonrizontalLayout/" + (s_SavedSession ? "ContinueButton" : "StartButton"));
            });
        Add((s_SavedSession ? "Continue" : "Start") + " pressed: the test check (testEnd) refuses: the test has ended, the code panel opens",
            () => Find("Launcher/Panel/InputCodePanel").activeSelf,
            () =>
            {
                Console.WriteLine("  the player types the code \"RB-2026\" and confirms");
                // The text is set on the InputField directly before the confirm tap, as typing
                // would leave it.
                Find("Launcher/Panel/InputCodePanel/InputField").GetComponent<InputField>().text = "RB-2026";
                Tap(UnityEngine.Object.FindObjectOfType<Launcher>().transform, "Panel/InputCodePanel/ConfirmButton");
            });
        // An empty "TestCode" preference shows the refused code was not stored, and the active
        // scene must still be StartScene.
        Add("the typed code is refused too: the test has ended, the code panel opens again (no code kept in PlayerPrefs)",
            () => Find("Launcher/Panel/InputCodePanel").activeSelf && SceneManager.GetActiveScene().name == "StartScene" && PlayerPrefs.GetString("TestCode", "") == "",
            () =>
            {
                // The check stays in force; the example goes on as Launcher.OnStart does once the check passes.
                GameSessionManager session = ModuleLocator.Get<GameSessionManager>();
                // With a saved session, s_GoOn turns true only when UseArchive's callback runs; on
                // a first run it turns true at once.
                if (s_SavedSession) session.UseArchive(() => s_GoOn = true); else s_GoOn = true;
            });
        // The Game scene is loaded only when both hold: s_GoOn is set and PlayerData reports all
        // account data loaded.
        Add("past the check the example goes on as Launcher does once it passes: " + (s_SavedSession ? "GameSessionManager.UseArchive (Continue), then " : "")
            + "once PlayerData has loaded the account, the Game scene",
            () => s_GoOn && ModuleLocator.Get<PlayerData>().IsAllDataLoaded(),
            () => SceneManager.LoadScene("Game"));
        // A saved session ends the stage list after this check; the return keeps the first-run
        // stages below from being added.
        if (s_SavedSession)
        {
            // RoomConfigs?.Count > 0 is false when RoomConfigs is null, because a lifted
            // comparison with null yields false.
            Add("GameController: first achievement progress, the archive in use: the first run's saved run continues",
                () => GameController.Instance != null && GameController.Instance.HeroEntity != null && ModuleLocator.Get<GameSessionManager>().IsArchiveUsed
                      && MapSystem.Instance2 != null && MapSystem.Instance2.Maps.RoomConfigs?.Count > 0
                      && Print("  hero " + GameController.Instance.HeroEntity.Rank + ", chapter " + MapSystem.Instance2.ChapterIndex + "-" + MapSystem.Instance2.RegionIndex
                               + " built (" + MapSystem.Instance2.Maps.RoomCount + " rooms), the saved chapter " + ModuleLocator.Get<GameSessionManager>().Archive.ChapterUpper
                               + "-" + ModuleLocator.Get<GameSessionManager>().Archive.ChapterLower));
            return;
        }
        // Compares UnitSpawnRoot's root with the transform of the root object named "Bullets", so
        // the check fails if the spawn root is any other object.
        Add("Game scene: GameController started: PlayerHeroEntity is /GameUnit's unit, MapSystem loaded the \"chaptertest\" chapter config, UnitSpawnRoot holds /Bullets",
            () => GameController.Instance != null && GameController.Instance.PlayerHeroEntity != null && GameObject.Find("/Bullets") is GameObject bullets
                  && Singleton<UnitSpawnRoot>.Instance.GetRoot() == bullets.transform);
        Add("GameController: no first achievement progress (a first run): the guide path: the guide canvas opens and the guide starts",
            () => Rebellion.GameGuide.GameGuide.Instance != null && Rebellion.GameGuide.GameGuide.Instance.GetDequeueOperators<Rebellion.GameGuide.GuideOperator>().Count > 0);
        Add("the guide stepped through its steps to the end: task 1 recorded (the first achievement progress)",
            () => ModuleLocator.Get<PlayerData>().HasFirstAchievementProgress()
                  && Print("  guide steps: " + string.Join(", ", Rebellion.GameGuide.GameGuide.Instance.GetDequeueOperators<Rebellion.GameGuide.GuideOperator>().ConvertAll(op => op.GetKey()))),
            () =>
            {
                // The way a player reaches a new run from here: a run with hero 10001 (SpawnHero leaves its id in ExtraCounter)
                // ends, GameUI opens the game-over window, and the player taps Again.
                Console.WriteLine("  the player plays a run with hero 10001; it ends: GameUI opens the game-over window and the player taps Again");
                ModuleLocator.Get<PlayerData>().ExtraCounter = 10001;
                // Kept so the next stage can tell the GameController made by the reloaded scene
                // from this first one.
                s_FirstGameController = GameController.Instance;
                // Opens the game-over window under GameUI's parent and taps its Again button in
                // one step, as a player would after a run ends.
                Tap(Singleton<WindowManager>.Instance.OpenWindow(WindowId.GameOver, GameUI.Instance.transform.parent, 0.8f).transform, "Panel/AgainButton");
            });
        // Passes only once a GameController other than the one recorded above exists, that is,
        // after the Game scene has loaded again.
        Add("Again: GameSessionManager.StartNewGame at the server stand-in, the session marked busy, the Game scene loaded again",
            () => GameController.Instance != null && GameController.Instance != s_FirstGameController);
        // IsSessionBusy being false shows the busy mark set by Again has been cleared again,
        // alongside a spawned hero.
        Add("GameController: first achievement progress, no archive in use, the session busy: StartNewGame spawned the hero: GameController.HeroEntity set through UnitSpawnMgr.HeroSpawned",
            () => GameController.Instance != null && GameController.Instance.HeroEntity != null && !ModuleLocator.Get<GameSessionManager>().IsSessionBusy
                  && Print("  hero " + GameController.Instance.HeroEntity.Rank + " (" + GameController.Instance.HeroEntity.GetController().name + "), ExtraCounter " + ModuleLocator.Get<PlayerData>().ExtraCounter));
        Add("GameController.LoadChapter(1, 0) -> MapSystem.LoadChapter: chapter 1-0 built",
            () => MapSystem.Instance2 != null && MapSystem.Instance2.ChapterIndex == 1 && MapSystem.Instance2.Maps.RoomCount > 0
                  && Print("  chapter " + MapSystem.Instance2.ChapterIndex + "-" + MapSystem.Instance2.RegionIndex + ": " + MapSystem.Instance2.Maps.RoomCount + " rooms: "
                           + string.Join(", ", System.Linq.Enumerable.Select(MapSystem.Instance2.Maps.RoomConfigs, r => r.Kind + (r.UnitCount > 0 ? " (" + r.UnitCount + " creeps spawned)" : "")))));
        // A nonzero ArchiveId together with chapter 1 and a hero archive shows the chapter's save
        // reached the server and came back with an id.
        Add("the chapter is ready (OnChapterReady): the hero placed in the current room and the run saved to the archive (SaveGame)",
            () => ModuleLocator.Get<GameSessionManager>() is GameSessionManager session && session.Archive.ChapterUpper == 1 && session.Archive.HeroArchive != null
                  && session.ArchiveId != 0
                  && Print("  room " + MapSystem.Instance2.Maps.CurrentRoomIndex + " (" + MapSystem.Instance2.Maps.CurrentRoom.Kind + "), hero at " + GameController.Instance.HeroEntity.GetController().transform.position
                           + "; archive " + session.ArchiveId + " at the server (chapter " + session.Archive.ChapterUpper + "-" + session.Archive.ChapterLower + ")"));
    }

    /// <summary>
    /// Shared between Main, DefineStages and the stage lambdas, which read them frames after they
    /// are set.
    /// </summary>
    static GameController s_FirstGameController;
    static bool s_SavedSession, s_GoOn;

    /// <summary>
    /// The `w &amp;&amp;` uses Unity's object truth test, which is false for a destroyed window, so
    /// a window that was closed and destroyed does not count as open.
    /// </summary>
    static bool LoginWindowOpen() => Singleton<WindowManager>.Instance.CurrentWindow is WindowBase w && w && w.WindowType == WindowId.Login;

    static void Add(string label, Func<bool> reached, Action then = null) => s_Stages.Add(new Stage { Label = label, Reached = reached, Then = then });

    static bool Print(string line)
    {
        Console.WriteLine(line);
        return true;
    }

    /// <summary>
    /// The path must lead to an object with a Button. onClick.Invoke runs both listeners added in
    /// code and saved calls, as a real click would.
    /// </summary>
    static void Tap(Transform root, string path) => root.Find(path).GetComponent<Button>().onClick.Invoke();

    /// <summary>
    /// Splits the path at its first slash. The first part names a root object found with
    /// GameObject.Find, and the rest is searched below it with Transform.Find. For example,
    /// "Launcher/Panel/InputCodePanel" finds Launcher, then Panel/InputCodePanel. Returns null when
    /// either part is missing. Paths are expected to contain a slash.
    /// </summary>
    static GameObject Find(string path)
    {
        int slash = path.IndexOf('/');
        GameObject root = GameObject.Find(path.Substring(0, slash));
        Transform t = root != null ? root.transform.Find(path.Substring(slash + 1)) : null;
        return t != null ? t.gameObject : null;
    }

    /// <summary>Creates the named path of children under parent (scene objects, or prefab parts when asset is true).</summary>
    internal static GameObject Node(Transform parent, string path, bool asset = false, params Type[] components)
    {
        // Walks the path one name at a time, reusing a child that already has that name and
        // creating only the missing ones. For example, once "Panel/RightTop" exists,
        // "Panel/RightTop/Text" creates just Text.
        Transform current = parent;
        foreach (string part in path.Split('/'))
        {
            Transform next = current.Find(part);
            if (next == null)
            {
                // With asset true, each missing part comes from Engine.CreatePrefab instead of a
                // plain scene object.
                GameObject go = asset ? Engine.CreatePrefab(part) : new GameObject(part);
                // Passing false keeps the new child's local position, rotation and scale instead
                // of its world placement.
                go.transform.SetParent(current, false);
                next = go.transform;
            }
            current = next;
        }
        // Components go only on the last node and are added on every call. A path reached again,
        // as in the Join and SetActive calls below, is therefore given components just once.
        foreach (Type t in components) current.gameObject.AddComponent(t);
        return current.gameObject;
    }

    /// <summary>The first scene: Loader, the ConfigManager and Audio objects, and LoadingScene, which loads the content bundles and then opens StartScene.</summary>
    public static void BuildFirstScene()
    {
        new GameObject("Loader").AddComponent<Loader>();
        // ConfigManager is a scene object (its Awake keeps the first one): it waits for UPDATE_FINISH, then loads the tables.
        new GameObject("ConfigManager").AddComponent<ConfigManager>();
        // Audio registers itself in Awake and finds its Music and Effect sources.
        var audio = new GameObject("Audio");
        // The Music and Effect children are created before Audio is added, so they already exist
        // when Audio's Awake runs as the component is added.
        Node(audio.transform, "Music", false, typeof(AudioSource));
        Node(audio.transform, "Effect", false, typeof(AudioSource));
        audio.AddComponent<Audio>();

        var loading = new GameObject("LoadingScene", typeof(RectTransform));
        // LoadingScene's children are likewise built before the component itself is added.
        Node(loading.transform, "ProgressText", false, typeof(TMPro.TextMeshProUGUI));
        Node(loading.transform, "Slider", false, typeof(Slider));
        loading.AddComponent<LoadingScene>();
    }

    /// <summary>The start scene: the Launcher with the children that its Start finds. No art: blank placeholders.</summary>
    public static void BuildStartScene()
    {
        var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas)) { tag = "UICanvas" };
        var launcherGo = new GameObject("Launcher", typeof(RectTransform));
        launcherGo.transform.SetParent(canvas.transform, false);
        var launcher = launcherGo.AddComponent<Launcher>();
        // Three 1×1 textures fill heads so the Launcher has three entries to show without art.
        launcher.heads = new Texture[] { new Texture2D(1, 1), new Texture2D(1, 1), new Texture2D(1, 1) };
        Transform t = launcherGo.transform;
        // The buttons are joined to Launcher's handlers, as the scene's buttons hold them.
        Join(t, "Panel/HonrizontalLayout/ContinueButton", launcher.OnLastGameClicked);
        Join(t, "Panel/HonrizontalLayout/StartButton", launcher.OnStartClicked);
        Join(t, "Panel/HonrizontalLayout/TestButton", launcher.Test);
        // Node finds the layout that the Join calls above created and hides it after its buttons
        // exist.
        Node(t, "Panel/HonrizontalLayout").SetActive(false);   // shown by Launcher once the version gate passes
        Node(t, "Panel/RightTop", false, typeof(HorizontalLayoutGroup));
        Node(t, "Panel/RightTop/RawImage", false, typeof(RawImage));
        Node(t, "Panel/RightTop/Text", false, typeof(Text), typeof(ContentSizeFitter));
        Join(t, "Panel/RightTop/AccountButton", launcher.ClickChangeAccount);
        Node(t, "Panel/InputCodePanel/InputField", false, typeof(InputField));
        Join(t, "Panel/InputCodePanel/ConfirmButton", launcher.TestCodeClickConfirm);
        // The code panel is hidden once its field and confirm button are built.
        Node(t, "Panel/InputCodePanel").SetActive(false);   // shown when the server asks for a test code
    }

    /// <summary>
    /// Creates the path with an Image and a Button and adds the handler as a runtime listener,
    /// which Tap later triggers through onClick.Invoke.
    /// </summary>
    static void Join(Transform parent, string path, UnityEngine.Events.UnityAction handler) =>
        Node(parent, path, false, typeof(Image), typeof(Button)).GetComponent<Button>().onClick.AddListener(handler);
}
