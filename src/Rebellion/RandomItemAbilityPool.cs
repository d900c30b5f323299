/*
 * Keeps the player's random item abilities sorted into three id lists, unlocked, open and unknown,
 * and draws random ability config entries from the unlocked ids. RefreshAbilities must run first,
 * because it rebuilds all three lists from the config keys and player data. The draw methods
 * narrow the unlocked ids by type through GetFilterItemAblities, by banned groups or by weights,
 * then look each chosen id back up in config. UnlockAbility moves an id from open to unlocked, and
 * GetEntryAt presents the three lists as one index range in unlocked, open, unknown order.
 */
using System.Collections.Generic;
using KVLib;
using Utils;
using UnityEngine;

namespace Rebellion
{
    public sealed class RandomItemAbilityPool : Singleton<RandomItemAbilityPool>
    {
        /// <summary>
        /// Returns the live list, so a caller that modifies it changes the pool itself.
        /// </summary>
        public List<int> UnlockedAbilityIds
        {
            get
            {
                return _unlocks;
            }
        }

        public List<int> UnknownAbilityIds
        {
            get
            {
                return _locks;
            }
        }

        public List<int> OpenAbilityIds
        {
            get
            {
                return _opens;
            }
        }

        /// <summary>
        /// Matches the index range GetEntryAt can resolve to a real id.
        /// </summary>
        public int TotalCount
        {
            get
            {
                return _opens.Count + _unlocks.Count + _locks.Count;
            }
        }

        public int UnlockedCount
        {
            get
            {
                return _unlocks.Count;
            }
        }

        private List<int> _unlocks = new List<int>();
        private List<int> _locks = new List<int>();
        private List<int> _opens = new List<int>();

