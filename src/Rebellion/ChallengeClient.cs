/*
 * Client side of the daily challenge: it sends the HTTP requests for the random seed, game start,
 * score submission, game end, leaderboard and the two award claims, and applies the costs and
 * rewards that come back to PlayerData. A seed request goes out as soon as the object is built,
 * and its seed and factor array are kept in fields. StartGame stores a ticket that EndChallenge
 * later sends, so a run should start before it ends. FetchLeaderboard fills two day-keyed caches,
 * one holding the ranked list per day and one holding the player's own entry per day. The Get
 * methods read these caches, and the award claims update them. Three flags keep a second start or
 * claim from being sent while one is still in flight.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Utils;
using LitJson;
using UnityEngine;

namespace Rebellion
{
/// <summary>
/// Daily challenge manager.
/// </summary>
public class ChallengeClient : GameModule
{
    private UnitProfile __playerScore;
    /// <summary>
    /// Returns one shared instance, built from LoginManager on first access. FetchLeaderboard
    /// clones it for each day before looking for the player in the response. A day where the player
    /// is not in the list therefore still gets an entry, with MaxCount 0.
    /// </summary>
    public UnitProfile SelfEntry
    {
        get
        {
            if (__playerScore == null)
            {
                var loginManager = ModuleLocator.Get<LoginManager>();
                // The placeholder is built once from the login data and then reused as is. Score,
                // weight and rank are 0, and each day stores its own copy of it at 503, so
                // edits made through one day's entry do not show on other days.
                __playerScore = new UnitProfile()
                {
                    Title = loginManager.Avatar,
                    Description = loginManager.Nickname,
                    Cost = 0,
                    Id = loginManager.Uid,
                    Weight = 0,
                    Icon = "",
                    MaxCount = 0
                };
            }

            return __playerScore;
        }
    }

    /// <summary>
    /// 随机数种子
    /// </summary>
    int _randomNumberSeed;

    /// <summary>
    /// 随机数变化系数
    /// </summary>
    int[] _factor;

    /// <summary>
    /// 分数缓存最大数量
    /// </summary>
    public const int DefaultLimit = 10;

    /// <summary>
    /// 缓存更新时间点
    /// </summary>
    private ulong _cacheTime;

    /// <summary>
    /// Longest gap, in the units returned by GeometryUtils.UnixTimeNow, for which today's cached
    /// board is reused without a new request.
    /// </summary>
    private const ulong _cacheInterval = 10;

    /// <summary>
    /// Format of every day key in both caches and of the date sent to the server. The string
    /// overloads expect keys already in this form, such as what FormatDate returns.
    /// </summary>
    private const string _dateFormat = "yyyy-MM-dd";


    /// <summary>
    /// 排行榜cache
    /// </summary>
    private Dictionary<string, List<UnitProfile>> _scoreCache = new Dictionary<string, List<UnitProfile>>();

    /// <summary>
    /// 我的成绩cache
    /// </summary>
    private Dictionary<string, UnitProfile> _myScoreCache = new Dictionary<string, UnitProfile>();


    /// <summary>
    /// 是否刚开始游戏
    /// </summary>
    private bool _startGame;


    /// <summary>
    /// Set while a task award request is in flight, so a repeated ClaimTaskAward call is ignored.
    /// It is cleared in both the success and the failure callbacks.
    /// </summary>
    private bool _sendDailyChallengeTaskAwards;

    /// <summary>
    /// Same guard for ClaimTopAward, also cleared in both callbacks.
    /// </summary>
    private bool m_sendTopAward;

    /// <summary>
    /// 票据，每日挑战过程中有效
    /// 每次开始游戏请求更新
    /// </summary>
    private string _ticket = string.Empty;

    public ChallengeClient()
    {
        // The seed request starts at construction and completes asynchronously. Until it does, the
        // seed is 0 and the factor array is null.
        Fetch();
    }

    /// <summary>
    /// 每日挑战分数列表长度
    /// 如果没数据，返回0
    /// </summary>
    /// <returns></returns>
    public int GetEntryCount(DateTime day)
    {
        var trueday = FormatDate(day);
        return GetEntryCount(trueday);
    }

    /// <summary>
    /// Counts only what an earlier FetchLeaderboard stored. A day never fetched, or whose fetch
    /// failed, gives 0 and does not trigger a request.
    /// </summary>
    public int GetEntryCount(string day)
    {
        //先查cache
        if (_scoreCache.ContainsKey(day))
        {
            return _scoreCache[day].Count;
        }

        return 0;
    }


    /// <summary>
    /// 指定日期的分数列表
    /// 如果没有指定下标的数据，返回null
    /// </summary>
    /// <returns></returns>
    public UnitProfile GetEntry(DateTime day, int index)
    {
        var trueday = FormatDate(day);
        return GetEntry(trueday, index);
    }

    public UnitProfile GetEntry(string day, int index)
    {
        if (_scoreCache.ContainsKey(day))
        {
            var list = _scoreCache[day];
            // The index is the 0-based position in the server's order, so the entry at index i has
            // MaxCount i + 1. A negative or too-large index gives null, as an uncached day does.
            if (index >= 0 && index < list.Count)
            {
                return list[index];
            }

            return null;
        }

        return null;
    }

    /// <summary>
    /// 今日分数
    /// 如果没数据，返回null
    /// </summary>
    /// <returns></returns>
    public UnitProfile GetMyEntry()
    {
        // Today's key comes from the server clock, not the device clock, matching how
        // FetchLeaderboard picks today's key.
        DateTime _server = ServerSettings.ServerTime;
        return GetMyEntry(FormatDate(_server));
    }

    public UnitProfile GetMyEntry(DateTime day)
    {
        var trueday = FormatDate(day);
        return GetMyEntry(trueday);
    }

    /// <summary>
    /// Returns the object held in the cache itself, so later changes made by the award claims show
    /// through it. The result is null until FetchLeaderboard succeeds for that day.
    /// </summary>
    public UnitProfile GetMyEntry(string day)
    {
        //先查cache
        if (_myScoreCache.ContainsKey(day))
        {
            return _myScoreCache[day];
        }

        return null;
    }

    /// <summary>
    /// SeedRequest 随机数种子的请求逻辑
    /// </summary>
    public void LoadSeed(Action<int, int[]> action)
    {
        // Same request as Fetch, but it also hands the seed and factor array to the callback. If
        // the response has no factor field, the array left by an earlier request, or null, is
        // passed on. On an error code the callback is not called.
        HttpClient.GetJson("challenge/seed").Then(data =>
        {
            if ((int) data["error"] != 0)
            {
                Debug.LogError(data["error"]);
                return;
            }

            var _ = data["data"];
            var seed = (int) _["seed"];
            this._randomNumberSeed = seed;
            JsonData factor;
            if (_.TryGetValue("factor", out factor))
            {
                // A new array replaces the old one, so an array handed out earlier keeps its old
                // values.
                this._factor = new int[factor.Count];
                for (int i = 0; i < factor.Count; i++)
                {
                    this._factor[i] = (int) factor[i];
                }
            }

            if (action != null) action.Invoke(seed, this._factor);
        }, exception => { Toast.Create("获取随机数种子失败，请检查网络", null).CloseOnTouch = true; });
    }


    private void Fetch()
    {
        HttpClient.GetJson("challenge/seed").Then(data =>
        {
            if ((int) data["error"] != 0)
            {
                Debug.LogError(data["error"]);
                return;
            }

            var _ = data["data"];
            this._randomNumberSeed = (int) _["seed"];
            JsonData factor;
            if (_.TryGetValue("factor", out factor))
            {
                this._factor = new int[factor.Count];
                for (int i = 0; i < factor.Count; i++)
                {
                    this._factor[i] = (int) factor[i];
                }
            }
        }, exception => { Toast.Create("获取随机数种子失败，请检查网络", null).CloseOnTouch = true; });
    }

    /// <summary>
    /// StartGame 开始游戏的回调逻辑
    /// </summary>
    public void StartGame(Action action)
    {
        var _userinfo = ModuleLocator.Get<PlayerData>();
        // Login is checked before the busy flag, so a logged-out call leaves _startGame untouched.
        if (LoginManager.CurrentLoginType == LoginType.None)
        {
            Debug.LogError($"wrong loginType:{LoginManager.CurrentLoginType}");
            return;
        }

        // A call made while a start request is pending is dropped, and its action is never run.
        if (_startGame)
        {
            return;
        }

        _startGame = true;
        var url = "challenge/start";
        var dict = new Dictionary<string, string>();
        dict.Add("session", LoginManager.Session);
        HttpClient.PostJson(url, dict).Then(data =>
        {
            if ((int) data["error"] != 0)
            {
                Debug.LogError(data["error"]);
            }
            else
            {
                var _ = data["data"];
                if (_ != null)
                {
                    // The ticket is kept for EndChallenge. Until a start succeeds, it is the empty
                    // string.
                    _ticket = _["ticket"].ToString();
                    //先前请求可能得到的值
                    JsonData value;
                    // soul and sub_ticket are amounts charged for this start. They are subtracted
                    // locally so PlayerData matches without a reload, and zero or negative values
                    // change nothing.
                    if (_.TryGetValue("soul", out value))
                    {
                        var soul = (int) value;
                        if (soul > 0)
                        {
                            _userinfo.AddDiamond(-soul);
                        }
                    }

                    if (_.TryGetValue("sub_ticket", out value))
                    {
                        var subTicket = (int) value;
                        if (subTicket > 0)
                        {
                            _userinfo.AddTicket(-subTicket);
                        }
                    }

                    // The action runs only on success with a data object. An error code or missing
                    // data clears the flag without calling it.
                    action?.Invoke();
                }
            }

            // Clearing the flag in both callbacks lets the player start again after a failure.
            _startGame = false;
        }, exception =>
        {
            _startGame = false;
            Toast.Create("请检查网络", null).CloseOnTouch = true;
        });
    }


    /// <summary>
    /// GameOver 游戏结束的回调逻辑
    /// </summary>
    public void SubmitScore(int score, float useTime, string extra = null)
    {
        // Sends the score with no callback and updates neither cache, so a leaderboard already
        // cached keeps its old rows until FetchLeaderboard requests it again.
        if (LoginManager.CurrentLoginType == LoginType.None)
        {
            Debug.LogError($"wrong loginType:{LoginManager.CurrentLoginType}");
            return;
        }

        var url = "challenge/score";
        // A null extra is sent as an empty string, so the form always carries the field.
        extra = extra ?? string.Empty;
        var dict = new Dictionary<string, string>();
        dict.Add("score", score.ToString());
        // Same culture-invariant formatting as in EndChallenge.
        dict.Add("use_time", useTime.ToString(CultureInfo.InvariantCulture));
        dict.Add("extra", extra);
        dict.Add("session", LoginManager.Session);
        HttpClient.PostJson(url, dict).Then(data =>
        {
            if ((int) data["error"] != 0)
            {
                Debug.LogError(data["error"]);
                return;
            }

            var _ = data["data"];
        }, exception => { Toast.Create("请检查网络", null).CloseOnTouch = true; });
    }

    /// <summary>
    /// GameEnd 游戏胜利后的rpc请求接口
    /// </summary>
    public void EndChallenge(string times, string bloods, float useTime, string info,
        Action<int, int, int, double, bool> action)
    {
        if (LoginManager.CurrentLoginType == LoginType.None)
        {
            Debug.LogError($"wrong loginType:{LoginManager.CurrentLoginType}");
            return;
        }

        var url = "challenge/end";
        info = info ?? string.Empty;
        var dict = new Dictionary<string, string>();
        dict.Add("session", LoginManager.Session);
        // Sends the ticket from the last successful StartGame.
        dict.Add("ticket", _ticket);
        dict.Add("times", times);
        dict.Add("bloods", bloods);
        // float.ToString uses the invariant culture, so the decimal separator does not follow the
        // device locale.
        dict.Add("use_time", useTime.ToString(CultureInfo.InvariantCulture));
        // extra is the plain concatenation of the two strings with no separator; for example,
        // times "3" and bloods "20" give "320".
        dict.Add("extra", times + bloods);
        dict.Add("info", info);
        HttpClient.PostJson(url, dict).Then(data =>
        {
            if ((int) data["error"] != 0)
            {
                Debug.LogError(data["error"]);
                return;
            }

            var _ = data["data"];
            if (_ != null)
            {
                //免费挑战次数，可为0
                JsonData value;
                // soul is added to diamonds here, the opposite of the subtraction StartGame makes
                // for the same key.
                if (_.TryGetValue("soul", out value))
                {
                    int soul = (int) value;
                    if (soul > 0)
                    {
                        ModuleLocator.Get<PlayerData>().AddDiamond(soul);
                    }
                }

                //奖励
                var normalBoxCoin = 0;
                // Both box coin amounts default to 0 when absent and are still passed to the
                // action, but only positive amounts are credited to PlayerData.
                var goldBoxCoin = 0;
                if (_.TryGetValue("normal_box_coin", out value))
                {
                    normalBoxCoin = (int) value;
                    if (normalBoxCoin > 0)
                    {
                        ModuleLocator.Get<PlayerData>().AddNormalBoxCoin(normalBoxCoin);
                    }
                }
                if (_.TryGetValue("gold_box_coin", out value))
                {
                    goldBoxCoin = (int)value;
                    if (goldBoxCoin > 0)
                    {
                        ModuleLocator.Get<PlayerData>().AddGoldBoxCoin(goldBoxCoin);
                    }
                }

                //我的分数
                var score = (int) _["score"];
                // use_time may arrive as a JSON integer or a double; for example, 42 becomes 42.0.
                // Any other type leaves 0.0.
                var _useTime = _["use_time"];
                var useTimeV = 0.0D;
                if (_useTime.IsDouble)
                {
                    useTimeV = (double) _useTime;
                }
                else if (_useTime.IsInt)
                {
                    useTimeV = (int) _useTime;
                }

                // The action is skipped when data is null. score and new_record are read without a
                // presence check.
                var newRecord = (bool) _["new_record"];
                action?.Invoke(normalBoxCoin,goldBoxCoin, score, useTimeV, newRecord);
            }
        }, exception => { Toast.Create("请检查网络", null).CloseOnTouch = true; });
    }

    public void FetchLeaderboard(Action action, DateTime date)
    {
        var server = date.ToString(_dateFormat);
        FetchLeaderboard(action, server);
    }

    /// <summary>
    /// Produces the day key used by both caches and by the award requests.
    /// </summary>
    public static string FormatDate(DateTime date)
    {
        return date.ToString(_dateFormat);
    }

    /// <summary>
    /// 获取积分排行榜
    /// date可以为null,为null时是今日排行榜
    /// 弄得有点复杂，但不想存储大量数据
    /// </summary>
    public void FetchLeaderboard(Action action, string day)
    {
        // Its Uid is used below to find the player's own row in the returned scores.
        var _userinfo = ModuleLocator.Get<LoginManager>();
        if (LoginManager.CurrentLoginType == LoginType.None)
        {
            Debug.LogError($"wrong loginType:{LoginManager.CurrentLoginType}");
            return;
        }

        var url = "challenge/leaderboard";
        bool valid = false;
        if (string.IsNullOrEmpty(day))
        {
            // With no day given, today's date comes from the server time, and the
            // board counts as today's.
            day = ServerSettings.ServerTime.ToString(_dateFormat);
            valid = true;
        }
        else
        {
            var _server = ServerSettings.ServerTime;
            // ParseExact throws if day is not in yyyy-MM-dd form. The parsed value is midnight of
            // that day, so a server time of 15:30 on the same day is 15.5 hours later, Days is 0,
            // and the board counts as today's. An earlier day is at least 24 hours back, so Days
            // is 1 or more and the board counts as a past day.
            var date2 = DateTime.ParseExact(day, _dateFormat, CultureInfo.CurrentCulture);
            if (_server.Subtract(date2).Days == 0)
            {
                valid = true;
            }
        }

        // Today's board can still change, so its cache is reused only briefly. _cacheTime is a
        // single timestamp shared by all days and is updated only on this branch.
        if (valid)
        {
            var currentTime = GeometryUtils.UnixTimeNow();
            if (_scoreCache.ContainsKey(day))
            {
                // With _cacheTime 100 and now 108, the gap of 8 is within 10 and the cached list
                // is used. At now 111 the gap is 11, so _cacheTime becomes 111 and a request is
                // sent.
                if (currentTime - _cacheTime <= _cacheInterval)
                {
                    if (action != null)
                    {
                        action();
                    }

                    return;
                }
                else
                {
                    _cacheTime = currentTime;
                }
            }
            else
            {
                _cacheTime = currentTime;
            }
        }
        else
        {
            // A past day's board is treated as fixed: once cached, it is served without any
            // request for as long as this object lives.
            if (_scoreCache.ContainsKey(day))
            {
                if (action != null)
                {
                    action();
                }

                return;
            }
        }

        var dict = new Dictionary<string, string>();
        dict.Add("date", day);
        dict.Add("session", LoginManager.Session);
        // On an error code the caches stay as they were, but the action at the end still runs. A
        // network exception shows a toast instead, and the action is not run.
        HttpClient.PostJson(url, dict).Then(data =>
            {
                if ((int) data["error"] != 0)
                {
                    Debug.Log(data["error"]);
                }
                else
                {
                    //初始化
                    _myScoreCache[day] = SelfEntry.Clone();
                    // The player's entry is first reset to a fresh copy of SelfEntry, so an entry
                    // left by an earlier fetch does not survive.
                    var _ = data["data"];
                    var _scores = _["scores"];
                    var length = _scores.Count;
                    var list = new List<UnitProfile>();
                    for (var i = 0; i < length; i++)
                    {
                        var item = _scores[i];
                        var ps = new UnitProfile()
                        {
                            Title = item["avatar"].ToString(),
                            Description = item["nickname"].ToString(),
                            Cost = (int) item["score"],
                            Id = (int) item["uid"],
                        };
                        // Weight takes use_time as either int or double; any other type leaves
                        // Weight at its default.
                        var _useTime = item["use_time"];
                        if (_useTime.IsDouble)
                        {
                            ps.Weight = (double) item["use_time"];
                        }
                        else if (_useTime.IsInt)
                        {
                            ps.Weight = (int) item["use_time"];
                        }

                        ps.Icon = item["extra"].ToString();
                        // MaxCount holds the 1-based rank from the list order; for example, the
                        // third score gets 3.
                        ps.MaxCount = i + 1;
                        list.Add(ps);
                        // When the player appears in the list, that same object becomes their
                        // entry, so later edits through either cache show in both.
                        if (ps.Id == _userinfo.Uid)
                        {
                            _myScoreCache[day] = ps;
                        }
                    }

                    // The day's list is replaced as a whole, never merged with an older one.
                    _scoreCache[day] = list;
                    JsonData my;
                    var hasMy = false;
                    // An absent or empty my object leaves the entry as found in the list, or as
                    // the SelfEntry copy.
                    if (_.TryGetValue("my", out my) && my.Keys.Count > 0)
                    {
                        hasMy = true;
                    }

                    if (hasMy)
                    {
                        //结果集中找不到自己时,创建
                        if (!_myScoreCache.ContainsKey(day))
                        {
                            _myScoreCache[day] = new UnitProfile();
                        }

                        // The fields from my overwrite the entry in place. If the entry is the
                        // list object, the list row changes too.
                        UnitProfile ps = _myScoreCache[day];
                        ps.Title = my["avatar"].ToString();
                        ps.Description = my["nickname"].ToString();
                        ps.Cost = (int) my["score"];
                        ps.Id = (int) my["uid"];
                        var _useTime = my["use_time"];
                        double useTime = 0;
                        if (_useTime.IsDouble)
                        {
                            useTime = (double) _useTime;
                        }
                        else if (_useTime.IsInt)
                        {
                            useTime = (int) _useTime;
                        }

                        ps.Weight = useTime;
                        ps.Icon = my["extra"].ToString();
                        // Slot copies the list rank, which stays 0 when the player was not in
                        // scores, because the SelfEntry copy has MaxCount 0.
                        ps.Slot = ps.MaxCount;
                        // Power, Rank and IsDisabled take challenge_cnt, challenge_award_cnt and
                        // rank_award. ClaimTaskAward later updates Rank, and ClaimTopAward sets
                        // IsDisabled.
                        ps.Power = (int) my["challenge_cnt"];
                        ps.Rank = (int) my["challenge_award_cnt"];
                        ps.IsDisabled = (bool) my["rank_award"];
                    }
                }

                action?.Invoke();
            }
            , exception => { Toast.Create("请检查网络", null).CloseOnTouch = true; });
        ;
    }

    /// <summary>
    /// 每日挑战，任务达成奖励
    /// </summary>
    /// <param name="action"></param>
    public void ClaimTaskAward(Action<List<HeroRecord>> action, DateTime day)
    {
        ClaimTaskAward(action, FormatDate(day));
    }

    /// <summary>
    /// 每日挑战任务达成奖励
    /// </summary>
    public void ClaimTaskAward(Action<List<HeroRecord>> action, string day)
    {
        var _userinfo = ModuleLocator.Get<LoginManager>();
        if (LoginManager.CurrentLoginType == LoginType.None)
        {
            Debug.LogError($"wrong loginType:{LoginManager.CurrentLoginType}");
            return;
        }

        // A call made while a task award request is pending is dropped without calling its action.
        if (_sendDailyChallengeTaskAwards)
        {
            return;
        }

        _sendDailyChallengeTaskAwards = true;
        var url = "challenge/taskAward";
        var dict = new Dictionary<string, string>();
        dict.Add("session", LoginManager.Session);
        HttpClient.PostJson(url, dict).Then(data =>
        {
            if ((int) data["error"] != 0)
            {
                Debug.LogError(data["error"]);
            }
            else
            {
                var _ = data["data"];
                if (_ != null)
                {
                    // Rewards are collected in a fixed order: diamond, gold, normal box coin, gold
                    // box coin, then ticket. Each positive amount is credited to PlayerData and
                    // added as a record whose Level is the amount. For example, diamond 5, gold 0
                    // and ticket 1 give two records: diamond 5, then ticket 1.
                    var items = new List<HeroRecord>();
                    var len = (int) _["challenge_award_cnt"];
                    // The rank is updated only when the entry for the day is already in
                    // _myScoreCache, which FetchLeaderboard fills. The day itself is never sent
                    // to the server.
                    UnitProfile myEntry;
                    if (_myScoreCache.TryGetValue(day, out myEntry))
                    {
                        myEntry.Rank = len;
                    }

                    var property = ModuleLocator.Get<PlayerData>();
                    JsonData value;
                    if (_.TryGetValue("diamond", out value))
                    {
                        var cnt = (int) value;
                        if (cnt > 0)
                        {
                            property.AddDiamond(cnt);
                            var t = new HeroRecord()
                            {
                                Hero = RewardType.diamond,
                                Level = cnt
                            };
                            items.Add(t);
                        }
                    }

                    if (_.TryGetValue("gold", out value))
                    {
                        var cnt = (int) value;
                        if (cnt > 0)
                        {
                            property.AddGold(cnt);
                            var t = new HeroRecord()
                            {
                                Hero = RewardType.gold,
                                Level = cnt
                            };
                            items.Add(t);
                        }
                    }

                    if (_.TryGetValue("normal_box_coin", out value))
                    {
                        var cnt = (int) value;
                        if (cnt > 0)
                        {
                            property.AddNormalBoxCoin(cnt);
                            var t = new HeroRecord()
                            {
                                Hero = RewardType.NormalBoxCoin,
                                Level = cnt
                            };
                            items.Add(t);
                        }
                    }

                    if (_.TryGetValue("gold_box_coin", out value))
                    {
                        var cnt = (int) value;
                        if (cnt > 0)
                        {
                            property.AddGoldBoxCoin(cnt);
                            var t = new HeroRecord()
                            {
                                Hero = RewardType.GoldBoxCoin,
                                Level = cnt
                            };
                            items.Add(t);
                        }
                    }

                    if (_.TryGetValue("ticket", out value))
                    {
                        var cnt = (int) value;
                        if (cnt > 0)
                        {
                            property.AddTicket(cnt);
                            var t = new HeroRecord()
                            {
                                Hero = RewardType.DailyChallengeTicket,
                                Level = cnt
                            };
                            items.Add(t);
                        }
                    }

                    // The action receives the list even when it is empty. On an error code or
                    // missing data it is not called.
                    action?.Invoke(items);
                }
            }

            _sendDailyChallengeTaskAwards = false;
        }, exception =>
        {
            _sendDailyChallengeTaskAwards = false;
            Toast.Create("请检查网络", null).CloseOnTouch = true;
        });
    }

    /// <summary>
    /// 排名奖励按钮锁定倒计时
    /// </summary>
    /// <returns></returns>
    public bool HasPendingAward()
    {
        var _weekData = ModuleLocator.Get<PlayerData>();
        // Returns PlayerData.ChallengeAwardClaimed unchanged. ClaimTopAward sets that flag to
        // false after a successful claim.
        if (_weekData.ChallengeAwardClaimed)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// 排名奖励
    /// </summary>
    /// <param name="action"></param>
    public void ClaimTopAward(Action<int> action, DateTime day)
    {
        ClaimTopAward(action, FormatDate(day));
    }

    /// <summary>
    /// 排名奖励
    /// </summary>
    public void ClaimTopAward(Action<int> action, string day)
    {
        var _userinfo = ModuleLocator.Get<LoginManager>();
        if (LoginManager.CurrentLoginType == LoginType.None)
        {
            Debug.LogError($"wrong loginType:{LoginManager.CurrentLoginType}");
            return;
        }

        if (m_sendTopAward)
        {
            return;
        }

        m_sendTopAward = true;
        var url = "challenge/topAward";
        var dict = new Dictionary<string, string>();
        dict.Add("session", LoginManager.Session);
        // A null day leaves out the date field. The DateTime overload always passes a formatted
        // day.
        if (day != null)
        {
            dict.Add("date", day);
        }

        HttpClient.PostJson(url, dict).Then(data =>
        {
            if ((int) data["error"] != 0)
            {
                Debug.LogError(data["error"]);
            }
            else
            {
                var _ = data["data"];
                if (_ != null)
                {
                    // soul is read without a presence check and added as diamonds whatever its
                    // sign.
                    var n = (int) _["soul"];
                    ModuleLocator.Get<PlayerData>().AddDiamond(n);
                    // With no day, entries whose slot passes IsSlotValid are marked. With a day,
                    // only the entry under that exact key is marked.
                    foreach (var item in _myScoreCache)
                    {
                        if (day == null)
                        {
                            if (item.Value.IsSlotValid())
                            {
                                item.Value.IsDisabled = true;
                            }
                        }
                        else if (day.Equals(item.Key))
                        {
                            item.Value.IsDisabled = true;
                        }
                    }

                    ModuleLocator.Get<PlayerData>().ChallengeAwardClaimed = false;
                    //全部领取奖励
                    foreach (var item in _myScoreCache)
                    {
                        item.Value.IsDisabled = true;
                    }

                    // The action gets the soul amount. An error code or missing data clears the
                    // flag without calling it.
                    action?.Invoke(n);
                }
            }

            m_sendTopAward = false;
        }, exception =>
        {
            m_sendTopAward = false;
            Toast.Create("请检查网络", null).CloseOnTouch = true;
        });
    }
}
}
