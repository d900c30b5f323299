/*
 * Relaunches each resolved target's bullet along a direction bent away from its local right axis,
 * then restarts its lifetime and raises events about it on the caster. Execute builds the offset
 * and moves the bullet at its data speed, times the speed multiplier property if it has one. It
 * then hands the bullet unit to AssignModifiers, which notifies the caster's abilities and
 * modifiers and then enables the bullet's own ordinal modifier.
 */
using System.Collections.Generic;
using UnityEngine;
using Utils;

namespace Rebellion.Abilities
{
	/// <summary>
	/// 給子彈添加修飾符
	/// </summary>
	public sealed class VelocityOffsetAbility : AbilityAction2 
	{
		float velocityOffsetX;

		float velocityOffsetY;

		bool randomize;

		bool useBaseSpeed;

		public VelocityOffsetAbility (string name, KVLib.KeyValue keyValue, AbilityBase ability) : base (name, keyValue, ability)
		{
			owner.TryGetFloat(keyValue["VelOffX"], ref velocityOffsetX); 
			owner.TryGetFloat(keyValue["VelOffY"], ref velocityOffsetY);
			owner.TryGetBool(keyValue["Rand"], ref randomize);

            useBaseSpeed = false;
			// Unlike Rand, this flag is set only by the text true in any letter case; any other
			// value, or a missing key, leaves it false.
			if (keyValue [ "UseBaseSpeed" ] != null && string.Equals(keyValue["UseBaseSpeed"].Value, "true", System.StringComparison.OrdinalIgnoreCase))
			{
				useBaseSpeed = true;
			}
        }

		public override void Execute(Unit2 target = null)
		{
			List<AbilityTarget> targets = ListPool<AbilityTarget>.Get ();
			TargetResolver.ResolveTargets (targets, targetData, owner, context, target);

			Unit2 gameObjectEntity = context.GetCasterUnit();
			foreach (AbilityTarget abilityTarget in targets) 
			{
				UnitController bt = abilityTarget.TargetUnit.GetController();
				Vector3 bulletRight = bt.transform.right;
				Vector3 bulletUp = bt.transform.up;

				Vector3 offset;

				if (randomize)
				{
					// With Rand, each axis gets Random.Range between 0 and its setting, so a
					// negative setting gives a value between that setting and 0.
					offset = bulletRight *  Random.Range(0, velocityOffsetX) + bulletUp * Random.Range(0, velocityOffsetY);
				}
				else 
				{
					offset = bulletRight * velocityOffsetX + bulletUp * velocityOffsetY;
				}

				BulletCmp bulletCmp = bt.GetComponent<BulletCmp>();

                //沿著子彈正向的的加上偏移向量
				Vector3 direct = bulletRight + offset;
				BaseMove baseMove = bt.GetComponent<BaseMove>();
				// Example: VelOffX 0 and VelOffY 0.5 without Rand give right + 0.5 × up, a vector
				// of length about 1.118. UseBaseSpeed scales it to length 1 before it reaches
				// Move.
				if(useBaseSpeed){
					direct = direct.normalized;
				}

                //獲取子彈的速度倍率
                BulletSpeedMultiplier2 attackSpeedPct = bt.GetProperty<BulletSpeedMultiplier2>();
                if(attackSpeedPct != null)
                {
                    baseMove.Move(direct, bulletCmp.Data.Speed * attackSpeedPct.Value);
                }
                else
                {
                    baseMove.Move(direct, bulletCmp.Data.Speed);
                }

				bulletCmp.InitLifeTime();
				bulletCmp.AdjustShadowPosition(bulletCmp.ShadowHeight);
				bulletCmp.StartLife();

				AssignModifiers (gameObjectEntity, bt.Data);
			}
			ListPool<AbilityTarget>.Release (targets);
		}

		void AssignModifiers(Unit2 user, Unit2 bullet)
		{        
			// The event args come from a pool and are released once both event passes finish.
			UnitEventArgs eventArgs = ObjectPool<UnitEventArgs>.Get().Initialize(bullet);

			user.GetSceneComponent<AbilityCmp>().ForEach(ability=> ability.RaiseEvent(Abilities2.Ability09, eventArgs));
			user.GetSceneComponent<UnitModifierCmp>().ForEach(modifierCmp=> modifierCmp.RaiseEvent(ModifierTokens.TokenSierra, eventArgs));

			bullet.GetSceneComponent<UnitModifierCmp>().EnableOrdinalModifier();
			ObjectPool<UnitEventArgs>.Release (eventArgs);
		}
	}
}
