/*
 * Each test drives one refusal or error path of the shop, achievements, daily challenge, upgrades,
 * forge and gamble, and checks that the refused call leaves gold, items and state as they were on
 * the client and the server. Requests are answered on later frames, so each call is followed by
 * stepping the engine before asserting. The default sign-in gives 1000 gold and 100 diamonds, the
 * numbers every cost below is traced from.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>
    /// The rules and error paths that the meta jobs rest on: what the server refuses costs
    /// nothing, a request that fails can be sent again, and each guard drops what it should.
    /// </summary>
    [Collection("Engine")]
    public class MetaRuleTests
    {
        [Fact]
        public void AShopListThatFailsOfflineCanBeFetchedOnceTheServerAnswers()
        {
            GuestAccount.SignIn();
            var canvas = new GameObject("UICanvas");
            // The tag is what lets the failed request find this canvas and place its child there.
            canvas.tag = "UICanvas";
            // The first request goes to a base URL that gets no answer, so the list stays null and
            // one child appears on the tagged canvas.
            HttpClient.Instance.SetUrl("https://api.example/api");
            var shop = new ShopManager2();
            List<ShopOffer> offers = null;

            shop.RequestList(list => offers = list);
            Engine.RunFrames(5);
            Assert.Null(offers);
            Assert.Equal(1, canvas.transform.childCount);

            // Pointed back at the server, the same ShopManager2 fetches the list, so the failure
            // left nothing blocking a retry.
            HttpClient.Instance.SetUrl("http://localhost/api");
            shop.RequestList(list => offers = list);
            Engine.RunUntil(() => offers != null, 10);
            Assert.True(shop.HasListLoaded);
        }

        [Fact]
        public void TheShopListIsFetchedOnceADay()
        {
            GuestAccount.SignIn();
            var shop = ModuleLocator.Get<ShopManager2>();
            List<ShopOffer> first = null, second = null;
            shop.RequestList(list => first = list);
            Engine.RunUntil(() => first != null, 10);

            // The server's offers are emptied; the second request still returns the same list
            // object, so no refetch happened within the day.
            GuestAccount.Server.Offers.Clear();
            shop.RequestList(list => second = list);

            Assert.False(shop.NeedsRefresh());
            Assert.Same(first, second);
            Assert.Contains(second, o => o.Id == 31);
        }

        [Fact]
        public void ASoldOutOfferIsRefusedAndChargesNothing()
        {
            PlayerData player = GuestAccount.SignIn();
            var shop = ModuleLocator.Get<ShopManager2>();
            List<ShopOffer> offers = null;
            shop.RequestList(list => offers = list);
            Engine.RunUntil(() => offers != null, 10);
            int bought = 0;

            // Hero offer 11: 5 parts of hero 10001 for 300 gold, one in stock.
            shop.BuyItem(11, rewards => bought++);
            // The second buy must be dropped on the client, or it would reach the server as a
            // second purchase.
            shop.BuyItem(11, rewards => bought++);   // dropped: the first buy is still in flight
            Engine.RunFrames(5);
            shop.BuyItem(11, rewards => bought++);   // sold out
            Engine.RunFrames(5);

            Assert.Equal(1, bought);
            // One buy at 300: 1000 - 300 = 700 gold, and the hero's 5 parts arrive.
            Assert.Equal(700, player.Gold);
            Assert.Equal(5, player.HeroPartsCounts[10001]);
            Assert.Equal(0, offers.Find(o => o.Id == 11).RemainingClaims);
        }

        [Fact]
        public void AnAchievementBelowItsCountCannotBeClaimed()
        {
            PlayerData player = GuestAccount.SignIn();
            bool saved = false;
            // Progress 1 is saved for achievement 19, which leaves it in NoReceive, so the claim
            // below is refused.
            player.SetAchievements(new Dictionary<int, int> { { 19, 1 } }, () => saved = true);
            Engine.RunUntil(() => saved, 10);
            Assert.Equal(AchievementState.NoReceive, AchievementManager.Instance.GetStatus(19));
            bool claimed = false;

            player.ReceiveAchievement(19, (gold, diamond) => claimed = true);
            Engine.RunFrames(5);

            Assert.False(claimed);
            // Gold stays at the sign-in 1000 and the state stays NoReceive.
            Assert.Equal(1000, player.Gold);
            Assert.Equal(AchievementState.NoReceive, AchievementManager.Instance.GetStatus(19));
        }

        [Fact]
        public void ADailyChallengeTakesATicketFirstAndNeedsATicketOrDiamonds()
        {
            PlayerData player = GuestAccount.SignIn(server => GuestAccount.Account.Ticket = 1);
            Assert.Equal(1, player.Ticket);
            var challenge = ModuleLocator.Get<ChallengeClient>();
            int starts = 0;

            // The ticket is spent first, so diamonds stay at 100.
            challenge.StartGame(() => starts++);
            Engine.RunFrames(5);
            Assert.Equal(1, starts);
            Assert.Equal(0, player.Ticket);
            Assert.Equal(100, player.Diamond);

            // Only the server's diamonds drop to 5, too few for an entry without a ticket: the
            // start is refused and the client's copy stays at 100.
            GuestAccount.Account.Diamond = 5;
            challenge.StartGame(() => starts++);
            Engine.RunFrames(5);
            Assert.Equal(1, starts);
            Assert.Equal(100, player.Diamond);
        }

        [Fact]
        public void AnUpgradeWithoutEnoughGoldLeavesTheLevel()
        {
            PlayerData player = GuestAccount.SignIn(server =>
            {
                GuestAccount.Account.Pets[3001] = 1;
                GuestAccount.Account.Gold = 50;
            });
            bool upgraded = false;

            // 50 gold is too little for the upgrade, so neither the level nor the gold moves.
            player.UpgradePet(3001, () => upgraded = true);
            Engine.RunFrames(5);

            Assert.False(upgraded);
            Assert.Equal(1, player.FindPetById(3001).Level);
            Assert.Equal(50, player.Gold);
        }

        [Fact]
        public void TheForgeBuildsOnlyWhileABuildIsPending()
        {
            PlayerData player = GuestAccount.SignIn();
            bool built = false;

            // IsSmithyBuildPending was never set, so the build is dropped before anything is
            // charged.
            player.BuildSmithyItem(0, 11001, () => built = true);
            Engine.RunFrames(5);

            Assert.False(built);
            Assert.Equal(1000, GuestAccount.Account.Gold);
        }

        [Fact]
        public void AnEmptyDrawStillCostsGoldAndNeverShowsThreeEqualSymbols()
        {
            PlayerData player = GuestAccount.SignIn();
            GuestAccount.Server.GamblePrizes = new List<KeyValuePair<string, int>> { new KeyValuePair<string, int>("empty", 0) };
            bool answered = false;
            HeroRecord reward = new HeroRecord();

            // The reward is first set to a non-null record so the null check below proves the
            // callback handed back null.
            player.Gamble(r => { answered = true; reward = r; });
            Engine.RunUntil(() => answered, 10);

            Assert.Null(reward);
            // The empty draw still costs its 100 gold.
            Assert.Equal(900, player.Gold);
            var draw = Singleton<WindowManager>.Instance.OpenWindow(WindowId.LuckyDraw, null).GetComponent<LuckyDrawUI>();
            for (int i = 0; i < 20; i++)
            {
                // With no reward, the draw's three symbols are rolled twenty times and must never
                // all be equal.
                int[] symbols = draw.CalLuckyDrawArray(null);
                Assert.False(symbols[0] == symbols[1] && symbols[1] == symbols[2]);
            }
        }
    }
}
