/*
 * Holds the achievement definitions that share one state and keeps at most one per Id. TryAdd does
 * a linear search and refuses a second item with an Id already present, and Sort orders the list
 * by ascending Id through one shared comparer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rebellion
{
    public class AchievementGroup
    {
        public AchievementState status;
        /// <summary>
        /// Items returns the live list itself, so anything added through it skips the duplicate
        /// check.
        /// </summary>
        public List<AchievementDef> Items => ItemList;
        protected List<AchievementDef> ItemList = new List<AchievementDef>();
        public AchievementGroup(AchievementState status)
        {
            this.status = status;
        }
        public bool TryAdd(AchievementDef item)
        {
            if (ItemList.Find(existing => existing.Id == item.Id) == null)
            {
                ItemList.Add(item);
                return true;
            }
            return false;
        }
        public AchievementDef GetAt(int index)
        {
            return ItemList[index];
        }
        public int GetCount()
        {
            return ItemList.Count;
        }
        public void Sort()
        {
            ItemList.Sort(comparer);
        }
        private static AchievementIdComparer comparer = new AchievementIdComparer();
        private class AchievementIdComparer : IComparer<AchievementDef>
        {
            public int Compare(AchievementDef x, AchievementDef y)
            {
                // Comparing with > and < avoids the overflow that subtracting extreme Id values
                // could cause.
                if (x.Id > y.Id)
                {
                    return 1;
                }
                if (x.Id < y.Id)
                {
                    return -1;
                }
                return 0;
            }
        }
    }
}
