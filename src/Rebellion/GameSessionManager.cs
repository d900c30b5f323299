/*
 * Keeps the player's run state in step with a game server: it loads, saves and resumes a saved
 * run, starts and ends games, pays for revivals and claims a doubled reward. Each request posts a
 * form that carries LoginManager.Session through HttpClient.PostJson. The AndThen callback treats
 * a nonzero "error" field as failure, and a transport error shows a toast that closes on touch.
 * GameSessionManager holds the current ArchiveRecord, the server archive id and the game id from
 * game/end, and later requests reuse them: SaveArchive and UseArchive send ArchiveId, EndGame
 * sends the ticket set by StartGame, and ClaimVideoAward sends the gid saved by EndGame. The data
 * classes below make up the archive tree, which LitJson's JsonMapper turns to and from JSON.
 */
using Rebellion;
using LitJson;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rebellion
{
	public class GameSessionManager : GameModule
	{
		/// <summary>
		/// Backing field for Archive. SerializeArchive reads this field directly, so it skips the
		/// lazy creation done in the Archive getter.
		/// </summary>
		private ArchiveRecord archive;
        private bool isArchiveUsed;
        private bool isSessionBusy;
        private bool hasArchiveData;
        /// <summary>
        /// Server id of the saved archive, where 0 means none. LoadArchive treats 0 as "no
        /// archive", and StartNewGame sets it back to 0.
        /// </summary>
        private int archiveId;
        /// <summary>
        /// Set while a game/start request is in flight; StartNewGame checks it so that requests
        /// don't overlap.
        /// </summary>
        private bool waitingStartGame;
        /// <summary>
        /// The gid from the last game/end reply, later sent by ClaimVideoAward. If a reply has no
        /// gid, the previous value stays.
        /// </summary>
        private int gameId;
		
		public ArchiveRecord Archive
		{
			get
			{
				// Created on first read, so callers such as EndGame never get null from the getter
				// unless null was assigned.
				if(archive == null)
                {
					archive = new ArchiveRecord();
                }
				return archive;
			}
			set
			{
				archive  = value;
			}
		}

		public bool IsArchiveUsed
		{
			get{ return isArchiveUsed; }
			set{ isArchiveUsed = value; }
		}
		
		public bool IsSessionBusy
		{
			get{ return isSessionBusy; }
			set{ isSessionBusy = value; }
		}
		
		/// <summary>
		/// 服务器上有存档
		/// </summary>
		public bool HasArchiveData
		{
			get{ return hasArchiveData; }
			private set{ hasArchiveData = value; }
		}

		public int ArchiveId
		{
			get{ return archiveId; }
			private set{ archiveId = value; }
		}

        /// <summary>
        /// Fetches the saved archive. The callback gets true only when the server returns non-empty
        /// archive JSON with a nonzero aid and that JSON has been loaded into Archive. For example,
        /// data "" with aid 7 sets ArchiveId to 7 and HasArchiveData to false, and calls
        /// onComplete(false).
        /// </summary>
        public void LoadArchive(Action<bool> onComplete = null)
        {
            IsArchiveUsed = false;

            string url = "archive/get";
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("session", LoginManager.Session);

            HttpClient.PostJson(url, data).AndThen(response => 
            {
                // On a server error code, ArchiveId and HasArchiveData keep their old values and
                // the callback gets false.
                if ((int)response["error"] != 0)
                {
                    Debug.LogError(response["error"]);

                    if (onComplete != null)
                    {
                        onComplete(false);
                    }
                    return;
                }
                string archiveJson = response["data"]["data"].ToString();
                // ArchiveId is stored before the data checks, so a server id is kept even when
                // there is no usable archive, and SaveArchive sends it later.
                ArchiveId = (int)response["data"]["aid"];
                if (string.IsNullOrEmpty(archiveJson))
                {
                    HasArchiveData = false;
                }
                else
                {
                    HasArchiveData = true;
                }
                // An aid of 0 overrides non-empty data: the archive is treated as absent.
                if (ArchiveId == 0)
                {
                    HasArchiveData = false;
                }

                if (HasArchiveData)
                {
                    // Replaces the whole Archive object. When there is no data, the current
                    // Archive is left as it is.
                    Archive = DeserializeArchive(archiveJson);
                    if (onComplete != null)
                    {
                        onComplete(true);
                    }
                }
                else
                {
                    if (onComplete != null)
                    {
                        onComplete(false);
                    }
                }

            }, error => {
                // On a transport failure the caller gets false before the toast appears.
                if (onComplete != null)
                {
                    onComplete(false);
                }

                Toast.Create("请检查网络", null).CloseOnTouch = true;
            });
        }
        /// <summary>
        /// 设置存档
        /// </summary>
        public void SaveArchive()
        {
            string url = "archive/set";
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("session", LoginManager.Session);
            // The archive is serialized when this runs, so changes made to Archive after the call
            // are not sent.
            data.Add("data", SerializeArchive());
            // Sends 0 when no server archive is known. OnSaveArchiveResponse then stores whatever
            // aid the server returns.
            data.Add("aid", ArchiveId.ToString());

            // There is no completion callback; the reply is handled only in OnSaveArchiveResponse.
            HttpClient.PostJson(url, data).AndThen(OnSaveArchiveResponse, error => {
                Toast.Create("请检查网络", null).CloseOnTouch = true; });
        }

        /// <summary>
        /// Tells the server to resume archive ArchiveId. onComplete runs only on success, after
        /// IsArchiveUsed is set and before achievements are reloaded and reported errors are
        /// cleared. On an error code, nothing is called back.
        /// </summary>
        public void UseArchive(System.Action onComplete)
        {
            string url = "archive/use";
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("session", LoginManager.Session);
            data.Add("aid", ArchiveId.ToString());
            HttpClient.PostJson(url, data).AndThen(response => 
            {
                if ((int)response["error"] != 0)
                {
                    Debug.LogError(response["error"]);
                    return;
                }
                IsArchiveUsed = true;

                if (onComplete != null)
                {
                    onComplete();
                }

                ModuleLocator.Get<CollectionManager>().LoadAchievements();
                ModuleLocator.Get<PlayerData>().ClearReportedErrors();
            }, error => {
                Toast.Create("请检查网络", null).CloseOnTouch = true; });
        }
        
        public void StartNewGame(System.Action onComplete)
        {
            // ArchiveId is cleared before the in-flight check, so even a call that is skipped
            // forgets the server archive id.
            ArchiveId = 0;
            Debug.Log("StartNewGame," + IsWaitingStartGame);
            if (IsWaitingStartGame)
            {
                return;
            }   
            StartGame(onComplete);
        }

        public bool IsWaitingStartGame 
        { 
            get{ return waitingStartGame; }
            private set
            {
                waitingStartGame = value;
                Debug.Log("set _waitingStartGame:" + waitingStartGame);
            }
        }

        /// <summary>
        /// IsWaitingStartGame stays true from the request until either callback runs. onComplete
        /// runs only when the reply holds data.ticket. In that case Archive becomes a fresh record
        /// whose only value is the ticket.
        /// </summary>
        public void StartGame(Action onComplete)
        {
            Debug.Log("StartGame");
            IsWaitingStartGame = true;
            string url = "game/start";
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("session", LoginManager.Session);
            HttpClient.PostJson(url, data).AndThen(response =>
            {
                if ((int)response["error"] != 0)
                {
                    Debug.LogError(response["error"]);
                }
                else
                {
                    IsArchiveUsed = false;

                    if (response.TryGetValue("data", out LitJson.JsonData replyData) && replyData.TryGetValue("ticket", out LitJson.JsonData ticket))
                    {
                        // The reset comes before the ticket is stored, so the new ticket is not
                        // wiped.
                        ResetArchive();
                        Archive.ticket = ticket.ToString();
                        ModuleLocator.Get<CollectionManager>().LoadAchievements();
                        ModuleLocator.Get<PlayerData>().ClearReportedErrors();
                        if (onComplete != null)
                        {
                            onComplete();
                        }
                    }
                }
                // Cleared on every reply, including one with an error code, so a later
                // StartNewGame can try again.
                IsWaitingStartGame = false;
                Debug.Log("StartGame end." + IsWaitingStartGame);
            }, error =>
            {
                // Also cleared on transport failure; otherwise StartNewGame would ignore every
                // later call.
                IsWaitingStartGame = false;
                Toast.Create("请检查网络", null).CloseOnTouch = true;
            });
        }

        /// <summary>
        /// The server reports the revival cost as data.soul, and it is taken from diamonds. For
        /// example, soul 30 calls AddDiamond(-30). onComplete runs only when soul is present.
        /// </summary>
        public void RequestRevival(System.Action onComplete)
        {
            string url = "game/revival";
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("session", LoginManager.Session);
            HttpClient.PostJson(url, data).AndThen(response => 
            {
                if ((int)response["error"] != 0)
                {
                    Debug.LogError(response["error"]);
                    return;
                }

                PlayerData playerData = ModuleLocator.Get<PlayerData>();
                if (response.TryGetValue("data", out LitJson.JsonData replyData) && replyData.TryGetValue("soul", out LitJson.JsonData soul))
                {
                    int soulValue = (int)soul;
                    playerData.AddDiamond(-soulValue);

                    if (onComplete != null)
                    {
                        onComplete();
                    }
                }
            }, error => {
                Toast.Create("请检查网络", null).CloseOnTouch = true; });
        }

        /// <summary>
        /// Reports the stage the run reached. A completed run sends the current ChapterUpper and
        /// ChapterLower. An unfinished run sends the position one step back.
        /// </summary>
        public void EndGame(bool isCompleted, Action<int, int, int, int> onComplete)
        {
            string url = "game/end";
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("session", LoginManager.Session);
            // Archive.ticket must already be set, as StartGame does, because ToString is called on
            // it.
            data.Add("ticket", Archive.ticket.ToString());

            if (isCompleted)
            {
                data.Add("chapterUpper", Archive.ChapterUpper.ToString());
                data.Add("chapterLower", Archive.ChapterLower.ToString());
            }
            else
            {
                // Worked examples: Upper 3, Lower 1 sends 2 and 5; Upper 1, Lower 0 sends 1 and 0;
                // Upper 3, Lower 4 sends 3 and 3.
                if (Archive.ChapterLower == 0 || Archive.ChapterLower == 1)
                {
                    int reportedChapterUpper = Archive.ChapterUpper - 1;
                    if (reportedChapterUpper < 1)
                    {
                        reportedChapterUpper = 1;
                        data.Add("chapterUpper", reportedChapterUpper.ToString());
                        data.Add("chapterLower", "0");
                    }
                    else
                    {
                        data.Add("chapterUpper", reportedChapterUpper.ToString());
                        data.Add("chapterLower", "5");
                    }
                }
                else
                {
                    data.Add("chapterUpper", Archive.ChapterUpper.ToString());
                    data.Add("chapterLower", (Archive.ChapterLower - 1).ToString());
                }
            }

            // Archive.HeroArchive must be non-null here.
            data.Add("hero_id", Archive.HeroArchive.HeroId.ToString());
            // Hard mode is sent as 1 and every other mode as 0. The same value is later stored in
            // the hero's Quality.
            int gameMode = GameController.Instance.GameMode == GameMode.Hard ? 1 : 0;
            data.Add("gameMode", gameMode.ToString());
            HttpClient.PostJson(url, data).AndThen(response =>
            {
                if ((int)response["error"] != 0)
                {
                    Debug.LogError(response["error"]);
                    return;
                }

                PlayerData playerData = ModuleLocator.Get<PlayerData>();
                if (response.TryGetValue("data", out LitJson.JsonData replyData))
                {
                    int normal_box_coin = 0;
                    int gold_box_coin = 0;
                    int medal = 0;
                    int double_normal_box_coin = 0;
                    // Each reward field is optional. Missing ones stay 0 in the callback and leave
                    // PlayerData unchanged.
                    if (replyData.TryGetValue("normal_box_coin", out LitJson.JsonData fieldValue))
                    {
                        normal_box_coin = (int)fieldValue;
                        // When a positive normal coin gain arrives while NormalBoxCoinLimit equals
                        // ServerSettings.MaxCacheSize, the update time is set to the server
                        // timestamp before the coins are added.
                        if(normal_box_coin > 0 && playerData.NormalBoxCoinLimit == ServerSettings.MaxCacheSize)
                        {
                            playerData.NormalBoxCoinUpdate = (int)ServerSettings.ServerTimestamp;
                        }
                        playerData.AddNormalBoxCoin(normal_box_coin);
                    }
                    if (replyData.TryGetValue("gold_box_coin", out fieldValue))
                    {
                        gold_box_coin = (int)fieldValue;
                        // Same as the normal coin branch, except that the gold limit is compared
                        // with ServerSettings.MinRefreshSeconds.
                        if (gold_box_coin > 0 && playerData.GoldBoxCoinLimit == ServerSettings.MinRefreshSeconds)
                        {
                            playerData.GoldBoxCoinUpdate = (int)ServerSettings.ServerTimestamp;
                        }
                        playerData.AddGoldBoxCoin(gold_box_coin);
                    }
                    if (replyData.TryGetValue("medal", out fieldValue))
                    {
                        medal = (int)fieldValue;
                        playerData.AddMedal(medal);
                    }
                    if (replyData.TryGetValue("soul", out fieldValue))
                    {
                        int soul = (int)fieldValue;
                        playerData.AddDiamond(soul);
                    }
                    if (replyData.TryGetValue("gid", out fieldValue))
                    {
                        gameId = (int)fieldValue;
                    }
                    if (replyData.TryGetValue("double_normal_box_coin", out fieldValue))
                    {//奖励加倍后的宝箱币
                        // The callback receives the same value that is moved between the two
                        // balances here.
                        double_normal_box_coin = (int)fieldValue;
                        playerData.AddDoubleNormalBoxCoin(-double_normal_box_coin);//扣掉原先的宝箱币收益
                        playerData.AddNormalBoxCoin(double_normal_box_coin);//加上加倍后的宝箱币收益
                    }

                    // Limits and update times sent by the server are applied after the coin
                    // additions. Any update time included here overwrites the timestamps set
                    // above.
                    if (replyData.TryGetValue("normal_box_coin_limit", out fieldValue))
                    {//累积币上限
                        int normal_box_coin_limit = (int)fieldValue;
                        playerData.NormalBoxCoinLimit = normal_box_coin_limit;
                    }
                    if (replyData.TryGetValue("normal_box_coin_update", out fieldValue))
                    {//累积币更新时间
                        int normal_box_coin_update = (int)fieldValue;
                        playerData.NormalBoxCoinUpdate = normal_box_coin_update;
                    }
                    if (replyData.TryGetValue("gold_box_coin_limit", out fieldValue))
                    {//镇妖币上限
                        int gold_box_coin_limit = (int)fieldValue;
                        playerData.GoldBoxCoinLimit = gold_box_coin_limit;
                    }
                    if (replyData.TryGetValue("gold_box_coin_update", out fieldValue))
                    {//镇妖币更新时间
                        int gold_box_coin_update = (int)fieldValue;
                        playerData.GoldBoxCoinUpdate = gold_box_coin_update;
                    }

                    // Runs only when the reply has a data object. The argument order is medal,
                    // normal, gold, double.
                    if (onComplete != null)
                    {
                        onComplete(medal, normal_box_coin, gold_box_coin, double_normal_box_coin);
                    }
                }

                // 存储关卡
                var heroData = playerData.FindHeroById(Archive.HeroArchive.HeroId);//获取当前美术图以及游戏模式下保存的关卡信息
                // Runs whenever the error code is 0, even if data was missing, and uses the
                // current archive hero.
                if (heroData != null)
                {
                    // The hero's Quality, Power and Skill fields are reused to store the game mode
                    // and the chapter position.
                    heroData.Quality = gameMode;
                    heroData.Power = Archive.ChapterUpper;
                    heroData.Skill = Archive.ChapterLower;
                    heroData.MarkUnlocked();//保存数据
                }
                // Uses the unadjusted Archive chapter values, not the stepped-back ones sent for
                // an unfinished run.
                ModuleLocator.Get<PlayerData>().UpdateChallengeUnlock(Archive.ChapterUpper, Archive.ChapterLower, gameMode);
            }, error => {
                Toast.Create("请检查网络", null).CloseOnTouch = true; });
        }

        /// <summary>
        /// Uses the gid saved by the last EndGame. Both double_normal_box_coin and normal_box_coin
        /// are added to normal coins; for example, 40 and 20 add 60. The callback gets them in the
        /// order (normal, double).
        /// </summary>
        public void ClaimVideoAward(Action<int, int> onComplete)
        {
            string url = "game/videoAward";
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("session", LoginManager.Session);
            data.Add("gid", gameId.ToString());
            HttpClient.PostJson(url, data).AndThen(response =>
            {
                if ((int)response["error"] != 0)
                {
                    Debug.LogError(response["error"]);
                    return;
                }
                PlayerData playerData = ModuleLocator.Get<PlayerData>();
                if (response.TryGetValue("data", out LitJson.JsonData replyData))
                {
                    int double_normal_box_coin = 0;
                    int normal_box_coin = 0;
                    if (replyData.TryGetValue("double_normal_box_coin", out LitJson.JsonData fieldValue))
                    {//奖励加倍后的宝箱币
                        double_normal_box_coin = (int)fieldValue;
                        playerData.AddNormalBoxCoin(double_normal_box_coin);//加上加倍后的宝箱币收益
                    }
                    if (replyData.TryGetValue("normal_box_coin", out fieldValue))
                    {//相差的宝箱币
                        normal_box_coin = (int)fieldValue;
                        playerData.AddNormalBoxCoin(normal_box_coin);
                    }
                    if (onComplete != null)
                    {
                        onComplete(normal_box_coin, double_normal_box_coin);
                    }
                }
            }, error => {
                Toast.Create("请检查网络", null).CloseOnTouch = true; });
        }

        private void ResetArchive()
        {
            // Drops all previous run state, including hero and map data.
            Archive = new ArchiveRecord();
        }

        private ArchiveRecord DeserializeArchive(string json)
        {
            // JsonMapper matches JSON keys to property names, so renaming a property in the
            // archive classes changes which stored keys are read.
            return JsonMapper.ToObject<ArchiveRecord>(json);
        }

        private string SerializeArchive()
        {
            // Uses the backing field rather than Archive, so no empty record is created here.
            return JsonMapper.ToJson(archive);
        }

        /// <summary>
        /// Handles the archive/set reply. A returned aid is stored for the next save. Achievements
        /// are synced whenever the error code is 0, even without an aid.
        /// </summary>
        private void OnSaveArchiveResponse(LitJson.JsonData response)
        {
            if ((int)response["error"] != 0)
            {
                Debug.LogError(response["error"]);
            }
            else
            {
                if (response.TryGetValue("data", out LitJson.JsonData replyData) && replyData.TryGetValue("aid", out LitJson.JsonData aid))
                {
                    ArchiveId = (int)aid;
                }

                ModuleLocator.Get<CollectionManager>().SyncAchievements();
            }
        }
    }

    /// <summary>
    /// Plain data holder used for the Tarots entries of HeroArchive and stored through JsonMapper
    /// by property name.
    /// </summary>
    public class AbilityEntry
    {
        private int id;

        private string ability;

        private string abilityFile;

        public int Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        public string Ability
        {
            get
            {
                return ability;
            }
            set
            {
                ability = value;
            }
        }

        /// <summary>
        /// The ability file (KeyValues table) that Ability is looked up in, for a route's enemy abilities.
        /// </summary>
        public string AbilityFile
        {
            get
            {
                return abilityFile;
            }
            set
            {
                abilityFile = value;
            }
        }
    }
    /// <summary>
    /// Plain data holder used for the Weapons entries of HeroArchive; its properties become the
    /// JSON keys.
    /// </summary>
    public class HeroData3
    {
    	
    	private int id;
    	
    	private int level;
    	
    	private int quality;
    	
    	private string[] abilities;

        #region Public Properties
        public int Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        public int Level
        {
            get
            {
                return level;
            }
            set
            {
                level = value;
            }
        }

        public int Quality
        {
            get
            {
                return quality;
            }
            set
            {
                quality = value;
            }
        }

        public string[] Abilities
        {
            get
            {
                return abilities;
            }
            set
            {
                abilities = value;
            }
        }
        #endregion
    }

    /// <summary>
    /// A run saved in the middle of a chapter, kept as JSON by GameSessionManager.
    /// </summary>
    public class ArchiveRecord
    {
        /// <summary>
        /// Set by StartGame and sent by EndGame; its lowercase name is also its JSON key.
        /// </summary>
        public string ticket { get; set; }
        /// <summary>
        /// ChapterUpper and ChapterLower form the stage position. For an unfinished run, EndGame
        /// lowers ChapterLower, borrowing from ChapterUpper when needed.
        /// </summary>
        public int ChapterUpper { get; set; }
        public int ChapterLower { get; set; }
        public int BossIndex { get; set; }
        /// <summary>
        /// Stored as an int; EndGame reads the game mode from GameController instead of from this
        /// field.
        /// </summary>
        public int GameMode { get; set; }
        public int Chapter1TilesetTextureIndex { get; set; }
        public HeroArchive HeroArchive { get; set; }
        public MapArchive MapArchive { get; set; }
        public bool beHurt { get; set; }
        public bool useWeaponAbility { get; set; }
    }

    /// <summary>
    /// The hero's state in a saved run.
    /// </summary>
    public class HeroArchive
    {
        /// <summary>
        /// EndGame sends this as hero_id and uses it to find the hero's data in PlayerData.
        /// </summary>
        public int HeroId { get; set; }
        public int Gold { get; set; }
        public int Health { get; set; }
        public int MaxHealth { get; set; }
        public int BaseMaxHealth { get; set; }
        public int Armor { get; set; }
        public int MaxArmor { get; set; }
        public int BaseMaxArmor { get; set; }
        public int TempArmor { get; set; }
        public int DeadCount { get; set; }
        public int RemainingLife { get; set; }
        /// <summary>
        /// Items are HeroData3 objects, mapped to JSON by their properties like the rest of the
        /// tree.
        /// </summary>
        public List<HeroData3> Weapons { get; set; }
        public List<OrnamentSaveData> Ornaments { get; set; }
        /// <summary>
        /// Items are AbilityEntry objects, each holding an id and an ability with its file.
        /// </summary>
        public List<AbilityEntry> Tarots { get; set; }
        public PetArchive Pet { get; set; }
    }

    /// <summary>
    /// An ornament slot in a saved run: its ornament id, level, quality and stack count.
    /// </summary>
    public class OrnamentSaveData
    {
        public int Id { get; set; }
        public int Level { get; set; }
        public int Quality { get; set; }
        public int Count { get; set; }
    }

    /// <summary>
    /// The generated maps and route of a saved chapter.
    /// </summary>
    public class MapArchive
    {
        /// <summary>
        /// MapConfig, RouteConfig and NextRoute are serialized together with the rest of the
        /// archive.
        /// </summary>
        public RawMapConfig[] MapConfig { get; set; }
        public RouteNodeDefinition[] RouteConfig { get; set; }
        public MapEntryRecord[] NextRoute { get; set; }

        /// <summary>
        /// These setters do the same as assigning the properties directly.
        /// </summary>
        public void SetMapConfig(RawMapConfig[] config) => MapConfig = config;
        public void SetRouteConfig(RouteNodeDefinition[] config) => RouteConfig = config;
        public void SetNextRoute(MapEntryRecord[] route) => NextRoute = route;
    }
}
