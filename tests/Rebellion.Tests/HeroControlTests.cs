using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityStandardAssets.CrossPlatformInput;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>
    /// Hero 10001 of heroes.json (pistol 11002) driven through its HeroInputCmp, as the battle UI's
    /// stick and buttons drive it.
    /// </summary>
    [Collection("Engine")]
    public class HeroControlTests
    {
        [Fact]
        public void InputMovesAimsAttacksAndSwitchesWeapons()
        {
            BattleScene.Fresh();
            var hero = BattleScene.SpawnHero(Vector3.zero);
            var input = hero.GetComponent<HeroInputCmp>();
            var body = hero.GetComponent<Rigidbody2D>();

            // The stick moves the hero at its speed (5) and turns it; releasing it stands.
            CrossPlatformInputManager.SetAxis("Horizontal", 1f);
            Engine.RunFrames(5);
            Assert.Equal(new Vector2(5f, 0f), body.velocity);
            Assert.Equal(Vector2.right, hero.GetComponent<MovementCmp>().FacingDirection);
            CrossPlatformInputManager.SetAxis("Horizontal", 0f);
            Engine.RunFrames(5);
            Assert.Equal(Vector2.zero, body.velocity);

            // An enemy in the weapon's search radius becomes the aim target.
            var creep = BattleScene.SpawnCreep(new Vector3(3, 0, 0));
            Engine.RunFrames(20);
            Assert.Same(creep.Data, hero.GetComponent<AimTargetCmp>().CurrentTarget);

            // The attack button starts an attack; a second press during it is refused.
            Assert.True(input.Attack(0));
            Assert.True(hero.GetComponent<StateMachineCmp>().IsFSMState(UnitState.Attack));
            Assert.False(input.Attack(0));

            // A picked-up sword goes to the hand and the pistol to the backpack; the switch
            // button swaps them back.
            var weapons = hero.GetComponent<HeroWeaponCmp>();
            weapons.PickupWeapon(12000, 1, ItemQuality.white, new KVLib.KeyValue[3]);
            Assert.Equal(12000, weapons.GetWeapon(0).Id);
            input.SwitchWeapon();
            Assert.Equal(11002, weapons.GetWeapon(0).Id);
            Assert.Equal(12000, weapons.NextWeapon().Id);
        }

        [Fact]
        public void TheHeroOfANewRunAimsAtACreepLeftAboveAndBelowAndItsBulletFliesThere()
        {
            try
            {
                GameSceneSetup.NewRun();
                var hero = GameController.Instance.HeroEntity.GetController();
                var flip = hero.transform.Find("Model").GetComponent<Spine.Unity.SkeletonAnimation>().Skeleton;
                Transform bullets = GameObject.Find("Bullets").transform;
                // The first room's chest is in reach where the hero appears (Action would open it): he walks off it first.
                CrossPlatformInputManager.SetAxis("Horizontal", 1f);
                Engine.RunFrames(40);
                CrossPlatformInputManager.SetAxis("Horizontal", 0f);
                Engine.RunFrames(2);
                foreach (var offset in new[] { new Vector3(-2.5f, 0.5f), new Vector3(0.8f, 3f), new Vector3(2f, -2f) })
                {
                    // A creep (its AI off) where the hero stands: the hero locks on it, faces it and turns its arm, and
                    // Action fires the pistol along the arm (its firepoint's right), so the bullet flies to the creep.
                    var creep = UnitSpawnMgr.Instance.SpawnCreep(1001, hero.transform.position + offset, MapSystem.Instance2.Maps.CurrentRoomIndex, UnitKind.Creep, false);
                    var health = creep.Data.FindComponent<Health2>();
                    float full = health.Current;
                    Assert.True(Engine.RunUntil(() => hero.GetComponent<AimTargetCmp>().CurrentTarget == creep.Data, 60));
                    Engine.RunFrames(2);
                    Assert.Equal(offset.x < 0f, flip.FlipX);
                    CrossPlatformInputManager.SetButtonDown("Action");
                    Rigidbody2D bullet = null;
                    Assert.True(Engine.RunUntil(() => (bullet = bullets.GetComponentsInChildren<Rigidbody2D>().FirstOrDefault(b => b.velocity != Vector2.zero)) != null, 30));
                    CrossPlatformInputManager.SetButtonUp("Action");
                    Vector2 towards = creep.GetComponent<ModelCmp>().BodyBounds.center - bullet.transform.position;
                    Assert.True(Vector2.Angle(bullet.velocity, towards) < 8f, offset + ": " + bullet.velocity + " towards " + towards);
                    Assert.True(Engine.RunUntil(() => health.Current < full, 60));
                    creep.GetComponent<HurtHealthCmp>().TakeDamage(hero.Data, new DamageInfo(1000f, 0f, false, DamageKind.Normal));
                    Engine.RunUntil(() => bullets.GetComponentsInChildren<Rigidbody2D>().All(b => b.velocity == Vector2.zero), 120);
                }
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        /// <summary>The stick held towards a point until the hero stands on it, then let go.</summary>
        private static void WalkTo(UnitController hero, Vector3 point)
        {
            Assert.True(Engine.RunUntil(() =>
            {
                Vector2 way = point - hero.transform.position;
                CrossPlatformInputManager.SetAxis("Horizontal", way.normalized.x);
                CrossPlatformInputManager.SetAxis("Vertical", way.normalized.y);
                return way.magnitude < 0.15f;
            }, 300));
            CrossPlatformInputManager.SetAxis("Horizontal", 0f);
            CrossPlatformInputManager.SetAxis("Vertical", 0f);
            Engine.RunFrames(2);
        }

        private static void PressAction()
        {
            CrossPlatformInputManager.SetButtonDown("Action");
            Engine.RunFrames(2);
            CrossPlatformInputManager.SetButtonUp("Action");
            Engine.RunFrames(2);
        }

        [Fact]
        public void ADroppedRifleWalkedOntoIsPickedUpWithActionAndActionThenAttacksWithIt()
        {
            try
            {
                GameSceneSetup.NewRun();
                // Dialogs of earlier tests' scenes, which the engine reset destroyed without their OnDestroy, leave the list
                // (the drop's outline shows the item through DialogManager.Find<ItemMessageUI2>).
                ((List<GameDialogBase>)typeof(DialogManager).GetField("dialogBases", BindingFlags.NonPublic | BindingFlags.Instance)
                    .GetValue(Singleton<DialogManager>.Instance)).RemoveAll(dialog => dialog == null);
                var hero = GameController.Instance.HeroEntity.GetController();
                // Off the first room's chest, a rifle dropped as the game drops weapons (a boss, a bandit, a full backpack).
                WalkTo(hero, hero.transform.position + new Vector3(2.5f, 0f));
                MapSystem.Instance2.DropItemManager.DropWeapon(11001, 1, 3, hero.transform.position + new Vector3(-1.5f, -1f), Vector3.zero);
                Engine.RunFrames(60);
                Transform drop = MapSystem.Instance2.DropItemManager.DropRoot.GetComponentsInChildren<Rebellion.DropItem.DropItemCmp>().Single().transform;

                // Walked onto, the HUD offers the pick-up; Action takes the rifle into the hand and the HUD is back to Normal
                // (the drop's trigger meets the hero's root collider alone, so no second registration outlives the drop).
                WalkTo(hero, drop.position);
                Assert.Equal(HeroState.Pickup, GameUI.Instance.State);
                PressAction();
                Assert.Equal(11001, hero.GetComponent<HeroWeaponCmp>().GetWeapon(0).Id);
                Assert.Equal(HeroState.Normal, GameUI.Instance.State);

                // Action now attacks: the rifle's bullet leaves for the bullets' root.
                Transform bullets = GameObject.Find("Bullets").transform;
                CrossPlatformInputManager.SetButtonDown("Action");
                Assert.True(Engine.RunUntil(() => hero.GetComponent<StateMachineCmp>().IsFSMState(UnitState.Attack), 10));
                Assert.True(Engine.RunUntil(() => bullets.GetComponentsInChildren<BulletCmp>().Length > 0, 40));
                CrossPlatformInputManager.SetButtonUp("Action");
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        [Fact]
        public void ACreepAgainstTheHerosSwordIsHurtOnlyByASwingAndOnce()
        {
            try
            {
                GameSceneSetup.NewRun();
                var hero = GameController.Instance.HeroEntity.GetController();
                WalkTo(hero, hero.transform.position + new Vector3(2.5f, 0f));
                hero.GetComponent<HeroWeaponCmp>().PickupWeapon(12000, 1, ItemQuality.white, new KVLib.KeyValue[3]);
                Engine.RunFrames(5);
                Transform tip = hero.GetComponentInChildren<Item.SwordCmp>().GetComponent<Item.FireCmp>().Firepoint;

                // A creep (its AI off) standing against the sword's tip for a second: no Action, no damage.
                int room = MapSystem.Instance2.Maps.CurrentRoomIndex;
                var creep = UnitSpawnMgr.Instance.SpawnCreep(1001, tip.position + new Vector3(0.3f, 0f), room, UnitKind.Creep, false);
                var health = creep.Data.FindComponent<Health2>();
                float full = health.Current;
                Engine.RunFrames(60);
                Assert.Equal(full, health.Current);

                // One swing: its melee bullet hits the creep once, and is gone before a creep that walks in later.
                var seen = new List<float> { health.Current };
                CrossPlatformInputManager.SetButtonDown("Action");
                Engine.RunFrames(2);
                CrossPlatformInputManager.SetButtonUp("Action");
                for (int i = 0; i < 90; i++)
                {
                    Engine.Step();
                    if (health.Current != seen[seen.Count - 1]) seen.Add(health.Current);
                }
                Assert.Equal(2, seen.Count);
                Assert.True(seen[1] < full);
                var later = UnitSpawnMgr.Instance.SpawnCreep(1001, tip.position + new Vector3(0.3f, 0.3f), room, UnitKind.Creep, false);
                Engine.RunFrames(60);
                Assert.Equal(full, later.Data.FindComponent<Health2>().Current);
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        [Fact]
        public void InTheBasementTheHeroWalksOntoTheShopAndActionOpensIt()
        {
            try
            {
                // The player taps hero 1's figure and selects it: the hero stands where the figure was.
                BasementTests.EnterBasement();
                Transform figure = BasementController.Instance.transform.Find("Hero/Hero1");
                figure.GetComponent<TouchColliderDetector>().OnPointerClick(new PointerEventData { position = Camera.main.WorldToScreenPoint(figure.position) });
                Engine.Step();
                BasementTests.Tap(Singleton<WindowManager>.Instance.CurrentWindow.transform, "Panel/RightPanel/SelectButton");
                Engine.RunFrames(30);
                var hero = GameController.Instance.HeroEntity.GetController();

                // The stick held towards the shop until the hero stands in its trigger (BasementProp takes a collider
                // tagged Unit with the hero's UnitController), then Action opens the shop.
                WalkTo(hero, BasementController.Instance.transform.Find("Interactable/Shop/Trigger").position);
                PressAction();
                Assert.True(Singleton<WindowManager>.Instance.CurrentWindow is WindowBase window && window.WindowType == WindowId.Shop);
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        [Fact]
        public void AnEmptyGunIsStashedAndTheDefaultGunTakesTheHand()
        {
            BattleScene.Fresh();
            var hero = BattleScene.SpawnHero(Vector3.zero);
            var weapons = hero.GetComponent<HeroWeaponCmp>();
            weapons.PickupWeapon(11001, 1, ItemQuality.white, new KVLib.KeyValue[3]);
            var rifle = (Item.GunItem)weapons.GetWeapon(0);
            var pistol = weapons.NextWeapon();
            Assert.Equal(11001, rifle.Id);
            Assert.Equal(1, rifle.Ammo);

            // The backpack pistol is empty too, so the search for a loaded gun finds none: the shared
            // default gun is lent and the rifle stashed.
            rifle.Ammo = 0;
            ((Item.GunItem)pistol).Ammo = 0;
            Assert.True(hero.GetComponent<HeroInputCmp>().Attack(0));
            Engine.RunFrames(2);
            var inHand = (Item.GunItem)weapons.GetWeapon(0);
            Assert.NotSame(rifle, inHand);
            Assert.NotSame(pistol, inHand);
            Assert.Equal(11000, inHand.Id);
            Assert.True(inHand.IsInfiniteAmmo());
            Assert.Same(rifle, weapons.NextWeapon());
        }
    }
}