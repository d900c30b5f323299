using System.Collections.Generic;
using Rebellion;
using Rebellion.AssetBundles;
using Spine.Unity;
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;
using Xunit;

namespace Rebellion.Tests
{
    public class CoroutineHost : MonoBehaviour, ScriptHost
    {
    }

    /// <summary>Records the physics messages that its object receives.</summary>
    public class ContactLog : MonoBehaviour
    {
        public readonly List<string> Log = new List<string>();
        void OnTriggerEnter2D(Collider2D other) => Log.Add("trigger enter " + other.name);
        void OnTriggerStay2D(Collider2D other) => Log.Add("trigger stay " + other.name);
        void OnTriggerExit2D(Collider2D other) => Log.Add("trigger exit " + other.name);
        void OnCollisionEnter2D(Collision2D collision) => Log.Add("collision enter " + collision.collider.name);
        void OnCollisionExit2D(Collision2D collision) => Log.Add("collision exit " + collision.collider.name);
    }

    [Collection("Engine")]
    public class EngineTests
    {
        [Fact]
        public void TrashManReusesDespawnedInstancesAndDestroysOthers()
        {
            EngineSetup.Fresh();
            var prefab = Engine.CreatePrefab("Spark");
            TrashMan.manageRecycleBin(new TrashManRecycleBin(prefab, "EngineTests/spark"));
            var first = TrashMan.spawn(prefab, new Vector3(1, 2, 0), Quaternion.identity);
            Assert.True(first.activeSelf);
            Assert.Equal(new Vector3(1, 2, 0), first.transform.position);
            TrashMan.despawn(first);
            Assert.False(first.activeSelf);
            Assert.Same(first, TrashMan.spawn("EngineTests/spark", Vector3.zero, Quaternion.identity));
            Assert.Same(TrashMan.recycleBinForGameObjectName("EngineTests/spark"), TrashMan.recycleBinForGameObject(first));

            TrashMan.despawnAfterDelay(first, 0.5f);
            Engine.RunFrames(10);
            Assert.True(first.activeSelf);
            Assert.True(Engine.RunUntil(() => !first.activeSelf, 60));

            var loose = new GameObject("Loose");
            TrashMan.despawn(loose);
            Engine.Step();
            Assert.True(loose == null);
        }

        [Fact]
        public void AssetBundleManagerLoadsABundleOfTheDataFolder()
        {
            EngineSetup.Fresh();
            AssetBundleManager.UnloadBundle(true);
            bool ready = false;
            AssetBundleManager.Initialize().Then(_ => AssetBundleManager.LoadBundleWithDependencies("languages")).Done(_ => ready = true);
            Assert.True(Engine.RunUntil(() => ready, 60));
            var table = AssetBundleManager.LoadAsset<TextAsset>("languages/chs");
            Assert.Contains("button_ok", table.text);
            Assert.Null(AssetBundleManager.LoadAsset<TextAsset>("not_loaded/chs"));

            // A prefab of a loaded bundle is spawned through its recycle bin.
            ready = false;
            AssetBundleManager.LoadBundleWithDependencies("common").Done(_ => ready = true);
            Assert.True(Engine.RunUntil(() => ready, 60));
            var attention = AssetBundleManager.GetRecycledGameObject("common/Attention");
            Assert.True(attention.activeSelf);
            TrashMan.despawn(attention);
            Assert.Same(attention, AssetBundleManager.GetRecycledGameObject("common/Attention"));

            // A bundle that the data folder lacks is reported: the load rejects.
            System.Exception missing = null;
            AssetBundleManager.LoadBundleWithDependencies("chapter_9").Then(_ => { }, e => missing = e);
            Assert.True(Engine.RunUntil(() => missing != null, 60));
        }

        [Fact]
        public void ABundleRequestedAgainWhileItLoadsIsLoadedOnceForBoth()
        {
            EngineSetup.Fresh();
            AssetBundleManager.UnloadBundle(true);
            AssetBundle first = null, second = null;
            AssetBundleManager.LoadBundleAndCache("languages").Done(ab => first = ab);
            AssetBundleManager.LoadBundleAndCache("languages").Done(ab => second = ab);
            Assert.True(Engine.RunUntil(() => second != null, 60));
            Assert.Same(first, second);
            Assert.Same(first, AssetBundleManager.GetLoadedBundle("languages"));
        }

