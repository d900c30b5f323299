/*
 * Covers the login flow on a fresh engine. A guest login against a server on this machine stores a
 * session and is announced once, and the next start logs in again with that session. With no
 * server, both login kinds fail and nothing is stored. The checks also cover the server clock
 * offset and a Game Center sign-in that ends without logging anyone in.
 */
using System;
using GameServerStandIn;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    [Collection("Engine")]
    public class LoginTests
    {
        private static LoginManager StartLogin(bool serverOnThisMachine)
        {
            EngineSetup.Fresh();
            // Setting GameServer.Current to null and pointing HttpClient at a remote URL gives the
            // login requests no local server to answer them.
            GameServer.Current = serverOnThisMachine ? new GameServer() : null;
            HttpClient.Instance.SetUrl(serverOnThisMachine ? "http://localhost/api" : "https://api.example/api");
            return new LoginManager();
        }

        [Fact]
        public void AGuestLoginStoresTheSessionAndAnnouncesTheAccount()
        {
            LoginManager login = StartLogin(true);
            bool? result = null;
            int successEvents = 0;
            LoadCallback onSuccess = () => successEvents++;
            EventBus.AddListener("LOGIN_SUCCESS", onSuccess);

            login.LoginAsGuest(ok => result = ok);
            Engine.RunUntil(() => result.HasValue, 10);

            Assert.True(result);
            Assert.True(login.IsLoggedIn);
            Assert.Equal(LoginType.Guest, LoginManager.CurrentLoginType);
            Assert.False(string.IsNullOrEmpty(LoginManager.Session));
            // After a guest login, the current session equals the stored guest session. The next
            // start relies on this.
            Assert.Equal(LoginManager.Session, LoginManager.GuestSession);
            Assert.Equal("Guest" + login.Uid, login.Nickname);
            Assert.Equal(1, successEvents);
            // The listener is removed before the second login, so that login cannot add to the
            // count and the listener does not outlive the test.
            EventBus.RemoveListener("LOGIN_SUCCESS", onSuccess);

            // The next start logs in again with the stored session.
            var again = new LoginManager();
            // A new LoginManager, as on the next start, must reach the same Uid using only the
            // stored session.
            again.LoginWithSession();
            Engine.RunUntil(() => again.IsLoggedIn, 10);
            Assert.Equal(login.Uid, again.Uid);
        }

        [Fact]
        public void WithoutTheServerNobodyIsLoggedIn()
        {
            LoginManager login = StartLogin(false);
            bool? result = null;
            bool? thirdParty = null;

            login.LoginAsGuest(ok => result = ok);
            login.LoginThirdParty(LoginPlatform.QQ, ok => thirdParty = ok);
            Engine.RunUntil(() => result.HasValue, 10);

            // Within the ten frames, both the guest and the third-party callbacks must already
            // have reported false, and Session must be left empty.
            Assert.False(result);
            Assert.False(thirdParty);
            Assert.False(login.IsLoggedIn);
            Assert.Equal(LoginType.None, LoginManager.CurrentLoginType);
            Assert.Equal("", LoginManager.Session);
        }

        [Fact]
        public void TheServerClockOffsetMovesServerTime()
        {
            EngineSetup.Fresh();
            DateTime ahead = DateTime.UtcNow.AddHours(1);
            ServerSettings.SyncServerTime((int)new DateTimeOffset(ahead).ToUnixTimeSeconds());

            Assert.InRange((ServerSettings.ServerTime - ahead).TotalSeconds, -5, 5);
            // The offset is reset to zero so that later tests read the server time without the
            // one-hour shift.
            ServerSettings.ServerTimeOffset = TimeSpan.Zero;
        }

        [Fact]
        public void GameCenterSignInOnTheTitleScreenLogsNobodyIn()
        {
            EngineSetup.Fresh();
            GameServer.Current = new GameServer();
            HttpClient.Instance.SetUrl("http://localhost/api");

            new GameObject("Authentication").AddComponent<AuthenticationController>();
            Engine.RunFrames(3);

            // The sign-in began and ended without a payload, so no game server login happened.
            Assert.NotNull(GameCenterAuth.Instance.OnError);
            Assert.Equal(LoginState.NotLogin, GameCenterLogin.Instance.State);
            Assert.Null(GameCenterLogin.Instance.SessionId);
            string error = null;
            // Called directly, BeginAuthenticate must call the error callback at once, with no
            // frame stepped, and pass a non-empty message rather than a payload.
            GameCenterAuth.Instance.BeginAuthenticate(p => error = "payload", e => error = e);
            Assert.False(string.IsNullOrEmpty(error));
            Assert.NotEqual("payload", error);
        }
    }
}
