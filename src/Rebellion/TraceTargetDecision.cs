using UnityEngine;

namespace Rebellion {
	/// <summary>
	/// True only for a target whose IsActive is false, and only while the unit can move.
	/// </summary>
	public class TraceTargetDecision : EAI.BehaviourDecision {
		public override bool Evaluate(EAI.AgentContext context, float dt) {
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
