/*
 * Allows running only when the agent has a MoveToPointCmp with a point and its movement can move.
 */
using Geometry;
using UnityEngine;

namespace Rebellion {
	public class MoveToPointDecision : BehaviourNode {
		public override bool CanRun(AiAgent context, float dt) {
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
