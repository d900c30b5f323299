/*
 * Row types for two local SQLite tables, owned abilities and owned weapons. Each row pairs an
 * owner id with the item's key under a two-column index that lists the owner first and the key
 * second.
 */
using SQLite4Unity3d;

namespace Rebellion
{
    class AbilityRecord
    {
        private int ownerId;
        private string abilityName;
        [Index("ability_collection_index",1)]
        public int OwnerId { get => ownerId; set => ownerId = value; }
        [Index("ability_collection_index",2)]
        public string AbilityName { get => abilityName; set => abilityName = value; }
    }

    class WeaponRecord
    {
        private int ownerId;
        private int weaponId;
        [Index("weapon_collection_index", 1)]
        public int OwnerId { get => ownerId; set => ownerId = value; }
        [Index("weapon_collection_index", 2)]
        public int WeaponId { get => weaponId; set => weaponId = value; }
    }
}
