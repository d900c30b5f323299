/*
 * Shows the daily reward. DailyRewardUI scales its Soul child in from zero and displays an amount.
 * DailyRewardProp is a basement object that switches to animation "2" with a sound when the
 * player's DailyAwardClaimed flag is set. When claimed, it records the claim time and returns to
 * animation "1".
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
public sealed class DailyRewardUI : WindowBase
{
	void Start()
	{
		var soulTF = transform.Find("Soul");
		soulTF.localScale = Vector3.zero;
		soulTF.DOScale(1f, 0.3f).SetEase(Ease.OutExpo);
	}

	public void SetReward(int rewardAmount)
	{
		_amountText.text = rewardAmount.ToString();
	}

	[SerializeField] private Text _amountText;
}

public sealed class DailyRewardProp : BasementProp
{
	private bool CheckAfterShow = false;

	private AnimationController animationController;

	public bool IsRewardReady
	{
		get
		{
			return CheckAfterShow;
		}
	}

	// Use this for initialization
	void Start()
	{
		animationController = GetComponent<AnimationController>();
		animationController.PlayAnimation("1", true, 1f);
		Check();
	}

	private void Check()
	{
		if (ModuleLocator.Get<PlayerData>().DailyAwardClaimed)
		{
			ShowReward();
		}
	}

	private void ShowReward()
	{
		Debug.Log("show reward");
		Singleton<SoundManager>.Instance.PlaySound(9005, false);
		CheckAfterShow = true;
		animationController.PlayAnimation("2", true, 1f);
	}

	public void ClaimReward()
	{
		// Ignored unless ShowReward has run since the last claim.
		if (!CheckAfterShow) return;
		CheckAfterShow = false;
		// Whole seconds since the Unix epoch in UTC, cast to int and saved under
		// GameConfig.EncodedValue2.
		var timestamp = DateTime.UtcNow - new DateTime(1970, 1, 1);
		ModuleLocator.Get<LocalDatabase>().SetIntSetting(GameConfig.EncodedValue2, (int)timestamp.TotalSeconds, true);
		animationController.PlayAnimation("1", true, 1f);
	}
}
}
