using System.Linq;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>
    /// The data folder's tables, read by the game's own code on the jobs that rest on them.
    /// </summary>
    [Collection("Engine")]
    public class DataTests : System.IDisposable
    {
        public void Dispose() => GameSceneSetup.End();

        [Fact]
        public void Chapter2LoadsOnItsTablesWithAnNpcRoom()
        {
            GameSceneSetup.NewRun();
            // The portal where chapter 1-0's boss falls (Protal3) takes the hero on, entering from the bottom.
            GameController.Instance.GotoNextChapter(Direction2.Bottom, MapSystem.Instance2.Maps.CurrentRoomIndex);
            Assert.True(Engine.RunUntil(() => MapSystem.Instance2.ChapterIndex == 2 && MapSystem.Instance2.Maps.RoomCount > 0, 300));
            // OnChapterReady: DecideAllCreeps plans the chapter's drops on chapter 2-0's rows (the life flask table's
            // among them), then the hero enters the pass room it came in by.
            Assert.True(Engine.RunUntil(() => MapSystem.Instance2.Maps.CurrentRoomIndex != -1, 120));
            // route.json's chapter 2 row: its middle room becomes one of the row's room kinds.
            Assert.Contains(MapSystem.Instance2.Maps.GetRoom(1).Kind, MapSystem.Instance2.CurrentUnit.TypeChances.Select(t => t.MapType));
        }

        [Fact]
        public void TheHerosAbilityButtonSpeedsHimUpForItsDuration()
        {
            GameSceneSetup.NewRun();
            Unit2 hero = GameController.Instance.HeroEntity;
            float speed = hero.FindComponent<Speed2>().Value;

            // The HUD's ability button: hero_1_ability's modifier adds 2 to the speed for 3 s.
            GameUI.Instance.OnAbilityClicked();
            Assert.True(Engine.RunUntil(() => hero.FindComponent<Speed2>().Value == speed + 2, 60));
            Assert.True(Engine.RunUntil(() => hero.FindComponent<Speed2>().Value == speed, 240));
        }

        [Fact]
        public void AnItemsAbilityActsOnTheHeroWhileTheItemIsHeld()
        {
            GameSceneSetup.NewRun();
            UnitController hero = GameController.Instance.HeroEntity.GetController();
            var weapons = hero.GetComponent<HeroWeaponCmp>();
            var health = hero.Data.FindComponent<Health2>();
            var attackSpeed = hero.Data.FindComponent<AttackSpeedStat>();
            int max = health.Max;
            float speed = attackSpeed.Value;

            // Ring 5's ornament_ring_ability (Item/ornament_abilities) adds 2 to the max health while the ring is worn.
            weapons.PickUpOrnament(ConfigManager.Instance.GetOrnamentData(5), 1, ItemQuality.white);
            Assert.Equal(max + 2, health.Max);
            weapons.DestoryOrnament(0);
            Assert.Equal(max, health.Max);

            // extra_shot of Item/rand_abilities adds 15% attack speed while the weapon holds it.
            weapons.AddWeaponAbility("extra_shot", 0, 0);
            Assert.Equal(speed * 1.15f, attackSpeed.Value, 3);
            weapons.RemoveWeapon(0);
            Assert.Equal(speed, attackSpeed.Value, 3);
        }

        [Fact]
        public void TheDaysChallengeElementsActWhenTheChallengeStartsAndRepelledOnesNeverMeet()
        {
            GameSceneSetup.NewRun();
            var challenge = GameController.Instance.DailyChallenge;
            // daily_repels.json pairs elements 1 and 2 (armour doubled, armour halved): a roll never holds both.
            for (int seed = 0; seed < 20; seed++)
            {
                challenge.RollChallenges(new System.Random(seed));
                var ids = challenge.GetChallengeIds();
                Assert.InRange(ids.Count, 2, 3);
                Assert.False(ids.Contains(1) && ids.Contains(2));
            }

            // Element 3 (ExtraLife, on OnCreateDailyChallenge) gives a life when the challenge run starts.
            challenge.SetChallengesByIds(new[] { 3 });
            challenge.ActivateChallenges();
            int lives = GameController.Instance.RemainingLife;
            GameController.Instance.LoadDailyChallenge(1, 0, Direction2.Bottom, -1, true);
            Assert.True(Engine.RunUntil(() => GameController.Instance.RemainingLife == lives + 1, 60));
        }

    }
}
