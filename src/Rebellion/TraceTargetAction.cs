/*
 * Each tick moves the agent straight toward the nearest point of its target's bounds. It drops the
 * target and reports failure when the target is out of search radius. With no target it just
 * reports failure. On deactivation the agent stands.
 */
using Geometry;
using DG.Tweening;

namespace Rebellion {
	public class TraceTargetAction : AiAction {
		public override void Execute(AiAgent context, float dt) {
			var aimTarget = context.Target.GetSceneComponent<AimTargetCmp>();
			var hpEntity = aimTarget.CurrentTarget;
			if (hpEntity != null) {
				var monster = context.Target.GetController();
				var hpModel = hpEntity.GetSceneComponent<ModelCmp>();
				var line = GeometryUtil.ClosestPoint((UnityEngine.Vector2)monster.transform.position, GeometryUtil.ToRect(hpModel.RootBounds));

				var searchTarget = context.Target.GetSceneComponent<SearchTarget>();
				// The check uses squared lengths. A target beyond the search radius is cleared so
				// that a target search can choose again.
				if (line.Offset.sqrMagnitude > UnityEngine.Mathf.Pow(searchTarget.Radius, 2)) {
					aimTarget.CurrentTarget = null;
					if (context.Memory.OnDoFailed != null) {
						context.Memory.OnDoFailed(context);
					}
					return;
				}

				var input = context.Target.GetSceneComponent<InputCmp>();
				input.Move((UnityEngine.Vector2)line.Offset);
			} else {
				if (context.Memory.OnDoFailed != null) {
					context.Memory.OnDoFailed(context);
				}
			}
		}

		public override void SetActive(AiAgent context, bool isActive) {
			base.SetActive(context, isActive);

			if (!isActive) {
				var input = context.Target.GetSceneComponent<InputCmp>();
				input.Stand();
			}
		}
	}
}
