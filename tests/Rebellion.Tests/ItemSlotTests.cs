using System.Linq;
using Rebellion.DropItem;
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>
    /// The hero's item slots in a run: ornaments stack by id and evict another id to the map;
    /// a third weapon sends the one in hand, and its abilities, to the map; removing the hand's
    /// weapon takes the backpack's, and then the default gun.
    /// </summary>
    [Collection("Engine")]
    public class ItemSlotTests
    {
        [Fact]
        public void OrnamentsAndWeaponsAreEquippedReplacedAndRemoved()
        {
            try
            {
                GameSceneSetup.NewRun();
                var hero = GameController.Instance.HeroEntity.GetController();
                var weapons = hero.GetComponent<HeroWeaponCmp>();
                Transform drops = MapSystem.Instance2.DropItemManager.DropRoot;
                int dropped = drops.childCount;

                // Ring 5 twice stacks in slot 0; charm 8 puts both rings on the floor.
                var ring = ConfigManager.Instance.GetOrnamentData(5);
                weapons.PickUpOrnament(ring, 1, ItemQuality.white);
                weapons.PickUpOrnament(ring, 1, ItemQuality.white);
                Assert.Equal(2, weapons.GetOrnament(0).Items.Count);
                weapons.PickUpOrnament(ConfigManager.Instance.GetOrnamentData(8), 1, ItemQuality.white);
                Assert.Equal(8, weapons.GetOrnament(0).Slot);
                Assert.Single(weapons.GetOrnament(0).Items);
                Assert.Equal(dropped + 2, drops.childCount);
                weapons.DestoryOrnament(0);
                Assert.False(weapons.HasEquipOrnament());

                // Hand and backpack hold one weapon each; a third drops the one in hand, and the
                // ability written on it leaves the hero and drops as a pickup of its own.
                var abilities = hero.GetComponent<AbilityCmp>();
                int start = weapons.GetWeapon(0).Id;
                weapons.PickupWeapon(12000, 1, ItemQuality.white, new KVLib.KeyValue[3]);
                weapons.AddWeaponAbility("fire", 0, 0);
                Assert.NotNull(abilities.GetAbilityByName("fire"));
                weapons.PickupWeapon(11001, 1, ItemQuality.white, new KVLib.KeyValue[3]);
                Assert.Equal(11001, weapons.GetWeapon(0).Id);
                Assert.Equal(start, weapons.GetBackpackWeapon(0).Id);
                Assert.Null(abilities.GetAbilityByName("fire"));
                Assert.Equal(dropped + 4, drops.childCount);

                // An ability written on the backpack's weapon takes its slot there; the same slot of the hand's weapon keeps its own.
                weapons.AddWeaponAbility("fire", 0, 0);
                weapons.AddBackWeaponAbility("damage_increase", 0, 0);
                Assert.Equal(("fire", "damage_increase"), (weapons.GetWeapon(0).RandomAbilityDatas[0].Key, weapons.GetBackpackWeapon(0).RandomAbilityDatas[0].Key));

                // Removing the hand's weapon takes the backpack's; removing that lends the default gun.
                weapons.RemoveWeapon(0);
                Assert.Equal(start, weapons.GetWeapon(0).Id);
                Assert.Empty(weapons.BackpackWeapons);
                weapons.RemoveWeapon(0);
                Assert.True(weapons.IsTemporaryWeapon);
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        /// <summary>The hero walks with the stick until it stands on the target.</summary>
        internal static void WalkTo(UnitController hero, Vector2 target)
        {
            for (int i = 0; i < 600 && Vector2.Distance(hero.transform.position, target) > 0.15f; i++)
            {
                Vector2 step = (target - (Vector2)hero.transform.position).normalized;
                CrossPlatformInputManager.SetAxis("Horizontal", step.x);
                CrossPlatformInputManager.SetAxis("Vertical", step.y);
                Engine.Step();
            }
            CrossPlatformInputManager.SetAxis("Horizontal", 0f);
            CrossPlatformInputManager.SetAxis("Vertical", 0f);
            Engine.RunFrames(3);
        }

        /// <summary>The Action button pressed and released, as the HUD reads it.</summary>
        internal static void Action()
        {
            CrossPlatformInputManager.SetButtonDown("Action");
            Engine.Step();
            CrossPlatformInputManager.SetButtonUp("Action");
            Engine.RunFrames(3);
        }

        /// <summary>
        /// A sword dropped with slots is taken with Action. The vending machine's ability, once it has landed (its trigger
        /// is off while it is thrown; it reuses the sword's pooled drop, its trigger smaller than the machine's), is walked onto and
        /// taken with Action: it flies to the HUD's selected slot and is written on the sword in hand, whose modifier the
        /// hero then has. A chest's ornament taken with Action is worn in the HUD's selected slot and its +2 max health acts;
        /// another ornament taken into the slot that a tap selects pushes it out.
        /// </summary>
        [Fact]
        public void AnAbilityAndAnOrnamentWalkedOntoAreTakenWithActionAndAct()
        {
            try
            {
                GameSceneSetup.NewRun();
                var hero = GameController.Instance.HeroEntity.GetController();
                hero.GetProperty<GoldStat>().Value = 10;
                var weapons = hero.GetComponent<HeroWeaponCmp>();
                Transform drops = MapSystem.Instance2.DropItemManager.DropRoot;

                // A sword with 3 slots, dropped as a creep's weapon drop, taken with Action: in hand, its slots empty.
                MapSystem.Instance2.DropItemManager.DropWeapon(12000, 1, 3, hero.transform.position + new Vector3(-3f, 0f));
                var sword = drops.GetComponentsInChildren<DropItemCmp>().Single(d => d.Item.Id == 12000);
                Assert.True(Engine.RunUntil(() => sword.GetComponentInChildren<Collider2D>().enabled, 120));
                WalkTo(hero, sword.transform.position);
                Action();
                Assert.Equal(12000, weapons.GetWeapon(0).Id);
                Assert.Equal(new KVLib.KeyValue[3], weapons.GetWeapon(0).RandomAbilityDatas);

                // The vending machine as MapSystem places it in its room; the hero walks to it and pays.
                var machine = Object.Instantiate(Resources.Load<GameObject>("map/gunchangeNPC"));
                machine.transform.parent = MapSystem.Instance2.Maps.CurrentRoom.Tilemap.transform;
                machine.transform.position = MapSystem.Instance2.Maps.CurrentRoom.WorldBounds.center;
                Engine.Step();
                WalkTo(hero, machine.transform.position);
                Action();
                Object.FindObjectOfType<Popup>().transform.Find("Panel/Buttons/Button1").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
                Assert.True(Engine.RunUntil(() => drops.GetComponentsInChildren<DropItemCmp>().Any(d => d.Item.ItemType == Item.ItemKind.Ability), 90));
                var drop = drops.GetComponentsInChildren<DropItemCmp>().Single(d => d.Item.ItemType == Item.ItemKind.Ability);
                string name = drop.Item.ItemDataBase.Name;
                var trigger = drop.GetComponentInChildren<Collider2D>();
                Assert.False(trigger.enabled);
                Assert.True(Engine.RunUntil(() => trigger.enabled, 120));

                WalkTo(hero, (Vector2)drop.transform.position + new Vector2(0f, -3f));
                WalkTo(hero, drop.transform.position);
                Action();
                Assert.False(drop.gameObject.activeInHierarchy);
                Assert.Equal(1, GameUI.Instance.AbilityDisplay.SelectedIndex);
                Assert.True(Engine.RunUntil(() => weapons.GetWeapon(0).RandomAbilityDatas[0] != null, 60));
                Assert.Equal(name, weapons.GetWeapon(0).RandomAbilityDatas[0].Key);
                Assert.NotNull(hero.GetComponent<AbilityCmp>().GetAbilityByName(name));
                Assert.NotNull(hero.GetComponent<UnitModifierCmp>().GetModifierByName(name + "_modifier"));

                // A chest that gives an ornament (of the lowest rarity: the ring, bell or bead, each +2 max health) beside the hero: Action opens it, Action takes it.
                var health = hero.Data.FindComponent<Health2>();
                int max = health.Max;
                var chest = ConfigManager.Instance.GetChestObject(new ChestResult(ChestType.wooden, 1, new[] { new ChestItemRequest { ItemKind = Item.ItemKind.Ornament, Probability = 1f } }));
                chest.transform.parent = MapSystem.Instance2.Maps.CurrentRoom.Tilemap.transform;
                chest.transform.position = hero.transform.position + new Vector3(0f, -3f);
                Engine.Step();
                WalkTo(hero, chest.transform.position);
                Action();
                Assert.True(Engine.RunUntil(() => chest.IsUnlock(), 120));
                Action();
                Assert.Equal(0, chest.RemainingItems);
                int ring = weapons.GetOrnament(0).Slot;
                Assert.Contains(ring, new[] { 5, 6, 7 });
                Assert.Equal(max + 2, health.Max);
                Assert.Equal(1, GameUI.Instance.Ornaments.SelectedIndex);

                // A tap on a HUD slot selects it; on the ring's, the charm (8) dropped beside the hero is worn in its place
                // and the ring goes back to the floor, its health with it.
                Transform slots = GameUI.Instance.Ornaments.transform;
                slots.GetChild(3).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
                Assert.Equal(2, GameUI.Instance.Ornaments.SelectedIndex);
                slots.GetChild(1).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
                var charm = MapSystem.Instance2.DropItemManager.DropOrnament((Vector2)hero.transform.position + new Vector2(-3f, 0f), 8);
                Assert.True(Engine.RunUntil(() => charm.GetComponentInChildren<Collider2D>().enabled, 120));
                WalkTo(hero, charm.transform.position);
                Action();
                Assert.Equal(8, weapons.GetOrnament(0).Slot);
                Assert.Equal(max, health.Max);
                Assert.Contains(drops.GetComponentsInChildren<DropItemCmp>(), d => d.Item.Id == ring);
            }
            finally
            {
                CrossPlatformInputManager.SetAxis("Horizontal", 0f);
                CrossPlatformInputManager.SetAxis("Vertical", 0f);
                GameSceneSetup.End();
            }
        }
    }
}
