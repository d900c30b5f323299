using System;
using System.Collections.Generic;
using System.Linq;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>
    /// The meta windows as a player reaches them: the start's scenes to the basement, hero 1 picked
    /// there, and the hero picking up a prop, which opens the window of src/Resources; then its
    /// buttons tapped through their onClick.
    /// </summary>
    [Collection("Engine")]
    public class MetaWindowTests
    {
        [Fact]
        public void TheShopSellsForGoldAndDiamondsItsHeroPartsPayAnUpgradeAndAMoneyOfferStaysUnpaid()
        {
            try
            {
                PlayerData player = Basement();
                var shop = Prop("Shop").GetComponent<ShopUI>();
                Engine.RunFrames(3);
                Assert.Equal(new[] { "", "", "5", "300", "10", "6元" }, shop.items.Select(Price));

                // The diamonds for money: the app store answers unpaid, nothing changes.
                Buy(shop, "DiamondOffer");
                Assert.Equal(1000, player.Gold);
                Assert.Equal(100, player.Diamond);

                // 1000 gold for 10 diamonds, then the day's hero offer for 300 gold, which sells out.
                Buy(shop, "GoldOffer");
                Assert.Equal(2000, shop.Gold);
                Assert.Equal(90, shop.Diamond);
                Assert.Equal(WindowId.OpenBox, Singleton<WindowManager>.Instance.CurrentWindow.WindowType);
                Tap(Singleton<WindowManager>.Instance.CurrentWindow.transform, "CloseButton");
                Engine.Step();
                Buy(shop, "DailyHero");
                Assert.Equal(1700, player.Gold);
                Assert.True(shop.transform.Find("Panel/Items/DailyHero/hasbuy").gameObject.activeSelf);

                // Its 5 parts of hero 10001, held at the server, pay the hero's upgrade in the hero window.
                Tap(shop.transform, "Panel/CloseButton");
                Tap(Prop("HeroLevelUp").transform, "scale/HeroInfoPanel/UpgradeButton");
                Assert.True(Engine.RunUntil(() => player.FindHeroById(10001).Level == 2, 30));
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        [Fact]
        public void ALuckyDrawIsPaidWithGoldAndAWinShowsItsPrize()
        {
            try
            {
                PlayerData player = Basement(account => Honors(account, 31));
                GameServer.Current.GamblePrizes = new List<KeyValuePair<string, int>> { new KeyValuePair<string, int>("diamond", 5) };
                GameObject draw = Prop("LuckyDraw");

                Tap(draw.transform, "Button");
                Engine.RunFrames(300);

                Assert.Equal(900, player.Gold);
                Assert.Equal(105, player.Diamond);
                Assert.True(draw.transform.Find("Scroll/RewardText").gameObject.activeSelf);
                Assert.Equal(new[] { 0f, 0f, 0f }, new[] { 1, 2, 3 }.Select(i => draw.transform.Find("Slots/Item" + i).localPosition.y));
                Assert.Equal(WindowId.OpenBox, Singleton<WindowManager>.Instance.CurrentWindow.WindowType);
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        [Fact]
        public void AnAchievementRewardIsClaimedOnceFromItsCell()
        {
            try
            {
                PlayerData player = Basement(account => Honors(account, 4));
                var collections = ModuleLocator.Get<CollectionManager>();
                collections.TrackAction19();
                collections.TrackAction19();
                collections.SyncAchievements();
                Engine.RunFrames(3);
                GameObject window = Prop("Achievement");
                Transform cell = window.transform.Find("Panel/View/Left").Cast<Transform>().First(c => c.name == "achievement_flask_1" && c.gameObject.activeSelf);
                Assert.Equal("2/2", cell.Find("Progress/Text").GetComponent<TMPro.TextMeshProUGUI>().text);

                Tap(cell, "Button");
                Engine.RunFrames(90);
                Tap(cell, "Button");
                Engine.RunFrames(5);

                Assert.Equal(1030, player.Gold);
                Assert.Equal("1030", window.transform.Find("Panel/Gold/Text").GetComponent<Text>().text);
                Assert.True(cell.Find("ImageCompleted").gameObject.activeSelf);
                Assert.False(cell.Find("Button").gameObject.activeSelf);
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        [Fact]
        public void TheCollectionsWindowShowsTheCreepsAndWeaponsCollectedAndPaysACreepOnce()
        {
            try
            {
                PlayerData player = Basement(account => Honors(account, 15));
                var collections = ModuleLocator.Get<CollectionManager>();
                collections.IncrementCreep(1001);
                collections.IncrementCreep(1001);
                collections.SubmitPendingCreeps();
                collections.AddWeapon(11001);
                Engine.RunFrames(3);
                player.RequestMonsterList();
                Engine.RunFrames(3);
                GameObject window = Prop("Collections");
                Engine.RunFrames(3);

                // The first creep shows at once; its reward (20 gold) is paid as it shows, and once.
                var creep = window.transform.Find("Panel/Creep/Info").GetComponent<CreepInfoUI>();
                Text creepName = window.transform.Find("Panel/Creep/Info/Name").GetComponent<Text>();
                Assert.Equal("[creep_1001]", creepName.text);
                Tap(window.transform, "Panel/Creep/Info/Award");
                Engine.RunFrames(3);
                Assert.Equal(1020, player.Gold);
                Assert.Equal(new[] { "[creep_1001] 2", "[creep_1002] unknown" }, Shown(window.transform.Find("Panel/Creep/List/Content"),
                    () => creepName.text + (creep.UnknownGO.activeSelf ? " unknown" : " " + creep.PlayerKills)));

                // The tabs are one group: the weapon tab on turns the creep tab off, and its panel goes.
                Tap(window.transform, "Tabs/WeaponToggle");
                var weapon = window.transform.Find("Panel/Weapon/Info").GetComponent<WeaponInfoUI>();
                Text weaponName = window.transform.Find("Panel/Weapon/Info/Name").GetComponent<Text>();
                Assert.True(window.transform.Find("Panel/Weapon").gameObject.activeSelf);
                Assert.False(window.transform.Find("Panel/Creep").gameObject.activeSelf);
                Assert.Equal(new[] { "[weapon_11001]", "[weapon_11002]", "[weapon_10120] unknown", "[weapon_10141] unknown", "[weapon_10079] unknown", "[weapon_10110] unknown",
                    "[weapon_10117] unknown", "[weapon_10118] unknown", "[weapon_10140] unknown", "[weapon_12000] unknown", "[weapon_12001] unknown" }, Shown(window.transform.Find("Panel/Weapon/List/Content"),
                    () => weaponName.text + (weapon.UnknownGO.activeSelf ? " unknown" : "")));
                Assert.Equal("挥得慢、砍得重的重剑", window.transform.Find("Panel/Weapon/Info/Description").GetComponent<Text>().text);
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        [Fact]
        public void TheForgeMakesAWeaponForGoldAndParts()
        {
            try
            {
                PlayerData player = Basement(account =>
                {
                    Honors(account, 2);
                    account.Parts["weapon"] = 8;
                    account.SmithyWeapons.Add(11001);
                });
                // A forge window of an earlier test went with the engine's reset, without its OnDestroy that frees the tab.
                ForgeWindow._selectPanel = -1;
                GameObject forge = Prop("Forge");
                Assert.Equal("8/5", forge.transform.Find("RightPanel/WeaponPanel/part/Count").GetComponent<TMPro.TextMeshProUGUI>().text);

                Tap(forge.transform, "RightPanel/WeaponPanel/ForeButton");
                Engine.RunFrames(120);

                Assert.Equal(900, player.Gold);
                Assert.Equal(3, player.WeaponParts);
                Assert.False(player.IsSmithyBuildPending);
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        /// <summary>The rifle 11001 (UnlockType 3, open from the start) waits in the forge for its card: refused without it,
        /// unlocked for upgrade.json's diamonds once the shop's day card is bought.</summary>
        [Fact]
        public void TheForgeUnlocksAWeaponOnceItsCardIsBought()
        {
            try
            {
                PlayerData player = Basement(account => Honors(account, 2));
                ForgeWindow._selectPanel = -1;
                GameObject forge = Prop("Forge");
                ForgeCellIndexCallback rifle = forge.GetComponentsInChildren<ForgeCellIndexCallback>().Single(c => c.CellIndex == 5);
                Assert.Equal(11001, Singleton<NpcChoicePool>.Instance.GetEntryAt(5).Id);
                Assert.Equal(ForgeItemState.Open, Singleton<NpcChoicePool>.Instance.GetEntryAt(5).State);
                Tap(rifle.transform, "");
                Tap(forge.transform, "RightPanel/WeaponPanel/UnlockButton");
                Assert.Equal(LocalizationManager.Translate("tips_insufficient_scroll"), UnityEngine.Object.FindObjectOfType<Toast>().transform.Find("Message").GetComponent<Text>().text);

                // The shop's day card (its buy call, as the shop window's offer makes it) brings the rifle's card.
                var shop = ModuleLocator.Get<ShopManager2>();
                List<ShopOffer> offers = null;
                shop.RequestList(list => offers = list);
                Engine.RunUntil(() => offers != null, 10);
                shop.BuyItem(21, rewards => { });
                Assert.True(Engine.RunUntil(() => player.WeaponCardIds.Contains(11001), 10));
                Assert.Equal(95, player.Diamond);
                Tap(forge.transform, "RightPanel/WeaponPanel/UnlockButton");
                Assert.True(Engine.RunUntil(() => GuestAccount.Account.SmithyWeapons.Contains(11001), 30));
                Assert.Equal(85, player.Diamond);
                Assert.Contains(11001, Singleton<NpcChoicePool>.Instance.WeaponIds);
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        [Fact]
        public void TheForgeRefusesToMakeAWeaponWithTooLittleGoldOrTooFewParts()
        {
            try
            {
                PlayerData player = Basement(account =>
                {
                    Honors(account, 2);
                    account.Gold = 50;
                    account.Parts["weapon"] = 8;
                    account.SmithyWeapons.Add(11001);
                });
                ForgeWindow._selectPanel = -1;
                GameObject forge = Prop("Forge");

                Tap(forge.transform, "RightPanel/WeaponPanel/ForeButton");
                Engine.RunFrames(5);

                Assert.Equal(LocalizationManager.Translate("tips_insufficient_gold"), UnityEngine.Object.FindObjectOfType<Toast>().transform.Find("Message").GetComponent<Text>().text);
                Assert.Equal(50, player.Gold);
                Assert.Equal(8, player.WeaponParts);
                Assert.True(player.IsSmithyBuildPending);

                // With the gold but 2 of the 5 parts: refused for the parts, in the language file's text.
                (GuestAccount.Account.Gold, GuestAccount.Account.Parts["weapon"]) = (1000, 2);
                player.RequestUserInfo();
                Assert.True(Engine.RunUntil(() => player.WeaponParts == 2, 30));
                Tap(forge.transform, "RightPanel/WeaponPanel/ForeButton");
                Engine.RunFrames(5);
                Assert.Contains("零件不足", forge.transform.parent.GetComponentsInChildren<Toast>().Select(t => t.transform.Find("Message").GetComponent<Text>().text));
                Assert.Equal((1000, 2), (player.Gold, player.WeaponParts));
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        [Fact]
        public void TheDailyRewardIsPaidOnceADayFromItsProp()
        {
            try
            {
                PlayerData player = Basement();
                var prop = BasementController.Instance.transform.Find("Interactable/DailyReward").GetComponent<DailyRewardProp>();
                Assert.True(prop.IsRewardReady);

                GameObject window = Prop("DailyReward");
                Assert.Equal("10", window.transform.Find("Soul/Amount").GetComponent<Text>().text);
                Assert.Equal(110, player.Diamond);
                Assert.False(prop.IsRewardReady);
                // Closed by its button once the HUD has slid away; the prop then gives nothing more today.
                Engine.RunFrames(30);
                Tap(window.transform, "CloseButton");
                Assert.True(window == null);
                Assert.Null(Prop("DailyReward"));
                Assert.Equal(110, player.Diamond);
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        [Fact]
        public void ADailyChallengeIsEnteredWithATicketFromItsWindow()
        {
            try
            {
                PlayerData player = Basement(account =>
                {
                    Honors(account, 10);
                    account.Ticket = 1;
                });
                GameObject window = Prop("DailyChallenge");
                Assert.Equal(ChallengeClient.FormatDate(ServerSettings.ServerTime), window.transform.Find("HeroListPanel/LookTime").GetComponent<Text>().text);
                // The countdown to the server's next day, on the clock that the server answers at "time".
                Assert.Contains(window.transform.Find("RightPanel/TimeRemain").GetComponent<Text>().text, new[] { 0, 2 }.Select(late =>
                {
                    TimeSpan left = ServerSettings.ServerTime.Date.AddDays(1) - ServerSettings.ServerTime.AddSeconds(-late);
                    return string.Format(LocalizationManager.Translate("daily_challenge_remain_time_tip"), left.Hours, left.Minutes);
                }));
                // No result today: the own row shows no rank award, and the day's board is laid out (at least 10 rows).
                Assert.True(window.transform.Find("HeroListPanel/VerticalScroll/Content").childCount >= 10);

                Tap(window.transform, "RightPanel/StartButton");
                Engine.RunFrames(60);

                Assert.Equal(0, player.Ticket);
                Assert.Equal(GameMode.Daily, GameController.Instance.GameMode);
                Assert.True(BasementController.Instance == null);

                // The day's map loads (it threw on the normal chapter table's lighting), with the hero in its first room.
                Assert.True(Engine.RunUntil(() => GameController.Instance.MiniMapShown, 400));
                var maps = MapSystem.Instance2.Maps;
                Assert.Equal(0, maps.CurrentRoomIndex);
                // One room cleared, then the last life lost in the next: the end window scores the run.
                GameController.Instance.RemainingLife = 1;
                var hero = GameController.Instance.HeroEntity.GetController();
                int fight = maps.RoomConfigs.FindIndex(r => r.Kind == MapCellType.Normal);
                Clear(maps.GetRoom(fight));
                Engine.RunFrames(120);
                Enter(maps.GetRoom(fight + 1));
                hero.transform.position = maps.GetRoom(maps.RoomConfigs.FindIndex(fight + 1, r => r.Kind == MapCellType.Normal)).WorldBounds.center;
                Assert.True(Engine.RunUntil(() => Singleton<WindowManager>.Instance.CurrentWindow is DailyChallengeEndUI, 2400));
                Engine.RunFrames(300);
                Assert.Equal("1", Singleton<WindowManager>.Instance.CurrentWindow.transform.GetComponentsInChildren<Text>(true).First(t => t.name == "Score").text);
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        [Fact]
        public void ADailyChallengeRunTakesItsBossesPortalsToItsLastStage3_1WhereItIsScored()
        {
            try
            {
                Basement(account =>
                {
                    Honors(account, 10);
                    account.Ticket = 1;
                });
                GameObject window = Prop("DailyChallenge");
                // The player reads the window a moment (the HUD slides away meanwhile) before starting.
                Engine.RunFrames(60);
                Tap(window.transform, "RightPanel/StartButton");
                Assert.True(Engine.RunUntil(() => GameController.Instance.MiniMapShown, 400));

                // Each stage: its rooms walked in turn (fight rooms cleared, the boss felled), then the portal where the
                // boss fell taken with Action.
                MapSystem maps = MapSystem.Instance2;
                var reached = new List<string>();
                for (int stage = 0; stage < 3; stage++)
                {
                    reached.Add(maps.ChapterIndex + "-" + maps.RegionIndex);
                    foreach (Room room in maps.Maps.RoomConfigs.Where(r => r.Kind != MapCellType.Vert_Pass).ToList())
                    {
                        if (room.Kind == MapCellType.Boss)
                            BossScene.Fell(room);
                        else if (room.Kind == MapCellType.Normal)
                            Clear(room);
                        else
                            Enter(room);
                    }
                    Protal3 portal = maps.MapParent.GetComponentInChildren<Protal3>();
                    if (portal == null)
                        break;
                    BossScene.TakePortal(portal.transform.position);
                }
                Assert.Equal(new[] { "1-1", "2-1", "3-1" }, reached);

                // The last stage's boss ends the run: the end window scores the rooms cleared (the fights and the boss of
                // each stage: 3 in 1-1, 2 in 2-1 and 3-1).
                Assert.True(Engine.RunUntil(() => Singleton<WindowManager>.Instance.CurrentWindow is DailyChallengeEndUI, 600));
                Engine.RunFrames(300);
                Assert.Equal("7", Singleton<WindowManager>.Instance.CurrentWindow.transform.GetComponentsInChildren<Text>(true).First(t => t.name == "Score").text);
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        /// <summary>The hero walks into a room of the run's map (and, with doors opening, stays until they are open).</summary>
        private static void Enter(Room room, bool untilOpen = true)
        {
            GameController.Instance.HeroEntity.GetController().transform.position = room.WorldBounds.center + new Vector2(-3, 0);
            Assert.True(Engine.RunUntil(() => MapSystem.Instance2.Maps.CurrentRoom == room, 300));
            if (untilOpen)
                Assert.True(Engine.RunUntil(() => GameController.Instance.MiniMapShown, 300));
        }

        /// <summary>The hero walks into a fight room and hits its creeps, wave after wave, until the room is cleared and
        /// its doors open.</summary>
        internal static void Clear(Room room)
        {
            Enter(room, false);
            UnitController hero = GameController.Instance.HeroEntity.GetController();
            while (room.UnitThreshold < room.EnemyCount || room.UnitCount > 0)
            {
                Assert.True(Engine.RunUntil(() => room.UnitCount > 0 && room.Units.All(u => u.gameObject.activeSelf), 600));
                foreach (var creep in room.Units.ToList())
                    creep.GetComponent<HurtHealthCmp>().TakeDamage(hero.Data, new DamageInfo(1000f, 0f, false, DamageKind.Normal));
                Engine.RunFrames(60);
            }
            Assert.True(Engine.RunUntil(() => GameController.Instance.MiniMapShown, 300));
        }

        /// <summary>The day's board ranks the accounts' results; yesterday's rank award is taken as the window opens, and the
        /// task award of three runs from its button, once.</summary>
        [Fact]
        public void TheDailyChallengeWindowRanksTheDaysResultsAndPaysItsAwards()
        {
            try
            {
                string today = ChallengeClient.FormatDate(DateTime.UtcNow), yesterday = ChallengeClient.FormatDate(DateTime.UtcNow.AddDays(-1));
                PlayerData player = Basement(account =>
                {
                    Honors(account, 10);
                    // Another device's guest played better today and worse yesterday.
                    string other = GameServer.Current.Handle("/api/login/guest", new Dictionary<string, string> { { "guest", "other device" } }).Split('"')[7];
                    GameServer.Current.FindAccount(other).ChallengeDays[today] = new GameServer.ChallengeDay { Score = 5, UseTime = 80, Runs = 1 };
                    GameServer.Current.FindAccount(other).ChallengeDays[yesterday] = new GameServer.ChallengeDay { Score = 1, UseTime = 20, Runs = 1 };
                    account.ChallengeDays[today] = new GameServer.ChallengeDay { Score = 4, UseTime = 60, Runs = 3 };
                    account.ChallengeDays[yesterday] = new GameServer.ChallengeDay { Score = 2, UseTime = 90, Runs = 1 };
                });
                Prop("DailyChallenge");
                Transform window = UnityEngine.Object.FindObjectOfType<DailyChallengeUI>().transform;
                Assert.Equal(new[] { "1 Guest10002 5", "2 Guest10001 4" }, window.Find("HeroListPanel/VerticalScroll/Content").Cast<Transform>().Take(2)
                    .Select(row => row.Find("No/Text").GetComponent<Text>().text + " " + row.Find("Name").GetComponent<Text>().text + " " + row.Find("Score").GetComponent<Text>().text));
                Assert.Equal(150, player.Diamond);

                Tap(window, "RightPanel/Reward/Button");
                Tap(window, "RightPanel/Reward/Button");
                Engine.RunFrames(3);
                Assert.Equal((1200, 150), (GuestAccount.Account.Gold, GuestAccount.Account.Diamond));
                Assert.Equal(1200, player.Gold);
                Assert.False(window.Find("RightPanel/Reward/Button").gameObject.activeSelf);
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        /// <summary>The daily challenge window is destroyed with its basement, unclosed; the window manager is told it
        /// closed, as for any window.</summary>
        [Fact]
        public void TheDailyChallengeWindowDestroyedUnclosedTellsTheWindowManager()
        {
            try
            {
                Basement(account => Honors(account, 10));
                Assert.Equal(WindowId.DailyChallenge, Prop("DailyChallenge").GetComponent<WindowBase>().WindowType);
                WindowId? closed = null;
                Singleton<WindowManager>.Instance.CloseCallback += id => closed = id;
                GameController.Instance.DestoryBasement();
                Engine.RunFrames(3);
                Assert.Equal(WindowId.DailyChallenge, closed);
                Assert.Null(Singleton<WindowManager>.Instance.CurrentWindow);
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        /// <summary>The normal reward chest opens for its box coins and shows its rewards; with too few coins left it stays shut.</summary>
        [Fact]
        public void ARewardChestOpensForItsBoxCoins()
        {
            try
            {
                PlayerData player = Basement(account =>
                {
                    account.NormalBoxCoin = 40;
                    // The server's settings, as Launcher fetches them at the title, give the chests' costs.
                    ModuleLocator.Get<LoginManager>().FetchConfig(null);
                });
                var chest = BasementController.Instance.transform.Find("RChest1").GetComponent<RChestController>();
                // The chest's bar counts the coins against the cost the server's settings give.
                Assert.Equal("40/30", chest.transform.Find("ItemRoot/Canvas/Image/Text").GetComponent<TMPro.TextMeshProUGUI>().text);
                chest.OnPickUp(GameController.Instance.HeroEntity.GetController());
                Engine.RunFrames(3);
                Assert.Equal(WindowId.OpenBox, Singleton<WindowManager>.Instance.CurrentWindow.WindowType);
                Assert.Equal((10, 1100, 5), (player.NormalBoxCoin, player.Gold, player.HeroPartsCounts[10001]));

                Singleton<WindowManager>.Instance.CurrentWindow.CloseWindow();
                Engine.RunFrames(30);
                chest.OnPickUp(GameController.Instance.HeroEntity.GetController());
                Engine.RunFrames(3);
                Assert.Equal((10, 1100), (GuestAccount.Account.NormalBoxCoin, GuestAccount.Account.Gold));
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        [Fact]
        public void HonorsAreClaimedInTheirOrderInTheHonorWindow()
        {
            try
            {
                PlayerData player = Basement(account => account.Medal = 12);
                GameUI.Instance.transform.Find("TopPanel/Rongyao").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
                Engine.Step();
                Transform list = Singleton<WindowManager>.Instance.CurrentWindow.transform.Find("Scroll View/Viewport/Content/Right/list");

                // Honor 3 before 2 is refused; 1 (100 gold), 2 (the forge) and 3 (100 gold) in order are claimed, once.
                foreach (int id in new[] { 3, 1, 1, 2, 3 })
                {
                    Tap(list.GetChild(id - 1), "bn");
                    Engine.RunFrames(3);
                }

                Assert.Equal(1200, player.Gold);
                Assert.True(player.IsMedalTwoAwarded());
                Assert.Equal(new[] { true, true, true, false }, Enumerable.Range(0, 4).Select(i => list.GetChild(i).Find("bn/hasget").gameObject.activeSelf));
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        /// <summary>
        /// The start's scenes to the basement with hero 1 picked; prepare fills the account at the server (what earlier
        /// runs left on it) before the sign-in that loads it.
        /// </summary>
        internal static PlayerData Basement(Action<GameServer.Account> prepare = null)
        {
            PlayerData player = GameSceneSetup.SignedIn();
            // The achievement table binds the PlayerData of its first use.
            typeof(AchievementManager).GetField("instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            if (prepare != null)
            {
                prepare(GameServer.Current.FindAccount(LoginManager.Session));
                bool? signedIn = null;
                ModuleLocator.Get<LoginManager>().LoginAsGuest(ok => signedIn = ok);
                Assert.True(Engine.RunUntil(() => signedIn == true && player.IsAllDataLoaded(), 60));
            }
            player.UpdateTaskProgress(1, 1);
            Engine.RunUntil(() => player.HasFirstAchievementProgress(), 30);
            SceneManager.LoadScene("Game");
            Assert.True(Engine.RunUntil(() => BasementController.Instance != null && MapSystem.Instance2.Maps.RoomConfigs?.Count == 1, 60));
            Engine.RunFrames(5);
            BasementController.Instance.transform.Find("Hero/Hero1").GetComponent<SelectHero>().TapHero();
            Engine.Step();
            Tap(Singleton<WindowManager>.Instance.CurrentWindow.transform, "Panel/RightPanel/SelectButton");
            Engine.RunFrames(5);
            return player;
        }

        /// <summary>Honors 1 to last claimed with the medals they need (the rooms they open).</summary>
        private static void Honors(GameServer.Account account, int last)
        {
            account.Medal = ConfigManager.Instance.GetRongYaoConfig(last).Count;
            account.Honors.AddRange(Enumerable.Range(1, last));
        }

        /// <summary>The hero at a prop presses pick-up; the window it opens, or null.</summary>
        private static GameObject Prop(string name)
        {
            BasementController.Instance.transform.Find("Interactable/" + name).GetComponent<BasementProp>().OnPickUp(GameController.Instance.HeroEntity.GetController());
            Engine.RunFrames(3);
            WindowBase window = Singleton<WindowManager>.Instance.CurrentWindow;
            return window ? window.gameObject : null;
        }

        /// <summary>Each cell of a list tapped in turn, and what the info panel then shows.</summary>
        private static List<string> Shown(Transform cells, Func<string> info)
        {
            var shown = new List<string>();
            foreach (Transform cell in cells)
            {
                Tap(cell, "");
                shown.Add(info());
            }
            return shown;
        }

        private static string Price(ShopItem item) => item.transform.Find("bar/price").GetComponent<TMPro.TextMeshProUGUI>().text;

        /// <summary>An offer tapped and its popup's buy button tapped.</summary>
        private static void Buy(ShopUI shop, string slot)
        {
            Tap(shop.transform, "Panel/Items/" + slot);
            Tap(UnityEngine.Object.FindObjectOfType<ShopPopup>().transform, "Panel/Button1");
            Engine.RunFrames(5);
        }

        private static void Tap(Transform root, string path)
        {
            Transform target = root.Find(path);
            if (target.GetComponent<Toggle>() is Toggle toggle)
                toggle.isOn = true;
            else
                target.GetComponent<Button>().onClick.Invoke();
            Engine.Step();
        }
    }
}
