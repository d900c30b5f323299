/*
 * Runs one shop table that sells a single ChestReward to the hero for gold or health. PlaceItem
 * loads the item's sprite onto the "Skin" child found in Awake and looks up a base price by item
 * kind, and SetPrice scales that price by the hero's stat, waiting in a coroutine if no hero
 * exists yet. The 2D trigger callbacks register this table with a nearby hero's HeroCmp. The
 * HeroCmp can then call OnPickUp to buy, and EnableOutLine to highlight the item and show its info
 * popups. A sale clears the table and raises Purchased and PurchasedWithObject so other code can
 * react.
 */
using Rebellion;
using Rebellion.AssetBundles;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Umeng;
using Utils;
using System.Collections.Generic;
using KVLib;

namespace Rebellion
{
    public class ShopTableController : MonoBehaviour , IPickUpTarget
    {
        public TextMeshPro PriceText;
        /// <summary>
        /// Backing field for CurrentItem; null means the table is empty, which makes OnPickUp do
        /// nothing and EnableOutLine only toggle the outline.
        /// </summary>
        ChestReward item_;
        public ChestReward CurrentItem
        {
            get { return item_; }
            private set { item_ = value; }
        }
        public event Action Purchased;
        public event Action<GameObject> PurchasedWithObject;
        public bool isFoxyShop = false;
        int price_;
        /// <summary>
        /// Final cost shown on PriceText. Its setter keeps the label in step with every assignment,
        /// including the reset to 0 after a sale or ClearItem.
        /// </summary>
        public int Price
        {
            get { return price_; }
            set
            {
                price_ = value;
                if (PriceText)
                {
                    PriceText.text = price_.ToString();
                }
            }
        }

        /// <summary>
        /// Selects the currency: 0 charges gold and 1 charges health. OnPickUp logs an error and
        /// refuses to sell for any other value.
        /// </summary>
        int priceType_ = 0;
        public int PriceType
        {
            get { return priceType_; }
            set { priceType_ = value; }
        }

        Transform skin_;
        public Transform SkinTransform { get { return skin_; } }

        /// <summary>
        /// Every other method reads skin_, so a prefab without a child named "Skin" breaks them
        /// with a null reference.
        /// </summary>
        private void Awake()
        {
            skin_ = transform.Find("Skin");
        }

        /// <summary>
        /// White only when gold strictly exceeds the price, so gold equal to the price is shown in
        /// red.
        /// </summary>
        public void UpdatePriceColor(int gold)
        {
            PriceText.color = gold > Price ? Color.white : Color.red;
        }

        /// <summary>
        /// Only units whose data kind is Hero register; any other collider entering the trigger is
        /// ignored.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D other)
        {
            var unit = other.GetComponentInParent<UnitController>();
            if (unit && unit.Data.Kind == UnitKind2.Hero)
            {
                Debug.Log("英雄靠近商店！");
                unit.GetComponent<HeroCmp>().RegisterPickUpEvent(this);
            }
        }

        /// <summary>
        /// Mirrors OnTriggerEnter2D so the hero stops targeting this table once it walks away.
        /// </summary>
        private void OnTriggerExit2D(Collider2D other)
        {
            var unit = other.GetComponentInParent<UnitController>();
            if (unit && unit.Data.Kind == UnitKind2.Hero)
            {
                Debug.Log("英雄离开商店！");
                unit.GetComponent<HeroCmp>().UnRegisterPickUpEvent(this);
            }
        }

        /// <summary>
        /// When false, PlaceItem keeps the skin's current position instead of re-aligning it to the
        /// new sprite's pivot.
        /// </summary>
        public bool autoSetSkinPos = true;

