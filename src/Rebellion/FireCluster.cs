/*
 * On first Play, creates FireCount copies of the child named "Prefab" and reuses them on later
 * plays. Each play gives every initialized fire a random animation name, then plays all of them
 * with the same loop and duration. When attached to a unit with a ModelSpineCmp, each fire is
 * moved to a random world point inside the body bounds at z 0.
 */
using System;
using UnityEngine;

namespace Rebellion
{
    public sealed class FireCluster : BaseEffect
    {
        public int FireCount = 3;

        SkeletonEffect[] fires;

        public override void Play(bool loop, float duration = -1)
        {
            base.Play(loop, duration);
            if (fires == null)
            {
                var prefab = transform.Find("Prefab").gameObject;
                // The array is sized once, on the first Play; later plays loop FireCount times
                // over that same array.
                fires = new SkeletonEffect[FireCount];
                for (int i = 0; i < FireCount; i++)
                {
                    var fire = Instantiate(prefab, transform).GetComponent<SkeletonEffect>();
                    // A fire that is not yet initialized keeps its configured EffectName.
                    if (fire.IsInitialized)
                    {
                        // The integer Random.Range excludes its upper bound, so any index from 0
                        // to Length-1 can be picked.
                        var key = fire.AnimationNames[UnityEngine.Random.Range(0, fire.AnimationNames.Length)];
                        fire.EffectName = key;
                        fire.Play(loop, duration);
                    }
                    else
                    {
                        fire.Play(loop, duration);
                    }
                    fires[i] = fire;
                }
            }
            else
            {
                for (int i = 0; i < FireCount; i++)
                {
                    var fire = fires[i];
                    if (fire.IsInitialized)
                    {
                        var key = fire.AnimationNames[UnityEngine.Random.Range(0, fire.AnimationNames.Length)];
                        fire.EffectName = key;
                        fire.Play(loop, duration);
                    }
                    else
                    {
                        fire.Play(loop, duration);
                    }
                }
            }
            if (attachedUnit != null)
            {
                var modelCmp = attachedUnit.GetSceneComponent<ModelSpineCmp>();
                if (modelCmp)
                {
                    var bound = modelCmp.BodyBounds;
                    for (int i = 0; i < FireCount; i++)
                    {
                        // Positions are set in world space, with z fixed at 0.
                        Vector3 pos = new Vector3(
                                  UnityEngine.Random.Range(bound.min.x, bound.max.x),
                                  UnityEngine.Random.Range(bound.min.y, bound.max.y),
                                 0);
                        fires[i].transform.position = pos;
                    }
                }
            }
        }
    }
}
