using System.Reflection;
using Rebellion.Item;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>
    /// The pause and game over windows, opened through WindowManager as GameUI opens them, showing what
    /// their code computes from the run and the profile (the hero selection window: BasementTests).
    /// </summary>
    [Collection("Engine")]
    public class WindowTests
    {
        [Fact]
        public void ThePauseWindowShowsTheHeroLevelAndBothWeaponsWithTheirQualityFrames()
        {
            P4Scene.Fresh();
            UnitController hero = P4Scene.SpawnHero(Vector3.zero);
            hero.GetComponent<HeroWeaponCmp>().PickupWeapon(12000, 1, ItemQuality.green, new KVLib.KeyValue[3]);
            GameObject prefab = HeroPanelWindow<PauseWindow>("Pause");

            // GameUI.OnClickHostPause
            var window = Singleton<WindowManager>.Instance.OpenWindow(WindowId.Pause, new GameObject("Windows").transform, 0.8f)
                .GetComponent<PauseWindow>();
            window.SetHero(hero.Data);
            Engine.Step();

            Assert.Equal("weapon_12000", window.Weapon1Name);
            Assert.Same(prefab.GetComponent<PauseWindow>().greenbg, window.Weapon1ColorSprite);
            Assert.Equal("weapon_11000", window.Weapon2Name);
            Assert.Same(prefab.GetComponent<PauseWindow>().whitebg, window.Weapon2ColorSprite);
            Assert.True(window.transform.Find("HasWeapon2").gameObject.activeSelf);
            Assert.False(window.transform.Find("NoWeapon2").gameObject.activeSelf);
            Assert.Equal(1, window.HeroLevel);
            // The weapons hold no random abilities and the hero no tarot: their icons stay blank.
            Assert.False(window.weapon1IconTrans.Find("icons").GetChild(0).GetComponent<Image>().enabled);
            Assert.False(window.tarotTrans.GetChild(0).GetChild(0).GetComponent<Image>().enabled);
        }

        [Fact]
        public void TheGameOverWindowShowsTheChapterReachedTheKillsAndTheHerosWeapons()
        {
            StartARun();
            UnitController hero = P4Scene.SpawnHero(Vector3.zero);
            ModuleLocator.Get<GameStatistics>().IncrementStat(StatType2.CreepKilledThisJourney, 12);

            GameOverUI window = EndTheRun(hero);

            Assert.Equal("2-3", window.ProgressLevel);
            Assert.Equal(12, window.KilledCreeps);
            Assert.Equal(0, ModuleLocator.Get<GameStatistics>().GetStat(StatType2.CreepKilledThisJourney));
            Assert.True(window.tombObj.activeSelf);
            Assert.Equal(1, window.HeroLevel);
            Assert.Equal("weapon_11000", window.Weapon1Name);
            Assert.True(window.transform.Find("NoWeapon2").gameObject.activeSelf);
            // The run's reward comes from the server's game/end: the run's archive holds no chapter yet, so the loss is
            // sent as 1-0, the first stage: one medal.
            Assert.True(window.transform.Find("Panel/RewardText").gameObject.activeSelf);
            Assert.Equal(1, Part7Account.Account.Medal);
        }

        [Fact]
        public void ALostRunDropsTheStreakAchievementsHeldPartway()
        {
            PlayerData player = StartARun();
            // Streak achievement 97 is partway (2 of 3), 98 reached (5).
            player.SetAchievements(new System.Collections.Generic.Dictionary<int, int> { { 97, 2 }, { 98, 5 } }, null);
            Engine.RunFrames(5);
            UnitController hero = P4Scene.SpawnHero(Vector3.zero);

            EndTheRun(hero);

            Assert.Equal(0, Part7Account.Account.Achievements[97]);
            Assert.Equal(5, Part7Account.Account.Achievements[98]);
            Assert.Equal(0, player.GetAchievementValues()[97]);
        }

        /// <summary>
        /// The battle scene with the player signed in at the game server stand-in (the loading
        /// scene's achievement table loaded) and a run started there (its ticket).
        /// </summary>
        private static PlayerData StartARun()
        {
            P4Scene.Fresh();
            Rebellion.AssetBundles.AssetBundleManager.LoadBundleAndCache("achievement");
            typeof(AchievementManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            GameServerStandIn.GameServer.Current = new GameServerStandIn.GameServer();
            HttpClient.Instance.SetUrl("http://localhost/api");
            PlayerData player = ModuleLocator.Get<PlayerData>();
            ModuleLocator.Get<LoginManager>().LoginAsGuest(ok => { });
            Engine.RunUntil(() => player.IsAllDataLoaded(), 60);
            bool started = false;
            ModuleLocator.Get<GameSessionManager>().StartNewGame(() => started = true);
            Engine.RunUntil(() => started, 10);
            return player;
        }

        /// <summary>
        /// The hero dies in chapter 2-3: GameUI.OnHeroKill keeps the hero's result, ShowGameOver
        /// opens the game over window, which shows the level and the hero once it has started.
        /// </summary>
        private static GameOverUI EndTheRun(UnitController hero)
        {
            var map = new GameObject("MapSystem");
            map.SetActive(false);
            map.AddComponent<MapSystem>().MapParent = new GameObject("MapParent", typeof(BoxCollider));
            map.SetActive(true);
            MapSystem.Instance2.ChapterIndex = 2;
            MapSystem.Instance2.RegionIndex = 3;
            // The run's save at the start of the level.
            ModuleLocator.Get<GameSessionManager>().Archive.HeroArchive = hero.GetComponent<HeroCmp>().GetArchive();
            GameOverWindowPrefab();

            var result = DailyChallengeEndUI.GetHeroData(hero.Data, false);
            var window = Singleton<WindowManager>.Instance.OpenWindow(WindowId.GameOver, new GameObject("Windows").transform, 0.8f)
                .GetComponent<GameOverUI>();
            window.DelayStartEvent += () =>
            {
                window.SetPassedLevel(MapSystem.Instance2.ChapterIndex, MapSystem.Instance2.RegionIndex);
                window.SetHero(result);
            };
            Engine.RunFrames(120);
            return window;
        }

        /// <summary>
        /// The game over window's prefab: the hero panel, the titles, the reward block and the
        /// progress bar that its Awake and SetPassedLevel find.
        /// </summary>
        private static void GameOverWindowPrefab()
        {
            GameOverUI window = HeroPanelWindow<GameOverUI>("GameOver").GetComponent<GameOverUI>();
            window.failTitleImage = Child(window.transform, "FailTitle", typeof(Image)).GetComponent<Image>();
            window.passTitle = Child(window.transform, "PassTitle").gameObject;
            window.tombObj = Child(window.transform, "Tomb").gameObject;
            window.videoBn = Child(window.transform, "VideoButton", typeof(Image)).gameObject;
            Path(window.transform, "Panel/RewardText/list");
            Child(window.transform, "PanelInfo");
            Child(Child(window.transform, "Progress", typeof(RectTransform), typeof(GameProgressUI)), "Image", typeof(RectTransform), typeof(Image));
            Child(window.transform, "HeroInfo", typeof(GameOverHeroInfoUI));
        }

        private static Transform Path(Transform root, string path)
        {
            foreach (string name in path.Split('/'))
                root = root.Find(name) ?? Child(root, name);
            return root;
        }

        /// <summary>
        /// A window prefab of type T with the hero panel that the pause and game over windows
        /// fill: two weapon frames with three ability icons each, a tarot slot and an ornament slot.
        /// </summary>
        private static GameObject HeroPanelWindow<T>(string name) where T : WindowBase
        {
            GameObject prefab = Engine.CreatePrefab(name);
            T window = prefab.AddComponent<T>();
            foreach (string field in new[] { "weapon1IconTrans", "weapon2IconTrans" })
            {
                Transform frame = Child(prefab.transform, field);
                Transform icons = Child(frame, "icons");
                for (int i = 0; i < 3; i++)
                    Child(icons, "icon" + i, typeof(Image), typeof(PauseUISelectAbilityItemController));
                typeof(T).GetField(field).SetValue(window, frame);
            }
            Transform tarots = Child(prefab.transform, "tarots");
            Child(Child(tarots, "tarot"), "icon", typeof(Image), typeof(PauseUISelectAbilityItemController));
            typeof(T).GetField("tarotTrans").SetValue(window, tarots);
            Transform ornaments = Child(prefab.transform, "ornaments");
            Child(Child(ornaments, "ornament", typeof(Image), typeof(PauseUISelectAbilityItemController)), "Text", typeof(Text));
            typeof(T).GetField("ornamentTrans").SetValue(window, ornaments);
            var flags = BindingFlags.NonPublic | BindingFlags.Instance;
            typeof(T).GetField("_hasWeapon2Obj", flags).SetValue(window, Child(prefab.transform, "HasWeapon2").gameObject);
            typeof(T).GetField("_noWeapon2Obj", flags).SetValue(window, Child(prefab.transform, "NoWeapon2").gameObject);
            foreach (string quality in new[] { "whitebg", "greenbg", "bluebg", "purplebg", "goldenbg" })
                typeof(T).GetField(quality).SetValue(window, Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero));
            Engine.RegisterAsset("Prefab/Window/" + name, prefab);
            return prefab;
        }

        private static Transform Child(Transform parent, string name, params System.Type[] components)
        {
            GameObject child = Engine.CreatePrefab(name);
            child.transform.SetParent(parent, false);
            foreach (System.Type type in components)
                child.AddComponent(type);
            return child.transform;
        }
    }
}
