/*
 * A revive window with a five-second real-time countdown that starts each time it is enabled. If
 * the countdown reaches zero, the window closes and game over is shown. In Daily mode, the daily
 * challenge is first finished as a failure. The soul button spends diamonds through a server
 * revival request. The video button revives at once. Both paths restore time scale 1, spawn the
 * hero from the saved data at the stored position, reattach HeroUnit and point the camera at it.
 * SetSave must be called before either revive path.
 */
using DG.Tweening;
using Promises;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
    public class RespawnUI : WindowBase
    {
        private const int CountDownSeconds = 5;

        private Text countDownText;

        private int remainingSeconds;

        private DataBundle saveData;

        private Unit2 heroUnit;

        private Vector3 spawnPosition;

        private Unit2 hero;

        private Camera mainCamera;

        private Text soulCostText;

        private void Awake()
        {
            countDownText = base.transform.Find("Panel/CountDown").GetComponent<Text>();
            mainCamera = Camera.main;
            soulCostText = base.transform.Find("Panel/SoulButton/Text").GetComponent<Text>();
        }

        private void OnEnable()
        {
            // Each enable restarts the countdown from 5 and shows the current cost.
            remainingSeconds = 5;
            countDownText.text = remainingSeconds.ToString();
            StartCoroutine(CountDownRoutine());
            soulCostText.text = ServerSettings.ItemCount.ToString();
        }

        public void SetSave(DataBundle save, Unit2 unit, Vector3 position)
        {
            saveData = save;
            heroUnit = unit;
            spawnPosition = position;
        }

        public void SetHero(Unit2 unit)
        {
            hero = unit;
        }

        public void OnSoulClicked()
        {
            // ServerSettings.ItemCount is both the diamond price compared here and the cost shown
            // on the button.
            if (ModuleLocator.Get<PlayerData>().Diamond >= ServerSettings.ItemCount)
            {
                // Stops the countdown so it cannot reach game over while the revival request is
                // pending.
                StopAllCoroutines();
                ModuleLocator.Get<GameSessionManager>().RequestRevival(delegate
                {
                    CloseWindow();
                    Time.timeScale = 1f;
                    HeroCmp component = UnitSpawnMgr.Instance.SpawnHero(saveData, spawnPosition, showSpawnAnim: true).GetComponent<HeroCmp>();
                    component.HeroUnit = heroUnit;
                    mainCamera.GetComponent<CameraController>().FollowTarget = component.CameraLookAt;
                    Singleton<SoundManager>.Instance.PlayThrottled(9041, component.transform.position, false);
                });
            }
            else
            {
                // Shows an auto-hiding toast telling the player they do not have enough diamonds.
                Toast.Create("钻石不足").AutoHide = true;
            }
        }

        public void OnVideoClcied()
        {
            CloseWindow();
            Time.timeScale = 1f;
            HeroCmp component = UnitSpawnMgr.Instance.SpawnHero(saveData, spawnPosition, showSpawnAnim: true).GetComponent<HeroCmp>();
            component.HeroUnit = heroUnit;
            mainCamera.GetComponent<CameraController>().FollowTarget = component.CameraLookAt;
            // Unlike the soul path, this one also sets SkipCameraPan.
            GameController.Instance.SkipCameraPan = true;
            Singleton<SoundManager>.Instance.PlayThrottled(9041, component.transform.position, false);
        }

        private IEnumerator CountDownRoutine()
        {
            while (true)
            {
                // Real-time waiting keeps the countdown running even when time scale is 0.
                // Starting at 5, the text reads 4, 3, 2, 1, 0 over five seconds.
                yield return new WaitForSecondsRealtime(1f);
                Singleton<SoundManager>.Instance.PlaySound(9042, false);
                remainingSeconds--;
                countDownText.text = remainingSeconds.ToString();
                // The loop ends only when the value hits exactly zero.
                if (remainingSeconds != 0)
                {
                    continue;
                }
                break;
            }
            CloseWindow();
            GameUI.Instance.ClearData();
            if (GameController.Instance.GameMode == GameMode.Daily)
            {
                GameController.Instance.OnFinishDailyChallenge(false);
                GameController.Instance.DailyChallenge.DeactivateChallenges();
            }
            GameUI.Instance.ResetHasShowGameOverUI();
            GameUI.Instance.ShowGameOver();
        }
    }
}
