using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Rebellion.Tests
{
    [Collection("Engine")]
    public class TitleFlowTests
    {
        [Fact]
        public void WarningScreenOpensTheLoadingSceneAfterSixSeconds()
        {
            P3Setup.Fresh();
            Engine.RegisterScene("Warning", () => new GameObject("Warning").AddComponent<WarningScene>());
            Engine.RegisterScene("Loading", () => new GameObject("LoadingRoot"));
            SceneManager.LoadScene("Warning");

            Engine.RunFrames(300);
            Assert.Equal("Warning", SceneManager.GetActiveScene().name);

            Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Loading", 120));
            Assert.Null(GameObject.Find("Warning"));
        }

        [Fact]
        public void ChoosingAHeroLoadsTheGameScene()
        {
            P3Setup.Fresh();
            Engine.RegisterScene("Select", () => new GameObject("Selection").AddComponent<HeroSelection>());
            Engine.RegisterScene("Game", () => new GameObject("GameRoot"));
            SceneManager.LoadScene("Select");
            Engine.Step();

            Object.FindObjectOfType<HeroSelection>().OnHeroSelected(1);
            Engine.Step();

            Assert.Equal("Game", SceneManager.GetActiveScene().name);
        }
    }
}
