// Stand-in for the Umeng analytics SDK's level tracking: a service that is not rebuilt; it records nothing and sends nothing.
namespace Umeng
{
    public static class UmengTracker
    {
        public static void FailLevel(string level)
        {
        }
    }
}
