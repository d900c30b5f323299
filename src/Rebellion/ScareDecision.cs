/*
 * Allows running only while a current target exists and the nearest point of its bounds is within
 * the FloatModifier value of the agent's model.
 */
using Geometry;
using UnityEngine;

namespace Rebellion {
	public class ScareDecision : BehaviourNode {
		public override bool CanRun(AiAgent context, float dt) {
			var data = context.Target.FindComponent<FloatModifier>();
			var aimTarget = context.Target.GetSceneComponent<AimTargetCmp>();
			var hpEntity = aimTarget.CurrentTarget;
			if (hpEntity != null) {
				var monster = context.Target.GetSceneComponent<ModelCmp>();
				var hpModel = hpEntity.GetSceneComponent<ModelCmp>();
				// Both sides of the comparison are squared. For example, a value of 2 accepts
				// offsets up to length 2, which is 4 squared.
				var line = GeometryUtil.ClosestPoint((Vector2)monster.WorldPosition, GeometryUtil.ToRect(hpModel.RootBounds));
				// 是否在攻击范围内
				if (line.Offset.sqrMagnitude <= Mathf.Pow(data.Value, 2)) {
					return true;
				}
			}

			return false;
		}
	}
}
