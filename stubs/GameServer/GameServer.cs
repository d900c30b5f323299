// Stand-in for the game's HTTP server: an in-process server that the UnityWebRequest stand-in reaches for addresses on this machine; it keeps accounts in memory and answers the requests the title flow makes.
using System;
using System.Collections.Generic;
using System.Text;

namespace GameServerStandIn
{
    public class GameServer
    {
        /// <summary>
        /// The server that requests to localhost reach; none until a host starts one.
        /// </summary>
        public static GameServer Current { get; set; }

        private class Account
        {
            public int Uid;
            public string Session;
            public string Nickname;
        }

        private readonly Dictionary<string, Func<IDictionary<string, string>, string>> _routes;
        private readonly Dictionary<string, Account> _bySession = new Dictionary<string, Account>();
        private readonly Dictionary<string, Account> _byGuest = new Dictionary<string, Account>();
        private int _nextUid = 10001;

        /// <summary>
        /// Lowest client version the server accepts.
        /// </summary>
        public double MinVersion { get; set; }

        /// <summary>
        /// Whether the beta test has ended ("testEnd").
        /// </summary>
        public bool TestEnded { get; set; }

        public GameServer()
        {
            _routes = new Dictionary<string, Func<IDictionary<string, string>, string>>
            {
                { "config", f => Ok("\"min_version\":" + MinVersion.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",\"time\":" + Now()) },
                { "time", f => Ok("\"time\":" + Now()) },
                { "login/guest", LoginGuest },
                { "login/session", LoginSession },
                { "login/merge", f => FindAccount(f) == null ? Error(2) : Ok("") },
                { "testEnd", f => Ok("\"end\":" + (TestEnded ? "true" : "false")) },
            };
        }

        /// <summary>
        /// Answers a request whose path ends with a known protocol, such as "/api/login/guest";
        /// null for an unknown path.
        /// </summary>
        public string Handle(string path, IDictionary<string, string> fields)
        {
            string trimmed = path.Trim('/');
            while (true)
            {
                Func<IDictionary<string, string>, string> route;
                if (_routes.TryGetValue(trimmed, out route))
                    return route(fields);
                int slash = trimmed.IndexOf('/');
                if (slash < 0)
                    return null;
                trimmed = trimmed.Substring(slash + 1);
            }
        }

        private string LoginGuest(IDictionary<string, string> fields)
        {
            string guest;
            if (!fields.TryGetValue("guest", out guest) || string.IsNullOrEmpty(guest))
                return Error(1);
            Account account;
            if (!_byGuest.TryGetValue(guest, out account))
            {
                account = new Account { Uid = _nextUid++, Session = Guid.NewGuid().ToString("N") };
                account.Nickname = "Guest" + account.Uid;
                _byGuest.Add(guest, account);
                _bySession.Add(account.Session, account);
            }
            return UserReply(account);
        }

        private string LoginSession(IDictionary<string, string> fields)
        {
            Account account = FindAccount(fields);
            return account == null ? Error(2) : UserReply(account);
        }

        private Account FindAccount(IDictionary<string, string> fields)
        {
            string session;
            Account account;
            if (fields.TryGetValue("session", out session) && session != null && _bySession.TryGetValue(session, out account))
                return account;
            return null;
        }

        private static string UserReply(Account account)
        {
            return Ok("\"session\":\"" + account.Session + "\",\"uid\":" + account.Uid + ",\"nickname\":\"" + account.Nickname + "\",\"avatar\":\"\"");
        }

        private static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        private static string Ok(string dataFields)
        {
            return "{\"error\":0,\"data\":{" + dataFields + "}}";
        }

        private static string Error(int code)
        {
            return "{\"error\":" + code + "}";
        }
    }
}
