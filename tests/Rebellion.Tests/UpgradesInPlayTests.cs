using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;
using Xunit;
using static Rebellion.Tests.BasementTests;

namespace Rebellion.Tests
{
    [Collection("Engine")]
    public class UpgradesInPlayTests
    {
        /// <summary>The hero's speed and the pet's life and attack, one level each bought with souls in the basement's
        /// windows (upgrade.json's first rows: +1%, +10%, +10%), act in the run the portal starts: the hero's speed of 5 is
        /// 5.05, the pet that follows has 11 health instead of 10, and its swing hits a creep for 1.1 instead of 1.</summary>
        [Fact]
        public void LevelsBoughtInTheBasementActInTheNextRun()
        {
            try
            {
                UnitController hero = HeroWithPet(out _);
                PlayerProfile.Instance.Currency = 300;
                foreach (string prop in new[] { "HeroSpeedUpgrade", "PetLifeUpgrade", "PetAttackUpgrade" })
                {
                    BasementController.Instance.transform.Find("Interactable/" + prop).GetComponent<BasementProp>().OnPickUp(hero);
                    Engine.RunFrames(30);
                    Tap(Singleton<WindowManager>.Instance.CurrentWindow.transform, "UpgradeButton");
                    Tap(Singleton<WindowManager>.Instance.CurrentWindow.transform, "CloseButton");
                    Engine.RunFrames(30);
                }
                Assert.Equal(0, PlayerProfile.Instance.Currency);

                BasementController.Instance.transform.Find("protal").GetComponent<Protal>().OnPickUp(hero);
                Assert.True(Engine.RunUntil(() => MapSystem.Instance2.ChapterIndex == 1 && MapSystem.Instance2.Maps.RoomCount > 1, 600));
                hero = GameController.Instance.HeroEntity.GetController();
                UnitController pet = hero.GetComponent<HeroCmp>().HeroUnit.GetController();

                // The stick walks the hero at 7.05 (7 at level 0).
                CrossPlatformInputManager.SetAxis("Horizontal", 1f);
                Engine.RunFrames(5);
                Assert.Equal(7.05f, hero.GetComponent<Rigidbody2D>().velocity.x, 3);
                CrossPlatformInputManager.SetAxis("Horizontal", 0f);
                Engine.RunFrames(5);

                // The pet that follows has 11 health, and its swing hits a creep for 1.1.
                Health2 health = pet.Data.FindComponent<Health2>();
                Assert.Equal((11, 11), (health.Max, health.Current));
                UnitController creep = UnitSpawnMgr.Instance.SpawnCreep(1001, pet.transform.position + new Vector3(1.5f, 0f), MapSystem.Instance2.Maps.CurrentRoomIndex, UnitKind.Creep, false);
                float dealt = 0;
                creep.GetComponent<HurtHealthCmp>().AfterDamage += (attacker, info) => dealt = attacker == pet.Data ? info.Total : dealt;
                Assert.True(Engine.RunUntil(() => dealt > 0, 600));
                Assert.Equal(1.1f, dealt, 3);
            }
            finally
            {
                CrossPlatformInputManager.SetAxis("Horizontal", 0f);
                GameSceneSetup.End();
            }
        }
    }
}
