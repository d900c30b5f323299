/*
 * Drives the scene's ambient light through a queue of colors, tweening RenderSettings.ambientLight
 * toward one color at a time with DOTween, and resizes the light inside a map region to fit it.
 * Set and Add fill the queue and call ConvertEnvironmentColorMotion, which starts a tween only
 * when none is running. The tween's completion handler clears the tweener and calls it again, so
 * queued colors keep cycling. Stop kills the tween without touching the queue, and
 * DiscardAllEnvironmentLightings empties the queue without stopping the tween.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace Rebellion
{
    public class EnvironmentLightingSystem : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so Instance returns the most recently awakened component; it is never
        /// cleared.
        /// </summary>
        private static EnvironmentLightingSystem sEnvironmentLightingSystem;

        public static EnvironmentLightingSystem Instance => sEnvironmentLightingSystem;

        public float EnviornmemntLightChangeDuration = 1f;

        private readonly Queue<Color> m_eColorQueue = new Queue<Color>();
        private readonly Queue<Color> m_eTemporalQueue = new Queue<Color>();
        private Tweener m_eTweenerCore;

        /// <summary>
        /// These delegates bind the tween to the global ambient light, so every tween built from
        /// them changes RenderSettings for the whole scene.
        /// </summary>
        private readonly DG.Tweening.Core.DOGetter<Color> m_fGetterDelegate = () => RenderSettings.ambientLight;
        private readonly DG.Tweening.Core.DOSetter<Color> m_eSetterDelegate = c => RenderSettings.ambientLight = c;

        private void Awake()
        {
            sEnvironmentLightingSystem = this;
        }

        private void ConvertEnvironmentColorMotion()
        {
            // A running tween means a chain is already active and its completion handler will
            // resume the queue, so a second tween here would fight it.
            if (m_eTweenerCore != null || m_eColorQueue.Count == 0)
                return;
            do
            {
                var c = m_eColorQueue.Dequeue();
                // Colors equal to the current ambient light would give a no-change tween, so they
                // are parked in the temporary queue instead.
                if (c != RenderSettings.ambientLight)
                {
                    m_eTweenerCore = DOTween.To(m_fGetterDelegate, m_eSetterDelegate, c, EnviornmemntLightChangeDuration);
                    // The target goes back on the end so the sequence repeats; for example with
                    // ambient A and queue A, B, C, A is parked, a tween to B starts, and the queue
                    // ends as C, B, A.
                    m_eColorQueue.Enqueue(c);
                    m_eTweenerCore.onComplete += __OnComplete__;
                    break;
                }

                m_eTemporalQueue.Enqueue(c);
            } while (m_eColorQueue.Count > 0);

            // Parked colors return after the loop, so when every queued color equals the ambient
            // light the queue keeps them all and no tween runs.
            while (m_eTemporalQueue.Count > 0)
                m_eColorQueue.Enqueue(m_eTemporalQueue.Dequeue());
        }

        public void Stop()
        {
            if (m_eTweenerCore != null)
            {
                m_eTweenerCore.Kill();
                m_eTweenerCore = null;
            }
        }

        private void OnDestroy()
        {
            Stop();
        }


        private void __OnComplete__()
        {
            // The reference must be cleared first, because ConvertEnvironmentColorMotion returns
            // early while m_eTweenerCore is set.
            m_eTweenerCore = null;
            ConvertEnvironmentColorMotion();
        }

        public void SetEnvironmentLighttings(params Color[] eColors)
        {
            DiscardAllEnvironmentLightings();
            Stop();
            // Needs at least one color. The first is applied instantly, so the queue pass skips it
            // and tweens toward the next differing color.
            RenderSettings.ambientLight = eColors[0];
            AddEnvironmentLighttings(eColors);
        }

        public void AddEnvironmentLighttings(params Color[] eColors)
        {
            foreach (var color in eColors)
                m_eColorQueue.Enqueue(color);

            ConvertEnvironmentColorMotion();
        }

        public void DiscardAllEnvironmentLightings()
        {
            m_eColorQueue.Clear();
        }


        /// <summary>
        /// Moves the first Light under the anchor's target group to the center of AreaRect and
        /// resizes it so its cone covers the rect's larger side; a group without a light is left
        /// alone.
        /// </summary>
        public void ResetMapLinkLightSize(EdgeAnchor eEdgeAnchor)
        {
            var eLight = eEdgeAnchor.TargetGroup.GetComponentInChildren<Light>();
            if (!eLight) return;
            var eLightTransform = eLight.transform;

            var eMapRect = eEdgeAnchor.AreaRect;
            var vMapSize = eMapRect.size;
            var fMapMaximumSize = Mathf.Max(vMapSize.x, vMapSize.y);
            var fDistance = eEdgeAnchor.TargetGroup.transform.position.z - eLightTransform.position.z;

            switch (eLight.type)
            {
                case LightType.Point:
                    var fRange = eLight.range;

                    // distance / range is the cosine of the angle to the range edge; the new range
                    // is half the map size over that angle's sine, keeping the angle. Example:
                    // half size 10, distance 6, range 10 give cosine 0.6, range 12.5, distance
                    // 7.5, then range 11.5 after the one-unit trim.
                    var fSpotCosine = fDistance / fRange;
                    eLight.range = Mathf.Sqrt((Mathf.Pow(fMapMaximumSize / 2, 2)) / (1 - (fSpotCosine * fSpotCosine)));
                    fDistance = eLight.range * fSpotCosine;
                    eLight.range -= 1f;

                    eLightTransform.position = new Vector3(eMapRect.center.x, eMapRect.center.y,
                        eEdgeAnchor.TargetGroup.transform.position.z - fDistance);

                    break;
                case LightType.Spot:
                    // The distance at which the cone's half angle spans half the map size, divided
                    // by the current distance; range and distance both scale by it. Example: spot
                    // angle 90, half size 10, distance 5 give ratio 2, so distance becomes 10.
                    var fRatio = (fMapMaximumSize / 2) / Mathf.Tan((eLight.spotAngle * Mathf.Deg2Rad) / 2) / fDistance;

                    eLight.range *= fRatio;
                    fDistance *= fRatio;
                    eLight.range -= 1f;

                    eLightTransform.position = new Vector3(eMapRect.center.x, eMapRect.center.y,
                        eEdgeAnchor.TargetGroup.transform.position.z - fDistance);
                    break;
                // Directional and area lights are not adjusted.
                case LightType.Directional:
                    break;
                case LightType.Area:
                    break;
            }
        }
    }
}
