using System.Linq;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>The boss job: the boss of a chapter's boss room, met there, runs its abilities in its order against the hero.</summary>
    [Collection("Engine")]
    public class BossJobTests
    {
        [Fact]
        public void TheBeeBossWakesAndRunsItsAbilitiesAtTheHero()
        {
            Room room = BossScene.BossRoom();
            Unit2 hero = GameController.Instance.HeroEntity;
            var boss = Assert.IsType<BeeBossController>(room.Boss);
            Engine.RunFrames(10);

            // Asleep in its room the boss cannot be hurt; met, it wakes, shows its health bar and can.
            var body = boss.Organ(0);
            Assert.True(body.Unit.Controller.Data.HasStatus(UnitState2.DamageImmue));
            // The hero walks in through the door (placed inside the room, as its walk leaves it).
            hero.GetController().transform.position = room.WorldBounds.center + new Vector2(-5.5f, 0f);
            Assert.True(Engine.RunUntil(() => boss.IsAwake, 400));
            Engine.RunFrames(1);
            Assert.Equal(room, MapSystem.Instance2.Maps.CurrentRoom);
            Assert.Equal("600/600", BossMessageUI.Instance.HealthTexts[0].text);
            Assert.False(body.Unit.Controller.Data.HasStatus(UnitState2.DamageImmue));

            // Phase 0 runs the roll ("attack6", a ring of bullets) and the volley (side bullets, then
            // hops that each fire a fan at the hero), one group after the other.
            var animation = body.GetComponentInChildren<AnimationController>();
            // The first fan flies at the hero: the headings of its bullets, taken in the frame they appear (bullets move
            // at each fixed step), spread round the boss's direction to the hero.
            Vector2 heroCenter = hero.GetSceneComponent<ModelCmp>().Center;
            var bodyModel = body.GetComponentInChildren<ModelCmp>();
            var headings = new System.Collections.Generic.Dictionary<BulletCmp, float>();
            System.Action watch = () =>
            {
                if (headings.Count == 0)
                    foreach (BulletCmp bullet in Aimed())
                        headings[bullet] = Vector2.Angle(bullet.MoveBehaviour.GetVelocity(), heroCenter - (Vector2)bodyModel.Center);
            };
            bool rolled = false, volleyed = false;
            Engine.RunUntil(() =>
            {
                watch();
                rolled |= animation.GetCurrentTrack(0).Animation.Name == "attack6";
                volleyed |= body.GetComponentsInChildren<BulletCmp>().Any(b => b.Controller.Data.Rank == 16075);
                return rolled && volleyed;
            }, 900);
            Assert.True(rolled && volleyed);

            Assert.True(Engine.RunUntil(() => { watch(); return headings.Count > 0; }, 600));
            Assert.Contains(headings.Values, angle => angle < 5f);
            Assert.All(headings.Values, angle => Assert.InRange(angle, 0f, 25f));

            // Awake, it calls up a bee (creep 10001) every 18 s; nothing started its spawning before.
            var health = hero.FindComponent<Health2>();
            Assert.True(Engine.RunUntil(() =>
            {
                health.Current = health.Max;
                return UnitSpawnMgr.Instance.CreepHolder.GetComponentsInChildren<UnitController>().Any(u => u.Data.Rank == 10001);
            }, 20 * 60));
        }

        private static BulletCmp[] Aimed() =>
            Singleton<UnitSpawnRoot>.Instance.GetRoot().GetComponentsInChildren<BulletCmp>()
                .Where(b => b.gameObject.activeSelf && b.Controller.Data.Rank == 16067).ToArray();
    }
}
