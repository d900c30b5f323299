/*
 * Sorts every configured ornament into three id lists: unlocked, open (UnlockType 3 with its hero
 * requirement met but not yet owned) and locked. Pickers and index-based views are served from
 * these lists. The lists start empty, so RefreshLists must run before any other member sees ids.
 * PickOrnaments draws random unlocked ornaments of one type. For type 0 it remembers past picks
 * and pushes them toward the back of later draws. UnlockOpenOrnament moves an id from open to
 * unlocked in memory only.
 */
using System;

using System.Collections.Generic;

using UnityEngine;



namespace Rebellion

{

    public sealed class OrnamentCollection : Singleton<OrnamentCollection>

    {

        public List<int> UnlockedIds

        {

            get

            {

                return unlockedIds;

            }

        }



        public List<int> LockedIds

        {

            get

            {

                return lockedIds;

            }

        }



        public List<int> OpenIds

        {

            get

            {

                return openIds;

            }

        }



        /// <summary>
        /// Sum of the three list sizes as they stood after the last refresh or unlock.
        /// </summary>
        public int TotalCount

        {

            get

            {

                return openIds.Count + unlockedIds.Count + lockedIds.Count;

            }

        }



        public int UnlockedCount

        {

            get

            {

                return unlockedIds.Count;

            }

        }



        /*************************** 生命周期函数 ***************************/

        #region



        public OrnamentCollection()

        { }



        #endregion



        /*************************** 外部调用函数 ***************************/

        #region /* Public Methods */



        public void RefreshLists()

        {

            PlayerData playerData = ModuleLocator.Get<PlayerData>();



            List<OrnamentData> allOrnaments = ConfigManager.Instance.GetAllOrnamentData();



            // The lists are cleared in place, so lists already handed out through UnlockedIds,
            // LockedIds and OpenIds show the rebuilt contents.
            unlockedIds.Clear();

            openIds.Clear();

            lockedIds.Clear();



            HashSet<int> ownedIds = playerData.OwnedOrnamentIds;



            foreach (OrnamentData ornament in allOrnaments)

            {

                bool sorted = false;



                // UnlockType 0 ornaments count as unlocked whether or not the player owns them.
                if (ornament.UnlockType == 0)

                {

                    unlockedIds.Add(ornament.Id);

                    sorted = true;

                }



                if (!sorted)

                {

                    //解锁

                    if (ownedIds.Contains(ornament.Id))

                    {

                        unlockedIds.Add(ornament.Id);

                        sorted = true;

                    }

                    else

                    {

                        // Only an unowned UnlockType 3 ornament whose HeroOpen requirement the
                        // player meets becomes open. Any other unowned ornament falls through to
                        // locked.
                        if (ornament.UnlockType == 3 && playerData.IsRequirementMet(ornament.HeroOpen) && !openIds.Contains(ornament.Id))

                        {

                            openIds.Add(ornament.Id);

                            sorted = true;

                        }



                        if (!sorted)

                        {

                            if (!lockedIds.Contains(ornament.Id))

                            {

                                lockedIds.Add(ornament.Id);

                            }

                        }

                    }

                }

            }

        }



        /// <summary>
        /// True when any open ornament id is also among the player's OrnamentCardIds. It reads
        /// openIds as left by the last RefreshLists or UnlockOpenOrnament.
        /// </summary>
        public bool HasPendingOpenOrnament()

        {

            PlayerData playerData = ModuleLocator.Get<PlayerData>();



            for (int i = 0; i < openIds.Count; i++)

            {

                int ornamentId = openIds[i];



                if (playerData.OrnamentCardIds.Contains(ornamentId)) { return true; }

            }



            return false;

        }



        /// <summary>
        /// Scans only unlocked ids and keeps those of the given type whose rarity lies from 0 up to
        /// maxRarity inclusive. With the default maxRarity of 0, only rarity-0 ornaments qualify.
        /// An empty result is logged as an error but still returned.
        /// </summary>
        public List<OrnamentData> GetOrnamentsByType(int ornamentType, int maxRarity = 0)

        {

            List<OrnamentData> result = new List<OrnamentData>();



            foreach (int ornamentId in unlockedIds)

            {

                OrnamentData ornament = ConfigManager.Instance.GetOrnamentData(ornamentId);



                if (ornament.OrnamentType == ornamentType && ornament.Rarity <= maxRarity && ornament.Rarity >= 0)

                {

                    result.Add(ornament);

                }

            }



            if (result.Count == 0)

            {

                Debug.LogError("GetOrnamentsByOrnamentType return count 0," + ornamentType + "," + maxRarity);

            }



            return result;

        }



