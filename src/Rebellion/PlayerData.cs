/*
 * Keeps the client-side copy of one player's account: currencies, box coins and their refill
 * timers, parts, cards, heroes, pets, honors, achievements and monster records. RequestUserInfo
 * sends the session to the server and overwrites that state from the reply, sets
 * IsPlayerDataLoaded, then starts the hero, pet and smithy list requests, whose callbacks set
 * their own loaded flags, so IsAllDataLoaded is true only once all four replies have been applied.
 * Action methods (upgrades, unlocks, builds, claims, box opens, gambling) post to one endpoint
 * each and apply the costs and rewards the server returns to the local fields. Several of them
 * hold a busy flag, so a second call made while one is in flight is dropped. On a nonzero server
 * error code the code logs it and skips the local update, and on a transport failure it shows a
 * network toast.
 */
using BehaviorDesigner.Runtime;
using LitJson;
using Spine;
using Spine.Unity;
using Spine.Unity.Examples;
using SUIFW;
using System;
using System.Collections.Generic;
using TapTapPlatform.Demo;
using TapTapPlatform.Toast;
using TapTapPlatform.User;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.UIElements;

namespace Rebellion
{
	/// <summary>
	/// Currencies and part pools have private setters, so outside code changes them only through
	/// the Add helpers or the server callbacks here.
	/// </summary>
	public class PlayerData : GameModule
	{
		/// <summary>
		/// Backing field for Diamond. Writing the field directly would skip the "DiamondUpdate"
		/// broadcast that the property setter sends.
		/// </summary>
		private int diamond;

		/// <summary>
		/// Medal's setter sends no event, unlike Gold, Diamond and Ticket.
		/// </summary>
		private int medal;

		private int gold;

		/// <summary>
		/// Lowered by OpenBox by the normal_box_coin cost that the server reports.
		/// </summary>
		private int normalBoxCoin;

		private int doubleNormalBoxCoin;

		private int goldBoxCoin;

		/// <summary>
		/// Raised over time by CheckRemainCanGetBoxCoin up to a cap read from ServerSettings.
		/// </summary>
		private int normalBoxCoinLimit;

		private int goldBoxCoinLimit;

		/// <summary>
		/// Server timestamp of the last refill step for the normal box coin limit. It is advanced
		/// only by whole intervals, so time that does not yet make up a full step still counts
		/// toward the next one.
		/// </summary>
		private int normalBoxCoinUpdate;

		private int goldBoxCoinUpdate;

		/// <summary>
		/// Lowered by BuildSmithyItem for weapon builds, and raised by box, gamble and user-info
		/// rewards.
		/// </summary>
		private int weaponParts;

		private int componentParts;

		private int ornamentParts;

		/// <summary>
		/// Recomputed from the hero list on each RequestHeroList. UpdateChallengeUnlock only ever
		/// sets it to true.
		/// </summary>
		private bool challengeUnlocked;

		private bool challengeAwardClaimed;

		private bool dailyAwardClaimed;

		private int ticket;

		private int extraCounter;

		/// <summary>
		/// One of the four flags that IsAllDataLoaded ANDs together. ResetLoadedFlags clears all
		/// four at the start of RequestUserInfo.
		/// </summary>
		public bool IsPlayerDataLoaded;

		/// <summary>
		/// Busy flag for ReceiveHonorReward. It is cleared in both the success and failure
		/// callbacks.
		/// </summary>
		private bool isHonorReceiving;

		public bool IsPetDataLoaded;

		private bool isPetUpgrading;

		private bool isPetSelecting;

		public bool IsHeroDataLoaded;

		public bool IsCardDataLoaded;

		/// <summary>
		/// Must be set to true by other code before BuildSmithyItem will send anything. A
		/// successful build clears it again.
		/// </summary>
		public bool IsSmithyBuildPending;

		/// <summary>
		/// Busy flag for BuildSmithyItem. It is cleared inside the success-with-data path.
		/// </summary>
		private bool isSmithyBuilding;

		private bool isHeroUpgrading;

		private bool isAchievementReceiving;

		/// <summary>
		/// Maps a hero id to its part count. RequestUserInfo rebuilds it, AddHeroPart and Gamble
		/// add to it, and UpgradeHero subtracts from it.
		/// </summary>
		public Dictionary<int, int> HeroPartsCounts = new Dictionary<int, int>();

		/// <summary>
		/// A list, unlike the other card collections, so duplicates and the server's order are
		/// kept.
		/// </summary>
		public List<int> HeroCardIds = new List<int>();

		/// <summary>
		/// Card ids come from user info and box "extend" rewards. They are separate from
		/// OwnedWeaponIds, which hold unlocked smithy items.
		/// </summary>
		public HashSet<int> WeaponCardIds = new HashSet<int>();

		public HashSet<int> ComponentCardIds = new HashSet<int>();

		public HashSet<int> OrnamentCardIds = new HashSet<int>();

		/// <summary>
		/// Filled from smithy/list and extended by UnlockSmithyItem. After the list loads,
		/// NpcChoicePool is refreshed from it.
		/// </summary>
		public HashSet<int> OwnedWeaponIds = new HashSet<int>();

		public HashSet<int> OwnedComponentIds = new HashSet<int>();

		public HashSet<int> OwnedOrnamentIds = new HashSet<int>();

		/// <summary>
		/// Honor ids already claimed. Honors unlock in id order: IsMedalClaimable requires id minus
		/// one to be in this set.
		/// </summary>
		private HashSet<int> claimedHonorIds = new HashSet<int>();

		public List<HeroData2> Heroes = new List<HeroData2>();

		public List<HeroProgress> Pets = new List<HeroProgress>();

		/// <summary>
		/// Achievement id to record. Counts change only after the server confirms an
		/// achievement/set request. RequestUserInfo replaces records by id but does not remove ids
		/// missing from the reply.
		/// </summary>
		private Dictionary<int, DataRecord> achievements = new Dictionary<int, DataRecord>();

		/// <summary>
		/// Set of PropType values that callers mark and query. Nothing else in this class reads it.
		/// </summary>
		private HashSet<PropType> trackedEntities = new HashSet<PropType>();

		/// <summary>
		/// The same dictionary instance is passed to CollectionManager.SetCreeps, and it is cleared
		/// and refilled on each monster list load.
		/// </summary>
		private Dictionary<int, CreepRecord> creeps = new Dictionary<int, CreepRecord>();

		/// <summary>
		/// Error keys already sent by ReportError. A key is sent again only after
		/// ClearReportedErrors.
		/// </summary>
		private List<string> reportedErrors = new List<string>();

		/// <summary>
		/// Every write, including the assignments in RequestUserInfo and the negative AddDiamond
		/// calls for costs, broadcasts "DiamondUpdate" with the new total.
		/// </summary>
		public int Diamond
		{
			get
			{
				return diamond;
			}
			private set
			{
				diamond = value;
				EventBus.Broadcast("DiamondUpdate", diamond);
			}
		}

		public int Medal
		{
			get
			{
				return medal;
			}
			private set
			{
				medal = value;
			}
		}

		/// <summary>
		/// Every write broadcasts "GoldUpdate" with the new total, so UI listening to that event
		/// sees each cost and each reward.
		/// </summary>
		public int Gold
		{
			get
			{
				return gold;
			}
			private set
			{
				gold = value;
				EventBus.Broadcast("GoldUpdate", gold);
			}
		}

		public int NormalBoxCoin
		{
			get
			{
				return normalBoxCoin;
			}
			private set
			{
				normalBoxCoin = value;
			}
		}

		public int DoubleNormalBoxCoin
		{
			get
			{
				return doubleNormalBoxCoin;
			}
			private set
			{
				doubleNormalBoxCoin = value;
			}
		}

		public int GoldBoxCoin
		{
			get
			{
				return goldBoxCoin;
			}
			private set
			{
				goldBoxCoin = value;
			}
		}

		/// <summary>
		/// Public setter; CheckRemainCanGetBoxCoin and RequestUserInfo also write it.
		/// </summary>
		public int NormalBoxCoinLimit
		{
			get
			{
				return normalBoxCoinLimit;
			}
			set
			{
				normalBoxCoinLimit = value;
			}
		}

		public int GoldBoxCoinLimit
		{
			get
			{
				return goldBoxCoinLimit;
			}
			set
			{
				goldBoxCoinLimit = value;
			}
		}

		public int NormalBoxCoinUpdate
		{
			get
			{
				return normalBoxCoinUpdate;
			}
			set
			{
				normalBoxCoinUpdate = value;
			}
		}

		public int GoldBoxCoinUpdate
		{
			get
			{
				return goldBoxCoinUpdate;
			}
			set
			{
				goldBoxCoinUpdate = value;
			}
		}

		public int WeaponParts
		{
			get
			{
				return weaponParts;
			}
			private set
			{
				weaponParts = value;
			}
		}

