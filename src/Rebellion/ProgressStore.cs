/*
 * Keeps the player's achievement counters, received flags and hero exchange unlock states in three
 * dictionaries, which are loaded from local SQLite tables when the object is built. Point balances
 * go straight to the database instead. Setters change or create a record under syncLock and mark
 * it for writing through IsIgnored or IsDirty. StartBackgroundSave later runs SaveDirtyRecords on
 * a new thread, which inserts each marked record and clears its mark under the same lock. Getters
 * read without the lock and return 0 or false for unknown ids.
 */
using Rebellion;
using System.Collections.Generic;
using System.Threading;
using SQLite4Unity3d;
using UnityEngine;

namespace Rebellion
{
    /// <summary>
    /// 成就进度，数据存储
    /// </summary>
    public class ProgressStore : GameModule
    {

        //用户当前计数列表 key AchievementPlayerRecord.PlayerTypeKey
        private Dictionary<string, AchievementPlayerRecord> counters = new Dictionary<string, AchievementPlayerRecord>();
        //用户当前领取状态列表 key AchievementReceiveRecord.PlayerId
        private Dictionary<int, AchievementReceiveRecord> receiveRecords = new Dictionary<int, AchievementReceiveRecord>()
        { };
        //用户当前兑换解锁列表 key ExchangeUnlockState.ItemId
        private Dictionary<int, ExchangeUnlockState> unlockStates = new Dictionary<int, ExchangeUnlockState>();

        /// <summary>
        /// The setters and SaveDirtyRecords take this lock, so the worker thread never walks a
        /// dictionary while a setter changes it. The Get methods read without it.
        /// </summary>
        private object syncLock = new object();

        public ProgressStore()
        {
            //初始化 读取数据
            LocalDatabase sQLite = ModuleLocator.Get<LocalDatabase>();

            // The tables are created before any GetTable call so the reads below have tables to
            // query. PlayerPoints is created here too because GetPoints, at the end of the
            // constructor, reads it.
            sQLite.CreateTable<AchievementPlayerRecord>();
            sQLite.CreateTable<AchievementReceiveRecord>();
            sQLite.CreateTable<ExchangeUnlockState>();
            sQLite.CreateTable<PlayerPoints>();

            foreach (AchievementPlayerRecord i in sQLite.GetTable<AchievementPlayerRecord>())
            {
                // Entries are keyed by PlayerTypeKey, so if two rows share a key, the one read
                // last wins.
                counters[i.PlayerTypeKey] = i;
            }

            foreach (AchievementReceiveRecord i in sQLite.GetTable<AchievementReceiveRecord>())
            {
                // Entries are keyed by the record's PlayerId, which SetFlag fills with the id it
                // is given.
                receiveRecords[i.PlayerId] = i;
            }


            foreach (ExchangeUnlockState i in sQLite.GetTable<ExchangeUnlockState>())
            {
                unlockStates[i.ItemId] = i;
            }

            //按已拥有的英雄初始化兑换解锁状态
            foreach (HeroData data in ConfigManager.Instance.GetHeroData().Values)
            {
                ExchangeUnlockState temp = new ExchangeUnlockState()
                {
                    OwnerId = PlayerProfile.Instance.Id,
                    ItemId = data.Id,
                    IsUnlocked = PlayerProfile.Instance.GetHero(data.Id) != null,
                    IsDirty = false,
                };
                unlockStates[data.Id] = temp;
            }
            // Energy holds a copy of the stored balance, and SavePoints updates it after each
            // write.
            PlayerProfile.Instance.Energy = GetPoints();
        }

        #region 资源解锁
        /// <summary>
        /// 获取用户此key的计数
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public int GetCounter(string key)
        {
            AchievementPlayerRecord temp;
            if (counters.TryGetValue(key, out temp))
            {
                return temp.Value;
            }
            else
            {
                // A missing key reads as 0, the same as a counter that was never incremented.
                return 0;
            }
        }

