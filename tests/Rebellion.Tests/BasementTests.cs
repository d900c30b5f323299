using System;
using System.Linq;
using System.Reflection;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>
    /// The basement (src/Resources/Prefab/Basement.prefab), where a player with task 1 done and no run in progress
    /// picks the hero and pet for the next run and reaches the meta windows through its figures and props.
    /// </summary>
    [Collection("Engine")]
    public class BasementTests
    {
        [Fact]
        public void AHeroPickedInTheBasementIsTheOneThePortalTakesIntoTheNewRun()
        {
            try
            {
                PlayerData player = EnterBasement();

                // No hero is out yet: the player taps hero 10001's figure and the selection window opens.
                Assert.Null(GameController.Instance.HeroEntity);
                Assert.Equal(0, player.ExtraCounter);
                SelectHero figure = TapFigure(10001);
                var window = (SelectHeroWindow)Singleton<WindowManager>.Instance.CurrentWindow;
                Assert.Equal("hero_1", window.HeroName);
                Tap(window.transform, "Panel/RightPanel/SelectButton");

                // The hero stands at the free point nearest its figure, which hides; SpawnHero keeps its id for the next run.
                Unit2 hero = GameController.Instance.HeroEntity;
                Assert.Equal(10001, hero.Rank);
                Assert.Equal(10001, player.ExtraCounter);
                Assert.True(Vector3.Distance(figure.transform.position, hero.GetController().transform.position) < 0.5f);
                Assert.False(figure.gameObject.activeSelf);

                // The hero picks up the portal: the run starts at the server, the hero walks in and chapter 1-0 loads.
                Engine.RunFrames(5);
                BasementController.Instance.transform.Find("protal").GetComponent<Protal>().OnPickUp(hero.GetController());
                Assert.True(Engine.RunUntil(() => MapSystem.Instance2.ChapterIndex == 1 && MapSystem.Instance2.Maps.RoomCount > 1, 600));
                Assert.True(BasementController.Instance == null);
                Assert.Same(hero, GameController.Instance.HeroEntity);
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        /// <summary>The hero window's Upgrade: gold and parts paid at the server, the level bar's effect played, and the next
        /// upgrade taken too (the upgrade in progress ends); too little gold is refused with a popup.</summary>
        [Fact]
        public void TheHeroWindowsUpgradeIsPaidAndTooLittleGoldIsRefused()
        {
            try
            {
                PlayerData player = EnterBasement(account =>
                {
                    account.Gold = 350;
                    account.HeroParts[10001] = 15;
                });
                TapFigure(10001);
                Transform window = Singleton<WindowManager>.Instance.CurrentWindow.transform;

                // Level 2 costs 100 gold and 5 parts, level 3 200 gold and 10 parts (the server's settings).
                Tap(window, "Panel/LeftPanel/UpgradeButton");
                Assert.True(Engine.RunUntil(() => player.FindHeroById(10001).Level == 2, 30));
                Assert.True(window.Find("Panel/RightPanel/lvbar/Image/spine").gameObject.activeSelf);
                Tap(window, "Panel/LeftPanel/UpgradeButton");
                Assert.True(Engine.RunUntil(() => player.FindHeroById(10001).Level == 3, 30));
                Assert.Equal(50, player.Gold);
                Assert.Equal(8, window.GetComponent<SelectHeroWindow>().Health);

                Tap(window, "Panel/LeftPanel/UpgradeButton");
                Engine.RunFrames(10);
                Assert.Equal(3, player.FindHeroById(10001).Level);
                Assert.Equal(LocalizationManager.Translate("tips_insufficient_gold"), UnityEngine.Object.FindObjectOfType<Popup>().transform.Find("Panel/Message").GetComponent<Text>().text);
                Assert.Equal(50, GuestAccount.Account.Gold);
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        /// <summary>The locked hero 10007's figure opens its window with the try price (SelectHeroWindow.HEROTRY_GEM_DEF) and,
        /// honor 6 claimed, the Unlock button: refused with 50 diamonds, taken for 60 once honor 5 brings 20 more.</summary>
        [Fact]
        public void ALockedHerosWindowOffersItsUnlockForDiamonds()
        {
            try
            {
                PlayerData player = EnterBasement(account =>
                {
                    account.Diamond = 50;
                    account.Medal = 20;
                    account.Honors.AddRange(new[] { 1, 2, 3, 4, 6 });
                });
                // Honor 6 claimed, hero 10007's figure shows its model; hero 10003's (honor 12 not claimed) its locked look.
                Transform figures = BasementController.Instance.transform.Find("Hero");
                Assert.True(figures.Find("Hero2/Model").gameObject.activeSelf);
                Assert.True(figures.Find("Hero3/Model2").gameObject.activeSelf && !figures.Find("Hero3/Model").gameObject.activeSelf);
                TapFigure(10007);
                Transform window = Singleton<WindowManager>.Instance.CurrentWindow.transform;
                Assert.Equal("hero_2", window.GetComponent<SelectHeroWindow>().HeroName);
                Assert.Equal("需要60钻石开启", window.Find("Panel/RightPanel/TryButton/condition").GetComponent<TMPro.TextMeshProUGUI>().text);
                Assert.False(window.Find("Panel/RightPanel/SelectButton").gameObject.activeSelf);

                Tap(window, "Panel/LeftPanel/UnlockButton");
                Engine.RunFrames(5);
                Assert.Equal(LocalizationManager.Translate("tips_unlock_insufficient_soul"), UnityEngine.Object.FindObjectOfType<Popup>().transform.Find("Panel/Message").GetComponent<Text>().text);
                Assert.Equal(0, player.FindHeroById(10007).Level);

                player.ReceiveHonorReward(ConfigManager.Instance.GetRongYaoConfig(5), items => { });
                Assert.True(Engine.RunUntil(() => player.Diamond == 70, 10));
                Tap(window, "Panel/LeftPanel/UnlockButton");
                Assert.True(Engine.RunUntil(() => player.FindHeroById(10007).Level == 1, 30));
                Assert.Equal(10, GuestAccount.Account.Diamond);
                Assert.True(window.Find("Panel/RightPanel/SelectButton").gameObject.activeSelf);

                // Picked, the hero unlocked now has its speed bought with souls at the speed prop.
                Tap(window, "Panel/RightPanel/SelectButton");
                Engine.RunFrames(30);
                PlayerProfile.Instance.Currency = 100;
                BasementController.Instance.transform.Find("Interactable/HeroSpeedUpgrade").GetComponent<BasementProp>().OnPickUp(GameController.Instance.HeroEntity.GetController());
                Tap(Singleton<WindowManager>.Instance.CurrentWindow.transform, "UpgradeButton");
                Assert.Equal((1, 0), (PlayerProfile.Instance.StageIndexValue, PlayerProfile.Instance.Currency));
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        /// <summary>The pet prop opens the pet window once honor 8 is claimed: a cell per pet of pets.json; the owned pet
        /// picked goes to the server and follows the hero; a locked one cannot be picked, and is unlocked for its price.</summary>
        [Fact]
        public void APetIsPickedThroughThePetWindowAndALockedOneIsRefusedUntilBought()
        {
            try
            {
                PlayerData player = EnterBasement(account =>
                {
                    account.Honors.AddRange(new[] { 1, 2, 3, 4, 5, 6, 7, 8 });
                });
                TapFigure(10001);
                Tap(Singleton<WindowManager>.Instance.CurrentWindow.transform, "Panel/RightPanel/SelectButton");
                Engine.RunFrames(30);
                UnitController hero = GameController.Instance.HeroEntity.GetController();

                // The hero at the prop presses Action.
                BasementController.Instance.transform.Find("Interactable/SelectPet").GetComponent<BasementProp>().OnPickUp(hero);
                Engine.RunFrames(5);
                var window = Assert.IsType<SelectPetWindow>(Singleton<WindowManager>.Instance.CurrentWindow);
                Transform list = window.transform.Find("Panel/PetList");
                Assert.Equal(3, list.childCount);   // the templates and a cell for each of pets.json's two pets

                list.GetChild(1).GetComponent<Toggle>().isOn = true;
                Tap(window.transform, "Panel/PetInfo/SelectButton");
                Assert.True(Engine.RunUntil(() => player.FindSelectedPet()?.HeroId == 3001, 30));
                Assert.Equal(3001, GuestAccount.Account.SelectedPet);
                Assert.Equal(3001, hero.GetComponent<HeroCmp>().HeroUnit.Rank);
                Assert.True(window.transform.Find("Panel/PetInfo/UsedButton").gameObject.activeSelf);

                Transform locked = list.GetChild(2);
                locked.GetComponent<Toggle>().isOn = true;
                // The locked pet's panel offers no Select; its cell offers the unlock, at its price in pets.json (200 gold).
                Assert.False(window.transform.Find("Panel/PetInfo/SelectButton").gameObject.activeSelf);
                Assert.True(locked.Find("Locked").gameObject.activeSelf);
                Assert.Equal(3001, player.FindSelectedPet().HeroId);
                Tap(locked, "Locked/UnlockButton");
                Assert.True(Engine.RunUntil(() => player.FindPetById(3002).Level == 1, 30));
                Assert.Equal((800, 800), (player.Gold, GuestAccount.Account.Gold));
                Assert.False(locked.Find("Locked").gameObject.activeSelf);

                // Picked, the pet unlocked later has its life bought with souls at the life prop.
                Tap(window.transform, "Panel/PetInfo/SelectButton");
                Assert.True(Engine.RunUntil(() => player.FindSelectedPet().HeroId == 3002 && window.Closable, 30));
                Tap(window.transform, "Panel/CloseButton");
                PlayerProfile.Instance.Currency = 100;
                BasementController.Instance.transform.Find("Interactable/PetLifeUpgrade").GetComponent<BasementProp>().OnPickUp(hero);
                Tap(Singleton<WindowManager>.Instance.CurrentWindow.transform, "UpgradeButton");
                Assert.Equal((1, 0), (PlayerProfile.Instance.GetPet(3002).LifeLevel, PlayerProfile.Instance.Currency));
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        /// <summary>With pet 3002 following the hero, the pet prop opens the pet window on it, shown in use.</summary>
        [Fact]
        public void ThePetWindowOpensOnThePetThatFollowsTheHero()
        {
            try
            {
                UnitController hero = HeroWithPet(out _, 3002);
                BasementController.Instance.transform.Find("Interactable/SelectPet").GetComponent<BasementProp>().OnPickUp(hero);
                Engine.RunFrames(5);
                Transform info = Assert.IsType<SelectPetWindow>(Singleton<WindowManager>.Instance.CurrentWindow).transform.Find("Panel/PetInfo");
                Assert.Equal("pet_3002", info.GetComponent<PetInfoController>().PetName);
                Assert.True(info.Find("UsedButton").gameObject.activeSelf);
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        /// <summary>The pet's life and attack props and the hero's speed prop: each level is bought with souls at upgrade.json's
        /// price and saved with the pet or the profile (the hero's save data granted at the first start), which the next start
        /// reads; too few souls are refused with a popup.</summary>
        [Theory]
        [InlineData("PetLifeUpgrade")]
        [InlineData("PetAttackUpgrade")]
        [InlineData("HeroSpeedUpgrade")]
        public void APetsLifeAndAttackAndTheHerosSpeedAreBoughtWithSouls(string prop)
        {
            try
            {
                UnitController hero = HeroWithPet(out _);
                PlayerProfile.Instance.Currency = 350;
                BasementController.Instance.transform.Find("Interactable/" + prop).GetComponent<BasementProp>().OnPickUp(hero);
                Engine.RunFrames(5);
                // Levels 1 and 2 cost 100 and 200 souls; level 3's 400 is refused.
                for (int tap = 0; tap < 3; tap++)
                    Tap(Singleton<WindowManager>.Instance.CurrentWindow.transform, "UpgradeButton");
                Engine.RunFrames(5);
                Assert.Equal(LocalizationManager.Translate("tips_insufficient_soul"), UnityEngine.Object.FindObjectOfType<Popup>().transform.Find("Panel/Message").GetComponent<Text>().text);

                typeof(PlayerProfile).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                PetSaveData pet = PlayerProfile.Instance.GetPet(3001);
                int level = prop == "HeroSpeedUpgrade" ? PlayerProfile.Instance.StageIndexValue : prop == "PetLifeUpgrade" ? pet.LifeLevel : pet.AttackLevel;
                Assert.Equal((2, 50), (level, PlayerProfile.Instance.Currency));
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        /// <summary>A pet (3001 unless given) owned and in use, hero 10001 picked in the basement: the hero and the pet that follows it.</summary>
        internal static UnitController HeroWithPet(out UnitController pet, int petId = 3001)
        {
            EnterBasement(account =>
            {
                account.Honors.AddRange(new[] { 1, 2, 3, 4, 5, 6, 7, 8 });
                account.Pets[petId] = 1;
                account.SelectedPet = petId;
                // Bought (PlayerData.UpgradePet to level 1), a pet gets the profile's row for its life and attack levels.
                if (PlayerProfile.Instance.GetPet(petId) == null) PlayerProfile.Instance.AddPet(petId);
            });
            TapFigure(10001);
            Tap(Singleton<WindowManager>.Instance.CurrentWindow.transform, "Panel/RightPanel/SelectButton");
            Engine.RunFrames(30);
            UnitController hero = GameController.Instance.HeroEntity.GetController();
            pet = hero.GetComponent<HeroCmp>().HeroUnit.GetController();
            return hero;
        }

        /// <summary>The pet in use follows the hero (ai/pet_follow) and, killed, comes back after its RespawnTime with
        /// its AI on again.</summary>
        [Fact]
        public void ThePetFollowsTheHeroAndComesBackAfterItsDeath()
        {
            try
            {
                UnitController hero = HeroWithPet(out UnitController pet);

                hero.GetComponent<Rigidbody2D>().position += new Vector2(6f, 0f);
                Assert.True(Engine.RunUntil(() => Vector2.Distance(pet.transform.position, hero.transform.position) < 1f, 300));

                UnitController creep = UnitSpawnMgr.Instance.SpawnCreep(1001, pet.transform.position + new Vector3(1.5f, 0f), MapSystem.Instance2.Maps.CurrentRoomIndex, UnitKind.Creep, false);
                pet.GetComponent<HurtHealthCmp>().TakeDamage(creep.Data, new DamageInfo(1000f, 0f, false, DamageKind.Normal));
                Engine.RunFrames(5);
                Assert.False(pet.GetComponent<AiBrain>().enabled);
                Assert.True(Engine.RunUntil(() => pet.GetComponent<AiBrain>().enabled, 60 * 12));
                Assert.Equal(10, pet.Data.FindComponent<Health2>().Current);
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        /// <summary>The pet's sword follows its skeleton's weapon bone, so it mirrors with the pet's facing: a creep on
        /// either side is hit (on the left it never was while the sword stayed on the right).</summary>
        [Fact]
        public void ThePetsSwingHitsACreepOnEitherSide()
        {
            try
            {
                UnitController hero = HeroWithPet(out UnitController pet);
                Health2 heroHealth = hero.Data.FindComponent<Health2>();
                foreach (float side in new[] { -1.5f, 1.5f })
                {
                    UnitController creep = UnitSpawnMgr.Instance.SpawnCreep(1001, pet.transform.position + new Vector3(side, 0f), MapSystem.Instance2.Maps.CurrentRoomIndex, UnitKind.Creep, false);
                    creep.GetComponent<AiBrain>().enabled = false;
                    Health2 health = creep.Data.FindComponent<Health2>();
                    Assert.True(Engine.RunUntil(() => { heroHealth.Current = heroHealth.Max; return health.Current < health.Max; }, 600), "side " + side);
                    creep.GetComponent<HurtHealthCmp>().TakeDamage(hero.Data, new DamageInfo(1000f, 0f, false, DamageKind.Normal));
                    Engine.RunFrames(60);
                }
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        /// <summary>The mode prop switches between the two modes; with honor 50 claimed the portal asks for the mode, and
        /// the run starts in the one chosen.</summary>
        [Fact]
        public void TheModePropSwitchesTheModeAndThePortalAsksForIt()
        {
            try
            {
                EnterBasement(account => account.Honors.AddRange(System.Linq.Enumerable.Range(1, 50)));
                TapFigure(10001);
                Tap(Singleton<WindowManager>.Instance.CurrentWindow.transform, "Panel/RightPanel/SelectButton");
                Engine.RunFrames(30);
                UnitController hero = GameController.Instance.HeroEntity.GetController();
                BasementProp modeProp = BasementController.Instance.transform.Find("Interactable/SwitchGameMode").GetComponent<BasementProp>();

                modeProp.OnPickUp(hero);
                Assert.Equal(GameMode.Hard, GameController.Instance.GameMode);
                modeProp.OnPickUp(hero);
                Assert.Equal(GameMode.Normal, GameController.Instance.GameMode);

                BasementController.Instance.transform.Find("protal").GetComponent<Protal>().OnPickUp(hero);
                Transform window = Assert.IsType<ChooseGameModeUI>(Singleton<WindowManager>.Instance.CurrentWindow).transform;
                Engine.Step();
                Assert.True(window.Find("Buttons/HardButton").GetComponent<Button>().interactable);
                Tap(window, "Buttons/HardButton");
                Assert.True(Engine.RunUntil(() => MapSystem.Instance2.ChapterIndex == 1 && MapSystem.Instance2.Maps.RoomCount > 1, 600));
                Assert.Equal(GameMode.Hard, GameController.Instance.GameMode);
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        /// <summary>A Hard run from the portal: the HUD shows the gold picked up; lost with no gold box coins, it shows its
        /// whole reward, and the basement after it the mode (the Hard run kept), the medal won flying to the HUD's honor
        /// count and the diamonds.</summary>
        [Fact]
        public void ALostHardRunShowsItsWholeRewardAndTheBasementAfterItTheModeAndTheMedalWon()
        {
            try
            {
                PlayerData player = EnterBasement(account => account.Medal = 5);
                TapFigure(10001);
                Tap(Singleton<WindowManager>.Instance.CurrentWindow.transform, "Panel/RightPanel/SelectButton");
                Engine.RunFrames(30);
                UnitController hero = GameController.Instance.HeroEntity.GetController();
                BasementController.Instance.transform.Find("Interactable/SwitchGameMode").GetComponent<BasementProp>().OnPickUp(hero);
                BasementController.Instance.transform.Find("protal").GetComponent<Protal>().OnPickUp(hero);
                Assert.True(Engine.RunUntil(() => MapSystem.Instance2.ChapterIndex == 1 && MapSystem.Instance2.Maps.RoomCount > 1, 600));

                var creep = UnitSpawnMgr.Instance.SpawnCreep(1001, hero.transform.position + new Vector3(2f, 0f), MapSystem.Instance2.Maps.CurrentRoomIndex);
                creep.Data.AddComponent(new GoldStat(17));
                creep.UpdateProperty(StatType.Gold);
                creep.GetComponent<HurtHealthCmp>().TakeDamage(hero.Data, new DamageInfo(1000f, 0f, false, DamageKind.Normal));
                Text gold = GameUI.Instance.transform.Find("TopPanel/Gold/Text").GetComponent<Text>();
                Assert.True(Engine.RunUntil(() => gold.text == "17", 120));

                GameController.Instance.RemainingLife = 1;
                hero.GetComponent<DeathComponent>().Die();
                Assert.True(Engine.RunUntil(() => Singleton<WindowManager>.Instance.CurrentWindow is GameOverUI, 300));
                Transform list = Singleton<WindowManager>.Instance.CurrentWindow.transform.Find("Panel/RewardText/list");
                // Stage 1-0: 10 normal box coins, no gold box coins (the hidden counts read 0).
                Assert.True(Engine.RunUntil(() => list.Find("Item2/Value/Text").GetComponent<Text>().text == "10", 120));
                Assert.Equal("0", list.Find("Item0/Count/Text").GetComponent<Text>().text);
                Assert.Equal(1, player.FindHeroById(10001).Quality);
                // Continue shows the run's weapons by name (the pistol in hand).
                Tap(Singleton<WindowManager>.Instance.CurrentWindow.transform, "Panel/ContinueButton");
                Engine.RunFrames(2);
                Assert.Equal("weapon_11002", Singleton<WindowManager>.Instance.CurrentWindow.transform.Find("PanelInfo/Weapon1/Name").GetComponent<Text>().text);

                Tap(Singleton<WindowManager>.Instance.CurrentWindow.transform, "PanelInfo/OkButton");
                Assert.True(Engine.RunUntil(() => BasementController.Instance != null, 120));
                Assert.Equal(LocalizationManager.Translate("Normal") + LocalizationManager.Translate("mode"), BasementController.Instance.ModeText);
                var honor = GameUI.Instance.transform.Find("TopPanel/Rongyao/count").GetComponent<TMPro.TextMeshProUGUI>();
                Assert.True(Engine.RunUntil(() => honor.text == "6", 300));
                Assert.Equal("100", GameUI.Instance.transform.Find("TopPanel/Soul/Text").GetComponent<Text>().text);
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        /// <summary>Runs the start to a signed-in guest (the account prepared at the server), records task 1 and loads the
        /// Game scene: a returning player with no run in progress enters the basement.</summary>
        internal static PlayerData EnterBasement(Action<GameServer.Account> prepare = null)
        {
            PlayerData player = GameSceneSetup.SignedIn();
            // The title screen's Launcher fetches the server's settings (the upgrade prices).
            bool fetched = false;
            ModuleLocator.Get<LoginManager>().FetchConfig(() => fetched = true);
            Engine.RunUntil(() => fetched, 10);
            if (prepare != null)
            {
                prepare(GuestAccount.Account);
                bool? again = null;
                ModuleLocator.Get<LoginManager>().LoginAsGuest(ok => again = ok);
                Engine.RunUntil(() => again.HasValue && player.IsAllDataLoaded(), 60);
            }
            player.UpdateTaskProgress(1, 1);
            Engine.RunUntil(() => player.HasFirstAchievementProgress(), 30);
            SceneManager.LoadScene("Game");
            Engine.RunUntil(() => BasementController.Instance != null && MapSystem.Instance2.Maps.RoomConfigs?.Count == 1, 60);
            Engine.RunFrames(5);
            return player;
        }

        /// <summary>A tap on a hero's figure, where the camera shows it.</summary>
        internal static SelectHero TapFigure(int heroId)
        {
            Transform figure = BasementController.Instance.GetComponentsInChildren<SelectHero>(true).First(f => f.HeroId == heroId).transform;
            figure.GetComponent<TouchColliderDetector>().OnPointerClick(new PointerEventData { position = Camera.main.WorldToScreenPoint(figure.position) });
            Engine.Step();
            return figure.GetComponent<SelectHero>();
        }

        internal static void Tap(Transform root, string path)
        {
            root.Find(path).GetComponent<Button>().onClick.Invoke();
            Engine.Step();
        }
    }
}
