/*
 * A confirmation popup for a shop offer, built from a prefab by Create. Awake finds the two
 * buttons, the price text, cost image, icon and count. SetContent fills these from the offer.
 * AddAction makes the first button run a callback and then close, and the second button just
 * close; closing destroys the popup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using Rebellion.AssetBundles;


namespace Rebellion
{
	public class ShopPopup : MonoBehaviour
	{
		public static ShopPopup Create(Transform content)
		{
			GameObject go = Instantiate(Resources.Load<GameObject>("Prefab/Window/ShopPopupPanel"), content);
			return go.GetComponent<ShopPopup>();
		}

		/// <summary>
		///     View
		/// </summary>
		private Button[] choice;

		private TextMeshProUGUI choice1Text;

		private Image costImg;

		private ShopOffer entity;

		private Image icon;

		private TextMeshProUGUI num;

		/// <summary>
		/// The price is chosen as diamonds, then gold, then money. The money case hides the cost
		/// image, and with no price only an error is logged.
		/// </summary>
		public void SetContent(ShopOffer entity, Sprite spIcon)
		{
			this.entity = entity;
			if (this.entity.Diamonds > 0)
			{
				costImg.sprite = AssetBundleManager.LoadAsset<Sprite>("coin_icon", "zuanshi");
				choice1Text.text = this.entity.Diamonds.ToString();
			}
			else if (this.entity.Gold > 0)
			{
				costImg.sprite = AssetBundleManager.LoadAsset<Sprite>("coin_icon", "jinbi");
				choice1Text.text = this.entity.Gold.ToString();
			}
			else if (this.entity.Price > 0)
			{
				costImg.gameObject.SetActive(false);
				choice1Text.text = this.entity.Price.ToString()+ "元";
			}
			else
			{
				Debug.LogError("no price");
			}

			icon.sprite = spIcon;
			AdjustIconSize(icon);
			// The count shows the item's Level after an x, for example x5, or stays empty when
			// there is no item.
			if (entity.Item != null)
			{
				num.text = "x" + this.entity.Item.Level;
			}
			else
			{
				num.text = "";
			}
		}

		public void AddAction(Action button1Cb = null)
		{
			Button btn = choice[0];
			btn.gameObject.SetActive(true);
			UnityAction ua = null;
			// ua is declared before the lambda so the lambda can remove itself from the button's
			// listeners.
			ua = () =>
			{
				Debug.Log("Pop closed");
				btn.onClick.RemoveListener(ua);
				if (button1Cb != null)
				{
					button1Cb();
				}
				PopupClose();
			};
			// Clearing the first button's old listeners keeps repeated AddAction calls from
			// stacking callbacks on it.
			btn.onClick.RemoveAllListeners();
			btn.onClick.AddListener(ua);
			choice[1].onClick.AddListener(PopupClose);
		}

		private void PopupClose()
		{
			choice[1].onClick.RemoveAllListeners();
			Destroy(gameObject);
		}

		#region Auto Generate Code

		private void Awake()
		{
			Button button1 = transform.Find("Panel/Button1").GetComponent<Button>();
			choice1Text = button1.transform.Find("Text").GetComponent<TextMeshProUGUI>();
			Button button2 = transform.Find("Panel/Button2").GetComponent<Button>();
			choice = new[]
			{
				button1, button2
			};
			costImg = button1.transform.Find("Image").GetComponent<Image>();
			icon = transform.Find("Panel/icon").GetComponent<Image>();
			num = transform.Find("Panel/count").GetComponent<TextMeshProUGUI>();
		}

		#endregion

		private void AdjustIconSize(Image icon)
		{
			if (icon == null || icon.sprite == null)
			{
				return;
			}
			// The width is fixed at 200 and the height follows the aspect ratio, so a 100x50
			// sprite becomes 200x100.
			float width = 200;
			float iw = icon.sprite.rect.size.x;
			float ih = icon.sprite.rect.size.y;
			Vector2 size = new Vector2(width, width * ih / iw);
			icon.GetComponent<RectTransform>().sizeDelta = size;
		}
	}
}