        /// <summary>
        /// 设置用户此key的计数
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void SetCounter(string key,int value)
        {
            lock (syncLock)
            {
            //先清除之前的key
            if (counters.ContainsKey(key))
            {
                Debug.Log("Remover old key = "+ key);
                // Removing and then re-adding replaces the whole record with a new object, and the
                // new one is marked for the next save.
                counters.Remove(key);
            }
            AchievementPlayerRecord playerWithResourceUnlockData = new AchievementPlayerRecord()
            {
                PlayerType = PlayerProfile.Instance.Id,
                PlayerTypeKey = key,
                Value = value,
                IsIgnored = true,
            };
            counters[key] = playerWithResourceUnlockData;
            }
        }

        /// <summary>
        /// 增加用户此key的计数
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void AddCounter(string key,int value)
        {
            lock (syncLock)
            {
            // A zero delta returns before anything is created or marked, so no empty record is
            // saved for a new key.
            if (value == 0) return;
            AchievementPlayerRecord temp;
            if (counters.TryGetValue(key, out temp))
            {
                // For example, a stored Value of 3 with value 2 becomes 5 and is marked. A new key
                // starts at value itself.
                temp.Value += value;
                temp.IsIgnored = true;
            }
            else
            {
                temp = new AchievementPlayerRecord()
                {
                    PlayerType = PlayerProfile.Instance.Id,
                    PlayerTypeKey = key,
                    Value = value,
                    IsIgnored = true,
                };
                counters[key] = temp;
            }
            }
        }
        #endregion

        #region 英雄奖杯成就解锁
        /// <summary>
        /// 此Id的标记是否已设置
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool IsFlagSet(int id)
        {
            AchievementReceiveRecord temp;
            if (receiveRecords.TryGetValue(id, out temp))
            {
                return temp.IsReceived;
            }
            else
            {
                // An id with no record reads as not set.
                return false;
            }
        }

        /// <summary>
        /// 设置此Id的标记状态
        /// </summary>
        /// <param name="id"></param>
        /// <param name="flag"></param>
        public void SetFlag(int id, bool flag)
        {
            lock (syncLock)
            {
            AchievementReceiveRecord temp;
            if (receiveRecords.TryGetValue(id, out temp))
            {
                temp.IsReceived = flag;
                temp.IsIgnored = true;
            }
            else
            {
                temp = new AchievementReceiveRecord()
                {
                    AchievementId = PlayerProfile.Instance.Id,
                    PlayerId = id,
                    IsReceived = flag,
                    IsIgnored = true,
                };
                receiveRecords[id] = temp;
            }
            }
        }
        #endregion

        #region 英雄奖杯成就兑换
        /// <summary>
        /// 英雄奖杯成就是否已经兑换解锁
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool IsUnlocked(int id)
        {
            ExchangeUnlockState temp;
            if (unlockStates.TryGetValue(id, out temp))
            {
                return temp.IsUnlocked;
            }
            else
            {
                // Ids missing from the map read as locked. That covers any item that is neither a
                // config hero nor ever passed to SetUnlocked.
                return false;
            }
        }

        /// <summary>
        /// 设置兑换状态
        /// </summary>
        /// <param name="id"></param>
        /// <param name="unlocked"></param>
        public void SetUnlocked(int id, bool unlocked)
        {
            lock (syncLock)
            {
            ExchangeUnlockState temp;
            if (unlockStates.TryGetValue(id, out temp))
            {
                temp.IsUnlocked = unlocked;
                // Marking the record dirty makes the next background save write this row.
                temp.IsDirty = true;
            }
            else
            {
                temp = new ExchangeUnlockState()
                {
                    OwnerId = PlayerProfile.Instance.Id,
                    ItemId = id,
                    IsUnlocked = unlocked,
                    IsDirty = true,
                };
                unlockStates[id] = temp;
            }
            }
        }
        #endregion

