/*
 * Database row for one owned pet, keyed by a slot index (the owning profile's Id) and a pet id. It
 * holds an overall level, a life level and an attack level, all starting at 0. The life and attack
 * levels index upgrade config to produce stat multipliers. TryLevelUp raises the overall level up
 * to a config cap and fires OnLevelUp. Save hands the row to the LocalDatabase fetched at
 * construction.
 */
using SQLite4Unity3d;

using System;



namespace Rebellion

{

    public class PetSaveData

    {

        public Action OnPetRefreshed;

        public Action OnPetSelected ;

        public Action OnLevelUp ;



        int petSlotIndex;

        /// <summary>
        /// PetSlotIndex is column 1 and PetId is column 2 of the composite index player_pet_index.
        /// </summary>
        [Index("player_pet_index", 1)]

        public int PetSlotIndex

        {

            get

            {

                return petSlotIndex;

            }

            set

            {

                petSlotIndex = value;

            }

        }



        int petId;

        [Index("player_pet_index", 2)]

        public int PetId

        {

            get

            {

                return petId;

            }

            set

            {

                petId = value;

            }

        }



        int lifeLevel;

        public int LifeLevel

        {

            get

            {

                return lifeLevel;

            }

            set

            {

                lifeLevel = value;

            }

        }



        int attackLevel;

        public int AttackLevel

        {

            get

            {

                return attackLevel;

            }

            set

            {

                attackLevel = value;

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



        LocalDatabase database;



        public PetSaveData()

        {

            database = ModuleLocator.Get<LocalDatabase>();

            LifeLevel = 0;

            AttackLevel = 0;

            Level = 0;

        }



        public bool TryLevelUp()

        {

            // The level stops at GameConfig.ConfigInt05. At that value nothing changes and no
            // event fires, and a raised level stays in memory until Save.
            if (Level == GameConfig.ConfigInt05)

            {

                return false;

            }



            Level++;



            if (OnLevelUp != null)

            {

                OnLevelUp();

            }



            return true;

        }



        public int ApplyLifeBonus(int life)

        {

            // Level 0 has no table entry, so life is returned unchanged.
            if (LifeLevel == 0)

            {

                return life;

            }

            

            // Level n reads entry n-1 of pet_life, whose percent is an integer. A percent of 20
            // gives 1.2, turning 150 life into 180. The int cast truncates, so 101 becomes 121.
            float multiplier = ((int)ConfigManager.Instance.UpgradeData["pet_life"][LifeLevel - 1]["percent"])/100f + 1;



            life = (int)(life * multiplier);



            return life;

        }



        public float GetAttackMultiplier()

        {

            // Level 0 has no table entry, so the neutral multiplier 1 is returned.
            if (AttackLevel == 0)

            {

                return 1;

            }



            // Same lookup as ApplyLifeBonus but on pet_attack, returned without truncation: a
            // percent of 15 gives 1.15.
            float multiplier = ((int)ConfigManager.Instance.UpgradeData["pet_attack"][AttackLevel - 1]["percent"]) / 100f + 1;



            return multiplier;

        }



        public void Save(bool orReplace = true)

        {

            database.Insert(this, orReplace);

        }

    }

}
