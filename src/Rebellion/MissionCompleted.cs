/*
 * A mission-complete window. Two seconds after it is enabled, it tweens its Spine graphic upward
 * and slides its first Image in from below. Only after that slide ends can a click on empty space
 * close the window, and closing loads the Game scene.
 */
using System.Collections;
using Rebellion;
using DG.Tweening;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine;

namespace Rebellion
{
    public class MissionCompleted : WindowBase
    {
        private void OnEnable()
        {
            CloseWhenClickEmpty = false;
            StartCoroutine(
                WaitForSecond(2, ()=>
                {
                    GetComponentInChildren<Spine.Unity.SkeletonGraphic>().transform.DOLocalMove(new Vector3(0, 800), 2f);

                    var image = GetComponentInChildren<Image>();
                    image.transform.localPosition = new Vector2(0, -600);

                    image.transform.DOLocalMove(new Vector3(0, 450), 2f).onComplete += ()=>
                    {
                        CloseWhenClickEmpty = true;

                        WindowClosedEvent += OnHomeClicked;
                    };
                })
            );
        }

        private void OnDisable()
        {
            // Unsubscribing here stops a window that is enabled again from adding OnHomeClicked a
            // second time.
            WindowClosedEvent -= OnHomeClicked;
        }

        public void OnHomeClicked(WindowId nInWindowName)
        {
            Singleton<SoundManager>.Instance.PlaySound(9008);
            // Time scale is set back to normal before the scene loads, because it otherwise
            // carries over into the new scene.
            Time.timeScale = 1f;
            SceneManager.LoadScene("Game");
        }

        IEnumerator WaitForSecond(float interval, System.Action action)
        {
            yield return new WaitForSeconds(interval);
            action();
        }
    }
}
