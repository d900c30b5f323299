/*
 * Holds one player's unlock state for one exchangeable item as a SQLite4Unity3d row. OwnerId and
 * ItemId are, in that order, the two columns of the index named in their attributes. IsUnlocked is
 * the stored flag. IsDirty is left out of the table by Ignore and only marks an in-memory change
 * not yet written.
 */
using System;
using UnityEngine;
using SQLite4Unity3d;

namespace Rebellion
{
    public class ExchangeUnlockState
    {
        private int ownerId;
        private int itemId;
        private bool isUnlocked;
        /// <summary>
        /// SetUnlocked in ProgressStore sets this to true, and SaveDirtyRecords sets it back to
        /// false after inserting the row.
        /// </summary>
        private bool isDirty;

        /// <summary>
        /// 用户Id
        /// </summary>
        [Index("exchange_unlock_player_id_index", 1)]
        public int OwnerId {
            get {
                return ownerId; }

            set {
                ownerId = value; }
        }

        /// <summary>
        /// 可兑换解锁的Id
        /// </summary>
        [Index("exchange_unlock_player_id_index", 2)]
        public int ItemId {
            get {
                return itemId; }

            set {
                itemId = value; }
        }

        /// <summary>
        /// 是否可以兑换解锁
        /// </summary>
        public bool IsUnlocked {
            get {
                return isUnlocked; }

            set {
                isUnlocked = value; }
        }

        /// <summary>
        /// 该数据是否已经被修改，用于更新到数据库所用
        /// </summary>
        [Ignore]
        public bool IsDirty {
            get {
                return isDirty; }

            set {
                isDirty = value; }
        }
    }
}
