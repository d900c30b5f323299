// Stand-in for the game's HTTP server: an in-process server that the UnityWebRequest stand-in reaches for addresses on this machine; it keeps accounts in memory and answers the title flow (config, login, beta check), the account, achievements, the daily reward, upgrades, the daily challenge, the run archive and the shop.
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
            /// <summary>Achievement progress by id, and the ids whose reward was received.</summary>
            public readonly Dictionary<int, int> Achievements = new Dictionary<int, int>();
            public readonly HashSet<int> AchievementsReceived = new HashSet<int>();
            /// <summary>Owned heroes and pets by id with their level, the pet in use, and the forge's unlocked ids.</summary>
            public readonly Dictionary<int, int> Heroes = new Dictionary<int, int>();
            public readonly Dictionary<int, int> Pets = new Dictionary<int, int>();
            public int SelectedPet;
            public readonly List<int> SmithyWeapons = new List<int>(), SmithyComponents = new List<int>(), SmithyOrnaments = new List<int>();
            /// <summary>The daily challenge run in progress (its ticket) and the best score.</summary>
            public string ChallengeTicket = "";
            public int ChallengeBest;
            /// <summary>The creep collection: kills and deaths by creep id, and the ids whose reward was taken.</summary>
            public readonly Dictionary<int, int[]> Monsters = new Dictionary<int, int[]>();
            public readonly HashSet<int> MonstersAwarded = new HashSet<int>();
            /// <summary>Server day (UTC date) of the last daily reward.</summary>
            public DateTime DailyAwardDay = DateTime.MinValue;
        }

        /// <summary>An achievement of the game's table (data folder achievement/achievement.json).</summary>
        public class AchievementDef
        {
            public int Id { get; set; }
            public int Count { get; set; }
            public int Award { get; set; }
            public int AwardType { get; set; }
        }

        private class AchievementTable
        {
            public List<AchievementDef> Achievements { get; set; }
        }

        private List<AchievementDef> _achievements;

        /// <summary>A hero of the game's table (data folder heroes.json).</summary>
        private class HeroDef
        {
            public int Id { get; set; }
            public int UnlockType { get; set; }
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

        /// <summary>Gold an upgrade costs per level the hero or pet already has.</summary>
        public int UpgradeGoldPerLevel { get; set; } = 100;

        /// <summary>Ids of today's daily challenge elements, and the diamonds a run costs without a ticket.</summary>
        public int[] ChallengeFactors { get; set; } = new int[0];
        public int ChallengeCost { get; set; } = 10;

        /// <summary>Diamonds a forge unlock costs, and gold a forge build costs.</summary>
        public int SmithyUnlockDiamond { get; set; } = 10;
        public int SmithyBuildGold { get; set; } = 100;

        /// <summary>
        /// Gold a lucky draw costs, and its prizes: a reward name of the reply ("gold", "diamond",
        /// "ticket"; "empty" wins nothing) with its amount, each as likely; Random draws one.
        /// </summary>
        public int GambleCost { get; set; } = 100;

        /// <summary>Gold of a creep's collection reward, once a creep.</summary>
        public int MonsterAwardGold { get; set; } = 20;
        public List<KeyValuePair<string, int>> GamblePrizes { get; set; } = new List<KeyValuePair<string, int>>
        {
            new KeyValuePair<string, int>("empty", 0),
            new KeyValuePair<string, int>("gold", 200),
            new KeyValuePair<string, int>("diamond", 5),
            new KeyValuePair<string, int>("ticket", 1),
        };
        public Random Random { get; set; } = new Random();

        /// <summary>Souls (diamonds) of the daily reward.</summary>
        public int DailyAwardSoul { get; set; } = 10;

        /// <summary>Today's shop.</summary>
        public readonly List<Offer> Offers = new List<Offer>
        {
            new Offer { Id = 1, Group = "free.gold", Fields = "\"cnt\":100", Stock = 1, GrantGold = 100 },
            new Offer { Id = 2, Group = "free.normal_box", Stock = 1, IsBox = true, GrantGold = 50 },
            new Offer { Id = 11, Group = "daily.hero", Fields = "\"cnt\":5,\"hero_id\":1001", Gold = 300, Stock = 1 },
            new Offer { Id = 31, Group = "gold", Fields = "\"cnt\":1000", Diamond = 10, GrantGold = 1000 },
            new Offer { Id = 41, Group = "diamond", Fields = "\"cnt\":60", MoneyCents = 600 },
        };

        public GameServer()
        {
            _routes = new Dictionary<string, Func<IDictionary<string, string>, string>>
            {
                { "config", f => Ok("\"min_version\":" + MinVersion.ToString(CultureInfo.InvariantCulture) + ",\"time\":" + Now()) },
                { "login/guest", LoginGuest },
                { "login/session", f => WithAccount(f, UserReply) },
                { "testEnd", f => Ok("\"end\":" + (TestEnded ? "true" : "false")) },
                { "user/info", f => WithAccount(f, UserInfo) },
                { "achievement/set", f => WithAccount(f, a => SetAchievements(a, f)) },
                { "achievement/receive", f => WithAccount(f, a => ReceiveAchievement(a, f)) },
                { "mission/dailyAward", f => WithAccount(f, DailyAward) },
                { "hero/list", f => WithAccount(f, a => OkArray(HeroEntries(a))) },
                { "pet/list", f => WithAccount(f, a => OkArray(PetEntries(a))) },
                { "smithy/list", f => WithAccount(f, a => Ok("\"weapon\":[" + string.Join(",", a.SmithyWeapons) + "],\"component\":[" + string.Join(",", a.SmithyComponents) + "],\"decorations\":[" + string.Join(",", a.SmithyOrnaments) + "]")) },
                { "smithy/unlock", f => WithAccount(f, a => Smithy(a, f, SmithyUnlockDiamond, 0)) },
                { "smithy/build", f => WithAccount(f, a => Smithy(a, f, 0, SmithyBuildGold)) },
                { "gamble", f => WithAccount(f, Gamble) },
                { "monster/list", f => WithAccount(f, MonsterList) },
                { "monster/update", f => WithAccount(f, a => UpdateMonsters(a, f)) },
                { "monster/award", f => WithAccount(f, a => AwardMonster(a, f)) },
                { "hero/upgrade", f => WithAccount(f, a => Upgrade(a, a.Heroes, f, "hero_id")) },
                { "pet/upgrade", f => WithAccount(f, a => Upgrade(a, a.Pets, f, "pet_id")) },
                { "pet/select", f => WithAccount(f, a => SelectPet(a, f)) },
                { "challenge/seed", f => Ok("\"seed\":" + (int)(DateTime.UtcNow.Date - new DateTime(1970, 1, 1)).TotalDays + ",\"factor\":[" + string.Join(",", ChallengeFactors) + "]") },
                { "challenge/start", f => WithAccount(f, StartChallenge) },
                { "challenge/end", f => WithAccount(f, a => EndChallenge(a, f)) },
                { "game/start", f => WithAccount(f, a => Ok("\"ticket\":\"" + Guid.NewGuid().ToString("N") + "\"")) },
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
                // A new account owns the heroes that need no unlock (UnlockType 0), at level 1.
                string heroes = System.IO.Path.Combine(UnityEngine.Application.dataPath, "heroes.json");
                if (System.IO.File.Exists(heroes))
                    foreach (HeroDef hero in System.Text.Json.JsonSerializer.Deserialize<List<HeroDef>>(System.IO.File.ReadAllText(heroes)))
                        if (hero.UnlockType == 0)
                            account.Heroes[hero.Id] = 1;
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

        private string UserInfo(Account account)
        {
            var achievements = new List<string>();
            foreach (var pair in account.Achievements)
                achievements.Add("{\"id\":" + pair.Key + ",\"value\":" + pair.Value + ",\"receive\":" + (account.AchievementsReceived.Contains(pair.Key) ? "true" : "false") + "}");
            return Ok("\"gold\":" + account.Gold + ",\"diamond\":" + account.Diamond + ",\"ticket\":" + account.Ticket
                + ",\"daily_award\":" + (account.DailyAwardDay != DateTime.UtcNow.Date ? "true" : "false")
                + ",\"achievement\":[" + string.Join(",", achievements) + "]");
        }

        private string SetAchievements(Account account, IDictionary<string, string> fields)
        {
            string json;
            if (!fields.TryGetValue("achievement", out json))
                return Error(BadRequest);
            var values = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, int>>(json);
            foreach (var pair in values)
                account.Achievements[int.Parse(pair.Key, CultureInfo.InvariantCulture)] = pair.Value;
            return Ok("");
        }

        /// <summary>
        /// Grants an achievement's award once its progress reaches the table's count: AwardType 0
        /// is gold, any other type diamonds.
        /// </summary>
        private string ReceiveAchievement(Account account, IDictionary<string, string> fields)
        {
            string idText;
            int id;
            if (!fields.TryGetValue("achievement_id", out idText) || !int.TryParse(idText, out id))
                return Error(BadRequest);
            AchievementDef def = Achievements().Find(a => a.Id == id);
            int progress;
            account.Achievements.TryGetValue(id, out progress);
            if (def == null || progress < def.Count || account.AchievementsReceived.Contains(id))
                return Error(NotEnough);
            account.AchievementsReceived.Add(id);
            if (def.AwardType == 0)
            {
                account.Gold += def.Award;
                return Ok("\"gold\":" + def.Award);
            }
            account.Diamond += def.Award;
            return Ok("\"diamond\":" + def.Award);
        }

        private List<AchievementDef> Achievements()
        {
            if (_achievements == null)
            {
                string path = System.IO.Path.Combine(UnityEngine.Application.dataPath, "achievement", "achievement.json");
                _achievements = System.IO.File.Exists(path)
                    ? System.Text.Json.JsonSerializer.Deserialize<AchievementTable>(System.IO.File.ReadAllText(path)).Achievements
                    : new List<AchievementDef>();
            }
            return _achievements;
        }

        private static List<string> HeroEntries(Account account)
        {
            var entries = new List<string>();
            foreach (var pair in account.Heroes)
                entries.Add("{\"hero_id\":" + pair.Key + ",\"level\":" + pair.Value + "}");
            return entries;
        }

        /// <summary>
        /// Owned pets as PlayerData.RequestPetList reads them: the first five fields are the gold
        /// each level's upgrade costs (read by position), then the id, level and whether it is in use.
        /// </summary>
        private List<string> PetEntries(Account account)
        {
            var entries = new List<string>();
            foreach (var pair in account.Pets)
            {
                var entry = new StringBuilder("{");
                for (int level = 0; level < 5; level++)
                    entry.Append("\"" + (level + 1) + "\":{\"gold\":" + UpgradeGoldPerLevel * level + "},");
                entry.Append("\"pet_id\":" + pair.Key + ",\"level\":" + pair.Value + ",\"used\":" + (pair.Key == account.SelectedPet ? "true" : "false") + "}");
                entries.Add(entry.ToString());
            }
            return entries;
        }

        /// <summary>
        /// Unlocks or builds a forge item (type weapon, component or decorations) for the given
        /// diamonds or gold; an unlocked id joins the smithy list.
        /// </summary>
        private string Smithy(Account account, IDictionary<string, string> fields, int diamond, int gold)
        {
            string type, idText;
            int id;
            if (!fields.TryGetValue("type", out type) || !fields.TryGetValue("id", out idText) || !int.TryParse(idText, out id))
                return Error(BadRequest);
            List<int> owned = type == "weapon" ? account.SmithyWeapons : type == "component" ? account.SmithyComponents : type == "decorations" ? account.SmithyOrnaments : null;
            if (owned == null)
                return Error(BadRequest);
            if (account.Diamond < diamond || account.Gold < gold)
                return Error(NotEnough);
            account.Diamond -= diamond;
            account.Gold -= gold;
            if (diamond > 0 && !owned.Contains(id))
                owned.Add(id);
            return Ok("\"gold\":" + gold + ",\"diamond\":" + diamond);
        }

        private string MonsterList(Account account)
        {
            var entries = new List<string>();
            foreach (var pair in account.Monsters)
                entries.Add("{\"id\":" + pair.Key + ",\"award\":" + (account.MonstersAwarded.Contains(pair.Key) ? "true" : "false") + ",\"kill\":" + pair.Value[0] + ",\"die\":" + pair.Value[1] + "}");
            return OkArray(entries);
        }

        /// <summary>
        /// Keeps each sent creep's totals: First is the id, Second the kills, Third the deaths.
        /// </summary>
        private string UpdateMonsters(Account account, IDictionary<string, string> fields)
        {
            string json;
            if (!fields.TryGetValue("data", out json))
                return Error(BadRequest);
            foreach (var entry in System.Text.Json.JsonSerializer.Deserialize<List<Dictionary<string, int>>>(json))
            {
                int id, kills, deaths;
                entry.TryGetValue("First", out id);
                entry.TryGetValue("Second", out kills);
                entry.TryGetValue("Third", out deaths);
                account.Monsters[id] = new[] { kills, deaths };
            }
            return Ok("");
        }

        /// <summary>A collected creep's reward, once.</summary>
        private string AwardMonster(Account account, IDictionary<string, string> fields)
        {
            string idText;
            int id;
            if (!fields.TryGetValue("id", out idText) || !int.TryParse(idText, out id) || !account.Monsters.ContainsKey(id) || account.MonstersAwarded.Contains(id))
                return Error(NotEnough);
            account.MonstersAwarded.Add(id);
            account.Gold += MonsterAwardGold;
            return Ok("\"gold\":" + MonsterAwardGold);
        }

        /// <summary>
        /// A lucky draw: GambleCost gold for a prize drawn from GamblePrizes.
        /// </summary>
        private string Gamble(Account account)
        {
            if (account.Gold < GambleCost)
                return Error(NotEnough);
            account.Gold -= GambleCost;
            int roll = Random.Next(GamblePrizes.Count);
            KeyValuePair<string, int> prize = GamblePrizes[roll];
            switch (prize.Key)
            {
                case "gold": account.Gold += prize.Value; break;
                case "diamond": account.Diamond += prize.Value; break;
                case "ticket": account.Ticket += prize.Value; break;
                default: return Ok("\"cost\":" + GambleCost + ",\"empty\":true");
            }
            return Ok("\"cost\":" + GambleCost + ",\"" + prize.Key + "\":" + prize.Value);
        }

        /// <summary>
        /// Raises an owned hero or pet one level for UpgradeGoldPerLevel gold per level it has.
        /// </summary>
        private string Upgrade(Account account, Dictionary<int, int> levels, IDictionary<string, string> fields, string idName)
        {
            string idText;
            int id, level;
            if (!fields.TryGetValue(idName, out idText) || !int.TryParse(idText, out id) || !levels.TryGetValue(id, out level))
                return Error(BadRequest);
            int cost = UpgradeGoldPerLevel * level;
            if (account.Gold < cost)
                return Error(NotEnough);
            account.Gold -= cost;
            levels[id] = level + 1;
            return Ok("\"" + idName + "\":" + id + ",\"level\":" + (level + 1) + ",\"gold\":" + cost);
        }

        private string SelectPet(Account account, IDictionary<string, string> fields)
        {
            string idText;
            int id;
            if (!fields.TryGetValue("pet_id", out idText) || !int.TryParse(idText, out id) || !account.Pets.ContainsKey(id))
                return Error(BadRequest);
            account.SelectedPet = id;
            return Ok("");
        }

        /// <summary>
        /// A daily challenge run takes a ticket, or ChallengeCost diamonds without one.
        /// </summary>
        private string StartChallenge(Account account)
        {
            string paid;
            if (account.Ticket > 0)
            {
                account.Ticket--;
                paid = "\"sub_ticket\":1";
            }
            else if (account.Diamond >= ChallengeCost)
            {
                account.Diamond -= ChallengeCost;
                paid = "\"soul\":" + ChallengeCost;
            }
            else
            {
                return Error(NotEnough);
            }
            account.ChallengeTicket = Guid.NewGuid().ToString("N");
            return Ok("\"ticket\":\"" + account.ChallengeTicket + "\"," + paid);
        }

        /// <summary>
        /// Ends the run of the given ticket: the score is the number of rooms cleared (the "times"
        /// list).
        /// </summary>
        private string EndChallenge(Account account, IDictionary<string, string> fields)
        {
            string ticket, times, useTime;
            if (!fields.TryGetValue("ticket", out ticket) || ticket != account.ChallengeTicket || string.IsNullOrEmpty(ticket))
                return Error(BadRequest);
            fields.TryGetValue("times", out times);
            fields.TryGetValue("use_time", out useTime);
            int score = string.IsNullOrEmpty(times) ? 0 : System.Text.Json.JsonSerializer.Deserialize<List<System.Text.Json.JsonElement>>(times).Count;
            double time;
            if (!double.TryParse(useTime, NumberStyles.Float, CultureInfo.InvariantCulture, out time))
                time = 0;
            bool record = score > account.ChallengeBest;
            if (record)
                account.ChallengeBest = score;
            account.ChallengeTicket = "";
            return Ok("\"score\":" + score + ",\"use_time\":" + time.ToString("0.0##", CultureInfo.InvariantCulture) + ",\"new_record\":" + (record ? "true" : "false"));
        }

        /// <summary>The daily reward, once a server day.</summary>
        private string DailyAward(Account account)
        {
            if (account.DailyAwardDay == DateTime.UtcNow.Date)
                return Error(SoldOut);
            account.DailyAwardDay = DateTime.UtcNow.Date;
            account.Diamond += DailyAwardSoul;
            return Ok("\"soul\":" + DailyAwardSoul);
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
            // "free" holds one object per name; "daily" holds arrays per name; the other groups are
            // arrays.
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

        private static string OkArray(List<string> entries)
        {
            return "{\"error\":0,\"data\":[" + string.Join(",", entries) + "]}";
        }

        private static string Error(int code)
        {
            return "{\"error\":" + code + "}";
        }
    }
}
