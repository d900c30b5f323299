/*
 * Each test signs in a guest account (or starts only the server) with the account's modules
 * registered, then drives one meta job through the same client calls a window would make, stepping
 * the engine until the reply's callback has run. Server-side state is set before sign-in through
 * the setup lambda passed to GuestAccount.SignIn, and checked afterwards on both the client's
 * PlayerData and GuestAccount.Account. A fresh sign-in starts at 1000 gold and 100 diamonds, the
 * baseline from which every later cost in these tests is traced.
 */
using System.Collections.Generic;
using System.Linq;
using GameServerStandIn;
using UnityEngine;
using Xunit;
using Guide = Rebellion.GameGuide.GameGuide;

namespace Rebellion.Tests
{
    /// <summary>
    /// One test a meta job: the account's modules as GameManager registers them, signed in on the
    /// game server stand-in, driven by the calls that the windows make.
    /// </summary>
    [Collection("Engine")]
    public class MetaJobTests
    {
        [Fact]
        public void ALoginLoadsTheAccountThatTheTitleScreenWaitsFor()
        {
            PlayerData player = GuestAccount.SignIn();

            Assert.True(player.IsAllDataLoaded());
            Assert.Equal(1000, player.Gold);
            Assert.Equal(100, player.Diamond);
        }

        [Fact]
        public void AWindowOpensOverAMaskAndClosesWithIt()
        {
            GuestAccount.StartServer();
            var canvas = new GameObject("Canvas");
            WindowId? closed = null;
            // The callback records which window closed, so the test can tell the close ran through
            // the manager and not just destroyed the object.
            Singleton<WindowManager>.Instance.CloseCallback = id => closed = id;

            GameObject opened = Singleton<WindowManager>.Instance.OpenWindow(WindowId.Setting, canvas.transform, 0.5f);
            Assert.Same(opened.GetComponent<WindowBase>(), Singleton<WindowManager>.Instance.CurrentWindow);
            // Two children: the window itself and the mask opened under it; closing must remove
            // both.
            Assert.Equal(2, canvas.transform.childCount);
            Singleton<WindowManager>.Instance.CloseCurrentWindow();
            // One engine step lets the close finish before the callback, the current window and
            // the canvas children are checked.
            Engine.Step();
            // WindowManager is a shared singleton, so the callback is cleared before the asserts
            // can throw and leave it writing into this test's local.
            Singleton<WindowManager>.Instance.CloseCallback = null;

            Assert.Equal(WindowId.Setting, closed);
            Assert.Null(Singleton<WindowManager>.Instance.CurrentWindow);
            Assert.Equal(0, canvas.transform.childCount);
        }

        [Fact]
        public void CollectedWeaponsAndAbilitiesStayCollectedOnTheNextStart()
        {
            GuestAccount.SignIn();
            // A new GameSessionManager is registered so the archive flag checked at the end starts
            // from this test, not from earlier ones.
            ModuleLocator.Unregister<GameSessionManager>(); ModuleLocator.Register(new GameSessionManager());
            var collections = new CollectionManager();

            collections.AddWeapon(11000);
            collections.AddAbility("ability_fire");
            // A second CollectionManager made after the adds reads only what the first one saved,
            // as the game would on its next start.
            var nextStart = new CollectionManager();

            Assert.True(nextStart.HasWeapon(11000));
            Assert.True(nextStart.HasAbility("ability_fire"));
            Assert.False(nextStart.HasWeapon(11001));
            // Collecting a weapon or ability also sets this flag on the session's archive.
            Assert.True(ModuleLocator.Get<GameSessionManager>().Archive.useWeaponAbility);
        }

        [Fact]
        public void TheForgeBuildsForGoldAndPartsAtTheItemsQualityPrice()
        {
            // Weapon 11002 (quality 1, unlocked from the start: UnlockType 0) is built for upgrade.json's first
            // forge column: 100 gold and 5 weapon parts.
            PlayerData player = GuestAccount.SignIn(server => GuestAccount.Account.Parts["weapon"] = 5);
            bool unlocked = false, built = false;

            // An id in no table, and an unlock of an item unlocked already, are refused.
            player.UnlockSmithyItem(0, 99999, () => unlocked = true);
            player.UnlockSmithyItem(0, 11002, () => unlocked = true);
            // Three frames give both requests time to be answered; neither callback runs.
            Engine.RunFrames(3);
            Assert.False(unlocked);
            // The build is only accepted while this flag is set.
            player.IsSmithyBuildPending = true;
            player.BuildSmithyItem(0, 11002, () => built = true);
            Engine.RunUntil(() => built, 10);

            // 1000 - 100 = 900 gold and 5 - 5 = 0 parts; diamonds are untouched and the pending
            // flag is cleared once the build succeeds.
            Assert.Equal(900, player.Gold);
            Assert.Equal(0, player.WeaponParts);
            Assert.Equal(100, player.Diamond);
            Assert.False(player.IsSmithyBuildPending);

            // No parts are left: the next build is refused.
            built = false;
            player.IsSmithyBuildPending = true;
            player.BuildSmithyItem(0, 11002, () => built = true);
            Engine.RunFrames(3);
            Assert.False(built);
            // The refused build charged nothing on the server either.
            Assert.Equal(900, GuestAccount.Account.Gold);
        }

