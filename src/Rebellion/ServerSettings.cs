/*
 * Static store for server-derived settings and for the clock offset between server and device.
 * SyncServerTime records how far the server's Unix time is from local UTC. Every ServerTime or
 * ServerTimestamp read adds that offset to the current UTC time, so reads before the first sync
 * return plain device time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace Rebellion
{
    public class ServerSettings
    {
        private static DateTime _serverTime;
        public static TimeSpan ServerTimeOffset;//服务器时间差


        /// <summary>
        /// Starts empty rather than null, so readers can use it before it is set.
        /// </summary>
        private static string _sessionToken = string.Empty;//聊天token
        private static int _pageSize = 100;//最大武将队伍数量
        private static int _itemCount = 0;
        private static int _retryLimit = 0;
        private static int _timeoutSeconds = 0;
        public static int MaxCacheSize = 200;//装备的最大等级
        public static int MinRefreshSeconds = 10;
        public static int CacheDurationSeconds = 3600;
        public static double TimeScale;
        public static int MaxRetries = 20;
        public static int RefreshInterval = 1;
        public static int SessionDurationSeconds = 3600;
        public static Dictionary<int, int> LevelRewards = new Dictionary<int, int>();//奖励的物品目录和数值
        public static Dictionary<int, int> ScoreThresholds = new Dictionary<int, int>();//战斗的物品目录和数值
        public static int DefaultCapacity = 100;//武将自动加点最大类型
        #region 获取或者设置

        /// <summary>
        /// 设置和获取聊天token
        /// </summary>
        public static string SessionToken
        {
            get { return _sessionToken; }
            set { _sessionToken = value; }
        }
        public static DateTime ServerTime
        {
            get
            {
                // Recomputed on each read, so the backing field only keeps the last value
                // returned.
                _serverTime = System.DateTime.UtcNow.Add(ServerTimeOffset);//当前服务器时间
                return _serverTime;
            }
            private set { _serverTime = value; }
        }
        /// <summary>
        /// Converted back to Unix time from the offset-adjusted clock.
        /// </summary>
        public static ulong ServerTimestamp { get { return global::Utils.GeometryUtils.UnixTimeFromDateTime(ServerTime); } }//请求发送时间

        /// <summary>
        /// 更新服务器时间
        /// </summary>
        /// <param name="serverTime"></param>
        public static void SyncServerTime(int serverTime)
        {
            DateTime serverDateTime = global::Utils.GeometryUtils.DateTimeFromUnix((ulong)serverTime);

            // For example, if the server reports a time 30 seconds ahead of local UTC, the offset
            // becomes +30 s and later ServerTime reads run 30 s ahead.
            ServerTimeOffset = serverDateTime.Subtract(DateTime.UtcNow);
        }

        //委托的最大数量
        public static int PageSize
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }


        public static int ItemCount { get { return _itemCount; } set { _itemCount = value; } }
        public static int RetryLimit { get { return _retryLimit; } set { _retryLimit = value; } }
        public static int TimeoutSeconds { get { return _timeoutSeconds; } set { _timeoutSeconds = value; } }
        #endregion


    }

}