        /// <summary>
        /// Clears and refills all three lists, so ids unlocked through UnlockAbility since the last
        /// refresh are placed again by the rules below.
        /// </summary>
        public void RefreshAbilities()
        {
            var mb = ModuleLocator.Get<PlayerData>();
            var randomIaKeys = ConfigManager.Instance.GetRandomItemAbilitiesKeys();

            _unlocks.Clear();
            _opens.Clear();
            _locks.Clear();

            var pickupIas = mb.OwnedComponentIds;
            foreach (var iaKey in randomIaKeys)
            {
                var iaKv = ConfigManager.Instance.GetRandomItemAbilityByName(iaKey);
                int iaId = iaKv["Id"].GetInt();
                int unlockType = iaKv["UnlockType"].GetInt();
                int heroOpen = iaKv["HeroOpen"].GetInt();

                bool isAdded = false;
                // Unlock type 0 is unlocked whether or not the player owns it.
                if (unlockType == 0)
                {
                    _unlocks.Add(iaId);
                    isAdded = true;
                }

                if (!isAdded)
                {
                    // Owned ids of any other type are unlocked; unlocked adds have no duplicate
                    // check, unlike open and unknown.
                    if (pickupIas.Contains(iaId))
                    {
                        _unlocks.Add(iaId);
                        isAdded = true;
                    }
                    else
                    {
                        // Only unlock type 3 can become open, and only when IsRequirementMet
                        // accepts its HeroOpen value; any other id that is not owned ends up
                        // unknown.
                        if (unlockType == 3 && mb.IsRequirementMet(heroOpen) && !_opens.Contains(iaId))
                        {
                            _opens.Add(iaId);
                            isAdded = true;
                        }
                        if (!isAdded && !_locks.Contains(iaId))
                        {
                            _locks.Add(iaId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks open ids against ComponentCardIds, a different collection from the
        /// OwnedComponentIds used in RefreshAbilities.
        /// </summary>
        public bool HasOpenAbilityOwned()
        {
            var mb = ModuleLocator.Get<PlayerData>();

            for (int i = 0; i < _opens.Count; i++)
            {
                int id = _opens[i];
                if (mb.ComponentCardIds.Contains(id))
                    return true;
            }

            return false;
        }

        #region GetRandomItemAbilities
        public string RandomUnlockedAbilityKey()
        {
            // Takes the first id SampleList returns from the unlocked list and looks up its config
            // key.
            var iIds = RandomHelper.SampleList(_unlocks, 1);
            return ConfigManager.Instance.GetRandomItemAbilityById(iIds[0]).Key;
        }

        public int RandomUnlockedAbilityId()
        {
            var iIds = RandomHelper.SampleList(_unlocks, 1);
            return iIds[0];
        }

        public List<KeyValue> DrawAbilities(int count)
        {
            // Returns null for counts below 1; otherwise one config entry per id that SampleList
            // returns from the unlocked list.
            if (count < 1)
            {
                return null;
            }
            var iIds = RandomHelper.SampleList(_unlocks, count);
            var iaKvList = new List<KeyValue>(iIds.Length);
            foreach (var id in iIds)
                iaKvList.Add(ConfigManager.Instance.GetRandomItemAbilityById(id));
            return iaKvList;
        }

        /// <summary>
        /// 根据禁用Ida组随机出道具
        /// </summary>
        public List<KeyValue> DrawAbilities(int count, int idaGroupId)
        {
            if (count < 1)
            {
                return null;
            }

            // Unlocked ids in this group's banned list are removed before sampling; the rest keep
            // their unlocked order.
            var bannedAbilityIds = ConfigManager.Instance.GetBannedAbilityIds(idaGroupId);

            List<int> goodIds = new List<int>();

            foreach (var iaId in _unlocks)
            {
                if (!bannedAbilityIds.Contains(iaId))
                    goodIds.Add(iaId);
            }

            var iIds = RandomHelper.SampleList(goodIds, count);
            var iaKvList = new List<KeyValue>(iIds.Length);
            foreach (var id in iIds)
                iaKvList.Add(ConfigManager.Instance.GetRandomItemAbilityById(id));
            return iaKvList;
        }

        /// <summary>
        /// Keeps only the given ids that are unlocked, in input order; null input gives null.
        /// </summary>
        private List<int> GetFilterItemAblities(List<int> ids)
        {
            if (ids == null)
                return null;

            List<int> filterIds = new List<int>();
            for (int i = 0; i < ids.Count; i++)
            {
                if (_unlocks.Contains(ids[i]))
                    filterIds.Add(ids[i]);
            }
            return filterIds;
        }

        public List<KeyValue> DrawAbilities(int count, params KeyValuePair<string,float>[] typesKeyValues)
        {
            // Unlike the other DrawAbilities overloads, a count below 1 gives an empty list rather
            // than null.
            var keyValues = new List<KeyValue>();
            if (count < 1)
            {
                return keyValues;
            }

            // Index i holds a type's weight, its unlocked ids and a stack of up to count
            // presampled ids, so one type can add at most its stack size.
            float[] percentRatios = new float[typesKeyValues.Length];
            List<int>[] allIasArray = new List<int>[typesKeyValues.Length];
            Stack<int>[] iaStackArray = new Stack<int>[typesKeyValues.Length];
            for (int i = 0; i < typesKeyValues.Length; i++)
            {
                percentRatios[i] = typesKeyValues[i].Value;
                var byTypeIas = GetFilterItemAblities(ConfigManager.Instance.GetRandomItemAbilityByType(typesKeyValues[i].Key));
                if(byTypeIas !=null && byTypeIas.Count >0)
                {
                    allIasArray[i] = new List<int>();
                    allIasArray[i].AddRange(byTypeIas);
                    iaStackArray[i] = new Stack<int>(RandomHelper.SampleList(allIasArray[i], count));
                }
                else
                {
                    // This type keeps a null stack, and every weighted pick that lands on it is
                    // wasted.
                    Debug.LogError("RandomItemAbilities type prop," + typesKeyValues[i].Key + ",count = 0");
                }
            }

            int loopCount = 0;
            while (keyValues.Count < count)
            {
                // Picks a type by weight; an empty or null stack just uses up an iteration.
                int index = RandomHelper.WeightedIndex(percentRatios);
                var iaStack = iaStackArray[index];
                if (iaStack != null && iaStack.Count > 0)
                {
                    var iaId = iaStack.Pop();
                    keyValues.Add(ConfigManager.Instance.GetRandomItemAbilityById(iaId));
                }

                loopCount++;
                // Stops after 101 picks, so the result can hold fewer than count entries when
                // stacks run dry or weights favour empty types; ids drawn from different types are
                // not deduplicated here.
                if (loopCount > 100)
                {
                    break;
                }
            }
            return keyValues;
        }

        /// <summary>
        /// 可选禁用组
        /// </summary>
        /// <param name="idaGroupIds">禁用组id</param>
        public List<KeyValue> DrawWeightedAbilitiesFiltered(int count, KeyValuePair<string, float>[] typesKeyValues,int[] idaGroupIds)
        {
            // Works like the weighted overload above, but each type's ids also drop those banned
            // by every listed group, no id is returned twice, and types with no unlocked ids are
            // skipped without a log.
            var keyValues = new List<KeyValue>();
            if (count < 1)
            {
                return keyValues;
            }

            float[] percentRatios = new float[typesKeyValues.Length];
            List<int>[] allIasArray = new List<int>[typesKeyValues.Length];
            Stack<int>[] iaStackArray = new Stack<int>[typesKeyValues.Length];
            for (int i = 0; i < typesKeyValues.Length; i++)
            {
                percentRatios[i] = typesKeyValues[i].Value;
                var byTypeIas = GetFilterItemAblities(ConfigManager.Instance.GetRandomItemAbilityByType(typesKeyValues[i].Key));
                if (byTypeIas != null && byTypeIas.Count > 0)
                {
                    allIasArray[i] = new List<int>();
                    for (int k = 0; k < idaGroupIds.Length; k++)
                    {
                        int idaGroupId = idaGroupIds[k];
                        // A group id of -1 is skipped; each other group narrows byTypeIas further.
                        if (idaGroupId != -1)
                        {
                            var bannedAbilityIds = ConfigManager.Instance.GetBannedAbilityIds(idaGroupId);
                            byTypeIas = byTypeIas.FindAll(id => !bannedAbilityIds.Contains(id));
                        }
                    }
                    allIasArray[i].AddRange(byTypeIas);
                    iaStackArray[i] = new Stack<int>(RandomHelper.SampleList(allIasArray[i], count));
                }
            }

            int loopCount = 0;
            HashSet<int> noSameIaId = new HashSet<int>();
            while (keyValues.Count < count)
            {
                int index = RandomHelper.WeightedIndex(percentRatios);
                var iaStack = iaStackArray[index];
                if (iaStack != null && iaStack.Count > 0)
                {
                    var iaId = iaStack.Pop();
                    // A duplicate popped from another type's stack is discarded but still counts
                    // toward the 101-pick cap.
                    if (!noSameIaId.Contains(iaId))
                    {
                        noSameIaId.Add(iaId);
                        keyValues.Add(ConfigManager.Instance.GetRandomItemAbilityById(iaId));
                    }
                }

                loopCount++;
                if (loopCount > 100)
                {
                    break;
                }
            }
            noSameIaId = null;
            return keyValues;
        }

        public List<KeyValue> DrawAbilities(int count, params string[] attrs)
        {
            if (count < 1)
            {
                return null;
            }
            // Pools the unlocked ids of all given types into one list before sampling, so an id
            // listed under two types appears twice in the pool.
            List<int> allIas = new List<int>();
            foreach (var attr in attrs)
            {
                List<int> byTypeIas = GetFilterItemAblities(ConfigManager.Instance.GetRandomItemAbilityByType(attr));
                allIas.AddRange(byTypeIas);
            }
            if (allIas.Count > 0)
            {
                var iIds = RandomHelper.SampleList(allIas, count);
                var iaKvList = new List<KeyValue>(iIds.Length);
                foreach (var id in iIds)
                    iaKvList.Add(ConfigManager.Instance.GetRandomItemAbilityById(id));
                return iaKvList;
            }
            else
            {
                // Both an empty pool and a count below 1 give null, but only the empty pool is
                // logged.
                Debug.LogError("RandomItemAbilities return null," + GetAttrsString(attrs));
            }
            return null;
        }

        /// <summary>
        /// Joins with a trailing comma, e.g. "a" and "b" give "a,b,".
        /// </summary>
        private string GetAttrsString(string[] attrs)
        {
            string v = "";
            foreach (var str in attrs)
                v += str + ",";
            return v;
        }

        /// <summary>
        /// Returns null when config has no entry for the id; a missing texture or color is logged
        /// and leaves that field unset, while Type is always 6 and Scale 1.
        /// </summary>
        public RandomItemAbilityData BuildAbilityData(int iaId)
        {
            var iaKv = ConfigManager.Instance.GetRandomItemAbilityById(iaId);
            if (iaKv == null)
                return null;

            var riaData = new RandomItemAbilityData();
            riaData.Type = 6;
            riaData.Id = iaId;
            riaData.Name = iaKv.Key;
            riaData.Scale = 1.0f;
            if (iaKv["AbilityTexture"] == null)
            {
                Debug.LogError("RandomItemAbility no AbilityTexture," + iaKv.Key);
            }
            else
            {
                riaData.Texture = iaKv["AbilityTexture"].Value;
            }

            if (iaKv["Color"] == null)
            {
                Debug.LogError("RandomItemAbility no Color," + iaKv.Key);
            }
            else
            {
                riaData.Quality = iaKv["Color"].GetInt();
            }
            return riaData;
        }

        public RandomItemAbilityData RandomUnlockedAbility()
        {
            // The int overload of Random.Range excludes the upper bound, so any index is within
            // the list; with an empty unlocked list index 0 is out of range and the list indexer
            // throws.
            int index = Random.Range(0, _unlocks.Count);
            return BuildAbilityData(_unlocks[index]);
        }
        #endregion

        /// <summary>
        /// Only open ids can be unlocked here; unknown and already unlocked ids are left as they
        /// are.
        /// </summary>
        public void UnlockAbility(int iaId)
        {
            if (!_unlocks.Contains(iaId))
            {
                if (_opens.Contains(iaId))
                {
                    _unlocks.Add(iaId);
                    _opens.Remove(iaId);
                }
            }
        }

        /// <summary>
        /// With 3 unlocked and 2 open, index 4 gives opens[1] as Open and index 5 the first unknown
        /// id as Unknow; past the end it returns id -1 with the Unlock state.
        /// </summary>
        public AbilityUnlockEntry GetEntryAt(int localIndex)
        {
            int index = localIndex;
            if(index < _unlocks.Count)
            {
                return new AbilityUnlockEntry(_unlocks[index], ForgeItemState.Unlock);
            }

            index -= _unlocks.Count;
            if (index < _opens.Count)
            {
                return new AbilityUnlockEntry(_opens[index], ForgeItemState.Open);
            }

            index -= _opens.Count;
            if (index < _locks.Count)
            {
                return new AbilityUnlockEntry(_locks[index], ForgeItemState.Unknow);
            }

            return new AbilityUnlockEntry(-1, ForgeItemState.Unlock);
        }

        #region Helper
        /// <summary>
        /// Keeps input order and any repeated ids, and drops ids that are not in the unlocked list.
        /// </summary>
        public int[] FilterUnlockedIds(params int[] ids)
        {
            List<int> tmpIas = new List<int>();
            for(int i=0;i< ids.Length;i++)
            {
                if (_unlocks.Contains(ids[i]))
                {
                    tmpIas.Add(ids[i]);
                }
            }
            return tmpIas.ToArray();
        }
        #endregion
    }
}
