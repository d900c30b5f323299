using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Rebellion.Danmaku;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Rebellion.Tests
{
    /// <summary>
    /// A boss room of a new run: the boss prefabs of src/Resources/boss placed as MapSystem.SpawnBoss
    /// places them, and the bullet prefabs their abilities fire.
    /// </summary>
    internal static class BossScene
    {
        /// <summary>
        /// A new run in the Game scene (GameSceneSetup.NewRun: the hero spawned into
        /// GameController, chapter 1-0 built) with the bullet prefab of the boss's rings. Returns
        /// the room the hero is in.
        /// </summary>
        public static Room NewRun()
        {
            GameSceneSetup.NewRun();
            RegisterBullets(16136);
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
            BeeBossPrefab();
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

        /// <summary>The bee boss placed in the room as MapSystem.SpawnBoss places a chapter's boss.</summary>
        public static BeeBossController SpawnBee(Vector3 position, int health = 600)
        {
            var boss = Spawn<BeeBossController>(BeeBossPrefab(health), position);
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

        /// <summary>The boss's bullets in flight.</summary>
        public static int LiveBullets()
        {
            int count = 0;
            foreach (BulletCmp bullet in Singleton<UnitSpawnRoot>.Instance.GetRoot().GetComponentsInChildren<BulletCmp>())
                if (bullet.gameObject.activeSelf && bullet.Controller.Data.Team == UnitKind.Creep)
                    count++;
            return count;
        }

        /// <summary>The bee boss (boss/BeeQueenBoss): one body organ with 13 abilities and eight danmaku emitters.</summary>
        public static GameObject BeeBossPrefab(int health = 600)
        {
            // The volley's bullets orbit the body that they are parented to as they fly.
            RegisterBullet(Part5World.BulletPrefab("Bullet16075")).AddComponent<CircularMove>();
            RegisterBullets(16067);
            AssetBundles.AssetBundleManager.LoadBundleAndCache("bullet");
            AssetBundles.AssetBundleManager.LoadBundleAndCache("boss");
            GameObject prefab = Load("boss/BeeQueenBoss");
            prefab.GetComponent<BossUnitCmp>().Health = health;
            return prefab;
        }

        /// <summary>
        /// A prefab of src/Resources. The JsonUtility stand-in reads no Rect (its fields are not serialized): until it
        /// does, the Rect fields that the file gives (a boss's MoveSpace, as x, y, width, height) are set here.
        /// </summary>
        internal static GameObject Load(string path)
        {
            GameObject prefab = Resources.Load<GameObject>(path);
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(Path.Combine(Application.dataPath, path + ".prefab"))))
                ReadRects(prefab.transform, doc.RootElement);
            return prefab;
        }

        private static void ReadRects(Transform at, JsonElement element)
        {
            foreach (JsonProperty property in element.EnumerateObject())
            {
                if (property.Name == "children")
                    foreach (JsonProperty child in property.Value.EnumerateObject())
                        ReadRects(at.Find(child.Name), child.Value);
                else if (property.Value.ValueKind == JsonValueKind.Object)
                    foreach (Component component in at.GetComponents<Component>().Where(c => c.GetType().Name == property.Name))
                        foreach (FieldInfo field in component.GetType().GetFields().Where(f => f.FieldType == typeof(Rect)))
                            if (property.Value.TryGetProperty(field.Name, out JsonElement r))
                                field.SetValue(component, new Rect(r.GetProperty("x").GetSingle(), r.GetProperty("y").GetSingle(), r.GetProperty("width").GetSingle(), r.GetProperty("height").GetSingle()));
            }
        }

        /// <summary>Registers a bullet prefab under its name in the bullet bundle; returns it.</summary>
        internal static GameObject RegisterBullet(GameObject prefab)
        {
            Engine.RegisterAsset("bullet/" + prefab.name, prefab);
            return prefab;
        }

        /// <summary>Registers a plain (linear) bullet prefab for each id.</summary>
        internal static void RegisterBullets(params int[] ids)
        {
            foreach (int id in ids)
                RegisterBullet(Part5World.BulletPrefab("Bullet" + id));
        }

        /// <summary>A creep-team danmaku component on the owner with the given emitters.</summary>
        internal static void Danmakus(GameObject owner, IEnumerable<DanmakuConfig> danmakus)
        {
            var danmaku = owner.AddComponent<DanmakuCmp>();
            danmaku.Team = UnitKind.Creep;
            danmaku.Danmakus = danmakus.ToList();
        }

        /// <summary>A creep-team danmaku component with count emitters of the named danmaku, all at the owner.</summary>
        internal static void Danmakus(GameObject owner, int count, string name) =>
            Danmakus(owner, Enumerable.Range(0, count).Select(_ => new DanmakuConfig { DanmakuName = name, Center = owner.transform }));

        /// <summary>A new prefab object under the parent.</summary>
        internal static GameObject Child(GameObject parent, string name)
        {
            GameObject child = Engine.CreatePrefab(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }
    }
}
