using System.Linq;
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;
using Xunit;
using Object = UnityEngine.Object;

namespace Rebellion.Tests
{
    /// <summary>
    /// A boss room of a new run: the boss prefabs of src/Resources/boss placed as MapSystem.SpawnBoss
    /// places them.
    /// </summary>
    internal static class BossScene
    {
        /// <summary>
        /// A new run in the Game scene (GameSceneSetup.NewRun: the hero spawned into GameController, chapter 1-0 built).
        /// Returns the room the hero is in.
        /// </summary>
        public static Room NewRun()
        {
            GameSceneSetup.NewRun();
            return MapSystem.Instance2.Maps.CurrentRoom;
        }

        /// <summary>
        /// A new run taken through the Destination portals of chapters 1-0 and 2-0 into chapter 2-1, a boss chapter of
        /// chapterconfig/chaptertest: returns its boss room, where MapSystem spawned the chapter's first boss (the bee
        /// queen) from its prefab.
        /// </summary>
        public static Room BossRoom()
        {
            NewRun();
            MapSystem maps = MapSystem.Instance2;
            foreach (int lower in new[] { 0, 1 })
            {
                // What a Destination's portal does once the hero steps in (Protal.OnTeleport: its way is Bottom).
                GameController.Instance.GotoNextChapter(Direction2.Bottom, maps.Maps.CurrentRoomIndex);
                Engine.RunUntil(() => maps.ChapterIndex == 2 && maps.RegionIndex == lower && maps.Maps.CurrentRoomIndex >= 0
                                      && GameController.Instance.MiniMapShown, 600);
            }
            return maps.Maps.RoomConfigs.Single(r => r.Kind == MapCellType.Boss);
        }

        /// <summary>The bee boss (boss/BeeQueenBoss: one body organ with 13 abilities and eight danmaku emitters) placed
        /// in the room as MapSystem.SpawnBoss places a chapter's boss.</summary>
        public static BeeBossController SpawnBee(Vector3 position)
        {
            var boss = Spawn<BeeBossController>(Load("boss/BeeQueenBoss"), position);
            Engine.RunFrames(10);
            return boss;
        }

        /// <summary>A boss placed in the current room as MapSystem.SpawnBoss places a chapter's boss (no frame run yet).</summary>
        internal static T Spawn<T>(GameObject prefab, Vector3 position) where T : BossController
        {
            var boss = Object.Instantiate(prefab).GetComponent<T>();
            boss.transform.parent = MapSystem.Instance2.MapParent.transform;
            boss.transform.position = position;
            Room room = MapSystem.Instance2.Maps.CurrentRoom;
            room.Boss = boss;
            boss.Map = room;
            boss.InitSettings();
            return boss;
        }

        /// <summary>
        /// The hero meets the boss as GameController has it on entering a boss room
        /// (UnitSpawnMgr.SpawnBoss: the camera pans to it, it wakes, its organs can be hurt).
        /// </summary>
        public static void Meet(BossController boss)
        {
            UnitSpawnMgr.Instance.SpawnBoss();
            Engine.RunUntil(() => boss.IsAwake, 300);
            Engine.RunFrames(1);
        }

        /// <summary>
        /// The hero walks into the boss room, the boss wakes, and the hero's hits on its organs fell it (the hero's
        /// health kept up). Returns the fallen boss.
        /// </summary>
        internal static BossController Fell(Room room)
        {
            Unit2 hero = GameController.Instance.HeroEntity;
            var health = hero.FindComponent<Health2>();
            hero.GetController().GetComponent<Rigidbody2D>().position = room.WorldBounds.center + new Vector2(-5.5f, 0f);
            Assert.True(Engine.RunUntil(() => { health.Current = health.Max; return room.Boss != null && room.Boss.IsAwake; }, 600));
            BossController boss = room.Boss;
            Assert.True(Engine.RunUntil(() =>
            {
                health.Current = health.Max;
                if (Time.frameCount % 60 == 0)
                    foreach (BossHurtCmp organ in boss.GetComponentsInChildren<BossHurtCmp>())
                        organ.TakeDamage(hero, new DamageInfo(100000f, 0f, false, DamageKind.Normal, true));
                return boss.Dead;
            }, 3600));
            return boss;
        }

        /// <summary>
        /// The hero walks onto a portal, on a side of it where no loot lies (a weapon picked up there would be swapped
        /// for his own, again and again), and takes it with Action until the next chapter is built and its first room open.
        /// </summary>
        internal static void TakePortal(Vector2 position)
        {
            MapSystem maps = MapSystem.Instance2;
            int chapter = maps.ChapterIndex, region = maps.RegionIndex;
            Vector2[] loot = maps.MapParent.GetComponentsInChildren<Pickable>().Select(p => (Vector2)p.transform.position).ToArray();
            Vector2 spot = new[] { Vector2.zero, Vector2.left, Vector2.right, Vector2.up, Vector2.down }.Select(side => position + side)
                .OrderByDescending(at => loot.Select(l => Mathf.Max(Mathf.Abs(l.x - at.x), Mathf.Abs(l.y - at.y))).DefaultIfEmpty(9f).Min()).First();
            GameController.Instance.HeroEntity.GetController().GetComponent<Rigidbody2D>().position = spot;
            Engine.RunFrames(3);
            bool moved() => maps.ChapterIndex != chapter || maps.RegionIndex != region;
            for (int press = 0; press < 3 && !Engine.RunUntil(moved, 120); press++)
            {
                CrossPlatformInputManager.SetButtonDown("Action");
                Engine.RunFrames(2);
                CrossPlatformInputManager.SetButtonUp("Action");
            }
            Assert.True(Engine.RunUntil(() => moved() && GameController.Instance.MiniMapShown, 600));
        }

        /// <summary>The boss's bullets in flight.</summary>
        public static int LiveBullets()
        {
            int count = 0;
            foreach (BulletCmp bullet in Singleton<UnitSpawnRoot>.Instance.GetRoot().GetComponentsInChildren<BulletCmp>())
                if (bullet.gameObject.activeSelf && bullet.Controller.Data.Team == UnitKind.Creep)
                    count++;
            return count;
        }

        /// <summary>A prefab of src/Resources.</summary>
        internal static GameObject Load(string path) => Resources.Load<GameObject>(path);
    }
}
