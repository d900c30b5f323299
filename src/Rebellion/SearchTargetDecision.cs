/*
 * Allows running only while the agent has no current target.
 */
using Geometry;
using UnityEngine;

namespace Rebellion {
	public class SearchTargetDecision : BehaviourNode {
		public override bool CanRun(AiAgent context, float dt) {
			var entity = context.Target.GetSceneComponent<AimTargetCmp>().CurrentTarget;
			if (entity == null) {
				return true;
			}

			return false;
		}
	}
}
