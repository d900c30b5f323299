using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>
    /// The basement, where a player with task 1 done and no run in progress picks the hero for the next run.
    /// </summary>
    [Collection("Engine")]
    public class BasementTests
    {
        [Fact]
        public void AHeroPickedInTheBasementIsTheOneThePortalTakesIntoTheNewRun()
        {
            try
            {
                PlayerData player = GameSceneSetup.SignedIn();
                player.UpdateTaskProgress(1, 1);
                Engine.RunUntil(() => player.HasFirstAchievementProgress(), 30);
                SceneManager.LoadScene("Game");
                Engine.RunUntil(() => BasementController.Instance != null && MapSystem.Instance2.Maps.RoomConfigs?.Count == 1, 60);
                Engine.RunFrames(5);

                // No hero is out yet: the player taps hero 1's figure and the selection window opens.
                Assert.Null(GameController.Instance.HeroEntity);
                Assert.Equal(0, player.ExtraCounter);
                SelectHero figure = BasementController.Instance.transform.Find("Hero/Hero1").GetComponent<SelectHero>();
                figure.TapHero();
                Engine.Step();
                var window = (SelectHeroWindow)Singleton<WindowManager>.Instance.CurrentWindow;
                Assert.Equal("hero_1", window.HeroName);
                window.OnSelectClicked();

                // The hero stands at the free point nearest its figure, which hides; SpawnHero keeps its id for the next run.
                Unit2 hero = GameController.Instance.HeroEntity;
                Assert.Equal(1, hero.Rank);
                Assert.Equal(1, player.ExtraCounter);
                Assert.True(Vector3.Distance(figure.transform.position, hero.GetController().transform.position) < 0.5f);
                Assert.False(figure.gameObject.activeSelf);

                // The hero picks up the portal: the run starts at the server, the hero walks in and chapter 1-0 loads.
                Engine.RunFrames(5);
                BasementController.Instance.transform.Find("protal").GetComponent<Protal>().OnPickUp(hero.GetController());
                Assert.True(Engine.RunUntil(() => MapSystem.Instance2.ChapterIndex == 1 && MapSystem.Instance2.Maps.RoomCount > 1, 600));
                Assert.True(BasementController.Instance == null);
                Assert.Same(hero, GameController.Instance.HeroEntity);
            }
            finally
            {
                GameSceneSetup.End();
            }
        }
    }
}
