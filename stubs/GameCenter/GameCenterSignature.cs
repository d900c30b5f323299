// Stand-in for the Game Center identity signature plugin: sign-in is not rebuilt, so no player is signed in and every request fails.
namespace Online
{
    public static class GameCenterSignature
    {
        public delegate void OnSucceeded(string publicKeyUrl, ulong timestamp, string signature, string salt,
            string playerId, string alias, string bundleId);

        public delegate void OnFailed(string error);

        public static void Generate(OnSucceeded onSucceeded, OnFailed onFailed)
        {
            onFailed?.Invoke("Game Center is not available");
        }
    }
}