        [Fact]
        public void CoroutineHelpersWaitForTheirConditionOrTimeout()
        {
            EngineSetup.Fresh();
            var host = new GameObject("CoroutineHost").AddComponent<CoroutineHost>();
            var log = new List<string>();
            bool open = false;
            host.StartCoroutine(host.YieldDelay(0.5f, () => log.Add("delay")));
            host.StartCoroutine(host.YieldWaitUntil(() => open, () => log.Add("until")));
            host.StartCoroutine(host.YieldWaitUntilOrTimeout(0.2f, () => false, () => log.Add("timeout")));
            Engine.RunFrames(20);
            Assert.Equal(new[] { "timeout" }, log);
            open = true;
            Engine.RunFrames(30);
            Assert.Equal(new[] { "timeout", "until", "delay" }, log);
        }
        [Fact]
        public void BodiesMoveByTheirVelocityAtEachFixedStepAndToMovePositionAtTheNext()
        {
            EngineSetup.Fresh();
            var body = new GameObject("Body").AddComponent<Rigidbody2D>();
            body.velocity = new Vector2(-5f, 1f);
            Engine.RunFrames(30);
            // 30 frames of 1/60 s hold 25 fixed steps of 0.02 s.
            Assert.InRange(Vector2.Distance(body.position, new Vector2(-2.5f, 0.5f)), 0f, 1e-4f);
            body.MovePosition(new Vector2(4f, 4f));
            Assert.InRange(Vector2.Distance(body.position, new Vector2(-2.5f, 0.5f)), 0f, 1e-4f);
            Engine.RunFrames(2);
            // The next fixed step (one in these two frames) goes to the given position instead of moving by the velocity.
            Assert.Equal(new Vector2(4f, 4f), body.position);
            body.bodyType = RigidbodyType2D.Static;
            Vector3 still = body.transform.position;
            Engine.RunFrames(10);
            Assert.Equal(still, body.transform.position);
        }

        [Fact]
        public void OverlappingCollidersMeetWhenOneHasABodyUnlessTheirLayersAreIgnored()
        {
            EngineSetup.Fresh();
            GameObject Box(string name, Vector3 at, bool trigger)
            {
                var go = new GameObject(name);
                go.transform.position = at;
                go.AddComponent<BoxCollider2D>().isTrigger = trigger;
                go.AddComponent<ContactLog>();
                return go;
            }
            var walker = Box("Walker", new Vector3(-3f, 0f, 0f), false);
            var body = walker.AddComponent<Rigidbody2D>();
            var zone = Box("Zone", Vector3.zero, true);
            var wall = Box("Wall", new Vector3(0f, 5f, 0f), false);
            var post = Box("Post", new Vector3(0f, 5f, 0f), false);
            List<string> walkerLog = walker.GetComponent<ContactLog>().Log, zoneLog = zone.GetComponent<ContactLog>().Log;

            // Into a trigger: Enter once, Stay while inside, Exit on leaving; both sides hear it.
            body.velocity = new Vector2(10f, 0f);
            Assert.True(Engine.RunUntil(() => zoneLog.Count > 0, 30));
            Assert.Equal(new[] { "trigger enter Walker" }, zoneLog);
            Assert.Equal(new[] { "trigger enter Zone" }, walkerLog);
            Engine.RunFrames(3);
            Assert.Contains("trigger stay Walker", zoneLog);
            Assert.True(Engine.RunUntil(() => zoneLog.Contains("trigger exit Walker"), 60));
            Assert.Equal(1, zoneLog.FindAll(e => e.StartsWith("trigger enter")).Count);

            // Two solid colliders meet as a collision; a disabled one sends Exit at once.
            body.velocity = Vector2.zero;
            body.position = new Vector2(0f, 5f);
            Engine.RunFrames(3);
            Assert.Contains("collision enter Wall", walkerLog);
            wall.GetComponent<BoxCollider2D>().enabled = false;
            Assert.Contains("collision exit Wall", walkerLog);

            // Wall and Post overlap, but neither has a body; a layer pair set to ignore never meets.
            Assert.DoesNotContain(post.GetComponent<ContactLog>().Log, e => e.Contains("Wall"));
            Physics2D.IgnoreLayerCollision(0, 8);
            zone.layer = 8;
            body.position = Vector2.zero;
            zoneLog.Clear();
            Engine.RunFrames(5);
            Assert.Empty(zoneLog);
        }

