// Stands in for Unity Ads (UnityEngine.Advertisements): no ad is ever ready or shown; Show reports ShowResult.Failed.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished,
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        public static void Initialize(string gameId)
        {
        }

        public static bool IsReady(string placementId) => false;

        public static void Show(string placementId, ShowOptions options) =>
            options?.resultCallback?.Invoke(ShowResult.Failed);
    }
}
