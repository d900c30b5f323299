/*
 * Records through SQLite4Unity3d whether a player has received a given achievement. AchievementId
 * and PlayerId form a composite index in that column order. IsIgnored is kept only in memory
 * because [Ignore] leaves it out of the table mapping.
 */
using SQLite4Unity3d;
using System;

namespace Rebellion
{
    public class AchievementReceiveRecord
    {
        int _achievementId;
        int _playerId;
        bool _isReceived;
        bool _isIgnored;

        /// <summary>
        /// Same index name as PlayerId below, so both columns go into one index with this one
        /// first.
        /// </summary>
        [Index("achievement_receive_player_id_index", 1)]
        public int AchievementId
        {
            get
            {
                return _achievementId;
            }

            set
            {
                _achievementId = value;
            }
        }

        [Index("achievement_receive_player_id_index", 2)]
        public int PlayerId
        {
            get
            {
                return _playerId;
            }

            set
            {
                _playerId = value;
            }
        }

        public bool IsReceived
        {
            get
            {
                return _isReceived;
            }

            set
            {
                _isReceived = value;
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
