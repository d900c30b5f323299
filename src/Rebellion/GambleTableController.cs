/*
 * Sells one ChestReward placed on a gamble table to the hero for gold. PlaceItem stores the
 * reward, sets the table's sprite for guns, and computes Price from the current chapter's base
 * price scaled by a hero stat. Price changes are published through INotifyPropertyChanged for
 * UnityWeld bindings. The trigger callbacks register the table as a pick-up target while a hero is
 * inside. OnPickUp then checks gold, hands the item over, charges Price, clears the table for guns
 * and sends an analytics event, while EnableOutLine toggles the outline and the price tooltip.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rebellion.Item;
using UnityWeld.Binding;
using System.ComponentModel;
using Rebellion.AssetBundles;
using Umeng;

namespace Rebellion
{
    [Binding]
    public class GambleTableController : MonoBehaviour, INotifyPropertyChanged, IPickUpTarget
    {
        /// <summary>
        /// Null means the table holds nothing; trigger entry and pick-up both return early in that
        /// case.
        /// </summary>
        public ChestReward CurrentItem
        {
            get { return _itemPicking; }
            private set { _itemPicking = value; }
        }
        private ChestReward _itemPicking;
        private int _price;
        /// <summary>
        /// The setter raises PropertyChanged so bound UI shows each new value, including the reset
        /// to 0 after a gun is bought.
        /// </summary>
        [Binding]
        public int Price
        {
            get { return _price; }
            set
            {
                _price = value;
                OnPropertyChanged("Price");
            }
        }

        #region 查找和检验
        private void Awake()
        {
        }
        #endregion


        #region 触发
        /// <summary>
        /// Heroes entering while the table is empty are not registered, so they must re-enter after
        /// PlaceItem before they can buy.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D collider)
        {
            if(CurrentItem == null)
            {
                return;
            }
            var hero = collider.GetComponentInParent<HeroCmp>();
            if(hero)
            {
                Debug.Log("英雄靠近赌博台！");
                hero.RegisterPickUpEvent(this);
            }

        }

        /// <summary>
        /// Unregisters unconditionally, so a hero that was never registered is also passed to
        /// UnRegisterPickUpEvent.
        /// </summary>
        private void OnTriggerExit2D(Collider2D collider)
        {
            var hero = collider.GetComponentInParent<HeroCmp>();
            if(hero)
            {
                Debug.Log("英雄离开赌博台！");
                hero.UnRegisterPickUpEvent(this);
            }
        }

        #endregion

        /// <summary>
        /// Must run before any sale; it overwrites CurrentItem and Price, and any exception is
        /// logged and then rethrown so the caller still sees it.
        /// </summary>
        public void PlaceItem(ChestReward gunPick)
        {
            try
            {
                CurrentItem = gunPick;
                var skin = transform.Find("Skin");
                if (gunPick.ItemType == ItemKind.Gun)
                {
                    var sprite = AssetBundleManager.LoadAsset<Sprite>(ConfigManager.Instance.GetWeaponData(gunPick.Id).Texture);
                    skin.GetComponent<SpriteRenderer>().sprite = sprite;
                    // Sprites wider than tall stay upright; others rotate -90 degrees, so a 40x100
                    // texture rect is laid on its side.
                    skin.localRotation = sprite.textureRect.width > sprite.textureRect.height ? Quaternion.Euler(0, 0, 0) // 宽度大时
                    : Quaternion.Euler(0, 0, -90);
                }
                var skinOutline = skin.GetComponent<cakeslice.Outline>();
                // The outline starts off and is switched on later through EnableOutLine.
                skinOutline.enabled = false;    //初始关闭遮罩描边
                #region 物品价格
                var level = new Chapter(MapSystem.Instance2.ChapterIndex, MapSystem.Instance2.RegionIndex);
                var basePrice = ConfigManager.Instance.ItemPrices.GetBasePrice(level);
                var propInfo = GameController.Instance.HeroEntity.FindComponent<IntPairStat>();
                var lv = 100;
                if (propInfo != null) lv = propInfo.Value;
                // lv is a percentage that defaults to 100 when the hero lacks an IntPairStat; e.g.
                // base 50 at 115 gives 57.5, truncated by the cast to 57.
                Price = (int)(basePrice * lv / 100f);
                #endregion
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                throw;
            }
        }
        /// <summary>
        /// 捡起物品
        /// </summary>
        /// <param name="hero"></param>
        public void OnPickUp(UnitController hero)
        {
            if(CurrentItem == null)
            {
                return;
            }
            var heroWeaponCmp = hero.GetComponent<HeroCmp>();

            var gold = heroWeaponCmp.GetComponent<GoldCmp>();
            // Too little gold ends the attempt silently, with nothing changed.
            if(!gold.HasEnoughGold(Price))
            {
                return;
            }
            var skin = transform.Find("Skin");
            // 捡起物品
            if(!heroWeaponCmp.PickUpItem(CurrentItem, skin.position))
            {
                // When PickUpItem returns false, gold and the table stay untouched.
                Debug.Log("英雄自身原因无法购买");
                return;
            }
            Debug.Log("获得物品");
            // Saved before Price may be reset to 0 below, so the analytics event reports the
            // amount actually charged.
            var paidPrice = Price;
            gold.ConsumeGold(Price);

            // Only gun sales empty the table and reset Price; other item kinds keep CurrentItem
            // and Price after purchase.
            if (CurrentItem.ItemType == ItemKind.Gun)
            {
                // Integer Range excludes its upper bound, so Count is 1 to 9 and Quality 0 to 4.
                CurrentItem.Count = UnityEngine.Random.Range(1, 10);
                CurrentItem.Quality = (ItemQuality)(UnityEngine.Random.Range(0, 5));
                skin.GetComponent<SpriteRenderer>().sprite = null;
                ConfigManager.Instance.GetWeaponData(CurrentItem.Id);
                var statistics = ModuleLocator.Get<GameStatistics>();
                // The stat id is offset by quality, e.g. quality 3 gives StatType2 value 13.
                var statisticsID = 10 + (int)CurrentItem.Quality;
                statistics.IncrementStat((StatType2)statisticsID, 1);
                statistics.IncrementStat(StatType2.CollecttedWeapon, 1);
                CurrentItem = null;
                Price = 0;
            }



            #region 行为转化
            // Sent for every completed purchase of any item kind, with the device id, the hero id
            // and the paid amount.
            var eventKey = StatTracker.Instance.ConsumeInGambleMessage;
            var param = new Dictionary<string, object>();
            param.Add("user_id", PlayerProfile.Instance.DeviceId);
            param.Add("hero_id", heroWeaponCmp.Controller.Data.Id);
            param.Add("count", paidPrice);
            AnalyticsTracker.TrackEvent(eventKey, param);
            #endregion
        }

        #region 刷新关联
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Called only from the Price setter in this class.
        /// </summary>
        private void OnPropertyChanged(string name)
        {
            if(PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        public void EnableOutLine(bool enable)
        {
            // Looks up the Skin child on every call and throws if it or its Outline is missing.
            var skinOutline = transform.Find("Skin").GetComponent<cakeslice.Outline>();
            skinOutline.enabled = enable;
            if(enable)
            {
                // The tooltip shows only while an item is present; turning the outline off always
                // hides the shared ItemMessageUI.
                if(CurrentItem != null)
                {
                    var pos = transform.position; pos.y += 1f;
                    var name = ConfigManager.Instance.GetWeaponItemData(CurrentItem.Id).Name;
                    // Price is formatted with N0 group separators, e.g. 1200 as 1,200 in a comma
                    // culture, in orange before the item's name.
                    var message = string.Format("<color=orange>{0:N0}</color> <color=#fdb116>" + name + "</color>", Price);
                    Singleton<DialogManager>.Instance.Find<ItemMessageUI>(null).ShowItemMessage(message, pos);
                }
            }
            else
            {
                Singleton<DialogManager>.Instance.Find<ItemMessageUI>(null).Hide();
            }
        }
    }
}
