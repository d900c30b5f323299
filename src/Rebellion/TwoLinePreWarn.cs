/*
 * Plays a warning effect of two lightning lines that close in on each other, then reveals swords.
 * Play sets both bolts' key points when needed and starts Co, which waits delay seconds, shows the
 * bolts and tweens them toward the center line over duration; on completion the bolts are hidden,
 * every sword is activated and callback runs. At least two LightningBoltScript children are
 * needed.
 */
using System;
using System.Collections;
using DG.Tweening;
using DigitalRuby.LightningBolt;
using UnityEngine;

namespace Rebellion
{
    public class TwoLinePreWarn : MonoBehaviour
    {
        public GameObject[] swords;
        LightningBoltScript[] lightningBoltScripts;
        private void Start()
        {
            lightningBoltScripts = GetComponentsInChildren<LightningBoltScript>();
        }

        public void Play(float delay, float distance, float offset, float duration, Action callback)
        {
            // This setup runs if Start has not filled the array yet or the bolts have no key points
            // yet. Either way the tween rewrites both key points on every update.
            if (lightningBoltScripts == null || lightningBoltScripts[0].KeyPoints.Count == 0)
            {
                lightningBoltScripts = GetComponentsInChildren<LightningBoltScript>();
                // Bolt 0 starts offset below the local X axis and bolt 1 offset above it, both
                // spanning 0 to distance along X.
                for (int i = 0; i < 2; i++)
                {
                    var lightningBoltScript = lightningBoltScripts[i];
                    if (lightningBoltScript.KeyPoints.Count == 0)
                    {
                        lightningBoltScript.KeyPoints.Add(Vector3.zero);
                        lightningBoltScript.KeyPoints.Add(Vector3.zero);
                    }

                    if (i == 0)
                    {
                        lightningBoltScript.KeyPoints[0] = new Vector3(0, -offset, 0);
                        lightningBoltScript.KeyPoints[1] = new Vector3(distance, -offset, 0);
                    }
                    else
                    {
                        lightningBoltScript.KeyPoints[0] = new Vector3(0, offset, 0);
                        lightningBoltScript.KeyPoints[1] = new Vector3(distance, offset, 0);
                    }
                }
            }

            StartCoroutine(Co(delay, distance, offset, duration, callback));
        }

        IEnumerator Co(float delay, float distance, float offset, float duration, Action callback)
        {
            yield return new WaitForSeconds(delay);

            lightningBoltScripts[0].gameObject.SetActive(true);
            lightningBoltScripts[1].gameObject.SetActive(true);

            float offsetProgress = 0;
            // offsetProgress runs from 0 to offset: with offset 2, halfway gives progress 1,
            // placing bolt 0 at y = -1 and bolt 1 at y = 1; at the end both lie on y = 0.
            DOTween.To(() => offsetProgress, v => offsetProgress = v, offset, duration)
                .OnUpdate(() =>
                {
                    lightningBoltScripts[0].KeyPoints[0] = new Vector3(0, -offset + offsetProgress, 0);
                    lightningBoltScripts[0].KeyPoints[1] = new Vector3(distance, -offset + offsetProgress, 0);

                    lightningBoltScripts[1].KeyPoints[0] = new Vector3(0, offset - offsetProgress, 0);
                    lightningBoltScripts[1].KeyPoints[1] = new Vector3(distance, offset - offsetProgress, 0);
                })
                .OnComplete(() =>
                {
                    // Unity's overloaded comparison makes a destroyed bolt equal null, so hiding
                    // is skipped then.
                    if (lightningBoltScripts[0] != null)
                    {
                        lightningBoltScripts[0].gameObject.SetActive(false);
                        lightningBoltScripts[1].gameObject.SetActive(false);
                    }

                    for (int i = 0; i < swords.Length; i++)
                    {
                        swords[i].SetActive(true);
                    }

                    callback?.Invoke();

                });
        }
    }
}
