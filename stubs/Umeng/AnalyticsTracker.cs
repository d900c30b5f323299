// Stand-in for the Umeng analytics SDK: a service that is not rebuilt; it records nothing and sends nothing.
using System.Collections.Generic;

namespace Umeng
{
    public static class AnalyticsTracker
    {
        public static void Initialize(string appKey, string channelId)
        {
        }

        public static void Start(string appKey, string channelId)
        {
        }

        public static void TrackEvent(string eventId, Dictionary<string, object> attributes)
        {
        }

        public static void LogEvent(string eventId, Dictionary<string, object> attributes)
        {
        }

        public static void OnEventWithParameters(string eventId, Dictionary<string, object> attributes)
        {
        }

        public static void Event(string eventId, Dictionary<string, object> attributes)
        {
        }
    }

    /// <summary>Level analytics; records nothing.</summary>
    public static class LevelTracker
    {
        public static void SignIn(string userId)
        {
        }

        public static void StartLevel(string level)
        {
        }
    }
}
