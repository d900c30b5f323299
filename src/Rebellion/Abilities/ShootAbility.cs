using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rebellion.Item;

namespace Rebellion.Abilities
{
	/// <summary>
	/// 指向腳色的武器射擊
	/// </summary>
	public sealed class ShootAbility : AbilityAction2
	{
		//武器index
		int weaponIndex;
		int shotCount;
		float shootInterval;
		bool lockShootDirect;
		float prepareTime;

		//執行完射擊後要執行的動作
		List<AbilityAction2> onCompleteActions;

        /// <summary>
        /// This holds only the latest burst. A second Execute replaces it, so Initialize can stop
        /// only that one.
        /// </summary>
        Coroutine shootCoroutine;

        /// <summary>
        /// The weapon of the running burst and its values from before it; null once they are
        /// written back.
        /// </summary>
        WeaponItem weapon;
        int magazine;
        float bulletSpace;
        float attackSpeedPct;

		public ShootAbility (string name, KVLib.KeyValue keyValue, AbilityBase ability) : base (name, keyValue, ability)
		{
			owner.TryGetInt(keyValue["WeaponIndex"], ref weaponIndex); 
			owner.TryGetInt(keyValue["Multiple"], ref shotCount); 
			owner.TryGetFloat(keyValue["ShootInterval"], ref shootInterval); 
			owner.TryGetBool(keyValue["LockShootDirect"], ref lockShootDirect); 
			owner.TryGetFloat(keyValue["PrepareTime"], ref prepareTime); 

			KVLib.KeyValue OnComplete = keyValue["OnComplete"];
			if (OnComplete != null)
			{
				onCompleteActions = new List<AbilityAction2>();
				TargetResolver.LoadComponents (OnComplete, onCompleteActions, context);
			}
		}

		public override void Execute(Unit2 target = null)
		{
            shootCoroutine = context.GetCasterUnit().GetController().StartCoroutine(ShootRoutine(target));
		}

        IEnumerator ShootRoutine(Unit2 target = null)
        {
            Unit2 caster = context.GetCasterUnit();
            InputCmp inputCmp = context.GetCasterUnit().GetSceneComponent<InputCmp>();
            // A caster without an InputCmp never fires, and its weapon is left untouched.
            if (!inputCmp)
            {
                yield break;
            }

            WeaponCmp weaponCmp = caster.GetSceneComponent<WeaponCmp>();

            weapon = weaponCmp.GetWeapon(weaponIndex);

            // The magazine, bullet space and attack speed are saved here and overridden for the
            // burst, then written back once the routine reaches its end, or by Initialize when it
            // stops the routine first.
            magazine = weapon.ContinuousFireCount;
            bulletSpace = weapon.ContinuousFireInterval;
            attackSpeedPct = weapon.ContinuousFireChance;

            weapon.ContinuousFireCount = shotCount;
            weapon.ContinuousFireInterval = shootInterval;
            weapon.ContinuousFireChance = 100f;

            // With ShootInterval 0 or less nothing waits here, so the settings are restored right
            // after the attack starts, or after PrepareTime.
            if (shootInterval > 0)
            {
                yield return new WaitForSeconds(shootInterval);
            }

            inputCmp.Attack(weaponIndex);
            if (prepareTime > 0)
            {
                yield return new WaitForSeconds(prepareTime);
            }

            if (lockShootDirect)
            {
                // Rotation and flip are locked under the ability's name and unlocked below under
                // the same name, so the two names must match.
                string nodeName = owner.AbilityName;
                ModelCmp modelCmp = caster.GetSceneComponent<ModelCmp>();
                modelCmp.ToggleRotation(nodeName, false);
                modelCmp.ToggleFlip(nodeName, false);
            }

            if (shootInterval > 0)
            {
                // This waits one interval per shot. For example, Multiple 3 at 0.2 s waits 0.6 s
                // before rotation and flip come back.
                yield return new WaitForSeconds(shootInterval * shotCount);
            }

            EndBurst(caster);

            if (caster != null && !caster.IsActive)
            {
                //執行能力效果
                if (onCompleteActions != null)
                {
                    foreach (AbilityAction2 ability in onCompleteActions)
                    {
                        ability.Execute(target);
                    }
                }
            }
        }

        /// <summary>
        /// Unlocks rotation and flip, and writes the weapon's saved values back unless they already are.
        /// </summary>
        void EndBurst(Unit2 caster)
        {
            if (lockShootDirect)
            {
                string nodeName = owner.AbilityName;
                ModelCmp modelCmp = caster.GetSceneComponent<ModelCmp>();
                modelCmp.ToggleRotation(nodeName, true);
                modelCmp.ToggleFlip(nodeName, true);
            }

            //復原武器狀態
            if (weapon != null)
            {
                weapon.ContinuousFireCount = magazine;
                weapon.ContinuousFireInterval = bulletSpace;
                weapon.ContinuousFireChance = attackSpeedPct;
                weapon = null;
            }
        }

        public override void Initialize()
        {
            // Stopping the routine here ends it before its restore step, so the weapon's values
            // and the rotation and flip are given back here.
            if (shootCoroutine != null)
            {
                Unit2 caster = context.GetCasterUnit();
                if (caster != null)
                {
                    caster.GetController().StopCoroutine(shootCoroutine);
                    EndBurst(caster);
                }
            }

			if (onCompleteActions != null) {
				foreach (AbilityAction2 effect in onCompleteActions) {
					effect.Initialize ();
				}
			}
		}
	}
}
