using System;
using System.Collections;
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
        /// A new run taken through chapter 1-0's portal into chapter 1-1, a boss chapter of chapterconfig/chaptertest:
        /// returns its boss room, where MapSystem spawned the chapter's first boss (the bee queen) from its prefab.
        /// </summary>
        public static Room BossRoom()
        {
            NewRun();
            Load("chapterconfig/chaptertest");
            BeeBossPrefab();
            MapSystem maps = MapSystem.Instance2;
            // What the Destination's portal does once the hero steps in (Protal.OnTeleport).
            GameController.Instance.GotoNextChapter(Direction2.Left, maps.Maps.CurrentRoomIndex);
            Engine.RunUntil(() => maps.RegionIndex == 1 && maps.Maps.CurrentRoomIndex >= 0 && GameController.Instance.MiniMapShown, 600);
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
        /// A prefab of src/Resources. The Resources stand-in fills a string given for an object field only at a
        /// component's top level; until it also fills those inside serialized classes and lists (DanmakuConfig.Center,
        /// ChainFollow.Chain, ChapterBossConfig.BossPrefab) and reads Rect fields, this fills them on the loaded prefab
        /// from its file, by the same rule.
        /// </summary>
        internal static GameObject Load(string path)
        {
            GameObject prefab = Resources.Load<GameObject>(path);
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(Path.Combine(Application.dataPath, path + ".prefab"))))
                FillObject(prefab, prefab.transform, doc.RootElement);
            return prefab;
        }

        private static void FillObject(GameObject root, Transform at, JsonElement element)
        {
            foreach (JsonProperty property in element.EnumerateObject())
            {
                if (property.Name == "children")
                    foreach (JsonProperty child in property.Value.EnumerateObject())
                        FillObject(root, at.Find(child.Name), child.Value);
                else if (property.Value.ValueKind == JsonValueKind.Object)
                    foreach (Component component in at.GetComponents<Component>().Where(c => c.GetType().Name == property.Name).Take(1))
                        Fill(root, component, property.Value, false);
            }
        }

        private static void Fill(GameObject root, object target, JsonElement element, bool nested)
        {
            foreach (FieldInfo field in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (!element.TryGetProperty(field.Name, out JsonElement value)) continue;
                Type type = field.FieldType;
                Type item = type.IsArray ? type.GetElementType() : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
                if (type == typeof(Rect))
                    field.SetValue(target, new Rect(value.GetProperty("x").GetSingle(), value.GetProperty("y").GetSingle(), value.GetProperty("width").GetSingle(), value.GetProperty("height").GetSingle()));
                else if (nested && typeof(Object).IsAssignableFrom(type) && value.ValueKind == JsonValueKind.String)
                    field.SetValue(target, Reference(root, value.GetString(), type));
                else if (item != null && typeof(Object).IsAssignableFrom(item) && type.IsArray)
                {
                    Array refs = Array.CreateInstance(item, value.GetArrayLength());
                    int i = 0;
                    foreach (JsonElement name in value.EnumerateArray()) refs.SetValue(Reference(root, name.GetString(), item), i++);
                    field.SetValue(target, refs);
                }
                else if (item != null && !item.IsPrimitive && item != typeof(string) && field.GetValue(target) is IList list)
                {
                    int i = 0;
                    foreach (JsonElement entry in value.EnumerateArray()) Fill(root, list[i++], entry, true);
                }
                else if (type.IsClass && type != typeof(string) && !typeof(Object).IsAssignableFrom(type) && value.ValueKind == JsonValueKind.Object && field.GetValue(target) != null)
                    Fill(root, field.GetValue(target), value, true);
            }
        }

        /// <summary>
        /// Until the Spine stand-in reads skeleton data files (issue 13), puts the animations that the skeleton's file in
        /// src/Resources lists (durations and events) into its data, once.
        /// </summary>
        internal static void ReadSkeleton(Spine.Unity.SkeletonDataAsset asset, string path)
        {
            var data = asset.GetSkeletonData().Data;
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(Path.Combine(Application.dataPath, path + ".asset"))))
                foreach (JsonElement clip in doc.RootElement.GetProperty("animations").EnumerateArray())
                {
                    string name = clip.GetProperty("name").GetString();
                    if (data.FindAnimation(name) != null || !clip.TryGetProperty("events", out JsonElement events)) continue;
                    var timeline = new Spine.ItemList<Spine.Timeline>();
                    timeline.Add(new Spine.EventTimeline(events.EnumerateArray().Select(e =>
                        new Spine.SpineEventArgs(e.GetProperty("time").GetSingle(), new Spine.EventData(e.GetProperty("name").GetString()))).ToArray()));
                    data.Animations.Add(new Spine.AnimationEntry(name, timeline, clip.GetProperty("duration").GetSingle()));
                }
        }

        private static Object Reference(GameObject root, string path, Type type) =>
            (Object)typeof(Resources).GetMethod("Reference", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { root, path, type });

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
