using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>A new run of the Game scene with the in-run prefabs of src/Resources, played through the stick, Action and the HUD's buttons.</summary>
    [Collection("Engine")]
    public class InRunTests : System.IDisposable
    {
        public void Dispose() => GameSceneSetup.End();

        [Fact]
        public void ActionFiresTheHerosPistolWhoseBulletLeavesTheGunAndFlies()
        {
            GameSceneSetup.NewRun();
            var hero = GameController.Instance.HeroEntity.GetController();
            // The first room's chest is in reach where the hero appears: he walks off it first.
            CrossPlatformInputManager.SetAxis("Horizontal", 1f);
            Engine.RunFrames(40);
            CrossPlatformInputManager.SetAxis("Horizontal", 0f);
            Engine.RunFrames(2);
            Assert.Equal(HeroState.Normal, GameUI.Instance.State);
            // He fires at the doorway ahead once its door has opened (a closed or opening door stops bullets).
            Assert.True(Engine.RunUntil(() => GameController.Instance.MiniMapShown, 300));

            CrossPlatformInputManager.SetButtonDown("Action");
            Engine.RunFrames(10);
            CrossPlatformInputManager.SetButtonUp("Action");
            BulletCmp bullet = GameObject.Find("Bullets").GetComponentsInChildren<BulletCmp>().First();
            Assert.Equal(16137, bullet.BulletId);
            // The shot spends a round of the pistol's 80 (its AmmoMeterCmp hands the shot on to the gun).
            Assert.Equal(79, ((Item.GunItem)hero.GetComponent<HeroWeaponCmp>().GetWeapon(0)).Ammo);
            Vector3 from = bullet.transform.position;
            Engine.RunFrames(10);
            Assert.True(bullet.transform.position.x - from.x > 1f);
            Assert.True(from.x > hero.transform.position.x);
        }

        /// <summary>
        /// The item abilities poison_bullet, fire and slow_bullet on the pistol's three slots: the hero's bullets poison,
        /// burn and slow a creep they hit, each debuff showing its cloud on the creep.
        /// </summary>
        [Fact]
        public void ElementAbilitiesOnThePistolPoisonBurnAndSlowACreepItsBulletsHit()
        {
            GameSceneSetup.NewRun();
            var hero = GameController.Instance.HeroEntity.GetController();
            hero.Data.FindComponent<Health2>().Current = hero.Data.FindComponent<Health2>().Max = 1000;
            var weapons = hero.GetComponent<HeroWeaponCmp>();
            weapons.AddWeaponAbility("poison_bullet", 0, 0);
            weapons.AddWeaponAbility("fire", 0, 1);
            weapons.AddWeaponAbility("slow_bullet", 0, 2);
            CrossPlatformInputManager.SetAxis("Horizontal", 1f);
            Engine.RunFrames(40);
            CrossPlatformInputManager.SetAxis("Horizontal", 0f);
            var creep = UnitSpawnMgr.Instance.SpawnCreep(1001, hero.transform.position + new Vector3(3f, 0f), MapSystem.Instance2.Maps.CurrentRoomIndex);
            creep.Data.FindComponent<Health2>().Current = creep.Data.FindComponent<Health2>().Max = 100000;
            var modifiers = creep.GetComponent<UnitModifierCmp>();
            var seen = Abilities.AbilityAttribute.None;
            var clouds = new System.Collections.Generic.HashSet<string>();

            CrossPlatformInputManager.SetButtonDown("Action");
            Engine.RunUntil(() =>
            {
                seen |= modifiers.CombinedAttributes;
                clouds.UnionWith(creep.GetComponentsInChildren<BaseEffect>().Select(e => e.name));
                return seen.HasFlag(Abilities.AbilityAttribute.Poison | Abilities.AbilityAttribute.Fire | Abilities.AbilityAttribute.Slow);
            }, 3000);
            CrossPlatformInputManager.SetButtonUp("Action");
            Assert.True(seen.HasFlag(Abilities.AbilityAttribute.Poison | Abilities.AbilityAttribute.Fire | Abilities.AbilityAttribute.Slow));
            Assert.False(seen.HasFlag(Abilities.AbilityAttribute.Ice));
            Assert.Superset(new System.Collections.Generic.HashSet<string> { "PoisonCluster", "FireCluster", "IceCluster" }, clouds);
        }

        [Fact]
        public void ThePauseButtonOpensPauseAndResumeLetsTheRunGoOn()
        {
            GameSceneSetup.NewRun();
            Engine.RunFrames(60);
            Transform ui = GameUI.Instance.transform;
            ui.Find("TopPanel/PauseButton").GetComponent<Button>().onClick.Invoke();
            // The HUD slides off first, then the window opens and time stops.
            Engine.RunFrames(30);
            WindowBase pause = Singleton<WindowManager>.Instance.CurrentWindow;
            Assert.Equal(WindowId.Pause, pause.WindowType);
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal("weapon_11002", pause.transform.Find("Panel/Weapon1/Name").GetComponent<Text>().text);

            pause.transform.Find("Panel/ResumeButton").GetComponent<Button>().onClick.Invoke();
            Engine.RunFrames(2);
            Assert.True(pause == null);
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void TheHerosDeathOnHisLastLifeButOneOpensRespawnWhoseCountdownEndsInGameOver()
        {
            GameSceneSetup.NewRun();
            Engine.RunFrames(60);
            Assert.Equal(2, GameController.Instance.RemainingLife);
            UnitController hero = GameController.Instance.HeroEntity.GetController();
            hero.GetComponent<DeathComponent>().Die();
            // His die clip, then his tomb, then the window.
            Assert.Equal("die", hero.transform.Find("Model").GetComponent<Spine.Unity.SkeletonAnimation>().AnimationState.GetCurrent(0).Animation.Name);
            Assert.True(Engine.RunUntil(() => GameObject.Find("HeroTomb") != null, 120));
            Assert.Null(Singleton<WindowManager>.Instance.CurrentWindow);
            Assert.True(Engine.RunUntil(() => Singleton<WindowManager>.Instance.CurrentWindow is RespawnUI, 120));
            Assert.Equal(0f, Time.timeScale);
            // Five seconds of real time, then the game-over window.
            Assert.True(Engine.RunUntil(() => Singleton<WindowManager>.Instance.CurrentWindow is GameOverUI, 400));
        }

        [Fact]
        public void ARevivePaidInDiamondsAtTheServersPriceBringsTheHeroBackWithHisShockWave()
        {
            GameSceneSetup.NewRun();
            // The title screen's Launcher fetches the server's settings (the revive's price).
            ModuleLocator.Get<LoginManager>().FetchConfig(null);
            Engine.RunFrames(60);
            Unit2 dead = GameController.Instance.HeroEntity;
            dead.GetController().GetComponent<DeathComponent>().Die();
            Assert.True(Engine.RunUntil(() => Singleton<WindowManager>.Instance.CurrentWindow is RespawnUI, 240));
            Transform window = Singleton<WindowManager>.Instance.CurrentWindow.transform;
            Assert.Equal("20", window.Find("Panel/SoulButton/Text").GetComponent<Text>().text);

            window.Find("Panel/SoulButton").GetComponent<Button>().onClick.Invoke();
            Assert.True(Engine.RunUntil(() => GameObject.Find("ShockWave") != null, 60));
            Assert.NotSame(dead, GameController.Instance.HeroEntity);
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal((80, 80), (ModuleLocator.Get<PlayerData>().Diamond, GuestAccount.Account.Diamond));
        }
    }
}