        [Fact]
        public void ALayerPairOfTheProjectsPhysicsSettingsNeverMeets()
        {
            EngineSetup.Fresh();
            // Physics2DSettings.json of the data folder: a pick-up's trigger (layer Pickup) meets a unit's root collider
            // (Unit), not the body under it (Body), so the unit enters the pick-up once.
            var drop = new GameObject("Drop");
            drop.layer = GameLayers.PickupLayer;
            drop.AddComponent<BoxCollider2D>().isTrigger = true;
            var log = drop.AddComponent<ContactLog>().Log;
            var unit = new GameObject("Unit");
            unit.layer = GameLayers.UnitLayer;
            unit.AddComponent<BoxCollider2D>();
            unit.AddComponent<Rigidbody2D>();
            var body = new GameObject("Body");
            body.layer = GameLayers.BodyLayer;
            body.transform.SetParent(unit.transform, false);
            body.AddComponent<BoxCollider2D>().isTrigger = true;
            Engine.RunFrames(3);
            Assert.Equal("trigger enter Unit", Assert.Single(log, e => e.StartsWith("trigger enter")));
        }

        [Fact]
        public void AButtonSetBetweenFramesIsDownInTheNextFrameOnly()
        {
            EngineSetup.Fresh();
            Engine.Step();
            CrossPlatformInputManager.SetButtonDown("Action");
            CrossPlatformInputManager.SetAxis("Horizontal", -1f);
            Assert.False(CrossPlatformInputManager.GetButtonDown("Action"));
            Engine.Step();
            Assert.True(CrossPlatformInputManager.GetButtonDown("Action"));
            Engine.Step();
            Assert.False(CrossPlatformInputManager.GetButtonDown("Action"));
            Assert.True(CrossPlatformInputManager.GetButton("Action"));
            Assert.Equal(-1f, CrossPlatformInputManager.GetAxis("Horizontal"));
            CrossPlatformInputManager.SetButtonUp("Action");
            Assert.False(CrossPlatformInputManager.GetButtonUp("Action"));
            Engine.Step();
            Assert.True(CrossPlatformInputManager.GetButtonUp("Action"));
            Assert.False(CrossPlatformInputManager.GetButton("Action"));
        }

        [Fact]
        public void AClipOfTheSkeletonDataRaisesItsEventsAndEndsAfterItsDuration()
        {
            EngineSetup.Fresh();
            var go = new GameObject("Model");
            var skeleton = go.AddComponent<SkeletonAnimation>();
            skeleton.skeletonDataAsset = Resources.Load<SkeletonDataAsset>("hero/hero_1_SkeletonData");
            skeleton.Initialize(true);
            var log = new List<string>();
            Spine.TrackEntry entry = skeleton.AnimationState.SetAnimation(0, "attack", false);
            entry.Event += (e, args) => log.Add(args.Data.Name + " " + Time.time.ToString("0.00"));
            entry.Complete += e => log.Add("complete " + Time.time.ToString("0.00"));
            entry.TimeScale = 2f;
            Engine.RunFrames(30);
            // The hero's "attack" lasts 0.3 s with its event at 0.1 s; at twice the speed both come in half the time.
            Assert.Equal(new[] { "attack 0.05", "complete 0.15" }, log);
            // A clip that the data does not list is not found; a skeleton with no data finds every clip as a 1 s blank
            // placeholder, by lookup as by play (so WeaponCmp's attack speed, duration / interval, is never 0).
            Assert.Null(skeleton.Skeleton.Data.FindAnimation("wave"));
            var blank = new GameObject("Blank").AddComponent<SkeletonAnimation>();
            Assert.Equal(1f, blank.Skeleton.Data.FindAnimation("attack").Duration);
        }

