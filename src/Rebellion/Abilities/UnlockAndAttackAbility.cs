/*
 * Unlocks weapons and triggers an attack, either on every resolved target or, when IsTargetAttack
 * is off, only on the ability's caster. For each affected unit it calls UnlockWeapons on its
 * WeaponCmp and Attack(0) on its InputCmp. Either step is skipped where that component is missing.
 */
using UnityEngine;
using KVLib;
using Utils;
using Rebellion.Item;

namespace Rebellion.Abilities {

    /// <summary>
    /// 解锁武器
    /// </summary>
    public sealed class UnlockAndAttackAbility : AbilityAction2
    {

        /// <summary>
        /// False unless the IsTargetAttack entry sets it; when false, targets are not resolved at
        /// all and only the caster is affected.
        /// </summary>
        bool IsTargetAttack ;

        public UnlockAndAttackAbility(string assetBundleName, KeyValue keyValue, AbilityBase abilitySystem) : base(assetBundleName, keyValue, abilitySystem)
        {
            ValueReader.ReadBool(keyValue["IsTargetAttack"], ref IsTargetAttack);
        }

        /// <summary>
        /// 武器解锁处理
        /// </summary>
        public override void Execute(Unit2 Initiator = null)
        {
            if (IsTargetAttack)
            {
                var targets = Utils.ListPool<AbilityTarget>.Rent();
                TargetResolver.ResolveTargets(targets, targetData, owner, context, Initiator);

                foreach (var target in targets)
                {
                    var weaponCmp = target.TargetUnit.GetSceneComponent<WeaponCmp>();
                    if (weaponCmp != null)
                    {
                        weaponCmp.UnlockWeapons();
                    }

                    InputCmp inputCmp = target.TargetUnit.GetSceneComponent<InputCmp>();

                    if(inputCmp != null) {
                        // This runs after UnlockWeapons for the same unit, so the attack is issued
                        // with its weapons already unlocked.
                        inputCmp.Attack(0);
                    }
                }

                Utils.ListPool<AbilityTarget>.Return(targets);
            }
            else
            {
                var playerCmp = context.GetCasterUnit().GetSceneComponent<WeaponCmp>();
                if (playerCmp != null)
                {
                    playerCmp.UnlockWeapons();
                }

                InputCmp inputCmp = context.GetCasterUnit().GetSceneComponent<InputCmp>();
                if ( inputCmp != null ) {
                    inputCmp.Attack(0);
                }

            }
        }
    }
}
