/*
 * Holds the single player profile row (device id, stage, currency, energy) together with the
 * player's hero and pet records from the local database. Instance creates the profile on first
 * access and runs Load. Load creates the hero, pet and weapon tables, then copies the first stored
 * profile or inserts a new one for this device. It then gathers the hero and pet rows whose slot
 * index equals this profile's Id, granting starting entries when none exist. AddHero and AddPet
 * save new records and raise their events. The dictionaries stay null until Load runs.
 */
using SQLite4Unity3d;

using System;

using System.Collections.Generic;

using System.Linq;

using UnityEngine;



namespace Rebellion

{

    public class PlayerProfile

    {

        /// <summary>
        /// Handlers receive the profile and the id of the hero or pet just added.
        /// </summary>
        public Action<PlayerProfile, int> OnHeroAdded;

        public Action<PlayerProfile, int> OnPetAdded;



        public Action OnStageAdvanced;

        public Action<PlayerProfile, int> OnCurrencyChanged;



        int id;

        [PrimaryKey]

        [AutoIncrement] // 设置为自增主键

        public int Id

        {

            get

            {

                // 返回Id

                return id;

            }

            set

            {

                id = value;

            }

        }



        string deviceId;

        public string DeviceId

        {

            get

            {

                return deviceId;

            }

            set

            {

                deviceId = value;

            }

        }



        int stageIndex;

        public int StageIndexValue

        {

            get

            {

                return stageIndex;

            }



            set

            {

                stageIndex = value;

            }

        }



        int currency = 0;

        public int Currency

        {

            get

            {

                return currency;

            }



            set

            {

                // Every assignment raises OnCurrencyChanged, even when the value is unchanged,
                // including the one made by CopyFrom during Load.
                currency = value;



                if (OnCurrencyChanged != null)

                {

                    OnCurrencyChanged(this, currency);

                }

            }

        }



        int energy;

        public int Energy

        {

            get

            {

                return energy;

            }

            set

            {

                energy = value;

            }

        }



        Dictionary<int, HeroSaveData> heroes;

        Dictionary<int, PetSaveData> pets;



        static PlayerProfile instance = null;

        public static PlayerProfile Instance

        {

            get

            {

                // The first access constructs and loads, so it reads the database. Later accesses
                // return the same object.
                if (instance == null)

                {

                    instance = new PlayerProfile();

                    instance.Load();

                }



                return instance;

            }



        }

        /*************************** 生命周期函数 ***************************/

        #region



        public PlayerProfile()

        { }



        #endregion



        /*************************** 内部函数 ***************************/

        #region /* Inner Functions */



        void CopyFrom(PlayerProfile source)

        {

            // Fills this instance from the stored row instead of replacing it, so handlers already
            // attached to its events stay attached.
            Id = source.Id;

            DeviceId = source.DeviceId;

            Currency = source.Currency;

            Energy = source.Energy;

            StageIndexValue = source.StageIndexValue;

        }



        #endregion



        /*************************** 外部调用函数 ***************************/

        #region /* Public Methods */



        public void Save()

        {

            // Writes only the profile columns. Hero and pet records are written by their own Save
            // methods.
            ModuleLocator.Get<LocalDatabase>().Update(this, true);

        }



        public void ClearCollections()

        {

            // Only the in-memory dictionaries are emptied. Stored rows remain, and a later Load
            // reads them back.
            heroes.Clear();

            pets.Clear();

        }



        public void Load()

        {

            LocalDatabase database = ModuleLocator.Get<LocalDatabase>();

            database.CreateTable<HeroSaveData>();

            database.CreateTable<PetSaveData>();

            database.CreateTable<WeaponSaveData>();



            // Only the first stored profile row is ever used.
            PlayerProfile saved = database.GetTable<PlayerProfile>().FirstOrDefault();

            if (saved != null)

            {

                CopyFrom(saved);

            }

            else

            {

                // With no stored profile, this instance is tagged with the device's unique
                // identifier and inserted.
                DeviceId = SystemInfo.deviceUniqueIdentifier;

                database.Insert(this, false);

            }



            // HeroSaveData.Save adds a row at each save, as PetSaveData.Save does, so a hero's last row is its latest.
            heroes = database.GetTable<HeroSaveData>().Where( hero => hero.HeroSlotIndex == Id).GroupBy(hero => hero.HeroId).ToDictionary(group => group.Key, group => group.Last());

            // As for pets below: with no stored heroes, every configured hero with UnlockType 0 is granted and saved.
            if (heroes == null || heroes.Count == 0)

            {

                // The dictionary is replaced so that AddHero, called with orReplace false, can
                // fill it.
                heroes = new Dictionary<int, HeroSaveData>();



                foreach( KeyValuePair<int, HeroData> heroEntry in ConfigManager.Instance.GetHeroData().Where( kv => kv.Value.UnlockType == 0 ) )

                {

                    AddHero(heroEntry.Key, false);

                }

            }



            // PetSaveData.Save adds a row at each save (LocalDatabase.Insert never replaces), so a pet's last row is its latest.
            pets = database.GetTable<PetSaveData>().Where( pet => pet.PetSlotIndex == Id).GroupBy(pet => pet.PetId).ToDictionary(group => group.Key, group => group.Last());

            // ToDictionary does not return null, so only the empty case triggers the seeding.
            if (pets == null || pets.Count == 0)

            {

                pets = new Dictionary<int, PetSaveData>();



                foreach( KeyValuePair<int, PetData> petEntry in ConfigManager.Instance.GetPetData().Where( kv => kv.Value.UnlockType == 0 ) )

                {

                    AddPet(petEntry.Key, false);

                }

            }

        }



