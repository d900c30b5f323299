/*
 * Pushes each resolved target that has a MovementCmp by the configured distance, along a direction
 * chosen for each target by the DirectType setting.
 */
using System.Collections.Generic;
using UnityEngine;
using Utils;

namespace Rebellion.Abilities
{
	/// <summary>
	/// 衝撞能力 
	/// </summary>
	public sealed class KnockbackAbility : AbilityAction2
	{
		//衝撞的距離
		float distance;

		//決定衝撞的方向
		int directType;

		public KnockbackAbility (string name, KVLib.KeyValue keyValue, AbilityBase ability) : base (name, keyValue, ability)
		{
			owner.TryGetFloat(keyValue["Distance"], ref distance);
			owner.TryGetInt(keyValue["DirectType"], ref directType);
		}


		/// 獲取目標的坐標
		/// 取的目標朝目標的反方向衝撞
		public override void Execute(Unit2 target = null)
		{
			// The center is resolved once per call from the Center entry, and only the DirectType
			// 0 case uses it.
			Vector2 center = TargetResolver.ResolvePoint(data["Center"], context, target);

			List<AbilityTarget> targets = ListPool<AbilityTarget>.Get ();
			TargetResolver.ResolveTargets (targets, targetData, owner, context, target);
			foreach (AbilityTarget abilityTarget in targets) 
			{
				MovementCmp movementCmp = abilityTarget.TargetUnit.GetSceneComponent<MovementCmp> ();
				if (movementCmp != null) 
				{
					Vector2 direct;

					// Type 0 pushes away from the center: a target at (3, 4) with the center at
					// (0, 0) gets (0.6, 0.8). Any other type uses the move direction of the
					// context's last unit, which is the same for every target.
					if(directType == 0)
					{
                        direct = ((Vector2)abilityTarget.TargetUnit.GetController().transform.position - center).normalized;
					}
					else
					{
						direct = (Vector2) context.GetLastUnit().GetSceneComponent<BaseMove>().GetDirect();
					}
			
					movementCmp.Knockback (direct, distance, true);
				}
			}
			ListPool<AbilityTarget>.Release (targets);
		}
	}
}
