/*
 * Drives the title scenes frame by frame through Engine: the warning scene hands over to Loading,
 * the hero selection loads Game, and the full path from Loading taps the login, start, code and
 * account buttons. Scenes are registered as builders before each SceneManager.LoadScene, and each
 * test starts from EngineSetup.Fresh.
 */
using System.Reflection;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Rebellion.Tests
{
    [Collection("Engine")]
    public class TitleFlowTests
    {
        [Fact]
        public void WarningScreenOpensTheLoadingSceneAfterSixSeconds()
        {
            EngineSetup.Fresh();
            Engine.RegisterScene("Warning", () => new GameObject("Warning").AddComponent<WarningScene>());
            Engine.RegisterScene("Loading", () => new GameObject("LoadingRoot"));
            SceneManager.LoadScene("Warning");

            // After 300 frames the scene must still be Warning; the next 120 frames must bring
            // Loading, and the Warning object goes with its scene.
            Engine.RunFrames(300);
            Assert.Equal("Warning", SceneManager.GetActiveScene().name);

            Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Loading", 120));
            Assert.Null(GameObject.Find("Warning"));
        }

        [Fact]
        public void ChoosingAHeroLoadsTheGameScene()
        {
            EngineSetup.Fresh();
            Engine.RegisterScene("Select", () => new GameObject("Selection").AddComponent<HeroSelection>());
            Engine.RegisterScene("Game", () => new GameObject("GameRoot"));
            SceneManager.LoadScene("Select");
            // One step so the Select scene is built before FindObjectOfType looks for its
            // HeroSelection.
            Engine.Step();

            Object.FindObjectOfType<HeroSelection>().OnHeroSelected(1);
            // One more step lets the scene load take effect before the active scene is checked.
            Engine.Step();

            Assert.Equal("Game", SceneManager.GetActiveScene().name);
        }

        /// <summary>
        /// The title screen as a new player taps through it: the login window's guest button and the popup's OK, Start,
        /// then the code panel that the server's test check opens, its confirm button, and the account button.
        /// </summary>
        [Fact]
        public void TheTitleScreensButtonsSignInStartAndSendTheTypedCode()
        {
            try
            {
                EngineSetup.Fresh();
                // Clearing the static profile and the game modules makes the login start as a new
                // player's.
                typeof(PlayerProfile).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                EngineSetup.UnregisterGameModules();
                // A new GameServer is set as current, so its state does not come from an earlier
                // test.
                GameServer.Current = new GameServer();
                HttpClient.Instance.SetUrl("http://localhost/api");
                Engine.RegisterScene("Loading", Program.BuildFirstScene);
                Engine.RegisterScene("StartScene", Program.BuildStartScene);
                Engine.RegisterScene("Game", () => { });
                SceneManager.LoadScene("Loading");
                WindowManager windows = Singleton<WindowManager>.Instance;
                Assert.True(Engine.RunUntil(() => windows.CurrentWindow is LoginUI, 200));

                Tap(windows.CurrentWindow.transform, "Buttons/Button0");
                Tap(Object.FindObjectOfType<Popup>().transform, "Panel/Buttons/Button1");
                Transform launcher = Object.FindObjectOfType<Launcher>().transform;
                // The start button shows once the login is done, with no window left open.
                Assert.True(Engine.RunUntil(() => launcher.Find("Panel/HonrizontalLayout/StartButton").gameObject.activeSelf, 60));
                Assert.True(ModuleLocator.Get<LoginManager>().IsLoggedIn);
                Assert.Null(windows.CurrentWindow);

                // The server's test check refuses the start and asks for a code; the typed code is sent with the check.
                Tap(launcher, "Panel/HonrizontalLayout/StartButton");
                GameObject codePanel = launcher.Find("Panel/InputCodePanel").gameObject;
                Assert.True(Engine.RunUntil(() => codePanel.activeSelf, 30));
                codePanel.transform.Find("InputField").GetComponent<InputField>().text = "RB-7";
                // Invoked without Tap, so the panel can be seen to hide at once, before a frame
                // runs; it then shows again within 30 frames while the scene stays StartScene.
                launcher.Find("Panel/InputCodePanel/ConfirmButton").GetComponent<Button>().onClick.Invoke();
                Assert.False(codePanel.activeSelf);
                Assert.True(Engine.RunUntil(() => codePanel.activeSelf, 30));
                Assert.Equal("StartScene", SceneManager.GetActiveScene().name);

                Tap(launcher, "Panel/RightTop/AccountButton");
                Assert.IsType<LoginUI>(windows.CurrentWindow);
            }
            finally
            {
                GameSceneSetup.End();
            }
        }

        /// <summary>
        /// Presses a button by invoking its onClick and then advances one frame, so whatever the
        /// click starts has run before the caller checks.
        /// </summary>
        private static void Tap(Transform root, string path)
        {
            root.Find(path).GetComponent<Button>().onClick.Invoke();
            Engine.Step();
        }
    }
}
