/*
 * Scatters every PhyDropCmp child outward from the effect, then fades the children's sprites out.
 * Awake records each child and its local position, and OnEnable puts them back, so the effect can
 * be replayed. Play launches each child with a random velocity and waits for all their drop
 * promises. It then fades out every FadeSpriteRendererEffect and stops the effect if AutoStop is
 * set.
 */
using Promises;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rebellion.DropItem
{
    public class PhyExplosionEffect : BaseEffect
    {
        public float ExplosionSpeed;

        List<PhyDropCmp> _phyDropCmps = new List<PhyDropCmp>();
        List<Vector3> _initialPos = new List<Vector3>();

        void Awake()
        {
            // Children are captured once here, so PhyDropCmp children added later are not
            // launched.
            PhyDropCmp[] phyDropCmps = GetComponentsInChildren<PhyDropCmp>();
            if(phyDropCmps!= null && phyDropCmps.Length > 0)
            {
                foreach(PhyDropCmp phy in phyDropCmps)
                {
                    _phyDropCmps.Add(phy);
                    _initialPos.Add(phy.transform.localPosition);
                }
            }
        }

        protected override void OnEnable()
        {
            ResetPositions();
            base.OnEnable();
        }

        void ResetPositions()
        {
            for (int i = 0; i < _phyDropCmps.Count; i++)
            {
                // Stored local positions are turned back into world positions through this
                // transform, so the reset follows the effect's current placement.
                Vector3 worldPos = transform.localToWorldMatrix.MultiplyPoint3x4(_initialPos[i]);
                _phyDropCmps[i].transform.position = worldPos;
                FadeSpriteRendererEffect[] usingEffects = GetComponentsInChildren<FadeSpriteRendererEffect>();
                foreach (FadeSpriteRendererEffect fadeSpriteRenderer in usingEffects)
                {
                    FadeExtensions.FadeIn(fadeSpriteRenderer, 0f);
                }
            }
        }


        public override void Play(bool autoStop, float autoStopTime = -1)
        {
            // The base is always told not to auto-stop. Stopping is left to the AutoStop check
            // after the fade-out.
            base.Play(false, autoStopTime);
            // A zero-second wait still yields, so the children are launched on a later frame than
            // Play.
            StartCoroutine(DelayedCall(0, () => 
            {
                List<IPromise2> promises = new List<IPromise2>();
                foreach (PhyDropCmp phyDropCmp in _phyDropCmps)
                {
                    // downSpeed lies in [-E, -E/2], and the sideways part has a random direction
                    // and a length up to E. The sum is normalised and then scaled by E, so each
                    // child leaves at speed E. For E = 10, a sideways length of 10 and a downSpeed
                    // of -5 point about 63° away from straight down z.
                    float downSpeed = -UnityEngine.Random.Range(ExplosionSpeed / 2, ExplosionSpeed);
                    float angle = UnityEngine.Random.Range(0, 2 * Mathf.PI);
                    Vector3 temp = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle)) * UnityEngine.Random.Range(0, ExplosionSpeed);
                    Vector3 vel = new Vector3(temp.x, temp.y, downSpeed).normalized;
                    phyDropCmp.SetVel(vel * ExplosionSpeed);
                    // With no slide time, each child's promise resolves at its estimated
                    // touchdown.
                    phyDropCmp.SlideDuration = 0;
                    promises.Add(phyDropCmp.Drop());
                }

                // The fade-out waits until every launched child has raised Collected.
                Promise.WhenAll(promises).AndThen(() => FadeOutChildren());
            }));
        }


        private void FadeOutChildren()
        {
            StartCoroutine(DelayedCall(0, () =>
            {
                FadeSpriteRendererEffect[] usingEffects = GetComponentsInChildren<FadeSpriteRendererEffect>();
                IPromise2[] promises1 = new IPromise2[usingEffects.Length];
                for (int i = 0; i < usingEffects.Length; i++)
                {
                    // Each sprite gets its own random fade time between 0.2 and 0.5 seconds, so
                    // they vanish unevenly, and the stop waits for the slowest one.
                    promises1[i] = FadeExtensions.FadeOut(usingEffects[i],
                        UnityEngine.Random.Range(0.2f, 0.5f));
                }

                Promise.WhenAll(promises1).AndThen(()=> 
                {
                    if(AutoStop)
                    {
                        Stop();
                    }
                });
            }));
        }

        private IEnumerator DelayedCall(float delay, Action onComplete)
        {
            yield return new WaitForSeconds(delay);
            onComplete?.Invoke();
        }

    }
}