        [Fact]
        public void HeroAndPetUpgradesSpendGoldAndRaiseTheLevel()
        {
            // The lambda edits the server's account before sign-in, so the client loads hero
            // 10001, its 5 parts and pet 3001 at level 1.
            PlayerData player = GuestAccount.SignIn(server =>
            {
                GuestAccount.Account.Heroes[10001] = 1;
                GuestAccount.Account.HeroParts[10001] = 5;
                GuestAccount.Account.Pets[3001] = 1;
            });
            Assert.Equal(100, player.FindPetById(3001).SkillIds[1]);
            int done = 0;

            // The upgrades are sent one after the other, each waiting for its own callback, so the
            // second starts from the first's gold.
            player.UpgradeHero(10001, () => done++);
            Engine.RunUntil(() => done == 1, 10);
            player.UpgradePet(3001, () => done++);
            Engine.RunUntil(() => done == 2, 10);

            Assert.Equal(2, player.FindHeroById(10001).Level);
            Assert.Equal(2, player.FindPetById(3001).Level);
            // Both upgrades together take 200 of the 1000 gold, on the client and on the server
            // alike, and the hero's 5 parts are used up.
            Assert.Equal(800, player.Gold);
            Assert.Equal(800, GuestAccount.Account.Gold);
            Assert.Equal(0, player.HeroPartsCounts[10001]);
        }

        [Fact]
        public void SelectingAPetMakesItTheOneInUse()
        {
            PlayerData player = GuestAccount.SignIn(server =>
            {
                GuestAccount.Account.Pets[3001] = 1;
                GuestAccount.Account.Pets[3002] = 1;
                GuestAccount.Account.SelectedPet = 3001;
            });
            Assert.Equal(3001, player.FindSelectedPet().HeroId);
            bool selected = false;

            player.SelectPet(3002, () => selected = true);
            Engine.RunUntil(() => selected, 10);

            Assert.Equal(3002, player.FindSelectedPet().HeroId);
            Assert.False(player.FindPetById(3001).IsUnlocked);
            Assert.Equal(3002, GuestAccount.Account.SelectedPet);
        }

        [Fact]
        public void ADailyChallengeTakesItsEntryAndScoresTheRoomsCleared()
        {
            PlayerData player = GuestAccount.SignIn();
            // The server's factors come back through LoadSeed unchanged.
            GuestAccount.Server.ChallengeFactors = new[] { 3, 7 };
            var challenge = ModuleLocator.Get<ChallengeClient>();
            int[] factors = null;
            bool started = false;
            int score = -1;
            bool record = false;

            challenge.LoadSeed((seed, f) => factors = f);
            Engine.RunUntil(() => factors != null, 10);
            // With no ticket, the entry is taken in diamonds: 100 becomes 90.
            challenge.StartGame(() => started = true);
            Engine.RunUntil(() => started, 10);
            Assert.Equal(90, player.Diamond);
            // The result of the run is scored by the server; the callback hands back a score of 3,
            // flagged as a record.
            challenge.EndChallenge("[12,15,20]", "[3,2,1]", 47f, "", (normal, gold, s, time, isRecord) => { score = s; record = isRecord; });
            Engine.RunUntil(() => score >= 0, 10);

            Assert.Equal(new[] { 3, 7 }, factors);
            Assert.Equal(3, score);
            Assert.True(record);
        }

        [Fact]
        public void TheGuideShowsItsDialogAndStepsToTheEnd()
        {
            try
            {
                // A first run: with no task 1 progress, the Game scene's GameController loads the shipped guide canvas and starts it.
                PlayerData player = GameSceneSetup.SignedIn();
                UnityEngine.SceneManagement.SceneManager.LoadScene("Game");
                // Waits until the guide exists and has dequeued at least one operator, so the
                // dialog has been popped before it is read.
                Assert.True(Engine.RunUntil(() => Guide.Instance != null && Guide.Instance.GetDequeueOperators<Rebellion.GameGuide.GuideOperator>().Count > 0, 60));
                Guide guide = Guide.Instance;
                var text = guide.Dialog.GetComponent<UnityEngine.UI.Text>();
                Assert.Equal("guide_move", text.text);
                Assert.Equal(Guide.GuideState.Running, guide.State);

                // Ninety frames carry the guide through its wait; the dialog text is cleared and
                // the state reaches End.
                Engine.RunFrames(90);
                Assert.Null(text.text);
                Assert.Equal(Guide.GuideState.End, guide.State);
                Assert.Equal(new[] { "PopDialog", "WaitForTime", "HideDialog" },
                    guide.GetDequeueOperators<Rebellion.GameGuide.GuideOperator>().Select(op => op.GetKey()));
                // The finished guide records task 1.
                Assert.Equal(1, player.GetAchievementValues()[1]);
            }
            finally
            {
                // The Game scene is torn down even when an assert fails, so later tests in the
                // collection start without it.
                GameSceneSetup.End();
            }
        }
    }
}
