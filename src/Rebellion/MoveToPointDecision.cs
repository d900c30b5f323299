using UnityEngine;

namespace Rebellion {
	/// <summary>
	/// True only when a point is set and the unit can move; a missing component gives false.
	/// </summary>
	public class MoveToPointDecision : EAI.BehaviourDecision {
		public override bool Evaluate(EAI.AgentContext context, float dt) {
			var comp = context.Target.GetSceneComponent<MoveToPointCmp>();
			if (comp != null) {
				if (comp.HasPoint()) {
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