		public int ComponentParts
		{
			get
			{
				return componentParts;
			}
			private set
			{
				componentParts = value;
			}
		}

		public int OrnamentParts
		{
			get
			{
				return ornamentParts;
			}
			private set
			{
				ornamentParts = value;
			}
		}

		public bool ChallengeUnlocked
		{
			get
			{
				return challengeUnlocked;
			}
			private set
			{
				challengeUnlocked = value;
			}
		}

		public bool ChallengeAwardClaimed
		{
			get
			{
				return challengeAwardClaimed;
			}
			set
			{
				challengeAwardClaimed = value;
			}
		}

		public bool DailyAwardClaimed
		{
			get
			{
				return dailyAwardClaimed;
			}
			set
			{
				dailyAwardClaimed = value;
			}
		}

		/// <summary>
		/// Every write broadcasts "TicketUpdate" with the new value.
		/// </summary>
		public int Ticket
		{
			get
			{
				return ticket;
			}
			private set
			{
				ticket = value;
				EventBus.Broadcast("TicketUpdate", ticket);
			}
		}

		public int ExtraCounter
		{
			get
			{
				return extraCounter;
			}
			set
			{
				extraCounter = value;
			}
		}

		/// <summary>
		/// Returns the stored record for id, or adds a new record with only Id set and every other
		/// field at its default.
		/// </summary>
		public DataRecord GetOrCreateAchievement(int id)
		{
			if (achievements.ContainsKey(id))
			{
				return achievements[id];
			}
			DataRecord record = new DataRecord();
			record.Id = id;
			achievements.Add(id, record);
			return record;
		}

		/// <summary>
		/// Returns a new id-to-count map, so changing it does not touch the stored records.
		/// </summary>
		public Dictionary<int, int> GetAchievementValues()
		{
			Dictionary<int, int> values = new Dictionary<int, int>();
			foreach (KeyValuePair<int, DataRecord> achievement in achievements)
			{
				values.Add(achievement.Key, achievement.Value.Count);
			}
			return values;
		}

		/// <summary>
		/// The loaded flags are cleared before the request is sent, so IsAllDataLoaded stays false
		/// for the whole reload even if an earlier load had finished.
		/// </summary>
		public void RequestUserInfo()
		{
			ResetLoadedFlags();
			string path = "user/info";
			Dictionary<string, string> parameters = new Dictionary<string, string>();
			parameters.Add("session", LoginManager.Session);
			HttpClient.PostJson(path, parameters).AndThen(delegate(JsonData response)
			{
				// Returns before any field is written, so the loaded flags stay false and the
				// hero, pet and smithy lists are not requested.
				if ((int)response["error"] != 0)
				{
					UnityEngine.Debug.LogError(response["error"]);
					return;
				}
				JsonData data = response["data"];
				JsonData value;
				// Gold, diamond and medal keep their old values when their keys are absent. The
				// part pools and card collections below are emptied first, so an absent key leaves
				// them at zero or empty.
				if (data.TryGetValue("gold", out value))
				{
					Gold = (int)value;
				}
				if (data.TryGetValue("diamond", out value))
				{
					Diamond = (int)value;
				}
				if (data.TryGetValue("medal", out value))
				{
					Medal = (int)value;
				}
				// Rebuilt through AddHeroPart, which adds a new id only when its count is
				// positive. For example, {"id":7,"cnt":0} leaves no entry for hero 7.
				HeroPartsCounts.Clear();
				if (data.TryGetValue("parts_hero", out value) && value.Count > 0)
				{
					for (int j = 0; j < value.Count; j++)
					{
						JsonData part = value[j];
						JsonData field;
						if (part.TryGetValue("id", out field))
						{
							int heroId = (int)field;
							if (part.TryGetValue("cnt", out field))
							{
								int partCount = (int)field;
								AddHeroPart(heroId, partCount);
							}
						}
					}
				}
				// Zeroed first so that AddWeaponParts gives exactly the server's count instead of
				// adding it to the old one. The component and ornament pools follow the same
				// pattern.
				WeaponParts = 0;
				if (data.TryGetValue("parts_weapon", out value))
				{
					int weaponPartCount = (int)value;
					AddWeaponParts(weaponPartCount);
				}
				ComponentParts = 0;
				if (data.TryGetValue("parts_component", out value))
				{
					int componentPartCount = (int)value;
					AddComponentParts(componentPartCount);
				}
				OrnamentParts = 0;
				if (data.TryGetValue("parts_decorations", out value))
				{
					int ornamentPartCount = (int)value;
					AddOrnamentParts(ornamentPartCount);
				}
				// Each value in the card_hero array is appended as an int.
				HeroCardIds.Clear();
				if (data.TryGetValue("card_hero", out value) && value.Count > 0)
				{
					for (int k = 0; k < value.Count; k++)
					{
						int heroCardId = (int)value[k];
						HeroCardIds.Add(heroCardId);
					}
				}
				WeaponCardIds.Clear();
				if (data.TryGetValue("card_weapon", out value) && value.Count > 0)
				{
					for (int l = 0; l < value.Count; l++)
					{
						int weaponCardId = (int)value[l];
						WeaponCardIds.Add(weaponCardId);
					}
				}
				ComponentCardIds.Clear();
				if (data.TryGetValue("card_component", out value) && value.Count > 0)
				{
					for (int m = 0; m < value.Count; m++)
					{
						int componentCardId = (int)value[m];
						ComponentCardIds.Add(componentCardId);
					}
				}
				OrnamentCardIds.Clear();
				if (data.TryGetValue("card_decorations", out value) && value.Count > 0)
				{
					for (int n = 0; n < value.Count; n++)
					{
						int ornamentCardId = (int)value[n];
						OrnamentCardIds.Add(ornamentCardId);
					}
				}
				// Read with the indexer, without the TryGetValue check that the other keys use.
				// Each entry replaces the stored record with the same id.
				JsonData achievementList = data["achievement"];
				{
					int achievementCount = achievementList.Count;
					for (int achievementIndex = 0; achievementIndex < achievementCount; achievementIndex++)
					{
						JsonData entry = achievementList[achievementIndex];
						DataRecord record = new DataRecord();
						record.Id = (int)entry["id"];
						record.Count = (int)entry["value"];
						// The server's receive flag becomes IsEnabled, which ReceiveAchievement
						// also sets to true after a successful claim.
						record.IsEnabled = (bool)entry["receive"];
						achievements[record.Id] = record;
					}
				}
				if (data.TryGetValue("normal_box_coin", out value))
				{
					NormalBoxCoin = (int)value;
				}
				if (data.TryGetValue("gold_box_coin", out value))
				{
					GoldBoxCoin = (int)value;
				}
				if (data.TryGetValue("challange_award", out value))
				{
					ChallengeAwardClaimed = (bool)value;
				}
				if (data.TryGetValue("daily_award", out value))
				{
					DailyAwardClaimed = (bool)value;
				}
				// The claimed set is rebuilt only when medal_award is present. If it is absent,
				// the earlier claims stay.
				if (data.TryGetValue("medal_award", out value))
				{
					claimedHonorIds.Clear();
					for (int honorIndex = 0; honorIndex < value.Count; honorIndex++)
					{
						int honorId = (int)value[honorIndex];
						claimedHonorIds.Add(honorId);
					}
				}
				if (data.TryGetValue("ticket", out value))
				{
					Ticket = (int)value;
				}
				if (data.TryGetValue("double_normal_box_coin", out value))
				{
					DoubleNormalBoxCoin = (int)value;
				}
				if (data.TryGetValue("gold_box_coin_limit", out value))
				{
					GoldBoxCoinLimit = (int)value;
				}
				if (data.TryGetValue("gold_box_coin_update", out value))
				{
					GoldBoxCoinUpdate = (int)value;
				}
				if (data.TryGetValue("normal_box_coin_limit", out value))
				{
					NormalBoxCoinLimit = (int)value;
				}
				if (data.TryGetValue("normal_box_coin_update", out value))
				{
					NormalBoxCoinUpdate = (int)value;
				}
				// The flag is set before the three follow-up requests start. Those requests run
				// independently, and each one sets its own loaded flag when its reply is applied.
				IsPlayerDataLoaded = true;
				RequestHeroList();
				RequestPetList();
				RequestSmithyList();
				// Reads AchievementManager.Instance only for the getter's effect; the value is
				// discarded.
				_ = AchievementManager.Instance;
				// For QQ or Weixin logins, this records progress on task 2. That sends
				// achievement/set only if the stored count is below 1.
				if (LoginManager.CurrentLoginType == LoginType.QQ || LoginManager.CurrentLoginType == LoginType.Weixin)
				{
					UpdateTaskProgress(2, 1);
				}
				// After each successful user-info load, the shop module is reset and its list
				// requested again.
				ShopManager2 shopManager = ModuleLocator.Get<ShopManager2>();
				shopManager.Reset();
				shopManager.RequestList(null);
			}, delegate
			{
				// On transport failure only the toast appears. The loaded flags stay false because
				// ResetLoadedFlags already ran.
				Toast.Create("请检查网络", null).CloseOnTouch = true;
			});
		}

