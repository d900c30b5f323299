/*
 * Resolves the targets named by the data's "Target" entry and, for each one, toggles rotation and
 * flip on its model, using the ability's name as the key. The pooled target list is returned to
 * the pool afterwards.
 */
using KVLib;
using Rebellion;
using System.Collections.Generic;
using UnityEngine;
using Utils;

namespace Rebellion.Abilities
{
    public class LockUnitDirect
    {
        public static void LockDirect(KeyValue data, AbilityBase abilityBase, Unit2 target)
        {
            // The flag passed on is the negation of "Lock", so a "Lock" of true sends false to
            // both toggles.
            bool isLock = !data["Lock"].GetBool();
            Ability3 context = abilityBase.GetParamReader();
            List<AbilityTarget> list = ListPool<AbilityTarget>.Get();
            TargetResolver.ResolveTargets(list, data["Target"], context, abilityBase, target);
            string modelCmpName = abilityBase.GetParamReader().AbilityName;
            foreach (AbilityTarget abilityTarget in list)
            {
                ModelCmp modelCmp = abilityTarget.TargetUnit.GetSceneComponent<ModelCmp>();
                modelCmp.ToggleRotation(modelCmpName, isLock);
                modelCmp.ToggleFlip(modelCmpName, isLock);                
            }
            ListPool<AbilityTarget>.Release(list);
        }
    }
}
