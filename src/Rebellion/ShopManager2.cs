/*
 * Loads the in-game store catalog from the server, keeps it as a cached list of ShopOffer objects,
 * and carries out purchases against that list. RequestList posts to store/list unless today's list
 * is already cached. It then rebuilds the list from the free, daily, double, box, gold, diamond
 * and ticket sections of the reply and saves the reply's sign in PlayerPrefs. BuyItem posts to
 * store/buy with that sign and then looks the offer up in the same list, so local stock and
 * currencies change only for offers an earlier RequestList loaded. Two flags, one per request
 * kind, drop calls made while a reply is pending, and both reply handlers clear their flag on
 * success and on network error.
 */
using LitJson;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rebellion
{
    public class ShopManager2 : GameModule
    {
        /// <summary>
        /// Set after the first reply that has a data node. Together with lastUpdateTime it decides
        /// in NeedsRefresh whether the cached list can be reused.
        /// </summary>
        private bool hasFetched;            // 是否成功获取过商店数据
        /// <summary>
        /// Server time of the last parsed list reply. NeedsRefresh compares only its Day component.
        /// </summary>
        private DateTime lastUpdateTime;        // 上次更新时间
        /// <summary>
        /// Guards RequestList against overlapping requests. Both of its reply handlers reset it.
        /// </summary>
        private bool isRequesting;            // 正在请求商店数据
        /// <summary>
        /// Loaded from PlayerPrefs at construction. It is sent with list requests when non-empty
        /// and with every buy request, and it is replaced when a list reply carries a different
        /// sign.
        /// </summary>
        private string shopSign;            // 用于验证数据是否被修改过的长字符串

        /// <summary>
        /// Set whenever a list reply has error 0, even if that reply had no data node. Only Reset
        /// clears it.
        /// </summary>
        public bool HasListLoaded;            // 是否获得过商店数据

        /// <summary>
        /// Points at the free gold offer that is also held in offers, so HasFreeItems sees the
        /// stock BuyItem lowers. A later reply without a free gold entry leaves the earlier
        /// reference in place.
        /// </summary>
        private ShopOffer dailyGoldOffer;        // 每日免费金币
        /// <summary>
        /// Points at the free normal box offer, shared with offers in the same way as
        /// dailyGoldOffer.
        /// </summary>
        private ShopOffer dailyFreeBox;        // 每日免费宝箱
        /// <summary>
        /// Rebuilt from scratch on each successful list reply. FindOffer searches it by Id.
        /// </summary>
        private List<ShopOffer> offers = new List<ShopOffer>();    // 商店条目
        /// <summary>
        /// Guards BuyItem the same way isRequesting guards RequestList.
        /// </summary>
        private bool isBuying;            // 正在购买

        public ShopManager2()
        {
            // Defaults to an empty string when nothing has been saved. RequestList treats that as
            // having no sign.
            shopSign = PlayerPrefs.GetString("ShopSign", "");
        }

        public void Reset()
        {
            // Clearing hasFetched makes NeedsRefresh return true, so the next RequestList goes to
            // the server. The sign, the last update time and the two daily references are kept.
            hasFetched = false;
            HasListLoaded = false;
            offers.Clear();
        }

        public bool HasFreeItems()
        {
            // True when the free gold offer or the free normal box still has claims left. The free
            // gold box is not tracked here.
            return (dailyGoldOffer != null && dailyGoldOffer.RemainingClaims > 0) || (dailyFreeBox != null && dailyFreeBox.RemainingClaims > 0);
        }

        /// <summary>
        /// 获取新期商店数据
        /// </summary>
        public void RequestList(Action<List<ShopOffer>> callback = null)
        {
            // Serves the cached list when it dates from the current server day. NeedsRefresh
            // already returns true while hasFetched is false.
            if (!NeedsRefresh() && hasFetched)
            {
                callback?.Invoke(offers);
                return;
            }
            // A call made while a request is pending returns without invoking its callback.
            if (isRequesting)
                return;
            isRequesting = true;
            string url = "store/list";
            Dictionary<string, string> dicPost = new Dictionary<string, string>();
            dicPost.Add("session", LoginManager.Session);
            // The sign is left out of the first request, before any sign has been saved.
            if (!string.IsNullOrEmpty(shopSign))
                dicPost.Add("sign", shopSign);
            HttpClient.PostJson(url, dicPost)
                .Then((response) =>
                {
                    // A nonzero error code is only logged. The cached list is untouched and the
                    // callback is not called.
                    if((int)response["error"] != 0)
                    {
                        Debug.LogError(response["error"]);
                    }
                    else
                    {
                        JsonData dataNode;
                        // Without a data node, the list and the fetch state stay as they were, yet
                        // HasListLoaded is still set further down.
                        if(response.TryGetValue("data",out dataNode))
                        {
                            // 将本地缓存商店信息清除
                            offers.Clear();
                            // 免费条目
                            JsonData freeNode;
                            if (dataNode.TryGetValue("free", out freeNode))
                            {
                                JsonData node;
                                if (freeNode.TryGetValue("gold", out node))
                                {
                                    // HeroRecord serves as a generic reward here: Hero holds the
                                    // RewardType, Level holds the amount and HeroId holds the
                                    // target id. GrantOffer reads it the same way.
                                    var savedBeanClass = new ShopOffer();
                                    savedBeanClass.Item = new HeroRecord();
                                    savedBeanClass.Item.Hero = RewardType.gold;
                                    JsonData valueNode;
                                    if (node.TryGetValue("id", out valueNode))
                                    {
                                        int id = (int)valueNode;
                                        savedBeanClass.Id = id;
                                    }
                                    if (node.TryGetValue("stock", out valueNode))
                                    {
                                        int stock = (int)valueNode;
                                        savedBeanClass.RemainingClaims = stock;
                                    }
                                    if (node.TryGetValue("cnt", out valueNode))
                                    {
                                        int cnt = (int)valueNode;
                                        savedBeanClass.Item.Level = cnt;
                                    }
                                    offers.Add(savedBeanClass);
                                    // The same object is stored in offers and in dailyGoldOffer,
                                    // so a purchase that lowers its stock is visible to
                                    // HasFreeItems.
                                    dailyGoldOffer = savedBeanClass;
                                }
                                if (freeNode.TryGetValue("normal_box", out node))
                                {
                                    var savedBeanClass = new ShopOffer();
                                    // Sequence 0 or 1 marks a box. BuyItem takes a box's rewards
                                    // from the buy reply instead of granting Item, and box offers
                                    // never set Item.
                                    savedBeanClass.Sequence = 0;     // 宝箱
                                    JsonData valueNode;
                                    if (node.TryGetValue("id", out valueNode))
                                    {
                                        int id = (int)valueNode;
                                        savedBeanClass.Id = id;
                                    }
                                    if (node.TryGetValue("stock", out valueNode))
                                    {
                                        int stock = (int)valueNode;
                                        savedBeanClass.RemainingClaims = stock;
                                    }
                                    offers.Add(savedBeanClass);
                                    dailyFreeBox = savedBeanClass;
                                }
                                if(freeNode.TryGetValue("gold_box",out node))
                                {
                                    var savedBeanClass = new ShopOffer();
                                    // Unlike the free normal box, this free gold box can carry a
                                    // diamond cost and is not kept as a daily reference.
                                    savedBeanClass.Sequence = 1;     // 金宝箱
                                    JsonData valueNode;
                                    if (node.TryGetValue("id", out valueNode))
                                    {
                                        int id = (int)valueNode;
                                        savedBeanClass.Id = id;
                                    }
                                    if (node.TryGetValue("stock", out valueNode))
                                    {
                                        int stock = (int)valueNode;
                                        savedBeanClass.RemainingClaims = stock;
                                    }
                                    if(node.TryGetValue("diamond",out valueNode))
                                    {
                                        int diamond = (int)valueNode;
                                        savedBeanClass.Diamonds = diamond;
                                    }
                                    offers.Add(savedBeanClass);
                                }
                            }
                            // 每日
                            if(dataNode.TryGetValue("daily",out freeNode))
                            {
                                JsonData node;
                                // 卡片碎片
                                if(freeNode.TryGetValue("cards",out node))
                                {
                                    // Each card entry becomes one offer. Fields missing from the
                                    // entry keep the ShopOffer and HeroRecord defaults.
                                    for(int i = 0;i<node.Count;++i)
                                    {
                                        JsonData childNode = node[i];
                                        var savedBeanClass = new ShopOffer();
                                        savedBeanClass.Item = new HeroRecord();
                                        JsonData valueNode;
                                        if (childNode.TryGetValue("id", out valueNode))
                                        {
                                            int id = (int)valueNode;
                                            savedBeanClass.Id = id;
                                        }
                                        if (childNode.TryGetValue("stock", out valueNode))
                                        {
                                            int stock = (int)valueNode;
                                            savedBeanClass.RemainingClaims = stock;
                                        }
                                        if (childNode.TryGetValue("diamond", out valueNode))
                                        {
                                            int diamond = (int)valueNode;
                                            savedBeanClass.Diamonds = diamond;
                                        }
                                        if (childNode.TryGetValue("card_id", out valueNode))
                                        {
                                            int id = (int)valueNode;
                                            savedBeanClass.Item.HeroId = id;
                                        }
                                        if(childNode.TryGetValue("quality",out valueNode))
                                        {
                                            var quality = (int)valueNode;
                                            // Quality is stored in Rank. Nothing in this class
                                            // reads it.
                                            savedBeanClass.Item.Rank = quality;
                                        }
                                        if(childNode.TryGetValue("type",out valueNode))
                                        {
                                            // The type may arrive as a string or as a number. Both
                                            // forms map to the scroll reward types.
                                            if (valueNode.IsString)
                                            {
                                                switch (valueNode.ToString())
                                                {
                                                    case "weapon":
                                                        savedBeanClass.Item.Hero = RewardType.weaponScroll;
                                                        break;
                                                    case "component":
                                                        savedBeanClass.Item.Hero = RewardType.componentScroll;
                                                        break;
                                                    case "decorations":
                                                        savedBeanClass.Item.Hero = RewardType.ornamentScroll;
                                                        break;
                                                }
                                            }
                                            else
                                            {
                                                var type = (int)valueNode;
                                                switch (type)
                                                {
                                                    // The numeric codes run 0 weapon, 1 ornament, 2
                                                    // component, an order different from the string
                                                    // cases. So code 1 and the string decorations both
                                                    // give ornamentScroll. Any other value leaves
                                                    // Item.Hero at its default.
                                                    case 0:
                                                        savedBeanClass.Item.Hero = RewardType.weaponScroll;
                                                        break;
                                                    case 1:
                                                        savedBeanClass.Item.Hero = RewardType.ornamentScroll;
                                                        break;
                                                    case 2:
                                                        savedBeanClass.Item.Hero = RewardType.componentScroll;
                                                        break;
                                                }
                                            }
                                        }
                                        // 卡片碎片默认1个
                                        savedBeanClass.Item.Level = 1;
                                        offers.Add(savedBeanClass);
                                    }
                                }
                                // 英雄
                                if (freeNode.TryGetValue("hero", out node))
                                {
                                    for (int i = 0; i < node.Count; ++i)
                                    {
                                        JsonData childNode = node[i];
                                        var savedBeanClass = new ShopOffer();
                                        savedBeanClass.Item = new HeroRecord();
                                        // Hero offers cost gold, and on purchase GrantOffer gives
                                        // cnt parts of hero_id through AddHeroPart.
                                        savedBeanClass.Item.Hero = RewardType.hero;
                                        JsonData valueNode;
                                        if (childNode.TryGetValue("id", out valueNode))
                                        {
                                            int id = (int)valueNode;
                                            savedBeanClass.Id = id;
                                        }
                                        if (childNode.TryGetValue("stock", out valueNode))
                                        {
                                            int stock = (int)valueNode;
                                            savedBeanClass.RemainingClaims = stock;
                                        }
                                        if (childNode.TryGetValue("gold", out valueNode))
                                        {
                                            int gold = (int)valueNode;
                                            savedBeanClass.Gold = gold;
                                        }
                                        if (childNode.TryGetValue("cnt", out valueNode))
                                        {
                                            int cnt = (int)valueNode;
                                            savedBeanClass.Item.Level = cnt;
                                        }
                                        if (childNode.TryGetValue("hero_id", out valueNode))
                                        {
                                            int herId = (int)valueNode;
                                            savedBeanClass.Item.HeroId = herId;
                                        }
                                        offers.Add(savedBeanClass);
                                    }
                                }
                                // 部件
                                if(freeNode.TryGetValue("parts",out node))
                                {
                                    // Parts use the same type codes as cards but map to the part
                                    // reward types. GrantOffer credits those by amount alone and
                                    // ignores HeroId.
                                    for (int i = 0; i < node.Count; ++i)
                                    {
                                        JsonData childNode = node[i];
                                        var savedBeanClass = new ShopOffer();
                                        savedBeanClass.Item = new HeroRecord();
                                        JsonData valueNode;
                                        if (childNode.TryGetValue("id", out valueNode))
                                        {
                                            int id = (int)valueNode;
                                            savedBeanClass.Id = id;
                                        }
                                        if (childNode.TryGetValue("stock", out valueNode))
                                        {
                                            int stock = (int)valueNode;
                                            savedBeanClass.RemainingClaims = stock;
                                        }
                                        if (childNode.TryGetValue("gold", out valueNode))
                                        {
                                            int gold = (int)valueNode;
                                            savedBeanClass.Gold = gold;
                                        }
                                        if (childNode.TryGetValue("cnt", out valueNode))
                                        {
                                            int cnt = (int)valueNode;
                                            savedBeanClass.Item.Level = cnt;
                                        }
                                        if (childNode.TryGetValue("type", out valueNode))
                                        {
                                            if (valueNode.IsString)
                                            {
                                                switch (valueNode.ToString())
                                                {
                                                    case "weapon":
                                                        savedBeanClass.Item.Hero = RewardType.weapon;
                                                        break;
                                                    case "component":
                                                        savedBeanClass.Item.Hero = RewardType.component;
                                                        break;
                                                    case "decorations":
                                                        savedBeanClass.Item.Hero = RewardType.ornament;
                                                        break;
                                                }
                                            }
                                            else
                                            {
                                                var type = (int)valueNode;
                                                switch (type)
                                                {
                                                    case 0:
                                                        savedBeanClass.Item.Hero = RewardType.weapon;
                                                        break;
                                                    case 1:
                                                        savedBeanClass.Item.Hero = RewardType.ornament;
                                                        break;
                                                    case 2:
                                                        savedBeanClass.Item.Hero = RewardType.component;
                                                        break;
                                                }
                                            }
                                        }

                                        offers.Add(savedBeanClass);
                                    }
                                }
                                
                            }
                            // double
                            if(dataNode.TryGetValue("double",out freeNode))
                            {
                                // The double section is a single object, not a list. It grants cnt
                                // double box coins and costs diamonds.
                                var savedBeanClass = new ShopOffer();
                                savedBeanClass.Item = new HeroRecord();
                                savedBeanClass.Item.Hero = RewardType.DoubleBoxCoin;
                                JsonData node;
                                if (freeNode.TryGetValue("id", out node))
                                {
                                    int id = (int)node;
                                    savedBeanClass.Id = id;
                                }
                                if (freeNode.TryGetValue("cnt",out node))
                                {
                                    int cnt = (int)node;
                                    savedBeanClass.Item.Level = cnt;
                                }
                                if (freeNode.TryGetValue("diamond", out node))
                                {
                                    int diamond = (int)node;
                                    savedBeanClass.Diamonds = diamond;
                                }
                                offers.Add(savedBeanClass);
                            }
                            // 宝箱
                            if(dataNode.TryGetValue("box",out freeNode))
                            {
                                // 普通
                                if (freeNode.TryGetValue("normal",out JsonData node))
                                {
                                    // Paid boxes reuse Sequence 0 and 1 like the free ones but
                                    // have no stock field, so RemainingClaims keeps its default.
                                    var savedBeanClass = new ShopOffer();
                                    savedBeanClass.Sequence = 0;
                                    if (node.TryGetValue("id", out JsonData childNode))
                                    {
                                        int id = (int)childNode;
                                        savedBeanClass.Id = id;
                                    }
                                    if(node.TryGetValue("diamond",out childNode))
                                    {
                                        int diamond = (int)childNode;
                                        savedBeanClass.Diamonds = diamond;
                                    }
                                    offers.Add(savedBeanClass);
                                }
                                // 金色
                                if(freeNode.TryGetValue("gold",out node))
                                {
                                    var savedBeanClass = new ShopOffer();
                                    savedBeanClass.Sequence = 1;
                                    if (node.TryGetValue("id", out JsonData childNode))
                                    {
                                        int id = (int)childNode;
                                        savedBeanClass.Id = id;
                                    }
                                    if (node.TryGetValue("diamond", out childNode))
                                    {
                                        int diamond = (int)childNode;
                                        savedBeanClass.Diamonds = diamond;
                                    }
                                    offers.Add(savedBeanClass);
                                }
                            }
                            // 金币
                            if(dataNode.TryGetValue("gold",out freeNode))
                            {
                                // Gold packs bought with diamonds. cnt becomes the amount
                                // credited, unless the buy reply reports its own gold amount.
                                for (int i =0;i<freeNode.Count;++i)
                                {
                                    JsonData node = freeNode[i];
                                    var savedBeanClass = new ShopOffer();
                                    savedBeanClass.Item = new HeroRecord();
                                    savedBeanClass.Item.Hero = RewardType.gold;
                                    if (node.TryGetValue("id", out JsonData childNode))
                                    {
                                        int id = (int)childNode;
                                        savedBeanClass.Id = id;
                                    }
                                    if (node.TryGetValue("cnt", out childNode))
                                    {
                                        int cnt = (int)childNode;
                                        savedBeanClass.Item.Level = cnt;
                                    }
                                    if (node.TryGetValue("diamond", out childNode))
                                    {
                                        int diamond = (int)childNode;
                                        savedBeanClass.Diamonds = diamond;
                                    }
                                    offers.Add(savedBeanClass);
                                }
                            }
                            // 钻石
                            if (dataNode.TryGetValue("diamond", out freeNode))
                            {
                                for (int i = 0; i < freeNode.Count; ++i)
                                {
                                    JsonData node = freeNode[i];
                                    var savedBeanClass = new ShopOffer();
                                    savedBeanClass.Item = new HeroRecord();
                                    savedBeanClass.Item.Hero = RewardType.diamond;
                                    if (node.TryGetValue("id", out JsonData childNode))
                                    {
                                        int id = (int)childNode;
                                        savedBeanClass.Id = id;
                                    }
                                    if (node.TryGetValue("cnt", out childNode))
                                    {
                                        int cnt = (int)childNode;
                                        savedBeanClass.Item.Level = cnt;
                                    }
                                    if (node.TryGetValue("price", out childNode))
                                    {
                                        int price = (int)childNode;
                                        // price is divided by 100 as a float, so 599 becomes 5.99.
                                        // Diamond and gold costs are not read for these entries.
                                        savedBeanClass.Price = (float)price / 100;
                                    }
                                    offers.Add(savedBeanClass);
                                }
                            }
                            // 兑换劵
                            if(dataNode.TryGetValue("ticket",out freeNode))
                            {
                                for(int i = 0;i < freeNode.Count;++i)
                                {
                                    JsonData node = freeNode[i];
                                    var savedBeanClass = new ShopOffer();
                                    savedBeanClass.Item = new HeroRecord();
                                    // Tickets are credited by their cnt through AddTicket when
                                    // bought.
                                    savedBeanClass.Item.Hero = RewardType.DailyChallengeTicket;
                                    if (node.TryGetValue("id", out JsonData childNode))
                                    {
                                        int id = (int)childNode;
                                        savedBeanClass.Id = id;
                                    }
                                    if (node.TryGetValue("cnt", out childNode))
                                    {
                                        int cnt = (int)childNode;
                                        savedBeanClass.Item.Level = cnt;
                                    }
                                    if (node.TryGetValue("diamond",out childNode))
                                    {
                                        int diamond = (int)childNode;
                                        savedBeanClass.Diamonds = diamond;
                                    }
                                    offers.Add(savedBeanClass);
                                }
                                
                            }

                            if (dataNode.TryGetValue("sign", out JsonData signNode))
                            {
                                string sign = signNode.ToString();
                                // The sign is written to PlayerPrefs only when it has changed.
                                // Save flushes it so it survives a restart and is sent with the
                                // next list request.
                                if (!sign.Equals(shopSign))
                                {
                                    PlayerPrefs.SetString("ShopSign", sign);
                                    PlayerPrefs.Save();
                                    shopSign = sign;
                                }
                            }
                            // Stamping the server time here is what lets NeedsRefresh serve this
                            // list until the server's day of month changes.
                            lastUpdateTime = ServerSettings.ServerTime;
                            if(!hasFetched)
                                hasFetched = true;
                            // The callback runs before HasListLoaded is set and before
                            // isRequesting is cleared. Inside it, HasListLoaded is still false on
                            // the first load.
                            callback?.Invoke(offers);
                        }

                        HasListLoaded = true;
                    }
                    isRequesting = false;
                },(error) =>
                {
                    // A transport failure shows a tap-to-close toast. The cache and hasFetched are
                    // untouched, so a later call can send the request again.
                    Toast.Create("请检查网络", null).CloseOnTouch = true;
                    isRequesting = false;
                });
        }

        public bool NeedsRefresh()
        {
            if(!hasFetched)
            {
                return true;
            }

            // Only the day of month is compared. A last update on day 3 and a server time on day 4
            // give 1, so a refresh is due; any later time on day 3 gives 0.
            if(ServerSettings.ServerTime.Day - lastUpdateTime.Day != 0)
            {
                return true;
            }

            return false;
        }

        private ShopOffer FindOffer(int offerId)
        {
            // A linear scan that returns the first offer with that Id, or null when the current
            // list has none, for example after a refresh dropped it.
            for(int i =0;i<offers.Count;++i)
            {
                if(offers[i].Id == offerId)
                {
                    return offers[i];
                }
            }
            return null;
        }


        /// <summary>
        /// 购买商品
        /// </summary>
        public void BuyItem(int itemId,Action<List<HeroRecord>> callback)
        {
            // A second purchase started while one is pending is dropped without calling its
            // callback.
            if (isBuying)
                return;
            isBuying = true;
            string url = "store/buy";
            Dictionary<string, string> dicPost = new Dictionary<string, string>();
            dicPost.Add("session", LoginManager.Session);
            // The sign is sent even when it is empty, unlike in RequestList.
            dicPost.Add("sign", shopSign);
            dicPost.Add("id", itemId.ToString());
            HttpClient.PostJson(url, dicPost)
                .Then((response) =>
                {
                    // On a nonzero error nothing changes locally and the callback is not called.
                    if ((int)response["error"] != 0)
                    {
                        Debug.LogError(response["error"]);
                    }
                    else
                    {
                        // The offer is looked up only after the reply arrives. If the list no
                        // longer holds this id, no local stock or currency update happens, but the
                        // callback still runs with null.
                        var savedBeanClass = FindOffer(itemId);
                        List<HeroRecord> bns = null;
                        var playerModel = ModuleLocator.Get<PlayerData>();
                        bool isDispatchedGold = false;
                        if (savedBeanClass != null && response.TryGetValue("data",out JsonData dataNode))
                        {
                            // Box offers, Sequence 0 or 1, take their rewards from the reply
                            // through ParseRewards. Only this path makes the callback's list
                            // non-null.
                            if (savedBeanClass.Sequence >= 0)    // 宝箱
                            {
                                bns = playerModel.ParseRewards(dataNode);
                            }
                            else
                            {
                                // For other offers, a positive gold amount in the reply is
                                // credited at once and written into Item.Level. The flag then
                                // keeps GrantOffer from also adding the offer's own amount.
                                // Example: a reply with gold 200 adds 200 and skips GrantOffer.
                                if(dataNode.TryGetValue("gold",out JsonData saleGold))
                                {
                                    int amount = (int)saleGold;
                                    if(amount > 0)
                                    {
                                        playerModel.AddGold(amount);
                                        savedBeanClass.Item.Level = amount;
                                        isDispatchedGold = true;
                                    }
                                }
                            }
                        }

                        // 信息消耗
                        if (savedBeanClass != null)
                        {
                            // Stock is counted down locally and never goes below 0: 3 becomes 2,
                            // and 0 stays 0.
                            if (savedBeanClass.RemainingClaims > 0)
                            {
                                savedBeanClass.RemainingClaims--;
                            }

                            // 消耗
                            if(savedBeanClass.Diamonds > 0)
                            {
                                // Prices are deducted locally with negative adds once the server
                                // has accepted the purchase. An offer with Gold 500 calls
                                // AddGold(-500).
                                playerModel.AddDiamond(-savedBeanClass.Diamonds);
                            }
                            if(savedBeanClass.Gold > 0)
                            {
                                playerModel.AddGold(-savedBeanClass.Gold);
                            }

                            // Only offers with Sequence -1 are granted from their own Item; boxes
                            // were handled through ParseRewards above. Example: a hero offer with
                            // HeroId 7 and Level 10 ends in AddHeroPart(7, 10).
                            if (savedBeanClass.Sequence == -1 && !isDispatchedGold)   // 无类型的为道具礼包
                            {
                                GrantOffer(savedBeanClass);
                            }
                        }
                        // 回调
                        callback?.Invoke(bns);
                    }
                    // The flag is cleared only after the callback has run, so a purchase started
                    // from inside the callback is dropped.
                    isBuying = false;
                }, (error) =>
                {
                    Toast.Create("请检查网络", null).CloseOnTouch = true;
                    isBuying = false;
                });
        }

        private void GrantOffer(ShopOffer offer)
        {
            var playerModel = ModuleLocator.Get<PlayerData>();
            // Level carries the amount and HeroId the target id, as set while parsing the list.
            int amount = offer.Item.Level;
            int id = offer.Item.HeroId;
            // Scroll types pass only the id, part types pass only the amount, and hero passes
            // both. A RewardType not listed here grants nothing.
            switch(offer.Item.Hero)
            {
                case RewardType.gold:
                    playerModel.AddGold(amount);
                    break;
                case RewardType.diamond:
                    playerModel.AddDiamond(amount);
                    break;
                case RewardType.DoubleBoxCoin:
                    playerModel.AddDoubleNormalBoxCoin(amount);
                    break;
                case RewardType.hero:
                    playerModel.AddHeroPart(id, amount);
                    break;
                case RewardType.weapon:
                    playerModel.AddWeaponParts(amount);
                    break;
                case RewardType.ornament:
                    playerModel.AddOrnamentParts(amount);
                    break;
                case RewardType.component:
                    playerModel.AddComponentParts(amount);
                    break;
                case RewardType.weaponScroll:
                    playerModel.AddWeaponCard(id);
                    break;
                case RewardType.ornamentScroll:
                    playerModel.AddOrnamentCard(id);
                    break;
                case RewardType.componentScroll:
                    playerModel.AddComponentCard(id);
                    break;
                case RewardType.DailyChallengeTicket:
                    playerModel.AddTicket(amount);
                    break;
            }
        }
    }
}
