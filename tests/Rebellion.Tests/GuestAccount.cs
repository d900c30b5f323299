using System.Reflection;
using GameServerStandIn;
using UnityEngine;

namespace Rebellion.Tests
{
    /// <summary>
    /// A signed-in player for the meta tests: the game server stand-in on this machine, the
    /// modules that GameManager registers for the account, the loaded tables and the scene's
    /// Audio, and a guest login that loads the account as the title screen does.
    /// </summary>
    internal static class GuestAccount
    {
        public static GameServer Server => GameServer.Current;

        public static GameServer.Account Account => GameServer.Current.FindAccount(LoginManager.Session);

        public static PlayerData SignIn(System.Action<GameServer> prepare = null)
        {
            StartServer();
            var login = new LoginManager();
            ModuleLocator.Unregister<LoginManager>(); ModuleLocator.Register(login);
            var player = new PlayerData();
            ModuleLocator.Unregister<PlayerData>(); ModuleLocator.Register(player);
            ModuleLocator.Unregister<ShopManager2>(); ModuleLocator.Register(new ShopManager2());
            ModuleLocator.Unregister<ChallengeClient>(); ModuleLocator.Register(new ChallengeClient());
            // The achievement table binds the PlayerData of its first use.
            typeof(AchievementManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

            bool? loggedIn = null;
            if (prepare != null)
            {
                // A first login makes the account; the test fills it and the next login loads it.
                login.LoginAsGuest(ok => loggedIn = ok);
                Engine.RunUntil(() => player.IsAllDataLoaded(), 60);
                prepare(GameServer.Current);
                loggedIn = null;
            }
            login.LoginAsGuest(ok => loggedIn = ok);
            Engine.RunUntil(() => loggedIn.HasValue && player.IsAllDataLoaded(), 60);
            return player;
        }

        public static void StartServer()
        {
            EngineSetup.Fresh();
            ConfigManager.Instance.Load();
            // The loading scene's bundles that the account's tables come from.
            Rebellion.AssetBundles.AssetBundleManager.LoadBundleAndCache("achievement");
            if (ModuleLocator.Get<Audio>() == null)
            {
                var audio = new GameObject("Audio");
                new GameObject("Music").AddComponent<AudioSource>().transform.SetParent(audio.transform, false);
                new GameObject("Effect").AddComponent<AudioSource>().transform.SetParent(audio.transform, false);
                audio.AddComponent<Audio>();
            }
            // GameManager's database, which the player profile and the collections keep.
            ModuleLocator.Unregister<LocalDatabase>();
            var db = new LocalDatabase("data");
            db.CreateTable<PlayerProfile>();
            ModuleLocator.Register(db);
            typeof(PlayerProfile).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            GameServer.Current = new GameServer();
            HttpClient.Instance.SetUrl("http://localhost/api");
        }
    }
}
