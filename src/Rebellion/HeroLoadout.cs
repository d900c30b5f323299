/*
 * Captures a hero's current setup as plain data: hero, pet and weapon ids, level, ornament counts
 * per slot, ability keys for both weapons and the tarot list. FromHeroData reads these from the
 * unit's scene components in one pass. Int fields stay 0 when a pet or weapon is missing.
 */
using System.Collections.Generic;

namespace Rebellion {
    public class HeroLoadout {
        public int HeroId;
        public int HeroLevel;
        public int PetId;
        public int weapon1Id;
        public int weapon2Id;
        public List<string> Weapon1Abilities;
        public List<string> Weapon2Abilities;
        public Dictionary<string, int> ornamentsDic;
        public List<string> tarotList;
        public static HeroLoadout FromHeroData(Unit2 unit) {
            var normalMode = new HeroLoadout
            {
                HeroId = unit.Rank,
                Weapon1Abilities = new List<string>(),
                Weapon2Abilities = new List<string>(),
            };
            // These components and the SingleStat below are used without null checks, so the unit
            // must carry them.
            HeroCmp heroCmp = unit.GetSceneComponent<HeroCmp>();
            var heroWeaponCmp = unit.GetSceneComponent<HeroWeaponCmp>();
            if (heroCmp.HeroUnit != null) {
                normalMode.PetId = heroCmp.HeroUnit.Rank;
            }
            SingleStat component = unit.FindComponent<SingleStat>();
            normalMode.HeroLevel = component.Value;
            var weapon1 = heroWeaponCmp.GetWeapon(0);
            if (weapon1 != null) {
                normalMode.weapon1Id = weapon1.Id;
            }
            // The second weapon is taken from the first backpack slot. It stays null when the
            // backpack is empty, so weapon2Id remains 0 and Weapon2Abilities stays empty.
            Item.WeaponItem bagWeapon1 = null;
            if (heroWeaponCmp.BackpackWeapons.Count > 0) {
                bagWeapon1 = heroWeaponCmp.GetBackpackWeapon(0);
                normalMode.weapon2Id = bagWeapon1.Id;
            }
            Inventory[] allOrnamentsInEquipSlots = heroWeaponCmp.GetOrnaments();
            normalMode.ornamentsDic = new Dictionary<string, int>();
            // Counts items per slot name and sums when inventories share a slot: counts of 1 and 2
            // under one key give 3. Null or empty inventories add no key.
            foreach (var item in allOrnamentsInEquipSlots) {
                if (item!=null && item.Items.Count > 0) {
                    var key = item.Slot.ToString();
                    if (normalMode.ornamentsDic.ContainsKey(key)) {
                        normalMode.ornamentsDic[key] += item.Items.Count;
                    } else {
                        normalMode.ornamentsDic.Add(key,item.Items.Count);
                    }
                }
            }
            if (weapon1 != null) {
                var abilityDatas = weapon1.RandomAbilityDatas;
                if (abilityDatas != null)
                {
                    // Keeps only keys of non-null entries, in the weapon's order.
                    foreach (var property in abilityDatas) {
                        if (property != null){
                            normalMode.Weapon1Abilities.Add(property.Key);
                        }
                    }
                }
            }
            if (bagWeapon1 != null) {
                var abilityDatas = bagWeapon1.RandomAbilityDatas;
                if (abilityDatas != null)
                {
                    foreach (var property in abilityDatas) {
                        if (property != null) {
                            normalMode.Weapon2Abilities.Add(property.Key);
                        }
                    }
                }
            }
            normalMode.tarotList = heroCmp.GetTarotList();
            return normalMode;
        }
    }
}