		/// <summary>
		/// True only after user info, hero list, pet list and smithy list have all loaded
		/// successfully since the last RequestUserInfo.
		/// </summary>
		public bool IsAllDataLoaded()
		{
			return IsPlayerDataLoaded && IsHeroDataLoaded && IsPetDataLoaded && IsCardDataLoaded;
		}

		private void ResetLoadedFlags()
		{
			IsPlayerDataLoaded = false;
			IsHeroDataLoaded = false;
			IsPetDataLoaded = false;
			IsCardDataLoaded = false;
		}

		/// <summary>
		/// Refills both box-coin limits by whole elapsed intervals. Example for the normal box:
		/// limit 2, cap (MaxCacheSize) 5, interval (CacheDurationSeconds) 3600, gain (MaxRetries)
		/// 1, elapsed 7500 s. That gives 2 steps, so the limit becomes 4, which is below the cap,
		/// and the update time moves forward 7200 s, keeping the leftover 300 s. If the limit
		/// reaches the cap, it is clamped and the timestamp is left alone.
		/// </summary>
		public void CheckRemainCanGetBoxCoin()
		{
			ulong now = ServerSettings.ServerTimestamp;
			long normalElapsed = (long)now - (long)NormalBoxCoinUpdate;
			int normalMax = ServerSettings.MaxCacheSize;
			if (NormalBoxCoinLimit < normalMax)
			{
				int normalInterval = ServerSettings.CacheDurationSeconds;
				// The elapsed time is cast to int before dividing. When the stored update time is
				// ahead of the server time, the step count is zero or negative and nothing
				// changes.
				int normalSteps = (int)normalElapsed / normalInterval;
				if (normalSteps > 0)
				{
					int normalGain = ServerSettings.MaxRetries;
					NormalBoxCoinLimit += normalGain * normalSteps;
					if (NormalBoxCoinLimit >= normalMax)
					{
						NormalBoxCoinLimit = normalMax;
					}
					else
					{
						NormalBoxCoinUpdate += normalInterval * normalSteps;
					}
				}
			}
			long goldElapsed = (long)now - (long)GoldBoxCoinUpdate;
			// The gold branch reads its cap from MinRefreshSeconds, its interval from
			// SessionDurationSeconds and its per-step gain from RefreshInterval.
			int goldMax = ServerSettings.MinRefreshSeconds;
			if (GoldBoxCoinLimit < goldMax)
			{
				int goldInterval = ServerSettings.SessionDurationSeconds;
				int goldSteps = (int)goldElapsed / goldInterval;
				if (goldSteps > 0)
				{
					int goldGain = ServerSettings.RefreshInterval;
					GoldBoxCoinLimit += goldGain * goldSteps;
					if (GoldBoxCoinLimit >= goldMax)
					{
						GoldBoxCoinLimit = goldMax;
						// Returning here skips advancing GoldBoxCoinUpdate. This is the last
						// branch, so it matches the normal branch's behaviour when the cap is
						// reached.
						return;
					}
					GoldBoxCoinUpdate += goldInterval * goldSteps;
				}
			}
		}

		public bool HasMedal(int id)
		{
			return claimedHonorIds.Contains(id);
		}