        /// <summary>
        /// Shuffles the matches and returns the first count of them, or null when nothing matches.
        /// </summary>
        public OrnamentData[] PickOrnaments(int ornamentType , int count ,  int maxRarity = 0)

        {



            List<OrnamentData> result = GetOrnamentsByType(ornamentType, maxRarity);



            if (result.Count > 0)

            {

                Utils.RandomHelper.ShuffleList(result);

                if (ornamentType == 0)  // 0 代表体验饰品

                {

                    List<int> history  ;

                    if (!recentPicks.TryGetValue(ornamentType, out history))

                    {

                        history = new List<int>();

                        recentPicks.Add(ornamentType, history);

                    }



                    if (history.Count > 0 ) 

                    {

                        // The i-th remembered id is swapped into position Count-1-i. With 5
                        // matches and history [A, B], A lands at index 4 and B at index 3, so
                        // recent picks tend to miss a small count taken from the front.
                        for (int i = 0; i < history.Count; i++)

                        {

                            int previousId = history[i]; //得到之前的最近数据

                            int index = result.FindIndex( item => item.Id == previousId );

                            int swapIndex = (result.Count - 1) - i;

                            // Skips remembered ids that are no longer among the matches, and
                            // history entries beyond the list length.
                            if (index < 0 || swapIndex < 0) { continue; }

                            OrnamentData temp = result[index];

                            result[index] = result[swapIndex];

                            result[swapIndex] = temp;

                        }

                    }



                    //然后添加当前 随机数据

                    for (int i = 0; i < count; i++)  

                    {

                        // The ids picked now join the history that reorders the next type-0 draw.
                        history.Add(result[i].Id);

                    }

                }



                OrnamentData[] picked = new OrnamentData[count];



                // count must be at most the number of matches, or CopyTo throws.
                result.CopyTo(0 , picked , 0 , count);



                return picked;

            }



            return null;

        }



        /// <summary>
        /// Does nothing unless the id is open and not already unlocked. Player data is not touched,
        /// so the next RefreshLists re-sorts the id from ownership.
        /// </summary>
        public void UnlockOpenOrnament(int ornamentId)

        {

            if (!unlockedIds.Contains(ornamentId)  && openIds.Contains(ornamentId))

            {

                unlockedIds.Add(ornamentId);

                openIds.Remove(ornamentId);

            }

        }





        /// <summary>
        /// Treats the lists as one sequence: unlocked, then open, then locked. With 3 unlocked, 2
        /// open and 4 locked, index 4 gives open[1], and index 9 falls past the end and returns id
        /// -1 in the Unlock state.
        /// </summary>
        public AbilityUnlockEntry GetEntryByIndex(int index)

        {

            int offset = index;

            if (offset < unlockedIds.Count)

            {

                return new AbilityUnlockEntry(unlockedIds[offset], ForgeItemState.Unlock);

            }



            offset -= unlockedIds.Count;

            if (offset < openIds.Count)

            {

                return new AbilityUnlockEntry(openIds[offset], ForgeItemState.Open);

            }



            offset -= openIds.Count;

            if (offset < lockedIds.Count)

            {

                return new AbilityUnlockEntry(lockedIds[offset], ForgeItemState.Unknow);

            }



            return new AbilityUnlockEntry(-1, ForgeItemState.Unlock);

        }



        /// <summary>
        /// Keeps the given ids that are unlocked, in argument order and with any duplicates.
        /// </summary>
        public int[] FilterUnlocked(params int[] ids)

        {

            List<int> filtered = new List<int>();

            for (int i = 0; i < ids.Length; i++)

            {

                if (unlockedIds.Contains(ids[i])) { filtered.Add(ids[i]); }

            }

            return filtered.ToArray();

        }



        #endregion



        /*************************** 私有依赖 字段 属性 ***************************/

        #region /* Fields */



        List<int> unlockedIds = new List<int>();

        List<int> lockedIds = new List<int>();

        List<int> openIds = new List<int>();

        /// <summary>
        /// Per-type history of ids returned by PickOrnaments. Only type 0 is ever written.
        /// </summary>
        Dictionary<int, List<int>> recentPicks = new Dictionary<int, List<int>>();


        #endregion

    }

}
