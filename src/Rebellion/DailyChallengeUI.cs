/*
 * Runs the daily challenge window. On Start it finds its child widgets by path, fills the buff
 * slots from the day's challenge IDs, and sets everything from the server time held in _openDay.
 * The leaderboard is browsed by a day offset from _openDay, where 0 is today and negative values
 * are earlier days. Each change fetches that day through ChallengeClient, and UpdateData fills the
 * player's row and the scrolling list when the fetch returns. When today is shown, the score,
 * count-award state and ticket count are refreshed, and a pending rank award may be claimed at
 * once. The countdown is resynced from the server every 60 seconds, and ClickStart uses a free run
 * or a ticket before handing over to the game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
public sealed class DailyChallengeUI : WindowBase
{
	private GameObject _leftButton;
	private GameObject _rightButton;
	private Text _timeText;
	private LoopScrollRect _loopScrollView;
	private DailyChallengeItem _myItem;
	private GameObject _awardObj;
	private Text _awardTimeText;
	private Text _remainTimeText;
	private Text _startCount;
	private GameObject _awardButton;
	private Text _awardRemainText;
	private Transform _rewardParent;
	private Transform _buffList;
	private GameObject _startButton;
	private GameObject _tipButton;
	private Text _ticket;
	private DateTime _openDay;
	/// <summary>
	/// Days relative to _openDay being shown: 0 is today and -1 is yesterday. It never goes above
	/// 0, and ClickLeft stops at _minDayOffset.
	/// </summary>
	private int _lookingDayOffset;
	/// <summary>
	/// Time.time of the last server sync request; Update requests another once 60 seconds have
	/// passed.
	/// </summary>
	private float _updateRemainTime;
	/// <summary>
	/// Day currently shown, set only after its data has arrived; it is static, so it can be read
	/// without a window instance.
	/// </summary>
	public static DateTime lookingDay;
	/// <summary>
	/// Set while a leaderboard fetch is outstanding; ClickLeft and ClickRight ignore clicks until
	/// it is cleared.
	/// </summary>
	private bool _isLoading;

	/// <summary>
	/// Count thresholds for the count awards, checked in ascending order by UpdateMyAward.
	/// </summary>
	private int[] _needCountNumberArray = { 3, 7, 15 };
	/// <summary>
	/// Earliest offset allowed. It starts so low that it sets no limit until UpdateData meets a day
	/// with no entry. Because it is static, a limit found once stays in force for later windows.
	/// </summary>
	private static int _minDayOffset = -99999;

	private void Start()
	{
		var heroListPanel = transform.Find("HeroListPanel");
		_leftButton = heroListPanel.Find("ArrowLeftLittle").gameObject;
		_rightButton = heroListPanel.Find("ArrowRightLittle").gameObject;
		_timeText = heroListPanel.Find("LookTime").GetComponent<Text>();
		_loopScrollView = heroListPanel.Find("VerticalScroll").GetComponent<LoopScrollRect>();
		_myItem = heroListPanel.Find("MyItem").GetComponent<DailyChallengeItem>();
		_awardObj = _myItem.transform.Find("GetRankReward").gameObject;

		var rightPanel = transform.Find("RightPanel");
		_awardTimeText = rightPanel.Find("Time").GetComponent<Text>();
		_remainTimeText = rightPanel.Find("TimeRemain").GetComponent<Text>();
		_startCount = rightPanel.Find("startCount/bord/Text").GetComponent<Text>();
		_awardButton = rightPanel.Find("Reward/Button").gameObject;
		_awardRemainText = rightPanel.Find("Reward/RemainCountTip").GetComponent<Text>();
		_rewardParent = rightPanel.Find("Reward/rewards");
		_buffList = rightPanel.Find("affects");
		_startButton = rightPanel.Find("StartButton/tip").gameObject;
		_tipButton = rightPanel.Find("StartButton/tip2").gameObject;
		// The cost tip is the translated text with ServerSettings.PageSize appended; UpdateMyAward
		// hides this object again.
		_tipButton.GetComponent<Text>().text = LocalizationManager.Translate("daily_challenge_cost_tip1") + ServerSettings.PageSize;
		_ticket = rightPanel.Find("StartButton/ticket").GetComponent<Text>();

		// Buff slots are the children of _buffList in order, and each takes the next challenge ID.
		// With 3 IDs and 4 slots the fourth slot is blanked; with more IDs than slots the extra
		// IDs are not shown.
		List<int> buffIDs = GameController.Instance.DailyChallenge.GetChallengeIds();
		var showIndex = 0;
		foreach (Transform buff in _buffList)
		{
			Image image = buff.GetComponent<Image>();
			Text name = buff.Find("name").GetComponent<Text>();
			Text des = buff.Find("des").GetComponent<Text>();
			des.text = "";
			if (showIndex < buffIDs.Count)
			{
				image.enabled = true;
				var buffID = buffIDs[showIndex++];
				var buffData = ConfigManager.Instance.GetDailyChallengeElement(buffID);
				// Without a texture, the slot keeps whatever sprite it already had.
				if (!string.IsNullOrEmpty(buffData.Texture))
				{
					image.sprite = AssetBundles.AssetBundleManager.LoadAsset<Sprite>(buffData.Texture);
				}
				// Native size is then quadrupled and rounded, so a 32×20 sprite gives a 128×80
				// slot.
				image.SetNativeSize();
				RectTransform rectTransform = buff.GetComponent<RectTransform>();
				Vector2 sizeDelta = rectTransform.sizeDelta;
				sizeDelta.x = Mathf.RoundToInt(sizeDelta.x * 4f);
				sizeDelta.y = Mathf.RoundToInt(sizeDelta.y * 4f);
				rectTransform.sizeDelta = sizeDelta;
				name.text = buffData.Name;
				des.text = buffData.Des;
			}
			else
			{
				image.enabled = false;
				name.text = "";
				des.text = "";
			}
		}

		// _openDay must be set before the calls below, because the countdown and every day offset
		// are measured from it.
		_openDay = ServerSettings.ServerTime;
		_awardTimeText.text = ChallengeClient.FormatDate(_openDay);
		UpdateRemainTime();
		UpdateContent();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
	}

	private void UpdateRemainTime()
	{
		// Stamped before the sync request, so Update does not start another sync while this one is
		// pending.
		_updateRemainTime = Time.time;
		ModuleLocator.Get<LoginManager>().SyncServerTime(CalcRemainTime);
	}

	private void Update()
	{
		if (Time.time - _updateRemainTime >= 60)
		{
			UpdateRemainTime();
		}
	}

	private void UpdateContent()
	{
		// The window always reopens on today.
		_lookingDayOffset = 0;
		UpdateContentOnCurrentDay();
	}

	private void UpdateMyAward()
	{
		ChallengeClient manager = ModuleLocator.Get<ChallengeClient>();
		UnitProfile entry = manager.GetMyEntry();
		var score = entry.Power;
		_startCount.text = score.ToString();
		var count = entry.Rank;
		_awardButton.SetActive(false);
		_awardRemainText.text = "";
		// Power is shown as the score, and Rank is the count already reached. The first threshold
		// above the count decides the outcome. With Rank 3 and Power 5, threshold 3 is skipped and
		// 7 is chosen; since 5 < 7, the tip says 2 more are needed. With Power 8 the claim button
		// appears instead. At Rank 15 or more, both stay hidden.
		for (int i = 0; i < _needCountNumberArray.Length; i++)
		{
			var needCount = _needCountNumberArray[i];
			if (count < needCount)
			{
				if (score >= needCount)
				{
					_awardButton.SetActive(true);
				}
				else
				{
					_awardRemainText.text = string.Format(LocalizationManager.Translate("daily_challenge_count_award_tip"), needCount - score);
				}
				break;
			}
		}

		bool zero = (score == 0);
		// The start object shows only while the score is 0, which is the same condition as the
		// free run in ClickStart.
		_startButton.SetActive(zero);
		_tipButton.SetActive(false);
		_ticket.text = ModuleLocator.Get<PlayerData>().Ticket.ToString();

		UpdateNotification();
	}

	public void ClickReward()
	{
		// Claims the task award for _openDay; GetRewardCB refreshes the award panel before showing
		// the items.
		var day = _openDay;
		ModuleLocator.Get<ChallengeClient>().ClaimTaskAward(GetRewardCB, day);
	}

	private void ShowReward(List<HeroRecord> rewardItems)
	{
		// Nothing opens for a null or empty list.
		if (rewardItems == null || rewardItems.Count == 0)
		{
			return;
		}

		Singleton<WindowManager>.Instance.OpenWindow(WindowId.OpenBox, BasementController.Instance.WindowContainer, 0.8f).GetComponent<OpenBoxUI>().SetItems(rewardItems, -1);
	}

	private void UpdateNotification()
	{
		// A pending award is claimed without a click each time today's award state is refreshed.
		if (ModuleLocator.Get<ChallengeClient>().HasPendingAward())
		{
			ClickGetRankReward();
		}
	}

	public void ClickGetRankReward()
	{
		ModuleLocator.Get<ChallengeClient>().ClaimTopAward(UpdateAwardReward, (string)null);
	}

	private void UpdateContentOnCurrentDay()
	{
		_isLoading = true;
		// The arrows reflect the new offset before the fetch returns. Right is hidden on today
		// because later days cannot be browsed.
		_leftButton.SetActive(_lookingDayOffset > _minDayOffset);
		_rightButton.SetActive(_lookingDayOffset < 0);
		var day = _openDay.AddDays(_lookingDayOffset);
		_timeText.text = ChallengeClient.FormatDate(day);
		ModuleLocator.Get<ChallengeClient>().FetchLeaderboard(UpdateData, day);
	}

	private void UpdateData()
	{
		Debug.Log("UpdateContent()");
		// The callback can arrive after the window is hidden, and then nothing is updated.
		if (!gameObject.activeInHierarchy)
		{
			return;
		}
		ChallengeClient manager = ModuleLocator.Get<ChallengeClient>();
		var day = _openDay.AddDays(_lookingDayOffset);
		var data = manager.GetMyEntry(day);
		// A day with no entry becomes the limit: _minDayOffset records it, the left arrow hides,
		// and the offset moves one day back toward today without a new fetch.
		if (data == null)
		{
			_minDayOffset = _lookingDayOffset;
			_leftButton.SetActive(false);
			_lookingDayOffset++;
			_myItem.SetContent(data);
			return;
		}

		_myItem.SetContent(data);
		// Award and ticket state concern today only, so they are refreshed only when today's data
		// is shown.
		if (_lookingDayOffset == 0)
		{
			UpdateMyAward();
		}
		lookingDay = day;
		var count = manager.GetEntryCount(day);
		// The list always has at least 10 cells: 4 entries still give 10 cells, while 25 entries
		// give 25.
		_loopScrollView.totalCount = count < 10 ? 10 : count;
		_loopScrollView.RefillCells(0);
		_isLoading = false;
	}

	public void ClickStart()
	{
		bool enough = false;
		PlayerData account = ModuleLocator.Get<PlayerData>();
		ChallengeClient manager = ModuleLocator.Get<ChallengeClient>();
		UnitProfile entry = manager.GetMyEntry();
		// A run is free when the player's entry exists with Power 0; otherwise it needs at least
		// one ticket.
		if (entry != null && entry.Power == 0)
		{
			enough = true;
		}
		if (!enough)
		{
			if (account.Ticket > 0)
			{
				enough = true;
			}
			else
			{
				// With no tickets a popup opens. Its shop request opens the shop, and closing the
				// shop updates the ticket text through UpdateAfterShop.
				GameObject gObj = Singleton<WindowManager>.Instance.OpenWindow(WindowId.DailyChallengePopupPanel, BasementController.Instance.WindowContainer, 0.8f);
				gObj.GetComponent<DailyChallengePopUI>().ShopRequested += () =>
				{
					GameObject shopObj = Singleton<WindowManager>.Instance.OpenWindow(WindowId.Shop, BasementController.Instance.WindowContainer, 0.8f);
					shopObj.GetComponent<ShopUI>().WindowClosedEvent += UpdateAfterShop;
				};
			}
		}
		if (enough)
		{
			// StartGame is passed as the callback, so the scene changes only once the manager
			// calls it.
			manager.StartGame(StartGame);
		}
	}

	public void ClickLeft()
	{
		Debug.Log("ClickLeft");
		if (_isLoading)
		{
			return;
		}
		// Moves one day back, but never past _minDayOffset.
		if (_lookingDayOffset > _minDayOffset)
		{
			_lookingDayOffset--;
			UpdateContentOnCurrentDay();
		}
	}

	public void ClickRight()
	{
		Debug.Log("ClickRight");
		if (_isLoading)
		{
			return;
		}
		// Moves one day forward, but never past today.
		if (_lookingDayOffset < 0)
		{
			_lookingDayOffset++;
			UpdateContentOnCurrentDay();
		}
	}

	public void ClickLittleLeft()
	{
		ClickLeft();
	}

	public void ClickLittleRight()
	{
		ClickRight();
	}

	private void CalcRemainTime()
	{
		// Each sync also moves _openDay to the current server time, which shifts the base for
		// later day offsets.
		_openDay = ServerSettings.ServerTime;
		var tomorrow = global::Utils.GeometryUtils.AddOneDayDateOnly(_openDay);
		// Only the Hours and Minutes of the span are shown, so 5 h 42 min 30 s reads as 5 and 42.
		var result = tomorrow.Subtract(_openDay);
		if (gameObject.activeInHierarchy)
		{
			_remainTimeText.text = string.Format(LocalizationManager.Translate("daily_challenge_remain_time_tip"), result.Hours, result.Minutes);
		}
	}

	private void GetRewardCB(List<HeroRecord> rewardItems)
	{
		UpdateMyAward();
		ShowReward(rewardItems);
	}
	private void UpdateAwardReward(int diamondCount)
	{
		// Zero or fewer diamonds leaves the window unchanged. Otherwise the amount is wrapped as
		// one diamond HeroRecord, with the amount in Level, so ShowReward can display it. The
		// basement notification for this prop is then cleared.
		if (diamondCount > 0)
		{
			_awardObj.SetActive(false);
			var rewardItems = new List<HeroRecord>();
			var data = new HeroRecord();
			data.Hero = RewardType.diamond;
			data.Level = diamondCount;
			rewardItems.Add(data);
			ShowReward(rewardItems);
			BasementController.Instance.UpdatePropNotification(PropType.DailyChallenge, false, true);
		}
	}

	private void UpdateAfterShop(WindowId windowId)
	{
		_ticket.text = ModuleLocator.Get<PlayerData>().Ticket.ToString();
	}

	private void StartGame()
	{
		// The basement is torn down first, then the mode and challenges are set before the level
		// loads, and this window closes last.
		GameController.Instance.DestoryBasement();
		GameController.Instance.GameMode = GameMode.Daily;
		GameController.Instance.DailyChallenge.ActivateChallenges();
		GameController.Instance.LoadDailyChallenge(1, 1, Direction2.Bottom, -1, true);
		CloseWindow();
	}
}
}
