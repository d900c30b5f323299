/*
 * Shows a fire effect on a statue. ShowFire spawns the named effect two units above the caster and
 * attaches it to the model. DelayShowFire and DelayDisappear then run as coroutines on the caster:
 * one starts the effect's animation and, for a positive duration, the other later hides it.
 */
using KVLib;
using Rebellion;
using Rebellion.AssetBundles;
using Rebellion.Item;
using Promises;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Utils;

namespace Rebellion.Abilities
{
    public class StatueAbility
    {
        public static void ShowFire(KeyValue data, AbilityBase abilityBase, Unit2 target)
        {
            var context = abilityBase.GetParamReader();
            string effectName = null;
            context.TryGetString(data["EffectName"], ref effectName);
            float duration = -1;
            // Duration stays -1 when missing, so the fire is never hidden.
            context.TryGetFloat(data["Duration"], ref duration);
            UnitController casterCtrl = abilityBase.GetCasterUnit().GetController();
            Vector3 positionInMap = casterCtrl.transform.position;
            positionInMap.y += 2;
            var fireObj = GameObject.Instantiate(AssetBundleManager.LoadAsset<GameObject>(effectName), positionInMap, Quaternion.identity);
            casterCtrl.GetComponent<ModelCmp>().AttachEffect(fireObj);
            AnimationController animCtrl = fireObj.GetComponent<AnimationController>();
            casterCtrl.StartCoroutine(DelayShowFire(casterCtrl, duration, animCtrl));
        }

        private static IEnumerator DelayShowFire(UnitController castrCtrl, float duration, AnimationController animCtrl)
        {
            // The animation starts 0.4 seconds after the effect is spawned.
            yield return new WaitForSeconds(0.4f);
            var promise = animCtrl.PlayAnimationWithPromise("animation", true);
            if (duration > 0)
            {
                // The hide timer starts only once the animation promise resolves, so the duration
                // counts from that point and not from spawning.
                promise.Then((result) =>
                {
                    Debug.Log("Hide fire");
                    castrCtrl.StartCoroutine(DelayDisappear(castrCtrl, duration, animCtrl));
                });
            }
        }

        private static IEnumerator DelayDisappear(UnitController casterCtrl, float duration, AnimationController animCtrl)
        {
            yield return new WaitForSeconds(duration);
            animCtrl.PlayAnimation("animation2", false);
            // The statue's light is hidden at the same moment the closing animation starts.
            casterCtrl.GetComponent<StatueCmp>().HideLight();
        }
    }
}
