/*
 * Allows running only when a current target exists, its IsActive is false, and the agent's
 * movement can move.
 */
using Geometry;
using UnityEngine;

namespace Rebellion {
	public class TraceTargetDecision : BehaviourNode {
		public override bool CanRun(AiAgent context, float dt) {
			var target = context.Target.GetSceneComponent<AimTargetCmp>().CurrentTarget;
			if (target != null) {
				if (!target.IsActive) {
					if (!context.Target.GetSceneComponent<MovementCmp>().CanMove()) {
						return false;
					}
					return true;
				}
			}

			return false;
		}
	}
}
