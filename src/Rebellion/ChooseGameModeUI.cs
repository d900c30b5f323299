/*
 * Lets the player pick Normal or Hard. The choice is written to the game controller, and a new
 * game is started through the session manager. Only when that manager calls back does the window
 * raise ModeChosen and close. The Hard button stays disabled unless IsMedalFiftyAwarded returns
 * true.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Rebellion
{
    public class ChooseGameModeUI : WindowBase
    {
        private Button hardButton;

        private void Start()
        {
            hardButton = transform.Find("Buttons/HardButton").GetComponent<Button>();
            if (!ModuleLocator.Get<PlayerData>().IsMedalFiftyAwarded())
            {
                hardButton.interactable = false;
            }
        }

        public void ClickNormal()
        {
            GameController.Instance.GameMode = GameMode.Normal;
            StartGame();
        }

        public void ClickHard()
        {
            GameController.Instance.GameMode = GameMode.Hard;
            StartGame();
        }

        private void StartGame()
        {
            ModuleLocator.Get<GameSessionManager>().StartNewGame(OnGameStarted);
        }

        public event Action ModeChosen;

        private void OnGameStarted()
        {
            ModeChosen?.Invoke();
            CloseWindow();
        }
    }
}
