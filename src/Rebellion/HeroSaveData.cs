/*
 * Database row for one owned hero, keyed by a slot index and a hero id, holding its level and its
 * item ids. PlayerProfile.AddHero sets the slot index to the owning profile's Id, which is how
 * Load finds the row again. Item ids are stored in the SerializedItemIds JSON column. The ORM
 * ignores the List<int> form, and DeserializeItemIds fills it. The LocalDatabase is fetched once
 * in the constructor. Save hands the row and an orReplace flag, true by default, to
 * LocalDatabase.Insert.
 */
using LitJson;

using SQLite4Unity3d;

using System;

using System.Collections.Generic;



namespace Rebellion

{

    public class HeroSaveData

    {

        public Action<int> OnLevelChanged;



        int heroSlotIndex;

        /// <summary>
        /// HeroSlotIndex is column 1 and HeroId is column 2 of the composite index
        /// player_hero_index.
        /// </summary>
        [Index("player_hero_index" , 1)]

        public int HeroSlotIndex

        {

            get

            {

                return heroSlotIndex;

            }

            set

            {

                heroSlotIndex = value;

            }

        }



        int heroId;

        [Index("player_hero_index" , 2)]

        public int HeroId

        {

            get

            {

                return heroId;

            }

            set

            {

                heroId = value;

            }

        }



        int level;

        public int Level

        {

            get

            {

                return level;

            }

            set

            {

                level = value;

            }

        }



        string serializedItemIds;

        public string SerializedItemIds

        {

            get

            { 

                return serializedItemIds;

            }

            set

            {

                serializedItemIds = value;

            }

        }



        List<int> itemIds;

        [Ignore]

        public List<int> ItemIds

        {

            get

            {

                return itemIds;

            }

            set

            {

                itemIds = value;

            }

        }



        LocalDatabase database;



        public HeroSaveData()

        {

            // Looked up once here, so a LocalDatabase must be obtainable from ModuleLocator before
            // any record is created.
            database = ModuleLocator.Get<LocalDatabase>();

            Level = 0;

            ItemIds = new List<int>();

        }



        public void Save(bool orReplace = true)

        {

            database.Insert(this, orReplace);

        }



        public void DeserializeItemIds()

        {

            // A null JSON column, as on a fresh record, gives an empty list rather than null, so
            // callers can add to ItemIds at once.
            if (SerializedItemIds != null)

            {

                ItemIds = JsonMapper.ToObject<List<int>>(SerializedItemIds);

                return;

            }



            ItemIds = new List<int>();

        }



        void SerializeItemIds()

        {

            if (ItemIds != null)

            {

                SerializedItemIds = JsonMapper.ToJson(ItemIds);

            }

        }

    }

}
