// Stand-in for the game's HTTP server: an in-process server that the UnityWebRequest stand-in reaches for addresses on this machine; it keeps accounts in memory and answers the title flow (config, time, login, beta check), the account (user/info), the run archive and the shop.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace GameServerStandIn
{
    public class GameServer
    {
        /// <summary>
        /// The server that requests to localhost reach; none until a host starts one.
        /// </summary>
        public static GameServer Current { get; set; }

        /// <summary>Error codes of the replies.</summary>
        public const int BadRequest = 1, NoSession = 2, NoOffer = 3, SoldOut = 4, NotPaid = 5, NotEnough = 6;

        public class Account
        {
            public int Uid;
            public string Session;
            public string Nickname;
            public int Gold = 1000;
            public int Diamond = 100;
            public int Ticket;
            public int ArchiveId;
            public string Archive = "";
            public readonly Dictionary<int, int> Stock = new Dictionary<int, int>();
        }

        /// <summary>
        /// One shop offer: its list group, price in gold or diamonds (or in money, which the store
        /// stand-in never receives), stock, and what the reply grants.
        /// </summary>
        public class Offer
        {
            public int Id;
            public string Group;
            public string Fields;
            public int Gold;
            public int Diamond;
            public int MoneyCents;
            public int Stock = -1;
            public int GrantGold;
            public bool IsBox;
        }

        private readonly Dictionary<string, Func<IDictionary<string, string>, string>> _routes;
        private readonly Dictionary<string, Account> _bySession = new Dictionary<string, Account>();
        private readonly Dictionary<string, Account> _byGuest = new Dictionary<string, Account>();
        private int _nextUid = 10001;
        private int _nextArchiveId = 1;

        /// <summary>Lowest client version the server accepts.</summary>
        public double MinVersion { get; set; }

        /// <summary>Whether the beta test has ended ("testEnd").</summary>
        public bool TestEnded { get; set; }

        /// <summary>Today's shop.</summary>
        public readonly List<Offer> Offers = new List<Offer>
        {
            new Offer { Id = 1, Group = "free.gold", Fields = "\"cnt\":100", Stock = 1, GrantGold = 100 },
            new Offer { Id = 2, Group = "free.normal_box", Stock = 1, IsBox = true, GrantGold = 50 },
            new Offer { Id = 11, Group = "daily.hero", Fields = "\"cnt\":5,\"hero_id\":1001", Gold = 300, Stock = 1 },
            new Offer { Id = 12, Group = "daily.parts", Fields = "\"cnt\":3,\"type\":\"weapon\"", Gold = 200, Stock = 2 },
            new Offer { Id = 21, Group = "box.normal", Diamond = 50, IsBox = true, GrantGold = 200 },
            new Offer { Id = 31, Group = "gold", Fields = "\"cnt\":1000", Diamond = 10, GrantGold = 1000 },
            new Offer { Id = 41, Group = "diamond", Fields = "\"cnt\":60", MoneyCents = 600 },
            new Offer { Id = 51, Group = "ticket", Fields = "\"cnt\":1", Diamond = 20 },
        };

        public GameServer()
        {
            _routes = new Dictionary<string, Func<IDictionary<string, string>, string>>
            {
                { "config", f => Ok("\"min_version\":" + MinVersion.ToString(CultureInfo.InvariantCulture) + ",\"time\":" + Now()) },
                { "time", f => Ok("\"time\":" + Now()) },
                { "login/guest", LoginGuest },
                { "login/session", f => WithAccount(f, UserReply) },
                { "login/merge", f => WithAccount(f, a => Ok("")) },
                { "testEnd", f => Ok("\"end\":" + (TestEnded ? "true" : "false")) },
                { "user/info", f => WithAccount(f, a => Ok("\"gold\":" + a.Gold + ",\"diamond\":" + a.Diamond + ",\"ticket\":" + a.Ticket + ",\"achievement\":[]")) },
                { "archive/get", f => WithAccount(f, a => Ok("\"aid\":" + a.ArchiveId + ",\"data\":" + Quote(a.Archive))) },
                { "archive/set", f => WithAccount(f, a => SetArchive(a, f)) },
                { "archive/use", f => WithAccount(f, a => Ok("")) },
                { "store/list", f => WithAccount(f, ShopList) },
                { "store/buy", f => WithAccount(f, a => Buy(a, f)) },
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

        /// <summary>The account of a session, or null.</summary>
        public Account FindAccount(string session)
        {
            Account account;
            return session != null && _bySession.TryGetValue(session, out account) ? account : null;
        }

        private string LoginGuest(IDictionary<string, string> fields)
        {
            string guest;
            if (!fields.TryGetValue("guest", out guest) || string.IsNullOrEmpty(guest))
                return Error(BadRequest);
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

        private string WithAccount(IDictionary<string, string> fields, Func<Account, string> reply)
        {
            string session;
            fields.TryGetValue("session", out session);
            Account account = FindAccount(session);
            return account == null ? Error(NoSession) : reply(account);
        }

        private static string UserReply(Account account)
        {
            return Ok("\"session\":\"" + account.Session + "\",\"uid\":" + account.Uid + ",\"nickname\":\"" + account.Nickname + "\",\"avatar\":\"\"");
        }

        private string SetArchive(Account account, IDictionary<string, string> fields)
        {
            string data;
            if (!fields.TryGetValue("data", out data))
                return Error(BadRequest);
            account.Archive = data;
            if (account.ArchiveId == 0)
                account.ArchiveId = _nextArchiveId++;
            return Ok("\"aid\":" + account.ArchiveId);
        }

        private string ShopList(Account account)
        {
            var groups = new Dictionary<string, List<string>>();
            foreach (Offer offer in Offers)
            {
                var entry = new StringBuilder("{\"id\":" + offer.Id);
                int stock = StockOf(account, offer);
                if (stock >= 0) entry.Append(",\"stock\":" + stock);
                if (offer.Gold > 0) entry.Append(",\"gold\":" + offer.Gold);
                if (offer.Diamond > 0) entry.Append(",\"diamond\":" + offer.Diamond);
                if (offer.MoneyCents > 0) entry.Append(",\"price\":" + offer.MoneyCents);
                if (!string.IsNullOrEmpty(offer.Fields)) entry.Append("," + offer.Fields);
                entry.Append('}');
                if (!groups.ContainsKey(offer.Group)) groups.Add(offer.Group, new List<string>());
                groups[offer.Group].Add(entry.ToString());
            }
            // "free" and "box" hold one object per name; "daily" holds arrays per name; the other
            // groups are arrays.
            var nested = new Dictionary<string, List<string>>();
            var data = new List<string>();
            foreach (var pair in groups)
            {
                int dot = pair.Key.IndexOf('.');
                if (dot < 0)
                {
                    data.Add(Quote(pair.Key) + ":[" + string.Join(",", pair.Value) + "]");
                    continue;
                }
                string outer = pair.Key.Substring(0, dot), inner = pair.Key.Substring(dot + 1);
                string value = outer == "daily" ? "[" + string.Join(",", pair.Value) + "]" : pair.Value[0];
                if (!nested.ContainsKey(outer)) nested.Add(outer, new List<string>());
                nested[outer].Add(Quote(inner) + ":" + value);
            }
            foreach (var pair in nested)
                data.Add(Quote(pair.Key) + ":{" + string.Join(",", pair.Value) + "}");
            data.Add("\"sign\":\"" + DateTime.UtcNow.ToString("yyyyMMdd") + "\"");
            return Ok(string.Join(",", data));
        }

        private string Buy(Account account, IDictionary<string, string> fields)
        {
            string idText;
            int id;
            if (!fields.TryGetValue("id", out idText) || !int.TryParse(idText, out id))
                return Error(BadRequest);
            Offer offer = Offers.Find(o => o.Id == id);
            if (offer == null)
                return Error(NoOffer);
            int stock = StockOf(account, offer);
            if (stock == 0)
                return Error(SoldOut);
            // Offers priced in money need the app store, whose stand-in answers unpaid.
            if (offer.MoneyCents > 0)
                return Error(NotPaid);
            if (account.Gold < offer.Gold || account.Diamond < offer.Diamond)
                return Error(NotEnough);
            account.Gold -= offer.Gold;
            account.Diamond -= offer.Diamond;
            if (stock > 0)
                account.Stock[offer.Id] = stock - 1;
            account.Gold += offer.GrantGold;
            if (offer.IsBox)
                return Ok("\"base\":{\"gold\":" + offer.GrantGold + "}");
            return Ok(offer.GrantGold > 0 ? "\"gold\":" + offer.GrantGold : "");
        }

        private static int StockOf(Account account, Offer offer)
        {
            int stock;
            return account.Stock.TryGetValue(offer.Id, out stock) ? stock : offer.Stock;
        }

        private static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        private static string Quote(string text)
        {
            var builder = new StringBuilder("\"");
            foreach (char c in text ?? "")
            {
                if (c == '"' || c == '\\') builder.Append('\\').Append(c);
                else if (c < ' ') builder.Append("\\u").Append(((int)c).ToString("x4"));
                else builder.Append(c);
            }
            return builder.Append('"').ToString();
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
