using UnityEngine;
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
    }
}
