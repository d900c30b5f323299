/*
 * Walks the agent toward the point held by its MoveToPointCmp. It stands still and reports success
 * once within stopRange. It reports failure if its collider already overlaps the object or
 * bullet-object layers, or would hit them within 0.5 units along the move.
 */
using Geometry;
using UnityEngine;

namespace Rebellion {
	public class MoveToPointAction : AiAction {
		private float stopRange = 0.3f;

		public override void Execute(AiAgent context, float dt) {
			Vector3 move = context.Target.GetSceneComponent<MoveToPointCmp>().GetPoint() -
				(Vector3)(context.Target.GetController().transform.position);
			// The squared distance is compared against the squared radius, 0.3² = 0.09.
			if (move.sqrMagnitude <= stopRange * stopRange) {
				context.Target.GetSceneComponent<InputCmp>().Stand();
				if (context.Memory.OnDoSuccess != null) {
					context.Memory.OnDoSuccess(context);
				}
				return ;
			}

			// 碰撞到墙壁
			var unit = context.Target.GetController();

			var collider = unit.GetComponent<Collider2D>();
			var hits = new RaycastHit2D[1];
			var blockHits = new Collider2D[1];

			var contact = new ContactFilter2D();
			contact.useLayerMask = true;
			// Only colliders on these two layers count as blockers.
			contact.SetLayerMask((1 << GameLayers.ObjectLayer)|(1 << GameLayers.BulletObjectLayer));

			if (collider.OverlapCollider(contact, blockHits) > 0) {
				if (context.Memory.OnDoFailed != null) {
					context.Memory.OnDoFailed(context);
				}
				return ;
			}

			// The cast sweeps the collider up to 0.5 units along move. The single-slot hits array
			// only has to show whether anything was hit.
			var hitCount = collider.Cast(move, contact, hits, 0.5f);
			if (hitCount > 0) {
				if (context.Memory.OnDoFailed != null) {
					context.Memory.OnDoFailed(context);
				}

				return ;
			}

			var monster = context.Target.GetSceneComponent<InputCmp>();
			monster.Move(move);
		}
	}
}