        /// <summary>
        /// Sets the item, its sprite and its unscaled base price for the current chapter and
        /// region. The price is applied now if a hero exists, otherwise once one appears.
        /// </summary>
        public void PlaceItem(ChestReward item)
        {
            try
            {
                CurrentItem = item;
                Sprite skinSprite = null;
                int priceValue;
                var chapter = new Chapter(MapSystem.Instance2.ChapterIndex, MapSystem.Instance2.RegionIndex);

                // Each kind uses its own pricing rule: weapons by quality and count, ammo by id,
                // flasks by indexed id, abilities always at white quality, and ornaments at a flat
                // chapter price.
                switch (item.ItemType)
                {
                    case Item.ItemKind.Weapon:
                        skinSprite = AssetBundleManager.LoadAsset<Sprite>(ConfigManager.Instance.GetWeaponData(item.Id).Texture);
                        skin_.GetComponent<SpriteRenderer>().sprite = skinSprite;
                        priceValue = ConfigManager.Instance.ItemPrices.GetPriceByQuality(chapter, CurrentItem.Quality, CurrentItem.Count);
                        break;
                    case Item.ItemKind.Ammo:
                        skinSprite = AssetBundleManager.LoadAsset<Sprite>(ConfigManager.Instance.GetAmmoData(item.Id).Texture);
                        skin_.GetComponent<SpriteRenderer>().sprite = skinSprite;
                        priceValue = ConfigManager.Instance.ItemPrices.GetBasicPrice(chapter, item.Id);
                        break;
                    case Item.ItemKind.LifeFlask:
                        skinSprite = AssetBundleManager.LoadAsset<Sprite>(ConfigManager.Instance.GetLifeFlask(item.Id).Texture);
                        skin_.GetComponent<SpriteRenderer>().sprite = skinSprite;
                        priceValue = ConfigManager.Instance.ItemPrices.GetIndexedPrice(chapter, item.Id);
                        break;
                    case Item.ItemKind.Ability:
                        skinSprite = AssetBundleManager.LoadAsset<Sprite>(ConfigManager.Instance.GetRandomItemAbilityData(item.Id).Texture);
                        skin_.GetComponent<SpriteRenderer>().sprite = skinSprite;
                        priceValue = ConfigManager.Instance.ItemPrices.GetRandomQualityPrice(chapter, ItemQuality.white);
                        break;
                    case Item.ItemKind.Ornament:
                        skinSprite = AssetBundleManager.LoadAsset<Sprite>(ConfigManager.Instance.GetOrnamentData(item.Id).Texture);
                        skin_.GetComponent<SpriteRenderer>().sprite = skinSprite;
                        priceValue = ConfigManager.Instance.ItemPrices.GetBuyPrice(chapter);
                        break;
                    // Unknown kinds cost 0 and leave whatever sprite the skin already had.
                    default:
                        priceValue = 0;
                        break;
                }
                // A freshly placed item starts unhighlighted; EnableOutLine turns the outline on
                // when the hero targets it.
                skin_.GetComponent<cakeslice.Outline>().enabled = false;
                // Alignment needs a sprite, so it is skipped for the default case.
                if (skinSprite != null && autoSetSkinPos)
                {
                    GeometryUtils.AlignByPivot(skin_.GetComponent<SpriteRenderer>());
                }
                if (GameController.Instance.HeroEntity != null)
                {
                    SetPrice(priceValue);
                }
                else
                {
                    // Started on MapSystem.Instance2, so the coroutine's lifetime follows that
                    // object rather than this table.
                    MapSystem.Instance2.StartCoroutine(WaitHeroAndSetPrice(priceValue));
                }
            }catch(Exception ex)
            {
                Debug.LogError(ex + ","+ ex.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Applies the hero's percentage stat to the base price and rounds up. For example, a base
        /// of 45 with a stat of 110 gives 45 * 110 / 100 = 49.5, which becomes 50. If the stat
        /// component is missing, the ratio stays 100 and the price is unchanged. Nothing happens
        /// when there is no hero.
        /// </summary>
        public void SetPrice(int price)
        {
            var player = GameController.Instance.HeroEntity;
            if (player != null)
            {
                var gold = player.FindComponent<IntPairStat>();
                int ratio = 100;
                if (gold != null)
                {
                    ratio = gold.Value;
                }
                Price = Mathf.CeilToInt(price * ratio / 100.0f);
            }
        }

        /// <summary>
        /// Polls once per frame, always skipping at least one frame, until a hero exists, then
        /// prices the item.
        /// </summary>
        private IEnumerator WaitHeroAndSetPrice(int price)
        {
            yield return 0;
            while (GameController.Instance.HeroEntity == null)
            {
                yield return 0;
            }
            SetPrice(price);
        }

        /// <summary>
        /// Buys the current item for the given hero. Affordability is checked first, then the hero
        /// must accept the item, and only then is the cost deducted, so a refused pickup costs
        /// nothing.
        /// </summary>
        public void OnPickUp(UnitController unit)
        {
            if (CurrentItem == null)
            {
                return;
            }
            var heroCmp = unit.GetComponent<HeroCmp>();
            GoldCmp goldCmp = null;
            HealthCmp healthCmp = null;
            if (PriceType == 0)
            {
                goldCmp = heroCmp.GetComponent<GoldCmp>();
                if (!goldCmp.HasEnoughGold(Price))
                {
                    // Shows a short auto-hiding popup above the table telling the player they lack
                    // gold.
                    Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).PopDialogAutoHide("金币不够！无法购买", this.transform.position + new Vector3(0, 1.36f), 0.5f);
                    return;
                }
            }
            else if (PriceType == 1)
            {
                healthCmp = heroCmp.GetComponent<HealthCmp>();
                // Health must be strictly above the price, so a hero with exactly Price health
                // cannot buy.
                if (healthCmp.UnitData.Current <= Price)
                {
                    Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).PopDialogAutoHide("血量不够！无法购买", this.transform.position + new Vector3(0, 1.36f), 0.5f);
                    return;
                }
            }
            else
            {
                Debug.LogError("unknow price type:" + PriceType);
                return;
            }
            // HeroCmp can refuse the item for its own reasons; the table keeps its item and price
            // in that case.
            if (heroCmp.PickUpItem(CurrentItem, skin_.position) == false)
            {
                Debug.Log("英雄自身原因无法购买");
                return;
            }

            Debug.Log("获得物品");
            if (priceType_ == 0)
            {
                goldCmp.ConsumeGold(Price);
            }
            else if(priceType_ == 1)
            {
                healthCmp.Heal(-Price, false);
            }
            // Lets every modifier on the hero react to the purchase through a pooled event
            // argument. The argument is released after the loop, so abilities must not hold on to
            // it.
            var unitModifier = heroCmp.GetComponent<UnitModifierCmp>();
            if (unitModifier)
            {
                var evt = ObjectPool<Abilities.UnitEventArgs>.Get().Initialize(unit.Data);
                unitModifier.ForEach(ability =>
                {
                    ability.RaiseEvent(Rebellion.Abilities.ModifierTokens.MarkerTango, evt);
                });
                ObjectPool<Abilities.UnitEventArgs>.Release(evt);
            }
            if (CurrentItem.ItemType == Item.ItemKind.Weapon)
            {
                var stats = ModuleLocator.Get<GameStatistics>();
                // Weapon quality is mapped onto stat ids starting at 10. For example, a quality
                // whose enum value is 3 increments stat 13.
                int rare = 10 + (int)CurrentItem.Quality;
                stats.IncrementStat((StatType2)rare, 1);
                stats.IncrementStat(StatType2.CollecttedWeapon, 1);
            }
            // Empties the table exactly as ClearItem does, before the purchase events fire.
            skin_.GetComponent<SpriteRenderer>().sprite = null;
            CurrentItem = null;
            Price = 0;
            Singleton<DialogManager>.Instance.Find<ItemMessageUI2>(null).Hide();

            var eventName = StatTracker.Instance.ConsumeInShopMessage;
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("user_id", PlayerProfile.Instance.DeviceId);
            param.Add("hero_id", heroCmp.Controller.Data.Rank);
            param.Add("count", Price);

            AnalyticsTracker.TrackEvent(eventName, param);
            if (this.Purchased != null)
            {
                this.Purchased();
            }
            if (this.PurchasedWithObject != null)
            {
                this.PurchasedWithObject(gameObject);
            }
            Singleton<DialogManager>.Instance.Find<ItemMessageUI>(null).Hide();
            Singleton<DialogManager>.Instance.Find<ItemMessageUI2>(null).Hide();
            if(isFoxyShop)
            {
                ModuleLocator.Get<CollectionManager>().TrackActions25And26();
            }
        }

        /// <summary>
        /// Empties the table without any purchase side effects.
        /// </summary>
        public void ClearItem()
        {
            skin_.GetComponent<SpriteRenderer>().sprite = null;
            CurrentItem = null;
            Price = 0;
        }

        /// <summary>
        /// Toggles the skin's outline. For a held item, enabling shows that kind's info popup and
        /// disabling hides all item popups and the ability display.
        /// </summary>
        public void EnableOutLine(bool enable)
        {
            skin_.GetComponent<cakeslice.Outline>().enabled = enable;
            if (CurrentItem != null)
            {
                if (enable)
                {
                    switch (CurrentItem.ItemType)
                    {
                        case Item.ItemKind.Weapon:
                            {
                                if (CurrentItem == null)
                                {
                                    return;
                                }
                                var weaponSaveData = ConfigManager.Instance.GetWeaponItemData(CurrentItem.Id);
                                Singleton<DialogManager>.Instance.Find<ItemMessageUI2>(null).ShowItemMessage(CurrentItem);
                                Singleton<DialogManager>.Instance.Find<ItemMessageUI>(null).ShowItemMessage(weaponSaveData.Name
                                    , CurrentItem.Count.ToString(), skin_.position + new Vector3(0, 0.2f));
                            }
                            return;
                        case Item.ItemKind.Ammo:
                            {
                                if (CurrentItem == null)
                                {
                                    return;
                                }
                                Singleton<DialogManager>.Instance.Find<ItemMessageUI>(null).ShowItemMessage(LocalizationManager.Translate("ammo")
                                    , CurrentItem.Count.ToString(), skin_.position + new Vector3(0, 0.2f));
                            }
                            return;
                        case Item.ItemKind.LifeFlask:
                            {
                                if (CurrentItem == null)
                                {
                                    return;
                                }
                                Singleton<DialogManager>.Instance.Find<ItemMessageUI>(null).ShowItemMessage(LocalizationManager.Translate("life_flask")
                                    , CurrentItem.Count.ToString(), skin_.position + new Vector3(0, 0.2f));
                            }
                            return;
                        case Item.ItemKind.Ability:
                            {
                                if (CurrentItem == null)
                                {
                                    return;
                                }
                                // Shows the ability's translated name and description above the
                                // table, plus the shared ability display.
                                KVLib.KeyValue data = ConfigManager.Instance.GetRandomItemAbilityById(CurrentItem.Id);
                                {
                                    Singleton<DialogManager>.Instance.Find<ItemMessageUI>(null).ShowItemMessage(LocalizationManager.Translate(data.Key) + ":"
                                        + LocalizationManager.Translate(data.Key + GameConfig.DescriptionSuffix), transform.position + new Vector3(0, 0.2f));
                                    GameUI.Instance.AbilityDisplay.Show();
                                }
                            }
                            return;
                        case Item.ItemKind.Ornament:
                            {
                                if (CurrentItem == null)
                                {
                                    return;
                                }
                                // Only the ornament's first ability is described.
                                var ornamentData = ConfigManager.Instance.GetOrnamentData(CurrentItem.Id);
                                Singleton<DialogManager>.Instance.Find<ItemMessageUI>(null).ShowItemMessage(LocalizationManager.Translate(ornamentData.Name) + ":"
                                 + LocalizationManager.Translate(ornamentData.Abilities[0] + GameConfig.DescriptionSuffix), transform.position + new Vector3(0, 0.2f));
                            }
                            return;
                        default:
                            return;
                    }
                }
                // Reached only when enable is false, because every enabled branch returns.
                Singleton<DialogManager>.Instance.Find<ItemMessageUI2>(null).Hide();
                Singleton<DialogManager>.Instance.Find<ItemMessageUI>(null).Hide();
                GameUI.Instance.AbilityDisplay.Hide();
            }
        }
    }
}
