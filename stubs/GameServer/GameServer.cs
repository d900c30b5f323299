// Stand-in for the game's HTTP server: an in-process server that the UnityWebRequest stand-in reaches for addresses on this machine; it keeps accounts in a file of the save folder and answers the title flow (config, login, the ended test), the account, honors, achievements, the daily reward, heroes and pets, upgrades and the forge priced from the data, the reward chests, runs, the daily challenge and its board and awards, the run archive and the shop.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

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
            /// <summary>The device id of a guest account.</summary>
            public string Guest;
            public int Uid;
            public string Session;
            public string Nickname;
            public int Gold = 1000;
            public int Diamond = 100;
            public int Ticket;
            public int ArchiveId;
            public string Archive = "";
            /// <summary>Offers' stock left by id, for the server day StockDay (the daily offers come back each day).</summary>
            public Dictionary<int, int> Stock = new Dictionary<int, int>();
            public DateTime StockDay;
            /// <summary>Achievement progress by id, and the ids whose reward was received.</summary>
            public Dictionary<int, int> Achievements = new Dictionary<int, int>();
            public HashSet<int> AchievementsReceived = new HashSet<int>();
            /// <summary>Medals won in runs, and the honors claimed with them.</summary>
            public int Medal;
            public List<int> Honors = new List<int>();
            /// <summary>The run in progress (game/start's ticket), the runs ended, and box coins won.</summary>
            public string GameTicket = "";
            public int Games;
            public int NormalBoxCoin, DoubleNormalBoxCoin;
            /// <summary>Owned heroes and pets by id with their level, the pet in use, and the forge's unlocked ids.</summary>
            public Dictionary<int, int> Heroes = new Dictionary<int, int>();
            /// <summary>The furthest chapter reached with each hero: upper, lower, game mode.</summary>
            public Dictionary<int, int[]> HeroChapters = new Dictionary<int, int[]>();
            public Dictionary<int, int> HeroParts = new Dictionary<int, int>();
            public Dictionary<int, int> Pets = new Dictionary<int, int>();
            public int SelectedPet;
            public List<int> SmithyWeapons = new List<int>(), SmithyComponents = new List<int>(), SmithyOrnaments = new List<int>();
            /// <summary>Forge parts, and the cards (scrolls) that a forge unlock needs, by type (weapon, component, decorations).</summary>
            public Dictionary<string, int> Parts = new Dictionary<string, int>();
            public Dictionary<string, List<int>> Cards = new Dictionary<string, List<int>>();
            /// <summary>The daily challenge run in progress (its ticket), the best score, and each day's result by server date (yyyy-MM-dd).</summary>
            public string ChallengeTicket = "";
            public int ChallengeBest;
            public Dictionary<string, ChallengeDay> ChallengeDays = new Dictionary<string, ChallengeDay>();
            /// <summary>Gold box coins (the gold reward chest's).</summary>
            public int GoldBoxCoin;
            /// <summary>The creep collection: kills and deaths by creep id, and the ids whose reward was taken.</summary>
            public Dictionary<int, int[]> Monsters = new Dictionary<int, int[]>();
            public HashSet<int> MonstersAwarded = new HashSet<int>();
            /// <summary>Server day (UTC date) of the last daily reward.</summary>
            public DateTime DailyAwardDay = DateTime.MinValue;
        }

        /// <summary>
        /// An account's daily challenge on one day: its best run (score, time, the run's extra), the
        /// runs ended, the highest run count whose task award was taken, and whether the day's rank
        /// award was taken.
        /// </summary>
        public class ChallengeDay
        {
            public int Score;
            public double UseTime;
            public string Extra = "";
            public int Runs;
            public int TaskAward;
            public bool RankAward;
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
            /// <summary>The forge card a "daily.cards" offer grants: its type and id.</summary>
            public string CardType;
            public int CardId;
            /// <summary>The hero parts a "daily.hero" offer grants: the hero's id and the count.</summary>
            public int HeroId, HeroParts;
        }

        private readonly Dictionary<string, Func<IDictionary<string, string>, string>> _routes;
        private readonly Dictionary<string, Account> _bySession = new Dictionary<string, Account>();
        private readonly Dictionary<string, Account> _byGuest = new Dictionary<string, Account>();
        private int _nextUid = 10001;
        private int _nextArchiveId = 1;

        /// <summary>Lowest client version the server accepts.</summary>
        public double MinVersion { get; set; }

        /// <summary>Gold a pet upgrade costs per level the pet already has.</summary>
        public int UpgradeGoldPerLevel { get; set; } = 100;

        /// <summary>
        /// The server's settings that the config reply carries (ServerSettings.LevelRewards and
        /// ScoreThresholds): the gold and the hero's parts that a hero upgrade to each level costs.
        /// </summary>
        public Dictionary<int, int> HeroUpgradeGold { get; set; } = Enumerable.Range(2, 9).ToDictionary(level => level, level => 100 * (level - 1));
        public Dictionary<int, int> HeroUpgradeParts { get; set; } = Enumerable.Range(2, 9).ToDictionary(level => level, level => 5 * (level - 1));

        /// <summary>Medals and normal box coins a run wins for each stage it reached.</summary>
        public int MedalsPerStage { get; set; } = 1;
        public int BoxCoinsPerStage { get; set; } = 10;

        /// <summary>Diamonds a paid revive costs (game/revival; the config reply's revival_cost).</summary>
        public int RevivalCost { get; set; } = 20;

        /// <summary>Ids of today's daily challenge elements, and the diamonds a run costs without a ticket.</summary>
        public int[] ChallengeFactors { get; set; } = new int[0];
        public int ChallengeCost { get; set; } = 10;

        /// <summary>
        /// The daily challenge's task awards: the runs of a day that each award needs (the window's
        /// thresholds), and what it gives (a reward name of the reply: "gold", "diamond",
        /// "normal_box_coin", "gold_box_coin", "ticket", with its amount).
        /// </summary>
        public List<(int Runs, string Reward, int Amount)> ChallengeTaskAwards { get; set; } = new List<(int, string, int)>
        {
            (3, "gold", 200), (7, "gold_box_coin", 10), (15, "ticket", 1),
        };

        /// <summary>Diamonds of a finished day's rank award by rank (1 to 10), as the leaderboard's rows show them.</summary>
        public int[] ChallengeRankSouls { get; set; } = { 50, 40, 30, 20, 10, 5, 5, 5, 5, 5 };

        /// <summary>
        /// The reward chests (box/open's box_type 0, normal, and 1, gold): the box coins an opening
        /// costs, and what it gives: gold, parts of one of the account's heroes drawn by Random,
        /// weapon parts and diamonds.
        /// </summary>
        public List<(int Cost, int Gold, int HeroParts, int WeaponParts, int Diamond)> Boxes { get; set; } = new List<(int, int, int, int, int)>
        {
            (30, 100, 5, 0, 0), (10, 300, 0, 5, 10),
        };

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
            new Offer { Id = 11, Group = "daily.hero", Fields = "\"cnt\":5,\"hero_id\":10001", Gold = 300, Stock = 1, HeroId = 10001, HeroParts = 5 },
            new Offer { Id = 21, Group = "daily.cards", Fields = "\"card_id\":11001,\"quality\":1,\"type\":\"weapon\"", Diamond = 5, Stock = 1, CardType = "weapon", CardId = 11001 },
            new Offer { Id = 31, Group = "gold", Fields = "\"cnt\":1000", Diamond = 10, GrantGold = 1000 },
            new Offer { Id = 41, Group = "diamond", Fields = "\"cnt\":60", MoneyCents = 600 },
        };

        public GameServer()
        {
            _routes = new Dictionary<string, Func<IDictionary<string, string>, string>>
            {
                { "config", f => Ok("\"min_version\":" + MinVersion.ToString(CultureInfo.InvariantCulture) + ",\"time\":" + Now()
                    + ",\"upgrade_gold\":" + JsonSerializer.Serialize(HeroUpgradeGold) + ",\"upgrade_parts\":" + JsonSerializer.Serialize(HeroUpgradeParts)
                    + ",\"normal_box_cost\":" + Boxes[0].Cost + ",\"gold_box_cost\":" + Boxes[1].Cost + ",\"revival_cost\":" + RevivalCost) },
                { "time", f => Ok("\"time\":" + Now()) },
                { "login/guest", LoginGuest },
                { "login/session", f => WithAccount(f, UserReply) },
                // The test has ended: the check refuses every start, whatever code is sent.
                { "testEnd", f => Ok("\"end\":true") },
                { "user/info", f => WithAccount(f, UserInfo) },
                { "achievement/set", f => WithAccount(f, a => SetAchievements(a, f)) },
                { "achievement/receive", f => WithAccount(f, a => ReceiveAchievement(a, f)) },
                { "mission/dailyAward", f => WithAccount(f, DailyAward) },
                { "hero/list", f => WithAccount(f, a => OkArray(HeroEntries(a))) },
                { "pet/list", f => WithAccount(f, a => OkArray(PetEntries(a))) },
                { "smithy/list", f => WithAccount(f, a => Ok("\"weapon\":[" + string.Join(",", a.SmithyWeapons) + "],\"component\":[" + string.Join(",", a.SmithyComponents) + "],\"decorations\":[" + string.Join(",", a.SmithyOrnaments) + "]")) },
                { "smithy/unlock", f => WithAccount(f, a => Smithy(a, f, true)) },
                { "smithy/build", f => WithAccount(f, a => Smithy(a, f, false)) },
                { "honor/receive", f => WithAccount(f, a => ReceiveHonor(a, f)) },
                { "gamble", f => WithAccount(f, Gamble) },
                { "monster/list", f => WithAccount(f, MonsterList) },
                { "monster/update", f => WithAccount(f, a => UpdateMonsters(a, f)) },
                { "monster/award", f => WithAccount(f, a => AwardMonster(a, f)) },
                { "hero/upgrade", f => WithAccount(f, a => UpgradeHero(a, f)) },
                { "pet/upgrade", f => WithAccount(f, a => UpgradePet(a, f)) },
                { "box/open", f => WithAccount(f, a => OpenBox(a, f)) },
                { "pet/select", f => WithAccount(f, a => SelectPet(a, f)) },
                { "challenge/seed", f => Ok("\"seed\":" + (int)(DateTime.UtcNow.Date - new DateTime(1970, 1, 1)).TotalDays + ",\"factor\":[" + string.Join(",", ChallengeFactors) + "]") },
                { "challenge/start", f => WithAccount(f, StartChallenge) },
                { "challenge/end", f => WithAccount(f, a => EndChallenge(a, f)) },
                { "challenge/leaderboard", f => WithAccount(f, a => Leaderboard(a, f)) },
                { "challenge/taskAward", f => WithAccount(f, ChallengeTaskAward) },
                { "challenge/topAward", f => WithAccount(f, a => ChallengeTopAward(a, f)) },
                { "game/start", f => WithAccount(f, a => Ok("\"ticket\":\"" + (a.GameTicket = Guid.NewGuid().ToString("N")) + "\"")) },
                { "game/end", f => WithAccount(f, a => EndGame(a, f)) },
                { "game/revival", f => WithAccount(f, Revive) },
                { "archive/get", f => WithAccount(f, a => Ok("\"aid\":" + a.ArchiveId + ",\"data\":" + Quote(a.Archive))) },
                { "archive/set", f => WithAccount(f, a => SetArchive(a, f)) },
                { "archive/use", f => WithAccount(f, a => Ok("")) },
                { "store/list", f => WithAccount(f, ShopList) },
                { "store/buy", f => WithAccount(f, a => Buy(a, f)) },
            };
            if (File.Exists(StorePath))
            {
                var store = JsonSerializer.Deserialize<Store>(File.ReadAllText(StorePath), StoreOptions);
                _nextUid = store.NextUid;
                _nextArchiveId = store.NextArchiveId;
                foreach (Account account in store.Accounts)
                    Add(account);
            }
        }

        /// <summary>What the server keeps in the save folder: the accounts and the next ids.</summary>
        private class Store
        {
            public int NextUid;
            public int NextArchiveId;
            public List<Account> Accounts = new List<Account>();
        }

        private static readonly JsonSerializerOptions StoreOptions = new JsonSerializerOptions { IncludeFields = true };

        private static string StorePath => Path.Combine(UnityEngine.Application.persistentDataPath, "server.json");

        private void Save()
        {
            var store = new Store { NextUid = _nextUid, NextArchiveId = _nextArchiveId, Accounts = _bySession.Values.ToList() };
            File.WriteAllText(StorePath, JsonSerializer.Serialize(store, StoreOptions));
        }

        private void Add(Account account)
        {
            _byGuest[account.Guest] = account;
            _bySession[account.Session] = account;
        }

        /// <summary>A table of the data folder (such as "heroes" or "upgrade"), read as ConfigManager reads it; null when missing.</summary>
        private static JsonNode Data(string name)
        {
            string path = Path.Combine(UnityEngine.Application.dataPath, name + ".json");
            return File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)) : null;
        }

        private static IEnumerable<JsonNode> Rows(string name)
        {
            return (Data(name) as JsonArray ?? new JsonArray()).Where(row => row != null);
        }

        private static JsonNode Row(string name, int id)
        {
            return Rows(name).FirstOrDefault(row => (int)row["Id"] == id);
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
                {
                    string reply = route(fields);
                    Save();
                    return reply;
                }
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
                account = new Account { Guest = guest, Uid = _nextUid++, Session = Guid.NewGuid().ToString("N") };
                account.Nickname = "Guest" + account.Uid;
                // A new account owns the heroes that need no unlock (UnlockType 0), at level 1.
                foreach (JsonNode hero in Rows("heroes"))
                    if ((int)hero["UnlockType"] == 0)
                        account.Heroes[(int)hero["Id"]] = 1;
                // And the pets that need no unlock, at level 1.
                foreach (JsonNode pet in Rows("pets"))
                    if ((int)pet["UnlockType"] == 0)
                        account.Pets[(int)pet["Id"]] = 1;
                Add(account);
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
                + ",\"achievement\":[" + string.Join(",", achievements) + "]"
                + ",\"medal\":" + account.Medal + ",\"medal_award\":[" + string.Join(",", account.Honors) + "]"
                + ",\"normal_box_coin\":" + account.NormalBoxCoin + ",\"double_normal_box_coin\":" + account.DoubleNormalBoxCoin + ",\"gold_box_coin\":" + account.GoldBoxCoin
                + ",\"challange_award\":" + (RankAwards(account, null).Count > 0 ? "true" : "false")
                + ",\"parts_hero\":[" + string.Join(",", account.HeroParts.Select(p => "{\"id\":" + p.Key + ",\"cnt\":" + p.Value + "}")) + "]"
                + string.Concat(SmithyTypes.Select(type => ",\"parts_" + type + "\":" + PartsOf(account, type) + ",\"card_" + type + "\":[" + string.Join(",", CardsOf(account, type)) + "]")));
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

        /// <summary>
        /// Every hero of heroes.json with the account's level (0 while locked, then with its unlock
        /// price in diamonds) and the furthest chapter it reached.
        /// </summary>
        private static List<string> HeroEntries(Account account)
        {
            var entries = new List<string>();
            foreach (JsonNode hero in Rows("heroes"))
            {
                int id = (int)hero["Id"], level;
                int[] chapter;
                account.Heroes.TryGetValue(id, out level);
                var entry = new StringBuilder("{\"hero_id\":" + id + ",\"level\":" + level);
                if (account.HeroChapters.TryGetValue(id, out chapter))
                    entry.Append(",\"chapterUpper\":" + chapter[0] + ",\"chapterLower\":" + chapter[1] + ",\"gameMode\":" + chapter[2]);
                if (level == 0)
                    entry.Append(",\"unlock_diamond\":" + (int)hero["UnlockAmount"]);
                entries.Add(entry.Append('}').ToString());
            }
            return entries;
        }

        /// <summary>
        /// Every pet of pets.json as PlayerData.RequestPetList reads it: the first five fields are the
        /// gold that leaving each level costs (read by position; level 0 is the unlock, at the pet's
        /// UnlockAmount), then the id, the account's level (0 while locked) and whether it is in use.
        /// </summary>
        private List<string> PetEntries(Account account)
        {
            var entries = new List<string>();
            foreach (JsonNode pet in Rows("pets"))
            {
                int id = (int)pet["Id"];
                var entry = new StringBuilder("{");
                for (int level = 0; level < 5; level++)
                    entry.Append("\"" + (level + 1) + "\":{\"gold\":" + PetPrice(pet, level) + "},");
                entry.Append("\"pet_id\":" + id + ",\"level\":" + account.Pets.GetValueOrDefault(id) + ",\"used\":" + (id == account.SelectedPet ? "true" : "false") + "}");
                entries.Add(entry.ToString());
            }
            return entries;
        }

        /// <summary>The gold that takes a pet of pets.json from level to the next: its UnlockAmount from 0, UpgradeGoldPerLevel per level after.</summary>
        private int PetPrice(JsonNode pet, int level)
        {
            return level == 0 ? (int)pet["UnlockAmount"] : UpgradeGoldPerLevel * level;
        }

        private static readonly string[] SmithyTypes = { "weapon", "component", "decorations" };

        private static List<int> CardsOf(Account account, string type)
        {
            if (!account.Cards.ContainsKey(type))
                account.Cards[type] = new List<int>();
            return account.Cards[type];
        }

        private static int PartsOf(Account account, string type)
        {
            int parts;
            return account.Parts.TryGetValue(type, out parts) ? parts : 0;
        }

        /// <summary>
        /// Unlocks (for diamonds) or builds (for gold and forge parts) a forge item of type weapon,
        /// component or decorations, priced from upgrade.json's forge rows as the forge window reads
        /// them: a weapon of guns.json or swords.json by its quality (weapon_diamond, weapon_gold,
        /// weapon_part; weapon 10136 unlocks free), a component of rand_abilities or an ornament of
        /// ornament.json by other_made. An id in no table, an unlock of an item unlocked already
        /// (one of UnlockType 0 from the start) or without its card, a build of an item not
        /// unlocked, or too little is refused; an unlocked id joins the smithy list.
        /// </summary>
        private string Smithy(Account account, IDictionary<string, string> fields, bool unlock)
        {
            string type;
            fields.TryGetValue("type", out type);
            int id = IntField(fields, "id"), index = Array.IndexOf(SmithyTypes, type);
            JsonNode weapon = index == 0 ? Row("guns", id) ?? Row("swords", id) : null, row = index == 2 ? Row("ornament", id) : weapon;
            // UnlockType 0 is unlocked from the start, as the forge's lists read it.
            int? unlockType = index == 1 ? ComponentUnlockType(id) : row == null ? null : (int?)row["UnlockType"] ?? 0;
            if (unlockType == null || (weapon != null && (int)weapon["Quality"] < 1))
                return Error(BadRequest);
            List<int> owned = new[] { account.SmithyWeapons, account.SmithyComponents, account.SmithyOrnaments }[index];
            JsonNode upgrade = Data("upgrade");
            JsonNode table = index == 0 ? upgrade : upgrade?["other_made"];
            string prefix = new[] { "weapon_", "component_", "ornament_" }[index];
            int quality = index == 0 ? (int)weapon["Quality"] - 1 : -1;
            int? diamond = unlock ? Price(table, prefix + (index == 0 ? "diamond" : "unlock"), quality) : 0;
            int? gold = unlock ? 0 : Price(table, prefix + "gold", quality);
            int? parts = unlock ? 0 : Price(table, prefix + "part", quality);
            if (diamond == null || gold == null || parts == null || unlock == (unlockType == 0 || owned.Contains(id)) || (unlock && !CardsOf(account, type).Contains(id)))
                return Error(BadRequest);
            if (id == 10136 && index == 0)
                diamond = 0;
            if (account.Diamond < diamond || account.Gold < gold || PartsOf(account, type) < parts)
                return Error(NotEnough);
            account.Diamond -= diamond.Value;
            account.Gold -= gold.Value;
            account.Parts[type] = PartsOf(account, type) - parts.Value;
            if (unlock)
                owned.Add(id);
            return Ok("\"gold\":" + gold + ",\"diamond\":" + diamond + ",\"parts\":" + parts);
        }

        /// <summary>A price of a forge row: table[key], or its element at index when index is 0 or more; null when missing.</summary>
        private static int? Price(JsonNode table, string key, int index)
        {
            JsonNode node = table?[key];
            if (index >= 0)
                node = node is JsonArray array && index < array.Count ? array[index] : null;
            return node == null ? (int?)null : (int)node;
        }

        /// <summary>The UnlockType of a component of the item abilities (Abilities/Item/rand_abilities.txt, as ConfigManager reads them); null for an id in none.</summary>
        private static int? ComponentUnlockType(int id)
        {
            string path = Path.Combine(UnityEngine.Application.dataPath, "Abilities", "Item", "rand_abilities.txt");
            KVLib.KeyValue component = id > 0 && File.Exists(path)
                ? KVLib.KVParser.KV1.Parse(File.ReadAllText(path)).Children.FirstOrDefault(c => c["Id"] != null && c["Id"].GetInt() == id) : null;
            return component == null ? null : component["UnlockType"]?.GetInt() ?? 0;
        }

        /// <summary>
        /// Claims an honor of rongyao.json as the honor window offers it (PlayerData.IsMedalClaimable):
        /// not claimed yet, the one before it claimed (the first excepted) and the account's medals
        /// at its Count. The claim is recorded (user/info's medal_award) and its award given by
        /// AwardType: gold, diamonds, a hero at level 1 (FreeHero and GetHero: the hero of Award;
        /// RandHero: a locked one drawn; OpenHero: the hero of Award, as hero 10003's row says), double
        /// box coins, tickets, parts of the picked hero (hero_id), or gold in the reward list
        /// (HeroItem); an honor that opens a room gives nothing more.
        /// </summary>
        private string ReceiveHonor(Account account, IDictionary<string, string> fields)
        {
            int id = IntField(fields, "id"), heroId = IntField(fields, "hero_id");
            JsonNode honor = (Data("rongyao")?["configArray"] as JsonArray ?? new JsonArray()).FirstOrDefault(h => h != null && (int)h["Id"] == id);
            if (honor == null)
                return Error(BadRequest);
            if (account.Honors.Contains(id) || (id != 1 && !account.Honors.Contains(id - 1)) || account.Medal < (int)honor["Count"])
                return Error(NotEnough);
            int award = (int)honor["Award"], awardType = (int)honor["AwardType"];
            string reply = "";
            switch (awardType)
            {
                case 0: account.Gold += award; break;
                case 1: account.Diamond += award; break;
                case 6:
                    if (Row("heroes", award) == null)
                        return Error(BadRequest);
                    account.Heroes[award] = Math.Max(1, account.Heroes.GetValueOrDefault(award));
                    break;
                case 2:
                case 3:
                case 4:
                    List<int> locked = Rows("heroes").Select(h => (int)h["Id"]).Where(h => !account.Heroes.ContainsKey(h)).ToList();
                    int hero = awardType == 4 && locked.Count > 0 ? locked[Random.Next(locked.Count)] : award;
                    if (Row("heroes", hero) == null)
                        return Error(BadRequest);
                    account.Heroes[hero] = Math.Max(1, account.Heroes.GetValueOrDefault(hero));
                    reply = "\"base\":{\"hero\":[{\"id\":" + hero + ",\"cnt\":0}]}";
                    break;
                case 7: account.DoubleNormalBoxCoin += award; break;
                case 8: account.Ticket += award; break;
                case 9:
                    if (Row("heroes", heroId) == null)
                        return Error(BadRequest);
                    account.HeroParts[heroId] = account.HeroParts.GetValueOrDefault(heroId) + award;
                    break;
                case 10:
                    account.Gold += award;
                    reply = "\"base\":{\"gold\":" + award + "}";
                    break;
            }
            account.Honors.Add(id);
            return Ok(reply);
        }

        /// <summary>
        /// Ends the run of game/start's ticket: each stage it reached (six a chapter, from the sent
        /// chapterUpper and chapterLower) wins MedalsPerStage medals and BoxCoinsPerStage normal box
        /// coins; the hero keeps the furthest chapter it reached.
        /// </summary>
        private string EndGame(Account account, IDictionary<string, string> fields)
        {
            string ticket;
            fields.TryGetValue("ticket", out ticket);
            int upper = IntField(fields, "chapterUpper"), lower = IntField(fields, "chapterLower"), hero = IntField(fields, "hero_id");
            if (string.IsNullOrEmpty(ticket) || ticket != account.GameTicket || upper < 1 || lower < 0)
                return Error(BadRequest);
            account.GameTicket = "";
            int stages = (upper - 1) * 6 + lower + 1;
            int[] best;
            if (!account.HeroChapters.TryGetValue(hero, out best) || best[0] * 6 + best[1] < upper * 6 + lower)
                account.HeroChapters[hero] = new[] { upper, lower, IntField(fields, "gameMode") };
            account.Medal += stages * MedalsPerStage;
            account.NormalBoxCoin += stages * BoxCoinsPerStage;
            return Ok("\"medal\":" + stages * MedalsPerStage + ",\"normal_box_coin\":" + stages * BoxCoinsPerStage + ",\"gid\":" + ++account.Games);
        }

        /// <summary>A paid revive: RevivalCost diamonds, refused when the account has fewer; the reply's soul is the charge.</summary>
        private string Revive(Account account)
        {
            if (account.Diamond < RevivalCost)
                return Error(NotEnough);
            account.Diamond -= RevivalCost;
            return Ok("\"soul\":" + RevivalCost);
        }

        private static int IntField(IDictionary<string, string> fields, string name)
        {
            string text;
            int value;
            return fields.TryGetValue(name, out text) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        private string MonsterList(Account account)
        {
            var entries = new List<string>();
            foreach (var pair in account.Monsters)
                entries.Add("{\"id\":" + pair.Key + ",\"award\":" + (account.MonstersAwarded.Contains(pair.Key) ? "true" : "false") + ",\"kill\":" + pair.Value[0] + ",\"die\":" + pair.Value[1] + "}");
            return OkArray(entries);
        }

        /// <summary>
        /// Keeps each sent creep's totals: First is the id, Second the kills, Third the deaths. A
        /// total never goes down: a creep that the run had not listed is sent with a count that
        /// starts again after each send.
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
                int[] old;
                account.Monsters[id] = account.Monsters.TryGetValue(id, out old) ? new[] { Math.Max(old[0], kills), Math.Max(old[1], deaths) } : new[] { kills, deaths };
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
        /// A hero upgrade: an owned hero goes one level up for the gold and parts of the server's
        /// settings (HeroUpgradeGold, HeroUpgradeParts; none past the top level); a locked one
        /// (level 0) is unlocked as heroes.json says: UnlockType 2 for its UnlockAmount in diamonds,
        /// 3 once honor UnlockAmount is claimed, 4 once a run reached chapter UnlockAmount, 1 (for
        /// money) stays unpaid.
        /// </summary>
        private string UpgradeHero(Account account, IDictionary<string, string> fields)
        {
            int id = IntField(fields, "hero_id"), level, gold = 0, parts = 0, diamond = 0;
            JsonNode hero = Row("heroes", id);
            if (hero == null)
                return Error(BadRequest);
            account.Heroes.TryGetValue(id, out level);
            if (level == 0)
            {
                switch ((int)hero["UnlockType"])
                {
                    case 1: return Error(NotPaid);
                    case 2: diamond = (int)hero["UnlockAmount"]; break;
                    case 3:
                        if (!account.Honors.Contains((int)hero["UnlockAmount"]))
                            return Error(NotEnough);
                        break;
                    case 4:
                        if (!account.HeroChapters.Values.Any(chapter => chapter[0] >= (int)hero["UnlockAmount"]))
                            return Error(NotEnough);
                        break;
                    default: return Error(BadRequest);
                }
            }
            else if (!HeroUpgradeGold.TryGetValue(level + 1, out gold))
                return Error(BadRequest);
            else
                HeroUpgradeParts.TryGetValue(level + 1, out parts);
            int owned = account.HeroParts.GetValueOrDefault(id);
            if (account.Gold < gold || account.Diamond < diamond || owned < parts)
                return Error(NotEnough);
            account.Gold -= gold;
            account.Diamond -= diamond;
            if (parts > 0)
                account.HeroParts[id] = owned - parts;
            account.Heroes[id] = level + 1;
            return Ok("\"hero_id\":" + id + ",\"level\":" + (level + 1) + ",\"gold\":" + gold + ",\"diamond\":" + diamond + ",\"parts\":" + parts);
        }

        /// <summary>
        /// Raises a pet of pets.json one level for its price (PetPrice): from level 0 this unlocks it.
        /// </summary>
        private string UpgradePet(Account account, IDictionary<string, string> fields)
        {
            int id = IntField(fields, "pet_id"), level = account.Pets.GetValueOrDefault(id);
            JsonNode pet = Row("pets", id);
            if (pet == null)
                return Error(BadRequest);
            int cost = PetPrice(pet, level);
            if (account.Gold < cost)
                return Error(NotEnough);
            account.Gold -= cost;
            account.Pets[id] = level + 1;
            return Ok("\"pet_id\":" + id + ",\"level\":" + (level + 1) + ",\"gold\":" + cost);
        }

        private string SelectPet(Account account, IDictionary<string, string> fields)
        {
            int id = IntField(fields, "pet_id");
            if (account.Pets.GetValueOrDefault(id) < 1)
                return Error(BadRequest);
            account.SelectedPet = id;
            return Ok("");
        }

        /// <summary>
        /// Opens a reward chest of Boxes (box_type 0 for normal box coins, 1 for gold box coins) once
        /// the account holds its cost: the coins are taken and its rewards given, as ParseRewards
        /// reads them.
        /// </summary>
        private string OpenBox(Account account, IDictionary<string, string> fields)
        {
            int type = IntField(fields, "box_type");
            if (type < 0 || type >= Boxes.Count)
                return Error(BadRequest);
            var box = Boxes[type];
            if ((type == 0 ? account.NormalBoxCoin : account.GoldBoxCoin) < box.Cost)
                return Error(NotEnough);
            if (type == 0)
                account.NormalBoxCoin -= box.Cost;
            else
                account.GoldBoxCoin -= box.Cost;
            var rewards = new List<string>();
            account.Gold += box.Gold;
            if (box.Gold > 0) rewards.Add("\"gold\":" + box.Gold);
            List<int> heroes = account.Heroes.Where(h => h.Value > 0).Select(h => h.Key).ToList();
            if (box.HeroParts > 0 && heroes.Count > 0)
            {
                int hero = heroes[Random.Next(heroes.Count)];
                account.HeroParts[hero] = account.HeroParts.GetValueOrDefault(hero) + box.HeroParts;
                rewards.Add("\"hero\":[{\"id\":" + hero + ",\"cnt\":" + box.HeroParts + "}]");
            }
            account.Parts["weapon"] = PartsOf(account, "weapon") + box.WeaponParts;
            if (box.WeaponParts > 0) rewards.Add("\"weapon\":" + box.WeaponParts);
            account.Diamond += box.Diamond;
            return Ok("\"base\":{" + string.Join(",", rewards) + "},\"extend\":{\"diamond\":" + box.Diamond + "},\"" + (type == 0 ? "normal" : "gold") + "_box_coin\":" + box.Cost);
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
        /// list). The day's result counts the run and keeps the best one (more rooms, or as many in
        /// less time) with its extra.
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
            string today = Today();
            if (!account.ChallengeDays.TryGetValue(today, out ChallengeDay day))
                account.ChallengeDays[today] = day = new ChallengeDay();
            if (day.Runs++ == 0 || score > day.Score || (score == day.Score && time < day.UseTime))
            {
                day.Score = score;
                day.UseTime = time;
                fields.TryGetValue("extra", out day.Extra);
            }
            return Ok("\"score\":" + score + ",\"use_time\":" + time.ToString("0.0##", CultureInfo.InvariantCulture) + ",\"new_record\":" + (record ? "true" : "false"));
        }

        /// <summary>The server day of the daily challenge, as ChallengeClient.FormatDate writes it.</summary>
        private static string Today()
        {
            return DateTime.UtcNow.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        /// <summary>The accounts with a daily challenge result on the day, best first (more rooms, then less time).</summary>
        private List<Account> Ranking(string date)
        {
            return _bySession.Values.Where(a => a.ChallengeDays.ContainsKey(date ?? ""))
                .OrderByDescending(a => a.ChallengeDays[date].Score).ThenBy(a => a.ChallengeDays[date].UseTime).ThenBy(a => a.Uid).ToList();
        }

        private static string ChallengeEntry(Account account, ChallengeDay day, string more = "")
        {
            return "{\"uid\":" + account.Uid + ",\"nickname\":" + Quote(account.Nickname) + ",\"avatar\":\"\",\"score\":" + day.Score
                + ",\"use_time\":" + day.UseTime.ToString("0.0##", CultureInfo.InvariantCulture) + ",\"extra\":" + Quote(day.Extra) + more + "}";
        }

        /// <summary>
        /// A day's leaderboard: the accounts' results, best first ("scores"), and the asking
        /// account's own ("my") with its runs that day, the task award taken and whether the rank
        /// award was taken; "my" is empty when it has no result that day.
        /// </summary>
        private string Leaderboard(Account account, IDictionary<string, string> fields)
        {
            fields.TryGetValue("date", out string date);
            var scores = Ranking(date).Select(a => ChallengeEntry(a, a.ChallengeDays[date]));
            string my = account.ChallengeDays.TryGetValue(date ?? "", out ChallengeDay day)
                ? ChallengeEntry(account, day, ",\"challenge_cnt\":" + day.Runs + ",\"challenge_award_cnt\":" + day.TaskAward + ",\"rank_award\":" + (day.RankAward ? "true" : "false"))
                : "{}";
            return Ok("\"scores\":[" + string.Join(",", scores) + "],\"my\":" + my);
        }

        /// <summary>
        /// Today's next task award of ChallengeTaskAwards, once the day's runs reach its count; the
        /// reply's challenge_award_cnt is that count.
        /// </summary>
        private string ChallengeTaskAward(Account account)
        {
            account.ChallengeDays.TryGetValue(Today(), out ChallengeDay day);
            var award = ChallengeTaskAwards.FirstOrDefault(a => a.Runs > (day?.TaskAward ?? 0));
            if (day == null || award.Reward == null || day.Runs < award.Runs)
                return Error(NotEnough);
            day.TaskAward = award.Runs;
            switch (award.Reward)
            {
                case "gold": account.Gold += award.Amount; break;
                case "diamond": account.Diamond += award.Amount; break;
                case "normal_box_coin": account.NormalBoxCoin += award.Amount; break;
                case "gold_box_coin": account.GoldBoxCoin += award.Amount; break;
                case "ticket": account.Ticket += award.Amount; break;
            }
            return Ok("\"challenge_award_cnt\":" + award.Runs + "," + Quote(award.Reward) + ":" + award.Amount);
        }

        /// <summary>The account's rank awards not taken yet: the finished days (before today; only the given one when date is set) where it ranked in the top ten, with their diamonds.</summary>
        private List<(ChallengeDay Day, int Soul)> RankAwards(Account account, string date)
        {
            var awards = new List<(ChallengeDay, int)>();
            foreach (var pair in account.ChallengeDays)
            {
                int rank = Ranking(pair.Key).IndexOf(account);
                if (!pair.Value.RankAward && string.CompareOrdinal(pair.Key, Today()) < 0 && (date == null || date == pair.Key) && rank < ChallengeRankSouls.Length)
                    awards.Add((pair.Value, ChallengeRankSouls[rank]));
            }
            return awards;
        }

        /// <summary>Takes the rank awards of RankAwards (of the given date, or every finished day): their diamonds (soul).</summary>
        private string ChallengeTopAward(Account account, IDictionary<string, string> fields)
        {
            fields.TryGetValue("date", out string date);
            var awards = RankAwards(account, date);
            if (awards.Count == 0)
                return Error(NotEnough);
            foreach (var award in awards)
                award.Day.RankAward = true;
            int soul = awards.Sum(a => a.Soul);
            account.Diamond += soul;
            return Ok("\"soul\":" + soul);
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
            if (offer.CardType != null && !CardsOf(account, offer.CardType).Contains(offer.CardId))
                CardsOf(account, offer.CardType).Add(offer.CardId);
            if (offer.HeroParts > 0)
                account.HeroParts[offer.HeroId] = account.HeroParts.GetValueOrDefault(offer.HeroId) + offer.HeroParts;
            if (offer.IsBox)
                return Ok("\"base\":{\"gold\":" + offer.GrantGold + "}");
            return Ok(offer.GrantGold > 0 ? "\"gold\":" + offer.GrantGold : "");
        }

        private static int StockOf(Account account, Offer offer)
        {
            if (account.StockDay != DateTime.UtcNow.Date)
            {
                account.Stock.Clear();
                account.StockDay = DateTime.UtcNow.Date;
            }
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
