using Xunit;

namespace Rebellion.Tests
{
    [Collection("Engine")]
    public class GameSceneTests
    {
        [Fact]
        public void Loading_Game_for_a_new_run_spawns_the_hero_into_GameController()
        {
            try
            {
                // The start to a signed-in guest who has done the guide, played hero 10001 and tapped Again; then the
                // "Game" load that Launcher makes.
                GameSceneSetup.NewRun();

                Assert.NotNull(GameController.Instance);
                Assert.NotNull(GameController.Instance.PlayerHeroEntity);
                Assert.Equal(10001, GameController.Instance.HeroEntity?.Rank);
                Assert.False(ModuleLocator.Get<GameSessionManager>().IsSessionBusy);
                // StartNewGame went on to GameController.LoadChapter(1, 0), which had MapSystem build chapter 1-0.
                Assert.Equal(1, MapSystem.Instance2.ChapterIndex);
                Assert.True(MapSystem.Instance2.Maps.RoomCount > 0);
            }
            finally
            {
                GameSceneSetup.End();
            }
        }
    }
}
