/*
 * A shop entry bought with diamonds or gold through the base purchase or, when both prices are
 * zero and claims remain, earned by watching a rewarded video. In the video case the base purchase
 * runs only after the video reports Finished.
 */
using UnityEngine;
using UnityEngine.Advertisements;


namespace Rebellion
{
	public class ShopItemDailyBox : ShopItem
	{
		/// <summary>
		/// Set while a video request is open and blocks repeat clicks; HandleShowResult clears it,
		/// and so does the not-ready path.
		/// </summary>
		private bool isClickingAds;

		public override void OnClickBuy()
		{
			Debug.Log("Click");
			if (shopConfig.Diamonds == 0 && shopConfig.Gold == 0)
			{ //try to click ads
				// A RemainingClaims of zero makes the click do nothing; any other value, negative
				// included, shows the video.
				if (shopConfig.RemainingClaims != 0)
				{
					if (isClickingAds)
					{
						return;
					}
					ClickAds();
					return;

				}
			}
			else
			{ //money
				base.OnClickBuy();
			}
		}

		protected override void InitComponents()
		{
			if (!isProcessing)
			{
				base.InitComponents();

				isProcessing = true;
			}
		}

		protected override void RefreshState()
		{
			// Only a diamond price is written to the text here, before base.RefreshState runs.
			if (shopConfig.Diamonds > 0)
			{  //show diamond
				priceText.text = shopConfig.Diamonds.ToString();
			}
			base.RefreshState();
		}

		private void FreeBox()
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
				Popup.Create(LocalizationManager.Translate("tips_ad_notready"), null).AddAction(LocalizationManager.Translate("button_ok"));
				isClickingAds = false;
				return false;
			}
		}

		void HandleShowResult(ShowResult result)
		{
			switch (result)
			{
				case ShowResult.Finished:
					Debug.Log("The ad was successfully shown.");
					FreeBox();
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
