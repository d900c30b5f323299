/*
 * Database row linking a weapon item id to a slot index. PlayerProfile.Load creates its table, and
 * both properties form the composite index player_weapon_index, slot first.
 */
using SQLite4Unity3d;

using System;



namespace Rebellion

{

    public class WeaponSaveData

    {

        int weaponSlotIndex;

        [Index("player_weapon_index" , 1)]

        public int WeaponSlotIndex

        {

            get

            {

                return weaponSlotIndex;

            }

            set

            {

                weaponSlotIndex = value;

            }

        }



        int weaponItemId;

        [Index("player_weapon_index", 2)]

        public int WeaponItemId

        {

            get

            {

                return weaponItemId;

            }

            set

            {

                weaponItemId = value;

            }

        }

    }

}
