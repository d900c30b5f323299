/*
 * Binds one shop offer to a clickable tile: SetData stores the offer, looks up the tile's child
 * views and shows its bought or available state. A click on an offer with claims left either buys
 * at once when it costs nothing or opens a confirm popup first. The purchase checks the player's
 * diamonds or gold, asks ShopManager2 to buy, and shows the granted rewards in the OpenBox window
 * before refreshing the tile.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Rebellion
{
    public class ShopItem : MonoBehaviour
    {
        private Button buyBn = null;
        protected ShopOffer shopConfig = null;
        protected bool isProcessing = false;
        protected Image buttonImage;
        protected Image iconImage;
        protected TextMeshProUGUI countText;
        protected Image progressImage;
        protected TextMeshProUGUI priceText;
        protected GameObject hasBuyObject;
        protected GameObject lightObject;
        protected TextMeshProUGUI remainTimeText;

        private void Start()
        {
            // The tile itself is the buy button.
            buyBn = GetComponent<Button>();
            buyBn.onClick.AddListener(OnClickBuy);
        }

        private void OnDestroy()
        {
            buyBn.onClick.RemoveAllListeners();
        }

        /// <summary>
        /// 购买商品
        /// </summary>
        public virtual void OnClickBuy()
        {
            // RemainingClaims of 0 means nothing is left to buy, so the click is ignored; any
            // other value, including negatives, passes.
            if (shopConfig != null && shopConfig.RemainingClaims != 0)
            {
                // An offer with no diamond or gold cost and a price at or below 0.0001 is bought
                // without confirmation; the small tolerance avoids an exact float comparison on
                // Price.
                if (shopConfig.Diamonds == 0 && shopConfig.Gold == 0 && shopConfig.Price <= 0.0001)
                {
                    ShopItemClick();
                    return;
                }
                var popup = ShopPopup.Create(BasementController.Instance.WindowContainer);
                popup.SetContent(this.shopConfig, iconImage.sprite);
                // Confirming in the popup runs the same purchase path as a free offer.
                popup.AddAction(new System.Action(ShowBuyEvent));

            }
        }

        private void ShowBuyEvent()
        {
            ShopItemClick();
        }


        /// <summary>
        /// 设置数据
        /// </summary>
        /// <param name="data"></param>
        public virtual void SetData(ShopOffer data)
        {
            // InitComponents must run before RefreshState, which reads the views it finds.
            shopConfig = data;
            InitComponents();
            RefreshState();
        }

        protected virtual void RefreshState()
        {
            if (shopConfig != null)
            {
                // Most views are optional and null-checked here, since InitComponents only logs or
                // skips missing children.
                if (shopConfig.RemainingClaims == 0) // 已经购买了
                {
                    if (hasBuyObject != null)
                    {
                        hasBuyObject.SetActive(true);
                    }
                    if (lightObject != null)
                    {
                        lightObject.SetActive(false);
                    }
                    if (progressImage != null)
                    {
                        progressImage.gameObject.SetActive(false);
                    }
                    if (priceText != null)
                    {
                        // The price label changes only in the bought state, choosing the free
                        // wording when the offer has no diamond or gold cost.
                        if (shopConfig.Diamonds == 0 && shopConfig.Gold == 0)
                        {
                            priceText.text = LocalizationManager.Translate("has_buy_free");
                        }
                        else
                        {
                            priceText.text = LocalizationManager.Translate("has_buy");
                        }
                    }
                }
                else // 没有购买
                {
                    if (hasBuyObject != null)
                    {
                        hasBuyObject.SetActive(false);
                    }
                    if (lightObject != null)
                    {
                        lightObject.SetActive(true);
                    }
                }

                if (countText != null && shopConfig.Item != null)
                {
                    // Shows the item's Level as a quantity, e.g. Level 5 reads "x5".
                    countText.text = $"x{shopConfig.Item.Level}";
                }
            }
        }

        protected virtual void InitComponents()
        {
            buttonImage = GetComponent<Image>();

            var icon_Trans = transform.Find("icon");
            if (icon_Trans == null)
            {
                Debug.LogError($"no icon");
            }
            else
            {
                iconImage = icon_Trans.GetComponent<Image>();
            }
            var count_Trans = transform.Find("count");
            if (count_Trans != null)
            {
                countText = count_Trans.GetComponent<TextMeshProUGUI>();
            }
            var priceImg_Trans = transform.Find("bar/Image");
            if (priceImg_Trans != null)
            {
                progressImage = priceImg_Trans.GetComponent<Image>();
            }
            var priceTxt_Trans = transform.Find("bar/price");
            if (priceTxt_Trans != null)
            {
                priceText = priceTxt_Trans.GetComponent<TextMeshProUGUI>();
            }
            else
            {
                Debug.LogError($"not find bar/price");
            }

            // Unlike the other children, "hasbuy" is read without a null check, so the tile needs
            // it.
            hasBuyObject = transform.Find("hasbuy").gameObject;

            var light_Trans = transform.Find("light");
            if (light_Trans != null)
            {
                lightObject = light_Trans.gameObject;
            }


            var remainTime_Trans = transform.Find("remaintime");
            if (remainTime_Trans != null)
            {
                remainTimeText = remainTime_Trans.GetComponent<TextMeshProUGUI>();
                // 限时折扣展示
                UpdateRemainTime();
                // Fills the label immediately, then again every second through InvokeRepeating by
                // method name, so UpdateRemainTime must keep that name.
                InvokeRepeating("UpdateRemainTime", 1.0f, 1.0f);
            }
        }

        /// <summary>
        /// Shows the span from the server time to the date AddOneDayDateOnly returns for it, as
        /// hours, minutes and seconds with two digits each; the label is left alone while the
        /// object is inactive in the hierarchy.
        /// </summary>
        private void UpdateRemainTime()
        {
            var serverTime = ServerSettings.ServerTime;
            var nextDayStart = global::Utils.GeometryUtils.AddOneDayDateOnly(serverTime);
            var span = nextDayStart.Subtract(serverTime);
            if (gameObject.activeInHierarchy)
            {
                this.remainTimeText.text = string.Format("{0:d2}:{1:d2}:{2:d2}", span.Hours, span.Minutes, span.Seconds);
            }
        }

        private void ShopItemClick()
        {
            Singleton<SoundManager>.Instance.PlaySound(9008, false);

            var playerData = ModuleLocator.Get<PlayerData>();

            // Diamonds take precedence: when an offer has a diamond price its gold price is not
            // checked. Only the balance is checked here.
            if (shopConfig.Diamonds > 0)
            {
                if (playerData.Diamond < shopConfig.Diamonds)
                {
                    // 弹窗
                    Popup.Create(LocalizationManager.Translate("tips_insufficient_diamond")).AddAction(LocalizationManager.Translate("button_ok"));
                    return;
                }
            }
            else if (shopConfig.Gold > 0)
            {
                if (playerData.Gold < shopConfig.Gold)
                {
                    // 弹窗
                    Popup.Create(LocalizationManager.Translate("tips_insufficient_gold")).AddAction(LocalizationManager.Translate("button_ok"));
                    return;
                }
            }

            ShopManager2 shopManager = ModuleLocator.Get<ShopManager2>();
            // The result comes back through GetAwardCallback.
            shopManager.BuyItem(shopConfig.Id, GetAwardCallback);
        }

        private void GetAwardCallback(List<HeroRecord> items)
        {
            // A Sequence of 0 or more shows the granted list with Sequence as its item type; a
            // negative Sequence shows the offer's configured Item instead of the returned list.
            if (shopConfig.Sequence >= 0)
            {
                OpenBoxUIHandle(items, this.shopConfig.Sequence);
            }
            else
            {
                OpenBoxUIHandle(this.shopConfig.Item);
            }
            // Redraws the tile after the purchase and refreshes the shop's notification.
            RefreshState();
            BasementController.Instance.UpdateShopNotification();
        }

        private void OpenBoxUIHandle(List<HeroRecord> items, int itemType)
        {
            var openBoxUI = Singleton<WindowManager>.Instance.OpenWindow(WindowId.OpenBox, BasementController.Instance.WindowContainer, 0.8f).GetComponent<OpenBoxUI>();
            openBoxUI.SetItems(items, itemType);
        }

        private void OpenBoxUIHandle(HeroRecord item)
        {
            var openBoxUI = Singleton<WindowManager>.Instance.OpenWindow(WindowId.OpenBox, BasementController.Instance.WindowContainer, 0.8f).GetComponent<OpenBoxUI>();
            openBoxUI.SetItem(item);
        }
    }
}
