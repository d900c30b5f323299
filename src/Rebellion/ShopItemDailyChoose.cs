/*
 * A shop entry that shows a reward icon picked by the item's reward type and scaled to a fixed
 * height, plus a diamond or gold price with its currency sprite. RefreshState uses the icon and
 * spine child that InitComponents looks up, so InitComponents must run first. The three scroll
 * reward types share one sprite and also show the spine child.
 */
using UnityEngine;
using UnityEngine.UI;
using Rebellion.AssetBundles;


namespace Rebellion
{
	public class ShopItemDailyChoose : ShopItem
	{

		private Image icon;
		private GameObject spine;

		protected override void InitComponents()
		{
			if (!isProcessing)
			{
				base.InitComponents();

				icon = transform.Find("icon").GetComponent<Image>();
				spine = icon.transform.Find("spine").gameObject;
				isProcessing = true;
			}
		}

		protected override void RefreshState()
		{
			// The spine child is hidden first, so only the scroll cases turn it back on.
			spine.gameObject.SetActive(false);
			switch (shopConfig.Item.Hero)
			{
				case RewardType.weapon:
					icon.sprite = AssetBundleManager.LoadAsset<Sprite>("coin_icon", "weapon");
					break;
				case RewardType.component:
					icon.sprite = AssetBundleManager.LoadAsset<Sprite>("coin_icon", "lingjian");
					break;
				case RewardType.ornament:
					icon.sprite = AssetBundleManager.LoadAsset<Sprite>("coin_icon", "ornament");
					break;
				case RewardType.hero:
					icon.sprite = AssetBundleManager.LoadAsset<Sprite>("coin_icon", "shophero_" + shopConfig.Item.HeroId);
					break;
				case RewardType.weaponScroll:
					ConfigManager.Instance.GetWeaponData(shopConfig.Item.HeroId);
					icon.sprite = AssetBundleManager.LoadAsset<Sprite>("coin_icon", "scroll2");
					
					spine.gameObject.SetActive(true);
					break;
				case RewardType.componentScroll:
					ConfigManager.Instance.GetRandomItemAbilityById(shopConfig.Item.HeroId);
					icon.sprite = AssetBundleManager.LoadAsset<Sprite>("coin_icon", "scroll2");
					
					spine.gameObject.SetActive(true);
					break;
				case RewardType.ornamentScroll:
					ConfigManager.Instance.GetOrnamentData(shopConfig.Item.HeroId);
					icon.sprite = AssetBundleManager.LoadAsset<Sprite>("coin_icon", "scroll2");
					
					spine.gameObject.SetActive(true);
					break;
			}

			// A null sprite is logged with the reward type and id. This can happen with a reward
			// type not listed above on an icon that never had a sprite. AdjustIconSize then leaves
			// the size alone.
			if (icon.sprite == null)
			{
				Debug.LogError(shopConfig.Item.Hero + "," + shopConfig.Item.HeroId);
			}
			AdjustIconSize(icon);

			// Diamonds win over gold when both are set; with neither, only an error is logged and
			// the price text is not touched.
			if (shopConfig.Diamonds > 0)
			{
				//show diamond
				priceText.text = shopConfig.Diamonds.ToString();
				progressImage.sprite = AssetBundleManager.LoadAsset<Sprite>("coin_icon", "zuanshi");
			}
			else if (shopConfig.Gold > 0)
			{
				priceText.text = shopConfig.Gold.ToString();
				progressImage.sprite = AssetBundleManager.LoadAsset<Sprite>("coin_icon", "jinbi");
			}
			else
			{
				Debug.LogError("unknow price");
			}
			base.RefreshState();
		}

		private void AdjustIconSize(Image icon)
		{
			if (icon == null || icon.sprite == null)
			{
				return;
			}
			// The height is fixed at 172 and the width keeps the sprite's aspect ratio, so a
			// 100x200 sprite becomes 86x172.
			float width = 172;
			float iw = icon.sprite.rect.size.x;
			float ih = icon.sprite.rect.size.y;
			Vector2 size = new Vector2(iw * width / ih, width);
			icon.GetComponent<RectTransform>().sizeDelta = size;
		}
	}
}