		/// <summary>
		/// Returns true for id 1 without checking claims or medals. Any other id must be unclaimed,
		/// its predecessor must be claimed, and Medal must reach the config Count. For example,
		/// with claims {1,2}, honor 3 with Count 30 and Medal 30 gives true. Honor 4 gives false
		/// because honor 3 is unclaimed.
		/// </summary>
		public bool IsMedalClaimable(int id)
		{
			if (id == 1)
			{
				return true;
			}
			if (!claimedHonorIds.Contains(id) && claimedHonorIds.Contains(id - 1))
			{
				RongYaoItemConfig rongYaoConfig = ConfigManager.Instance.GetRongYaoConfig(id);
				if (rongYaoConfig != null && Medal >= rongYaoConfig.Count)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns true when achievement 1 has a recorded count of at least 1. Returns false when
		/// there is no record.
		/// </summary>
		public bool HasFirstAchievementProgress()
		{
			bool result = false;
			if (achievements.ContainsKey(1))
			{
				result = achievements[1].Count >= 1;
			}
			return result;
		}

		/// <summary>
		/// Walks the configs in the order GetAllRongYaoConfig yields them and returns the first id
		/// not yet claimed. Returns -1 when every honor is claimed.
		/// </summary>
		public int GetFirstUnclaimedHonorId()
		{
			foreach (RongYaoItemConfig honor in ConfigManager.Instance.GetAllRongYaoConfig())
			{
				int honorId = honor.Id;
				if (!claimedHonorIds.Contains(honorId))
				{
					return honorId;
				}
			}
			return -1;
		}

		/// <summary>
		/// Returns progress toward the first unclaimed honor as a fraction from 0 to 1. It returns
		/// 0 when every honor is claimed or the config is missing, and 1 once medalCount reaches
		/// the target.
		/// </summary>
		public float GetHonorProgress(int medalCount)
		{
			int honorId = GetFirstUnclaimedHonorId();
			if (honorId == -1)
			{
				return 0f;
			}
			RongYaoItemConfig rongYaoConfig = ConfigManager.Instance.GetRongYaoConfig(honorId);
			if (rongYaoConfig == null)
			{
				return 0f;
			}
			if (medalCount >= rongYaoConfig.Count)
			{
				return 1f;
			}
			// The first honor measures progress from zero: 6 medals toward a Count of 10 gives
			// 0.6.
			if (honorId == 1)
			{
				if (medalCount >= rongYaoConfig.Count)
				{
					return 1f;
				}
				return (float)medalCount / (float)rongYaoConfig.Count;
			}
			// Later honors measure progress from the previous honor's threshold, looked up as id
			// minus one. Example: honor 3 needs 30 and honor 2 needed 10, so 18 medals give
			// (18-10)/(30-10) = 0.4.
			int previousId = honorId - 1;
			RongYaoItemConfig previousConfig = ConfigManager.Instance.GetRongYaoConfig(previousId);
			int countRange = rongYaoConfig.Count - previousConfig.Count;
			int countInRange = medalCount - previousConfig.Count;
			if (countInRange >= countRange)
			{
				return 1f;
			}
			return (float)countInRange / (float)countRange;
		}

		/// <summary>
		/// Dropped while another claim is in flight. heroId is sent only when it is not -1, and
		/// award type 9 credits parts to that hero.
		/// </summary>
		public void ReceiveHonorReward(RongYaoItemConfig honor, Action<List<HeroRecord>> onComplete, int heroId = -1)
		{
			if (isHonorReceiving)
			{
				return;
			}
			isHonorReceiving = true;
			string path = "honor/receive";
			Dictionary<string, string> parameters = new Dictionary<string, string>();
			parameters.Add("session", LoginManager.Session);
			parameters.Add("id", honor.Id.ToString());
			if (heroId != -1)
			{
				parameters.Add("hero_id", heroId.ToString());
			}
			HttpClient.PostJson(path, parameters).AndThen(delegate(JsonData response)
			{
				if ((int)response["error"] != 0)
				{
					UnityEngine.Debug.LogError(response["error"]);
				}
				else
				{
					// The id is recorded as claimed before the reward switch. Rewards are applied
					// locally only inside the onComplete != null branch, so with a null callback
					// only the claim is recorded.
					claimedHonorIds.Add(honor.Id);
					if (onComplete != null)
					{
						List<HeroRecord> rewards = null;
						// Types 0, 1, 7 and 8 add the config's Award amount locally. Types 2 to 4
						// and 10 use ParseRewards, which also applies what it lists. Type 6
						// refreshes the three item pools. Any other type applies nothing and
						// passes null to the callback.
						switch (honor.AwardType)
						{
						case 0:
							AddGold(honor.Award);
							break;
						case 1:
							AddDiamond(honor.Award);
							break;
						case 2:
						case 3:
						case 4:
						{
							JsonData data = response["data"];
							rewards = ParseRewards(data);
							break;
						}
						case 6:
							Singleton<NpcChoicePool>.Instance.Refresh();
							Singleton<RandomItemAbilityPool>.Instance.RefreshAbilities();
							Singleton<OrnamentCollection>.Instance.RefreshLists();
							break;
						case 7:
							AddDoubleNormalBoxCoin(honor.Award);
							break;
						case 8:
							AddTicket(honor.Award);
							break;
						case 9:
							AddHeroPart(heroId, honor.Award);
							break;
						case 10:
						{
							JsonData data = response["data"];
							rewards = ParseRewards(data);
							break;
						}
						}
						onComplete(rewards);
					}
				}
				// Cleared after both a server error and a success, so the next claim can go out.
				isHonorReceiving = false;
			}, delegate
			{
				Toast.Create("请检查网络", null).CloseOnTouch = true;
				isHonorReceiving = false;
			});
		}

		/// <summary>
		/// These fixed-id checks each test one honor id against the claimed set.
		/// </summary>
		public bool IsMedalTwoAwarded()
		{
			return claimedHonorIds.Contains(2);
		}

		public bool IsMedalFourAwarded()
		{
			return claimedHonorIds.Contains(4);
		}

		public bool IsMedalFifteenAwarded()
		{
			return claimedHonorIds.Contains(15);
		}

		public bool IsMedalEightAwarded()
		{
			return claimedHonorIds.Contains(8);
		}

		public bool IsMedalTenAwarded()
		{
			return claimedHonorIds.Contains(10);
		}

		public bool IsMedalThirtyOneAwarded()
		{
			return claimedHonorIds.Contains(31);
		}

		public bool IsMedalFortyAwarded()
		{
			return claimedHonorIds.Contains(40);
		}

		public bool IsMedalFiftyAwarded()
		{
			return claimedHonorIds.Contains(50);
		}

		/// <summary>
		/// The set keeps at most one entry per PropType, so adding a value twice has no further
		/// effect.
		/// </summary>
		public void AddTrackedEntity(PropType entity)
		{
			if (!trackedEntities.Contains(entity))
			{
				trackedEntities.Add(entity);
			}
		}

		/// <summary>
		/// Removing a value that is not present does nothing.
		/// </summary>
		public void RemoveTrackedEntity(PropType entity)
		{
			if (trackedEntities.Contains(entity))
			{
				trackedEntities.Remove(entity);
			}
		}

		public bool IsTrackedEntity(PropType entity)
		{
			return trackedEntities.Contains(entity);
		}

		/// <summary>
		/// Maps each requirement id to a claimed honor id. 10001 is always met. Any id not listed,
		/// for example 10004, returns false.
		/// </summary>
		public bool IsRequirementMet(int requirementId)
		{
			bool result = false;
			switch (requirementId)
			{
			case 10001:
				result = true;
				break;
			case 10007:
				result = claimedHonorIds.Contains(6);
				break;
			case 10003:
				result = claimedHonorIds.Contains(12);
				break;
			case 10005:
				result = claimedHonorIds.Contains(25);
				break;
			case 10002:
				result = claimedHonorIds.Contains(35);
				break;
			case 10008:
				result = claimedHonorIds.Contains(45);
				break;
			case 10006:
				result = claimedHonorIds.Contains(55);
				break;
			case 10009:
				result = claimedHonorIds.Contains(65);
				break;
			}
			return result;
		}

		/// <summary>
		/// Listed ids set that achievement's progress to 1 through SetAchievementIfHigher. Ids 4,
		/// 7, 23 and any unlisted id send nothing.
		/// </summary>
		public void UpdateTaskProgress(int id, int count)
		{
			switch (id)
			{
			case 1:
				SetAchievementIfHigher(id, 1);
				break;
			case 2:
				SetAchievementIfHigher(id, 1);
				break;
			case 3:
				SetAchievementIfHigher(id, 1);
				break;
			case 5:
				SetAchievementIfHigher(id, 1);
				break;
			case 6:
				SetAchievementIfHigher(id, 1);
				break;
			case 8:
				SetAchievementIfHigher(id, 1);
				break;
			case 9:
				SetAchievementIfHigher(id, 1);
				break;
			case 10:
				SetAchievementIfHigher(id, 1);
				break;
			case 21:
				SetAchievementIfHigher(id, 1);
				break;
			case 22:
				SetAchievementIfHigher(id, 1);
				break;
			case 24:
				SetAchievementIfHigher(id, 1);
				break;
			case 4:
			case 7:
			case 23:
				break;
			}
		}

		/// <summary>
		/// Sends a one-entry achievement/set only when no record exists or the stored count is
		/// lower. The local count changes after the server confirms, so calls made before that
		/// reply each send again.
		/// </summary>
		private void SetAchievementIfHigher(int id, int count)
		{
			if (!achievements.ContainsKey(id))
			{
				Dictionary<int, int> achievementValues = new Dictionary<int, int>();
				achievementValues.Add(id, count);
				SetAchievements(achievementValues, null);
			}
			else if (achievements[id].Count < count)
			{
				Dictionary<int, int> achievementValues = new Dictionary<int, int>();
				achievementValues.Add(id, count);
				SetAchievements(achievementValues, null);
			}
		}

		/// <summary>
		/// Replaces the pet list on success. Each pet gets a five-slot SkillIds array filled from
		/// the first five indexed elements of its entry. The "used" flag goes into IsUnlocked,
		/// which FindSelectedPet treats as the current selection.
		/// </summary>
		public void RequestPetList()
		{
			string path = "pet/list";
			Dictionary<string, string> parameters = new Dictionary<string, string>();
			parameters.Add("session", LoginManager.Session);
			HttpClient.PostJson(path, parameters).AndThen(delegate(JsonData response)
			{
				if ((int)response["error"] != 0)
				{
					UnityEngine.Debug.LogError(response["error"]);
				}
				else
				{
					Pets.Clear();
					JsonData data = response["data"];
					for (int j = 0; j < data.Count; j++)
					{
						JsonData entry = data[j];
						HeroProgress pet = new HeroProgress();
						pet.HeroId = (int)entry["pet_id"];
						pet.Level = (int)entry["level"];
						pet.SkillIds = new int[5];
						pet.IsUnlocked = (bool)entry["used"];
						for (int k = 0; k < 5; k++)
						{
							pet.SkillIds[k] = (int)entry[k]["gold"];
						}
						Pets.Add(pet);
					}
					// Set only on the success path. A server error leaves IsPetDataLoaded false.
					IsPetDataLoaded = true;
				}
			}, delegate
			{
				Toast.Create("请检查网络", null).CloseOnTouch = true;
			});
		}

		/// <summary>
		/// Dropped while another upgrade is in flight.
		/// </summary>
		public void UpgradePet(int id, Action onComplete)
		{
			if (isPetUpgrading)
			{
				return;
			}
			isPetUpgrading = true;
			string path = "pet/upgrade";
			Dictionary<string, string> parameters = new Dictionary<string, string>();
			parameters.Add("session", LoginManager.Session);
			parameters.Add("pet_id", id.ToString());
			HttpClient.PostJson(path, parameters).AndThen(delegate(JsonData response)
			{
				if ((int)response["error"] != 0)
				{
					UnityEngine.Debug.LogError(response["error"]);
				}
				else
				{
					JsonData data = response["data"];
					int petId = 0;
					// pet_id is parsed from its string form, so either a number or a numeric
					// string works. If parsing fails, the error is logged and petId stays 0.
					if (!int.TryParse(data["pet_id"].ToString(), out petId))
					{
						UnityEngine.Debug.LogError("erro pet_id:" + data["pet_id"].ToString());
					}
					HeroProgress pet = FindPetById(petId);
					if (pet != null)
					{
						int level = (int)data["level"];
						pet.Level = level;
						pet.NotifyLevelChanged();
						// Level 1 is the unlock: the profile gets the pet's save data, which its life and attack upgrades raise.
						if (level == 1)
						{
							PlayerProfile.Instance.AddPet(petId);
						}
					}
					// The gold cost is subtracted even when no matching pet was found locally.
					int cost = (int)data["gold"];
					Gold -= cost;
					if (onComplete != null)
					{
						onComplete();
					}
				}
				isPetUpgrading = false;
			}, delegate
			{
				Toast.Create("请检查网络", null).CloseOnTouch = true;
				isPetUpgrading = false;
			});
		}

		/// <summary>
		/// Dropped while another selection is in flight. On success, the pet previously marked
		/// through IsUnlocked is cleared and the chosen id is marked, so one pet carries the flag
		/// afterward.
		/// </summary>
		public void SelectPet(int id, Action onComplete)
		{
			if (!isPetSelecting)
			{
				isPetSelecting = true;
				string path = "pet/select";
				Dictionary<string, string> parameters = new Dictionary<string, string>();
				parameters.Add("session", LoginManager.Session);
				parameters.Add("pet_id", id.ToString());
				HttpClient.PostJson(path, parameters).AndThen(delegate(JsonData response)
				{
					if ((int)response["error"] != 0)
					{
						UnityEngine.Debug.LogError(response["error"]);
					}
					else
					{
						HeroProgress pet = FindSelectedPet();
						if (pet != null)
						{
							pet.IsUnlocked = false;
						}
						pet = FindPetById(id);
						if (pet != null)
						{
							pet.IsUnlocked = true;
						}
						if (onComplete != null)
						{
							onComplete();
						}
					}
					isPetSelecting = false;
				}, delegate
				{
					Toast.Create("请检查网络", null).CloseOnTouch = true;
					isPetSelecting = false;
				});
			}
		}

		/// <summary>
		/// Returns the first pet with a matching HeroId, or null.
		/// </summary>
		public HeroProgress FindPetById(int id)
		{
			return Pets.Find((HeroProgress pet) => pet.HeroId == id);
		}

		/// <summary>
		/// Returns the first pet with IsUnlocked set, or null when none is selected.
		/// </summary>
		public HeroProgress FindSelectedPet()
		{
			return Pets.Find((HeroProgress pet) => pet.IsUnlocked);
		}

		/// <summary>
		/// Rebuilds Heroes and recomputes ChallengeUnlocked from each hero's chapter and mode
		/// fields.
		/// </summary>
		public void RequestHeroList()
		{
			string path = "hero/list";
			Dictionary<string, string> parameters = new Dictionary<string, string>();
			parameters.Add("session", LoginManager.Session);
			HttpClient.PostJson(path, parameters).AndThen(delegate(JsonData response)
			{
				if ((int)response["error"] != 0)
				{
					UnityEngine.Debug.LogError(response["error"]);
				}
				else
				{
					ChallengeUnlocked = false;
					Heroes.Clear();
					JsonData data = response["data"];
					int count = data.Count;
					bool anyHeroAboveLevelOne = false;
					for (int i = 0; i < count; i++)
					{
						JsonData entry = data[i];
						HeroData2 hero = new HeroData2();
						JsonData value;
						// hero_id is kept as text in HeroIdText. The server's chapterUpper,
						// chapterLower, gameMode and unlock_diamond values go into Power, Skill,
						// Quality and Experience.
						if (entry.TryGetValue("hero_id", out value))
						{
							hero.HeroIdText = value.ToString();
						}
						if (entry.TryGetValue("level", out value))
						{
							hero.Level = (int)value;
							if (hero.Level > 1)
							{
								anyHeroAboveLevelOne = true;
							}
						}
						if (entry.TryGetValue("chapterUpper", out value))
						{
							hero.Power = (int)value;
						}
						if (entry.TryGetValue("chapterLower", out value))
						{
							hero.Skill = (int)value;
						}
						if (entry.TryGetValue("gameMode", out value))
						{
							hero.Quality = (int)value;
						}
						if (entry.TryGetValue("unlock_diamond", out value))
						{
							hero.Experience = (int)value;
						}
						// Every hero the server returns is marked unlocked before it is added.
						hero.MarkUnlocked();
						Heroes.Add(hero);
						// Once one hero unlocks the challenge, the rest are not checked.
						if (!ChallengeUnlocked)
						{
							UpdateChallengeUnlock(hero.Power, hero.Skill, hero.Quality);
						}
					}
					IsHeroDataLoaded = true;
					// Any hero above level 1 records progress on task 3.
					if (anyHeroAboveLevelOne)
					{
						UpdateTaskProgress(3, 1);
					}
				}
			}, delegate
			{
				Toast.Create("请检查网络", null).CloseOnTouch = true;
			});
		}

		/// <summary>
		/// Clears all three owned sets before reading the reply. Each item pool is refreshed only
		/// when its key is present. IsCardDataLoaded is set on any success, even when there is no
		/// "data".
		/// </summary>
		public void RequestSmithyList()
		{
			string path = "smithy/list";
			Dictionary<string, string> parameters = new Dictionary<string, string>();
			parameters.Add("session", LoginManager.Session);
			HttpClient.PostJson(path, parameters).AndThen(delegate(JsonData response)
			{
				if ((int)response["error"] != 0)
				{
					UnityEngine.Debug.LogError(response["error"]);
				}
				else
				{
					OwnedWeaponIds.Clear();
					OwnedComponentIds.Clear();
					OwnedOrnamentIds.Clear();
					JsonData data;
					if (response.TryGetValue("data", out data))
					{
						JsonData ids;
						if (data.TryGetValue("weapon", out ids))
						{
							for (int i = 0; i < ids.Count; i++)
							{
								int weaponId = (int)ids[i];
								OwnedWeaponIds.Add(weaponId);
							}
							Singleton<NpcChoicePool>.Instance.Refresh();
						}
						if (data.TryGetValue("component", out ids))
						{
							for (int j = 0; j < ids.Count; j++)
							{
								int componentId = (int)ids[j];
								OwnedComponentIds.Add(componentId);
							}
							Singleton<RandomItemAbilityPool>.Instance.RefreshAbilities();
						}
						if (data.TryGetValue("decorations", out ids))
						{
							for (int k = 0; k < ids.Count; k++)
							{
								int ornamentId = (int)ids[k];
								OwnedOrnamentIds.Add(ornamentId);
							}
							Singleton<OrnamentCollection>.Instance.RefreshLists();
						}
					}
					IsCardDataLoaded = true;
				}
			}, delegate
			{
				Toast.Create("请检查网络", null).CloseOnTouch = true;
			});
		}

		/// <summary>
		/// itemKind 0, 1 and 2 select the "weapon", "component" or "decorations" type. Any other
		/// value sends an empty type and adds nothing locally.
		/// </summary>
		public void UnlockSmithyItem(int itemKind, int id, Action onComplete)
		{
			string path = "smithy/unlock";
			Dictionary<string, string> parameters = new Dictionary<string, string>();
			parameters.Add("session", LoginManager.Session);
			string itemType = "";
			switch (itemKind)
			{
			case 0:
				itemType = "weapon";
				break;
			case 1:
				itemType = "component";
				break;
			case 2:
				itemType = "decorations";
				break;
			}
			parameters.Add("type", itemType);
			parameters.Add("id", id.ToString());
			HttpClient.PostJson(path, parameters).AndThen(delegate(JsonData response)
			{
				if ((int)response["error"] != 0)
				{
					UnityEngine.Debug.LogError(response["error"]);
				}
				else
				{
					JsonData data;
					if (response.TryGetValue("data", out data))
					{
						JsonData field;
						if (data.TryGetValue("gold", out field))
						{
							int goldCost = (int)field;
							// Only positive costs are subtracted, through AddGold and AddDiamond,
							// so the currency events fire.
							if (goldCost > 0)
							{
								AddGold(-goldCost);
							}
						}
						if (data.TryGetValue("diamond", out field))
						{
							int diamondCost = (int)field;
							if (diamondCost > 0)
							{
								AddDiamond(-diamondCost);
							}
						}
						switch (itemKind)
						{
						case 0:
							if (!OwnedWeaponIds.Contains(id))
							{
								OwnedWeaponIds.Add(id);
							}
							break;
						case 1:
							if (!OwnedComponentIds.Contains(id))
							{
								OwnedComponentIds.Add(id);
							}
							break;
						case 2:
							if (!OwnedOrnamentIds.Contains(id))
							{
								OwnedOrnamentIds.Add(id);
							}
							break;
						}
						// Runs only when the reply carries "data".
						if (onComplete != null)
						{
							onComplete();
						}
					}
				}
			}, delegate
			{
				Toast.Create("请检查网络", null).CloseOnTouch = true;
			});
		}

		/// <summary>
		/// Sends only when IsSmithyBuildPending is true and no build is in flight. itemKind maps to
		/// the same type strings as UnlockSmithyItem.
		/// </summary>
		public void BuildSmithyItem(int itemKind, int id, Action onComplete)
		{
			if (IsSmithyBuildPending && !isSmithyBuilding)
			{
				isSmithyBuilding = true;
				string path = "smithy/build";
				Dictionary<string, string> parameters = new Dictionary<string, string>();
				parameters.Add("session", LoginManager.Session);
				string itemType = "";
				switch (itemKind)
				{
				case 0:
					itemType = "weapon";
					break;
				case 1:
					itemType = "component";
					break;
				case 2:
					itemType = "decorations";
					break;
				}
				parameters.Add("type", itemType);
				parameters.Add("id", id.ToString());
				HttpClient.PostJson(path, parameters).AndThen(delegate(JsonData response)
				{
					if ((int)response["error"] != 0)
					{
						UnityEngine.Debug.LogError(response["error"]);
					}
					else
					{
						JsonData data;
						if (response.TryGetValue("data", out data))
						{
							JsonData field;
							if (data.TryGetValue("gold", out field))
							{
								int goldCost = (int)field;
								if (goldCost > 0)
								{
									AddGold(-goldCost);
								}
							}
							if (data.TryGetValue("diamond", out field))
							{
								int diamondCost = (int)field;
								if (diamondCost > 0)
								{
									AddDiamond(-diamondCost);
								}
							}
							// The parts cost comes out of the pool that matches itemKind, for
							// example 5 parts for itemKind 1 lower ComponentParts by 5.
							if (data.TryGetValue("parts", out field))
							{
								int partsCost = (int)field;
								if (partsCost > 0)
								{
									switch (itemKind)
									{
									case 0:
										WeaponParts -= partsCost;
										break;
									case 1:
										ComponentParts -= partsCost;
										break;
									case 2:
										OrnamentParts -= partsCost;
										break;
									}
								}
							}
							// The pending flag is cleared before the callback, so a build started
							// from inside onComplete is ignored until it is set again.
							IsSmithyBuildPending = false;
							if (onComplete != null)
							{
								onComplete();
							}
							isSmithyBuilding = false;
						}
					}
				}, delegate
				{
					Toast.Create("请检查网络", null).CloseOnTouch = true;
				});
			}
		}

		/// <summary>
		/// Latches ChallengeUnlocked to true when gameMode is 1, chapterUpper is above 3, or
		/// chapterUpper is 3 and chapterLower is at least 5. For example, (3,5) unlocks, (3,4) does
		/// not, and (4,0) does.
		/// </summary>
		public void UpdateChallengeUnlock(int chapterUpper, int chapterLower, int gameMode = 0)
		{
			if (!ChallengeUnlocked)
			{
				if (gameMode == 1)
				{
					ChallengeUnlocked = true;
					return;
				}
				if (chapterUpper > 3)
				{
					ChallengeUnlocked = true;
				}
				if (chapterUpper == 3 && chapterLower >= 5)
				{
					ChallengeUnlocked = true;
				}
			}
		}

		/// <summary>
		/// Dropped while another upgrade is in flight. The server's hero_id decides which local
		/// hero is updated and whose parts are charged.
		/// </summary>
		public void UpgradeHero(int id, Action onComplete)
		{
			if (isHeroUpgrading)
			{
				return;
			}
			isHeroUpgrading = true;
			string path = "hero/upgrade";
			Dictionary<string, string> parameters = new Dictionary<string, string>();
			parameters.Add("session", LoginManager.Session);
			parameters.Add("hero_id", id.ToString());
			HttpClient.PostJson(path, parameters).AndThen(delegate(JsonData response)
			{
				if ((int)response["error"] != 0)
				{
					UnityEngine.Debug.LogError(response["error"]);
				}
				else
				{
					JsonData data = response["data"];
					JsonData field = null;
					int heroId = 0;
					if (data.TryGetValue("hero_id", out field))
					{
						heroId = (int)field;
					}
					HeroData2 hero = FindHeroById(heroId);
					if (hero != null)
					{
						int level = (int)data["level"];
						hero.Level = level;
						hero.ReportHeroLevel();
						// Levels above 1 record progress on task 3.
						if (level > 1)
						{
							UpdateTaskProgress(3, 1);
						}
						// Level 1 is the unlock: the profile gets the hero's save data (OnHeroAdded shows it unlocked).
						else
						{
							PlayerProfile.Instance.AddHero(heroId);
						}
					}
					// Diamond, gold and parts costs are subtracted whenever they are nonzero, so a
					// negative value would raise the total.
					if (data.TryGetValue("diamond", out field))
					{
						int diamondCost = (int)field;
						if (diamondCost != 0)
						{
							Diamond -= diamondCost;
						}
					}
					if (data.TryGetValue("gold", out field))
					{
						int goldCost = (int)field;
						if (goldCost != 0)
						{
							Gold -= goldCost;
						}
					}
					if (data.TryGetValue("parts", out field))
					{
						int partsCost = (int)field;
						if (partsCost != 0)
						{
							// Uses the dictionary indexer, so the hero id needs an entry in
							// HeroPartsCounts.
							HeroPartsCounts[heroId] -= partsCost;
						}
					}
					if (onComplete != null)
					{
						onComplete();
					}
				}
				isHeroUpgrading = false;
			}, delegate
			{
				isHeroUpgrading = false;
				Toast.Create("请检查网络", null).CloseOnTouch = true;
			});
		}

		/// <summary>
		/// A null or empty map is logged and returns without a request or callback.
		/// </summary>
		public void SetAchievements(Dictionary<int, int> achievementValues, Action onComplete)
		{
			if (achievementValues == null)
			{
				UnityEngine.Debug.LogError("SetAchievement dic == null");
				return;
			}
			if (achievementValues.Count == 0)
			{
				UnityEngine.Debug.LogError("SetAchievement dic count=0");
				return;
			}
			string path = "achievement/set";
			Dictionary<string, string> parameters = new Dictionary<string, string>();
			parameters.Add("session", LoginManager.Session);
			// Keys are converted to strings so the map serialises as a JSON object, for example
			// {"2":1}.
			Dictionary<string, int> stringKeyedValues = new Dictionary<string, int>();
			foreach (KeyValuePair<int, int> achievement in achievementValues)
			{
				stringKeyedValues.Add(achievement.Key.ToString(), achievement.Value);
			}
			string achievementJson = JsonMapper.ToJson(stringKeyedValues);
			parameters.Add("achievement", achievementJson);
			HttpClient.PostJson(path, parameters).AndThen(delegate(JsonData response)
			{
				if ((int)response["error"] != 0)
				{
					UnityEngine.Debug.LogError(response["error"]);
				}
				else
				{
					// Local counts are overwritten with the sent values only after the server
					// confirms.
					foreach (KeyValuePair<int, int> achievement in achievementValues)
					{
						GetOrCreateAchievement(achievement.Key).Count = achievement.Value;
					}
					if (onComplete != null)
					{
						onComplete();
					}
				}
			}, delegate
			{
				Toast.Create("请检查网络", null).CloseOnTouch = true;
			});
		}

		/// <summary>
		/// Dropped while another claim is in flight. The achievement id must already have a record
		/// in the achievements dictionary.
		/// </summary>
		public void ReceiveAchievement(int id, Action<int, int> onComplete)
		{
			if (!isAchievementReceiving)
			{
				isAchievementReceiving = true;
				string path = "achievement/receive";
				Dictionary<string, string> parameters = new Dictionary<string, string>();
				parameters.Add("session", LoginManager.Session);
				parameters.Add("achievement_id", id.ToString());
				HttpClient.PostJson(path, parameters).AndThen(delegate(JsonData response)
				{
					if ((int)response["error"] != 0)
					{
						UnityEngine.Debug.LogError(response["error"]);
					}
					else
					{
						JsonData data = response["data"];
						int goldAmount = 0;
						int diamondAmount = 0;
						JsonData field;
						if (data.TryGetValue("gold", out field))
						{
							goldAmount = (int)field;
							if (goldAmount > 0)
							{
								AddGold(goldAmount);
							}
						}
						if (data.TryGetValue("diamond", out field))
						{
							diamondAmount = (int)field;
							if (diamondAmount > 0)
							{
								AddDiamond(diamondAmount);
							}
						}
						// Marks the record claimed. The callback receives the gold and diamond
						// amounts, which are zero when absent.
						achievements[id].IsEnabled = true;
						if (onComplete != null)
						{
							onComplete(goldAmount, diamondAmount);
						}
					}
					isAchievementReceiving = false;
				}, delegate
				{
					isAchievementReceiving = false;
					Toast.Create("请检查网络", null).CloseOnTouch = true;
				});
			}
		}

		/// <summary>
		/// The server's "soul" amount is added to Diamond. DailyAwardClaimed is not changed here.
		/// </summary>
		public void ClaimDailyAward(Action<int> onComplete)
		{
			string path = "mission/dailyAward";
			Dictionary<string, string> parameters = new Dictionary<string, string>();
			parameters.Add("session", LoginManager.Session);
			HttpClient.PostJson(path, parameters).AndThen(delegate(JsonData response)
			{
				if ((int)response["error"] != 0)
				{
					UnityEngine.Debug.LogError(response["error"]);
				}
				else
				{
					int soul = (int)response["data"]["soul"];
					Diamond += soul;
					if (onComplete != null)
					{
						onComplete(soul);
					}
				}
			}, delegate
			{
				Toast.Create("请检查网络", null).CloseOnTouch = true;
			});
		}

		/// <summary>
		/// The cost is always subtracted first. An "empty" result passes null to the callback.
		/// </summary>
		public void Gamble(Action<HeroRecord> onComplete)
		{
			string path = "gamble";
			Dictionary<string, string> parameters = new Dictionary<string, string>();
			parameters.Add("session", LoginManager.Session);
			HttpClient.PostJson(path, parameters).AndThen(delegate(JsonData response)
			{
				if ((int)response["error"] != 0)
				{
					UnityEngine.Debug.LogError(response["error"]);
				}
				else
				{
					JsonData data;
					if (response.TryGetValue("data", out data))
					{
						JsonData field;
						if (data.TryGetValue("cost", out field))
						{
							int cost = (int)field;
							if (cost > 0)
							{
								AddGold(-cost);
							}
						}
						bool isEmpty = false;
						if (data.TryGetValue("empty", out field))
						{
							isEmpty = (bool)field;
						}
						if (isEmpty)
						{
							if (onComplete != null)
							{
								onComplete(null);
							}
						}
						else
						{
							// Keys are checked in a fixed order: gold, diamond, hero, component,
							// decorations, weapon, ticket. The first one that gives a reward wins
							// and later keys are ignored. If none qualifies, the callback gets
							// null.
							HeroRecord reward = null;
							if (data.TryGetValue("gold", out field))
							{
								int goldAmount = (int)field;
								if (goldAmount > 0)
								{
									AddGold(goldAmount);
									reward = new HeroRecord();
									reward.Hero = RewardType.gold;
									reward.Level = goldAmount;
								}
							}
							if (reward == null && data.TryGetValue("diamond", out field))
							{
								int diamondAmount = (int)field;
								if (diamondAmount > 0)
								{
									AddDiamond(diamondAmount);
									reward = new HeroRecord();
									reward.Hero = RewardType.diamond;
									reward.Level = diamondAmount;
								}
							}
							if (reward == null && data.TryGetValue("hero", out field))
							{
								int heroId = 0;
								int heroPartCount = 0;
								JsonData heroField;
								if (field.TryGetValue("id", out heroField))
								{
									heroId = (int)heroField;
								}
								if (field.TryGetValue("cnt", out heroField))
								{
									heroPartCount = (int)heroField;
								}
								// Hero parts are added straight to HeroPartsCounts whenever the id
								// is nonzero, whatever the count.
								if (heroId != 0)
								{
									if (HeroPartsCounts.ContainsKey(heroId))
									{
										HeroPartsCounts[heroId] += heroPartCount;
									}
									else
									{
										HeroPartsCounts.Add(heroId, heroPartCount);
									}
									reward = new HeroRecord();
									reward.Hero = RewardType.hero;
									reward.HeroId = heroId;
									reward.Level = heroPartCount;
								}
							}
							if (reward == null && data.TryGetValue("component", out field))
							{
								int componentAmount = (int)field;
								if (componentAmount > 0)
								{
									ComponentParts += componentAmount;
									reward = new HeroRecord();
									reward.Hero = RewardType.component;
									reward.Level = componentAmount;
								}
							}
							if (reward == null && data.TryGetValue("decorations", out field))
							{
								int ornamentAmount = (int)field;
								if (ornamentAmount > 0)
								{
									OrnamentParts += ornamentAmount;
									reward = new HeroRecord();
									reward.Hero = RewardType.ornament;
									reward.Level = ornamentAmount;
								}
							}
							if (reward == null && data.TryGetValue("weapon", out field))
							{
								int weaponAmount = (int)field;
								if (weaponAmount > 0)
								{
									WeaponParts += weaponAmount;
									reward = new HeroRecord();
									reward.Hero = RewardType.weapon;
									reward.Level = weaponAmount;
								}
							}
							if (reward == null && data.TryGetValue("ticket", out field))
							{
								int ticketAmount = (int)field;
								if (ticketAmount > 0)
								{
									Ticket += ticketAmount;
									reward = new HeroRecord();
									reward.Hero = RewardType.DailyChallengeTicket;
									reward.Level = ticketAmount;
								}
							}
							if (onComplete != null)
							{
								onComplete(reward);
							}
						}
					}
				}
			}, delegate
			{
				Toast.Create("请检查网络", null).CloseOnTouch = true;
			});
		}

		/// <summary>
		/// Rebuilds the creep records from the reply and hands the dictionary to CollectionManager
		/// on every successful load.
		/// </summary>
		public void RequestMonsterList()
		{
			string path = "monster/list";
			Dictionary<string, string> parameters = new Dictionary<string, string>();
			parameters.Add("session", LoginManager.Session);
			HttpClient.PostJson(path, parameters).AndThen(delegate(JsonData response)
			{
				if ((int)response["error"] != 0)
				{
					UnityEngine.Debug.LogError(response["error"]);
				}
				else
				{
					creeps.Clear();
					JsonData data = response["data"];
					int count = data.Count;
					for (int i = 0; i < count; i++)
					{
						JsonData entry = data[i];
						CreepRecord creep = new CreepRecord((int)entry["id"], (bool)entry["award"], (int)entry["kill"], (int)entry["die"]);
						creeps[creep.Id] = creep;
					}
					ModuleLocator.Get<CollectionManager>().SetCreeps(creeps);
				}
			}, delegate
			{
				Toast.Create("请检查网络", null).CloseOnTouch = true;
			});
		}

		/// <summary>
		/// onComplete is invoked without a null check. The monster key must already be in creeps,
		/// which RequestMonsterList fills.
		/// </summary>
		public void AwardMonster(CollectionItem<int> monsterEntry, Action<int, int> onComplete)
		{
			string path = "monster/award";
			Dictionary<string, string> parameters = new Dictionary<string, string>();
			Debug.Log(monsterEntry.Key);
			parameters.Add("session", LoginManager.Session);
			parameters.Add("id", monsterEntry.Key.ToString());
			HttpClient.PostJson(path, parameters).AndThen(delegate(JsonData response)
			{
				if ((int)response["error"] != 0)
				{
					UnityEngine.Debug.LogError(response["error"]);
				}
				else
				{
					JsonData data = response["data"];
					int goldAmount = (int)data["gold"];
					// diamondAmount starts at zero and is not read from the reply, so only the
					// gold value decides whether the entry is marked discovered.
					int diamondAmount = 0;
					if (goldAmount != 0)
					{
						AddGold(goldAmount);
					}
					if (diamondAmount != 0)
					{
						AddDiamond(diamondAmount);
					}
					if (goldAmount != 0 || diamondAmount != 0)
					{
						creeps[monsterEntry.Key].IsDiscovered = true;
					}
					onComplete(goldAmount, diamondAmount);
				}
			}, delegate
			{
				Toast.Create("请检查网络", null).CloseOnTouch = true;
			});
		}

		/// <summary>
		/// Sends one (Id, PlayerKills, CreepKills) triple per record as a JSON array. The callback
		/// gets true or false on a server reply but is not called on a transport failure.
		/// </summary>
		public void UpdateMonsters(Dictionary<int, CreepRecord> monsters, Action<bool> onComplete)
		{
			List<TripleValue> triples = new List<TripleValue>();
			foreach (KeyValuePair<int, CreepRecord> monster in monsters)
			{
				triples.Add(new TripleValue(monster.Value.Id, monster.Value.PlayerKills, monster.Value.CreepKills));
			}
			string monstersJson = JsonMapper.ToJson(triples);
			string path = "monster/update";
			Dictionary<string, string> parameters = new Dictionary<string, string>();
			parameters.Add("session", LoginManager.Session);
			parameters.Add("data", monstersJson);
			HttpClient.PostJson(path, parameters).AndThen(delegate(JsonData response)
			{
				if ((int)response["error"] != 0)
				{
					UnityEngine.Debug.LogError(response["error"]);
					onComplete(false);
				}
				else
				{
					onComplete(true);
					Debug.Log("图鉴上传完成");
				}
			}, delegate
			{
				Toast.Create("请检查网络", null).CloseOnTouch = true;
			});
		}

		/// <summary>
		/// Linear search over Heroes. Returns null when no hero has that id.
		/// </summary>
		public HeroData2 FindHeroById(int id)
		{
			for (int i = 0; i < Heroes.Count; i++)
			{
				HeroData2 hero = Heroes[i];
				if (hero.HeroId == id)
				{
					return hero;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns a new list of heroes with Level above 0, sorted by ascending HeroId.
		/// </summary>
		public List<HeroData2> GetLeveledHeroes()
		{
			List<HeroData2> leveledHeroes = new List<HeroData2>();
			for (int i = 0; i < Heroes.Count; i++)
			{
				HeroData2 hero = Heroes[i];
				if (hero.Level > 0)
				{
					leveledHeroes.Add(hero);
				}
			}
			leveledHeroes.Sort(((HeroData2 left, HeroData2 right) => left.HeroId - right.HeroId));
			return leveledHeroes;
		}

		/// <summary>
		/// Costs are passed as negative amounts. The Gold setter still broadcasts the new total.
		/// </summary>
		public void AddGold(int amount)
		{
			Gold += amount;
		}

		public void AddDiamond(int amount)
		{
			Diamond += amount;
		}

		public void AddNormalBoxCoin(int count)
		{
			NormalBoxCoin += count;
		}

		public void AddGoldBoxCoin(int count)
		{
			GoldBoxCoin += count;
		}

		public void AddDoubleNormalBoxCoin(int count)
		{
			DoubleNormalBoxCoin += count;
		}

		public void AddMedal(int count)
		{
			Medal += count;
		}

		public void AddTicket(int count)
		{
			Ticket += count;
		}

		/// <summary>
		/// An existing entry takes any count, negative included. A new id is added only for a
		/// positive count. For example, with no entry for hero 3, AddHeroPart(3, -2) does nothing,
		/// while AddHeroPart(3, 4) creates 3→4.
		/// </summary>
		public void AddHeroPart(int id, int count)
		{
			if (HeroPartsCounts.ContainsKey(id))
			{
				HeroPartsCounts[id] += count;
			}
			else if (count > 0)
			{
				HeroPartsCounts.Add(id, count);
			}
		}

		public void AddWeaponParts(int count)
		{
			WeaponParts += count;
		}

		public void AddComponentParts(int count)
		{
			ComponentParts += count;
		}

		public void AddOrnamentParts(int count)
		{
			OrnamentParts += count;
		}

		/// <summary>
		/// Adding an id already present leaves the set unchanged.
		/// </summary>
		public void AddWeaponCard(int id)
		{
			if (!WeaponCardIds.Contains(id))
			{
				WeaponCardIds.Add(id);
			}
		}

		public void AddComponentCard(int id)
		{
			if (!ComponentCardIds.Contains(id))
			{
				ComponentCardIds.Add(id);
			}
		}

		public void AddOrnamentCard(int id)
		{
			if (!OrnamentCardIds.Contains(id))
			{
				OrnamentCardIds.Add(id);
			}
		}

		/// <summary>
		/// Lets keys already sent by ReportError be reported again.
		/// </summary>
		public void ClearReportedErrors()
		{
			reportedErrors.Clear();
		}

		/// <summary>
		/// Each error key is reported once until ClearReportedErrors is called. The payload is
		/// "key,details,loadout". The loadout is empty when there is no hero entity or its
		/// IsActive flag is set, for example "speed,12,".
		/// </summary>
		public void ReportError(string errorKey, string details)
		{
			if (!reportedErrors.Contains(errorKey))
			{
				// The key is recorded before the request is sent, so a send that fails is not
				// retried for that key.
				reportedErrors.Add(errorKey);
				Debug.LogError(("ZuoBi le:" + errorKey));
				string path = "report";
				Dictionary<string, string> parameters = new Dictionary<string, string>();
				parameters.Add("session", LoginManager.Session);
				string loadoutJson = "";
				if (GameController.Instance.HeroEntity != null && !GameController.Instance.HeroEntity.IsActive)
				{
					loadoutJson = JsonMapper.ToJson(HeroLoadout.FromHeroData(GameController.Instance.HeroEntity));
				}
				parameters.Add("data", errorKey + "," + details + "," + loadoutJson);
				HttpClient.PostJson(path, parameters).AndThen(delegate(JsonData response)
				{
					if ((int)response["error"] != 0)
					{
						UnityEngine.Debug.LogError(response["error"]);
					}
				}, delegate
				{
					Toast.Create("请检查网络", null).CloseOnTouch = true;
				});
			}
		}

		/// <summary>
		/// Rewards are applied by ParseRewards before the coin costs are subtracted. Both coin keys
		/// are checked, so one reply can charge both kinds of coin.
		/// </summary>
		public void OpenBox(int boxType, Action<List<HeroRecord>> onComplete)
		{
			string path = "box/open";
			Dictionary<string, string> parameters = new Dictionary<string, string>();
			parameters.Add("session", LoginManager.Session);
			parameters.Add("box_type", boxType.ToString());
			HttpClient.PostJson(path, parameters).AndThen(delegate(JsonData response)
			{
				if ((int)response["error"] != 0)
				{
					UnityEngine.Debug.LogError(response["error"]);
				}
				else
				{
					JsonData data = response["data"];
					List<HeroRecord> rewards = ParseRewards(data);
					JsonData field;
					int cost = 0;
					if (data.TryGetValue("normal_box_coin", out field))
					{
						cost = (int)field;
						if (cost > 0)
						{
							NormalBoxCoin -= cost;
						}
					}
					if (data.TryGetValue("gold_box_coin", out field))
					{
						cost = (int)field;
						if (cost > 0)
						{
							GoldBoxCoin -= cost;
						}
					}
					if (onComplete != null)
					{
						onComplete(rewards);
					}
				}
			}, delegate
			{
				Toast.Create("请检查网络", null).CloseOnTouch = true;
			});
		}

		/// <summary>
		/// Builds the reward list and applies each reward to the local state as it goes, so callers
		/// must not apply the returned entries again.
		/// </summary>
		public List<HeroRecord> ParseRewards(JsonData data)
		{
			List<HeroRecord> rewards = new List<HeroRecord>();
			JsonData field;
			if (data.TryGetValue("base", out field))
			{
				JsonData baseData = field;
				if (baseData.TryGetValue("gold", out field))
				{
					int goldAmount = (int)field;
					if (goldAmount > 0)
					{
						// Gold entries carry HeroId 1. The diamond and ticket entries under
						// "extend" carry HeroId 0.
						rewards.Add(new HeroRecord
						{
							Hero = RewardType.gold,
							HeroId = 1,
							Level = goldAmount
						});
						AddGold(goldAmount);
					}
				}
				if (baseData.TryGetValue("weapon", out field))
				{
					int weaponPartCount = (int)field;
					if (weaponPartCount > 0)
					{
						rewards.Add(new HeroRecord
						{
							Hero = RewardType.weapon,
							Level = weaponPartCount
						});
						AddWeaponParts(weaponPartCount);
					}
				}
				// Every hero entry with both id and cnt is listed, whatever the count. AddHeroPart
				// still skips non-positive counts for heroes without an entry.
				if (baseData.TryGetValue("hero", out field) && field.Count > 0)
				{
					for (int i = 0; i < field.Count; i++)
					{
						JsonData entry = field[i];
						JsonData entryField;
						if (entry.TryGetValue("id", out entryField))
						{
							int heroId = (int)entryField;
							if (entry.TryGetValue("cnt", out entryField))
							{
								int heroPartCount = (int)entryField;
								rewards.Add(new HeroRecord
								{
									Hero = RewardType.hero,
									HeroId = heroId,
									Level = heroPartCount
								});
								AddHeroPart(heroId, heroPartCount);
							}
						}
					}
				}
				if (baseData.TryGetValue("component", out field))
				{
					int componentPartCount = (int)field;
					if (componentPartCount > 0)
					{
						rewards.Add(new HeroRecord
						{
							Hero = RewardType.component,
							Level = componentPartCount
						});
						AddComponentParts(componentPartCount);
					}
				}
				if (baseData.TryGetValue("decorations", out field))
				{
					int ornamentPartCount = (int)field;
					if (ornamentPartCount > 0)
					{
						rewards.Add(new HeroRecord
						{
							Hero = RewardType.ornament,
							Level = ornamentPartCount
						});
						AddOrnamentParts(ornamentPartCount);
					}
				}
			}
			if (data.TryGetValue("extend", out field))
			{
				JsonData extendData = field;
				if (extendData.TryGetValue("diamond", out field))
				{
					int diamondCount = (int)field;
					if (diamondCount > 0)
					{
						rewards.Add(new HeroRecord
						{
							Hero = RewardType.diamond,
							HeroId = 0,
							Level = diamondCount
						});
						AddDiamond(diamondCount);
					}
				}
				if (extendData.TryGetValue("ticket", out field))
				{
					int ticketCount = (int)field;
					if (ticketCount > 0)
					{
						rewards.Add(new HeroRecord
						{
							Hero = RewardType.DailyChallengeTicket,
							HeroId = 0,
							Level = ticketCount
						});
						AddTicket(ticketCount);
					}
				}
				// Card ids already owned are skipped without a reward entry. For example, extend
				// weapon [5,9] with 5 owned yields a single weaponScroll entry, for 9.
				if (extendData.TryGetValue("weapon", out field) && field.Count > 0)
				{
					for (int j = 0; j < field.Count; j++)
					{
						int weaponCardId = (int)field[j];
						if (!WeaponCardIds.Contains(weaponCardId))
						{
							WeaponCardIds.Add(weaponCardId);
							rewards.Add(new HeroRecord
							{
								Hero = RewardType.weaponScroll,
								HeroId = weaponCardId
							});
						}
					}
				}
				if (extendData.TryGetValue("component", out field) && field.Count > 0)
				{
					for (int k = 0; k < field.Count; k++)
					{
						int componentCardId = (int)field[k];
						if (!ComponentCardIds.Contains(componentCardId))
						{
							ComponentCardIds.Add(componentCardId);
							rewards.Add(new HeroRecord
							{
								Hero = RewardType.componentScroll,
								HeroId = componentCardId
							});
						}
					}
				}
				if (extendData.TryGetValue("decorations", out field) && field.Count > 0)
				{
					for (int l = 0; l < field.Count; l++)
					{
						int ornamentCardId = (int)field[l];
						if (!OrnamentCardIds.Contains(ornamentCardId))
						{
							OrnamentCardIds.Add(ornamentCardId);
							rewards.Add(new HeroRecord
							{
								Hero = RewardType.ornamentScroll,
								HeroId = ornamentCardId
							});
						}
					}
				}
			}
			return rewards;
		}
	}
}