        #region 绿币
        /// <summary>
        /// 获取当前用户的绿币数量
        /// </summary>
        /// <returns></returns>
        public int GetPoints()
        {
            // Each call reads the table from the database, not from memory, and returns the Points
            // of the first row whose OwnerId matches the current profile. With no such row the
            // balance is 0.
            foreach (PlayerPoints i in ModuleLocator.Get<LocalDatabase>().GetTable<PlayerPoints>())
            {
                if (i.OwnerId == PlayerProfile.Instance.Id)
                {
                    return i.Points;
                }
            }
            return 0;
        }


        /// <summary>
        /// 设置当前用户的绿币数量
        /// </summary>
        /// <param name="value"></param>
        public void SavePoints(int value)
        {
            LocalDatabase sQLite = ModuleLocator.Get<LocalDatabase>();

            PlayerPoints greenMoneyData = new PlayerPoints();
            greenMoneyData.OwnerId = PlayerProfile.Instance.Id;
            greenMoneyData.Points = value;
            // The write happens at once on the calling thread, unlike the dictionaries, which wait
            // for StartBackgroundSave.
            sQLite.Insert(greenMoneyData, true);

            //这里因为刷新Shop显示频繁 还是要用个临时变量去保存一下，一开始初始化进去把

            PlayerProfile.Instance.Energy = value;
        }

        public void AddPoints(int value)
        {
            if (value == 0)
            {
                return;
            }
            // This reads and rewrites through the database: with a stored 100 and value -30,
            // SavePoints receives 70. A zero delta skips the database write and the Energy update.
            SavePoints(GetPoints() + value);
        }

        #endregion

        #region 数据库相关

        /// <summary>
        /// 数据库同步
        /// </summary>
        public void StartBackgroundSave()
        {
            // Each call starts a new thread running SaveDirtyRecords and returns at once without
            // waiting for the writes.
            Thread myThread = new Thread(SaveDirtyRecords);
            myThread.Start();
        }

        private void SaveDirtyRecords()
        {
            int sync = 0;
            LocalDatabase sQLite = ModuleLocator.Get<LocalDatabase>();

            // Holding syncLock for the whole pass stops setters from changing a dictionary
            // mid-iteration. It also stops them from marking a record between its insert and its
            // flag clear, which would lose that change.
            lock (syncLock)
            {
            // 计数列表
            foreach (KeyValuePair<string, AchievementPlayerRecord> i in counters)
            {
                if (i.Value.IsIgnored)
                {
                    sQLite.Insert(i.Value, true);
                    // The mark is cleared only after the insert call returns.
                    i.Value.IsIgnored = false;
                    sync++;
                }
            }

            //英雄奖杯成就解锁列表
            foreach (KeyValuePair<int, AchievementReceiveRecord> i in receiveRecords)
            {
                if (i.Value.IsIgnored)
                {
                    sQLite.Insert(i.Value, true);
                    i.Value.IsIgnored = false;
                    sync++;
                }
            }

            //英雄奖杯成就兑换列表
            foreach (KeyValuePair<int, ExchangeUnlockState> i in unlockStates)
            {
                if (i.Value.IsDirty)
                {
                    sQLite.Insert(i.Value, true);
                    i.Value.IsDirty = false;
                    sync++;
                }
            }
            }
        }
        /// <summary>
        /// Drops and recreates all four tables, then empties the dictionaries. PlayerProfile.Energy
        /// keeps its last value, and hero unlock states are rebuilt only by the constructor.
        /// </summary>
        public void ResetAll()
        {
            LocalDatabase sQLite = ModuleLocator.Get<LocalDatabase>();
            sQLite.DropTable<AchievementPlayerRecord>();
            sQLite.DropTable<AchievementReceiveRecord>();
            sQLite.DropTable<ExchangeUnlockState>();
            sQLite.DropTable<PlayerPoints>();
            sQLite.CreateTable<AchievementPlayerRecord>();
            sQLite.CreateTable<AchievementReceiveRecord>();
            sQLite.CreateTable<ExchangeUnlockState>();
            sQLite.CreateTable<PlayerPoints>();
            counters.Clear();
            receiveRecords.Clear();
            unlockStates.Clear();
        }
        #endregion

    }
}