        [Fact]
        public void AnAimTrackTimeTurnsTheBoneAndItsFollowerMirroredByFlipX()
        {
            EngineSetup.Fresh();
            var model = new GameObject("Model");
            var skeleton = model.AddComponent<SkeletonAnimation>();
            skeleton.skeletonDataAsset = Resources.Load<SkeletonDataAsset>("hero/hero_1_SkeletonData");
            skeleton.Initialize(true);
            var hand = new GameObject("Right");
            hand.transform.SetParent(model.transform, false);
            hand.transform.localPosition = new Vector3(0.3f, 0.2f, 0f);
            var follower = hand.AddComponent<BoneFollower>();
            follower.boneName = "right_hand";

            // The hero's aim clip turns "right_hand" from -90 degrees at time 0 to 90 at time 1: a track time set by code
            // (AnimationController.Rotate's 0.75 for an aim up at 45 degrees) poses the bone at the next update.
            Spine.TrackEntry aim = skeleton.AnimationState.SetAnimation(1, "idle-1", true);
            aim.TrackTime = 0.75f;
            Engine.Step();
            Spine.Bone bone = skeleton.Skeleton.FindBone("right_hand");
            Assert.Equal(45f, bone.Rotation, 3);
            Assert.Equal(45f, hand.transform.eulerAngles.z, 3);
            Assert.Equal(new Vector3(0.3f, 0.2f, 0f), hand.transform.localPosition);

            // Flipped in x, the bone's angle a is mirrored to 180 - a, and the follower takes the flip (scale y -1, its
            // place mirrored), so its right axis points up and to the left.
            skeleton.Skeleton.FlipX = true;
            aim.TrackTime = 0.75f;
            Engine.Step();
            Assert.Equal(135f, hand.transform.eulerAngles.z, 3);
            Assert.Equal(-1f, hand.transform.localScale.y);
            Assert.Equal(new Vector3(-0.3f, 0.2f, 0f), hand.transform.localPosition);
            Assert.True(Vector3.Distance(new Vector3(-0.7071f, 0.7071f, 0f), hand.transform.right) < 1e-3f);

            // Left to run, the track plays on and the bone with it; with the track cleared it rests at its setup angle.
            Engine.RunFrames(6);
            Assert.Equal(45f + 6 * 180f / 60f, bone.Rotation, 2);
            skeleton.AnimationState.ClearTrack(1);
            Engine.Step();
            Assert.Equal(0f, bone.Rotation);
            Assert.Equal(180f, hand.transform.eulerAngles.z, 3);
        }

        [Fact]
        public void TheHeroOfANewRunWalksByTheStickAndLeavesAttackOnceActionIsReleased()
        {
            try
            {
                GameSceneSetup.NewRun();
                var hero = GameController.Instance.HeroEntity.GetController();
                Vector3 start = hero.transform.position;

                // The stick held left for 30 frames (0.5 s): the hero walks from the next frame's Update, then moves
                // at each fixed step after it (24 steps of 0.02 s).
                CrossPlatformInputManager.SetAxis("Horizontal", -1f);
                Engine.RunFrames(30);
                float speed = hero.GetComponent<MovementCmp>().CurrentSpeed;
                Assert.True(speed > 0f);
                CrossPlatformInputManager.SetAxis("Horizontal", 0f);
                Assert.Equal(-speed * 24 * 0.02f, hero.transform.position.x - start.x, 3);
                Assert.Equal(start.y, hero.transform.position.y, 3);

                // The walk took him off the first room's chest, where Action would open it: Action held attacks;
                // released, the attack's clip ends and the hero leaves Attack.
                Assert.Equal(HeroState.Normal, GameUI.Instance.State);
                var states = hero.GetComponent<StateMachineCmp>();
                CrossPlatformInputManager.SetButtonDown("Action");
                Engine.RunFrames(2);
                Assert.True(states.IsFSMState(UnitState.Attack));
                CrossPlatformInputManager.SetButtonUp("Action");
                Assert.True(Engine.RunUntil(() => !states.IsFSMState(UnitState.Attack), 60));
            }
            finally
            {
                GameSceneSetup.End();
            }
        }
    }
}
