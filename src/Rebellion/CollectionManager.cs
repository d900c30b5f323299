/*
 * Keeps the player's collection of abilities, weapons and creep kill records, and counts
 * achievement progress. The constructor loads ability and weapon ownership from the local SQLite
 * tables into dictionaries, and each newly gained item is written straight back with Insert. Creep
 * records come in through SetCreeps; new kills are queued in a pending map that
 * SubmitPendingCreeps sends to PlayerData. The Track methods turn game events into
 * CheckAchievement calls on a local id-to-count map. LoadAchievements fills that map from
 * PlayerData, and SyncAchievements pushes higher values back and then reloads.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Rebellion
{
    public class CollectionManager : GameModule
    {
        /// <summary>
        /// Keyed by AbilityName and mirroring the AbilityRecord table, so HasAbility answers
        /// without a database query.
        /// </summary>
        private Dictionary<string, AbilityRecord> abilities = new Dictionary<string, AbilityRecord>();
        /// <summary>
        /// Keyed by WeaponId and mirroring the WeaponRecord table, so HasWeapon answers without a
        /// database query.
        /// </summary>
        private Dictionary<int, WeaponRecord> weapons = new Dictionary<int, WeaponRecord>();
        /// <summary>
        /// Creep records supplied by SetCreeps; IsCreepOwned, IsCreepLocked and GetCreepState read
        /// only this map.
        /// </summary>
        private Dictionary<int, CreepRecord> showedCreeps = new Dictionary<int, CreepRecord>();
        /// <summary>
        /// Records with kills not yet sent to PlayerData; emptied only when SubmitPendingCreeps
        /// gets a successful result.
        /// </summary>
        private Dictionary<int, CreepRecord> newCreeps = new Dictionary<int, CreepRecord>();

        /// <summary>
        /// Achievement id to progress count, seeded by LoadAchievements and raised by
        /// CheckAchievement.
        /// </summary>
        private Dictionary<int, int> achievementDic = new Dictionary<int, int>();

        public CollectionManager()
        {
            var dbm = ModuleLocator.Get<LocalDatabase>();
            // The tables are created first so that the reads below have tables to query on a new
            // database.
            dbm.CreateTable<AbilityRecord>();
            dbm.CreateTable<WeaponRecord>();

            // Every row of each table is loaded, whatever its OwnerId; when two rows share a key,
            // the later one overwrites the earlier in the dictionary.
            var abilityList = dbm.GetTable<AbilityRecord>();
            foreach (var item in abilityList)
            {
                abilities[item.AbilityName] = item;
            }

            var weaponList = dbm.GetTable<WeaponRecord>();
            foreach (var item in weaponList)
            {
                weapons[item.WeaponId] = item;
            }
        }

        /// <summary>
        /// Coroutine body: after delaySeconds of scaled game time it calls method once. It does
        /// nothing until a MonoBehaviour runs it with StartCoroutine.
        /// </summary>
        public static IEnumerator<WaitForSeconds> DelayedInvoke(Action method, float delaySeconds)
        {
            yield return new WaitForSeconds(delaySeconds);
            method();
        }

        /// <summary>
        /// Records one player kill of creep key. A creep already pending gets one more kill on its
        /// record. A creep found only in showedCreeps has that same record object queued and
        /// incremented, so the change also shows through showedCreeps. Any other creep gets a new
        /// record queued but not added to showedCreeps, so IsCreepOwned stays false for it until
        /// SetCreeps supplies a map that contains it.
        /// </summary>
        public void IncrementCreep(int key)
        {
            if (newCreeps.ContainsKey(key))
            {
                newCreeps[key].AddPlayerKills(1);
                return;
            }
            if (showedCreeps.ContainsKey(key))
            {
                newCreeps[key] = showedCreeps[key];
                newCreeps[key].AddPlayerKills(1);
                return;
            }
            var data = new CreepRecord(key, false, 1, 0);
            newCreeps[key] = data;
        }

        public bool IsCreepOwned(int key)
        {
            return showedCreeps.ContainsKey(key);
        }

        /// <summary>
        /// A creep missing from showedCreeps counts as locked; for a creep that is present, the
        /// result is its IsDiscovered flag.
        /// </summary>
        public bool IsCreepLocked(int key)
        {
            if (!showedCreeps.ContainsKey(key))
            {
                return true;
            }
            return showedCreeps[key].IsDiscovered;
        }

        /// <summary>
        /// Returns null for a creep not in showedCreeps, so callers must check the result before
        /// using it.
        /// </summary>
        public CreepRecord GetCreepState(int keyID)
        {
            CreepRecord item;
            if (showedCreeps.TryGetValue(keyID,out item))
            {
                return item;
            }
            return null;
        }

        /// <summary>
        /// Stores the caller's dictionary itself, not a copy, so kills later added through
        /// IncrementCreep change record objects the caller still holds.
        /// </summary>
        public void SetCreeps(Dictionary<int, CreepRecord> _showedCreeps)
        {
            showedCreeps = _showedCreeps;
        }

        /// <summary>
        /// Does nothing when no kills are pending. The pending map is cleared only inside the
        /// callback when success is true. After a failure the same records stay queued and are sent
        /// again, together with any further kills, on the next call.
        /// </summary>
        public void SubmitPendingCreeps()
        {
            if(newCreeps.Count == 0)
            {
                return;
            }
            ModuleLocator.Get<PlayerData>().UpdateMonsters(newCreeps, success => { if (success) { newCreeps.Clear(); } });
        }

        /// <summary>
        /// Task progress is counted before the ownership check, so every call for a quality 2 or 3
        /// weapon advances its task, even when the weapon is already owned. Only an unowned weapon
        /// is added to the dictionary and inserted as a new database row.
        /// </summary>
        public void AddWeapon(int weaponKey)
        {
            var weaponData = ConfigManager.Instance.GetWeaponData(weaponKey);
            // Quality 2 advances task 6 and quality 3 advances task 5; any other quality advances
            // no task.
            if(weaponData.Quality == 2)
            {
                ModuleLocator.Get<PlayerData>().UpdateTaskProgress(6,1);
            }
            else if(weaponData.Quality == 3)
            {
                ModuleLocator.Get<PlayerData>().UpdateTaskProgress(5,1);
            }
            if (weapons.ContainsKey(weaponKey))
            {
                return;
            }
            var weapon = new WeaponRecord
            {
                OwnerId = PlayerProfile.Instance.Id,
                WeaponId = weaponKey
            };
            // The dictionary is updated together with the insert, so HasWeapon reports the weapon
            // as owned straight away.
            weapons[weaponKey] = weapon;
            ModuleLocator.Get<LocalDatabase>().Insert(weapon, true);
        }

        public bool HasWeapon(int weaponKey)
        {
            return weapons.ContainsKey(weaponKey);
        }

        /// <summary>
        /// Adds each ability once; a repeated key returns early without touching the database or
        /// the session flag.
        /// </summary>
        public void AddAbility(string key)
        {
            if (abilities.ContainsKey(key))
            {
                return;
            }
            var ability = new AbilityRecord
            {
                OwnerId = PlayerProfile.Instance.Id,
                AbilityName = key
            };
            abilities[key] = ability;
            ModuleLocator.Get<LocalDatabase>().Insert(ability, true);
            // Marks the current session archive as having gained an ability; TrackStageClear reads
            // this flag to decide whether achievement 103 is checked.
            ModuleLocator.Get<GameSessionManager>().Archive.useWeaponAbility = true;
        }

        public bool HasAbility(string key)
        {
            return abilities.ContainsKey(key);
        }

        /// <summary>
        /// Stage ids 45, 46 and 47 advance tasks 8, 9 and 10 by one each, in that order; any other
        /// stage id changes nothing.
        /// </summary>
        public void GrantStageReward(int stageId)
        {
            switch (stageId)
            {
            case 45:
                ModuleLocator.Get<PlayerData>().UpdateTaskProgress(8,1);
                break;
            case 46:
                ModuleLocator.Get<PlayerData>().UpdateTaskProgress(9,1);
                break;
            case 47:
                ModuleLocator.Get<PlayerData>().UpdateTaskProgress(10,1);
                break;
            default:
                break;
            }
        }

        /// <summary>
        /// Maps a battle skill id to one achievement; skills 50002 and 50010 also check a per-creep
        /// achievement for seven creep ids. For example, skillId 50010 with creepId 10003 checks 72
        /// and then 78. An unknown skill id checks nothing in the switch, but isBoss still checks
        /// 99. Progress stays in the local map until SyncAchievements next runs.
        /// </summary>
        public void TrackBattleEvent(int skillId, int creepId, bool isBoss = false, bool isBombBoss = false, bool beelzebub = false)
        {
            switch (skillId)
            {
                case 50004:
                    CheckAchievement(63);
                    break;
                case 50005:
                    CheckAchievement(66);
                    break;
                case 50006:
                    CheckAchievement(65);
                    break;
                case 50007:
                    CheckAchievement(64);
                    break;
                case 50001:
                    CheckAchievement(67);
                    break;
                case 50000:
                    CheckAchievement(70);
                    break;
                case 50008:
                    CheckAchievement(69);
                    break;
                case 50009:
                    CheckAchievement(68);
                    break;
                case 50002:
                    CheckAchievement(71);
                    switch (creepId)
                    {
                        case 10000:
                            CheckAchievement(73);
                            break;
                        case 10002:
                            CheckAchievement(75);
                            break;
                        case 10003:
                            CheckAchievement(77);
                            break;
                        case 10001:
                            CheckAchievement(79);
                            break;
                        case 10005:
                            CheckAchievement(81);
                            break;
                        case 10006:
                            CheckAchievement(83);
                            break;
                        case 10009:
                            CheckAchievement(85);
                            break;
                    }
                    break;
                case 50010:
                    CheckAchievement(72);
                    switch (creepId)
                    {
                    case 10000:
                        CheckAchievement(74);
                        break;
                    case 10002:
                        CheckAchievement(76);
                        break;
                    case 10003:
                        CheckAchievement(78);
                        break;
                    case 10001:
                        CheckAchievement(80);
                        break;
                    case 10005:
                        CheckAchievement(82);
                        break;
                    case 10006:
                        CheckAchievement(84);
                        break;
                        case 10009:
                            CheckAchievement(86);
                            break;
                    }
                    break;
            }

            if(isBoss)
            {
                CheckAchievement(99);
            }
        }

        /// <summary>
        /// Checks the creep's achievement for the current mode: creepId 10002 gives 105 in Hard
        /// mode and 88 otherwise, and creeps outside the six cases give none. It then checks five
        /// achievements on every clear, then the two session conditions, and finally pushes the
        /// whole local map with SyncAchievements.
        /// </summary>
        public void TrackStageClear(int creepId)
        {
            bool isHard = GameController.Instance.GameMode == GameMode.Hard;

            int temp = 0;

            switch (creepId)
            {
                case 10000:
                    if(isHard)
                    {
                        temp = 104;
                    }
                    else
                    {
                        temp = 87;
                    }
                    CheckAchievement(temp);
                    break;
                case 10002:
                    if (isHard)
                    {
                        temp = 105;
                    }
                    else
                    {
                        temp = 88;
                    }
                    CheckAchievement(temp);
                    break;
                case 10001:
                    if (isHard)
                    {
                        temp = 106;
                    }
                    else
                    {
                        temp = 89;
                    }
                    CheckAchievement(temp);
                    break;
                case 10003:
                    if (isHard)
                    {
                        temp = 107;
                    }
                    else
                    {
                        temp = 90;
                    }
                    CheckAchievement(temp);
                    break;
                case 10006:
                    if (isHard)
                    {
                        temp = 108;
                    }
                    else
                    {
                        temp = 91;
                    }
                    CheckAchievement(temp);
                    break;
                case 10005:               
                    if (isHard)
                    {
                        temp = 109;
                    }
                    else
                    {
                        temp = 92;
                    }
                    CheckAchievement(temp);
                    break;
            }

            // Checked on every clear, whatever the creep.
            CheckAchievement(93);
            CheckAchievement(94);
            CheckAchievement(95);
            CheckAchievement(97);
            CheckAchievement(98);

            // From the session archive: taking no damage checks 102, and gaining no ability this
            // session (AddAbility sets useWeaponAbility) checks 103.
            var userInfo = ModuleLocator.Get<GameSessionManager>().Archive;
            if (!userInfo.beHurt)
            {
                CheckAchievement(102);
            }
            if(!userInfo.useWeaponAbility)
            {
                CheckAchievement(103);
            }

            // Among the Track methods only this one syncs, so progress recorded by the others
            // stays local until SyncAchievements next runs.
            SyncAchievements();
        }

        public void TrackAction19()
        {
            CheckAchievement(19);
        }

        public void TrackAction27()
        {
            CheckAchievement(27);
        }

        public void TrackAction23()
        {
            CheckAchievement(23);
        }

        public void TrackAction20()
        {
            CheckAchievement(20);
        }

        public void TrackActions25And26()
        {
            CheckAchievement(25);
            CheckAchievement(26);
        }

        /// <summary>
        /// Adds the same kills count to each of five achievements; CheckAchievement caps each one
        /// at its own target once its id is in the map.
        /// </summary>
        public void TrackActions28To32(int kills)
        {
            CheckAchievement(28, kills);
            CheckAchievement(29, kills);
            CheckAchievement(30, kills);
            CheckAchievement(31, kills);
            CheckAchievement(32, kills);
        }
 
        /// <summary>
        /// Checks four achievements on every call, then achievements for groups of weaponId values,
        /// then ones picked from the config data that GetWeaponData returns for skillId. Some ids
        /// reach several checks: weaponId 10040 with a skill of category 9 whose type is not 1
        /// checks 45, then 59, 61 and 60.
        /// </summary>
        public void TrackUnitAction(int weaponId, int skillId)
        {
            CheckAchievement(33);
            CheckAchievement(34);
            CheckAchievement(35);
            CheckAchievement(36);
            switch (weaponId)
            {
                case 10018:
                case 10055:
                case 10064:
                    CheckAchievement(37);
                    CheckAchievement(38);
                    break;
                case 10071:
                    CheckAchievement(39);
                    CheckAchievement(40);
                    CheckAchievement(46);
                    break;
                case 10022:
                case 10085:
                    CheckAchievement(41);
                    CheckAchievement(42);
                    CheckAchievement(62);
                    break;
                case 10026:
                case 10078:
                    CheckAchievement(43);
                    CheckAchievement(44);
                    CheckAchievement(62);
                    break;
                case 10000:
                case 10004:
                case 10007:
                case 10040:
                case 10048:
                    CheckAchievement(45);
                    break;
                case 10089:
                case 10090:
                    CheckAchievement(45);
                    CheckAchievement(57);
                    break;
                case 10015:
                case 10016:
                case 10032:
                case 10034:
                case 10050:
                case 10051:
                case 10072:
                case 10093:
                case 10094:
                    CheckAchievement(46);
                    break;
                case 10035:
                case 10060:
                case 10063:
                case 10073:
                    CheckAchievement(55);
                    break;
                case 10001:
                    CheckAchievement(56);
                    break;
                case 10057:
                case 10058:
                case 10091:
                case 10092:
                case 10099:
                    CheckAchievement(57);
                    break;
                case 10019:
                case 10053:
                case 10079:
                    CheckAchievement(58);
                    break;
                case 10028:
                case 10036:
                case 10037:
                case 10038:
                case 10039:
                case 10042:
                case 10044:
                case 10045:              
                case 10046:
                case 10059:
                case 10062:
                case 10075:
                case 10076:
                case 10077:
                    CheckAchievement(62);
                    break;
                case 19902:
                    CheckAchievement(14);
                    CheckAchievement(15);
                    break;
            }

            var data = ConfigManager.Instance.GetWeaponData(skillId);
            // A WeaponType of 1 checks 47 and 48 and skips the category switch; categories other
            // than 5, 10, 2 and 9 check nothing here.
            if(data.WeaponType == 1)
            {
                CheckAchievement(47);
                CheckAchievement(48);
            }
            else
            {
                switch (data.Category)
                {
                    case 5:
                        CheckAchievement(49);
                        CheckAchievement(50);
                        break;
                    case 10:
                        CheckAchievement(51);
                        CheckAchievement(52);
                        break;
                    case 2:
                        CheckAchievement(53);
                        CheckAchievement(54);
                        break;
                    case 9:
                        CheckAchievement(59);
                        CheckAchievement(61);
                        if(weaponId == 10040 || weaponId == 10065)
                        {
                            CheckAchievement(60);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Adds count to the progress of achievement id. A first sighting stores count as it is,
        /// without reading the definition or capping it. A known id grows only while it is below
        /// the definition's Count and is then clamped: with Count 10, stored 8 and count 5, the sum
        /// 13 is clamped to 10, and later calls leave it at 10. Unseen ids start from count, not
        /// from the stored value, so LoadAchievements has to run first for progress to build on
        /// what PlayerData holds.
        /// </summary>
        private void CheckAchievement(int id, int count = 1)
        {
            if(achievementDic.ContainsKey(id))
            {
                var data = AchievementManager.Instance.GetDef(id);
                if(achievementDic[id] < data.Count)
                {
                    achievementDic[id] += count;
                    if (achievementDic[id] > data.Count)
                    {
                        achievementDic[id] = data.Count;
                    }
                }

            }
            else
            {
                achievementDic.Add(id,count);
            }

        }

        /// <summary>
        /// Collects each local entry that PlayerData lacks or holds at a lower value. For example,
        /// local 5 against stored 3 is sent, but local 3 against stored 5 is not, so a sync never
        /// lowers stored progress. When no entry qualifies, nothing is sent and nothing is
        /// reloaded.
        /// </summary>
        public void SyncAchievements()
        {
            var result = new Dictionary<int, int>();

            var userDic = ModuleLocator.Get<PlayerData>().GetAchievementValues();

            foreach (var item in achievementDic)
            {
                bool isNewOrHigher = false;
                if (!userDic.ContainsKey(item.Key))
                {
                    isNewOrHigher = true;
                }
                else
                {
                    if (item.Value > userDic[item.Key])
                    {
                        isNewOrHigher = true;
                    }
                }
                if (isNewOrHigher)
                {
                    result.Add(item.Key, item.Value);
                }
            }
            if (result.Count > 0)
            {
                // After the update, the local map is rebuilt from PlayerData so that both hold the
                // same counts.
                ModuleLocator.Get<PlayerData>().SetAchievements(result, () => {
                    LoadAchievements();
                });
            }
        }

        /// <summary>
        /// Replaces the local map with a copy of PlayerData's achievement values; entries that
        /// exist only in the local map are dropped.
        /// </summary>
        public void LoadAchievements()
        {
            achievementDic.Clear();
            var userDic = ModuleLocator.Get<PlayerData>().GetAchievementValues();

            foreach (var item in userDic)
            {
                achievementDic.Add(item.Key,item.Value);
            }
        }
    }
}
