/*
 * A shop entry that grants free gold through the base purchase once the player finishes a rewarded
 * video, as long as claims remain. It also shows the remaining claim count and the gold amount,
 * which is read from the item's Level.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;


namespace Rebellion
{
	public class ShopItemFreeGold : ShopItem
	{

		private Text remainDes;
		private Text goldText;

		/// <summary>
		/// Guards against a second video request while one is pending; every ad result and the
		/// not-ready path clear it.
		/// </summary>
		private bool isClickingAds;

		public override void OnClickBuy()
		{
			// A zero claim count ignores the click; unlike the daily box, there is no currency
			// path here.
			if (shopConfig.RemainingClaims != 0)
			{
				Debug.Log("Click");

				if (isClickingAds)
				{
					return;
				}
				ClickAds();
			}
		}

		protected override void InitComponents()
		{
			if (!isProcessing)
			{
				base.InitComponents();

				remainDes = transform.Find("remainDes").GetComponent<Text>();
				goldText = transform.Find("Gold/Text").GetComponent<Text>();

				isProcessing = true;
			}
		}

		protected override void RefreshState()
		{

			// The base refresh runs first, then the two texts are filled in, each only once
			// InitComponents has set it.
			base.RefreshState();
			if (remainDes != null)
			{
				remainDes.text = string.Format("今日剩余领取次数:{0}", shopConfig.RemainingClaims);
			}
			if (goldText != null)
			{
				goldText.text = shopConfig.Item.Level.ToString();
			}
		}

		private void ClaimFreeGold()
		{
			base.OnClickBuy();
		}

		private bool ClickAds()
		{
			isClickingAds = true;
			if (Advertisement.IsReady("rewardedVideo"))
			{
				var options = new ShowOptions { resultCallback = HandleShowResult };
				Advertisement.Show("rewardedVideo", options);
				return true;
			}
			else
			{
				Debug.LogError("ad video not ready");
				isClickingAds = false;
				Popup.Create(LocalizationManager.Translate("tips_ad_notready"), null).AddAction(LocalizationManager.Translate("button_ok"));
				return false;
			}
		}

		void HandleShowResult(ShowResult result)
		{
			switch (result)
			{
				case ShowResult.Finished:
					Debug.Log("The ad was successfully shown.");
					ClaimFreeGold();
					break;
				case ShowResult.Skipped:
					Debug.Log("The ad was skipped before reaching the end.");
					break;
				case ShowResult.Failed:
					Debug.LogError("The ad failed to be shown.");
					Popup.Create(LocalizationManager.Translate("tips_ad_fail"), null).AddAction(LocalizationManager.Translate("button_ok"));
					break;
			}
			isClickingAds = false;
		}
	}
}
