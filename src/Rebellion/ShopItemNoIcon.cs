/*
 * A shop entry without an item icon that shows its price as diamonds, then gold, then a money
 * amount with a 元 suffix, checked in that order.
 */
using UnityEngine;
using Rebellion.AssetBundles;


namespace Rebellion
{
	public class ShopItemNoIcon : ShopItem {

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
			if (shopConfig.Diamonds > 0)
			{  //show diamond
				priceText.text = shopConfig.Diamonds.ToString();
				progressImage.sprite = AssetBundleManager.LoadAsset<Sprite>("coin_icon", "zuanshi");
			}
			else if (shopConfig.Gold > 0)
			{
				priceText.text = shopConfig.Gold.ToString();
				progressImage.sprite = AssetBundleManager.LoadAsset<Sprite>("coin_icon", "jinbi");
			}
			else if (shopConfig.Price > 0)
			{
				// The money price sets no currency sprite, so progressImage keeps whatever sprite
				// it had before.
				priceText.text = shopConfig.Price.ToString() + "元";
			}
			else
			{
				Debug.LogError("unknow price");
			}
			base.RefreshState();
		}
	}
}