        /// <summary>
        /// Returns null when the hero is not owned.
        /// </summary>
        public HeroSaveData GetHero(int heroId)

        {

            HeroSaveData hero;

            heroes.TryGetValue(heroId, out hero);

            return hero; //返回查询到的值

        }



        public PetSaveData GetPet(int petId)

        {

            PetSaveData pet;

            pets.TryGetValue(petId, out pet);

            return pet;

        }



        public bool TryAdvanceStage()

        {

            // The stage stops at GameConfig.ConfigInt06, where it neither changes nor raises
            // OnStageAdvanced. The new stage stays in memory until Save.
            if (StageIndexValue == GameConfig.ConfigInt06)

            {

                return false;

            }



            StageIndexValue++;



            if (OnStageAdvanced != null)

            {

                OnStageAdvanced();

            }



            return true;

        }



        public float ApplySpeedBonus(float speed)

        {

            // Stage 0 has no hero_speed entry and leaves speed unchanged.
            if (StageIndexValue == 0) { return speed; }



            var speedData = ConfigManager.Instance.UpgradeData["hero_speed"];



            // Stage n reads entry n-1 of hero_speed, whose speed is a percent: 5 makes 4 into 4.2.
            return speed * (speedData[StageIndexValue - 1]["speed"].ToFloat() / 100f + 1);

        }



        public HeroSaveData AddHero(int heroId, bool orReplace = true)

        {

            // The record takes this profile's Id as its slot index, which is how Load later finds
            // it.
            HeroSaveData hero = new HeroSaveData()

            {

                HeroSlotIndex = Id,

                HeroId = heroId,

            };

            // SerializedItemIds is still null here, so this sets an empty item list.
            hero.DeserializeItemIds();

            hero.Save(orReplace);

            // The indexer replaces any record already held in memory for this hero id.
            heroes[heroId] = hero;



            if (OnHeroAdded != null)

            {

                OnHeroAdded(this, heroId);

            }



            return hero;

        }



        public PetSaveData AddPet(int petId, bool orReplace = true)

        {

            PetSaveData pet = new PetSaveData()

            {

                PetSlotIndex = Id,

                PetId = petId,

            };



            pet.Save(orReplace);

            pets[petId] = pet;



            if (OnPetAdded != null)

            {

                OnPetAdded(this, petId);

            }



            return pet;

        }



        public void UnlockPetsForCost(int majorValue, int minorValue)

        {

            // Only UnlockType 1 pets the player does not already hold are considered. Each match
            // is added with the default orReplace of true, which raises OnPetAdded.
            foreach (KeyValuePair<int, PetData> petEntry in ConfigManager.Instance.GetPetData().Where(kv => kv.Value.UnlockType == 1))

            {

                if (GetPet(petEntry.Key) != null)

                {

                    continue;

                }



                // An UnlockAmount of 312 splits into 3 and 12, so that pet unlocks only for the
                // call (3, 12).
                int unlockAmount = petEntry.Value.UnlockAmount;



                int major = unlockAmount / 100;  // 前

                int minor = unlockAmount % 100;  // 后



                // 如果需要解锁，那么解锁这个宠物

                if (majorValue == major && minorValue == minor)

                {

                    AddPet(petEntry.Key);

                    Debug.Log("Unlock pet " + petEntry.Key);

                }

            }

        }



        public List<int> GetHeroIds()

        {

            // Returns a separate list, so callers can add heroes while iterating it.
            return heroes.Keys.ToList<int>();

        }



        #endregion

    }

}
