/*
 * Persists one stored integer per pair of player type and string key through SQLite4Unity3d.
 * PlayerType and PlayerTypeKey share one composite index as its first and second columns.
 * IsIgnored is carried in memory but excluded from the table by [Ignore].
 */
using Rebellion;
using Rebellion.AssetBundles;
using SQLite4Unity3d;
using System;
using UnityEngine;

namespace Rebellion
{
    public class AchievementPlayerRecord
    {
        int _playerType;
        string _playerTypeKey;
        int _value;
        bool _isIgnored;

        /// <summary>
        /// Order 1 makes this the leading column of the composite index, so lookups by type alone
        /// can also use it.
        /// </summary>
        [Index("achievement_player_type_index", 1)]
        public int PlayerType
        {
            get
            {
                return _playerType;
            }

            set
            {
                _playerType = value;
            }
        }

        [Index("achievement_player_type_index", 2)]
        public string PlayerTypeKey
        {
            get
            {
                return _playerTypeKey;
            }

            set
            {
                _playerTypeKey = value;
            }
        }

        public int Value
        {
            get
            {
                return _value;
            }

            set
            {
                _value = value;
            }
        }

        [Ignore]
        public bool IsIgnored
        {
            get
            {
                return _isIgnored;
            }

            set
            {
                _isIgnored = value;
            }
        }

    }
}
