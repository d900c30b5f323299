using System.Collections.Generic;
using System.Linq;
using Rebellion.DropItem;
using Rebellion.Item;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>
    /// The rules a boss fight rests on: the groups of a phase run once each, one after another; a
    /// health threshold turns the phase; the boss dies only in its last phase and raises its death
    /// once.
    /// </summary>
    [Collection("Engine")]
    public class BossTests
    {
        private static DamageInfo Hit(float damage) => new DamageInfo(damage, 0f, false, DamageKind.Normal, true);

        private static string Animation(BossController boss) =>
            boss.Organ(0).GetComponentInChildren<AnimationController>().GetCurrentTrack(0).Animation.Name;

        [Fact]
        public void ARunPlaysEachGroupOfThePhaseOnceOneAfterAnother()
        {
            Room room = BossScene.NewRun();
            // The hero stands well away from the boss, out of its bullets' reach (a hero that dies pauses the game).
            GameController.Instance.HeroEntity.GetController().GetComponent<Rigidbody2D>().position = room.WorldBounds.center + new Vector2(-30f, 0f);
            BeeBossController boss = BossScene.SpawnBee(room.WorldBounds.center);
            // Phase 0 holds the groups {0} (the volley) and {2} (the roll); the turn settles after
            // the body's four shielded seconds. The boss is not awake, so only this run plays.
            boss.TurnAbilities(0, false);
            Engine.RunFrames(250);
            // An id past the body's 13 abilities matches no organ: nothing plays and the call is done.
            bool skipped = false;
            boss.UseAbility(13).Then(() => skipped = true);
            Assert.True(skipped);
            Assert.Equal("idle", Animation(boss));

            var started = new List<int>();
            var startTimes = new List<float>();
            bool volleying = false, rolling = false, done = false;
            boss.Run().Then(() => done = true);
            for (int frame = 0; frame < 1200 && !done; frame++)
            {
                bool volley = boss.GetComponentsInChildren<BulletCmp>().Any(b => b.Controller.Data.Rank == 16075);
                bool roll = Animation(boss) == "attack6";
                if (volley && !volleying || roll && !rolling)
                {
                    started.Add(volley && !volleying ? 0 : 2);
                    startTimes.Add(Time.time);
                }
                volleying = volley;
                rolling = roll;
                Engine.Step();
            }

            Assert.True(done);
            Assert.Equal(new[] { 0, 2 }, started.OrderBy(id => id));
            // The second group waits for the first to end: the volley lasts 3.5 s, the roll its 1 s animation.
            Assert.True(startTimes[1] - startTimes[0] >= (started[0] == 0 ? 3.5f : 1f));
        }

        [Fact]
        public void HealthBelowAThresholdTurnsThePhaseOneStepWhileTheBossCannotDie()
        {
            Room room = BossScene.NewRun();
            Unit2 hero = GameController.Instance.HeroEntity;
            BeeBossController boss = BossScene.SpawnBee(room.WorldBounds.center);
            BossScene.Meet(boss);
            var hurt = boss.Organ(0).GetComponent<BossHurtCmp>();

            // Down to 200 of 600 crosses two thresholds: the phase turns once and health goes back
            // to the first threshold (5/6 of 600).
            hurt.TakeDamage(hero, Hit(400f));
            Assert.Equal(1, boss.Phase);
            Assert.Equal(499, boss.Stats.Current);
            // The body is shielded while the phase turns.
            Assert.False(hurt.TakeDamage(hero, Hit(100f)));
            Assert.Equal(499, boss.Stats.Current);

            // Once the shield is down the boss runs phase 1's groups, which hold the charge
            // ("attack1") that phase 0 never plays.
            Assert.True(Engine.RunUntil(() => Animation(boss) == "attack1", 1200));
            // A lethal hit before the last phase leaves the boss alive and turns the next phase.
            hurt.TakeDamage(hero, Hit(1000f));
            Assert.False(boss.Dead);
            Assert.Equal(2, boss.Phase);
            Assert.Equal(399, boss.Stats.Current);
        }

        [Fact]
        public void TheBossDiesInItsLastPhaseRaisesItsDeathOnceAndDropsItsLoot()
        {
            Room room = BossScene.NewRun();
            Unit2 hero = GameController.Instance.HeroEntity;
            BeeBossController boss = BossScene.SpawnBee(room.WorldBounds.center);
            BossScene.Meet(boss);
            var died = new List<BossController>();
            boss.Died += died.Add;
            var defeated = new List<BossController>();
            UnitSpawnMgr.Instance.BossDefeated += defeated.Add;
            var hurt = boss.Organ(0).GetComponent<BossHurtCmp>();
            for (int phase = 1; phase <= 3; phase++)
            {
                hurt.TakeDamage(hero, Hit(1000f));
                Assert.Equal(phase, boss.Phase);
                Engine.RunFrames(250);
            }
            // A ring of the boss's bullets in flight.
            boss.Organ(0).GetComponent<Danmaku.DanmakuCmp>().Play(0);
            Assert.True(BossScene.LiveBullets() > 0);

            hurt.TakeDamage(hero, Hit(1000f));
            hurt.TakeDamage(hero, Hit(1000f));
            Engine.RunFrames(1);

            Assert.True(boss.Dead);
            Assert.Equal(new BossController[] { boss }, died);
            Assert.Equal(new BossController[] { boss }, defeated);
            // A portal to the next chapter opens where the boss fell.
            Protal3 portal = MapSystem.Instance2.MapParent.GetComponentsInChildren<Protal3>().Single(p => p.transform.position == boss.transform.position);
            Assert.Equal(0, BossScene.LiveBullets());
            // Three life flasks, the body's ten ammo pickups, and a weapon or an ornament.
            var drops = MapSystem.Instance2.MapParent.GetComponentsInChildren<DropItemCmp>().Select(d => d.Item.ItemType).ToList();
            Assert.Equal(3, drops.Count(kind => kind == ItemKind.LifeFlask));
            Assert.Equal(10, drops.Count(kind => kind == ItemKind.Ammo));
            Assert.Equal(1, drops.Count(kind => kind == ItemKind.Weapon || kind == ItemKind.Ornament));
            // Its abilities have stopped.
            Engine.RunFrames(600);
            Assert.Equal(0, BossScene.LiveBullets());

            // The hero walks onto the portal and takes it with Action: the next chapter loads.
            BossScene.TakePortal(portal.transform.position);
        }

        [Fact]
        public void ARunTakenThroughThePortalsIsPassedAt3_5AndTheCameraFollowsTheHeroAgainAfterEachBossFalls()
        {
            BossScene.NewRun();
            MapSystem maps = MapSystem.Instance2;
            Transform heroLookAt = CameraController.Instance.FollowTarget;
            var reached = new List<string>();
            for (int stage = 0; stage < 12; stage++)
            {
                reached.Add(maps.ChapterIndex + "-" + maps.RegionIndex);
                Room bossRoom = maps.Maps.RoomConfigs.FirstOrDefault(r => r.Kind == MapCellType.Boss);
                if (bossRoom == null)
                {
                    // A Normal chapter ends in its Destination room's portal, or, where the boss route follows (2-0, the
                    // fox's), in the pass room beside it.
                    Protal exit = maps.Maps.RoomConfigs.Single(r => r.Kind == MapCellType.Destination).Tilemap.GetComponentInChildren<Protal>();
                    if (exit != null)
                    {
                        BossScene.TakePortal(exit.transform.position);
                        continue;
                    }
                    int region = maps.RegionIndex;
                    GameController.Instance.HeroEntity.GetController().GetComponent<Rigidbody2D>().position =
                        maps.Maps.RoomConfigs.Last(r => r.Kind == MapCellType.Hori_Pass || r.Kind == MapCellType.Vert_Pass).WorldBounds.center;
                    Assert.True(Engine.RunUntil(() => maps.RegionIndex != region && GameController.Instance.MiniMapShown, 600));
                    continue;
                }
                BossScene.Fell(bossRoom);
                // The camera pans to the fallen boss, and a second later follows the hero again.
                Engine.RunFrames(150);
                Assert.Same(heroLookAt, CameraController.Instance.FollowTarget);
                // Where the boss fell a portal leads on; the last stage has none.
                Protal3 portal = maps.MapParent.GetComponentInChildren<Protal3>();
                if (portal == null)
                    break;
                BossScene.TakePortal(portal.transform.position);
            }
            Assert.Equal(new[] { "1-0", "2-0", "2-1", "2-2", "2-3", "2-4", "3-0", "3-1", "3-2", "3-3", "3-4", "3-5" }, reached);

            // The run is passed: the game over window shows it passed at 3-5 with the run's hero, and OK opens MissionCompleted.
            Assert.True(Engine.RunUntil(() => Singleton<WindowManager>.Instance.CurrentWindow is GameOverUI, 600));
            var window = (GameOverUI)Singleton<WindowManager>.Instance.CurrentWindow;
            Engine.RunFrames(120);
            Assert.True(window.isGamePass);
            Assert.Equal("3-5", window.ProgressLevel);
            Assert.True(window.transform.Find("Panel/PassTitle").gameObject.activeSelf);
            Assert.Equal(1, window.HeroLevel);
            window.transform.Find("Panel/OkButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Engine.RunFrames(2);
            Assert.IsType<MissionCompleted>(Singleton<WindowManager>.Instance.CurrentWindow);
        }
    }
}
